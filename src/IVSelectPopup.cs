/*
 * Builds a radio-button list from option strings and returns the chosen index on close. Set
 * creates one toggle per option, and picking a toggle closes the popup with that option's index at
 * once. OK and Cancel both close with the option passed to Set, because _currentOption is written
 * nowhere else. Navigation links the toggles in order and links the last toggle down to OK.
 */
using Cysharp.Threading.Tasks;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using TMPro;
public class IVSelectPopup : IVBasePopup<int>
{
    [SerializeField]
    private GameObject _radioButtonPrefab;
    [SerializeField]
    private Transform _radioButtonContainer;

    [SerializeField]
    protected TMP_Text _title;

    [SerializeField]
    protected Button _OKButton;
    [SerializeField]
    protected Button _CancelButton;

    ToggleGroup _toggleGroup;
    private int _currentOption;

    List<Selectable> _toggleItems = new List<Selectable>();

    protected void Awake()
    {
        _toggleGroup = GetComponent<ToggleGroup>();

        _OKButton.onClick.AddListener(() =>
         {
             Close(_currentOption);
         });
        _CancelButton.onClick.AddListener(() =>
        {
            Close(_currentOption);
        });
    }

    public void Set(string title, List<string> optionList, int currentOption)
    {
        _title.text = title;
        _currentOption = currentOption;
        for (int i = 0; i < optionList.Count; i++)
        {
            int index = i;
            // Only the toggle matching currentOption starts on, and it also becomes the first
            // selected object.
            var isOn = index == currentOption;
            GameObject radioButtonGO = Instantiate(_radioButtonPrefab);
            radioButtonGO.transform.SetParent(_radioButtonContainer, false);
            radioButtonGO.SetActive(true);
            IVSelectOptionRadioToggle toggle = radioButtonGO.GetComponent<IVSelectOptionRadioToggle>();
            // A prefab without IVSelectOptionRadioToggle adds nothing to _toggleItems and is left
            // out of navigation.
            if (toggle != null)
            {
                toggle.Set(optionList[index], isOn, _toggleGroup, () =>
                {
                    Close(index);
                });
                if (isOn)
                    _firstSelectedObject = toggle.gameObject;
                _toggleItems.Add(radioButtonGO.GetComponent<Selectable>());
            }
        }
        // Each pair of neighbours is linked both ways, so up and down keys walk the list in
        // creation order.
        for (int i = 0; i < _toggleItems.Count - 1; i++)
        {
            var top = _toggleItems[i];
            var bottom = _toggleItems[i + 1];
            top.SetSelectDown(bottom);
            bottom.SetSelectUp(top);
        }
        // OK's up link returns to the last option so keyboard focus can move back into the list.
        _toggleItems[_toggleItems.Count - 1].SetSelectDown(_OKButton);
        _OKButton.SetSelectUp(_toggleItems[_toggleItems.Count - 1]);
    }

    public void Close(int result)
    {
        _result = result;
        base.Close();
    }

}
