/*
 * Lets the player step a setting through its option list with up and down buttons. Set loads the
 * list and the current index, and the buttons move _current within _min.._max while refreshing the
 * text through the option viewer. Nothing is saved until OK writes the index back to the setting
 * manager.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class IVGameSettingPopupUpdown : IVGameSettingPopup
{
    [SerializeField] IVLocalizedText _valueText;
    [SerializeField] Button _upButton;
    [SerializeField] Button _downButton;

    IVGameSettingEnum _gameSetting;
    IVGameSettingOptionViewer _optionViewr;
    List<object> _optionList;
    /// <summary>
    /// Index into _optionList. The stored setting is read and written as this int.
    /// </summary>
    int _current;
    int _min;
    int _max;

    protected override void Awake()
    {
        base.Awake();

        _upButton.onClick.AddListener(OnUpButtonClick);
        _downButton.onClick.AddListener(OnDownButtonClick);
        _OKButton.onClick.AddListener(() =>
        {
            IVGameSettingManager.SetGameSettingWithGameSettingEnum(_gameSetting, _current);
        }
        );
    }

    //설정에 표시할 값.
    public override void Set(IVGameSettingEnum gameSetting)
    {
        this._gameSetting = gameSetting;
        this._optionViewr = IVGameSettingOptionViewerFactory.GetViewer(gameSetting);
        _title.text = LocalizeTitle(gameSetting);
        _optionList = IVGameSettingManager.GetGameSettingOptionList(gameSetting);
        _current = (int)IVGameSettingManager.GetGameSettingFromGameSettingEnum(gameSetting);
        _min = 0;
        // With five options the range is 0..4.
        _max = _optionList.Count - 1;
        // The initial text comes from the viewer's current value, while later clicks show
        // GetOptionValue(_current).
        _valueText.text = _optionViewr.GetCurrentOptionValue();
    }

    void OnUpButtonClick()
    {
        // At _max the click is ignored instead of wrapping around to _min.
        if (_current < _max)
        {
            _current++;
            _valueText.text = _optionViewr.GetOptionValue(_current);
        }
    }

    void OnDownButtonClick()
    {
        if (_current > _min)
        {
            _current--;
            _valueText.text = _optionViewr.GetOptionValue(_current);
        }
    }
}
