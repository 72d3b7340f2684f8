/*
 * A ScrollRect that locks each drag to one axis. The first OnDrag with any movement picks
 * whichever axis moved more since the drag began. The other axis's delta and position are then
 * neutralized before ScrollRect handles the event, and OnEndDrag unlocks both axes.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class IVDirectionalScroll : ScrollRect
{
    private bool _isHorizontalAllowed = true;
    private bool _isVerticalAllowed = true;
    private bool _directionDecided = false;

    private Vector2 _dragStartPos;

    public override void OnBeginDrag(PointerEventData eventData)
    {
        base.OnBeginDrag(eventData);
        _dragStartPos = eventData.position;
        _directionDecided = false;
    }

    public override void OnDrag(PointerEventData eventData)
    {
        if (!_directionDecided)
        {
            float deltaX = Mathf.Abs(eventData.position.x - _dragStartPos.x);
            float deltaY = Mathf.Abs(eventData.position.y - _dragStartPos.y);

            // Until the pointer has moved, the event is dropped entirely, so the base class sees
            // nothing.
            if (deltaX == 0f && deltaY == 0f)
                return;

            // Equal movement on both axes picks vertical.
            if (deltaX > deltaY)
            {
                _isHorizontalAllowed = true;
                _isVerticalAllowed = false;
            }
            else
            {
                _isHorizontalAllowed = false;
                _isVerticalAllowed = true;
            }

            _directionDecided = true;
        }

        // 방향 무시한 드래그를 무시
        Vector2 dragDelta = eventData.delta;
        eventData.delta = new Vector2(_isHorizontalAllowed ? dragDelta.x : 0, _isVerticalAllowed ? dragDelta.y : 0);
        // base.OnDrag scrolls from the pointer position relative to where the drag started, so the
        // locked axis is pinned to the start coordinate as well as given a zero delta.
        eventData.position = new Vector2(_isHorizontalAllowed ? eventData.position.x : _dragStartPos.x,
                                          _isVerticalAllowed ? eventData.position.y : _dragStartPos.y);

        base.OnDrag(eventData);
    }

    public override void OnEndDrag(PointerEventData eventData)
    {
        base.OnEndDrag(eventData);

        // 드래그 완료 후 방향 초기화
        _isHorizontalAllowed = true;
        _isVerticalAllowed = true;
        _directionDecided = false;
    }
}
