/*
 * Displays one notice in a scrollable list, passes drags to the ScrollRect it is given, and opens
 * a notification popup when clicked. Each frame it compares the notice's isRead flag with its
 * cached value; on a change it updates the unread dot and calls the supplied callback. UpdateItem
 * must run before the first Update, which reads _notice.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.EventSystems;

public class IVNotificationItem : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
{
    #region Fields

    [SerializeField] private Image _tagImage;
    [SerializeField] private TMP_Text _tagText;
    [SerializeField] private TMP_Text _titleText;
    [SerializeField] private TMP_Text _dateText;
    [SerializeField] private TMP_Text _bodyText;
    [SerializeField] private Image _dotImage;

    private RectTransform _rectTransform;
    private ScrollRect _sr;
    private IVNotificationManager.NoticeData _notice;
    private bool _isRead;
    private System.Action _onIsReadChanged;

    #endregion

    #region Unity Event
    private void Awake()
    {
        _rectTransform = GetComponent<RectTransform>();
    }

    #endregion

    #region Custom Methods

    public void UpdateItem(int num, IVNotificationManager.Notice notice, ScrollRect scrollRect, System.Action onIsReadChanged)
    {
        _sr = scrollRect;
        _onIsReadChanged = onIsReadChanged;

        _notice = notice.notices[num];
        // The category is matched in lower case; any other category keeps the tag image's current
        // colour.
        switch (notice.notices[num].category.ToLower())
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
        }

        // The click handler captures num and the item's _notice field, so the popup gets whatever
        // notice this item holds at the time of the click.
        gameObject.GetComponent<Button>().onClick.AddListener(delegate {
            IVPopupManager.CreatePopup<bool>("Popup/IVNotificationPopup", null, IVPopupType.Auto).GetComponent<IVNotificationPopup>().Set(_notice, num);
        });

        _isRead = _notice.isRead;
        // A read notice hides the dot; for an unread one the dot keeps the state it already had.
        if (_isRead)
        {
            _dotImage.enabled = false;
        }

        // Capitalizes the first letter, so "update" becomes "Update"; an empty category throws
        // IndexOutOfRangeException.
        _tagText.text = notice.notices[num].category[0].ToString().ToUpper() +
                        notice.notices[num].category.Substring(1);
        _titleText.text = notice.notices[num].title;
        // Keeps only the text before the first 'T', which is the date part of an ISO-style
        // timestamp.
        _dateText.text = $"{notice.notices[num].createdAt.Split('T')[0]}";
        _bodyText.text = notice.notices[num].content;
    }

    private void Update()
    {
        // The callback runs only on a change of the flag, not every frame.
        if (_isRead != _notice.isRead)
        {
            _isRead = _notice.isRead;
            _dotImage.enabled = !_isRead;
            _onIsReadChanged?.Invoke();
        }
    }

    public void OnBeginDrag(PointerEventData e)
    {
        _sr.OnBeginDrag(e);
    }

    public void OnDrag(PointerEventData e)
    {
        _sr.OnDrag(e);
    }

    public void OnEndDrag(PointerEventData e)
    {
        _sr.OnEndDrag(e);
    }

    #endregion
}
