/*
 * Toggles between the full club data view and the dispersion view, and moves a switch knob and an
 * On/Off label to match. Start forces the off state, so the scene opens on the full view.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
public class IVDatamodeClubViewSwitch : MonoBehaviour
{
    [SerializeField]
    private GameObject _fullClubDataView;

    [SerializeField]
    private GameObject _dispersionClubDataView;

    [Space]
    [SerializeField]
    private IVLocalizedText _title;

    [SerializeField]
    private RectTransform _circleRect;

    [Space]
    [SerializeField]
    private IVDrivingRangesDataModeSystem _dataModeSystem;

    private Vector2 anchoredPositionOn = new Vector2(38.5f, 0f);
    private Vector2 anchoredPositionOff = new Vector2(-38.5f, 0f);

    private void Start()
    {
        OnToggleChanged(false);
    }

    public void OnToggleChanged(bool isOn)
    {
        _fullClubDataView.SetActive(!isOn);
        _dispersionClubDataView.SetActive(isOn);

        string onOffKey = isOn ? IVGameSettingManager.GetGameSettingOptionLocalizationKey(OnOffOption.On) : IVGameSettingManager.GetGameSettingOptionLocalizationKey(OnOffOption.Off);
        _title.UpdateLocalizeKey(onOffKey);

        Vector2 anchoredPosInit = isOn ? anchoredPositionOn : anchoredPositionOff;
        _circleRect.anchoredPosition = anchoredPosInit;

        // The label sits on the side opposite the knob at half its offset: when on, the knob is at
        // (38.5, 0) and the label at (-19.25, 0).
        Vector2 titleAnchoredPosInit = isOn ? anchoredPositionOff * 0.5f : anchoredPositionOn * 0.5f;
        _title.rectTransform.anchoredPosition = titleAnchoredPosInit;

        // The vector line is visible only together with the full view.
        _dataModeSystem.VisibleVectorLine(!isOn);
    }
}
