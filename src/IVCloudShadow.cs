/*
 * Spawns _cloudCount planes under this object as cloud shadows, each with a random texture,
 * position and alpha. Each cloud runs two coroutines. One drifts the cloud along _windDir and
 * drapes its vertices onto the course or terrain below. The other fades the cloud out, respawns it
 * with a new texture and fades it back in, without end.
 */
using UnityEngine;
using System.Collections;

public class IVCloudShadow : MonoBehaviour
{
    public int _cloudCount;
    public int _cloudSize;
    public Vector2 _cloudPositionRange;
    public Color _cloudColor;
    public Texture[] _textures;
    public Material _shadowMat;
    public Vector3 _windDir;

    [Range(0, 10)]
    public float _speed;


    private void Start()
    {
        // 1. Create Primitive Game Objects
        for (int i = 0; i < _cloudCount; i++)
        {
            GameObject shadowObject = GameObject.CreatePrimitive(PrimitiveType.Plane);
            Destroy(shadowObject.GetComponent<MeshCollider>()); // Mesh Collider 제거 

            shadowObject.transform.parent = transform; // Parent 지정 
            shadowObject.transform.localPosition = new Vector3(Random.Range(-_cloudPositionRange.x, _cloudPositionRange.x), 0, Random.Range(-_cloudPositionRange.y, _cloudPositionRange.y));

            shadowObject.transform.localScale = Vector3.one * _cloudSize;

            MeshRenderer meshRenderer = shadowObject.GetComponent<MeshRenderer>();

            meshRenderer.material = _shadowMat; // Set Material
            meshRenderer.material.mainTexture = _textures[Random.Range(0, _textures.Length)]; // Set Main Cloud Texture

            Color color = new Color(_cloudColor.r, _cloudColor.g, _cloudColor.b, _cloudColor.a);
            // Alpha is jittered by up to ±0.15 around _cloudColor.a and is not clamped. For
            // example, 0.5 becomes 0.35 to 0.65.
            color.a = color.a + Random.Range(-0.15f, 0.15f);
            meshRenderer.material.SetColor("_Color", color);

            Mesh shadowMesh = shadowObject.GetComponent<MeshFilter>().mesh;

            // Start Coroutunes
            StartCoroutine(UpdateMove(shadowObject, shadowMesh));
            StartCoroutine(UpdateIEnumerator(shadowObject, shadowMesh));
        }
    }

    IEnumerator UpdateMove(GameObject shadowObject, Mesh shadowMesh) // Move Shadow Via Coroutine
    {

        while (true)
        {
            // Moves the cloud for five frames between each mesh fit, so the per-vertex raycasts
            // run on only one frame in five.
            for (int i = 0; i < 5; i++)
            {
                // Each step is _windDir times _speed times a random 0.001 to 0.005. For example,
                // speed 5 with a unit wind moves the cloud 0.005 to 0.025 units per frame.
                shadowObject.transform.position += _windDir * _speed * Random.Range(0.001f, 0.005f);
                yield return null;
            }

            AdjustBallShadow(shadowObject, shadowMesh, 0.05f);
        }
    }

    IEnumerator UpdateIEnumerator(GameObject shadowObject, Mesh shadowMesh) // Change Shadow Via Coroutine
    {
        MeshRenderer meshRenderer = shadowObject.GetComponent<MeshRenderer>();
        Color shadowColor = meshRenderer.material.GetColor("_Color");

        // Fade-out is a random walk that adds -0.0003 to 0.0001 per frame, a mean of -0.0001. From
        // alpha 0.5 it takes about 4900 frames on average to drop below 0.01.
        while (shadowColor.a > 0.01f)
        {
            shadowColor.a = shadowColor.a + Random.Range(-0.0003f, 0.0001f);
            meshRenderer.material.SetColor("_Color", shadowColor);
            yield return null;
        }

        meshRenderer.material.mainTexture = _textures[Random.Range(0, _textures.Length)]; // Load Random Cloud Texture

        shadowObject.transform.localPosition = new Vector3(Random.Range(-_cloudPositionRange.x, _cloudPositionRange.x), 0, Random.Range(-_cloudPositionRange.y, _cloudPositionRange.y));

        Color color = new Color(_cloudColor.r, _cloudColor.g, _cloudColor.b, _cloudColor.a);
        color.a = color.a + Random.Range(-0.15f, 0.15f);
        Color bcolor = new Color(color.r, color.g, color.b, 0f);

        // Fade-in mirrors the fade-out with a mean of +0.0001 per frame, up to a newly drawn
        // target alpha. A target at or below zero skips the loop.
        while (bcolor.a < color.a)
        {
            bcolor.a = bcolor.a + Random.Range(-0.0001f, 0.0003f);
            meshRenderer.material.SetColor("_Color", bcolor);
            yield return null;
        }

        // Starting a fresh coroutine repeats the cycle for this cloud without nesting inside the
        // current one.
        StartCoroutine(UpdateIEnumerator(shadowObject, shadowMesh));
    }

    private void AdjustBallShadow(GameObject ballShadow, Mesh shadowMesh, float zOffset)
    {
        // Mesh의 정점 위치가 좌표로 주어져 있고, 이를 Transform 컴포넌트에 맞게 조정하는 과정 필요(아래 foreach 과정)
        Vector3[] vertices = shadowMesh.vertices; // Vertices 지역변수 불러오기 ()

        Vector3[] sphere_vertices = vertices;
        RaycastHit hit;
        LayerMask layerMask = IVUtil.FindLayerMask("CourseMesh") | IVUtil.FindLayerMask("Terrain");

        for (int i = 0; i < vertices.Length; i++)
        {
            Vector3 shadowPosition = ballShadow.transform.TransformPoint(vertices[i]); // Shadow 위치 조정 양 
            // Rays start at this object's height, not the vertex's, so a hit is found wherever the
            // ground lies below the cloud root.
            shadowPosition.y = transform.position.y; // ??? 왜 이렇게 할까 지형에 콜라이더가 없으니 Raycast가 실패
            Ray shadowRay = new Ray(shadowPosition, Vector3.down);

            // A vertex with no hit keeps its current position, so parts of the plane off the
            // course stay where the last fit left them.
            if (Physics.Raycast(shadowRay, out hit, float.PositiveInfinity, layerMask)) // 레이캐스할 객체 설정 가능
            {
                Vector3 groundPosition = hit.point; // 객체 안에 Invoke할 좌표변환
                groundPosition.y += zOffset;
                groundPosition = ballShadow.transform.InverseTransformPoint(groundPosition);

                sphere_vertices[i] = groundPosition;
            }
        }

        shadowMesh.vertices = sphere_vertices; // 설정한 Mesh 재 업로드 Vertiecs
        shadowMesh.UploadMeshData(false);
    }
}
