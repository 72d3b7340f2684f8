/*
 * Swaps the material of any ball inside this trigger for a private copy of a conversion material,
 * tinted with the ball's colour. The ball's recorded material is restored when it leaves or when
 * the scene is reinitialised. Each ball's first material is recorded once, together with a flag
 * saying whether the swap is active.
 */
using System.Collections.Generic;

using UnityEngine;

public class IVBallVisualAreaController : MonoBehaviour
{
    private Dictionary<GameObject, bool> _ballTriggers = new Dictionary<GameObject, bool>();
    private Dictionary<GameObject, Material> _prevMaterials = new Dictionary<GameObject, Material>();
    private List<GameObject> _balls = new List<GameObject>();

    [SerializeField]
    private Material _convertMaterial;

    private void Awake()
    {
        // Uses an instance copy, so setting its colour does not change the shared asset.
        _convertMaterial = Instantiate(_convertMaterial);
        IVGameEvent.AddListener(IVGameEventEnum.InitializedScene, OnInitializedScene);
    }

    private void OnDestroy()
    {
        IVGameEvent.RemoveListener(IVGameEventEnum.InitializedScene, OnInitializedScene);
    }

    private void OnTriggerEnter(Collider other)
    {
        if (other.CompareTag("Ball"))
        {
            MeshRenderer meshRenderer = other.gameObject.GetComponent<MeshRenderer>();
            if(!_ballTriggers.ContainsKey(other.gameObject))
            {
                _balls.Add(other.gameObject);
                // Recorded only on first entry, so later entries never store the conversion
                // material as the original.
                _prevMaterials[other.gameObject] = meshRenderer.sharedMaterial;
            }
            _ballTriggers[other.gameObject] = true;
            // One copy is shared by all balls inside, so its colour is that of the last ball to
            // enter.
            _convertMaterial.color = meshRenderer.sharedMaterial.color;
            meshRenderer.sharedMaterial = _convertMaterial;
        }
    }

    private void OnTriggerExit(Collider other)
    {
        SetTriggerExit(other.gameObject);
    }

    private void OnInitializedScene()
    {
        for(int i = 0; i < _balls.Count; ++i)
        {
            SetTriggerExit(_balls[i]);
        }
   
    }

    private void SetTriggerExit(GameObject go)
    {
        if(_ballTriggers.TryGetValue(go, out bool value) == false)
        {
            return;
        }

        // Restores only when the swap is active, so repeated exits and reinit calls do nothing.
        if(value == true)
        {
            MeshRenderer meshRenderer = go.GetComponent<MeshRenderer>();
            meshRenderer.sharedMaterial = _prevMaterials[go];
            _ballTriggers[go] = false;
        }
    }
}
