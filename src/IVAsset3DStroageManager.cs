/*
 * Tracks which 3D golf courses have all their per-hole Addressables content cached, keeps a
 * last-used log of those courses in a text file, and deletes the least recently used courses when
 * the cache would grow past a size cap. A size check queues one Addressables download-size query
 * per hole and sums the bytes still missing per course key into _isAssetDownloadDic, where 0 means
 * nothing is left to download. ModifyAssetLogFile then brings _downloadedAssets in line with that
 * dictionary and rewrites the file. TrimAsset relies on both steps: it adds the cache folder size
 * to a course's pending bytes and evicts the oldest logged courses until the total fits.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;

public class IVAsset3DStroageManager : SingletonMonoBehaviour<IVAsset3DStroageManager>
{
    #region Members
    private const string AssetLogFileName = "AssetLog.sqg";
    /// <summary>
    /// 15 * 1024^3 = 16,106,127,360 bytes, compared in IsSizeOverflow against the on-disk cache
    /// size plus one course's pending download.
    /// </summary>
    public long MAX_ASSET_SIZE => 15 * GB;

    private long GB => MB * 1024;
    private long MB => KB * 1024;
    private long KB => 1024;

    /// <summary>
    /// One entry per fully cached course key, loaded from the file on awake and written back by
    /// SaveAssetLogFile after each change.
    /// </summary>
    private List<AssetLog> _downloadedAssets = new List<AssetLog>();
    /// <summary>
    /// Per course key, the bytes still to download as summed by AddChecker. A failed hole query
    /// sets the value to 1, and later successes only add to it, so a failed course does not read as
    /// downloaded.
    /// </summary>
    private Dictionary<string, long> _isAssetDownloadDic = new Dictionary<string, long>();
    #endregion

    #region Properties
    private string AssetLogFilePath => IVGlobalConstants.dataPath;
    #endregion

    #region Unity Events
    protected override void OnAwake()
    {
        // Loading the saved log here lets later checks merge with entries from earlier sessions.
        AssetLogParsing();
    }
    #endregion

    #region Public Methods
    public IEnumerator CheckAsset3DSize(System.Action onFinishedCallback = null)
    {
        // Clearing first means only courses queried in this pass can count as downloaded in
        // ModifyAssetLogFile.
        _isAssetDownloadDic.Clear();
        // Polls once per frame until the course manager reports at least one course; if none ever
        // appear, the coroutine keeps waiting.
        while(SingletonMonoBehaviour<IVGolfCourseManager>.Instance.GCInfoDictionaryCount <= 0)
        {
            yield return null;
        }

        var msc = new MultiSizeChecker();
        for (int i=0; i<SingletonMonoBehaviour<IVGolfCourseManager>.Instance.GCInfoDictionaryCount; i++)
        {
            var gcInfo = SingletonMonoBehaviour<IVGolfCourseManager>.Instance.GetGCInfo(i);
            if (gcInfo.gameMode == GolfCourseInfo.GameMode.MODE_2D)
            {
                continue;
            }

            AddChecker(ref msc, gcInfo);
        }

        yield return StartCoroutine(msc.StartChecker());

        // When no 3D course was queried the dictionary stays empty, and ModifyAssetLogFile would
        // keep waiting on it, so the log update is skipped.
        if (_isAssetDownloadDic.Count > 0)
        {
            yield return StartCoroutine(ModifyAssetLogFile());
        }

        onFinishedCallback?.Invoke();
    }

    public IEnumerator CheckAsset3DSize(GolfCourseInfo gcInfo, System.Action onFinishedCallback = null)
    {
        // Returns without invoking the callback for a 2D course. Unlike the full check, this
        // overload does not clear the dictionary, so results for other courses remain.
        if (gcInfo.gameMode == GolfCourseInfo.GameMode.MODE_2D)
        {
            yield break;
        }

        var msc = new MultiSizeChecker();
        AddChecker(ref msc, gcInfo);
        yield return StartCoroutine(msc.StartChecker());

        // No emptiness guard is needed because AddChecker has already put this course's key into
        // the dictionary.
        yield return StartCoroutine(ModifyAssetLogFile());

        onFinishedCallback?.Invoke();
    }

    /// <summary>
    /// Frees cache space for one course. After syncing the log it reads the course's pending bytes.
    /// While the cache folder plus those bytes exceeds MAX_ASSET_SIZE, it deletes every hole asset
    /// of the least recently used logged course and sizes that course again. Example: 14.5 GiB
    /// cached plus 1 GiB pending is over the 15 GiB cap, so one course is evicted. The loop ends
    /// when the total fits or the log is empty.
    /// </summary>
    public IEnumerator TrimAsset(GolfCourseInfo gcInfo)
    {
        yield return StartCoroutine(ModifyAssetLogFile());

        // With no size recorded for this course there is nothing to make room for, and the log is
        // not saved.
        if (_isAssetDownloadDic.TryGetValue(gcInfo.key, out var size) == false)
        {
            yield break;
        }

        while (IsSizeOverflow(size))
        {
            // GetOldestAsset has already removed the entry from the list. Skipping an unresolvable
            // entry with continue therefore still shrinks the list, and the next pass takes the
            // next oldest entry.
            var removeAsset = GetOldestAsset();
            if (removeAsset == null)
            {
                break;
            }

            var oldGC = removeAsset.GetGCInfo();
            if (oldGC == null)
            {
                continue;
            }
            var deleteKeys = new string[oldGC.holes];
            for (int i = 0; i < deleteKeys.Length; i++)
            {
                // Each address key is the lowercased course key plus the hole number padded to two
                // digits; for example, key "Abc" with 3 holes gives "abc01", "abc02" and "abc03".
                // AddChecker uses the same format, so the deleted keys match the sized ones.
                deleteKeys[i] = $"{oldGC.key.ToLower()}{i + 1:00}";
            }

            yield return StartCoroutine(SingletonMonoBehaviour<IVAddressableManager>.Instance.DeleteAssets(deleteKeys));
            // Sizing the evicted course again stores its new pending bytes and runs
            // ModifyAssetLogFile, which keeps the course out of the log while it is not fully
            // cached.
            yield return StartCoroutine(CheckAsset3DSize(oldGC));
        }

        SaveAssetLogFile();
    }
    #endregion

    #region Check Download Asset
    /// <summary>
    /// Waits until the dictionary has at least one entry. For each 3D course it then adds a log
    /// entry if the course reads as downloaded and has none, or removes the entry if it does not,
    /// and saves. Entries that already exist keep their last-used time.
    /// </summary>
    private IEnumerator ModifyAssetLogFile()
    {
        while (_isAssetDownloadDic.Count <= 0)
        {
            yield return null;
        }

        for (int i = 0; i < SingletonMonoBehaviour<IVGolfCourseManager>.Instance.GCInfoDictionaryCount; i++)
        {
            var gcInfo = SingletonMonoBehaviour<IVGolfCourseManager>.Instance.GetGCInfo(i);
            if (gcInfo.gameMode != GolfCourseInfo.GameMode.MODE_3D)
            {
                continue;
            }

            if (IsAssetDownloaded(gcInfo))
            {
                bool isFind = false;
                for (int j = 0; j < _downloadedAssets.Count; j++)
                {
                    if (_downloadedAssets[j].IsEqual(gcInfo))
                    {
                        isFind = true;
                        break;
                    }
                }

                if (!isFind)
                {
                    _downloadedAssets.Add(new AssetLog(gcInfo));
                }
            }
            else
            {
                // Removes only the first entry with this key.
                var remove = _downloadedAssets.Find(asset => asset.CourseKey == gcInfo.key);
                if (remove != null)
                    _downloadedAssets.Remove(remove);
            }
        }

        SaveAssetLogFile();
    }

    public bool IsAssetDownloaded(GolfCourseInfo gcInfo)
    {
        if (gcInfo.gameMode == GolfCourseInfo.GameMode.MODE_2D)
        {
            return true;
        }
        
        // A course with no dictionary entry reads as not downloaded; only a summed size of exactly
        // 0 counts as downloaded.
        return _isAssetDownloadDic.TryGetValue(gcInfo.key, out var size) && size == 0;
    }

    /// <summary>
    /// Marks a course as used now: it refreshes the time on the existing entry or creates a new
    /// one, then saves.
    /// </summary>
    public void AddAssetLog(GolfCourseInfo gcInfo)
    {
        bool isFind = false;
        for (int i = 0; i < _downloadedAssets.Count; i++)
        {
            if (_downloadedAssets[i].IsEqual(gcInfo))
            {
                isFind = true;
                _downloadedAssets[i].UpdateDate();
                break;
            }
        }

        if (!isFind)
        {
            _downloadedAssets.Add(new AssetLog(gcInfo));
        }

        SaveAssetLogFile();
    }

    /// <summary>
    /// Works like AddAssetLog but never creates an entry; the file is rewritten even when no entry
    /// matched.
    /// </summary>
    public void UpdateAssetLog(GolfCourseInfo gcInfo)
    {
        for (int i = 0; i < _downloadedAssets.Count; i++)
        {
            if (_downloadedAssets[i].IsEqual(gcInfo))
            {
                _downloadedAssets[i].UpdateDate();
                break;
            }
        }

        SaveAssetLogFile();
    }
    #endregion

    #region Folder Handling
    private long GetDirectorySize(string path)
    {
        var dir = new DirectoryInfo(path);

        long size = 0;

        foreach (FileInfo fi in dir.GetFiles())
        {
            size += fi.Length;
        }

        foreach (DirectoryInfo di in dir.GetDirectories())
        {
            size += GetDirectorySize(di.FullName);
        }

        return size;
    }
    #endregion

    #region Check Handling
    private void AddChecker(ref MultiSizeChecker msc, GolfCourseInfo gcInfo)
    {
        // Resetting the total to 0 before queueing gives the hole callbacks a clean sum to add
        // their remaining bytes to.
        _isAssetDownloadDic[gcInfo.key] = 0;
        for (int i = 0; i < gcInfo.holes; i++)
        {
            var addressKey = $"{gcInfo.key.ToLower()}{i + 1:00}";
            msc.AddChecker(addressKey, (success, res) => 
            {
                if (success)
                {
                    _isAssetDownloadDic[gcInfo.key] += res;
                }
                else
                {
                    _isAssetDownloadDic[gcInfo.key] = 1; // Download Error
                }
            });
        }
    }

    /// <summary>
    /// Runs queued download-size queries with a cap on how many are outstanding. Queries only start
    /// while StartChecker is polling.
    /// </summary>
    private class MultiSizeChecker
    {
        private int _totalCheckCount = 0;
        private int _completedCount = 0;
        private Queue<System.Action> _checkActionQ = new Queue<System.Action>();

        private string _sizeLog = "";

        /// <summary>
        /// For example, 8 logical processors allow 16 queries in flight.
        /// </summary>
        private int MaxLoadCount => SystemInfo.processorCount * 2;

        public void AddChecker(string key, System.Action<bool, long> onColpleteCallback)
        {
            _totalCheckCount++;
            _checkActionQ.Enqueue(() =>
            {
                var handler = Addressables.GetDownloadSizeAsync(key);
                handler.Completed += (res) =>
                {
                    _completedCount++;
                    if (res.Status == AsyncOperationStatus.Succeeded)
                    {
                        onColpleteCallback?.Invoke(true, res.Result);
                        if (res.Result != 0)
                        {
                            // Only holes that still need bytes are listed in the debug log.
                            _sizeLog += $"IV_{key}: size({res.Result.SizeToString()})\n";
                        }
                    }
                    else
                    {
                        onColpleteCallback?.Invoke(false, 0);
                    }

                    Addressables.Release(res);
                };
            });
        }

        public IEnumerator StartChecker()
        {
            // WaitUntil calls CheckEnd once per frame, which both launches queued queries and
            // reports completion. With nothing queued, it finishes at once.
            yield return new WaitUntil(() => CheckEnd());
            if (!string.IsNullOrEmpty(_sizeLog))
            {
                Debug.Log("Asset 3D Courses Size:\n" + _sizeLog);
            }
        }

        public bool IsCheckEnd()
        {
            return _completedCount == _totalCheckCount;
        }

        private bool CheckEnd()
        {
            // Counts queries that have started but not finished: 18 added, 5 still queued and 10
            // completed leaves 3 in flight. At most one query starts per poll, so 18 queries need
            // at least 18 frames to start.
            int checkingCount = _totalCheckCount - _checkActionQ.Count - _completedCount;
            if (_checkActionQ.Count > 0 && checkingCount < MaxLoadCount)
            {
                var action = _checkActionQ.Dequeue();
                action();
            }

            return IsCheckEnd();
        }
    }
    #endregion

    #region Loacl File Handling
    private void AssetLogParsing()
    {
        // The file holds one entry per line in the form "key/yyyy-MM-dd HH:mm:ss".
        var filePath = AssetLogFilePath + $"/{AssetLogFileName}";
        try
        {
            if (new FileInfo(filePath).Exists)
            {
                using (StreamReader sr = new StreamReader(filePath))
                {
                    string line;
                    while ((line = sr.ReadLine()) != null)
                    {
                        _downloadedAssets.Add(new AssetLog(line));
                    }
                }
            }
        }
        catch (System.Exception e)
        {
            Debug.Log($"AssetLog Not Found!!!\n{e.Message}");
            // After a read error it starts a log sync, which waits until a size check has filled
            // the dictionary.
            StartCoroutine(ModifyAssetLogFile());
        }
    }

    private void SaveAssetLogFile()
    {
        // Lines are joined with "\n" and no trailing newline, so AssetLogParsing reads back
        // exactly one entry per line.
        string saveLog = "";
        for (int i = 0; i < _downloadedAssets.Count; i++)
        {
            saveLog += _downloadedAssets[i].ToText();
            if (i < _downloadedAssets.Count - 1)
            {
                saveLog += "\n";
            }
        }

        if (!Directory.Exists(AssetLogFilePath))
        {
            Directory.CreateDirectory(AssetLogFilePath);
        }

        File.WriteAllText(AssetLogFilePath + $"/{AssetLogFileName}", saveLog);
    }
    #endregion

    #region Trim Privats
    private bool IsSizeOverflow(long size)
    {
        // The cache folder size is read from disk again on every call, so each deletion made by
        // TrimAsset is reflected in the next loop test.
        return GetDownloadedSize() + size > MAX_ASSET_SIZE;
    }

    private AssetLog GetOldestAsset()
    {
        if (_downloadedAssets.Count == 0)
        {
            return null;
        }

        // Linear scan for the earliest LastUsed. Because < is strict, the first entry wins a tie.
        // The chosen entry is removed from the list before it is returned.
        var oldest = _downloadedAssets[0];
        for (int i = 1; i < _downloadedAssets.Count; i++)
        {
            if (_downloadedAssets[i] < oldest)
            {
                oldest = _downloadedAssets[i];
            }
        }

        _downloadedAssets.Remove(oldest);

        return oldest;
    }

    private long GetDownloadedSize()
    {
        // This is Unity's default cache folder; a missing folder counts as 0 bytes.
        var path = Caching.defaultCache.path;
        if (Directory.Exists(path))
        {
            return GetDirectorySize(path);
        }

        return 0;
    }
    #endregion

    #region Class
    private class AssetLog
    {
        /// <summary>
        /// Set directly when the entry is built from a course, or resolved later by GetGCInfo when
        /// it is built from a log line.
        /// </summary>
        private GolfCourseInfo _gcInfo;
        private string _courseKey;
        private System.DateTime _lastUsed;

        public string CourseKey => _courseKey;
        public System.DateTime LastUsed => _lastUsed;

        public AssetLog(string AssetText)
        {
            ParseToText(AssetText);
        }

        public AssetLog(GolfCourseInfo gcInfo)
        {
            _gcInfo = gcInfo;
            _courseKey = gcInfo.key;

            UpdateDate();
        }

        public static bool operator <(AssetLog a, AssetLog b)
        {
            return a.LastUsed < b.LastUsed;
        }

        public static bool operator >(AssetLog a, AssetLog b)
        {
            return a.LastUsed > b.LastUsed;
        }

        public bool IsEqual(GolfCourseInfo gcInfo)
        {
            return gcInfo.key == _courseKey;
        }

        public string ToText()
        {
            return $"{_courseKey}/{_lastUsed.ToString("yyyy-MM-dd HH:mm:ss")}";
        }

        public void UpdateDate()
        {
            _lastUsed = System.DateTime.Now;
        }

        public GolfCourseInfo GetGCInfo()
        {
            // Entries parsed from the file start without course info, so the course is looked up
            // by key once and cached. Returns null if no course has that key.
            if (_gcInfo == null)
            {
                for (int i = 0; i < SingletonMonoBehaviour<IVGolfCourseManager>.Instance.GCInfoDictionaryCount; i++)
                {
                    var gcInfo = SingletonMonoBehaviour<IVGolfCourseManager>.Instance.GetGCInfo(i);
                    if (IsEqual(gcInfo))
                    {
                        _gcInfo = gcInfo;
                        break;
                    }
                }
            }
            return _gcInfo;
        }

        private void ParseToText(string AssetText)
        {
            // Splits on '/': the part before the first slash is the key, and the next part is the
            // timestamp written by ToText.
            var assetText = AssetText.Split('/');
            _courseKey = assetText[0];
            if (System.DateTime.TryParse(assetText[1], out var dt))
            {
                _lastUsed = dt;
            }
            else
            {
                // An unparsable date is logged and replaced by the current time, so the entry
                // counts as just used.
                Debug.LogError($"{assetText[1]} Parsing Failed");
                UpdateDate();
            }
        }
    }
    #endregion
}
