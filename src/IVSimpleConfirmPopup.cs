/*
 * Yes/no confirmation popup: Set assigns finished text to the title and description directly, not
 * localization keys, and the two buttons close it with true or false as its result.
 */
using UnityEngine;
using UnityEngine.UI;

public class IVSimpleConfirmPopup : IVBasePopup<bool>
{
    [SerializeField] private IVLocalizedText _titleText;
    [SerializeField] private IVLocalizedText _descriptionText;

    [SerializeField] private Button _YesButton;
    [SerializeField] private Button _NoButton;

    private void Awake()
    {
        _YesButton.onClick.AddListener(()=>{Close(true);});
        _NoButton.onClick.AddListener(()=>{Close(false);});
    }

    public void Set(string title, string description)
    {
        _titleText.text = title;
        _descriptionText.text = description;
    }
    
    public void Close(bool result)
    {
        _result = result;
        Close();
    }
}
