/*
 * Sways a flagstick's bones with the hole's wind and raises the stick when a putted ball enters
 * its trigger sphere. Hole setup stores the wind. A shot arms the trigger only for putts, or for
 * every shot in the near-pin 3D scene, and replay start also arms it. Shot or replay completion
 * shows the hole mesh again, disarms the trigger and returns the stick to its origin.
 */
using System.Collections;
using UnityEngine;

public class IVHoleStick : MonoBehaviour
{
    /// <summary>
    /// Sway scale for each bone, indexed together with _bones, so _bones can hold at most four
    /// entries; the first bone turns a tenth as far as the last.
    /// </summary>
    private float[] _weights = new float[] { 0.1f, 0.25f, 0.5f, 1f };
    [SerializeField] private Transform[] _bones;
    [SerializeField] private float _speed;
    [SerializeField] private float _upTime = 0.75f;
    [SerializeField] private float _upHeight = 0.5f;
    private Vector3 _windDirection;
    private float _windSpeed;
    private float _time = 0;
    private bool _isPutt;

    [Space]
    [SerializeField] private MeshRenderer _stick_hole;
    [SerializeField] private SkinnedMeshRenderer _stick;

    [SerializeField] private SphereCollider _collider;

    private void Awake()
    {
        if (_collider == null)
        {
            _collider = GetComponent<SphereCollider>();
        }
        IVGameEvent.AddListener(IVGameEventEnum.ReplayStart, OnReplayStart);
        IVGameEvent.AddListener(IVGameEventEnum.ReplayDone, OnReplayDone);
        IVGameEvent.AddListener(IVGameEventEnum.SetHole, OnSetupHole);
        IVGameEvent.AddListener(IVGameEventEnum.Shot, OnShot);
        IVGameEvent.AddListener(IVGameEventEnum.ShotDone, OnShotDone);
    }

    private void OnDestroy()
    {
        IVGameEvent.RemoveListener(IVGameEventEnum.ReplayStart, OnReplayStart);
        IVGameEvent.RemoveListener(IVGameEventEnum.ReplayDone, OnReplayDone);
        IVGameEvent.RemoveListener(IVGameEventEnum.SetHole, OnSetupHole);
        IVGameEvent.RemoveListener(IVGameEventEnum.Shot, OnShot);
        IVGameEvent.RemoveListener(IVGameEventEnum.ShotDone, OnShotDone);
    }

    private void OnReplayDone()
    {
        _stick_hole.enabled = true;
        _collider.enabled = false;
        transform.localPosition = Vector3.zero;
    }

    private void OnReplayStart()
    {
        _collider.enabled = true;
    }

    public void SetStickSize(Vector3 size)
    {
        // Scales the first child of the first child, so the hierarchy must have at least two
        // levels below this object.
        transform.GetChild(0).GetChild(0).transform.localScale = size;
    }

    private void OnShotDone()
    {
        _stick_hole.enabled = true;
        _collider.enabled = false;
        transform.localPosition = Vector3.zero;
    }

    private void OnShot()
    {
        _isPutt = IVGameData.CurrentPlayer.isPutt;
        if(IVSceneController.CurrentScene == IVSceneEnum.NEARPIN3D_SCENE)
        {
            _isPutt = true;
        }
        if (_isPutt)
        {
            _collider.enabled = true;
        }
    }

    private void OnSetupHole()
    {
        // Wind direction is kept as a yaw-only vector. A direction of 0 makes it zero, and Update
        // then leaves the bones still.
        _windDirection = new Vector3(0, IVGameData.WindDirection, 0);
        _windSpeed = IVGameData.WindSpeed;
    }

    private void Update()
    {
        // Amplitude is a quarter of the wind speed, and the phase advances at half of _speed times
        // wind speed. With wind speed 4 and _speed 1 this is sin(2·_time), so the last bone swings
        // ±1 degree.
        float sinWave = Mathf.Sin(_time * _speed * _windSpeed * 0.5f) * (_windSpeed * 0.25f);

        if (_windDirection != Vector3.zero)
        {
            for (int i = 0; i < _bones.Length; i++)
            {
                _bones[i].localRotation = Quaternion.AngleAxis(sinWave * _weights[i], Quaternion.LookRotation(_windDirection).eulerAngles);
            }
        }

        _time += Time.deltaTime;

        if (IVGameData.CurrentPlayer == null)
        {
            return;
        }

        IVFieldChecker.MaskType maskType = IVGameData.CurrentPlayer.BallFieldInfo.MaskType;

        // NOTE: fix stick render queue outside game3d
        if (IVSceneController.CurrentScene != IVSceneEnum.GAME3D_SCENE)
        {
            if (maskType == IVFieldChecker.MaskType.MT_GREEN || maskType == IVFieldChecker.MaskType.MT_APRON)
            {
                // Green or apron lies get a higher queue value than other lies, which changes draw
                // order. Renderer.material gives each renderer its own material instance, so the
                // shared asset is left unchanged.
                _stick.material.renderQueue = 2998;
                _stick_hole.material.renderQueue = 2998;
            }
            else
            {
                _stick.material.renderQueue = 2000;
                _stick_hole.material.renderQueue = 2000;
            }
        }
    }

    private void OnTriggerEnter(Collider other)
    {
        // The lift runs at most once per shot, because the coroutine hides the hole mesh and only
        // shot or replay completion shows it again.
        if (other.transform.CompareTag("Ball") && _isPutt && _stick_hole.enabled == true)
        {
            _collider.enabled = false;
            StartCoroutine(StickUpCoroutine());
        }
    }

    // NOTE: temp code for stick ball in animation effect
    private IEnumerator StickUpCoroutine()
    {
        // A zero _upTime skips the lift entirely, which also avoids dividing by zero below, and
        // the hole mesh stays visible.
        if(_upTime == 0)
        {
            yield break;
        }

        _stick_hole.enabled = false;
        float time = 0f;

        Vector3 targetPos = Vector3.zero + Vector3.up * _upHeight;

        while (time < _upTime)
        {
            // With _upTime 0.75 and _upHeight 0.5, the stick sits 0.25 up at 0.375 seconds.
            transform.localPosition = Vector3.Lerp(Vector3.zero, targetPos, time / _upTime);

            time += Time.deltaTime;
            yield return null;
        }
    }
}
