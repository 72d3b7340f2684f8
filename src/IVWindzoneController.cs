/*
 * When a hole is set, configures the WindZone, scaling main wind from the game's wind speed and
 * turning the zone to the game's wind direction.
 */
using UnityEngine;

[RequireComponent(typeof(WindZone))]
public class IVWindzoneController : MonoBehaviour
{
    [Range(0, 0.1f)] [SerializeField] private float _minWind = 0.05f;
    [Range(0, 0.5f)] [SerializeField] private float _maxWind = 0.2f;

    private WindZone _windZone;

    #region UNITY_FUNC

    private void Awake()
    {
        IVGameEvent.AddListener(IVGameEventEnum.SetHole, SetupWindParameter);
        _windZone = GetComponent<WindZone>();
    }

    private void OnDestroy()
    {
        IVGameEvent.RemoveListener(IVGameEventEnum.SetHole, SetupWindParameter);
    }

    #endregion

    private void SetupWindParameter()
    {
        // Wind speed 0 to 10 maps linearly to _minWind through _maxWind. For example, 5 with the
        // defaults gives 0.125, and Mathf.Lerp clamps speeds above 10 to _maxWind.
        _windZone.windMain = Mathf.Lerp(_minWind, _maxWind, IVGameData.WindSpeed / 10f);
        _windZone.windTurbulence = 0.05f;
        _windZone.windPulseMagnitude = 1f;
        _windZone.windPulseFrequency = 0.25f;
        // The wind direction is applied as a yaw in degrees about the Y axis.
        _windZone.transform.localEulerAngles = new Vector3(0, IVGameData.WindDirection, 0);
    }
}
