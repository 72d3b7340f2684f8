/*
 * Edits one club in a bag. Set stores the bag and the chosen item, and CurrentClub indexes the
 * bag's clubs by the item's club type, so every edit writes straight into that club object.
 * Distance moves in steps of 10 and is clamped to 10–450, while putters are pinned to 0 and their
 * distance controls are hidden. Child club items call back into OnValueChanged, and Close(save)
 * only sets the result flag, since the edits are already on the club.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class IVMyBagClubSelectPopup : IVBasePopup<bool>
{
    [SerializeField] TextMeshProUGUI _titleText;
    [SerializeField] IVClubBaseItem[] _clubBaseItems;
    [SerializeField] GameObject _clubItemPrefab;
    [SerializeField] GameObject _distanceGroup;
    [SerializeField] TextMeshProUGUI _distanceText;
    [SerializeField] Toggle _swingStickToggle;

    IVMyBagSO _myBag;
    IVMyBagClubItem _selectedItem;
    ToggleGroup _toggleGroup;

    public GameObject CheckedItem { get; set; }
    public IVMyBagSO MyBag { get { return _myBag; } }
    public IVMyBagClubItem SelectedItem { get { return _selectedItem; } }
    public ToggleGroup ToggleGroup { get { return _toggleGroup; } }
    public GameObject ClubItemPrefab { get { return _clubItemPrefab; } }
    /// <summary>
    /// The clubs array is indexed by the club type's enum value, so a type with value 3 reads
    /// clubs[3].
    /// </summary>
    public IVClubInfoSO CurrentClub { get { return _myBag.clubs[(int)_selectedItem.clubType]; } }

    protected void Awake()
    {
        _toggleGroup = GetComponent<ToggleGroup>();
    }

    public void Set(IVMyBagSO myBag, IVMyBagClubItem item)
    {
        _myBag = myBag;
        _selectedItem = item;

        _titleText.text = _selectedItem.Title;

        // Reapplying the stored distance runs it through the clamp before display, so a stored 5
        // becomes 10.
        SetDistanceValue(CurrentClub.targetDistance);
        SetDistanceText();

        SetActiveDistanceGroup(_selectedItem.clubType != IVClubTypeEnum.Putter);

        _swingStickToggle.isOn = CurrentClub.isSwingStick;

        for(int i = 0; i < _clubBaseItems.Length; i ++)
        {
            // Each base item receives this popup, and its toggle changes are forwarded to
            // OnValueChanged.
            _clubBaseItems[i].Set(this, (on) => 
            {
                OnValueChanged(on);
            });
        }
    }

    public void SetDistance(bool up)
    {
        if(up)
        {
            // The clamp caps the steps: 440 up gives 450, 450 up stays 450, and 10 down stays 10.
            SetDistanceValue(CurrentClub.targetDistance + 10);
        }
        else
        {
            SetDistanceValue(CurrentClub.targetDistance - 10);
        }

        SetDistanceText();
    }

    public void SetSwingStick(Toggle toggle)
    {
        CurrentClub.isSwingStick = toggle.isOn;
    }

    public void Close(bool save)
    {
        _result = save;
        Close();
    }

    void OnValueChanged(bool on)
    {
        // The distance group opens only for a non-putter item that is switched on. The swing-stick
        // toggle follows on regardless of club type.
        bool opened = _selectedItem.clubType != IVClubTypeEnum.Putter && on;
        SetActiveDistanceGroup(opened);

        _swingStickToggle.gameObject.SetActive(on);

        SetDistanceValue(CurrentClub.targetDistance);
        SetDistanceText();
    }

    void SetActiveDistanceGroup(bool on)
    {
        for (int i = 0; i < _distanceGroup.transform.childCount; i++)
        {
            _distanceGroup.transform.GetChild(i).gameObject.SetActive(on);
        }
    }

    void SetDistanceValue(float value)
    {
        // This checks the club object's own type, while the visibility checks use the selected
        // item's clubType.
        if (CurrentClub.type == IVClubTypeEnum.Putter)
        {
            CurrentClub.targetDistance = 0.0f;
        }
        else
        {
            CurrentClub.targetDistance = Mathf.Clamp(value, 10.0f, 450.0f);
        }
    }

    void SetDistanceText()
    {
        // F0 rounds to a whole number followed by the current unit, so 152.6 shows as 153 plus the
        // unit.
        _distanceText.text = string.Format("{0:F0}{1}", CurrentClub.targetDistance, IVUtil.CurrentDistanceUnit());
    }
}
