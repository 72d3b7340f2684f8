using UnityEngine;

/// <summary>
/// Bends a flat ball shadow mesh down onto the course by raycasting each vertex.
/// </summary>
public class IVBallProjector : MonoBehaviour
{
    public GameObject _ballShadow;
    /// <summary>
    /// Starts at (-1,-1,-1) so the first FixedUpdate always counts as a move unless the ball spawns
    /// exactly there.
    /// </summary>
    private Vector3 _previousPosition = -Vector3.one;

    private Mesh _shadowMesh;
    private Vector3[] _init_vertices;
    // Use this for initialization
    private void Awake()
    {
        _shadowMesh = _ballShadow.GetComponent<MeshFilter>().mesh;
        // Flat vertex copy kept so each adjustment starts from the undeformed shape, not the last
        // bent one.
        _init_vertices = _shadowMesh.vertices;
    }

    private void FixedUpdate()
    {
        // Only re-projects when the ball has moved, which skips raycasts while it rests.
        if (_previousPosition != transform.position)
        {
            _previousPosition = transform.position;
            // Reset comes first; otherwise vertices already lying on the ground would be projected
            // again.
            AdjustBallShadowReSet();
            AdjustBallShadow(_ballShadow, _shadowMesh, 0.005f);
        }
    }


    private void AdjustBallShadow(GameObject ballShadow, Mesh shadowMesh, float zOffset)
    {
        // 부모의 Z 회전만 Shadow에 적용
        transform.rotation = Quaternion.Euler(0, 0, transform.parent.rotation.z * -1);

        // Mesh의 정점 위치가 좌표로 주어져 있고,이를 Transform 컴포넌트에 맞게 조정하는 과정 필요(아래 foreach 과정)
        Vector3[] vertices = shadowMesh.vertices;
        // Same array as vertices, so writes land in place; nothing else writes to vertices after a
        // vertex is moved.
        Vector3[] sphere_vertices = vertices;

        RaycastHit hit;
        LayerMask layerMask = IVUtil.FindLayerMask("Onemesh") | IVUtil.FindLayerMask("Green") | IVUtil.FindLayerMask("Hole");

        for (int i = 0; i < vertices.Length; i++)
        {
            Vector3 node = ballShadow.transform.TransformPoint(vertices[i]);
            // Each ray starts at this object's height, so ground both below and above the shadow
            // can be found.
            node.y = transform.position.y;

            Ray rayDown = new Ray(node, Vector3.down);
            Ray rayUp = new Ray(node, Vector3.up);
            Vector3 groundPosition;
            if (Physics.Raycast(rayDown, out hit, float.PositiveInfinity, layerMask)) // 그림자가 콜라이더와 레이어 마스크가 겹치면 레이 캐스트 발사
            {
                groundPosition = hit.point;
            }
            else if (Physics.Raycast(rayUp, out hit, float.PositiveInfinity, layerMask)) // 공위에서 1차 캐스트 발사
            {
                groundPosition = hit.point;
            }
            else
            {
                sphere_vertices = vertices;
                // If one vertex finds no ground, the loop stops and the vertices moved so far stay
                // moved.
                break;
            }

            groundPosition.y += zOffset; // Mesh 표면의 Z-Fighting 방지
            groundPosition = ballShadow.transform.InverseTransformPoint(groundPosition);

            sphere_vertices[i] = groundPosition; // 조정된 정점 좌표 메모리에 임시 저장
        }

        shadowMesh.vertices = sphere_vertices; // Mesh 최종 보정된 콜라이더 정점 업로드
        shadowMesh.UploadMeshData(false); // Mesh 내보내기 
    }

    private void AdjustBallShadowReSet()
    {
        _shadowMesh.vertices = _init_vertices;
        _shadowMesh.UploadMeshData(false);
    }

}
