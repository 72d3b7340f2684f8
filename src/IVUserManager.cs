/*
 * Holds the current User model and the player info asset, and routes every change through
 * OnValueChanged. OnValueChanged notifies listeners, then saves the profile: a logged-in non-guest
 * user's profile goes to the server, and a guest's goes to PlayerPrefs. Login, GuestLogin and
 * LogOut set IsLogin and IsGuest before triggering that notification, so the save branch sees the
 * new state. Setters write through to _user or _playerInfo and notify. Listeners attach through
 * static methods that do nothing while quitting or with no instance.
 */
using System;

using UnityEngine;
using UnityEngine.Events;

using Newtonsoft.Json;
using VELSALIO.Model;
using Api = VELSALIO.Web.Api;


public class IVUserManager : SingletonMonoBehaviour<IVUserManager>
{
    /// <summary>
    /// Asset that carries nickname, emoji, handedness, level and tee, and converts to and from the
    /// user profile.
    /// </summary>
    [SerializeField] IVPlayerInfoSO _playerInfo;
    User _user;

    // Event Listener
    readonly UnityEvent _onValueChanged = new UnityEvent();

    public static void AddListener(UnityAction listener)
    {
        // Calls made during quit or before an instance exists are dropped silently.
        if (Quitting) return;
        if (Instance == null) return;

        Instance._onValueChanged.AddListener(listener);
    }

    public static void RemoveListener(UnityAction listener)
    {
        if (Quitting) return;
        if (Instance == null) return;

        Instance._onValueChanged.RemoveListener(listener);
    }

    static void OnValueChanged()
    {
        if (Quitting) return;
        if (Instance == null) return;

        // Listeners run before the save, so they see the new values even if the upload fails.
        Instance._onValueChanged.Invoke();

        // update user
        Instance.UpdateUserProfile();
    }

    // Logic
    protected IVUserManager()
    {
        // Gives _user a value before any login, so property getters have an object to read.
        _user = new User();
    }

    public void UpdateUserProfile()
    {
        // The logged-in non-guest branch writes player info into _user.profile and uploads it,
        // ignoring the response. The guest branch saves to PlayerPrefs. When logged out, nothing
        // is saved.
        if (IsLogin && !IsGuest)
        {
            // 設定をサーバーに保存
            _playerInfo.ToUserProfile(ref _user.profile);
            Api.UpdateUserSetting(_user, (res) =>
            {
            });
        }
        else if (IsGuest)
        {
            PlayerPrefs.SetString("Player_Guest", _playerInfo.ToJson());
        }
    }

    public void UpdateUser(User user)
    {
        // The server model is copied into player info and game settings first. OnValueChanged then
        // uploads the profile again through UpdateUserProfile.
        _user = user;

        _playerInfo.FromUserProfile(_user.profile);

        IVGameSettingManager.SetGameSettingFromJson(_user.profile.settings);

        OnValueChanged();
    }

    public void Login(string jsonData)
    {
        var user = JsonConvert.DeserializeObject<User>(jsonData);
        // The flags are set before UpdateUser so that its notification takes the server-save
        // branch.
        IsGuest = false;
        IsLogin = true;
        UpdateUser(user);

        IVCrashReporter.SetMetaData(IVCrashReporter.MetaDataKey.User_ID, user.username);
        IVCrashReporter.SetMetaData(IVCrashReporter.MetaDataKey.Nickname, user.profile.nickname);
    }

    public void LogOut()
    {
        // Clearing both flags first makes the following OnValueChanged save nothing.
        IsLogin = false;
        IsGuest = false;

        _user = new User();
        _playerInfo.Reset();

        OnValueChanged();
    }

    public void GuestLogin()
    {
        // Setting IsGuest makes the notification save the guest player info to PlayerPrefs.
        IsGuest = true;
        IsLogin = true;

        _user = User.Guest();
        _playerInfo.Guest();
        IVGameSettingManager.ResetGameSetting();

        OnValueChanged();

        IVCrashReporter.SetMetaData(IVCrashReporter.MetaDataKey.User_ID, _user.username);
    }


    #region Property

    public string UUID
    {
        get => _user.uuid;
        set
        {
            _user.uuid = value;
            OnValueChanged();
        }
    }

    public string UserName
    {
        get => _user.username;
        set
        {
            _user.username = value;
            OnValueChanged();
        }
    }

    public string Email
    {
        get => _user.email;
        set
        {
            _user.email = value;
            OnValueChanged();
        }
    }

    public bool Authenticated
    {
        get => _user.authenticated;
        set
        {
            _user.authenticated = value;
            OnValueChanged();
        }
    }

    public bool IsLogin
    {
        get; private set;
    }

    public bool IsGuest
    {
        get; private set;
    }

    public string Nickname
    {
        get => _playerInfo.nickname;
        set
        {
            _playerInfo.nickname = value;
            OnValueChanged();

            IVCrashReporter.SetMetaData(IVCrashReporter.MetaDataKey.Nickname, _user.profile.nickname);
        }
    }

    public string Emoji
    {
        get => _playerInfo.profile;
        set
        {
            _playerInfo.profile = value;
            OnValueChanged();
        }
    }

    public string Rank
    {
        // Rank and the fields below return fixed values. Their setters discard the value but still
        // notify and save.
        get => "-";
        set
        {
            OnValueChanged();
        }
    }

    public string Rank_Yearly
    {
        get => "-";
        set
        {
            OnValueChanged();
        }
    }

    public string Rank_Monthly
    {
        get => "-";
        set
        {
            OnValueChanged();
        }
    }


    public int Play_Time
    {
        get => 0;
        set
        {
            OnValueChanged();
        }
    }

    public HandedOption Handed
    {
        get => _playerInfo.handed;
        set
        {
            _playerInfo.handed = value;
            OnValueChanged();
        }
    }

    public int Level
    {
        // Level and Tee are stored as enums and exposed as their integer values.
        get => (int)_playerInfo.level;
        set
        {
            _playerInfo.level = (LevelOption)value;
            OnValueChanged();
        }
    }

    public int Tee
    {
        get => (int)_playerInfo.tee;
        set
        {
            _playerInfo.tee = (TeeOption)value;
            OnValueChanged();
        }
    }

    public int CreditBalance
    {
        get
        {
            // Returns the balance of the first wallet typed "Credit", or 0 when wallets is null or
            // has none.
            if(_user.wallets != null)
            {
                for (int i = 0; i < _user.wallets.Length; i++)
                {
                    if (_user.wallets[i].type == "Credit")
                    {
                        return _user.wallets[i].balance;
                    }
                }
            }

            return 0;
        }

        set
        {
            // Negative values are clamped to 0. Every "Credit" wallet is updated; with none, the
            // value is lost, but listeners are still notified.
            if (value < 0) value = 0;
            if (_user.wallets != null)
            {
                for (int i = 0; i < _user.wallets.Length; i++)
                {
                    if (_user.wallets[i].type == "Credit")
                    {
                        _user.wallets[i].balance = value;
                    }
                }
            }
            OnValueChanged();
        }
    }

    public int PointBalance
    {
        get
        {
            // Same lookup as CreditBalance, but for the "Point" wallet type.
            if (_user.wallets != null)
            {
                for (int i = 0; i < _user.wallets.Length; i++)
                {
                    if (_user.wallets[i].type == "Point")
                    {
                        return _user.wallets[i].balance;
                    }
                }
            }

            return 0;
        }

        set
        {
            if (value < 0) value = 0;
            if (_user.wallets != null)
            {
                for (int i = 0; i < _user.wallets.Length; i++)
                {
                    if (_user.wallets[i].type == "Point")
                    {
                        _user.wallets[i].balance = value;
                    }
                }
            }
            OnValueChanged();
        }
    }


    public IVPlayerInfoSO PlayerInfo
    {
        get => _playerInfo;
    }

    public string ToJson()
    {
        // This serializes the manager's own public user properties.
        return JsonConvert.SerializeObject(new
        {
            UUID,
            UserName,
            Email,
            Authenticated,
            IsLogin,
            IsGuest,
            Nickname,
            Emoji,
            Rank,
            Rank_Yearly,
            Rank_Monthly,
            Play_Time,
            Handed,
            Level,
            Tee,
            CreditBalance,
            PointBalance
        });
    }

    public void EarnPoint(string reason, int amount)
    {
        // update server
        Api.EarnPoint(_user, reason, amount, (res) =>
        {
            if (res != null)
            {
                // Success is a substring test on the status code text: 200 and 304 pass, while 404
                // fails.
                if (res.statusCode.ToString().Contains("20") || res.statusCode.ToString().Contains("30"))
                {
                    Debug.Log($"@[EarnPoint] :: EarnPoint Complete !!!! ");
                    // The local balance changes only after the server accepts the request. The
                    // setter then notifies and saves.
                    PointBalance = PointBalance + amount;
                }
                else
                {
                    Debug.Log($"@[EarnPoint] :: EarnPoint Fail // Server error code : {res.statusCode}");
                }
            }
            else
            {
                Debug.Log($"@[EarnPoint] :: EarnPoint Fail // res is null ");
                
            }
        });
    }
    #endregion
}
