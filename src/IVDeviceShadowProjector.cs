/*
 * Projects a device mesh onto the ground along a light direction, by raycasting its vertices and
 * writing the hit points into a mesh copy shown through a separate MeshFilter. Start must run
 * before SetDeviceShadow. Each call to SetDeviceShadow rewrites every vertex of the copy.
 */
using UnityEngine;

public class IVDeviceShadowProjector : MonoBehaviour
{
    [SerializeField]
    private MeshFilter _shadowMesh;
    
    private Mesh _deviceMesh;
    private MeshRenderer _shadowMeshRen;

    private Vector3[] _deviceVertices;
    private Vector3[] _shadowVertices;

    private const float OffsetY = 0.01f;
    
    private void Start()
    {
        _deviceMesh = GetComponent<MeshFilter>().sharedMesh;
        _deviceVertices = _deviceMesh.vertices;
        _shadowMeshRen = _shadowMesh.GetComponent<MeshRenderer>();
        
        // Copying the mesh keeps the vertex writes off the device's own shared mesh.
        _shadowMesh.sharedMesh = Instantiate(_deviceMesh);
        _shadowVertices = new Vector3[_deviceVertices.Length];
    }

    public void SetShadowActive(bool on)
    {
        _shadowMeshRen.enabled = on;
    }
    public void SetDeviceShadow(Vector3 lightAngles)
    {
        Vector3 lightDirection = Quaternion.Euler(lightAngles) * Vector3.forward;
        
        int n = 0;
        foreach (var vertex in _deviceVertices)
        {
            Vector3 worldVertex = transform.TransformPoint(vertex);
            
            RaycastHit hit;
            // Only vertices at or above the local origin's height are cast, up to 100 units. The
            // other vertices, and any that miss, keep the device's own position.
            if (vertex.y >= 0 &&
                Physics.Raycast(worldVertex, lightDirection, out hit, 100f, 
                IVUtil.FindLayerMask("Onemesh") | IVUtil.FindLayerMask("Green")))
            {
                _shadowVertices[n] = transform.InverseTransformPoint(hit.point + Vector3.up*OffsetY);
            }
            else
            {
                _shadowVertices[n] = vertex;
            }
            n++;
        }

        _shadowMesh.sharedMesh.vertices = _shadowVertices;
    }
}
