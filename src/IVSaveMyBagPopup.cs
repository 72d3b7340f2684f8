/*
 * Prompts for a name and reports it as a (result, name) pair when the popup closes. Set fills the
 * field and hooks validation on end of edit. Close(true) returns the text only if the checker
 * accepts it; otherwise the popup stays open.
 */
using Cysharp.Threading.Tasks;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using TMPro;
using System;
public class IVSaveMyBagPopup : IVBasePopup<(bool result, string name)>
{
    [SerializeField]
    IVInputFieldChecker _checker;
    [SerializeField]
    IVInputfieldTemplate _inputField;
    string InputValue => _inputField._inputField.text;
    public void Set(string defaultName, Action<string, IVInputfieldTemplate> descriptionCallback)
    {
        _inputField._inputField.text = defaultName;
        // Clearing first keeps a repeated Set from stacking listeners left by earlier calls.
        _inputField._inputField.onEndEdit.RemoveAllListeners();
        _inputField._inputField.onEndEdit.AddListener((text) =>
        {
            if (_checker.CheckInputField(InputValue))
            {
                descriptionCallback?.Invoke(InputValue, _inputField);
            }
        });
        // Firing once right away validates the default name and runs the callback for it.
        _inputField._inputField.onEndEdit.Invoke(InputValue);
    }
    public void Close(bool save)
    {
        if (save)
        {
            if (_checker.CheckInputField(InputValue))
            {
                _result = (true, InputValue);
                base.Close();
                return;
            }
        }
        else
        {
            _result = (false, "");
            base.Close();
        }
    }
}
