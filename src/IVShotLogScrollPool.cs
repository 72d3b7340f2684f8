/*
 * Shows a scrolling list of shot logs as two parallel columns, a data column and an index column.
 * Each column draws from a pool of 12 reused rows placed at fixed offsets inside a content area
 * tall enough for every log. Init sizes both content areas, creates the pools once and fills the
 * first rows. When scrolling changes the first visible index, every active row goes back to its
 * pool and the rows are rebuilt from that index. Each data row's toggle is linked both ways to its
 * index row's toggle. Turning a data row on pushes its log to the club data viewer, the club
 * grouping UI and the session's SelectedShotLog.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Newtonsoft.Json;
using TMPro;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

public class IVShotLogScrollPool : MonoBehaviour
{
    [SerializeField] private ScrollRect _rowScroll;
    [SerializeField] private ToggleGroup _rowToggleGroup;
    [SerializeField] private ScrollRect _indexScroll;
    [SerializeField] private ToggleGroup _indexToggleGroup;
    [SerializeField][Space]private GameObject _indexPrefab;
    [SerializeField][Space]private IVSessionClubDataViewer _clubDataViewer;
    [SerializeField]private IVClubGroupingSessionUI _clubGrouping;


    /// <summary>
    /// Caps how many rows exist per column, so at most 12 logs are shown at a time.
    /// </summary>
    private int _poolSize = 12;
    /// <summary>
    /// This pool and _indexPool move in step: CreateItem takes one row from each and RetrunToPool
    /// returns one to each, which keeps the active lists the same length.
    /// </summary>
    private Queue<IVShotLogRow> _rowPool = new Queue<IVShotLogRow>();//기존
    private Queue<IVShotLogRow> _indexPool = new Queue<IVShotLogRow>();//index로 추가
    private List<IVShotLogRow> _activeRows = new List<IVShotLogRow>();
    private List<IVShotLogRow> _activeIndexes = new List<IVShotLogRow>();
    private GameObject _rowPrefab;
    private RectTransform _rowContent;
    private RectTransform _indexContent;
    /// <summary>
    /// Row height drives both layout and scrolling. For example, 30 logs give content 1500 tall,
    /// and log 3 sits at y = -150.
    /// </summary>
    private float _itemHeight = 50;
    private int _totalItemCount = 0;
    private int _firstVisibleIndex = 0;
    private IVSessionSO _sessionSO;
    private List<IVShotLog> _shotLogs;

    private void Start()
    {
        // Only the data column's scroll is listened to, so the index column is never what triggers
        // a rebuild.
        _rowScroll.onValueChanged.AddListener(OnScroll);
    }

    public void Init(GameObject rowPrefab, float width, IVSessionSO sessionSO, List<IVShotLog> shotLogs)
    {
        // Returning the rows left from a previous Init first means the pools are full before new
        // rows are taken.
        Clear();
        _sessionSO = sessionSO;
        _shotLogs = shotLogs;

        _rowPrefab = rowPrefab;
        _rowContent = _rowScroll.content.GetComponent<RectTransform>();
        _indexContent = _indexScroll.content.GetComponent<RectTransform>();

        // Set total count
        _totalItemCount = _shotLogs.Count;

        // Adjust scroll content height to match total items
        float totalHeight = _totalItemCount * _itemHeight;
        _rowContent.sizeDelta = new Vector2(width, totalHeight);
        _indexContent.sizeDelta = new Vector2(100, totalHeight);
        // Create pool of GameObjects
        if (_rowPool.Count == 0)
        {
            for (int i = 0; i < _poolSize; i++)
            {
                GameObject item = Instantiate(_rowPrefab, _rowContent);
                IVShotLogRow logRow = item.GetComponent<IVShotLogRow>();
                item.SetActive(false);
                _rowPool.Enqueue(logRow);

                GameObject index = Instantiate(_indexPrefab, _indexContent);
                IVShotLogRow logIndex = index.GetComponent<IVShotLogRow>();
                index.SetActive(false);
                _indexPool.Enqueue(logIndex);

            }
        }

        // Initialize the first batch of items
        int maxItems = Math.Min(_totalItemCount, _poolSize);
        // For example, 5 logs create 5 rows, while 40 logs create 12.
        for (int i = 0; i < maxItems; i++)
        {
            CreateItem(i);
        }

        // Reset scroll position
        _rowContent.anchoredPosition = Vector2.zero;
    }

    public void Clear()
    {
        RetrunToPool();
        _clubDataViewer.Clear();
    }

    private void CreateItem(int index)
    {
        // Make sure index is within boundaries of total item count
        if (index >= _totalItemCount || index < 0)
        {
            return;
        }

        if (_rowPool.Count == 0 || _indexPool.Count == 0)
        {
            return;
        }


        IVShotLog currentShotLog = _shotLogs[index];
        IVShotLogRow shotLog = _rowPool.Dequeue();
        shotLog.gameObject.SetActive(true);
        shotLog.transform.localPosition = new Vector3(0, -index * _itemHeight, 0);
        Toggle rowToggle = shotLog.GetComponent<Toggle>();
        // A pooled toggle still carries listeners from the log it showed before. They are cleared
        // here so that only the listeners added below act for this log.
        rowToggle.onValueChanged.RemoveAllListeners();
        shotLog.SetLog(_sessionSO, currentShotLog, index, _rowToggleGroup);
        _activeRows.Add(shotLog);

        IVShotLogRow indexLog = _indexPool.Dequeue();
        indexLog.gameObject.SetActive(true);
        indexLog.transform.localPosition = new Vector3(0, -index * _itemHeight, 0);
        Toggle rowIndexToggle = indexLog.GetComponent<Toggle>();
        rowIndexToggle.onValueChanged.RemoveAllListeners();
        indexLog.SetLog(_sessionSO, currentShotLog, index, _indexToggleGroup);
        _activeIndexes.Add(indexLog);


        // Only turning a row on changes the selection. Turning toggles off in RetrunToPool
        // therefore leaves SelectedShotLog as it was.
        rowToggle.onValueChanged.AddListener((isOn) =>
        {
            rowIndexToggle.isOn = isOn;
            if(isOn)
            {
                _clubDataViewer.Set(_sessionSO, currentShotLog);
                _clubGrouping.SetLog(currentShotLog);
                _sessionSO.SelectedShotLog = currentShotLog;
            }

        });
        // Setting a Unity Toggle to the value it already has does not fire onValueChanged, so the
        // two mirrored listeners stop after one round.
        rowIndexToggle.onValueChanged.AddListener((isOn) =>
        {
            rowToggle.isOn = isOn;
        });

        // Restores the selection inside the current window. If the session's selected log belongs
        // to this list, only its row turns on. Otherwise row 0 turns on, which through the
        // listener above makes the first log the selected one.
        if (_shotLogs.Contains(_sessionSO.SelectedShotLog))
        {
            if(currentShotLog == _sessionSO.SelectedShotLog)
            {
                rowToggle.isOn = true;
            }
        }
        else
        {
            if (index == 0)
            {
                rowToggle.isOn = true;
            }
        }

    }


    private void OnScroll(Vector2 scrollPos)
    {
        // Content scrolled up by 175 gives FloorToInt(175 / 50) = 3, so log 3 becomes the first
        // row.
        int newFirstVisibleIndex = Mathf.FloorToInt(_rowContent.anchoredPosition.y / _itemHeight);

        if (newFirstVisibleIndex != _firstVisibleIndex)
        {
            _firstVisibleIndex = newFirstVisibleIndex;
            UpdateItems();
        }
    }

    private void UpdateItems()
    {
        RetrunToPool();
        // Create items starting from firstVisibleIndex, up to the pool size or total item count
        for (int i = _firstVisibleIndex; i < _firstVisibleIndex + _poolSize; i++)
        {
            CreateItem(i);
        }

    }

    private void RetrunToPool()
    {
        while (_activeRows.Count > 0)
        {
            // Remove from active list and return to the pool
            var item = _activeRows[0];
            _activeRows.RemoveAt(0);
            item.gameObject.SetActive(false);
            _rowPool.Enqueue(item);

            // Relies on _activeIndexes having at least as many entries as _activeRows, which
            // CreateItem ensures by adding to both.
            var item2 = _activeIndexes[0];
            _activeIndexes.RemoveAt(0);
            item2.gameObject.SetActive(false);
            _indexPool.Enqueue(item2);

            Toggle rowToggle = item.GetComponent<Toggle>();
            Toggle rowIndexToggle = item2.GetComponent<Toggle>();
            rowToggle.isOn = false;
            rowIndexToggle.isOn = false;
        }
    }
}
