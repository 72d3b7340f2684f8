/*
 * A session row with a nested list of per-club rows. Set fills the header, joins the toggle group,
 * subscribes to toggle and session changes, and builds the club rows. Selecting the row sends the
 * session to the log viewer, moves it to the top, and turns on the club row for the player's
 * current club, or the first row. OnSessionChanged refreshes the header, drops club rows whose
 * count fell to zero, updates the rest and inserts rows for newly used clubs in sorted order.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using TMPro;
using UnityEngine.UI;

public class IVSessionItem : MonoBehaviour
{
    [SerializeField] private RectTransform _rectTransform;

    [Space]
    [SerializeField] private TMP_Text _created;
    [SerializeField] private TMP_Text _name;
    [SerializeField] private TMP_Text _shots;
    [SerializeField] private Toggle _toggle;

    [Space]
    [SerializeField] private GameObject _clubListItemPrefab;
    [SerializeField] private RectTransform _clubList;
    [SerializeField] private RectTransform _clubConents;
    [SerializeField] private ToggleGroup _clubItemToggleGroup;

    [Space]
    [SerializeField] private IVFontGlowAnim _fontGlowAnim;

    private List<IVSessionClubItem> _clubItems = new List<IVSessionClubItem>();

    /// <summary>
    /// The parent is cached in Set, and its anchoredPosition is reset when this row is selected.
    /// </summary>
    private RectTransform _parentRectTransfrom;

    private IVSessionSO _sessionSO;

	private IVShotLogViewer _logViewer;

    public void Set(IVSessionSO session, IVShotLogViewer logViewer, ToggleGroup _itemToggleGroup)
    {
        _sessionSO = session;
		_logViewer = logViewer;
        _toggle.group = _itemToggleGroup;

		_created.text = session.Session.CreatedAt;
        _name.text = session.Session.Name;
        _shots.text = string.Format("#{0}", session.Session.ShotCount);

        _parentRectTransfrom = transform.parent.GetComponent<RectTransform>();

        _toggle.onValueChanged.AddListener(OnToggled);

        _sessionSO.OnSessionChanged.AddListener(OnSessionChanged);

        InstantiateClubItems();
    }

    private void OnDestroy()
    {
        // Set must have run before destruction, since _sessionSO is dereferenced here.
        _sessionSO.OnSessionChanged.RemoveListener(OnSessionChanged);
    }

    private void OnToggled(bool isOn)
    {
        if (isOn)
        {
            _logViewer.SetSession(_sessionSO);
            // As first sibling with the parent's anchoredPosition reset to zero, the selected row
            // ends up at the parent's origin.
            transform.SetAsFirstSibling();
            _parentRectTransfrom.anchoredPosition = Vector2.zero;

            if (_clubItems.Count > 0)
            {
                bool isContain = false;
                for(int i=0; i<_clubItems.Count; i++)
                {
                    if (_clubItems[i].Club == IVGameData.CurrentPlayer.currentClub.type)
                    {
                        // Reads the Toggle on the club item's own GameObject. Turning it on fires
                        // that item's OnToggled, which calls SetClub on the viewer, and the toggle
                        // group turns the other rows off.
                        _clubItems[i].GetComponent<Toggle>().isOn = true;
                        isContain = true;
                        break;
					}
                }

                if(!isContain)
                {
                    _clubItems[0].GetComponent<Toggle>().isOn = true;
                }
            }

            _fontGlowAnim.OnSelect(null);
        }
        else
        {
            _fontGlowAnim.OnDeselect(null);
        }

        // This row is rebuilt at once, and the parent one frame later through WaitFrameAct.
        LayoutRebuilder.ForceRebuildLayoutImmediate(_rectTransform);
        SingletonMonoBehaviour<IVHelper>.Instance.WaitFrameAct(1, () =>
        {
            LayoutRebuilder.ForceRebuildLayoutImmediate(transform.parent.GetComponent<RectTransform>());
        });
    }

    private void InstantiateClubItems()
    {
        var clubs = _sessionSO.ShotCountByClub.Keys.ToList();
        // The keys are enum values, so they sort by their underlying numbers.
        clubs.Sort();

        int count = clubs.Count;
        // The visible list is capped at 280 while the content gets the full height, e.g. 9 clubs
        // at 40 each give content 360 and a list of 280. The count includes clubs with zero shots,
        // even though those get no row.
        float clubsListSizeY = Mathf.Min(_clubListItemPrefab.GetComponent<RectTransform>().sizeDelta.y * count, 280);
        _clubList.sizeDelta = new Vector2(_clubList.sizeDelta.x, clubsListSizeY);
        _clubConents.sizeDelta = new Vector2(_clubConents.sizeDelta.x, _clubListItemPrefab.GetComponent<RectTransform>().sizeDelta.y * count);

        for (int i=0; i<clubs.Count; i++)
        {
            var club = clubs[i];
            if (_sessionSO.ShotCountByClub[club] != 0)
            {
                var go = Instantiate(_clubListItemPrefab, _clubConents).GetComponent<IVSessionClubItem>();
                go.Set(club, _sessionSO.ShotCountByClub[club], _logViewer, _clubItemToggleGroup);

                _clubItems.Add(go);
            }
        }

        LayoutRebuilder.ForceRebuildLayoutImmediate(_rectTransform);
        LayoutRebuilder.ForceRebuildLayoutImmediate(transform.parent.GetComponent<RectTransform>());
    }

    public void OnSessionChanged()
    {
        var session = _sessionSO.Session;
        _created.text = session.CreatedAt;
        _name.text = session.Name;
        _shots.text = string.Format("#{0}", session.ShotCount);

        // Going backward keeps RemoveAt from skipping the next row.
        for (int i = _clubItems.Count - 1; i >= 0; i--)
        {
            // The indexer throws if a row's club is no longer a key of ShotCountByClub.
            var shotCount = _sessionSO.ShotCountByClub[_clubItems[i].Club];
            if (0 == shotCount)
            {
                // Destroy takes effect at the end of the frame, but the row leaves _clubItems now.
                Destroy(_clubItems[i].gameObject);
                _clubItems.RemoveAt(i);
            }
            else
            {
                _clubItems[i].UpdateInfo(_clubItems[i].Club, shotCount);
            }
        }

        // A club that gained shots since the list was built gets its row, in the same sorted
        // order and list size as InstantiateClubItems.
        var clubs = _sessionSO.ShotCountByClub.Keys.ToList();
        clubs.Sort();
        bool added = false;
        foreach (var club in clubs)
        {
            if (_sessionSO.ShotCountByClub[club] == 0 || _clubItems.Any(c => c.Club == club))
                continue;

            var go = Instantiate(_clubListItemPrefab, _clubConents).GetComponent<IVSessionClubItem>();
            go.Set(club, _sessionSO.ShotCountByClub[club], _logViewer, _clubItemToggleGroup);

            // _clubItems stays sorted, so the insert index is the number of rows with a smaller
            // club. E.g. rows 1, 4 and 7 with a new club 5 give index 2, and the new row takes row
            // 7's sibling slot; when index equals Count, the new row stays last as instantiated.
            int index = _clubItems.Count(c => c.Club < club);
            if (index < _clubItems.Count)
                go.transform.SetSiblingIndex(_clubItems[index].transform.GetSiblingIndex());
            _clubItems.Insert(index, go);
            added = true;
        }

        // The sizes are recomputed only when a row was added, with the same formula as
        // InstantiateClubItems.
        if (added)
        {
            float rowHeight = _clubListItemPrefab.GetComponent<RectTransform>().sizeDelta.y;
            _clubList.sizeDelta = new Vector2(_clubList.sizeDelta.x, Mathf.Min(rowHeight * clubs.Count, 280));
            _clubConents.sizeDelta = new Vector2(_clubConents.sizeDelta.x, rowHeight * clubs.Count);
            LayoutRebuilder.ForceRebuildLayoutImmediate(_rectTransform);
        }
    }
}
