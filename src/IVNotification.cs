using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Lists the manager's non-"urgent" notices as selectable items under the notification button and
/// lights the unread dot while any of them is unread.
/// </summary>
public class IVNotification : MonoBehaviour
{
    [SerializeField]
    private GameObject _container;
    [SerializeField]
    private RectTransform _notificationItem;
    [SerializeField]
    private ScrollRect _scrollRect;

    [Space(10f)]
    [SerializeField]
    private Button _notificationButton;
    [SerializeField]
    private GameObject _dotImage;
    [SerializeField]
    private GameObject _dotImageGlow;
    [Space(10f)]
    [SerializeField]
    private IVCTAsNavigationSetter _CTAs;

    /// <summary>
    /// -1 means not measured yet; the first read with a template assigned caches the template's
    /// height.
    /// </summary>
    private float m_itemScale = -1;
    public float ItemScale
    {
        get
        {
            if(_notificationItem != null && m_itemScale == -1f)
            {
                m_itemScale = _notificationItem.sizeDelta.y;
            }

            return m_itemScale;
        }
    }

    private List<IVNotificationItem> _list = new List<IVNotificationItem>();

    void Awake()
    {
        CheckReadableNotification();
    }

    void OnEnable()
    {
        // Items are rebuilt on every enable so the list reflects the manager's current notices and
        // read flags.
        ClearNotifications();
        InstantiateNotificationItems();

        CheckReadableNotification();

        if (_list.Count > 0)
        {
            IVUtil.SetSelectedGameObject(_list[0].gameObject);
        }
    }

    private void InstantiateNotificationItems()
    {
        for (int i = 0; i < SingletonMonoBehaviour<IVNotificationManager>.Instance.notice.notices.Count; i++)
        {
            // Compared lower-cased here, while the unread check compares "urgent" exactly, so a
            // notice with different casing is listed here but counted as unread there.
            if (SingletonMonoBehaviour<IVNotificationManager>.Instance.notice.notices[i].category.ToLower() != "urgent")
            {
                var item = Instantiate(_notificationItem, _container.transform);
                // Named after the notice's index in the full list, so names skip the urgent
                // entries and do not match positions in _list.
                item.name = i.ToString();
                item.gameObject.SetActive(true);

                _list.Add(item.GetComponent<IVNotificationItem>());
                // The unread check is passed as a callback so reading an item can refresh the dot.
                item.GetComponent<IVNotificationItem>().UpdateItem(i, SingletonMonoBehaviour<IVNotificationManager>.Instance.notice, _scrollRect, CheckReadableNotification);

                // Only when the first notice is non-urgent does the CTA row link down to it; if
                // notice 0 is urgent, this link is skipped.
                if (i == 0)
                {
                    _CTAs.SetCTAsSelectDown(item.GetComponent<Selectable>());
                    item.GetComponent<Selectable>().SetSelectUp(_CTAs.notification);
                }
            }
        }

        for(int i = 0; i < _list.Count; ++i)
        {
            // A fresh explicit navigation per item: the first goes up to the notification button
            // and each other to its predecessor, while the last has no down target.
            Navigation nav = new Navigation();
            nav.mode = Navigation.Mode.Explicit;

            if (i == 0)
            {
                nav.selectOnUp = _notificationButton;
                var upNav = _notificationButton.navigation;
                upNav.selectOnDown = _list[i].GetComponent<Button>();
                _notificationButton.navigation = upNav;
            }
            else
                nav.selectOnUp = _list[i-1].GetComponent<Button>();

            if(i+1 < _list.Count)
                nav.selectOnDown = _list[i + 1].GetComponent<Button>();

            _list[i].GetComponent<Button>().navigation = nav;
        }
    }

    private void ClearNotifications()
    {
        // Destroy is deferred to the end of the frame, so the old children still count during this
        // frame.
        if (_container.transform.childCount > 0)
        {
            foreach (Transform t in _container.transform)
            {
                Destroy(t.gameObject);
            }
            _list.Clear(); 
        }
    }

    /// <summary>
    /// Items are only flags here; with no notices (null list) the dot is left in whatever state it
    /// had.
    /// </summary>
    private void CheckReadableNotification()
    {
        if (SingletonMonoBehaviour<IVNotificationManager>.Instance.notice.notices == null)
            return;

        int unread = 0;
        for (int i = 0; i < SingletonMonoBehaviour<IVNotificationManager>.Instance.notice.notices.Count; i++)
        {
            if (SingletonMonoBehaviour<IVNotificationManager>.Instance.notice.notices[i].category != "urgent")
            {
                if(SingletonMonoBehaviour<IVNotificationManager>.Instance.notice.notices[i].isRead == false)
                {
                    // One unread notice is enough to show the dot, so the loop stops at the first.
                    unread = 1;
                    break;
                }
            }
        }

        if(unread == 0)
        {
            _dotImage.SetActive(false);
            _dotImageGlow.SetActive(false);
        }
        else
        {
            _dotImage.SetActive(true);
            _dotImageGlow.SetActive(true);
        }
    }
}
