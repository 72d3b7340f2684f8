/*
 * Shows an export result message and returns true when OK is pressed.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class IVSessionExportPopup : IVBasePopup<bool>
{
    [SerializeField]
    TMP_Text _contentText;

    [SerializeField]
    Button _OKButton;

    private void Start()
    {
        // The null-conditional skips the wiring when no OK button is assigned.
        _OKButton?.onClick.AddListener(() => Close(true));
    }

    public void Set(string message)
    {
        _contentText.text = message;
    }

    public void Close(bool result)
    {
        _result = result;
        base.Close();
    }
}
