/*
 * Edits the player's club bag in a popup and keeps it in step with named presets stored in the
 * local database. Set snapshots the bag as JSON and draws the slots. InitBagList redraws the slots
 * after every change and rebuilds a per-club backup, which the club-select popup's cancel path
 * restores. Presets are saved, loaded and deleted as database records: one preset row plus one
 * club row per included club, linked by MyBagID. Close(true) writes the bag to PlayerPrefs, and
 * for non-guests also to a preset, while Close(false) rolls the bag back to the snapshot.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.EventSystems;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.UI;

public class IVMyBagSettingPopup : IVBasePopup<bool>
{
    /// <summary>
    /// Display slots filled in order by the clubs included in the bag; InitBagList drops from the
    /// bag any included club beyond this count.
    /// </summary>
    [SerializeField] private IVMyBagClubItem[] _items;
    [SerializeField] private TextMeshProUGUI _myBagName;

    [SerializeField] private CanvasGroup _loadButton;
    [SerializeField] private CanvasGroup _saveButton;

    /// <summary>
    /// JSON of the bag taken in Set, restored when the popup closes with false.
    /// </summary>
    private string _origin = string.Empty;

    private IVPlayerInfoSO _player;

    /// <summary>
    /// One entry per club, in the same order as myBag.clubs, rebuilt by every InitBagList, so it
    /// holds the state from the last redraw.
    /// </summary>
    private List<ClubDataBackup> _backupDatas;

    /// <summary>
    /// Every other method reads _player, so this runs first. Guests get the bag name hidden and
    /// both preset buttons made non-interactive, dimmed to 0.4 alpha, stripped of their glow and
    /// taken out of navigation.
    /// </summary>
    public void Set(IVPlayerInfoSO player)
    {
        _player = player;
        _origin = _player.myBag.ToJson();
        InitBagList();

        if (SingletonMonoBehaviour<IVUserManager>.Instance.IsGuest)
        {
            _myBagName.gameObject.SetActive(false);

            _loadButton.interactable = false;
            _saveButton.interactable = false;

            _loadButton.alpha = 0.4f;
            _saveButton.alpha = 0.4f;

            _loadButton.GetComponent<IVImageGlowAnim>().enabled = false;
            _saveButton.GetComponent<IVImageGlowAnim>().enabled = false;

            SetGuestNavigation();
        }
    }

    public void Close(bool result)
    {
        _result = result;
        if (result)
        {
            if (SingletonMonoBehaviour<IVUserManager>.Instance.IsGuest == false)
            {
                // SavePreset stores nothing when the bag has no name, so an unnamed bag is only
                // written to PlayerPrefs.
                SavePreset(_player.myBag.myBagName);

                // The key is one-based from the player ID, e.g. ID 0 writes "MyBag1".
                PlayerPrefs.SetString($"MyBag{_player.ID + 1}", _player.myBag.ToJson());
                SingletonMonoBehaviour<IVUserManager>.Instance.UpdateUserProfile();
            }
            else
            {
                PlayerPrefs.SetString("MyBag_Guest", _player.myBag.ToJson());
            }
        }
        else
        {
            // Restores the bag's clubs and name to the snapshot from Set; preset records saved or
            // deleted in the meantime stay as they are.
            _player.myBag.FromJson(_origin);
        }
        Close();
    }
    public void ShowClubSelectPopup(IVMyBagClubItem item)
    {
        var popup = IVPopupManager.CreatePopup<bool>("Popup/IVMyBagClubSelectPopup").GetComponent<IVMyBagClubSelectPopup>();

        // InitBagList ran after the last change, so _backupDatas matches the bag at the moment
        // this popup opens.
        popup.Set(_player.myBag, item);
        popup.SetCallback(OnClubSelectPopupClosed);
    }
    public void ShowSavePresetPopup()
    {
        // The suggested name falls back to the player's nickname when the bag has none.
        var myBagName = _player.myBag.myBagName;
        if (string.IsNullOrEmpty(myBagName)) myBagName = _player.nickname;
        // On confirm, saving under an existing name replaces that preset, because SavePreset first
        // deletes same-name records; the slots and name label are then redrawn.
        IVPopupManager.CreatePopup<(bool, string)>("Popup/IVSaveMyBagPopup", result =>
        {
            if (result.Item1)
            {
                SavePreset(result.Item2);
                InitBagList();
            }
        }).GetComponent<IVSaveMyBagPopup>().Set(myBagName, (t, i) =>
        {
            // Called with the typed name t and the save popup i; when a preset already has that
            // name, the alert text is shown in the popup's description.
            if (SingletonMonoBehaviour<IVDatabaseManager>.Instance.TryGetRecords<IVMyBagPreset>("Name", t, out List<IVMyBagPreset> result))
            {
                i._description.GetComponent<IVLocalizedText>().UpdateLocalizeKey("MyBag.SaveBag.Popup.Alert");
                i._description.gameObject.SetActive(true);
            }
        });
    }
    public void ShowLoadPresetPopup()
    {
        // The result is a position in the displayed list; negative or out-of-range values load
        // nothing.
        var obj = IVPopupManager.CreatePopup<int>("Popup/IVSelectContentsPopup", result =>
        {
            if (result >= 0 &&
                SingletonMonoBehaviour<IVDatabaseManager>.Instance.TryGetRecords<IVMyBagPreset>(out List<IVMyBagPreset> datas) &&
                result < datas.Count)
            {
                // Records are sorted by CompareByName so that the position lines up with the names
                // from GetMyBagPresetContents, which are sorted by string CompareTo; the two
                // orderings must agree.
                datas.Sort((a, b) => a.CompareByName(b));
                LoadMyBagPreset(datas[result]);
            }
        });

        var popup = obj.GetComponent<IVSelectContentsPopup>();
        popup.Set(
            SingletonMonoBehaviour<IVLocalizationManager>.Instance.Localize("MyBag.LoadBag.Popup.Title"),
            GetMyBagPresetContents(), GetSelectedMyBagPresetIndex(),
            IVLocalizationManager.Localize("MyBag.LoadBag.Popup.Delete.Title"), IVLocalizationManager.Localize("MyBag.LoadBag.Popup.Delete.Description"),
            index =>
            {
                // The delete callback uses the same sort so the index matches the shown row, then
                // refills the list with the remaining names and the new selection.
                if (SingletonMonoBehaviour<IVDatabaseManager>.Instance.TryGetRecords<IVMyBagPreset>(out List<IVMyBagPreset> datas) &&
                    index >= 0 && index < datas.Count)
                {
                    datas.Sort((a, b) => a.CompareByName(b));
                    DeleteMyBagPreset(datas[index]);
                    popup.SetContents(GetMyBagPresetContents(), GetSelectedMyBagPresetIndex());
                }
            });
    }

    private void OnClubSelectPopupClosed(bool save)
    {
        // On cancel, each club's inclusion, distance and swing-stick flag are put back from the
        // backup; index i relies on the backup having one entry per club in the same order.
        if (save == false)
        {
            // 열었을때로 초기화한다
            for (int i = 0; i < _player.myBag.clubs.Count; i++)
            {
                _player.myBag.clubs[i].isIncludedInBag = _backupDatas[i].isIncludedInBag;
                _player.myBag.clubs[i].targetDistance = _backupDatas[i].targetDistance;
                _player.myBag.clubs[i].isSwingStick = _backupDatas[i].isSwingStick;
            }
        }
        // Redraws in both cases; after a save this shows the changes and refreshes the backup.
        InitBagList();
    }
    /// <summary>
    /// Reroutes pad or keyboard navigation around the load button for guests.
    /// </summary>
    private void SetGuestNavigation()
    {
        Selectable currentButton = _loadButton.GetComponent<Selectable>();


        // The element below the save button stops leading up to it, and any slot whose right
        // neighbour was the load button now points right to that element instead.
        Selectable downButton = _saveButton.GetComponent<Selectable>().navigation.selectOnDown;
        downButton.SetSelectUp(null);


        for (int i = 0; i < _items.Length; i++)
        {
            Selectable item = _items[i].GetComponent<Selectable>();
            if (item.navigation.selectOnRight == currentButton)
            {
                item.SetSelectRight(downButton);
            }
        }
    }
    /// <summary>
    /// Example with 3 slots and clubs A (in), B (out), C (in), D (in), E (in): A, C and D fill
    /// slots 0 to 2, E reaches index 3 and is marked excluded, and B becomes emptyClub. With 5
    /// slots, slots 3 and 4 would show the default for B's type.
    /// </summary>
    private void InitBagList()
    {
        int index = 0;
        IVClubInfoSO emptyClub = null;

        _backupDatas = new List<ClubDataBackup>();

        for (int i = 0; i < _player.myBag.clubs.Count; i++)
        {
            var clubInfoSO = _player.myBag.clubs[i];


            // Holds the bag to at most one included club per slot, and changes the bag itself, not
            // only the display.
            if(index >= _items.Length) 
            {
                clubInfoSO.isIncludedInBag = false;
            }

            if (clubInfoSO.isIncludedInBag)
            {
                _items[index++].SetClubItem(
                    clubInfoSO.shortName, 
                    clubInfoSO.type,
                    clubInfoSO.targetDistance,
                    clubInfoSO.isSwingStick);
            }
            else if (emptyClub == null)
            {
                emptyClub = clubInfoSO;
            }

            // The backup is taken after the exclusion above, so it records the trimmed state.
            _backupDatas.Add(new ClubDataBackup(clubInfoSO));
        }
        for (int i = index; i < _items.Length; i++)
        {
            // Empty slots are labelled with the type of the first excluded club.
            _items[i].SetDefualt(emptyClub.type);
        }
        SetMyBagNameText();
    }

    /// <summary>
    /// An empty name stores nothing and leaves the bag's name unchanged.
    /// </summary>
    private void SavePreset(string myBagName)
    {
        if (string.IsNullOrEmpty(myBagName)) return;

        var newRecord = new IVMyBagPreset()
        {
            Name = myBagName
        };

        // Every preset that shares the name is removed together with its club rows, so each name
        // maps to one preset.
        if (SingletonMonoBehaviour<IVDatabaseManager>.Instance.TryGetRecords<IVMyBagPreset>("Name", newRecord.Name, out List<IVMyBagPreset> sameRecords))
        {
            foreach (var sameRecord in sameRecords)
            {
                DeleteMyBagPreset(sameRecord);
            }
        }

        SingletonMonoBehaviour<IVDatabaseManager>.Instance.Insert(newRecord);
        // MyBagID is read after Insert, so the club rows are keyed to the record as stored.
        SavePresetClub(newRecord.MyBagID);

        // The bag takes the preset's name, so a later save on close overwrites this same preset.
        _player.myBag.myBagName = newRecord.Name;
    }
    private void SavePresetClub(int myBagID)
    {
        // Rows already stored under this id are cleared before writing, so a re-save does not
        // duplicate clubs.
        if (SingletonMonoBehaviour<IVDatabaseManager>.Instance.TryGetRecords("MyBagID", myBagID, out List<IVMyBagPresetClub> sameRecords))
        {
            SingletonMonoBehaviour<IVDatabaseManager>.Instance.Delete(sameRecords);
        }

        List<IVMyBagPresetClub> newRecords = new List<IVMyBagPresetClub>();
        foreach (var club in _player.myBag.clubs)
        {
            if (club.isIncludedInBag)
            {
                // Only included clubs get a row, and the distance is truncated to whole units,
                // e.g. 152.7 is stored as 152.
                newRecords.Add
                    (
                        new IVMyBagPresetClub()
                        {
                            MyBagID = myBagID,
                            ClubType = club.type,
                            TargetDistance = (int)club.targetDistance,
                            IsSwingStick = club.isSwingStick,
                        }
                    );
            }
        }
        SingletonMonoBehaviour<IVDatabaseManager>.Instance.Insert(newRecords);
    }
    /// <summary>
    /// Removes the preset row and then its club rows. The label is refreshed only when club rows
    /// were found, which clears the bag's name if its preset no longer exists.
    /// </summary>
    private void DeleteMyBagPreset(IVMyBagPreset record)
    {
        SingletonMonoBehaviour<IVDatabaseManager>.Instance.Delete(record);
        if (SingletonMonoBehaviour<IVDatabaseManager>.Instance.TryGetRecords("MyBagID", record.MyBagID, out List<IVMyBagPresetClub> sameRecords))
        {
            SingletonMonoBehaviour<IVDatabaseManager>.Instance.Delete(sameRecords);
            SetMyBagNameText();
        }
    }
    /// <summary>
    /// Every club is first marked excluded, so clubs missing from the preset end up out of the bag
    /// while keeping their previous distance and swing-stick values.
    /// </summary>
    private void LoadMyBagPreset(IVMyBagPreset myBagPreset)
    {
        _player.myBag.myBagName = myBagPreset.Name;
        int myBagID = myBagPreset.MyBagID;
        for (int i = 0; i < _player.myBag.clubs.Count; i++)
        {
            _player.myBag.clubs[i].isIncludedInBag = false;
        }
        if (SingletonMonoBehaviour<IVDatabaseManager>.Instance.TryGetRecords("MyBagID", myBagID, out List<IVMyBagPresetClub> myBagPresetClubs))
        {
            foreach (var myBagPresetClub in myBagPresetClubs)
            {
                // Each row is applied to the club at the list position equal to its ClubType's
                // integer value.
                _player.myBag.clubs[(int)myBagPresetClub.ClubType].isIncludedInBag = true;
                _player.myBag.clubs[(int)myBagPresetClub.ClubType].targetDistance = myBagPresetClub.TargetDistance;
                _player.myBag.clubs[(int)myBagPresetClub.ClubType].isSwingStick = myBagPresetClub.IsSwingStick;
            }
        }
        // The redraw also trims the bag to the slot count and refreshes the backup.
        InitBagList();
    }
    /// <summary>
    /// Returns the preset names in ascending string order, or an empty list when no records exist.
    /// </summary>
    private List<string> GetMyBagPresetContents()
    {
        List<string> contents = new List<string>();
        if (SingletonMonoBehaviour<IVDatabaseManager>.Instance.TryGetRecords<IVMyBagPreset>(out List<IVMyBagPreset> datas))
        {
            foreach (var data in datas)
            {
                contents.Add(data.Name);
            }
            contents.Sort((a, b) => a.CompareTo(b));
        }

        return contents;
    }

    /// <summary>
    /// Returns the position of the bag's named preset in CompareByName order, or 0 when the bag has
    /// no name or no preset matches, so the first row is preselected.
    /// </summary>
    private int GetSelectedMyBagPresetIndex()
    {
        if (string.IsNullOrEmpty(_player.myBag.myBagName))
        {
            return 0;
        }
        else
        {
            if (SingletonMonoBehaviour<IVDatabaseManager>.Instance.TryGetRecords<IVMyBagPreset>(out List<IVMyBagPreset> datas))
            {
                datas.Sort((a, b) => a.CompareByName(b));

                for (int i = 0; i < datas.Count; i++)
                {
                    if (datas[i].Name == _player.myBag.myBagName)
                    {
                        return i;
                    }
                }
            }
        }
        return 0;
    }
    /// <summary>
    /// Shows the name only when a preset with it exists; otherwise the bag's name is cleared so a
    /// stale name is neither shown nor saved against.
    /// </summary>
    private void SetMyBagNameText()
    {
        _myBagName.text = "";
        if (string.IsNullOrEmpty(_player.myBag.myBagName) == false)
        {
            if (SingletonMonoBehaviour<IVDatabaseManager>.Instance.TryGetRecords<IVMyBagPreset>("Name", _player.myBag.myBagName, out List<IVMyBagPreset> datas))
            {
                _myBagName.text = _player.myBag.myBagName;
            }
            else
            {
                _player.myBag.myBagName = "";
            }
        }
    }

    /// <summary>
    /// Value copy of the three per-club fields that the club-select popup can change.
    /// </summary>
    private struct ClubDataBackup
    {
        public bool isIncludedInBag;
        public float targetDistance;
        public bool isSwingStick;

        public ClubDataBackup(IVClubInfoSO clubInfoSO)
        {
            isIncludedInBag = clubInfoSO.isIncludedInBag;
            targetDistance = clubInfoSO.targetDistance;
            isSwingStick = clubInfoSO.isSwingStick;
        }
    }
}
