/*
 * Fetches the remote config JSON whenever the main scene is entered. From it, the code checks the
 * platform's required app version and picks a CDN root: either by timing requests to three
 * regional ping URLs, or from the region chosen in settings. A later change to the server-location
 * setting runs the selection again once a config exists. UpdateConfig and CheckAppUpdate share
 * _isWaiting to hold their coroutines until a callback or popup releases them.
 */
using VELSALIO.Web;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Collections;
using System.Linq;
using UnityEngine;

public class IVConfigManager : SingletonMonoBehaviour<IVConfigManager>
{
    #region Members
    bool _isWaiting = false;
    JObject _config = null;
    #endregion

    #region Properties
    public JObject Config => _config;
    #endregion

    #region Unity Callback
    protected void Start()
    {
        // Registered in Start and removed in OnDisable, so the callbacks follow this component's
        // lifetime.
        IVGameSettingManager.AddListener(IVGameSettingEnum.ServerLocation, OnServerLocationChanged);
        IVSceneController.AddListener(OnMainScene);
    }

    protected void OnDisable()
    {
        IVGameSettingManager.RemoveListener(IVGameSettingEnum.ServerLocation, OnServerLocationChanged);
        IVSceneController.RemoveListener(OnMainScene);
    }
    #endregion

    #region Scene Mode Changed Callback
    void OnMainScene(IVSceneEnum scene)
    {
        if (scene == IVSceneEnum.MAIN_SCENE)
        {
            StartCoroutine(UpdateConfig());
        }
    }
    #endregion

    #region Server Location Changed Callback
    void OnServerLocationChanged(object setting)
    {
        // Before the first config arrives there are no URLs to choose from, so the change is
        // ignored.
        if (_config == null)
        {
            return;
        }

        StartCoroutine(SelectServer(_config));
    }
    #endregion

    #region UpdateConfig
    public IEnumerator UpdateConfig()
    {
        _isWaiting = true;
        Api.GetConfig((res) =>
        {
            _isWaiting = false;
            // Accepts any status whose text contains "20" or "30", such as 200 or 302; a 404
            // matches neither. A failed request leaves the previous config in place.
            if (res.statusCode.ToString().Contains("20") || res.statusCode.ToString().Contains("30"))
            {
                _config = res.data;
            }
            else
            {
                Debug.Log("IVAppVersionManager:: CheckAppUpdate Failed");
            }
        });

        yield return new WaitUntil(() => _isWaiting == false);

        // If no config was ever received, both the version check and the server selection are
        // skipped.
        if (_config != null)
        {
            yield return StartCoroutine(CheckAppUpdate(_config));
            yield return StartCoroutine(SelectServer(_config));
        }
    }
    #endregion

    #region Select Server
    public IEnumerator SelectServer(JObject data)
    {
        // Must match the length of serverList and of replytime; the three regions are fixed.
        int serverCount = 3;
        string[] serverList = new string[] { data["ping_url"]["us_west"]["url"].ToString(),
                                             data["ping_url"]["eu_central"]["url"].ToString(),
                                             data["ping_url"]["kr_northeast"]["url"].ToString() };
        if (IVGameSettingManager.ServerLocation == ServerLocationOption.Auto)
        {
            // The first loop sends one request to each ping URL without a callback and sets every
            // slot to 0, which marks the slot as pending.
            int[] replytime = new int[serverCount];
            for (int i = 0; i < serverCount; i++)
            {
                var request = new BestHTTP.HTTPRequest(new System.Uri(serverList[i]));
                request.Send();
                replytime[i] = 0;                
            }            

            for (int i = 0; i < serverCount; i++)
            {
                // The start time is taken just before each timed request is sent. The index is
                // copied into a local so that each callback writes its own slot.
                float start = Time.realtimeSinceStartup * 1000;
                int time_index = i;
                var request = new BestHTTP.HTTPRequest(new System.Uri(serverList[time_index]), (req, res) =>
                                       {
                                           try
                                           {
                                               switch (req.State)
                                               {
                                                   // The request finished without any problem.
                                                   case BestHTTP.HTTPRequestStates.Finished:
                                                       float end = Time.realtimeSinceStartup * 1000;                                                       
                                                       replytime[time_index] = Mathf.RoundToInt(end - start);
                                                       break;
                                                   // The request finished with an unexpected error. The request's Exception property may contain more info about the error.
                                                   default:
                                                       // Any state other than Finished, including the
                                                       // 3-second timeout, records 9999 so that the server
                                                       // loses to any region that answered.
                                                       replytime[time_index] = 9999;                                                       
                                                       break;
                                               }
                                           }
                                           catch (System.Exception e)
                                           {
                                               Debug.LogException(e);
                                               replytime[time_index] = 9999;                                               
                                           }                                           
                                       });
                request.Timeout = System.TimeSpan.FromSeconds(3);
                request.Send();
            }

            // The product is nonzero only once every slot has been written with a nonzero time.
            yield return new WaitUntil(() => 
            { 
                int check = replytime[0]; 
                for(int i=1; i<serverCount; i++)
                {
                    check *= replytime[i];
                }

                return check != 0;
            });

            // Ties are resolved in the order US, Europe, Asia. Example: replies of 120, 80 and
            // 9999 give a minimum of 80, so the Europe CDN is chosen.
            int minTime = replytime.Min();
            string CDN = string.Empty;
            if (minTime == replytime[0])
            {
                CDN = data["cdn_url"]["us_west"]["url"].ToString();
                IVConfig.IV_GET_MAP_CDN_TEXT = "USA";
            }
            else if (minTime == replytime[1])
            {
                CDN = data["cdn_url"]["eu_central"]["url"].ToString();
                IVConfig.IV_GET_MAP_CDN_TEXT = "Europe";
            }
            else
            {
                CDN = data["cdn_url"]["kr_northeast"]["url"].ToString();
                IVConfig.IV_GET_MAP_CDN_TEXT = "Asia";
            }

            Debug.Log($"SelectServer:: min {minTime}, us {replytime[0]}, eu {replytime[1]}, kr {replytime[2]} >> {IVConfig.IV_GET_MAP_CDN_TEXT}");
            IVConfig.IV_CDN_ROOT = CDN;
        }
        else if (IVGameSettingManager.ServerLocation == ServerLocationOption.Asia)
        {
            // The fixed choices read the _config field rather than the data argument; both callers
            // pass _config.
            IVConfig.IV_CDN_ROOT = _config["cdn_url"]["kr_northeast"]["url"].ToString();
            IVConfig.IV_GET_MAP_CDN_TEXT = "Asia";
        }
        else if (IVGameSettingManager.ServerLocation == ServerLocationOption.Europe)
        {
            IVConfig.IV_CDN_ROOT = _config["cdn_url"]["eu_central"]["url"].ToString();
            IVConfig.IV_GET_MAP_CDN_TEXT = "Europe";
        }
        else if(IVGameSettingManager.ServerLocation == ServerLocationOption.USA)
        {
            IVConfig.IV_CDN_ROOT = _config["cdn_url"]["us_west"]["url"].ToString();
            IVConfig.IV_GET_MAP_CDN_TEXT = "USA";
        }

        // Reports whichever region text was last set, including one left over from an earlier
        // selection if no branch matched.
        IVCrashReporter.SetMetaData(IVCrashReporter.MetaDataKey.Server_Location, IVConfig.IV_GET_MAP_CDN_TEXT);
    }
    #endregion

    #region Local Check
    public IEnumerator CheckAppUpdate(JObject data)
    {
        string localVersion = Application.version;
        string serverVersoin = string.Empty;
        // Only Android, iOS and the Windows player read a server version; every other platform
        // compares the local version with itself.
        if (Application.platform == RuntimePlatform.Android)
        {
            serverVersoin = data["application"]["android"]["version"].ToString();
            IVConfig.IV_APP_UPDATE_STORE_PATH = data["application"]["android"]["store_url"].ToString();
        }
        else if (Application.platform == RuntimePlatform.IPhonePlayer)
        {
            serverVersoin = data["application"]["ios"]["version"].ToString();
            IVConfig.IV_APP_UPDATE_STORE_PATH = data["application"]["ios"]["store_url"].ToString();
        }
        else if (Application.platform == RuntimePlatform.WindowsPlayer)
        {
            serverVersoin = data["application"]["windows"]["version"].ToString();
            IVConfig.IV_APP_UPDATE_STORE_PATH = data["application"]["windows"]["store_url"].ToString();
        }
        else
        {
            serverVersoin = localVersion;
        }

        // An empty server version leaves _isWaiting unchanged.
        if (!string.IsNullOrEmpty(serverVersoin))
        {
            _isWaiting = IVUtil.CompareVersions(localVersion, serverVersoin) > 0;
        }

        if (_isWaiting)
        {
            // The popup callback only opens the store URL and discards any exception. It does not
            // clear _isWaiting, so the wait below continues after the popup.
            IVPopupManager.CreatePopup<bool>("Popup/IVSimplePopup", (bool result) => 
            {
                try
                {
                    Application.OpenURL(IVConfig.IV_APP_UPDATE_STORE_PATH);
                }
                catch
                {
                }
            }).GetComponent<IVSimplePopup>().Set("Alert.Update.Title", "Alert.Update.Description");
        }

        yield return new WaitUntil(() => _isWaiting == false);
    }

    #endregion
}
