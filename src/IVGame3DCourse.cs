using AwesomeTechnologies.VegetationSystem;
using UnityEngine;

/// <summary>
/// Serialized references to one course's root object, its vegetation system, its tree colliders and
/// its structures, exposed read-only to other code.
/// </summary>
public class IVGame3DCourse : MonoBehaviour
{
    [SerializeField] private GameObject _course;
    [SerializeField] private VegetationSystemPro _vsp;
    [SerializeField] private GameObject _treeColliders;
    [SerializeField] private GameObject[] _structures;

    public GameObject Course { get { return _course; } }
    public VegetationSystemPro VSP { get { return _vsp; } }
    public GameObject TreeColliders { get { return _treeColliders; } }
    public GameObject[] Structures { get { return _structures; } }
}
