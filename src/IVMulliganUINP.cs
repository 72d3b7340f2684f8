/*
 * Mulligan button that appears on each scene initialization unless a mulligan or a
 * distance-setting change has happened since the previous one, and hides on each shot. Pressing it
 * raises the Mulligan game event and hides the button. The InitializedScene listener is only added
 * after the first SceneLoaded event.
 */
using UnityEngine;
using UnityEngine.UI;

public class IVMulliganUINP : MonoBehaviour
{
    [SerializeField] private GameObject _parentUI;
    [SerializeField] private Button _button;

    private bool _useMulligan = false;

    private void Awake()
    {
        IVGameEvent.AddListener(IVGameEventEnum.SceneLoaded, OnSceneLoaded);
        IVGameEvent.AddListener(IVGameEventEnum.Shot, Hide);
        IVGameSettingManager.AddListener(IVGameSettingEnum.NP_DistanceMode, OnDistanceSettingChanged);
        IVGameSettingManager.AddListener(IVGameSettingEnum.NP_DistanceFixed, OnDistanceSettingChanged);
        IVGameSettingManager.AddListener(IVGameSettingEnum.NP_DistanceMin, OnDistanceSettingChanged);
        IVGameSettingManager.AddListener(IVGameSettingEnum.NP_DistanceMax, OnDistanceSettingChanged);
    }

    private void Start()
    {
        _button.onClick.AddListener(UseMulligan);
        Hide();
    }

    private void OnDestroy()
    {
        IVGameEvent.RemoveListener(IVGameEventEnum.InitializedScene, OnInitializedScene);
        IVGameEvent.RemoveListener(IVGameEventEnum.Shot, Hide);
        IVGameSettingManager.RemoveListener(IVGameSettingEnum.NP_DistanceMode, OnDistanceSettingChanged);
        IVGameSettingManager.RemoveListener(IVGameSettingEnum.NP_DistanceFixed, OnDistanceSettingChanged);
        IVGameSettingManager.RemoveListener(IVGameSettingEnum.NP_DistanceMin, OnDistanceSettingChanged);
        IVGameSettingManager.RemoveListener(IVGameSettingEnum.NP_DistanceMax, OnDistanceSettingChanged);
    }

    private void OnSceneLoaded()
    {
        // Unsubscribes itself, so InitializedScene is subscribed exactly once, on the first scene
        // load.
        IVGameEvent.RemoveListener(IVGameEventEnum.SceneLoaded, OnSceneLoaded);
        IVGameEvent.AddListener(IVGameEventEnum.InitializedScene, OnInitializedScene);
    }

    private void OnInitializedScene()
    {
        // A true flag means this initialization followed a mulligan or a distance change, so the
        // button stays hidden. The flag then resets, so the next initialization shows it again.
        if (_useMulligan == false)
        {
            Show();
        }
        else
        {
            Hide();
        }
        _useMulligan = false;
    }

    private void Show()
    {
        _parentUI.SetActive(true);
    }

    private void Hide()
    {
        _parentUI.SetActive(false);
    }

    private void UseMulligan()
    {
        _useMulligan = true;
        IVGameEvent.RaiseEvent(IVGameEventEnum.Mulligan);
        Hide();
    }

    private void OnDistanceSettingChanged(object arg0)
    {
        // A distance setting change counts like a used mulligan and suppresses the button at the
        // next scene initialization.
        _useMulligan = true;
    }
}
