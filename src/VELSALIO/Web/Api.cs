/*
 * Wraps the game's REST endpoints, which live under IVConfig.WWW_HOST plus "v1/". Each public
 * method builds an Api.Request, whose URL is Host plus a relative path and whose form fields start
 * with a set of client and device fields. The method then adds its own fields and sends the
 * request with Get, Post or Put through Http.Request. BestHTTP completes the request
 * asynchronously and calls HandleHttpResponse. That method turns the request state, status code
 * and JSON body into an Api.Response and passes it to the caller's callback.
 */
using BestHTTP;
using VELSALIO.Model;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

namespace VELSALIO.Web {
    public static class Api {
        /// <summary>
        /// Relative paths are appended directly, so "config/" becomes WWW_HOST + "v1/config/".
        /// </summary>
        public static string Host {
            get {
                return IVConfig.WWW_HOST + "v1/";
            }
        }

        public static void GetConfig(Action<Response> callback)
        {
            Request req = new Request("config/", "");
            Debug.Log("IVApi:GetConfig: " + req.url);
            req.Get(callback);
        }

        #region INTERNAL
        /// <summary>
        /// Converts one BestHTTP completion into a Response and invokes callback once, if one was
        /// given. IsSuccess requires the Finished state and a 2xx or 304 status, and statusCode is
        /// -1 when there is no response object. errorType is filled from the state and body
        /// independently of IsSuccess, so callers should check IsSuccess first: a Finished 204 with
        /// an empty body has IsSuccess true and errorType Unknown.
        /// </summary>
        private static void HandleHttpResponse(HTTPRequest req, HTTPResponse res, Action<Response> callback = null)
        {
            Response response = new Response
            {
                request = req,
                response = res,
                IsSuccess = req.State == HTTPRequestStates.Finished && ((res.StatusCode >= 200 && res.StatusCode < 300) || res.StatusCode == 304),
                statusCode = ((res == null) ? -1 : res.StatusCode),
                data = null
            };
            switch (req.State)
            {
                case HTTPRequestStates.Finished:
                    {
                        // A non-empty body is parsed as a JSON object whatever the status code, so
                        // error bodies also fill data. A top-level "code" member is copied into
                        // detailCode as text.
                        if (res.DataAsText != string.Empty)
                        {
                            try
                            {
                                response.data = JObject.Parse(res.DataAsText);

                                if (response.data["code"] != null)
                                {
                                    response.detailCode = response.data["code"].ToString();
                                }
                            }
                            catch
                            {
                                // Any parse failure, including valid JSON that is not an object,
                                // is recorded as InvanlidJson and logged with the URL and raw
                                // text; data stays null.
                                response.errorType = IVErrorType.InvanlidJson;
                                Debug.LogError("Invalid Json response!: " + req.Uri.AbsoluteUri + "\n" + res.DataAsText);
                            }
                        }
                        else
                        {
                            // With no body, the status code alone picks the error type. 400, 401,
                            // 403, 404 and 408 have their own values, 500 and above map to
                            // ServerError, and everything else, including 2xx, stays Unknown.
                            response.errorType = IVErrorType.Unknown;
                            if(res.StatusCode == 400)
                            {
                                response.errorType = IVErrorType.BadRequest;
                            }  else if(res.StatusCode == 401)
                            {
                                response.errorType = IVErrorType.Unauthorized;
                            } else if(res.StatusCode == 403)
                            {
                                response.errorType = IVErrorType.Forbidden;
                            } else if(res.StatusCode == 404)
                            {
                                response.errorType = IVErrorType.NotFound;
                            } else if(res.StatusCode == 408)
                            {
                                response.errorType = IVErrorType.RequestTimeout;
                            } else if(res.StatusCode >= 500)
                            {
                                response.errorType = IVErrorType.ServerError;
                            }
                        }
                        break;
                    }
                case HTTPRequestStates.Error:
                    {
                        // A transport error whose exception message contains "Could not resolve"
                        // is reported as NetworkUnreachable; every other error becomes Unknown.
                        if (req.Exception.Message.Contains("Could not resolve"))
                        {
                            response.errorType = IVErrorType.NetworkUnreachable;
                        }
                        else
                        {
                            response.errorType = IVErrorType.Unknown;
                        }
                        break;
                    }
                case HTTPRequestStates.Aborted:
                    {
                        response.errorType = IVErrorType.Aborted;
                        break;
                    }
                // Connect and overall timeouts both map to ConnectionTimeout, so callers cannot
                // tell them apart.
                case HTTPRequestStates.ConnectionTimedOut:
                case HTTPRequestStates.TimedOut:
                    {
                        response.errorType = IVErrorType.ConnectionTimeout;
                        break;
                    }
                default:
                    response.errorType = IVErrorType.Unknown;
                    break;
            }
            if (callback != null)
            {
                callback(response);
            }
        }

        /// <summary>
        /// Every request starts with these fields: the client version, the SSL type reported by
        /// IVAES, and Unity's device type, model, OS family, OS, unique identifier and name. A
        /// fresh dictionary is built on each call, so fields added to one request never appear in
        /// another.
        /// </summary>
        private static Dictionary<string, string> GetDefaultFields(string user)
        {
            Dictionary<string, string> result = new Dictionary<string, string>
            {
                { "clientver", Application.version },
                { "clientuuid", "" },
                { "clientssl", IVAES.getSSLType() },
                { "devicetype", SystemInfo.deviceType.ToString() },
                { "devicemodel", SystemInfo.deviceModel },
                { "deviceosfamily", SystemInfo.operatingSystemFamily.ToString() },
                { "deviceos", SystemInfo.operatingSystem },
                { "deviceuuid", SystemInfo.deviceUniqueIdentifier },
                { "devicename", SystemInfo.deviceName }
            };

            return result;
        }

        /// <summary>
        /// Holds the full URL and form fields for one call. The fields reference is readonly but
        /// its contents are not, so callers add entries with the indexer before sending. Setting an
        /// existing key, such as a default field, replaces its value instead of duplicating it.
        /// </summary>
        public class Request
        {
            public readonly string url;

            public readonly Dictionary<string, string> fields;
            public Request(string url, string user = "")
            {
                this.url = Host + url;
                this.fields = GetDefaultFields(user);
            }

            /// <summary>
            /// Hands the URL, method and fields to Http.Request and wraps the callback so every
            /// completion passes through HandleHttpResponse first. Http.Request copies the fields
            /// into the BestHTTP form during this call, so later changes to fields do not reach a
            /// request already sent.
            /// </summary>
            public void Send(HTTPMethods method, Action<Response> callback = null)
            {
                Http.Request(url, method, fields, delegate (HTTPRequest req, HTTPResponse res) { HandleHttpResponse(req, res, callback); });
            }

            public void Get(Action<Response> callback = null)
            {
                Send(HTTPMethods.Get, callback);
            }

            public void Post(Action<Response> callback = null)
            {
                Send(HTTPMethods.Post, callback);
            }

            public void Put(Action<Response> callback = null)
            {
                Send(HTTPMethods.Put, callback);
            }
        }
        #endregion

        /// <summary>
        /// Result handed to every callback. data holds the parsed body only when a Finished request
        /// returned a JSON object, and is null otherwise. The raw BestHTTP request and response are
        /// kept for anything the other fields do not carry.
        /// </summary>
        public class Response
        {
            public bool IsSuccess
            {
                get;
                set;
            }

            public HTTPRequest request;

            public HTTPResponse response;
            public JObject data;

            public int statusCode;

            public string detailCode;

            public IVErrorType errorType;

            /// <summary>
            /// Gives the raw body text when a response exists, and the default type name otherwise.
            /// </summary>
            public override string ToString()
            {
                if (response == null)
                {
                    return base.ToString();
                }

                return response.DataAsText;
            }
        }

        /// <summary>
        /// The password goes through IVUtil.SHA256Encrypt before it is added, as in Register,
        /// DeleteAccount, UpdateUserPassword and UpdateUserEmail; the plain text is never placed in
        /// fields.
        /// </summary>
        public static void Login(string username, string password, Action<Response> callback)
        {
            Api.Request req = new Api.Request("auth/signin/", "");
            req.fields["username"] = username;
            req.fields["password"] = IVUtil.SHA256Encrypt(password);
            req.Post(callback);
        }

        public static void Logout(string username, Action<Response> callback = null)
        {
            Api.Request req = new Api.Request("auth/signout/", "");
            req.fields["username"] = username;
            req.Post(callback);
        }

        public static void Register(string username, string password, string email, Action<Response> callback)
        {
            Api.Request req = new Api.Request("user/", "");
            req.fields["username"] = username;
            req.fields["password"] = IVUtil.SHA256Encrypt(password);
            req.fields["email"] = email;
            req.Post(callback);
        }

        public static void FindID(string email, Action<Response> callback)
        {
            Api.Request req = new Api.Request("idInquiry/", "");
            req.fields["email"] = email;
            req.Post(callback);
        }

        public static void FindPW(string username, string email, Action<Response> callback)
        {
            Api.Request req = new Api.Request("pwInquiry/", "");
            req.fields["username"] = username;
            req.fields["email"] = email;
            req.Post(callback);
        }

        public static void ExistID(string id, Action<Response> callback)
        {
            Api.Request req = new Api.Request("usernameCheck/", "");
            req.fields["username"] = id;
            req.Post(callback);
        }

        public static void DeleteAccount(string username, string password, Action<Response> callback)
        {
            Request req = new Request("user/retire/", "");
            req.fields["username"] = username;
            req.fields["password"] = IVUtil.SHA256Encrypt(password);
            req.Post(callback);
        }

        public static void GetPoint(string uuid, Action<Api.Response> callback)
        {
            Api.Request req = new Request("point/", "");
            req.fields["uuid"] = uuid;
            req.Get(callback);
        }

        public static void SetPoint(string uuid, string reason, string point, Action<Response> callback)
        {
            Api.Request req = new Request("point/", "");
            req.fields["uuid"] = uuid;
            req.fields["reason"] = reason;
            req.fields["number"] = point;
            req.Post(callback);
        }

        /// <summary>
        /// Posts exactly the same path and fields as SetPoint.
        /// </summary>
        public static void SetReceipt(string uuid, string reason, string point, Action<Api.Response> callback)
        {
            Api.Request req = new Request("point/", "");
            req.fields["uuid"] = uuid;
            req.fields["reason"] = reason;
            req.fields["number"] = point;
            req.Post(callback);
        }

		public static void ResendToken(string username, string email, Action<Api.Response> callback)
        {
            Api.Request req = new Request("auth/resendToken/", "");
            req.fields["username"] = username;
            req.fields["email"] = email;
            req.Post(callback);
        }

        // POST
        // 영수증 저장
        public static void PostReceipt(string uuid, string product, string receipt, Action<Api.Response> callback)
        {
            Api.Request req = new Request("receipt/", "");
            req.fields["uuid"] = uuid;
            req.fields["product"] = product;
            req.fields["receipt"] = receipt;
            req.Post(callback);
        }

        /// <summary>
        /// get iap data
        /// </summary>
        /// <param name="callback"></param>
        public static void GetIAPData(Action<Api.Response> callback)
        {
            Api.Request req = new Request("iap/", "");
            req.Get(callback);
        }

        /// <summary>
        /// purchase
        /// </summary>
        /// <param name="userUuid"></param>
        /// <param name="productUuid"></param>
        /// <param name="receiptId"></param>
        /// <param name="detail"></param>
        /// <param name="callback"></param>
        public static void Purchase(string userUuid, string productUuid, string receiptId, Dictionary<string, string> detail, Action<Api.Response> callback)
        {
            Api.Request req = new Request("purchase/", "");
            req.fields["userUuid"] = userUuid;
            req.fields["productUuid"] = productUuid;
            req.fields["receiptId"] = receiptId;

            // Serializes detail by hand into a flat JSON object of string members. Each pair
            // appends "key": "value" followed by a comma and space, and the last two characters
            // are trimmed when there was at least one pair. For {sku: A1, qty: 2}, the field
            // becomes {"sku": "A1", "qty": "2"} in dictionary enumeration order. An empty
            // dictionary gives {}, and a null one throws in the foreach.
            var sb = new StringBuilder();
            sb.Append("{");
            foreach (var pair in detail)
            {
                sb.Append("\"" + pair.Key + "\": \"" + pair.Value + "\", ");
            }
            if (detail.Count > 0)
            {
                sb.Remove(sb.Length - 2, 2);
            }
            sb.Append("}");
            req.fields["detail"] = sb.ToString();

            req.Post(callback);
        }

        /// <summary>
        /// register coupon
        /// </summary>
        /// <param name="userUuid"></param>
        /// <param name="deviceSerialNumber"></param>
        /// <param name="couponSerialNumber"></param>
        /// <param name="callback"></param>
        public static void CouponRegister(string userUuid, string deviceSerialNumber, string couponSerialNumber, Action<Api.Response> callback)
        {
            Api.Request req = new Request("coupon/register/", "");
            req.fields["userUuid"] = userUuid;
            req.fields["deviceSerialNumber"] = deviceSerialNumber;
            req.fields["couponSerialNumber"] = couponSerialNumber;
            req.Post(callback);
        }

        /// <summary>
        /// get wallet
        /// </summary>
        /// <param name="userUuid"></param>
        /// <param name="deviceSerialNumber"></param>
        /// <param name="callback"></param>
        public static void GetWallet(string userUuid, string deviceSerialNumber, Action<Api.Response> callback)
        {
            Api.Request req = new Request("wallet", "");
            req.fields["userUuid"] = userUuid;
            req.Get(callback);
        }

        /// <summary>
        /// use credit
        /// </summary>
        /// <param name="reason"></param>
        /// <param name="type"></param>
        /// <param name="amount"></param>
        /// <param name="userUuid"></param>
        /// <param name="deviceSerialNumber"></param>
        /// <param name="callback"></param>
        public static void UseCredit(string reason, string type, string amount, string userUuid, string deviceSerialNumber, Action<Api.Response> callback)
        {
            Api.Request req = new Request("credit/use/", "");
            req.fields["reason"] = reason;
            req.fields["type"] = type;
            req.fields["amount"] = amount;
            req.fields["userUuid"] = userUuid;
            req.fields["deviceSerialNumber"] = deviceSerialNumber;
            req.Post(callback);
        }

        /// <summary>
        /// Both the current and the new password go through IVUtil.SHA256Encrypt, and the request
        /// is a PUT to the same user/ path that Register POSTs to.
        /// </summary>
        public static void UpdateUserPassword(string uuid, string password, string new_password, Action<Response> callback)
        {
            Api.Request req = new Request("user/", "");
            req.fields["uuid"] = uuid;
            req.fields["password"] = IVUtil.SHA256Encrypt(password);
            req.fields["new_password"] = IVUtil.SHA256Encrypt(new_password);
            req.Put(callback);
        }

        /// <summary>
        /// The user comes from the IVUserManager singleton rather than a parameter, so this sends
        /// whatever UUID the singleton holds at call time.
        /// </summary>
        public static void UpdateUserNickname(string nickname, Action<Response> callback)
        {
            Api.Request req = new Request("profile/", "");
            req.fields["userUuid"] = SingletonMonoBehaviour<IVUserManager>.Instance.UUID;
            req.fields["nickname"] = nickname;
            req.Put(callback);
        }

        public static void UpdateUserEmail(string uuid, string password, string email, Action<Response> callback)
        {
            Api.Request req = new Request("user/", "");
            req.fields["uuid"] = uuid;
            req.fields["password"] = IVUtil.SHA256Encrypt(password);
            req.fields["email"] = email;

            req.Put(callback);
        }

        /// <summary>
        /// Does nothing unless the IVUserManager singleton reports a login. In
        /// IVDebugManager.TEST_MODE it builds the request but returns before sending. Otherwise the
        /// log is serialized to JSON in the content field, and a missing callback is replaced with
        /// an empty one before posting.
        /// </summary>
        public static void UploadUserActivity(string userUuid, IVUserActivityManager.IVUserActivity log, Action<Api.Response> callback = null)
        {
            if(!SingletonMonoBehaviour<IVUserManager>.Instance.IsLogin) {
                return;
            }
            Api.Request req = new Request("activity/", "");
			req.fields["uuid"] = userUuid;
            req.fields["content"] = Newtonsoft.Json.JsonConvert.SerializeObject(log);
            
            if (callback == null)
            {
                callback = delegate (Response response) { };
            }
            if(IVDebugManager.TEST_MODE) {
                return;
            }
            req.Post(callback);
        }

        public static void ExistEmail(string email, Action<Response> callback)
        {
            Api.Request req = new Request("emailCheck/", "");
            req.fields["email"] = email;
            req.Post(callback);
        }

        public static void GetUserProfile(string uuid, Action<Api.Response> callback)
        {
            Api.Request req = new Request("user/", "");
            req.fields["uuid"] = uuid;
            req.Get(callback);
        }

        /// <summary>
        /// Requires user.profile to be non-null, so a User from Guest() throws here. Before the
        /// PUT, the current game settings JSON from IVGameSettingManager is written into
        /// user.profile.settings as well as the request, so the local model matches what was sent.
        /// </summary>
        public static void UpdateUserSetting(User user, Action<Response> callback)
        {
            Api.Request req = new Request("profile/", "");
            req.fields["userUuid"] = user.uuid;
            req.fields["nickname"] = user.profile.nickname;
            req.fields["emoji"] = user.profile.emoji;
            req.fields["teePosition"] = user.profile.teePosition;
            req.fields["difficulty"] = user.profile.difficulty;
            req.fields["handed"] = user.profile.handed;
            req.fields["distance"] = user.profile.distance;

            var gameSetting = IVGameSettingManager.GameSettingToJson();
            user.profile.settings = gameSetting;
            req.fields["settings"] = gameSetting;

            req.Put(callback);
        }

        /// <summary>
        /// Only user.uuid is read from user, and amount is sent as its decimal string, so 50
        /// becomes "50".
        /// </summary>
        public static void EarnPoint(User user, string reason, int amount, Action<Response> callback)
        {
            Api.Request req = new Request("point/earn", "");
            req.fields["userUuid"] = user.uuid;
            req.fields["reason"] = reason;
            req.fields["amount"] = amount.ToString();
            req.Post(callback);
        }
    }
}
