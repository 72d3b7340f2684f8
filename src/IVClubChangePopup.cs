/*
 * Lists the clubs in the current player's bag as buttons and sets the player's club to the one
 * clicked. Set must be called to fill it: it subscribes to IR input, creates one item per club in
 * the bag, leaving out putters unless allowed, and then links the items for navigation as a grid
 * seven wide. IR club up and down move the UI selection, and the listener is removed on destroy.
 * Show and Close raise popup opened and closed game events, and a click closes with true.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class IVClubChangePopup : IVBasePopup<bool>
{
    [SerializeField]
    private GameObject _itemPrefab;

    [SerializeField]
    private Transform _content;

    [SerializeField]
    private Button _closeBtn;

    /// <summary>
    /// Items are kept in creation order, which SetButtonNavigations uses as their grid positions.
    /// </summary>
    private List<IVClubUIItem> _clubItems = new List<IVClubUIItem>();

    private bool _CanSelectPutter;

    private const int GRID_WIDTH = 7;

    public void Set(bool canSelectPutter)
    {
        IVIRInputManager.AddListener(OnIREvnet);

        _CanSelectPutter = canSelectPutter;
        // Items must exist before SetButtonNavigations links them, so these two calls stay in this
        // order.
        SetClubChangeItems();
        SetButtonNavigations();
    }

    private void OnDestroy()
    {
        IVIRInputManager.RemoveListener(OnIREvnet);
    }

    private void OnIREvnet(IVIRInputManager.IREvent eventID, IVIRInputManager.IRAction irAction)
    {
        switch (eventID)
        {
            case IVIRInputManager.IREvent.ClubUp:
                {
                    SingletonMonoBehaviour<IVIRInputManager>.Instance.UIMove(MoveDirection.Up);
                    break;
                }

            case IVIRInputManager.IREvent.ClubDown:
                {
                    SingletonMonoBehaviour<IVIRInputManager>.Instance.UIMove(MoveDirection.Down);
                    break;
                }
            default:
                break;
        }
    }

    private void SetClubChangeItems()
    {
        var myBag = IVGameData.CurrentPlayer.myBag;
        for (int i = 0; i < myBag.clubs.Count; i++)
        {
            IVClubInfoSO club = myBag.clubs[i];
            if (club.isIncludedInBag)
            {
                if(_CanSelectPutter == false && club.type == IVClubTypeEnum.Putter)
                {
                    continue;
                }

                var item = Instantiate(_itemPrefab, _content).GetComponent<IVClubUIItem>();
                Destroy(item.GetComponent<IVDraggable>());
                item.transform.localScale = Vector3.one * 0.8f;
                item.SetClub(club, false);

                // The lambda captures this iteration's club, so each item sets its own club before
                // closing with true.
                item.onClick.AddListener(() =>
                {
                    IVGameData.CurrentPlayer.SetClub(club);               
                    Close(true);
                });

                _clubItems.Add(item);

                // The item for the current club becomes the first selected object and is selected
                // straight away.
                if(club == IVGameData.CurrentPlayer.currentClub)
                {
                    _firstSelectedObject = item.gameObject;
                    item.Select();
                }
            }
        }
    }

    private void SetButtonNavigations()
    {   
        // Item i sits in row i / 7, column i % 7: with 10 items, item 2 links down to item 9 and
        // item 9 up to item 2, while right and left link neighbours in list order, across row ends
        // too.
        for (int i = 0; i < _clubItems.Count; i++)
        {
            var cur = _clubItems[i].GetComponent<Selectable>();
            if (i + 1 < _clubItems.Count)
            {
                var next = _clubItems[i + 1].GetComponent<Selectable>();
                // A missing or inactive next item ends the whole loop, so the current item gets no
                // right, up or down link and later items get none.
                if (next == null || !next.gameObject.activeSelf)
                {
                    break;
                }
                cur.SetSelectRight(next);
                next.SetSelectLeft(cur);
            }

            if (i - GRID_WIDTH >= 0)
            {
                var up = _clubItems[i - GRID_WIDTH].GetComponent<Selectable>();
                cur.SetSelectUp(up);
            }

            if (i + GRID_WIDTH < _clubItems.Count)
            {
                var down = _clubItems[i + GRID_WIDTH].GetComponent<Selectable>();
                cur.SetSelectDown(down);
            }
        }
    }

    public override void Show()
    {
        // The opened event is raised before base.Show, mirroring Close, which raises the closed
        // event before base.Close.
        IVGameEvent.RaiseEvent(IVGameEventEnum.PopupOpend);

        base.Show();
    }

    public void Close(bool result)
    {
        _result = result;
        IVGameEvent.RaiseEvent(IVGameEventEnum.PopupClosed);

        base.Close();
    }
}
