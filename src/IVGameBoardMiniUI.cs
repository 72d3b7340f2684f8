/*
 * Small board showing the scene title, elapsed time and the shot count, or hole-ins over shots
 * when _checkHoleIn is set. The timer starts at the first scene load, and shots and hole-ins count
 * from game events. A loaded session can override the shot count and keep it in sync through its
 * change event. The board hides on a shot unless in data mode and reappears when the scene
 * initializes.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.Events;

public class IVGameBoardMiniUI : MonoBehaviour
{
    [SerializeField]
    private TMP_Text InfoTitle;
    [SerializeField]
    private TMP_Text TimeTitle;
    [SerializeField]
    private TMP_Text TotalShotTitle;
    [SerializeField]
    private TMP_Text _timeValue;
    [SerializeField]
    private TMP_Text _shotsTitle;
    [SerializeField]
    private TMP_Text _shotsValue;
    [SerializeField]
    private GameObject _parentUI;
    /// <summary>
    /// When set, the shot label reads holeins over shots, such as "3 / 10", and the practice
    /// total-shot title is used.
    /// </summary>
    [SerializeField]
    private bool _checkHoleIn;

    int _shotsCount = 0;
    int _holeinCount = 0;
    float _startTime = 0f;
    private IVSessionSO _sessionSO;

    private void Awake()
    {
        IVGameEvent.AddListener(IVGameEventEnum.SceneLoaded, OnSceneLoaded);
        IVGameEvent.AddListener(IVGameEventEnum.Shot, OnShot);
        IVGameEvent.AddListener(IVGameEventEnum.HoleIn, OnHoneIn);
        IVGameEvent.AddListener(IVGameEventEnum.InitializedScene, OnIntializedScene);
    }

    private void OnDestroy()
    {
        IVGameEvent.RemoveListener(IVGameEventEnum.Shot, OnShot);
        IVGameEvent.RemoveListener(IVGameEventEnum.HoleIn, OnHoneIn);
        IVGameEvent.RemoveListener(IVGameEventEnum.InitializedScene, OnIntializedScene);
        if (_sessionSO != null)
            _sessionSO.OnSessionChanged.RemoveListener(OnSessionChanged);
    }

    private void OnSceneLoaded()
    {
        // Handles only the first scene load, so the start time and titles are set once.
        IVGameEvent.RemoveListener(IVGameEventEnum.SceneLoaded, OnSceneLoaded);
        _startTime = Time.time;

        InfoTitle.GetComponent<IVLocalizedText>().UpdateLocalizeKey(IVSceneController.CurrentScene.ToString());
        if (_checkHoleIn)
        {
            TotalShotTitle.GetComponent<IVLocalizedText>().UpdateLocalizeKey("Common.TotalShot.Title.Practice");
        }
        else
        {
            TotalShotTitle.GetComponent<IVLocalizedText>().UpdateLocalizeKey("Common.TotalShot.Title");
        }
    }

    private void OnIntializedScene()
    {
        _parentUI.SetActive(true);
    }

    private void OnShot()
    {
        _shotsCount++;

        if (!IVGameData.IsDataMode)
        {
            _parentUI.SetActive(false);
        }

        if (_checkHoleIn)
        {
            _shotsValue.text = _holeinCount.ToString() + " / " + _shotsCount.ToString();
        }
        else
        {
            _shotsValue.text = _shotsCount.ToString();
        }
    }

    private void OnHoneIn()
    {
        _holeinCount++;

        if (_checkHoleIn)
        {
            _shotsValue.text = _holeinCount.ToString() + " / " + _shotsCount.ToString();
        }
    }

    public void OnSessionLoaded(IVSessionSO sessionSO)
    {
        if (_sessionSO != null)
            _sessionSO.OnSessionChanged.RemoveListener(OnSessionChanged);

        _sessionSO = sessionSO;
        // Setting one below the session count and calling OnShot lands on the session count and
        // refreshes the label: a ShotCount of 5 becomes 4, then 5. The board is shown again
        // because OnShot may have hidden it, and the previous session's listener is removed first
        // so only the latest session drives the count.
        _shotsCount = sessionSO.Session.ShotCount - 1;
        OnShot();
        _parentUI.SetActive(true);
        _sessionSO.OnSessionChanged.AddListener(OnSessionChanged);
    }

    private void OnSessionChanged()
    {
        _shotsCount = _sessionSO.Session.ShotCount - 1;
        OnShot();
        _parentUI.SetActive(true);
    }

    void Update()
    {
        float interval = Time.time - _startTime;
        // Formats the seconds since the first scene load; 3725 seconds shows as "01:02:05".
        _timeValue.text = TimeSpan.FromSeconds(interval).ToString(@"hh\:mm\:ss");
    }
}
