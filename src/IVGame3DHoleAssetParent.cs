using UnityEngine;

/// <summary>
/// Serialized references to one hole's objects: centre point, info, meshes, pole, pole line and
/// hazard escape. They are exposed read-only.
/// </summary>
public class IVGame3DHoleAssetParent : MonoBehaviour
{
    [SerializeField] private GameObject _centerPoint;
    [SerializeField] private GameObject _info;
    [SerializeField] private GameObject _obMesh;
    [SerializeField] private GameObject _oneMesh;
    [SerializeField] private GameObject _pole;
    [SerializeField] private GameObject _poleLine;
    [SerializeField] private GameObject _hazardEscape;

    public GameObject CenterPoint { get { return _centerPoint; } }
    public GameObject Info { get { return _info; } }
    public GameObject ObMesh { get { return _obMesh; } }
    public GameObject OneMesh { get { return _oneMesh; } }
    public GameObject Pole { get { return _pole; } }
    public GameObject PoleLine { get { return _poleLine; } }
    public GameObject HazardEscape { get { return _hazardEscape; } }
}
