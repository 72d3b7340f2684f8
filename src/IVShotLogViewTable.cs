/*
 * Builds a shot log table for one display mode and fills it for one club at a time. Init picks the
 * title, row and deviation prefabs for the mode and creates one title, one average row and one
 * deviation row. Set stores the session, and SetClub does nothing until Set has run. SetClub then
 * hands that club's logs to the scroll pool. With at least two logs, it also fills the average and
 * deviation rows from statistics over each log's deserialized shot, result and club data.
 */
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.UI;

public class IVShotLogViewTable : MonoBehaviour
{
    [SerializeField] private ScrollRect _columnScroll;
    [SerializeField] private GameObject[] _columnTitlePrefabs;
    [SerializeField][Space] private GameObject[] _rowPrefabs;
    [SerializeField] private GameObject[] _deviationRowPrefabs;
    [SerializeField][Space] private IVShotLogScrollPool _logScrollPool;
    [SerializeField][Space] private RectTransform _averageContent;
    [SerializeField] private RectTransform _deviationContent;

    private IVShotLogRow _average;
    private IVShotLogRow _deviation;
    private GameObject _columnTitlePrefab;
    private GameObject _rowPrefab;
    private GameObject _deviationRowPrefab;
    private IVSessionSO _sessionSO;
    /// <summary>
    /// The default of 50 is replaced in Init by the height of the average row prefab.
    /// </summary>
    private float _itemHeihgt = 50;

    public void Init(int mode)
    {
        // mode indexes all three prefab arrays, so it must be a valid index in each of them.
        _columnTitlePrefab = _columnTitlePrefabs[mode];
        _rowPrefab = _rowPrefabs[mode];
        _deviationRowPrefab = _deviationRowPrefabs[mode];

        // The title becomes the column scroll's content below, and its width is later used as the
        // width of every row.
        GameObject title = Instantiate(_columnTitlePrefab, _columnScroll.viewport.transform);
        GameObject avg = Instantiate(_rowPrefab, _averageContent);
        _average = avg.GetComponent<IVShotLogRow>();
        GameObject dev = Instantiate(_deviationRowPrefab, _deviationContent);
        _deviation = dev.GetComponent<IVShotLogRow>();

        _itemHeihgt = avg.GetComponent<RectTransform>().sizeDelta.y;

        _columnScroll.content = title.GetComponent<RectTransform>();

        _average.SetEmpty();
        // The summary rows are made non-interactable so they can never be selected like a shot
        // row.
        _average.GetComponent<Toggle>().interactable = false;
        _deviation.SetEmpty();
        _deviation.GetComponent<Toggle>().interactable = false;

    }

    public void Set(IVSessionSO sessionSO)
    {
        
        _sessionSO = sessionSO;
    }
    public void SetClub(IVClubTypeEnum club)
    {
        if(_sessionSO == null)
        {
            return;
        }

        // The indexer throws KeyNotFoundException for a club with no logs. IVShotLogViewer.SetClub
        // checks ContainsKey before calling here.
        List<IVShotLog> shotLogs = _sessionSO.ShotLogDictionary[club];

        _logScrollPool.Init(_rowPrefab, _columnScroll.content.sizeDelta.x, _sessionSO, shotLogs);

        _averageContent.sizeDelta = new Vector2(_columnScroll.content.sizeDelta.x, _itemHeihgt);
        _deviationContent.sizeDelta = new Vector2(_columnScroll.content.sizeDelta.x, _itemHeihgt);

        // Average and deviation are computed only for two or more logs. A single log leaves both
        // rows empty.
        if (shotLogs.Count >= 2)
        {
            List<IVShotData> shotDatas = new List<IVShotData>();
            List<IVShotResult> shotResults = new List<IVShotResult>();
            List<IVClubData> clubDatas = new List<IVClubData>();


            for (int i = 0; i < shotLogs.Count; i++)
            {

                IVShotLog log = shotLogs[i];
                // Each log stores three separate JSON strings, and all three are parsed again on
                // every SetClub.
                IVShotData data = JsonConvert.DeserializeObject<IVShotData>(log.ShotData);
                IVShotResult result = JsonConvert.DeserializeObject<IVShotResult>(log.ShotResult);
                IVClubData clubData = JsonConvert.DeserializeObject<IVClubData>(log.ClubData);

                shotDatas.Add(data);
                shotResults.Add(result);
                clubDatas.Add(clubData);

            }

            IVShotData averageShotData = IVShotData.Average(shotDatas);
            IVShotResult averageShotResult = IVShotResult.Average(shotResults);
            IVClubData averageClubData = IVClubData.Average(clubDatas);

            // Each deviation takes the average computed above, so the averages must be computed
            // first.
            IVShotData deviationShotData = IVShotData.Deviation(shotDatas, averageShotData);
            IVShotResult deviationShotResult = IVShotResult.Deviation(shotResults, averageShotResult);
            IVClubData deviationClubData = IVClubData.Deviation(clubDatas, averageClubData);

            // The results are wrapped in new IVShotLog objects that are never added to the
            // session, so the summary rows go through the same SetLog path as shot rows.
            IVShotLog averageShotLog = new IVShotLog();
            averageShotLog.ShotData = averageShotData.ToJson();
            averageShotLog.ShotResult = averageShotResult.ToJson();
            averageShotLog.ClubData = averageClubData.ToJson();

            _average.SetLog(_sessionSO, averageShotLog, 1, null);

            IVShotLog deviationShotLog = new IVShotLog();
            deviationShotLog.ShotData = deviationShotData.ToJson();
            deviationShotLog.ShotResult = deviationShotResult.ToJson();
            deviationShotLog.ClubData = deviationClubData.ToJson();

            _deviation.SetLog(_sessionSO, deviationShotLog, 1, null);
        }
        else
        {
            _average.SetEmpty();
            _deviation.SetEmpty();
        }

      

    }
    /// <summary>
    /// Requires Init to have run, since _average and _deviation are only created there.
    /// </summary>
    public void Clear()
    {
        _logScrollPool.Clear();
        _average.SetEmpty();
        _deviation.SetEmpty();
    }


}
