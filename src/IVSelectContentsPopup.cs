/*
 * Shows a list of strings as toggles, lets the user pick one and returns its index, or -1 when
 * cancelled. Set stores the title and the delete texts, then SetContents rebuilds the items. It
 * also marks the selected item and links keyboard navigation from the list down into the bottom
 * controls. Delete asks for confirmation in a separate popup and hands the chosen index to the
 * caller's callback.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class IVSelectContentsPopup : IVBasePopup<Int32>
{
    [SerializeField]
    TextMeshProUGUI _titleText;

    [SerializeField]
    GameObject _emptyContainer;

    [SerializeField]
    Transform _container;

    [SerializeField]
    IVSelectContentsItem _itemPrefab;

    [SerializeField]
    Selectable[] _bottoms;

    ToggleGroup _toggleGroup;

    List<string> _contents = new List<String>();
    List<IVSelectContentsItem> _items = new List<IVSelectContentsItem>();
    private Action<int> _onDeletedCallback;
    private string _deleteTitle;
    private string _deleteDescription;

    void Awake()
    {
        _toggleGroup = GetComponent<ToggleGroup>();
    }

    public void Set(string title, List<string> contents, int selectedIndex, string deleteTitle, string deleteDescription, Action<int> onDeletedCallback)
    {
        // -1 marks no choice until a toggle reports an index.
        _result = -1;
        _titleText.text = title;
        _deleteTitle = deleteTitle;
        _deleteDescription = deleteDescription;
        _onDeletedCallback = onDeletedCallback;
        SetContents(contents, selectedIndex);
    }

    public void SetContents(List<string> contents, int selectedIndex)
    {
        _contents = contents;
        // Items from an earlier call are destroyed before rebuilding, so SetContents can run again
        // on an open popup.
        foreach (var item in _items)
        {
            Destroy(item.gameObject);
        }
        _items.Clear();
        // Returning here also skips the selection and SetNavigation, which index into _items and
        // need at least one item.
        if (_contents == null || _contents.Count <= 0)
        {
            _emptyContainer.SetActive(true);
            return;
        }
        _emptyContainer.SetActive(false);
        for (int i = 0; i < _contents.Count; i++)
        {
            var go = Instantiate(_itemPrefab.gameObject);
            go.transform.SetParent(_container);
            // Sibling order follows list order, so the item at position i matches _contents[i].
            go.transform.SetSiblingIndex(i);
            go.SetActive(true);
            go.GetComponent<RectTransform>().Reset();
            var item = go.GetComponent<IVSelectContentsItem>();
            item.Set(_contents[i], _toggleGroup);
            Toggle toggle = go.GetComponent<Toggle>();
            // Copying i gives each listener its own index, since the loop variable would be shared
            // by all closures.
            int index = i;
            // The listener stores index whether the toggle turns on or off.
            toggle.onValueChanged.AddListener((on) =>
            {
                _result = index;
            });
            _items.Add(item);
        }
        _firstSelectedObject = _items[selectedIndex].gameObject;
        _items[selectedIndex].GetComponent<IVScrollViewItem>().CallOnSelect();
        // If the toggle was off, turning it on fires the listener above and sets _result to
        // selectedIndex.
        _items[selectedIndex].GetComponent<Toggle>().isOn = true;
        SetNavigation();
    }

    public void Close(bool save)
    {
        if (!save)
            _result = -1;
        base.Close();
    }

    public void Delete()
    {
        if (_contents == null || _contents.Count <= 0)
            return;

        var confirm = IVPopupManager.CreatePopup<bool>("Popup/IVSimpleConfirmPopup", (result) =>
        {
            if (result)
                _onDeletedCallback?.Invoke(_result);
        });
        string contents = _deleteDescription;
        // Format runs only when the description holds a numbered placeholder. For example, "Delete
        // {0}?" with the selected entry "Bag A" becomes "Delete Bag A?".
        if (System.Text.RegularExpressions.Regex.IsMatch(contents, @"\{\d+\}"))
        {
            contents = string.Format(contents, _contents[_result] ?? "");
        }
        confirm.GetComponent<IVSimpleConfirmPopup>().Set(_deleteTitle, contents);
    }

    /// <summary>
    /// Chains the items from top to bottom. Then every bottom control points up to the last item,
    /// and that item points down to the first bottom control.
    /// </summary>
    void SetNavigation()
    {
        for (int i = 0; i < _items.Count - 1; i++)
        {
            var top = _items[i].GetComponent<Selectable>();
            var bottom = _items[i + 1].GetComponent<Selectable>();
            top.SetSelectDown(bottom);
            bottom.SetSelectUp(top);
        }
        var lastTop = _items[_items.Count - 1].GetComponent<Selectable>();
        for (int i = 0; i < _bottoms.Length; i++)
        {
            _bottoms[i].SetSelectUp(lastTop);
        }
        if (_bottoms.Length > 0)
            lastTop.SetSelectDown(_bottoms[0]);
    }
}
