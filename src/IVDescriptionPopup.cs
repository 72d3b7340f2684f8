/*
 * Shows a title and description with one OK button that closes the popup with true. The text can
 * be set in two ways. One Set writes literal strings. The other sets localization keys and fills a
 * value into the description.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class IVDescriptionPopup : IVBasePopup<bool>
{
    #region SerializeField
    [SerializeField]
    private IVLocalizedText _titleText;
    [SerializeField]
    private IVLocalizedText _description;
    [SerializeField]
    private Button _okButton;
    #endregion

    #region MonoBehaviour Fields
    // Start is called before the first frame update
    private void Start()
    {
        _okButton.onClick.AddListener(() => { OnYesButtonClick(); });
    }

    #endregion

    #region Action / Event

    public void OnYesButtonClick()
    {
        Close(true);
    }

    #endregion

    #region Private Methods

    /// <summary>
    /// Writes the text directly, so the caller must pass already-localized strings.
    /// </summary>
    public void Set(string title, string description)
    {
        _titleText.text = title;
        _description.text = description;
    }

    /// <summary>
    /// The key is set before the value, so the value is applied to the description selected by
    /// descriptionLocalizationKey.
    /// </summary>
    public void Set(string titleLocalizationKey, string descriptionLocalizationKey, string descriptionValue)
    {
        _titleText.UpdateLocalizeKey(titleLocalizationKey);
        _description.UpdateLocalizeKey(descriptionLocalizationKey);        
        _description.UpdateValue(descriptionValue);
    }

    public void Close(bool result)
    {
        _result = result;        

        base.Close();
    }

    #endregion
}
