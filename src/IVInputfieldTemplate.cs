/*
 * Labelled input field that builds a localization key from its title text, points the title and
 * placeholder at the ".Title" and ".Placeholder" variants, and strips spaces as the user types. A
 * title of "Email" gives the key "Inputfield.email.Title".
 */
using UnityEngine;
using TMPro;

public class IVInputfieldTemplate : MonoBehaviour
{
    public TMP_Text _title;
    public TMP_InputField _inputField;
    public UnityEngine.UI.Image _filed;
    public TMP_Text _description;

    public string _localizeKey;

    private void Awake()
    {
        // Reads the title text in Awake, so the key comes from the text set on the object
        // beforehand, not from the localized result.
        _localizeKey = "Inputfield." + _title.text.ToLower();
        _title.GetComponent<IVLocalizedText>().UpdateLocalizeKey(_localizeKey + ".Title");
        _inputField.placeholder.GetComponent<IVLocalizedText>().UpdateLocalizeKey(_localizeKey + ".Placeholder");

        InputFieldSetting();
    }
    private void InputFieldSetting()
    {
        _inputField.onValueChanged.AddListener(delegate (string word)
        {
            //입력 필드 공백 비허용
            _inputField.text = System.Text.RegularExpressions.Regex.Replace(word, " ", "");
        });
    }
}
