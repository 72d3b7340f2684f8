/*
 * Watches this object's RectTransform every frame and treats any change to its anchored position
 * or size delta after Awake as an error. On a change it logs the new and previous values with a
 * stack trace, then throws. The stack trace is taken inside this Update call, so it shows where
 * the check ran, not what moved the rect.
 */
using UnityEngine;

[RequireComponent(typeof(RectTransform))]
public class IVRectTransformTracker : MonoBehaviour
{
    private RectTransform _rectTransform;
    private Vector2 _lastAnchoredPosition;
    private Vector2 _lastSizeDelta;

    private void Awake()
    {
        _rectTransform = GetComponent<RectTransform>();
        _lastAnchoredPosition = _rectTransform.anchoredPosition;
        _lastSizeDelta = _rectTransform.sizeDelta;
    }

    private void Update()
    {
        if (_rectTransform.anchoredPosition != _lastAnchoredPosition)
        {
            Debug.Log($"IVRectTransformTracker: AnchoredPosition Changed: {_rectTransform.anchoredPosition}\n" +
                      $"Previous: {_lastAnchoredPosition}\n" +
                      $"StackTrace: {System.Environment.StackTrace}");
            // The baseline is updated before the throw, so each change is reported once and later
            // frames stay quiet until the next change.
            _lastAnchoredPosition = _rectTransform.anchoredPosition;
            throw new System.Exception($"{name}'s RectTransform anchoredPosition changed!");
        }

        if (_rectTransform.sizeDelta != _lastSizeDelta)
        {
            Debug.Log($"IVRectTransformTracker: SizeDelta Changed: {_rectTransform.sizeDelta}\n" +
                      $"Previous: {_lastSizeDelta}\n" +
                      $"StackTrace: {System.Environment.StackTrace}");
            _lastSizeDelta = _rectTransform.sizeDelta;
            throw new System.Exception($"{name}'s RectTransform SizeDelta changed!");
        }
    }
}
