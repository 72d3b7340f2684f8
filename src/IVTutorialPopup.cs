/*
 * A tutorial popup that closes with true on OK and false on Skip, storing the result before the
 * base close runs.
 */
using UnityEngine;
using UnityEngine.UI;

public class IVTutorialPopup : IVBasePopup<bool>
{
    [SerializeField] private Button _okButton;
    [SerializeField] private Button _skipButton;

    public void Awake()
    {
        _okButton.onClick.AddListener(() =>
        {
            Close(true);
        });

        _skipButton.onClick.AddListener(() =>
        {
            Close(false);
        });
    }

    public void Close(bool result)
    {
        _result = result;
        base.Close();
    }
}
