/*
 * Single-button alert whose title and description are given as localization keys, unlike the
 * confirm popup, which takes finished text; OK closes it with true as the result.
 */
using UnityEngine;
using UnityEngine.UI;

public class IVSimplePopup : IVBasePopup<bool>
{
    [SerializeField] private IVLocalizedText _titleText;
    [SerializeField] private IVLocalizedText _descriptionText;
    [SerializeField] private Button _OKButton;

    private void Awake()
    {
        _OKButton.onClick.AddListener(()=>{Close(true);});
    }

    public void Set(string titleLocalizationKey, string descriptionLocaliazionKey)
    {
        _titleText.UpdateLocalizeKey(titleLocalizationKey);
        _descriptionText.UpdateLocalizeKey(descriptionLocaliazionKey);
    }
    
    public void Close(bool result)
    {
        _result = result;
        Close();
    }
}
