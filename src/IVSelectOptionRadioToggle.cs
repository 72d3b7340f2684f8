using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// USB 선택의 IVSelectPanelUI 요소
/// Toggle 컴포넌트가 적용된 선택창
/// </summary>
public class IVSelectOptionRadioToggle : MonoBehaviour
{
    [SerializeField]
    private IVLocalizedText _title;
    [SerializeField]
    private Toggle _toggle;

    public void Set(string title, bool isOn, ToggleGroup toggleGroup, Action callback = null)
    {
        _title.text = title;
        _toggle.isOn = isOn;
        _toggle.group = toggleGroup;

        // A new listener is added on every call, so calling Set more than once runs the callback
        // once per call; it fires only when the toggle turns on.
        _toggle.onValueChanged.AddListener((v) =>
        {
            if (v)
                callback?.Invoke();
        });
    }
}
