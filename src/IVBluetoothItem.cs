/*
 * Shows one entry in a scrolling device list and forwards drag gestures to the ScrollRect two
 * parents up, so dragging on an entry still scrolls the list.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class IVBluetoothItem : MonoBehaviour, IBeginDragHandler,IDragHandler,IEndDragHandler
{
    public TMP_Text _nameText;
    public GameObject _signal;
    public GameObject _progress;
    private ScrollRect _sr;
	public Image _rssiicon;
    private void Start()
    {
        _sr = transform.parent.parent.GetComponent<ScrollRect>();
    }
    public void UpdateItem(string name)
    {
        string fullName = name;
        // Keeps all but the last 6 characters and appends the 4 characters from index 11 in upper
        // case. Names shorter than 15 characters throw. Example: the 17-character name
        // abcdefghijklmnopq becomes abcdefghijk-LMNO.
        _nameText.text = fullName.Substring(0, fullName.Length - 6) + "-" + fullName.Substring(11, 4).ToUpper();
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
}
