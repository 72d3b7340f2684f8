/*
 * Button that flips the driving range between graphic and data mode through the shared
 * IVGameData.IsDataMode flag. Each flip activates the matching shot checker, keeps the camera work
 * only in graphic mode and raises the matching mode event. From a shot until the next scene
 * initialization the button is disabled and its visuals hidden.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class IVDataModeSwitch : MonoBehaviour
{
    [SerializeField]
    private IVShotChecker _graphicModeShotChecker;

    [SerializeField]
    private IVShotChecker _dataModeShotChecker;

    [SerializeField]
    private GameObject _cameraWork;

    [Space]
    [SerializeField]
    private TMP_Text _title;

    [SerializeField]
    private Image _backgroundImg;

    [Space]
    [SerializeField]
    private Vector2 _fixedTitleAnchoredPosition;

    [Space]
    [SerializeField]
    private IVDrivingRangesDataModeSystem _dataModeSystem;

    private Button _btn;

    private void Awake()
    {
        IVGameEvent.AddListener(IVGameEventEnum.Shot, OnShot);
        IVGameEvent.AddListener(IVGameEventEnum.InitializedScene, OnInitializedScene);

        _btn = GetComponent<Button>();
    }

    private void Start()
    {
        _btn.onClick.AddListener(SwitchDrivingRangeMode);
        _title.GetComponent<RectTransform>().anchoredPosition = _fixedTitleAnchoredPosition;
    }

    private void SwitchDrivingRangeMode()
    {
        // The flag is toggled first because the activations and the event choice below all read
        // the new value.
        IVGameData.IsDataMode = !IVGameData.IsDataMode;

        _graphicModeShotChecker.gameObject.SetActive(!IVGameData.IsDataMode);
        _dataModeShotChecker.gameObject.SetActive(IVGameData.IsDataMode);
        _cameraWork.gameObject.SetActive(!IVGameData.IsDataMode);

        if (IVGameData.IsDataMode)
        {
            IVGameEvent.RaiseEvent(IVGameEventEnum.SwitchDataMode);
        }
        else
        {
            IVGameEvent.RaiseEvent(IVGameEventEnum.SwitchGraphicMode);
        }
    }

    private void OnDestroy()
    {
        IVGameEvent.RemoveListener(IVGameEventEnum.Shot, OnShot);
        IVGameEvent.RemoveListener(IVGameEventEnum.InitializedScene, OnInitializedScene);

        // Resetting the shared flag on destroy makes the next load start in graphic mode instead
        // of inheriting data mode.
        IVGameData.IsDataMode = false;
    }

    private void OnInitializedScene()
    {
        ButtonActive(true);
    }

    private void OnShot()
    {
        ButtonActive(false);
    }

    /// <summary>
    /// Turning the button off also hides its background and title, and blocks clicks so modes are
    /// not switched while a shot plays out.
    /// </summary>
    private void ButtonActive(bool on)
    {
        _btn.interactable = on;
        _backgroundImg.gameObject.SetActive(on);
        _title.gameObject.SetActive(on);
    }
}
