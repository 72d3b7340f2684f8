/*
 * Saves a golf round in progress to PlayerPrefs and restores it. Saving is chained through game
 * events: SceneLoaded subscribes OnChangeHole, each ChangeHole subscribes OnInitializedScene, and
 * that one-shot handler removes itself and calls Save unless IsLoad is set. GameEnd drops the
 * ChangeHole subscription and clears the saved-game flag, while ExitGame only drops the
 * subscription and leaves the last save in place. Restoring expects CheckSavedData first, since it
 * fills loadedPlayer, loadedHoleNum and loadedCourse, then the Load methods, then LoadDone to
 * clear the flag.
 */
using UnityEngine;
using UnityEngine.Events;

public class IVGameSaveManager : SingletonMonoBehaviour<IVGameSaveManager>
{
	public static bool HasSavedData { get; set; }

	/// <summary>
	/// While true, OnInitializedScene skips Save, so a scene set up from a load is not written back
	/// until LoadDone resets it.
	/// </summary>
	public static bool IsLoad { get; set; }

	[SerializeField]
	private IVPlayerInfoSO[] _playerInfos;

	/// <summary>
	/// Copies read from PlayerPrefs by PreLoadPlayerInfo; LoadPlayerInfo matches them to
	/// _playerInfos by index.
	/// </summary>
	public IVPlayerInfoSO[] loadedPlayer;

	public int loadedHoleNum;

	public GolfCourseInfo loadedCourse;

	protected override void OnAwake()
	{
		base.OnAwake();
		IVGameEvent.AddListener(IVGameEventEnum.GameEnd, OnGameEnd);
		IVGameEvent.AddListener(IVGameEventEnum.ExitGame, OnExitGame);
		IVGameEvent.AddListener(IVGameEventEnum.SceneLoaded, OnSceneLoaded);
	}

	private void OnDestroy()
	{
		IVGameEvent.RemoveListener(IVGameEventEnum.GameEnd, OnGameEnd);
		IVGameEvent.RemoveListener(IVGameEventEnum.ExitGame, OnExitGame);
		IVGameEvent.RemoveListener(IVGameEventEnum.SceneLoaded, OnSceneLoaded);
		// InitializedScene is removed here too, because OnChangeHole may have subscribed it before
		// any scene finished initializing.
		IVGameEvent.RemoveListener(IVGameEventEnum.InitializedScene, OnInitializedScene);
	}

	public void Save()
	{
		for (int i = 0; i < _playerInfos.Length; i++)
		{
			string value = _playerInfos[i].ToJson();
			// Each player gets its own key by array index, so loading relies on _playerInfos
			// keeping the same length and order.
			PlayerPrefs.SetString($"SavedPlayer{i}", value);
		}
		PlayerPrefs.SetInt("SavedGM_NumOfPlayer", (int)IVGameSettingManager.GM_NumOfPlayer);
		PlayerPrefs.SetInt("SavedGM_AutoPutt", (int)IVGameSettingManager.GM_AutoPutt);
		PlayerPrefs.SetInt("SavedGM_Back9Hole", IVGameSettingManager.GM_Back9Hole);
		PlayerPrefs.SetInt("SavedGM_Front9Hole", IVGameSettingManager.GM_Front9Hole);
		PlayerPrefs.SetInt("SavedGM_WindStrength", (int)IVGameSettingManager.GM_WindStrength);
		PlayerPrefs.SetInt("SavedConcede", (int)IVGameSettingManager.Concede);
		PlayerPrefs.SetInt("SavedGreenSpeed", (int)IVGameSettingManager.GreenSpeed);
		PlayerPrefs.SetInt("SavedGM_Course", IVGameSettingManager.GM_Course);
		PlayerPrefs.SetInt("SavedHoleNum", SingletonMonoBehaviour<IVGolfCourseManager>.Instance.HoleNum);
		PlayerPrefs.SetFloat("SavedWindDirection", IVGameData.WindDirection);
		PlayerPrefs.SetFloat("SavedWindSpeed", IVGameData.WindSpeed);
		PlayerPrefs.SetInt("SavedTargetDirection", IVGameData.TargetDirection);
		// Stored as Vector3 text and read back with Extension.ParseVector3 in LoadGameData.
		PlayerPrefs.SetString("SavedHolecupPosition", IVGameData.HolecupPosition.ToString());
		PlayerPrefs.SetString("SaveUserName", SingletonMonoBehaviour<IVUserManager>.Instance.UserName);
		// Written after all other keys; CheckSavedData treats 1 as a saved game being present.
		PlayerPrefs.SetInt("SavedGameData", 1);
		Debug.Log("Game Saved.");
	}

	public void LoadHoleNum()
	{
		// Restores one less than the stored number: a saved HoleNum of 5 sets 4.
		SingletonMonoBehaviour<IVGolfCourseManager>.Instance.HoleNum = PlayerPrefs.GetInt("SavedHoleNum") - 1;
	}

	public void LoadGameSetting()
	{
		// A missing key reads as 0, which becomes the enum's 0 value.
		IVGameSettingManager.GM_NumOfPlayer = (GM_NumOfPlayerOption)PlayerPrefs.GetInt("SavedGM_NumOfPlayer");
		IVGameSettingManager.GM_AutoPutt = (OnOffOption)PlayerPrefs.GetInt("SavedGM_AutoPutt");
		IVGameSettingManager.GM_Back9Hole = PlayerPrefs.GetInt("SavedGM_Back9Hole");
		IVGameSettingManager.GM_Front9Hole = PlayerPrefs.GetInt("SavedGM_Front9Hole");
		IVGameSettingManager.GM_WindStrength = (GM_WindStrengthOption)PlayerPrefs.GetInt("SavedGM_WindStrength");
		IVGameSettingManager.GM_Course = PlayerPrefs.GetInt("SavedGM_Course");
		IVGameSettingManager.GreenSpeed = (GreenSpeedOption)PlayerPrefs.GetInt("SavedGreenSpeed");
		IVGameSettingManager.Concede = (ConcedeOption)PlayerPrefs.GetInt("SavedConcede");
	}

	public void PreLoadPlayerInfo()
	{
		// Each entry is a new ScriptableObject filled from JSON, leaving _playerInfos untouched
		// until LoadPlayerInfo runs.
		loadedPlayer = new IVPlayerInfoSO[_playerInfos.Length];
		for (int i = 0; i < _playerInfos.Length; i++)
		{
			IVPlayerInfoSO iVPlayerInfoSO = ScriptableObject.CreateInstance<IVPlayerInfoSO>();
			string json = PlayerPrefs.GetString($"SavedPlayer{i}");
			iVPlayerInfoSO.FromJson(json);
			loadedPlayer[i] = iVPlayerInfoSO;
		}
	}

	public void LoadPlayerInfo()
	{
		for (int i = 0; i < _playerInfos.Length; i++)
		{
			_playerInfos[i].Copy(loadedPlayer[i]);
		}
	}

	public void LoadGameData()
	{
		IVGameData.WindDirection = PlayerPrefs.GetFloat("SavedWindDirection");
		IVGameData.WindSpeed = PlayerPrefs.GetFloat("SavedWindSpeed");
		IVGameData.TargetDirection = PlayerPrefs.GetInt("SavedTargetDirection");
		IVGameData.HolecupPosition = Extension.ParseVector3(PlayerPrefs.GetString("SavedHolecupPosition"));
	}

	public void LoadDone()
	{
		IsLoad = false;
		PlayerPrefs.SetInt("SavedGameData", 0);
	}

	public void CheckSavedData()
	{
		HasSavedData = PlayerPrefs.GetInt("SavedGameData", 0) == 1;
		// For a logged-in user who is not a guest, the save only counts if it was made under the
		// same user name; guests and logged-out users accept any save.
		if (SingletonMonoBehaviour<IVUserManager>.Instance.IsLogin && !SingletonMonoBehaviour<IVUserManager>.Instance.IsGuest && HasSavedData)
		{
			HasSavedData = SingletonMonoBehaviour<IVUserManager>.Instance.UserName == PlayerPrefs.GetString("SaveUserName");
		}
		if (HasSavedData)
		{
			// This is the raw stored hole number, not the decremented value from LoadHoleNum.
			loadedHoleNum = PlayerPrefs.GetInt("SavedHoleNum");
			int index = PlayerPrefs.GetInt("SavedGM_Course");
			loadedCourse = SingletonMonoBehaviour<IVGolfCourseManager>.Instance.GetGCInfo(index);
			PreLoadPlayerInfo();
		}
	}

	private void OnGameEnd()
	{
		IVGameEvent.RemoveListener(IVGameEventEnum.ChangeHole, OnChangeHole);
		// A finished round leaves nothing to resume.
		PlayerPrefs.SetInt("SavedGameData", 0);
	}

	private void OnExitGame()
	{
		IVGameEvent.RemoveListener(IVGameEventEnum.ChangeHole, OnChangeHole);
	}

	private void OnChangeHole()
	{
		IVGameEvent.AddListener(IVGameEventEnum.InitializedScene, OnInitializedScene);
	}

	private void OnInitializedScene()
	{
		IVGameEvent.RemoveListener(IVGameEventEnum.InitializedScene, OnInitializedScene);
		if (!IsLoad)
		{
			Save();
		}
	}

	private void OnSceneLoaded()
	{
		IVGameEvent.AddListener(IVGameEventEnum.ChangeHole, OnChangeHole);
	}
}
