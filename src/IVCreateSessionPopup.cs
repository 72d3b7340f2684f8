/*
 * Asks for a session name and returns a tuple: whether OK was pressed, and the name. Cancel
 * returns (false, empty). OK closes only when _checker accepts the text, so an invalid name keeps
 * the popup open. Set puts a default name in the field.
 */
using UnityEngine;
using UnityEngine.UI;

public class IVCreateSessionPopup : IVBasePopup<(bool, string)>
{
    #region SerializeField

    [SerializeField]
    private IVInputFieldChecker _checker = null;
    [SerializeField]
    private IVInputfieldTemplate _inputField = null;
    [SerializeField]
    private Button _cancelButton = null;
    [SerializeField]
    private Button _OKButton = null;

    #endregion

    #region MonoBehaviour Fields    

    private void Awake()
    {
        _cancelButton.onClick.AddListener(() => { Close(false, string.Empty); });
        _OKButton.onClick.AddListener(() =>
        {
            if (_checker.CheckInputField(_inputField._inputField.text))
            {
                Close(true, _inputField._inputField.text);
            }
        });
    }

    #endregion

    #region private methods

    public void Set(string defaultName)
    {
        _inputField._inputField.text = defaultName;
    }

    /// <summary>
    /// Fills both tuple items before base.Close() so the caller receives the pair together.
    /// </summary>
    public void Close(bool isOK, string result)
    {
        _result.Item1 = isOK;
        _result.Item2 = result;

        base.Close();
    }

    #endregion
}
