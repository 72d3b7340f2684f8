/*
 * Lets the user pick an emoji from a button grid and returns the chosen sprite name. Cancel
 * returns the name passed to Set. Set also picks the first selected button and builds
 * up/down/left/right navigation.
 */
using UnityEngine;
using UnityEngine.UI;

public class IVEmojiSelectPopup : IVBasePopup<string>
{
    #region SerializeField
    [SerializeField]
    private Button[] _emojies;
    [SerializeField]
    private Button _cancleButton;
    #endregion

    #region Public methods
    private string _current;

    public void Set(string current)
    {
        // _current is stored but not used in what follows; the cancel closure uses the parameter
        // current.
        _current = current;

        _cancleButton.onClick.AddListener(() => Close(current));

        for (int e = 0; e < _emojies.Length; e++)
        {
            // The sprite sits two levels down in each button, and its name is the result returned
            // on click.
            var emoji = _emojies[e].transform.GetChild(0).GetChild(0).GetComponent<Image>();
            _emojies[e].onClick.AddListener(() => Close(emoji.sprite.name));

            if (current == emoji.sprite.name)
            {
                // If the current emoji is in the grid, its button gets focus first.
                _firstSelectedObject = _emojies[e].gameObject;
            }

            // The buttons form two columns: even indexes on the left, odd on the right. With 5
            // buttons, button 2 goes up to 0 and down to 4, and right to 3. Button 4 goes up to 2,
            // with no down or right link because it is last.
            if (e > 1)
            {
                _emojies[e].SetSelectUp(_emojies[e - 2]);
            }
            if (e < _emojies.Length - 2)
            {
                _emojies[e].SetSelectDown(_emojies[e + 2]);
            }
            if (e < _emojies.Length - 1 && e % 2 == 0)
            {
                _emojies[e].SetSelectRight(_emojies[e + 1]);
            }
            if (e % 2 == 1)
            {
                _emojies[e].SetSelectLeft(_emojies[e - 1]);
            }
        }
    }

    public void Close(string result)
    {
        _result = result;

        base.Close();
    }

    #endregion
}
