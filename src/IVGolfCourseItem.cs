/*
 * Fills one row of a scrollable golf course list from a GolfCourseInfo and passes drag gestures on
 * to the enclosing ScrollRect, so the list still scrolls when a drag starts on a row. UpdateItem
 * has to run before the row is used, because OnButtonClick and OnSelect both read the data it
 * stores. Clicks are dropped while a drag is in progress, or when the course is invalid or not
 * 3D-active. The static _key is shared by every row and holds the key passed to whichever row was
 * updated last.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.Events;
using UnityEngine.EventSystems;

public class IVGolfCourseItem : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler, ISelectHandler
{
    #region Fields
    private ScrollRect _sr;
    public int _id;

    public TMP_Text _courseName;
    public TMP_Text _country;
    public TMP_Text _holes;
    public TMP_Text _length;
    public Image[] _levelCourse;
    public Image[] _levelGreen;
    public Sprite _empty;
    public Sprite _filled;

    public static int _key;
    public GolfCourseInfo _data;
    public CanvasGroup _canvasGroup;

    public UnityEvent onButtonClick = new();
    public UnityEvent<GolfCourseInfo> onSelect = new();

    private bool _isDragging;

    #endregion

    #region Unity Event

    private void Start()
    {
        // Expects the ScrollRect on the row's grandparent; under any other hierarchy _sr is null
        // and the drag handlers throw.
        _sr = transform.parent.parent.GetComponent<ScrollRect>();
        GetComponent<Button>().onClick.AddListener(OnButtonClick);
    }

    #endregion

    #region Custom Methods

    public void UpdateItem(int key, object info)
    {
        _data = (GolfCourseInfo)info;
        _id = _data.id;

        var courseName = _data.golfCourse;
        _courseName.text = courseName;
        // Removes one character at a time until the name fits within 350 units, then appends
        // "..."; the ellipsis is added after measuring, so the final text can run slightly past
        // 350.
        if (_courseName.preferredWidth > 350.0f)
        {
            while (_courseName.preferredWidth > 350.0f)
            {
                courseName = courseName.Remove(courseName.Length - 1);
                _courseName.text = courseName;
            }
            courseName += "...";
        }
        _courseName.text = courseName;
        _country.text = _data.country;
        _holes.text = _data.holes.ToString();
        _length.text = _data.Length;

        var courseScore = _data.courseLevel;
        // Each of the five icons stands for 10 points. With courseLevel 35, icons at 10, 20 and 30
        // are filled, the icon at 40 (5 above) shows the empty sprite, and the icon at 50 (15
        // above) is deactivated.
        for (var i = 0; i < 5; i++)
        {
            var level = (i + 1) * 10.0f;
            if (level <= courseScore)
                _levelCourse[i].sprite = _filled;
            else if (level - courseScore < 10.0f && level - courseScore > 0.0f)
                _levelCourse[i].sprite = _empty;
            else
                _levelCourse[i].gameObject.SetActive(false);
        }

        var greenScore = _data.greenLevel;
        for (var i = 0; i < 5; i++)
        {
            var level = (i + 1) * 10.0f;
            if (level <= greenScore)
                _levelGreen[i].sprite = _filled;
            else if (level - greenScore < 10.0f && level - greenScore > 0.0f)
                _levelGreen[i].sprite = _empty;
            else
                _levelGreen[i].gameObject.SetActive(false);
        }

        // Unplayable courses stay in the list but are drawn at half opacity; the same test blocks
        // their clicks below.
        if (!_data.isValid || !IVGameCoursePanel.Is3DActive(_data))
            _canvasGroup.alpha = 0.5f;

        _key = key;
    }

    private void OnButtonClick()
    {
        // Ignores clicks that arrive while a drag this row started is still in progress.
        if (_isDragging)
            return;

        if (!_data.isValid || !IVGameCoursePanel.Is3DActive(_data))
            return;

        onButtonClick?.Invoke();
    }

    public void OnBeginDrag(PointerEventData e)
    {
        _sr.OnBeginDrag(e);
        IVUtil.SetSelectedGameObject(null);

        _isDragging = true;
    }

    public void OnDrag(PointerEventData e)
    {
        _sr.OnDrag(e);
    }

    public void OnEndDrag(PointerEventData e)
    {
        _sr.OnEndDrag(e);

        _isDragging = false;
    }

    public void OnSelect(BaseEventData eventData)
    {
        onSelect?.Invoke(_data);
    }

    #endregion
}
