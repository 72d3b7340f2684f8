/*
 * Keeps a setting button bound to the right distance setting for the NP or the PT group, chosen by
 * _isNP. In Fixed mode the button edits the fixed distance. In any other mode it edits the maximum
 * and also listens for changes to the minimum. A change of distance unit re-runs the same mode
 * handling so the button refreshes, and OnDestroy removes every listener the helper may have
 * added.
 */
using UnityEngine;

/// <summary>
/// Awake and Start of this script run after those of scripts at the default execution order.
/// </summary>
[DefaultExecutionOrder(10)]
public class IVDistanceSettingButtonHelper : MonoBehaviour
{
    [SerializeField] private IVGameSettingButton _settingButton;
    [SerializeField] private bool _isNP;
    
    private void Awake()
    {
        if (_isNP)
        {
            IVGameSettingManager.AddListener(IVGameSettingEnum.NP_DistanceMode, OnDistanceModeChanged); 
        }
        else
        {
            IVGameSettingManager.AddListener(IVGameSettingEnum.PT_DistanceMode, OnDistanceModeChanged);
        }

        IVGameSettingManager.AddListener(IVGameSettingEnum.DistanceUnit, OnDistanceUnitChanged);
    }

    private void Start()
    {
        // Start applies the current mode once, because Awake only registers for later changes.
        if (_isNP)
        {
            OnDistanceModeChanged(IVGameSettingManager.NP_DistanceMode);
        }
        else
        {
            OnDistanceModeChanged(IVGameSettingManager.PT_DistanceMode);
        }
    }

    private void OnDestroy()
    {
        if (_isNP)
        {
            IVGameSettingManager.RemoveListener(IVGameSettingEnum.NP_DistanceMode, OnDistanceModeChanged); 
            // The min listener is removed here as well, since the non-fixed branch may have added
            // it.
            IVGameSettingManager.RemoveListener(IVGameSettingEnum.NP_DistanceMin, _settingButton.OnValueChanged);
        }
        else
        {
            IVGameSettingManager.RemoveListener(IVGameSettingEnum.PT_DistanceMode, OnDistanceModeChanged);
            IVGameSettingManager.RemoveListener(IVGameSettingEnum.PT_DistanceMin, _settingButton.OnValueChanged);
        }

        IVGameSettingManager.RemoveListener(IVGameSettingEnum.DistanceUnit, OnDistanceUnitChanged);
    }

    /// <summary>
    /// The unit setting itself is not read; the current mode is simply applied again.
    /// </summary>
    private void OnDistanceUnitChanged(object setting)
    {
        if (_isNP)
        {
            OnDistanceModeChanged(IVGameSettingManager.NP_DistanceMode);
        }
        else
        {
            OnDistanceModeChanged(IVGameSettingManager.PT_DistanceMode);
        }
    }

    private void OnDistanceModeChanged(object setting)
    {
        // The setting arrives boxed, and this cast throws for anything that is not a
        // DistanceModeOption.
        DistanceModeOption mode = (DistanceModeOption)setting;

        if (mode == DistanceModeOption.Fixed)
        {
            if (_isNP)
            {
                // Fixed mode removes the min listener before switching the button, so changes to
                // the minimum no longer reach the button.
                IVGameSettingManager.RemoveListener(IVGameSettingEnum.NP_DistanceMin, _settingButton.OnValueChanged);
                _settingButton.ChangeGameSetting(IVGameSettingEnum.NP_DistanceFixed);
            }
            else
            {
                IVGameSettingManager.RemoveListener(IVGameSettingEnum.PT_DistanceMin, _settingButton.OnValueChanged);
                _settingButton.ChangeGameSetting(IVGameSettingEnum.PT_DistanceFixed);
            }
        }
        else
        {
            if (_isNP)
            {
                _settingButton.ChangeGameSetting(IVGameSettingEnum.NP_DistanceMax);
                // Any earlier min listener is removed first so repeated calls, for example after a
                // unit change, keep a single registration.
                IVGameSettingManager.RemoveListener(IVGameSettingEnum.NP_DistanceMin, _settingButton.OnValueChanged);
                IVGameSettingManager.AddListener(IVGameSettingEnum.NP_DistanceMin, _settingButton.OnValueChanged);
            }
            else
            {
                _settingButton.ChangeGameSetting(IVGameSettingEnum.PT_DistanceMax);
                IVGameSettingManager.RemoveListener(IVGameSettingEnum.PT_DistanceMin, _settingButton.OnValueChanged);
                IVGameSettingManager.AddListener(IVGameSettingEnum.PT_DistanceMin, _settingButton.OnValueChanged);
            }
        }
    }
}
