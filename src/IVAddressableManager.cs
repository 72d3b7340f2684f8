/*
 * Wraps Unity Addressables to check download sizes, download and clear cached bundles, and load
 * assets, translating load failures into game error types. Download and load routines are
 * coroutines that report through callbacks, while handles that must outlive a call are kept either
 * in the per-key dictionary or in the hole, minimap and background fields. The dictionary-kept
 * handles are replaced per key and freed through ReleaseAsset, and the field handles are freed by
 * ReleaseGameAsset or by the next load into the same field. Failures are mapped by CheckErrorCause
 * and KeyToIVErorrWork into an IVException that the error manager shows with a retry callback.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.ResourceProviders;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.ResourceManagement.ResourceLocations;
using UnityEngine.SceneManagement;

public class IVAddressableManager : SingletonMonoBehaviour<IVAddressableManager>
{
    /// <summary>
    /// Assigned in OnAwake and only logged in the code shown here.
    /// </summary>
    public static string RuntimeLoadPath { get; set; }
    /// <summary>
    /// Either "Release" or "Test", decided once per launch in OnAwake.
    /// </summary>
    public static string Mode { get; set; }

    /// <summary>
    /// Pending byte count for the current hole key, reset to zero and then filled asynchronously by
    /// LoadHoleAssets, so it can still read zero right after that call starts.
    /// </summary>
    public long TotalDownloadSize { get; private set; }

    private readonly string _commonAssetsKey = "common_assets";

    private AsyncOperationHandle<GameObject> _backgroundHandle;
    private AsyncOperationHandle<IList<GameObject>> _holeAssetHandle;
    private AsyncOperationHandle<IList<TextAsset>> _holeMinimapRawDataHandle;

    /// <summary>
    /// Handles kept alive after a load with release set to false, one per key; storing a new handle
    /// under a key first releases the old one through ReleaseAsset.
    /// </summary>
    private Dictionary<string, AsyncOperationHandle> _assetHandles = new Dictionary<string, AsyncOperationHandle>();

    /// <summary>
    /// Key of the hole asset set last loaded by LoadHoleAssets, used to release that course's
    /// dictionary handle when a different key is loaded.
    /// </summary>
    private string _holeAssetKey;

    /// <summary>
    /// The test-mode flag is cleared as soon as it is read, so only the launch that finds it set to
    /// 1 runs in Test mode. Initialization is started without waiting for it; later Addressables
    /// calls in this class are issued afterward.
    /// </summary>
    protected override void OnAwake()
    {
        Mode = "Release";
        IVCrashReporter.SetMetaData(IVCrashReporter.MetaDataKey.DebugMode, "Release");

        //테스트모드로 시작하면 다음번부터 릴리즈모드(체험판)로 시작하게 한다.
        if (PlayerPrefs.GetInt("IVIsTestMode", 0) == 1)
        {
            Mode = "Test";
            PlayerPrefs.SetInt("IVIsTestMode", 0);
            IVCrashReporter.SetMetaData(IVCrashReporter.MetaDataKey.DebugMode, "Test");
        }
        RuntimeLoadPath = @"https://cdn.example";
        Debug.Log($"Addressable LoadPath : {RuntimeLoadPath}, Mode : {Mode}");
        Addressables.InitializeAsync();
    }

    

    public IEnumerator DownloadCommonAssets(TMPro.TMP_Text messageText, Action<bool> onFinishedCallback = null, IVRetryCallback onFailedCallback = null)
    {
        // Counts as already downloaded only when the size query succeeds and reports zero bytes; a
        // failed query takes the download path.
        bool isDownloaded = false;
        string downloadSize = string.Empty;

        AsyncOperationHandle<long> handle = Addressables.GetDownloadSizeAsync(_commonAssetsKey);

        handle.Completed += (res) =>
        {
            isDownloaded = (res.Status == AsyncOperationStatus.Succeeded && res.Result == 0);
            downloadSize = res.Result.SizeToString();
            Addressables.Release(res);
            ReleaseHandle(handle);
        };

        // The Completed handler has run once this resumes, so isDownloaded and downloadSize are
        // filled in.
        yield return handle;

        if (isDownloaded)
        {
            onFinishedCallback?.Invoke(true);
        }
        else
        {
            // The confirm popup shows the pending size; accepting starts the download with
            // progress text, and declining quits the application.
            IVPopupManager.CreatePopup<bool>("Popup/IVSimpleConfirmPopup", (isOK) =>
            {
                if (isOK)
                {
                    float progress = 0f;
                    bool success = false;

                    StartCoroutine(DownloadAssets(_commonAssetsKey,
                        (res) => 
                        {
                            success = res;
                            progress = 1f;
                            messageText.text = $"Downloading asset data ... {progress * 100f:F1}%";
                            onFinishedCallback?.Invoke(success);
                        },
                        (percent) =>
                        {
                            progress = IVUtil.CalculateProgressValue(progress, percent);
                            // Shows progress rounded down to one decimal place, for example 0.4567
                            // gives Floor(456.7) / 10 = 45.6%.
                            messageText.text = $"Downloading asset data ... {Mathf.Floor(progress * 1000f) / 10f:F1}%";
                        },
                        onFailedCallback));
                }
                else
                {
                    Application.Quit();
                }
            }, IVPopupType.Auto).GetComponent<IVSimpleConfirmPopup>().Set(IVLocalizationManager.Localize("Popup.ResorceDownload.Title"),
                                                        IVLocalizationManager.Localize("Popup.ResorceDownload.Description", downloadSize));
        }
    }

    public IEnumerator LoadAssetAsync<T>(string key, bool release = true, Action<T> onFinishedCallback = null, IVRetryCallback onFailedCallback = null)
    {
        // In the Completed handler, a failure raises a retry error only when onFailedCallback is
        // given; otherwise onFinishedCallback still runs with whatever op.Result holds.
        AsyncOperationHandle<T> handle = Addressables.LoadAssetAsync<T>(key);

        handle.Completed += (op) =>
        {
            if (op.Status == AsyncOperationStatus.Failed && onFailedCallback != null)
            {
                IVException exception = CheckErrorCause(key, handle.OperationException);
                SingletonMonoBehaviour<IVErrorManager>.Instance.RaiseError(exception, onFailedCallback);
            }
            else
            {
                onFinishedCallback?.Invoke(op.Result);
            }
        };
        yield return handle;

        // With release true, the handle is freed right after the callback, so the asset should be
        // used only inside onFinishedCallback. With release false, any earlier handle for the key
        // is released and this one is kept until ReleaseAsset(key).
        if (release)
        {
            ReleaseHandle(handle);
        }
        else
        {
            ReleaseAsset(key);
            _assetHandles[key] = handle;
        }
    }

    public IEnumerator LoadAssetsAsync<T>(string key, bool release = true, Action<IList<T>> onFinishedCallback = null, IVRetryCallback onFailedCallback = null)
    {
        // Unlike LoadAssetAsync, the outcome is checked after the yield rather than in a Completed
        // handler; release and storage follow the same rules.
        AsyncOperationHandle<IList<T>> handle = Addressables.LoadAssetsAsync<T>(key, (op) => { });

        yield return handle;

        if (handle.Status == AsyncOperationStatus.Failed && onFailedCallback != null)
        {
            IVException exception = CheckErrorCause(key, handle.OperationException);
            SingletonMonoBehaviour<IVErrorManager>.Instance.RaiseError(exception, onFailedCallback);
        }
        else
        {
            onFinishedCallback?.Invoke(handle.Result);
        }

        if (release)
        {
            ReleaseHandle(handle);
        }
        else
        {
            ReleaseAsset(key);
            _assetHandles[key] = handle;
        }
    }

    public IEnumerator CheckAssetDownloaded(string key, Action<bool> onFinishedCallback = null)
    {
        AsyncOperationHandle<long> handle = Addressables.GetDownloadSizeAsync(key);

        handle.Completed += (res) =>
        {
            // A zero download size means every bundle for the key is already in the local cache,
            // which is what the callback's true reports.
            if (res.Result != 0)
                Debug.Log($"{key} Assets({res.Result.SizeToString()}) don't exist.");
            else
                Debug.Log($"{key} Assets({res.Result.SizeToString()}) already exist.");

            if (onFinishedCallback != null)
            {
                onFinishedCallback?.Invoke(res.Result == 0);
            }
            Addressables.Release(res);
        };

        yield return handle;
    }

    public IEnumerator DownloadAssets(string key, Action<bool> onFinishedCallback = null, Action<float> onProgressCallBack = null, IVRetryCallback onFailedCallback = null)
    {
        // The handle is not auto-released so Status, PercentComplete and OperationException stay
        // readable in the handler and the polling loop; it is released explicitly at the end.
        AsyncOperationHandle handle = Addressables.DownloadDependenciesAsync(key, false);

        handle.Completed += (op) =>
        {
            if (handle.Status == AsyncOperationStatus.Failed && onFailedCallback != null)
            {
                IVException exception = CheckErrorCause(key, handle.OperationException);
                SingletonMonoBehaviour<IVErrorManager>.Instance.RaiseError(exception, onFailedCallback);
            }
            else
            {
                onFinishedCallback?.Invoke(op.Status == AsyncOperationStatus.Succeeded);
            }
        };

        // Reports progress once per frame while downloading, then a final 1f so listeners always
        // reach 100%.
        while (!handle.IsDone)
        {
            onProgressCallBack?.Invoke(handle.PercentComplete);
            yield return null;
        }

        onProgressCallBack?.Invoke(1f);

        Addressables.Release(handle);
    }

    /// <summary>
    /// For an empty or null key array the routine ends at once, and neither callback is invoked.
    /// </summary>
    public IEnumerator DownloadAssets(string[] keys, Action<bool> onFinishedCallback = null, Action<float> onProgressCallBack = null)
    {
        if (keys == null || keys.Length == 0)
            yield break;

        int completedCount = 0;
        bool success = true;
        AsyncOperationHandle[] handles = new AsyncOperationHandle[keys.Length];

        for (int i = 0; i < keys.Length; i++)
        {
            handles[i] = Addressables.DownloadDependenciesAsync(keys[i]);
            handles[i].Completed += (op) =>
            {
                completedCount++;
                success &= op.Status == AsyncOperationStatus.Succeeded;
            };
        }

        // Progress is the mean over all handles, for example 0.5 and 1.0 give 0.75; the loop stops
        // as soon as every download completes or any one has failed.
        while (completedCount < handles.Length && success)
        {
            float percent = 0;
            for (int i = 0; i < handles.Length; i++)
            {
                percent += handles[i].PercentComplete;
            }
            percent /= handles.Length;
            onProgressCallBack?.Invoke(percent);

            yield return null;
        }

        // The finish callback runs before the final progress value of 1f.
        onFinishedCallback?.Invoke(success);
        onProgressCallBack?.Invoke(1f);

        for (int i = 0; i < handles.Length; i++)
        {
            Addressables.Release(handles[i]);
        }
    }

    public IEnumerator DeleteAssets(string[] keys)
    {
        if (keys == null || keys.Length == 0)
            yield break;

        // The common assets are downloaded, and their handle held, until all cache clears for the
        // given keys have completed.
        AsyncOperationHandle commonAssetHandle = Addressables.DownloadDependenciesAsync(_commonAssetsKey);

        yield return commonAssetHandle;

        int completedCount = 0;
        bool success = true;

        for (int i = 0; i < keys.Length; i++)
        {
            string key = keys[i];
            // Each clear reports through its own handler; completedCount lets the WaitUntil below
            // resume after every key has reported.
            Addressables.ClearDependencyCacheAsync(key, false).Completed += (op) =>
            {
                completedCount++;
                success &= op.Status == AsyncOperationStatus.Succeeded;
                if (!success)
                {
                    Debug.LogError($"{key} Asset Delete Failed\n{op.OperationException}");
                }
            };
        }

        yield return new WaitUntil(() => completedCount == keys.Length);
        Addressables.Release(commonAssetHandle);
    }

    public IEnumerator LoadHoleAssets(Transform holeAssetParent, Action onFinishedCallback)
    {
        // Clears the previous hole objects and the field handle before loading the new course's
        // assets into the same parent.
        foreach (Transform child in holeAssetParent)
        {
            Destroy(child.gameObject);
        }
        ReleaseHandle(_holeAssetHandle);

        // The key is the lowercased course key followed by the two-digit course number, for
        // example course key "Abc" with CourseNum 3 gives "abc03".
        var key = $"{IVGolfCourseManager.Instance.CurrentGCInfo.key.ToLower()}{IVGolfCourseManager.Instance.CourseNum:00}";

        // Another course's handle is released here; the same key is replaced by LoadAssetsAsync.
        if (_holeAssetKey != key)
            ReleaseAsset(_holeAssetKey);
        _holeAssetKey = key;
        TotalDownloadSize = 0;
        // The size query is not awaited, so TotalDownloadSize is updated whenever it completes.
        Addressables.GetDownloadSizeAsync(key).Completed += (op) =>
        {
            TotalDownloadSize += op.Result;
            Addressables.Release(op);
        };

        // A retry reloads into the same parent without the callback; this call keeps waiting below
        // and alone reports completion.
        var retry = new IVRetryCallback(() => StartCoroutine(LoadHoleAssets(holeAssetParent, null)), IVRetryCallback.QuitType.GoToMain);
        // Loads with release false, so the hole prefabs stay loaded under _assetHandles until
        // another course key is loaded here or ReleaseAsset is called.
        yield return StartCoroutine(LoadAssetsAsync<GameObject>(key, false, (holeAssetResult) =>
        {
            if (holeAssetResult.Count > 0)
            {
                for (int i = 0; i < holeAssetResult.Count; i++)
                {
                    IVGolfCourseManager.Instance.LoadedAssetSize++;
                    var asset = Instantiate(holeAssetResult[i], holeAssetParent.transform);
                    // Instantiated clones are named "Name(Clone)", and the text from the first
                    // parenthesis on is cut away, for example "Tee(Clone)" becomes "Tee".
                    var index = asset.name.IndexOf("(");
                    asset.name = asset.name.Substring(0, index);
                }
                SingletonMonoBehaviour<IVAsset3DStroageManager>.Instance.UpdateAssetLog(IVGolfCourseManager.Instance.CurrentGCInfo);
            }
            else
            {
                Debug.Log($"Addressable Error !! ZERO DATA !! ");
                // An empty result returns to the main scene when loading from LoadingScene;
                // anywhere else it raises a NotFound error that offers the retry.
                if (SceneManager.GetActiveScene().name == "LoadingScene")
                {
                    IVSceneController.ChangeSceneTo(IVSceneEnum.MAIN_SCENE);
                }
                else
                {
                    SingletonMonoBehaviour<IVErrorManager>.Instance.RaiseError(new IVException(IVErrorType.NotFound, IVErrorWork.GetHoleAsset), retry);
                }
            }
        }, retry));

        // Completion is reported only after at least one hole object exists under the parent,
        // including objects added by a retry.
        yield return new WaitUntil(() => holeAssetParent.transform.childCount > 0);

        onFinishedCallback?.Invoke();
    }

    public IEnumerator LoadHoleMinimapRawData(string key,Action<IList<TextAsset>> onFinishedCallback = null)
    {
        // The previous minimap data is released before loading, and the new handle stays in the
        // field so the TextAssets remain loaded until the next call or ReleaseGameAsset.
        ReleaseHandle(_holeMinimapRawDataHandle);

        _holeMinimapRawDataHandle = Addressables.LoadAssetsAsync<TextAsset>(key, (obj) => { });

        yield return _holeMinimapRawDataHandle;

        if (_holeMinimapRawDataHandle.Status == AsyncOperationStatus.Failed)
        {
            // A failed load reports null rather than an empty list.
            onFinishedCallback?.Invoke(null);
            yield break;
        }

        onFinishedCallback?.Invoke(_holeMinimapRawDataHandle.Result);
    }

    public IEnumerator LoadHoleAssets3D(Action<GameObject> onLoadedCallback)
    {
        ReleaseHandle(_holeAssetHandle);

        var key = $"{IVGolfCourseManager.Instance.CurrentGCInfo.key.ToLower()}{IVGolfCourseManager.Instance.CourseNum:00}";

        bool bgLoad = false;

        // The background of hole 01 is loaded only while no valid background handle exists, so it
        // is shared across holes until ReleaseGameAsset releases it.
        if (!_backgroundHandle.IsValid())
        {
            _backgroundHandle = Addressables.LoadAssetAsync<GameObject>($"{IVGolfCourseManager.Instance.CurrentGCInfo.key.ToLower()}01_background");
            bgLoad = true;
        }

        _holeAssetHandle = Addressables.LoadAssetsAsync<GameObject>(key, (obj) => { });

        // When the background was already loaded, only the hole asset handle is waited on.
        yield return new WaitUntil(() => (!bgLoad || _backgroundHandle.IsDone) && _holeAssetHandle.IsDone);

        if (bgLoad)
        {
            if (_backgroundHandle.Status != AsyncOperationStatus.Succeeded)
            {
                Debug.LogError($"Background Load Asset Failed\n{_backgroundHandle.OperationException}");

                if (SceneManager.GetActiveScene().name == "LoadingScene")
                {
                    IVSceneController.ChangeSceneTo(IVSceneEnum.MAIN_SCENE);
                }
            }
            else
            {
                var firstHoleAsset = _backgroundHandle.Result;

                var asset = UnityEngine.Object.Instantiate(firstHoleAsset);
                asset.name = firstHoleAsset.name;

                onLoadedCallback.Invoke(asset);
            }
        }

        if (_holeAssetHandle.Status != AsyncOperationStatus.Succeeded)
        {
            Debug.LogError($"GameObject Load Asset Failed\n{_holeAssetHandle.OperationException}");

            if (SceneManager.GetActiveScene().name == "LoadingScene")
            {
                IVSceneController.ChangeSceneTo(IVSceneEnum.MAIN_SCENE);
            }
        }
        else
        {
            foreach (GameObject holeAsset in _holeAssetHandle.Result)
            {
                // Skips the background prefab if it also appears in the hole list, comparing
                // against the course key in its original case with "01_Background" appended, since
                // the background is delivered separately above.
                if (holeAsset.name.Equals($"{ IVGolfCourseManager.Instance.CurrentGCInfo.key}01_Background"))
                    continue;

                // Instances are not parented; placing them is left to onLoadedCallback, and each
                // instance keeps the prefab name without the clone suffix.
                var asset = UnityEngine.Object.Instantiate(holeAsset);
                asset.name = holeAsset.name;

                onLoadedCallback.Invoke(asset);
            }
        }
        SingletonMonoBehaviour<IVAsset3DStroageManager>.Instance.UpdateAssetLog(IVGolfCourseManager.Instance.CurrentGCInfo);
    }

    /// <summary>
    /// Releases the three field-held handles; fields that were never assigned hold invalid handles
    /// and are skipped.
    /// </summary>
    public void ReleaseGameAsset()
    {
        ReleaseHandle(_holeMinimapRawDataHandle);
        ReleaseHandle(_holeAssetHandle);
        ReleaseHandle(_backgroundHandle);
    }

    /// <summary>
    /// A null or empty key, or one with no stored handle, does nothing.
    /// </summary>
    public void ReleaseAsset(string key)
    {
        if (string.IsNullOrEmpty(key))
            return;

        if (_assetHandles.TryGetValue(key, out AsyncOperationHandle handle))
        {
            ReleaseHandle(handle);
            _assetHandles.Remove(key);
        }
    }
    
    private void ReleaseHandle<T>(AsyncOperationHandle<T> handle)
    {
        // The validity check keeps default or already invalid handles from being passed to
        // Addressables.Release.
        if (handle.IsValid())
        {
            Addressables.Release(handle);
        }
    }

    private void ReleaseHandle(AsyncOperationHandle handle)
    {
        if (handle.IsValid())
            Addressables.Release(handle);
    }

    /// <summary>
    /// Classifies the failure by searching the exception text: an invalid key first, then
    /// remote-provider messages for resolve failure, timeout, 404 and 403, and Unknown for anything
    /// else.
    /// </summary>
    private IVException CheckErrorCause(string key, Exception OperationException)
    {
        var errorMessage = OperationException.ToString() ?? "Unknown";

        IVException exception;

        if (errorMessage.Contains("InvalidKeyException"))
        {
            exception = new IVException(IVErrorType.InvalidKeyException, KeyToIVErorrWork(key));
        }
        else if (errorMessage.Contains("RemoteProviderException"))
        {
            if (errorMessage.Contains("Cannot resolve"))
            {
                exception = new IVException(IVErrorType.NetworkUnreachable, KeyToIVErorrWork(key));
            }
            else if (errorMessage.Contains("Request timeout"))
            {
                exception = new IVException(IVErrorType.RequestTimeout, KeyToIVErorrWork(key));
            }
            else if (errorMessage.Contains("404 Not Found"))
            {
                exception = new IVException(IVErrorType.NotFound, KeyToIVErorrWork(key));
            }
            else if (errorMessage.Contains("403 Forbidden"))
            {
                exception = new IVException(IVErrorType.Forbidden, KeyToIVErorrWork(key));
            }
            else
            {
                exception = new IVException(IVErrorType.Unknown, KeyToIVErorrWork(key));
            }
        }
        else
        {
            exception = new IVException(IVErrorType.Unknown, KeyToIVErorrWork(key));
        }

        return exception;
    }

    /// <summary>
    /// Matching runs in order on the lowercased key, so the first rule that fits wins; for example
    /// any key containing "_h" maps to GetHoleAsset before the driving-range, near-pin and putting
    /// checks are tried.
    /// </summary>
    private IVErrorWork KeyToIVErorrWork(string key)
    {
        key = key.ToLower();
        
        if (key == IVConfig.IV_LOCALIZATION_KEY)
        {
            return IVErrorWork.LoadLocalization;
        }
        else if (key == _commonAssetsKey)
        {
            return IVErrorWork.CommonAssetsDownload;
        }
        else if (key.Contains("_h"))
        {
            return IVErrorWork.GetHoleAsset;
        }
        else if(key.Contains("drivingrange"))
        {
            return IVErrorWork.LoadDRAssets;
        }
        else if (key.Contains("nearpin"))
        {
            return IVErrorWork.LoadNPAssets;
        }
        else if (key.Contains("putting"))
        {
            return IVErrorWork.LoadPTAssets;
        }
        return IVErrorWork.Unknown;
    }
}
