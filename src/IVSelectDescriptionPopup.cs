/*
 * Select popup that also switches a localized description text to a new key after building its
 * options.
 */
using System.Collections.Generic;
using UnityEngine;

public class IVSelectDescriptionPopup : IVSelectPopup
{
    [SerializeField]
    private IVLocalizedText _localizedText;
    public void Set(string title, List<string> optionList, int currentOption, string localizeKey)
    {
        Set(title, optionList, currentOption);
        _localizedText.UpdateLocalizeKey(localizeKey);
    }
}
