/*
 * Builds user activity records and sends each one through Api.UploadUserActivity under the current
 * user's UUID. Every record gets an activity label, a local timestamp and a string-to-string
 * message dictionary filled through AddMessage. Device connection and scene load are logged
 * through game events registered in OnAwake; the other logs are public calls. Most methods skip
 * entirely when no user is logged in or the user is a guest. LogLogInOut has no such check.
 */
using System;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.Networking;
using Newtonsoft.Json;
using VELSALIO.Web;
using static SQG.IV_Constants;


public class IVUserActivityManager : SingletonMonoBehaviour<IVUserActivityManager>
{
    /// <summary>
    /// No method here sets id, so uploaded records carry it as null. The JsonProperty names set the
    /// serialized field names.
    /// </summary>
    [Serializable]
    public struct IVUserActivity
    {
        [JsonProperty(PropertyName = "_id")] public string id;
        [JsonProperty(PropertyName = "at")] public string at;
        [JsonProperty(PropertyName = "activity")] public string activity;
        [JsonProperty(PropertyName = "message")] public Dictionary<string, string> message;

        public void AddMessage(string key, string value)
        {
            // The dictionary is created lazily on the struct the method is called on, which works
            // here because each call uses the local l_LogItem.
            if (message == null) message = new Dictionary<string, string>();

            // A repeated key overwrites the earlier value instead of letting Add throw.
            if (message.ContainsKey(key))
            {
                message[key] = value;
                return;
            }
            else
            {
                message.Add(key, value);
            }
        }
    }


    protected override void OnAwake()
    {
        IVGameEvent.AddListener(IVGameEventEnum.DeviceConnected, LogDeviceConnect);
        IVGameEvent.AddListener(IVGameEventEnum.SceneLoaded, LogSceneEntrance);
    }

    protected void OnDestroy()
    {
        IVGameEvent.RemoveListener(IVGameEventEnum.DeviceConnected, LogDeviceConnect);
        IVGameEvent.RemoveListener(IVGameEventEnum.SceneLoaded, LogSceneEntrance);
    }


    // for login logout event
    public void LogLogInOut(bool isLogin)
    {
        // Unlike the other methods, this one has no login or guest check.
        var l_LogItem = new IVUserActivity
        {
            activity = isLogin ? "Login" : "Logout",
            at = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"),
        }; 
        l_LogItem.AddMessage("ip", IVConfig.UserPublicIP);
        l_LogItem.AddMessage("server location", IVConfig.IV_GET_MAP_CDN_TEXT);
        l_LogItem.AddMessage("app version", Application.version);
        l_LogItem.AddMessage("device model", SystemInfo.deviceModel);
        Api.UploadUserActivity(IVUserManager.Instance.UUID, l_LogItem);
    }

    public void LogDeviceConnect()
    {
        // The same guard as the other logs: only logged-in, non-guest users are recorded.
        if (!IVUserManager.Instance.IsLogin || IVUserManager.Instance.IsGuest) return;

        var l_LogItem = new IVUserActivity
        {
            activity = "Device Connect",
            at = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"),
        };
        l_LogItem.AddMessage("serial number", SQGConnector.CONNECTED_DEVICE_SERIALNUMBER);
        l_LogItem.AddMessage("mmi version", SQGConnector.CONNECTED_DEVICE_MMI_VERSION);
        l_LogItem.AddMessage("lm version", SQGConnector.CONNECTED_DEVICE_LM_VERSION);

        Api.UploadUserActivity(IVUserManager.Instance.UUID, l_LogItem);
    }

    public void LogSceneEntrance()
    {
        if (!IVUserManager.Instance.IsLogin || IVUserManager.Instance.IsGuest) return;

        var l_LogItem = new IVUserActivity
        {
            activity = "Scene Change",
            at = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"),
        };
        // The scene is recorded by its ToString name.
        l_LogItem.AddMessage("to", IVSceneController.CurrentScene.ToString());
        Api.UploadUserActivity(IVUserManager.Instance.UUID, l_LogItem);
    }

    public void LogDownloadImages(List<Dictionary<string, string>> downloadLog)
    {
        if (!IVUserManager.Instance.IsLogin || IVUserManager.Instance.IsGuest) return;

        
        var l_LogItem = new IVUserActivity
        {
            activity = "Image Download",
            at = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"),
        };

        // Each entry is serialized to a JSON string under Image0, Image1 and so on. An empty list
        // leaves message null. downloadLog must not be null, since Count is read directly.
        for (int i = 0; i < downloadLog.Count; i++)
        {
            var json = JsonConvert.SerializeObject(downloadLog[i]);
            l_LogItem.AddMessage($"Image{i}", json);
        }
        Api.UploadUserActivity(IVUserManager.Instance.UUID, l_LogItem);
    }

    public void LogCouponResisterFail(string stateCode)
    {
        if (!IVUserManager.Instance.IsLogin || IVUserManager.Instance.IsGuest) return;

        var l_LogItem = new IVUserActivity
        {
            activity = "Fail to Resister Coupon",
            at = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"),
        };
        l_LogItem.AddMessage("error_code", stateCode);
        Api.UploadUserActivity(IVUserManager.Instance.UUID, l_LogItem);
    }

    public void LogCreditChanged(int previous, int current, string reason, bool isDeviceCredit = false)
    {
        if (!IVUserManager.Instance.IsLogin || IVUserManager.Instance.IsGuest) return;

        var l_LogItem = new IVUserActivity
        {
            activity = "Credit Changed",
            at = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"),
        };
        // Device credit is labelled "Device"; any other credit is labelled "Charged".
        l_LogItem.AddMessage("type", isDeviceCredit ? "Device" : "Charged");
        l_LogItem.AddMessage("previous", previous.ToString());
        l_LogItem.AddMessage("current", current.ToString());
        l_LogItem.AddMessage("reason", reason);
        Api.UploadUserActivity(IVUserManager.Instance.UUID, l_LogItem);
    }

    public void LogGameEnd(long downloadAddressableSize, long downloadCubeSize, int downloadCubeCount, long download360Size, int download360Count)
    {
        if (!IVUserManager.Instance.IsLogin || IVUserManager.Instance.IsGuest) return;

        var l_LogItem = new IVUserActivity
        {
            activity = "Game End",
            at = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"),
        };
        // The sizes and counts are sent as strings, because message holds only strings.
        l_LogItem.AddMessage("downloaded addressable size", downloadAddressableSize.ToString());
        l_LogItem.AddMessage("downloaded cubemap image size", downloadCubeSize.ToString());
        l_LogItem.AddMessage("downloaded cubemap image count", downloadCubeCount.ToString());
        l_LogItem.AddMessage("downloaded 360 image size", download360Size.ToString());
        l_LogItem.AddMessage("downloaded 360 image count", download360Count.ToString());
        Api.UploadUserActivity(IVUserManager.Instance.UUID, l_LogItem);
    }
}
