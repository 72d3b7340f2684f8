using UnityEngine;

/// <summary>
/// Detaches from its target and draws the target's shadow through a top-down camera into a texture
/// projected onto a ground-fitted plane.
/// </summary>
public class IVShadowProjector : MonoBehaviour
{
    public Vector3 _lightVector;
    public LayerMask _targetLayer;
    public Transform _targetObject;

    private Camera _projectorCam;
    private GameObject _shadowObject;
    private Mesh _shadowMesh;
    private Material _material;
    private RenderTexture _renderTexture;
    // Use this for initialization

    void Start () {
        // 1. 그림자를 생성할 타겟 객체
        _targetObject = transform.parent;

        // 2. 부모에서 독립 -> 참조 Shadow Projector라고 이름변경
        transform.parent = null;
        // Unparented so the projector no longer follows the target's rotation and scale; Update
        // sets its position instead.
        transform.name = "ShadowProjector_" + _targetObject.name;
        transform.position = Vector3.zero;
        transform.rotation = Quaternion.identity;
        transform.localScale = Vector3.one;

        // 3. Camera와 Projctor 연결
        _projectorCam = new GameObject("Cam_" + _targetObject.name).AddComponent<Camera>();
        _projectorCam.cullingMask = _targetLayer;
        // RG16 keeps only two channels, and the green clear color marks where nothing was drawn.
        _renderTexture = new RenderTexture(1024, 1024, 24, RenderTextureFormat.RG16); // 화면에 표시될 그림자를 구현하기 위한 Render Texture
        _projectorCam.targetTexture = _renderTexture;
        _projectorCam.clearFlags = CameraClearFlags.SolidColor;
        _projectorCam.backgroundColor = Color.green;

        _projectorCam.transform.parent = transform.transform;
        // Pitch of 90 points the camera straight down at the target.
        _projectorCam.transform.rotation = Quaternion.Euler(90, 0, 0);

        // 4. Render Texture -> Materail에 넣기
        _material = new Material(Shader.Find("Projector/Single")); 
        _material.mainTexture = _renderTexture;

        // 5. 쉐도우오브젝트 연동
        _shadowObject = GameObject.CreatePrimitive(PrimitiveType.Plane); // Render Texture를 화면 오브젝트에 업로드
        _shadowObject.transform.parent = transform.transform;
        // 초기 셋팅
        _shadowObject.transform.position = _targetObject.position;
        // rotation.z is a quaternion component, not an angle in degrees, so this gives a small
        // tilt.
        _shadowObject.transform.rotation = Quaternion.Euler(0, 0, _targetObject.rotation.z * -1);
        _shadowObject.GetComponent<MeshRenderer>().material = _material;
        // Mesh 조정
        Destroy(_shadowObject.GetComponent<MeshCollider>());
        _shadowMesh = _shadowObject.GetComponent<MeshFilter>().mesh;
        // 이름 변경
        _shadowObject.transform.name = "Shadow_" + _targetObject.name;
    }

    private void OnDestroy()
    {
        // The camera is unlinked before the texture is destroyed so it never renders into a
        // released target.
        _projectorCam.targetTexture = null;
        Destroy(_renderTexture);
        Destroy(_material);
    }

    void Update () {
        if(_targetObject.gameObject.activeSelf)
        {
            // Keeps the camera 10 units above the target; AdjustShadow rays start from this
            // height.
            transform.position = _targetObject.position + Vector3.up * 10;
            _shadowObject.transform.position = _targetObject.position;
            _shadowObject.transform.rotation = Quaternion.Euler(0, 0, _targetObject.rotation.z * -1);
            // Reprojects every frame with no reset, starting from the last fitted vertices.
            AdjustShadow(_shadowObject, _shadowMesh, 0.005f);
            _projectorCam.gameObject.SetActive(true);
            _shadowObject.SetActive(true);
        }
        else
        {
            _projectorCam.gameObject.SetActive(false);
            _shadowObject.SetActive(false);
        }
    }

    private void AdjustShadow(GameObject ballShadow, Mesh shadowMesh, float zOffset)
    {
        // Mesh의 정점 위치가 좌표로 주어져 있고, 이를 Transform 컴포넌트에 맞게 조정하는 과정 필요(아래 foreach 과정)
        Vector3[] vertices = shadowMesh.vertices; // Vertices 지역변수 불러오기 ()

        Vector3[] sphere_vertices = vertices;
        RaycastHit hit;

        for (int i = 0; i < vertices.Length; i++)
        {
            Vector3 shadowPosition = ballShadow.transform.TransformPoint(vertices[i]);
            shadowPosition.y = transform.position.y; // ??? 왜 이렇게 할까 지형에 콜라이더가 없으니 Raycast가 실패
            Ray shadowRay = new Ray(shadowPosition, Vector3.down);
            // 코스 Raycast에 IVUtil.FindLayerMask("Green") 이 포함되어 있으면 Ray가 Green에 부딪혀 작동하지 않음.

            if (Physics.Raycast(shadowRay, out hit, float.PositiveInfinity, IVUtil.FindLayerMask("Onemesh"))) // 레이캐스할 객체 설정 가능
            {

                Vector3 groundPosition = hit.point; // 객체 안에 Invoke할 좌표변환
                groundPosition.y += zOffset;
                groundPosition = ballShadow.transform.InverseTransformPoint(groundPosition);

                sphere_vertices[i] = groundPosition;
            }
            else
            {
                sphere_vertices = vertices;
                // One miss stops the loop, and vertices moved before it stay moved.
                break;
            }
        }

        shadowMesh.vertices = sphere_vertices; // 설정한 Mesh 재 업로드 Vertiecs
        shadowMesh.UploadMeshData(false);
    }
}
