/*
 * Shows one notice from the notification manager's list and lets the user page through the list,
 * skipping urgent notices. Set fills the fields, marks the notice read in memory and in
 * PlayerPrefs under its id, and resizes the body area one frame later. NextBtn and BackBtn step to
 * the nearest non-urgent neighbour and call Set again.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System.Collections;

public class IVNotificationPopup : IVBasePopup<bool>
{
    [SerializeField] private Button _closeButton;
    [SerializeField] private Button _bgClose;
    [SerializeField] private Button _nextButton;
    [SerializeField] private Button _backButton;

    [SerializeField] private Image _tagImage;
    [SerializeField] private TMP_Text _tagText;
    [SerializeField] private TMP_Text _titleText;
    [SerializeField] private TMP_Text _dateText;
    [SerializeField] private TMP_Text _bodyText;
    private int _index;

    void Start()
    {
        _nextButton.onClick.AddListener(NextBtn);
        _backButton.onClick.AddListener(BackBtn);
    }


    public void Set(IVNotificationManager.NoticeData notice, int index)
    {
        _index = index;
        // An "urgent" category returns before anything is shown or marked read; any unlisted
        // category keeps the current tag colour.
        switch (notice.category.ToLower())
        {
            case "notice":
                _tagImage.color = IVGlobalConstants.IV_COLOR_NOTICE;
                break;
            case "update":
                _tagImage.color = IVGlobalConstants.IV_COLOR_UPDATE;
                break;
            case "event":
                _tagImage.color = IVGlobalConstants.IV_COLOR_BLUE;
                break;
            case "urgent":
                return;
        }


        // Capitalises the first letter, e.g. "event" becomes "Event".
        _tagText.text = notice.category[0].ToString().ToUpper() + notice.category.Substring(1);

        _titleText.text = notice.title;

        // Keeps only the text before the first 'T', e.g. "YYYY-MM-DDThh:mm:ss" gives "YYYY-MM-DD".
        _dateText.text = notice.createdAt.Split('T')[0] +"";

        _bodyText.text = notice.content;

        notice.isRead = true;
        PlayerPrefs.SetInt(notice._id, 1);
        PlayerPrefs.Save();

        _closeButton.onClick.AddListener(() => { Close(true); });

        _bgClose.onClick.AddListener(() => { Close(true); });

        StartCoroutine(ResizeContentRect());
    }
    /// <summary>
    /// Moves toward lower indexes: at index 5, with index 4 urgent, it shows index 3. It does
    /// nothing when no non-urgent notice lies below.
    /// </summary>
    public void NextBtn()
    {
        int notUrgentOldDay = 1;
        while (_index - notUrgentOldDay >= 0 && SingletonMonoBehaviour<IVNotificationManager>.Instance.notice.notices[_index - notUrgentOldDay].category.ToLower() == "urgent") notUrgentOldDay++;
        if (_index - notUrgentOldDay >= 0)
            Set(SingletonMonoBehaviour<IVNotificationManager>.Instance.notice.notices[_index - notUrgentOldDay], _index - notUrgentOldDay);
    }
    /// <summary>
    /// Same walk toward higher indexes, stopping at the end of the list.
    /// </summary>
    public void BackBtn()
    {
        int notUrgentOldDay = 1;
        while (_index + notUrgentOldDay < SingletonMonoBehaviour<IVNotificationManager>.Instance.notice.notices.Count && SingletonMonoBehaviour<IVNotificationManager>.Instance.notice.notices[_index + notUrgentOldDay].category.ToLower() == "urgent") notUrgentOldDay++;
        if (_index + notUrgentOldDay < SingletonMonoBehaviour<IVNotificationManager>.Instance.notice.notices.Count)
            Set(SingletonMonoBehaviour<IVNotificationManager>.Instance.notice.notices[_index + notUrgentOldDay], _index + notUrgentOldDay);
    }
    /// <summary>
    /// Waits one frame so the text's preferredHeight reflects the new content, then sets the
    /// parent's height to that value plus 20.
    /// </summary>
    IEnumerator ResizeContentRect()
    {
        yield return null;

        RectTransform rt = _bodyText.transform.parent.GetComponent<RectTransform>();
        rt.sizeDelta = new Vector2(rt.sizeDelta.x, _bodyText.preferredHeight + 20);
    }
    public void Close(bool result)
    {
        _result = result;
        Close();
    }
}
