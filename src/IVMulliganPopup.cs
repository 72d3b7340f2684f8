/*
 * Asks whether a player wants to use a mulligan. Set fills in the name, remaining count, colour
 * and profile sprite, and hides the use button when none remain or one has already been used. The
 * use and cancel buttons close with true or false, which becomes the popup's result for the
 * caller.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.U2D;
using UnityEngine.Events;
using TMPro;

public class IVMulliganPopup : IVBasePopup<bool>
{
    [SerializeField] TMP_Text _titleText = null;
    [SerializeField] TMP_Text _nameText = null;
    [SerializeField] TMP_Text _countTitleText = null;
    [SerializeField] TMP_Text _countValueText = null;
    [SerializeField] Image _colorImage = null;
    [SerializeField] Image _emojiImage = null;
    [SerializeField] Button _useButton = null;
    [SerializeField] Button _cancelButton = null;
    [SerializeField] SpriteAtlas _prifileAtlasSO = null;


    public void Set(IVPlayerInfoSO playerInfo)
    {
        _nameText.text = playerInfo.nickname;
        _countValueText.text = playerInfo.mulligan.ToString();
        _colorImage.color = playerInfo.color;
        // The sprite is looked up in the atlas by the player's profile value.
        _emojiImage.sprite = _prifileAtlasSO.GetSprite(playerInfo.profile);

        // A count of zero or less and an already-used mulligan both hide the button, leaving only
        // cancel.
        if (playerInfo.mulligan <= 0 || playerInfo.useMulligan)
        {
            _useButton.gameObject.SetActive(false);
        }
    }

    private void Start() {
        _useButton.onClick.AddListener(new UnityAction(OnClickUseButton));
        _cancelButton.onClick.AddListener(new UnityAction(OnClickCancelButton));
    }

    public void OnClickUseButton()
    {
        Close(true);
    }

    public void OnClickCancelButton()
    {
        Close(false);
    }

    public void Close(bool result)
    {
        _result = result;
        Close();
    }
}
