/*
 * Turns a world position on a golf hole into the CDN URL of a nearby panorama image, either a 360
 * image or a cube-map image. GetHoleJson downloads the hole's two spot lists and fills
 * _position360 and _positionCube. The position-based FindSpot, FindSpotAndMove and the Get...Data
 * checks then search those lists in the XZ plane, so GetHoleJson must finish first: their
 * Aggregate calls throw on an empty list. A separate pair of dictionaries, keyed by GetSpotKey's
 * 10-unit region key, serves the dictionary-based FindSpot overload and the CaleNearSpot methods.
 * Every URL joins IVConfig.IV_MAP_CDN_ROOT, the current course folder, a two-digit hole folder and
 * a region subfolder, then goes through IVUtil.CleanURL.
 */
#define IV_DEBUG_ON

using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;
using System.Text;
using Cysharp.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.Networking;

public class IVSpotFinder : IVSingleton<IVSpotFinder>
{
    private string _Path;

    #region FIND SPOT

    //원본
    private Dictionary<string, List<IVSpot>> _SpotDict = new Dictionary<string, List<IVSpot>>();
    /// <summary>
    /// Same layout as _SpotDict, but for the 4K cube-map spots searched by CaleNearSpotImageCube.
    /// </summary>
    private Dictionary<string, List<IVSpot>> _SpotDict4K = new Dictionary<string, List<IVSpot>>();

    /// <summary>
    /// Cube-map spot positions parsed by GetHoleJson from the hole's _4k.json file, with
    /// coordinates taken from name fields 4 to 6.
    /// </summary>
    List<Vector3> _positionCube = new List<Vector3>();
    /// <summary>
    /// 360 spot positions parsed by GetHoleJson from the hole's JSON, with coordinates taken from
    /// name fields 3 to 5.
    /// </summary>
    List<Vector3> _position360 = new List<Vector3>();
    #endregion

    /// <summary>
    /// Protected, so code outside the class and its subclasses cannot construct it with new.
    /// </summary>
    protected IVSpotFinder()
    {
    }

    public void ClearSpotList()
    {
        Debug.Log("IVSpotFinder: Clear SpotList");
        _SpotDict.Clear();
        // Replaces the emptied dictionary with a fresh instance, so a reference held elsewhere to
        // the old dictionary no longer sees later additions.
        _SpotDict = new Dictionary<string, List<IVSpot>>();

        _SpotDict4K.Clear();
        _SpotDict4K = new Dictionary<string, List<IVSpot>>();
    }

    /// <summary>
    /// find spot 
    /// v : soltPosition
    /// 찾아낸 spot의 좌표가 from_v 에 넘어감
    /// </summary>
    public string FindSpot(Vector3 v, int holenum, bool image4k, ref Vector3 from_v)
    {
        // Only the region bucket that v falls into is searched, so a spot just across a 10-unit
        // boundary is never considered.
        string k = GetSpotKey(v);
        Debug.Log("Tryig to find Spot Key:" + k + "," + holenum.ToString());
        if (image4k == true)
        {
            if (_SpotDict4K.ContainsKey(k) == true)
            {
                return CaleNearSpotImageCube(k, v, holenum, ref from_v);
            }
            else
            {
                Debug.LogError("FindSpot(): Can't find spot:" + v.ToString());
                // Returns null when the region key is missing. That differs from the empty string
                // returned by the CaleNearSpot methods when the region exists but has no spot
                // under their 100000 limit.
                return null;
            }
        }
        else
        {
            if (_SpotDict.ContainsKey(k) == true)
            {
                return CaleNearSpotImage(k, v, holenum, ref from_v);
            }
            else
            {
                Debug.LogError("FindSpot(): (FHD) Can't find spot (returing default)" + v.ToString());
                return null;
            }
        }
    }

    /// <summary>
    /// Find 360 Spot
    /// </summary>
    /// <param name="v">Spot Position</param>
    /// <param name="holenum"></param>
    /// <returns></returns>
    public bool ValidCheck_360Spot(Vector3 v, int holenum)
    {
        // True only when _SpotDict has v's 10-unit region. It says nothing about distance to any
        // spot in that region.
        string k = GetSpotKey(v);

        if (_SpotDict.ContainsKey(k) == true)
        {
            return true;
        }
        else
        {
            return false;
        }
    }

    /// <summary>
    /// 카메라의 타겟을 어디로 지정해야할지 찾아내는 함수.
    /// </summary>
    public Vector3 FindLookAt(Vector3 p, Vector3 h_tee, Vector3 h_center, Vector3 h_flag)
    {
        // p는 샷하는 장소, h는 flag
        float p_holecenter = UnityEngine.Vector3.Distance(p, h_center);
        // Checked in order: within 100 units of the flag wins even when the tee is also within 50.
        // Past both checks the flag is returned again, so the center is used only near the tee and
        // far from the flag.
        float p_holeflag = UnityEngine.Vector3.Distance(p, h_flag);
        float p_holetee = UnityEngine.Vector3.Distance(p, h_tee);

        Debug.Log(" p_holecenter : " + p_holecenter);
        Debug.Log(" p_holeflag : " + p_holeflag);
        Debug.Log(" p_holetee : " + p_holetee);

        // flag에 거의 도달 했다면 
        if (p_holeflag < 100f)
        {
            return h_flag;
        }

        // tee 근처라면
        if (p_holetee < 50f)
        {
            return h_center;
        }


        return h_flag;
    }

    /// <summary>
    /// Finds the 360 image nearest to v within region k and builds its URL. The nearest spot's
    /// position goes out through from_v. The result is an empty string if no spot is nearer than
    /// 100000.
    /// </summary>
    public string CaleNearSpotImage(string k, Vector3 v, int holenum, ref Vector3 from_v)
    {
        Debug.Log("CaleNearSpotImage:" + holenum.ToString());

        float getdist = 0;
        // Sentinel distance. A spot counts only if it is closer than this, and the check after the
        // loop uses the same value to detect that nothing matched.
        float mindist = 100000;

        string p = "";
        foreach (IVSpot i in _SpotDict[k])
        {
            if ((getdist = Vector3.Distance(i.p, v)) < mindist)
            {
                p = i.s;
                if (p.Contains(".jpg") == true)
                {
                    // Drops a trailing four-character extension so the name can later be joined
                    // with a trailing underscore.
                    p = p.Substring(0, p.Length - 4);

                }
                mindist = Vector3.Distance(i.p, v);
                from_v = i.p;
            }
        }

        string url = "";
        if (mindist >= 100000)
        {
            Debug.LogWarning(string.Format("No images in Spot Region{0}:{1}", k, _SpotDict[k].Count));
        }
        else
        {
            Debug.Log("between Ball & Camera distance:" + mindist.ToString());
            // The name is read as underscore-separated fields, with fields 3, 4 and 5 holding x, y
            // and z. The subfolder key is recomputed from those coordinates rather than taken from
            // k.
            string[] ds = p.Split('_');
            if (ds.Length >= 6)
            {
                string x = ds[3];
                string y = ds[4];
                string z = ds[5];
                if (z.Contains(".jpg") == true)
                {
                    z = z.Substring(0, z.Length - 4);

                }

                var position = new Vector3(float.Parse(x), float.Parse(y), float.Parse(z));
                // For example, a name with coordinates 123.7, 5.2 and -47.9 goes into folder
                // spot_120_0_-40 and gains a trailing underscore.
                p = GetSpotKey(position) + "/" + p + "_";
            }
            // Result shape: CDN root, then course folder, then "h" plus the two-digit hole (hole 3
            // gives h03), then the 360 path, then folder/name_.
            url = IVConfig.IV_MAP_CDN_ROOT
                + SingletonMonoBehaviour<IVGolfCourseManager>.Instance.CurrentGCInfo.folder
                + "h" + holenum.ToString("00")
                + IVConfig.IV_MAP_360PATH_SERVER + p;
            url = IVUtil.CleanURL(url);
            Debug.Log("result:" + url);
        }




        return url;
    }

    /// <summary>
    /// Cube-map counterpart of CaleNearSpotImage: it searches _SpotDict4K, reads coordinates from
    /// name fields 4 to 6, and appends _m.astc instead of a bare underscore.
    /// </summary>
    public string CaleNearSpotImageCube(string k, Vector3 v, int holenum, ref Vector3 from_v)
    {
        float getdist = 0;
        float mindist = 100000;

        string p = "";
        foreach (IVSpot i in _SpotDict4K[k])
        {
            if ((getdist = Vector3.Distance(i.p, v)) < mindist)
            {
                p = i.s;
                mindist = Vector3.Distance(i.p, v);
                from_v = i.p;
            }
        }

        string url = "";
        if (mindist >= 100000)
        {
            Debug.LogWarning(string.Format("No images in Spot Region{0}:{1}", k, _SpotDict4K[k].Count));
        }
        else
        {
            Debug.Log("between Ball & Camera distance:" + mindist.ToString());
            string[] ds = p.Split('_');
            if (ds.Length >= 6)
            {
                string x = ds[4];
                string y = ds[5];
                string z = ds[6];

                var position = new Vector3(float.Parse(x), float.Parse(y), float.Parse(z));
                p = GetSpotKey(position) + "/" + p + "_m.astc";
            }
            url = IVConfig.IV_MAP_CDN_ROOT
                + SingletonMonoBehaviour<IVGolfCourseManager>.Instance.CurrentGCInfo.folder
                + "h" + holenum.ToString("00")
                + IVConfig.IV_MAP_CUBEMAPPATH_SERVER + p;
            url = IVUtil.CleanURL(url);
        }




        return url;
    }

    public string GetString()
    {
        // Builds JSON text by hand: a "path" entry, then one array of image names per region key.
        // Commas are placed by comparing the index with the count, so the last array and the last
        // name get none.
        StringBuilder sb = new StringBuilder("{\n");
        sb.Append("\"path\":\"").Append(_Path).Append("\",");
        int keyCount = 0;
        foreach (KeyValuePair<string, List<IVSpot>> i in _SpotDict)
        {
            sb.Append("\n\"" + i.Key + "\"" + ": [\n");
            for (int t = 0; t < i.Value.Count; t++)
            {
                string r = i.Value[t].s;
                sb.Append("\"").Append(r).Append("\"").Append(t == i.Value.Count - 1 ? "" : ",").Append("\n");
            }
            if (keyCount == _SpotDict.Count - 1)
            {
                sb.Append("]\n");
            }
            else
            {
                sb.Append("],\n");
            }
            keyCount++;
        }
        sb.Append("}");
        return sb.ToString();
    }

    /// <summary>
    /// Coroutine, so it has to be started through StartCoroutine or yielded from another coroutine.
    /// It loads the 360 list and then the 4K cube list for the hole, clearing both position lists
    /// first.
    /// </summary>
    public IEnumerator GetHoleJson(int holenum)
    {
        _positionCube.Clear();
        _position360.Clear();

        // For hole 5 this requests h05 + 360 path + h05.json under the course folder.
        string filename = "h" + holenum.ToString("00") + IVConfig.IV_MAP_360PATH_SERVER + "h" + holenum.ToString("00") + ".json";
        string url = GetSpotFullPath(filename);


        string wwwBIN = string.Empty;
        IVException exception = null;
        using (UnityWebRequest _web = UnityWebRequest.Get(url))
        {
            _web.timeout = (int)IVConfig.IV_TIMEOUT_BESTHTTP;
            // Failures are mapped to an IVException: connection errors by message text, other
            // failures by HTTP status. A connection error matching neither message leaves
            // exception unset and falls through to Unknown below.
            yield return _web.SendWebRequest();
            if (_web.result == UnityWebRequest.Result.Success)
            {
                wwwBIN = _web.downloadHandler.text;
            }
            else
            {
                if (_web.result == UnityWebRequest.Result.ConnectionError)
                {
                    if (_web.error.Contains("Cannot resolve"))
                    {
                        exception = new IVException(IVErrorType.NetworkUnreachable, IVErrorWork.GetHoleJson);
                    }
                    else if (_web.error.Contains("timeout"))
                    {
                        exception = new IVException(IVErrorType.RequestTimeout, IVErrorWork.GetHoleJson);
                    }
                }
                else if (_web.responseCode == 400) // Bad Request
                {
                    exception = new IVException(IVErrorType.BadRequest, IVErrorWork.GetHoleJson);
                }
                else if (_web.responseCode == 401) // Unauthorized
                {
                    exception = new IVException(IVErrorType.Unauthorized, IVErrorWork.GetHoleJson);
                }
                else if (_web.responseCode == 403) // Forbidden
                {
                    exception = new IVException(IVErrorType.Forbidden, IVErrorWork.GetHoleJson);
                }
                else if (_web.responseCode == 404) // Not Found
                {
                    exception = new IVException(IVErrorType.NotFound, IVErrorWork.GetHoleJson);
                }
                else if (_web.responseCode == 408) // Request Timeout
                {
                    exception = new IVException(IVErrorType.ConnectionTimeout, IVErrorWork.GetHoleJson);
                }
                else if (_web.responseCode >= 500) // Server Error
                {
                    exception = new IVException(IVErrorType.ServerError, IVErrorWork.GetHoleJson);
                }
                else
                {
                    exception = new IVException(IVErrorType.Unknown, IVErrorWork.GetHoleJson);
                }
            }
        }

        if (wwwBIN == string.Empty)
        {
            if (exception == null)
            {
                exception = new IVException(IVErrorType.Unknown, IVErrorWork.GetHoleJson);
            }
            // Reports the error with a retry that starts a fresh GetHoleJson run on IVHelper;
            // quitting goes to the main screen. This run does not stop here and moves on to
            // parsing.
            SingletonMonoBehaviour<IVErrorManager>.Instance.RaiseError(exception, new IVRetryCallback(() => { SingletonMonoBehaviour<IVHelper>.Instance.StartCoroutine(GetHoleJson(holenum)); }, IVRetryCallback.QuitType.GoToMain));

        }
        try
        {
            // Only top-level keys starting with spot_ are read. Each holds an array of image
            // names, and fields 3 to 5 of each name are parsed with the invariant culture so a
            // decimal point reads the same on every device locale.
            foreach (KeyValuePair<string, JToken> i in JObject.Parse(wwwBIN))
            {
                if (i.Key.StartsWith("spot_"))
                {
                    string key = i.Key;
                    var value = i.Value.ToObject<List<string>>();

                    foreach (var j in value)
                    {
                        string[] m = j.Split('_');
                        if (m.Length >= 5)
                        {
                            string x = m[3];
                            string y = m[4];
                            string z = m[5];

                            _position360.Add(new Vector3(float.Parse(x, CultureInfo.InvariantCulture), float.Parse(y, CultureInfo.InvariantCulture), float.Parse(z, CultureInfo.InvariantCulture)));
                        }
                    }
                }
            }
        }
        catch
        {
        }

        // Suspends until the 360 list has at least one entry. If this run added none, it stays
        // suspended until another run, such as the retry, fills the shared list.
        yield return new WaitUntil(() => _position360.Count > 0);


        // Same steps for the cube list: h05 + cube path + h05_4k.json for hole 5, with coordinates
        // from fields 4 to 6.
        filename = "h" + holenum.ToString("00") + IVConfig.IV_MAP_CUBEMAPPATH_SERVER + "h" + holenum.ToString("00") + "_4k.json";
        url = GetSpotFullPath(filename);

        wwwBIN = string.Empty;
        using (UnityWebRequest _web = UnityWebRequest.Get(url))
        {
            _web.timeout = (int)IVConfig.IV_TIMEOUT_BESTHTTP;
            yield return _web.SendWebRequest();
            if (_web.result == UnityWebRequest.Result.Success)
            {
                wwwBIN = _web.downloadHandler.text;
            }
            else
            {
                if (_web.result == UnityWebRequest.Result.ConnectionError)
                {
                    if (_web.error.Contains("Cannot resolve"))
                    {
                        exception = new IVException(IVErrorType.NetworkUnreachable, IVErrorWork.GetHoleJson);
                    }
                }
                else if (_web.responseCode == 400) // Bad Request
                {
                    exception = new IVException(IVErrorType.BadRequest, IVErrorWork.GetHoleJson);
                }
                else if (_web.responseCode == 401) // Unauthorized
                {
                    exception = new IVException(IVErrorType.Unauthorized, IVErrorWork.GetHoleJson);
                }
                else if (_web.responseCode == 403) // Forbidden
                {
                    exception = new IVException(IVErrorType.Forbidden, IVErrorWork.GetHoleJson);
                }
                else if (_web.responseCode == 404) // Not Found
                {
                    exception = new IVException(IVErrorType.NotFound, IVErrorWork.GetHoleJson);
                }
                else if (_web.responseCode == 408) // Request Timeout
                {
                    exception = new IVException(IVErrorType.ConnectionTimeout, IVErrorWork.GetHoleJson);
                }
                else if (_web.responseCode >= 500) // Server Error
                {
                    exception = new IVException(IVErrorType.ServerError, IVErrorWork.GetHoleJson);
                }
                else
                {
                    exception = new IVException(IVErrorType.Unknown, IVErrorWork.GetHoleJson);
                }
            }
        }
        if (wwwBIN == string.Empty)
        {
            if (exception == null)
            {
                exception = new IVException(IVErrorType.Unknown, IVErrorWork.GetHoleJson);
            }
            SingletonMonoBehaviour<IVErrorManager>.Instance.RaiseError(exception, new IVRetryCallback(() => { SingletonMonoBehaviour<IVHelper>.Instance.StartCoroutine(GetHoleJson(holenum)); }, IVRetryCallback.QuitType.GoToMain));
        }
        try
        {
            foreach (KeyValuePair<string, JToken> i in JObject.Parse(wwwBIN))
            {
                if (i.Key.StartsWith("spot_"))
                {
                    string key = i.Key;
                    var value = i.Value.ToObject<List<string>>();

                    foreach (var j in value)
                    {
                        string[] m = j.Split('_');
                        if (m.Length >= 5)
                        {
                            string x = m[4];
                            string y = m[5];
                            string z = m[6];

                            _positionCube.Add(new Vector3(float.Parse(x, CultureInfo.InvariantCulture), float.Parse(y, CultureInfo.InvariantCulture), float.Parse(z, CultureInfo.InvariantCulture)));
                        }
                    }
                }
            }
        }
        catch
        {
        }

        yield return new WaitUntil(() => _positionCube.Count > 0);
    }

    /// <summary>
    /// Chooses a spot from the position lists rather than the region dictionaries. isCube picks the
    /// list, server path and filename filter. isBoundCam skips the ground-type matching and takes
    /// the nearest candidate.
    /// </summary>
    public string FindSpot(Vector3 v, bool isCube, int holenum, ref Vector3 from_v, bool isBoundCam = false)
    {
        string k = null;
        string inputURL = "";
        float FindMaxDistance = 4.4f;

        var list = isCube == true ? _positionCube : _position360;
        var path = isCube == true ? IVConfig.IV_MAP_CUBEMAPPATH_SERVER : IVConfig.IV_MAP_360PATH_SERVER;
        var filterName = isCube == true ? "_4608_3072_1_" : "_2688_1360_";
        // Nearest spot to v measured only in x and z. It throws if the chosen list is empty.
        Vector3 CenterPos = list.Aggregate((result, current) => Vector2.Distance(new Vector2(current.x, current.z), new Vector2(v.x, v.z)) < Vector2.Distance(new Vector2(result.x, result.z), new Vector2(v.x, v.z)) ? current : result);

        var list_pos = new List<Vector3>();
        // Candidates are all spots within 4.4 units (XZ) of that nearest spot, sorted by full 3D
        // distance to v. The list is never empty, because CenterPos itself lies at distance 0.
        list_pos = list.FindAll(x => Vector2.Distance(new Vector2(CenterPos.x, CenterPos.z), new Vector2(x.x, x.z)) < FindMaxDistance);
        list_pos = list_pos.OrderBy(x => Vector3.Distance(v, x)).ToList();

        string filename;

        if (isBoundCam == false)
        {
            for (int i = 0; i < list_pos.Count; i++)
            {
                // The first candidate that is not on cart path is accepted if its ground type
                // equals v's, or if the two types are a fairway and rough pair of the same kind
                // (plain or _EX).
                if (IVFieldChecker.GetFieldMask(list_pos[i]) != (int)IVFieldChecker.IVFieldType.Cartpath)
                {
                    if (IVFieldChecker.GetFieldMask(v) == IVFieldChecker.GetFieldMask(list_pos[i]) ||
                        (IVFieldChecker.GetFieldMask(v) == (int)IVFieldChecker.IVFieldType.FairWay_EX &&
                        IVFieldChecker.GetFieldMask(list_pos[i]) == (int)IVFieldChecker.IVFieldType.Rough_EX) ||
                        (IVFieldChecker.GetFieldMask(v) == (int)IVFieldChecker.IVFieldType.Rough_EX
                        && IVFieldChecker.GetFieldMask(list_pos[i]) == (int)IVFieldChecker.IVFieldType.FairWay_EX) ||
                        (IVFieldChecker.GetFieldMask(v) == (int)IVFieldChecker.IVFieldType.FairWay &&
                        IVFieldChecker.GetFieldMask(list_pos[i]) == (int)IVFieldChecker.IVFieldType.Rough) ||
                        (IVFieldChecker.GetFieldMask(v) == (int)IVFieldChecker.IVFieldType.Rough &&
                        IVFieldChecker.GetFieldMask(list_pos[i]) == (int)IVFieldChecker.IVFieldType.FairWay))
                    {
                        k = GetSpotKey(list_pos[i]);
                        // The file name repeats the spot coordinates through float.ToString, so
                        // they have to print exactly as they appear in the server file names. They
                        // are printed with the invariant culture.
                        filename = "h" + holenum.ToString("00") + filterName + list_pos[i].x.ToString(CultureInfo.InvariantCulture) + "_" + list_pos[i].y.ToString(CultureInfo.InvariantCulture) + "_" + list_pos[i].z.ToString(CultureInfo.InvariantCulture) + "_";
                        // For example, hole 7, cube, spot (12.5, 3, -40.25) gives
                        // spot_10_0_-40/h07_4608_3072_1_12.5_3_-40.25_m.astc.
                        if (isCube == true)
                        {
                            filename = k + "/" + filename + "m.astc";
                        }
                        else
                        {
                            filename = k + "/" + filename;
                        }

                        inputURL = IVUtil.CleanURL(IVConfig.IV_MAP_CDN_ROOT + SingletonMonoBehaviour<IVGolfCourseManager>.Instance.CurrentGCInfo.folder + "h" + holenum.ToString("00") + path + filename);

                        from_v = list_pos[i];
                        return inputURL;
                    }
                }

            }

            // No candidate passed the ground test. For 360 the nearest candidate is used
            // regardless of ground type.
            if (isCube == false)
            {
                k = GetSpotKey(list_pos[0]);
                filename = "h" + holenum.ToString("00") + filterName + list_pos[0].x.ToString(CultureInfo.InvariantCulture) + "_" + list_pos[0].y.ToString(CultureInfo.InvariantCulture) + "_" + list_pos[0].z.ToString(CultureInfo.InvariantCulture) + "_";
                filename = k + "/" + filename;

                inputURL = IVUtil.CleanURL(IVConfig.IV_MAP_CDN_ROOT + SingletonMonoBehaviour<IVGolfCourseManager>.Instance.CurrentGCInfo.folder + "h" + holenum.ToString("00") + path + filename);


                Debug.Log(" url :: " + inputURL);
                from_v = list_pos[0];
                return inputURL;
            }

            else
                if (isCube == true)
            {
                var vectorMasking = IVFieldChecker.GetFieldMask(v);
                // The cube fallback scans the whole cube list, not just the candidates, for the
                // spot nearest v in 3D whose field mask is at or below Green. The scan starts from
                // list[0], which stays chosen if nothing nearer passes the mask test.
                Vector3 CenterPosition = list[0];
                foreach (var item_ in list)
                {
                    if (IVFieldChecker.GetFieldMask(item_) <= (int)IVFieldChecker.IVFieldType.Green) {
                        if (Vector3.Distance(CenterPosition, v) > Vector3.Distance(item_, v)) {
                            CenterPosition = item_;
                        }
                    }
                    
                }
                
                k = GetSpotKey(CenterPosition);
                filename = "h" + holenum.ToString("00") + filterName + CenterPosition.x.ToString(CultureInfo.InvariantCulture) + "_" + CenterPosition.y.ToString(CultureInfo.InvariantCulture) + "_" + CenterPosition.z.ToString(CultureInfo.InvariantCulture) + "_m.astc";
                filename = k + "/" + filename;

                inputURL = IVUtil.CleanURL(IVConfig.IV_MAP_CDN_ROOT + SingletonMonoBehaviour<IVGolfCourseManager>.Instance.CurrentGCInfo.folder + "h" + holenum.ToString("00") + path + filename);
                Debug.Log(" url :: " + inputURL);
                from_v = CenterPosition;
                return inputURL;
            }
        }
        else
        {
            k = GetSpotKey(list_pos[0]);
            filename = "h" + holenum.ToString("00") + filterName + list_pos[0].x.ToString(CultureInfo.InvariantCulture) + "_" + list_pos[0].y.ToString(CultureInfo.InvariantCulture) + "_" + list_pos[0].z.ToString(CultureInfo.InvariantCulture) + "_";
            if (isCube == true)
            {
                filename = k + "/" + filename + "m.astc";
            }
            else
            {
                filename = k + "/" + filename;
            }

            inputURL = IVUtil.CleanURL(IVConfig.IV_MAP_CDN_ROOT + SingletonMonoBehaviour<IVGolfCourseManager>.Instance.CurrentGCInfo.folder + "h" + holenum.ToString("00") + path + filename);

            Debug.Log(" url :: " + inputURL);
            from_v = list_pos[0];
            return inputURL;
        }

        return null;
    }

    /// <summary>
    /// Returns false when v is on FairWay_EX or Rough_EX, or when any of seven points stepped 1
    /// unit at a time from v toward target (in XZ) lies on FairWay_EX. Otherwise it returns true.
    /// </summary>
    public bool GetImageType(Vector3 v, Vector3 target)
    {
        float dis = (v - target).magnitude;
        Vector3 CameraPos = v;

        if (IVFieldChecker.GetFieldMask(v) == (int)IVFieldChecker.IVFieldType.FairWay_EX ||
         IVFieldChecker.GetFieldMask(v) == (int)IVFieldChecker.IVFieldType.Rough_EX)
        {
            return false;
        }

        // Points from target to v. Subtracting it below moves the sample toward target. If v and
        // target share x and z, the direction is zero and every sample is v itself.
        Vector2 direction = (new Vector2(v.x, v.z) - new Vector2(target.x, target.z)).normalized;

        int SpotMaxDistance = 7;
        for (int i = 0; i < SpotMaxDistance; i++)
        {
            CameraPos.x -= direction.x;
            CameraPos.z -= direction.y;
            if (IVFieldChecker.GetFieldMask(CameraPos) == (int)IVFieldChecker.IVFieldType.FairWay_EX)
            {
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// True when the nearest 360 spot (XZ) is at least the radius away. On FairWay_EX the radius is
    /// 0.71, elsewhere 2.2, so a spot 1.5 away gives true on FairWay_EX and false elsewhere.
    /// </summary>
    public bool GetCurrentPostionData(Vector3 v)
    {
        Vector3 result;
        float radius_500;
        result = _position360.Aggregate((result, current) => Vector2.Distance(new Vector2(current.x, current.z), new Vector2(v.x, v.z)) < Vector2.Distance(new Vector2(result.x, result.z), new Vector2(v.x, v.z)) ? current : result);
        if (IVFieldChecker.GetFieldMask(v) == (int)IVFieldChecker.IVFieldType.FairWay_EX)
        {
            radius_500 = 0.71f;
        }
        else
        {
            radius_500 = 2.2f;
        }

        if (Vector2.Distance(new Vector2(result.x, result.z), new Vector2(v.x, v.z)) < radius_500)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// True if either the 360 list or the cube list has a spot within 2.2 units of v in XZ. The 360
    /// list is checked first, and both lists must be non-empty for this to run without throwing.
    /// </summary>
    public bool GetValidPostionData(Vector3 v)
    {
        Vector3 result;

        result = _position360.Aggregate((result, current) => Vector2.Distance(new Vector2(current.x, current.z), new Vector2(v.x, v.z)) < Vector2.Distance(new Vector2(result.x, result.z), new Vector2(v.x, v.z)) ? current : result);
        if (Vector2.Distance(new Vector2(result.x, result.z), new Vector2(v.x, v.z)) < 2.2f)
        {
            return true;
        }

        result = _positionCube.Aggregate((result, current) => Vector2.Distance(new Vector2(current.x, current.z), new Vector2(v.x, v.z)) < Vector2.Distance(new Vector2(result.x, result.z), new Vector2(v.x, v.z)) ? current : result);
        if (Vector2.Distance(new Vector2(result.x, result.z), new Vector2(v.x, v.z)) < 2.2f)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Looks for a 360 spot near the ball such that shifting playerhole by the ball-to-spot XZ
    /// offset keeps it within 1.42 units of originhole. On success it updates from_v and playerhole
    /// through ref; otherwise it returns null and leaves both unchanged.
    /// </summary>
    public string FindSpotAndMove(Vector3 ball, Vector3 originhole, int holenum, ref Vector3 from_v, ref Vector3 playerhole)
    {

        string k;
        string inputURL;

        string filter = "_2688_1360_";
        float FindMaxDistance = 1.42f;

        var list_pos = new List<Vector3>();
        Vector3 CenterPos = _position360.Aggregate((result, current) => Vector2.Distance(new Vector2(current.x, current.z), new Vector2(ball.x, ball.z)) < Vector2.Distance(new Vector2(result.x, result.z), new Vector2(ball.x, ball.z)) ? current : result);

        // Candidates lie within 1.42 units of the nearest spot in 3D (unlike FindSpot's XZ test)
        // and are ordered by 3D distance to the ball.
        list_pos = _position360.FindAll(x => Vector3.Distance(CenterPos, x) < FindMaxDistance);
        list_pos = list_pos.OrderBy(x => Vector3.Distance(ball, x)).ToList();

        string filename;
        Vector3 movevector;

        for (int i = 0; i < list_pos.Count; i++)
        {
            movevector = playerhole;
            float distX = list_pos[i].x - ball.x;
            float distZ = list_pos[i].z - ball.z;
            movevector.x += distX;
            movevector.z += distZ;

            // For example, ball (100,0,50), spot (100.5,0,49.8) and playerhole (10,0,10) give
            // movevector (10.5,0,9.8). That is about 0.54 from an originhole at (10,0,10), so the
            // spot is accepted.
            if (Vector2.Distance(new Vector2(originhole.x, originhole.z), new Vector2(movevector.x, movevector.z)) < FindMaxDistance)
            {
                filename = list_pos[i].x.ToString() + "_" + list_pos[i].y + "_" + list_pos[i].z + "_";

                k = GetSpotKey(list_pos[i]);
                // Rebuilds filename from scratch, so the value assigned two lines above is not
                // used.
                filename = "h" + holenum.ToString("00") + filter + list_pos[i].x + "_" + list_pos[i].y + "_" + list_pos[i].z + "_";
                filename = k + "/" + filename;
                inputURL = IVUtil.CleanURL(IVConfig.IV_MAP_CDN_ROOT + SingletonMonoBehaviour<IVGolfCourseManager>.Instance.CurrentGCInfo.folder + "h" + holenum.ToString("00") + IVConfig.IV_MAP_360PATH_SERVER + filename);
                from_v = list_pos[i];
                playerhole = movevector;

                return inputURL;
            }
        }

        return null;
    }

    /// <summary>
    /// Joins the CDN root, the current course folder and the given relative name. GetHoleJson uses
    /// it to fetch the spot lists.
    /// </summary>
    public string GetSpotFullPath(string name)
    {
        string url = IVConfig.IV_MAP_CDN_ROOT + SingletonMonoBehaviour<IVGolfCourseManager>.Instance.CurrentGCInfo.folder + name;
        Debug.Log("######## 360 JSON URL :: " + url);

        return IVUtil.CleanURL(url);
    }

    /// <summary>
    /// Truncates each coordinate toward zero, then to a multiple of 10. For example, (123.7, 5.2,
    /// -47.9) gives spot_120_0_-40. The same key names both the dictionary buckets and the server
    /// subfolder in URLs.
    /// </summary>
    public string GetSpotKey(Vector3 v)
    {
        int x = (int)v.x;
        x = (x / 10) * 10;
        int y = (int)v.y;
        y = (y / 10) * 10;
        int z = (int)v.z;
        z = (z / 10) * 10;

        return string.Format("spot_{0}_{1}_{2}", x, y, z);
    }
}
