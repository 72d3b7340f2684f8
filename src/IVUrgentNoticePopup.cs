/*
 * An urgent notice popup showing a title and a body. OK closes with true. "Do not show again"
 * records the notice's id in PlayerPrefs and then also closes with true.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.SceneManagement;
using UnityEngine.Rendering;

public class IVUrgentNoticePopup : IVBasePopup<bool>
{
    [SerializeField] private TMP_Text _title;
    [SerializeField] private TMP_Text _content;
    [SerializeField] private Button _OKButton;
    [SerializeField] private Button _doNotShowAgainButton;

    private IVNotificationManager.NoticeData _data;

    private void Start()
    {
        _OKButton.onClick.AddListener(() =>
        {
            Close(true);
        });
        _doNotShowAgainButton.onClick.AddListener(DoNotShowAgain);
    }

    public void Set(IVNotificationManager.NoticeData data)
    {
        _data = data;

        IVLocalizationManager.Instance.Localize("", _title);
        IVLocalizationManager.Instance.Localize("", _content);
        _title.text = data.title;
        _content.text = data.content;

        RectTransform rect = _content.transform.parent.GetComponent<RectTransform>();
        // Grows the content's parent to fit the text plus 20 padding, e.g. a preferred height of
        // 300 gives 320.
        rect.sizeDelta = new Vector2(rect.sizeDelta.x, _content.preferredHeight + 20);
    }

    public void DoNotShowAgain()
    {
        // Stores 1 under the notice's id as the PlayerPrefs key.
        PlayerPrefs.SetInt(_data.id, 1);
        Close(true);
    }

    public void Close(bool result)
    {
        _result = result;
        base.Close();
    }
}
