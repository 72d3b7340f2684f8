/*
 * Keeps the listed ScrollRects scrolled together. Whenever one of them moves, its normalized
 * position is copied into the others on the axes whose sync flags are set.
 */
using UnityEngine;
using UnityEngine.UI;

public class IVScrollSync : MonoBehaviour
{
    [SerializeField] private ScrollRect[] _scrolls;

    private bool _isSyncing = false;

    public bool isSyncingHorizontal = false;
    public bool isSyncingVertical = false;

    private void Start()
    {
        for (int i = 0; i < _scrolls.Length; ++i)
        {
            // A per-iteration local, so each listener passes its own ScrollRect as the source.
            ScrollRect scrollRect = _scrolls[i];
            scrollRect.onValueChanged.AddListener((Vector2 pos) =>
            {
                OnScroll(pos, scrollRect);
            });
        }
    }

    private void OnScroll(Vector2 pos, ScrollRect scrollRect)
    {
        // Setting normalizedPosition on the other scrolls fires their onValueChanged again; this
        // flag stops that from recursing.
        if (_isSyncing)
            return;
        _isSyncing = true;

        for (int i = 0; i < _scrolls.Length; ++i)
        {
            // Both flags default to false, in which case each scroll keeps its own position.
            if (scrollRect != _scrolls[i])
                _scrolls[i].normalizedPosition = new Vector2(
                    isSyncingHorizontal ? pos.x : _scrolls[i].normalizedPosition.x,
                    isSyncingVertical ? pos.y : _scrolls[i].normalizedPosition.y
                );
        }

        _isSyncing = false;
    }
}
