/*
 * Rotates the skybox material continuously. Awake subscribes to game events and loads the skybox
 * texture through the addressable manager. Scene initialization starts the rotation coroutine, and
 * each new hole sets the spin direction from the wind and target directions. OnDestroy
 * unsubscribes and releases the texture.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Events;

public class IVRotateSkybox : MonoBehaviour
{
    [SerializeField] private float _rotationSpeed = .25f;
    [Space, SerializeField] private string _skyboxTextureKey = "skybox_texture";

    [SerializeField] private Material _skybox;

    private Coroutine _rotateSkyCor;
    private float _skyRotation;

    private float _rotationDir = -1f;

    private void Awake()
    {
        IVGameEvent.AddListener(IVGameEventEnum.SetHole, OnSetHole);
        IVGameEvent.AddListener(IVGameEventEnum.InitializedScene, OnInitializedScene);

        StartCoroutine(SingletonMonoBehaviour<IVAddressableManager>.Instance.LoadAssetAsync<Texture>(_skyboxTextureKey, false, (Texture texture) =>
        {
            _skybox.SetTexture("_Tex", texture);
            // Rotation continues from the value stored in the material.
            _skyRotation = _skybox.GetFloat("_Rotation");
        }));
    }

    private void OnDestroy()
    {
        IVGameEvent.RemoveListener(IVGameEventEnum.SetHole, OnSetHole);
        IVGameEvent.RemoveListener(IVGameEventEnum.InitializedScene, OnInitializedScene);
        SingletonMonoBehaviour<IVAddressableManager>.Instance?.ReleaseAsset(_skyboxTextureKey);
    }

    private void OnInitializedScene()
    {
        SetRotateSky(true);
    }

    public void SetRotateSky(bool on)
    {
        // Any running rotation is stopped first, so at most one rotation coroutine exists.
        if(_rotateSkyCor != null)
        {
            StopCoroutine(_rotateSkyCor);
            _rotateSkyCor = null;
        }
        if (on)
        {
            _rotateSkyCor = StartCoroutine(RotateSky());
        }
    }

    private IEnumerator RotateSky()
    {
        while (true)
        {
            // Advances by `_rotationSpeed` degrees per second, with the sign coming only from
            // `_rotationDir`, and wraps into [0,360).
            _skyRotation = Mathf.Repeat(_skyRotation + Mathf.Abs(_rotationSpeed) * _rotationDir * Time.deltaTime, 360f);
            _skybox.SetFloat("_Rotation", _skyRotation);
            yield return null;
        }
    }

    private void OnSetHole()
    {
        float windDir = IVGameData.WindDirection;
        float dirFrom = Mathf.Repeat(IVGameData.TargetDirection - windDir, 360);
        // `Repeat` keeps the value in [0,360). Target 90 and wind 30 give 60, so the spin is +1,
        // and a result of 180 or more gives -1.
        _rotationDir = dirFrom >= 0 && dirFrom < 180 ? 1 : -1;
    }
}
