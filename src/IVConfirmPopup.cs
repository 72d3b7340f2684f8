/*
 * Shows a yes/no confirmation whose title is set by localization key. Awake wires both buttons to
 * Close, so OK ends the popup with true and No with false. Set should be called after creation to
 * choose the title.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class IVConfirmPopup : IVBasePopup<bool>
{
    #region SerializeField
    [SerializeField]
    private IVLocalizedText _titleText;
    [SerializeField]
    private Button _OKButton;
    [SerializeField]
    private IVLocalizedText _OKButtonText;
    [SerializeField]
    private Button _NoBotton;
    [SerializeField]
    private IVLocalizedText _NoButtonText;
    #endregion

    #region MonoBehaviourFunction
    private void Awake()
    {
        _OKButton.onClick.AddListener(() => { OnClickOK(); });
        _NoBotton.onClick.AddListener(() => { OnClickNo(); });
    }

    #endregion

    #region Action/Events

    public void OnClickOK()
    {
        Close(true);
    }

    public void OnClickNo()
    {
        Close(false);
    }

    #endregion

    #region private methods

    /// <summary>
    /// Swaps the title's localization key, so the shown text follows the current language.
    /// </summary>
    public void Set(string titleLocalizationKey)
    {
        _titleText.GetComponent<IVLocalizedText>().UpdateLocalizeKey(titleLocalizationKey);
    }

    /// <summary>
    /// Stores the answer in _result before base.Close(), so the base class has the value ready when
    /// it finishes closing.
    /// </summary>
    public void Close(bool result)
    {
        _result = result;

        base.Close();
    }

    #endregion
}
