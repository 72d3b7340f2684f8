/*
 * Builds the spin-measurement option popup. Set loads an optional reference image over HTTP and
 * spawns one radio toggle per option from the setting manager. It then chains keyboard and gamepad
 * navigation through the toggles, the optional advanced block and the OK button. Picking a toggle
 * saves the setting at once and swaps the two description keys and the advanced block's
 * visibility. _toggleItems and _navigated are shared between Set, SetNavigation and
 * SetListContainerNavigation, and SetNavigation must run before the advanced block can be linked
 * into the chain.
 */
using System.Collections.Generic;
using BestHTTP;
using UnityEngine;
using UnityEngine.UI;

public class IVGameSettingPopupSpinMode : IVGameSettingPopup
{
    [SerializeField] GameObject _radioButtonPrefab;
    [SerializeField] Transform _radioButtonContainer;
    [SerializeField] IVLocalizedText _spinMeasureDescription1;
    [SerializeField] IVLocalizedText _spinMeasureDescription2;
    [SerializeField] Button _listButton;
    [SerializeField] GameObject _advancedListContainer;
    [SerializeField] RawImage _advancedListImage;

    /// <summary>
    /// The ToggleGroup on this same GameObject is fetched in Awake and keeps the spawned radio
    /// buttons mutually exclusive.
    /// </summary>
    ToggleGroup _toggleGroup;
    /// <summary>
    /// Holds the Selectables of the spawned toggles in creation order. SetNavigation links
    /// neighbours by index, and the last entry is the one joined to the advanced block or the OK
    /// button.
    /// </summary>
    List<Selectable> _toggleItems = new List<Selectable>();
    /// <summary>
    /// Becomes true once SetNavigation has built the base chain. Until then,
    /// SetListContainerNavigation returns without touching anything.
    /// </summary>
    bool _navigated;

    protected override void Awake()
    {
        base.Awake();

        _toggleGroup = GetComponent<ToggleGroup>();
    }

    //설정에 표시할 값.
    public override void Set(IVGameSettingEnum gameSetting)
    {
        _title.text = LocalizeTitle(gameSetting);

        try
        {
            // The request is sent asynchronously. The texture is applied only when the request
            // finished and the RawImage still exists, because Unity's bool check turns false once
            // it is destroyed. Exceptions thrown while building the URI or sending are swallowed,
            // so the popup still opens, just without the image.
            new HTTPRequest(new System.Uri(SingletonMonoBehaviour<IVConfigManager>.Instance.Config["image_resorces"]["spin_measure_advncaed"].ToString()), (request, response) =>
            {
                if (request.State == HTTPRequestStates.Finished && _advancedListImage)
                {
                    _advancedListImage.texture = response.DataAsTexture2D;
                }
            }).Send();
        }
        catch
        {
            // 응답을 받지 못한 경우 이미지 없이 출력
        }

        // Set expects the stored value to be a SpinMeasurementOption, because this cast throws for
        // any other type.
        SpinMeasurementOption option = (SpinMeasurementOption)IVGameSettingManager.GetGameSettingFromGameSettingEnum(gameSetting);
        List<object> optionList = IVGameSettingManager.GetGameSettingOptionList(gameSetting);
        // Each description key is the option's localization key plus a suffix, so key K gives
        // "K.Description1" and "K.Description2".
        _spinMeasureDescription1.UpdateLocalizeKey(IVGameSettingManager.GetGameSettingOptionLocalizationKey(option) + ".Description1");
        _spinMeasureDescription2.UpdateLocalizeKey(IVGameSettingManager.GetGameSettingOptionLocalizationKey(option) + ".Description2");
        // The advanced block is visible only while Measurement is the current option.
        _advancedListContainer.SetActive(option == SpinMeasurementOption.Measurement);

        foreach (var optionValue in optionList)
        {
            var optionLabel = IVGameSettingManager.GetLocalizedGameSettingOption(optionValue);
            // Both sides are compared as strings because optionValue is a boxed object and option
            // is the enum. Matching names mark the initially selected toggle.
            var isSelected = optionValue.ToString() == option.ToString();
            var itemGo = Instantiate(_radioButtonPrefab);
            // Passing false for worldPositionStays keeps the prefab's local layout under the
            // container.
            itemGo.transform.SetParent(_radioButtonContainer, false);
            itemGo.SetActive(true);

            var select = itemGo.GetComponent<IVSelectOptionRadioToggle>();
            if (select != null)
            {
                // The callback saves the choice immediately rather than on OK. It repeats the
                // startup logic for the descriptions and the advanced block, then rewires
                // navigation to match the new visibility.
                select.Set(optionLabel, isSelected, _toggleGroup, () =>
                {
                    // 하위 설정 처리하기!!
                    IVGameSettingManager.SetGameSettingWithGameSettingEnum(gameSetting, optionValue);

                    _spinMeasureDescription1.UpdateLocalizeKey(IVGameSettingManager.GetGameSettingOptionLocalizationKey(optionValue) + ".Description1");
                    _spinMeasureDescription2.UpdateLocalizeKey(IVGameSettingManager.GetGameSettingOptionLocalizationKey(optionValue) + ".Description2");
                    _advancedListContainer.SetActive((SpinMeasurementOption)optionValue == SpinMeasurementOption.Measurement);
                    SetListContainerNavigation(_advancedListContainer.activeSelf);
                });

                // select된 그룹으로 이동한다!!
                if (isSelected)
                {
                    // The selected toggle becomes the popup's initial focus target.
                    _firstSelectedObject = select.gameObject;
                }

                // navigation을 위해서 별도 리스트 업
                _toggleItems.Add(itemGo.GetComponent<Selectable>());
            }                
        }

        // The order matters: SetNavigation links the toggles and sets _navigated, and only then
        // can the container call insert the advanced block between the last toggle and OK.
        SetNavigation();
        SetListContainerNavigation(_advancedListContainer.activeSelf);

        _OKButton.onClick.AddListener(
            () =>
            {
                Close(true);

                // 방위각 설정 (Atan)을 선택했을 때 SQGConnector.CONNECTED_DEVICE_OS_VERSION > 1.1 인 경우 팝업 띄우기
                if(IVGameSettingManager.SpinMeasurement == SpinMeasurementOption.Calculation && 
                    SingletonMonoBehaviour<SQGConnector>.Instance.IsBLEConnected &&
                    IVUtil.CompareFirmwareVersions(SQGConnector.CONNECTED_DEVICE_OS_VERSION, "1.1") > 0)
                {
                    IVPopupManager.CreatePopup<bool>("Popup/IVSystemUpdatePopup", null);
                    IVGameSettingManager.SpinMeasurement = SpinMeasurementOption.Calculation;
                }
            }
        );

        _listButton.onClick.AddListener(
            () =>
            {
                // The list button only flips the image's visibility; the container itself stays as
                // it is.
                _advancedListImage.enabled = !_advancedListImage.enabled;
            }
        );
    }

    void SetNavigation()
    {
        // Links each toggle to the next in both directions. With toggles A, B and C this gives A
        // down to B, B up to A, B down to C, and C up to B.
        for (int i = 0; i < _toggleItems.Count - 1; i++)
        {
            var current = _toggleItems[i];
            var next = _toggleItems[i + 1];

            Extension.SetSelectDown(current, next);
            Extension.SetSelectUp(next, current);
        }

        Extension.SetSelectDown(_toggleItems[_toggleItems.Count - 1], _OKButton);
        Extension.SetSelectUp(_OKButton, _toggleItems[_toggleItems.Count - 1]);

        _navigated = true;
    }

    void SetListContainerNavigation(bool showListContainer)
    {
        if (!_navigated)
        {
            return;
        }

        // The first Selectable under the advanced container is the single focus stop inserted into
        // the chain.
        var srcSelectable = _advancedListContainer.GetComponentInChildren<Selectable>();

        // When the block is shown, the chain runs last toggle, then advanced item, then OK. When
        // it is hidden, the last toggle links straight to OK again, which undoes the insertion.
        if (showListContainer)
        {
            Extension.SetSelectDown(_toggleItems[_toggleItems.Count - 1], srcSelectable);
            Extension.SetSelectUp(srcSelectable, _toggleItems[_toggleItems.Count - 1]);
            Extension.SetSelectDown(srcSelectable, _OKButton);            
            Extension.SetSelectUp(_OKButton, srcSelectable);
        }
        else
        {
            Extension.SetSelectDown(_toggleItems[_toggleItems.Count - 1], _OKButton);
            Extension.SetSelectUp(_OKButton, _toggleItems[_toggleItems.Count - 1]);
        }
    }
}
