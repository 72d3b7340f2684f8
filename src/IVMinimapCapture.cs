/*
 * Loads golf-course data and per-hole Addressable prefabs, then drives an overhead orthographic
 * camera to frame each hole and saves the screen as PNG files. Start begins LoadCourseInfo, which
 * fills the list of 3D course keys. Capture or Show then records the chosen course, resets _state
 * and starts LoadAssets alongside a coroutine that polls _state until it reads ASSET_LOADED or
 * FAIL. MoveAndCapture walks the loaded holes in order and saves four shots per hole: course and
 * green framing, each with and without the course meshes. IVMinimapNPCapture also calls the static
 * framing, screenshot and save helpers.
 */
using Scorpion;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Rendering;
using UnityEngine.ResourceManagement.AsyncOperations;
using static RestData;

public class IVMinimapCapture : MonoBehaviour
{
    /// <summary>
    /// Progress flag that the loading coroutines write and the waiting coroutines poll; FAIL stays
    /// until the next Capture or Show resets the state.
    /// </summary>
    public enum AssetState
    {
        NONE,
        FAIL,

        COURSE_INFO_LOADING,
        COURSE_INFO_LOADED,

        ASSET_LOADING,
        ASSET_LOADED,
    }

    public const string MAIN_PATH = "D:/MinimapCapture";

    public AssetState State => _state;
    private AssetState _state;

    private AsyncOperationHandle<GameObject> _backgroundHandle;
    /// <summary>
    /// One handle per requested hole, where index j stands for hole start + j; _courses and
    /// _holeAssets use the same indexing.
    /// </summary>
    private AsyncOperationHandle<IList<GameObject>>[] _courseHandle;

    private IVGame3DBackground _background;
    private IVGame3DCourse[] _courses;
    private IVGame3DHoleAssetParent[] _holeAssets;

    /// <summary>
    /// Holds only entries that are valid and in 3D mode, keyed by key.ToString(); _golfCourse3DKeys
    /// keeps the same keys in load order so callers can pick a course by index.
    /// </summary>
    private Dictionary<string, GolfCourseInfo> _golfCourseInfos;
    private List<string> _golfCourse3DKeys;
    public List<string> GolfCourse3DKeys => _golfCourse3DKeys;

    public bool Capturing { get; private set; }
    /// <summary>
    /// The exact game-view size CheckResoultion demands, since every shot is read at screen size.
    /// </summary>
    public readonly Vector2Int MiniMap_Resolution = new Vector2Int(4096, 4096);
    /// <summary>
    /// Sampled by CheckResoultion, so a later change to the game view size is seen before each
    /// capture.
    /// </summary>
    private Vector2Int _resolution;
    private Camera _cam;
    private Transform _camTR;

    private GolfCourseInfo CurrentGCInfo { get; set; }

    public string[] TreeIds { get;set; }

    private void Awake()
    {
        _state = AssetState.NONE;
        Capturing = false;

        _golfCourseInfos = new Dictionary<string, GolfCourseInfo>();
        _golfCourse3DKeys = new List<string>();
    }

    private void Start()
    {
        IVGraphicQualitySetter.SetCustomQualityLevel();

        StartCoroutine(LoadCourseInfo());

        _camTR = transform;
        // Points the camera straight down from height 400; CourseSetting later moves it to 200
        // above the course mesh center.
        _camTR.position = new Vector3(_camTR.position.x, 400, _camTR.position.z);
        _camTR.eulerAngles = new Vector3(90, 0, 0);

        _cam = GetComponent<Camera>();
        _cam.orthographic = true;
        _cam.orthographicSize = 300;
    }

    private bool CheckResoultion()
    {
        _resolution = new Vector2Int(Screen.width, Screen.height);
        int x = _resolution.x;
        int y = _resolution.y;

        if (new Vector2Int(x, y) != MiniMap_Resolution)
        {
            Debug.LogError($"Wrong Resolution ({x}x{y})\n" +
                $"Change the resolution to {MiniMap_Resolution.x}x{MiniMap_Resolution.y}");
            return false;
        }
        else
        {
            return true;
        }
    }

    /// <summary>
    /// Maps an index in GolfCourse3DKeys to its info; an index outside the list throws, while a key
    /// missing from the dictionary gives null.
    /// </summary>
    public GolfCourseInfo GetGCInfo(int index)
    {
        if (_golfCourseInfos.TryGetValue(_golfCourse3DKeys[index], out var gcInfo))
        {
            return gcInfo;
        }
        else
        {
            return null;
        }
    }

    /// <summary>
    /// Loads only hole start and frames either its course or its green without saving anything; it
    /// does not set Capturing, so a later Show or Capture is not blocked.
    /// </summary>
    public void Show(GolfCourseInfo gcInfo, int start, bool isGreen = false)
    {
        if (Capturing) return;

        CurrentGCInfo = gcInfo;

        // Same reset as in Capture, for the MoveCenterPos(bool) coroutine.
        _state = AssetState.COURSE_INFO_LOADED;

        StartCoroutine(LoadAssets(start, start));
        StartCoroutine(MoveCenterPos(isGreen));
    }

    public void Capture(GolfCourseInfo gcInfo, int start, int end)
    {
        // Runs first because it also samples the screen size into _resolution, which sizes every
        // shot.
        if (CheckResoultion() == false) return;
        if (Capturing) return;

        CurrentGCInfo = gcInfo;

        // Set before the coroutines start so a second Capture or Show call made during loading is
        // ignored; cleared when MoveAndCapture finishes or sees a load failure.
        Capturing = true;

        // MoveAndCapture polls _state, so an ASSET_LOADED or FAIL left from an earlier load must
        // not still be there when it starts.
        _state = AssetState.COURSE_INFO_LOADED;

        StartCoroutine(LoadAssets(start, end));
        // If loading fails, MoveAndCapture clears Capturing before it exits.
        StartCoroutine(MoveAndCapture(start));
    }

    private IEnumerator LoadCourseInfo()
    {
        var key = "golf_course_info_datas";
        _state = AssetState.COURSE_INFO_LOADING;

        var handle = Addressables.LoadAssetAsync<IVGolfCourseInfoSO>(key);

        // The course list and the skybox texture load in parallel; the coroutine continues only
        // after the handle completes and the skybox callback has run.
        bool IsSkyboxLoaded = false;
        StartCoroutine(SingletonMonoBehaviour<IVAddressableManager>.Instance.LoadAssetAsync<Texture>("skybox_texture", false, (texture) =>
        {
            // Copying the skybox material keeps SetTexture from changing the shared material
            // asset.
            RenderSettings.skybox = Instantiate(RenderSettings.skybox);
            RenderSettings.skybox.SetTexture("_Tex", texture);

            IsSkyboxLoaded = true;
        }));

        yield return handle;

        while (!IsSkyboxLoaded)
        {
            yield return null;
        }

        if (handle.Status == AsyncOperationStatus.Succeeded)
        {
            var scriptableObject = handle.Result;
            foreach (var result in scriptableObject.golfCourseInfoDatas)
            {
                if(result.isValid && result.gameMode == GolfCourseInfo.GameMode.MODE_3D)
                {
                    key = result.key.ToString();

                    // Dictionary.Add throws on a repeated key, which would end the coroutine
                    // before _state is set.
                    _golfCourseInfos.Add(key, result);
                    _golfCourse3DKeys.Add(key);
                }
            }

            _state = AssetState.COURSE_INFO_LOADED;
        }
        else
        {
            Debug.LogError($"Course Info Load Fail");

            _state = AssetState.FAIL;
        }
    }

    /// <summary>
    /// Frees whatever the previous call loaded, requests the background and one asset group per
    /// hole, waits for every request, then instantiates the pieces inactive.
    /// </summary>
    private IEnumerator LoadAssets(int start, int end)
    {
        HandleRelease();

        int count = 0;

        _backgroundHandle = Addressables.LoadAssetAsync<GameObject>($"{CurrentGCInfo.key.ToLower()}01_background");
        // Example: start 3 and end 5 give three handles whose keys end in 03, 04 and 05; end below
        // start gives a negative length, and array creation throws.
        _courseHandle = new AsyncOperationHandle<IList<GameObject>>[end - start + 1];

        _state = AssetState.ASSET_LOADING;

        for (int i = 0; i < _courseHandle.Length; ++i)
        {
            var key = $"{CurrentGCInfo.key.ToLower()}{start + i:00}";

            _courseHandle[i] = Addressables.LoadAssetsAsync<GameObject>(key, res => { });
            // count is bumped from each Completed callback, so the WaitUntil below passes only
            // after every handle has finished, whether it succeeded or not.
            _courseHandle[i].Completed += (res) =>
            {
                ++count;
            };
        }

        yield return _backgroundHandle;

        yield return new WaitUntil(() => { return count == _courseHandle.Length; });

        if (_backgroundHandle.Status == AsyncOperationStatus.Succeeded)
        {
            var bg = Instantiate(_backgroundHandle.Result).GetComponent<IVGame3DBackground>();
            bg.name = _backgroundHandle.Result.name;

            _background = bg;
            _background.Init();
        }
        else
        {
            Debug.LogError($"Background Load Fail\n{_backgroundHandle.OperationException}");

            _state = AssetState.FAIL;
            yield break;
        }

        _courses = new IVGame3DCourse[_courseHandle.Length];
        _holeAssets = new IVGame3DHoleAssetParent[_courseHandle.Length];

        for (int j = 0; j < _courseHandle.Length; ++j)
        {
            if (_courseHandle[j].Status == AsyncOperationStatus.Succeeded)
            {
                foreach(var result in _courseHandle[j].Result)
                {
                    // Matched against the key as written, not lowercased; for key AB and hole 4
                    // the names are AB04_Course and AB04_HoleAssetParent.
                    if (result.name == $"{CurrentGCInfo.key}{start + j:00}_Course")
                    {
                        var course = Instantiate(result).GetComponent<IVGame3DCourse>();
                        course.name = result.name;
                        // Instances stay hidden until CourseSetting activates each course in turn.
                        course.gameObject.SetActive(false);

                        _courses[j] = course;
                    }
                    else if (result.name == $"{CurrentGCInfo.key}{start + j:00}_HoleAssetParent")
                    {
                        var holeAsset = Instantiate(result).GetComponent<IVGame3DHoleAssetParent>();
                        holeAsset.name = result.name;
                        holeAsset.gameObject.SetActive(false);

                        _holeAssets[j] = holeAsset;
                    }
                }
            }
            else
            {
                Debug.LogError($"Course Load Fail\n{_courseHandle[j].OperationException}");

                _state = AssetState.FAIL;
                // Stops at the first failed hole; pieces already instantiated stay until the next
                // HandleRelease.
                yield break;
            }
        }

        _state = AssetState.ASSET_LOADED;
    }

    /// <summary>
    /// Waits for LoadAssets, then for each loaded hole sets up the scene and saves the two NoFBX
    /// shots, followed by course and green shots with the meshes shown.
    /// </summary>
    private IEnumerator MoveAndCapture(int start)
    {
        while (true)
        {
            if (_state == AssetState.ASSET_LOADED) break;
            else if (_state == AssetState.FAIL) { Capturing = false; yield break; }

            yield return null;
        }

        var splitKey = CurrentGCInfo.key.Split('/')[0];

        // Declared outside the loop, so a hole where CourseSetting finds no match reuses the
        // previous hole's green or mesh.
        Transform green = null;
        MeshCollider courseMesh = null;

        for (int i = 0; i < _courses.Length; ++i)
        {
            // Drawing Nofbx images
            CourseSetting(_courses[i], _holeAssets[i], ref green, ref courseMesh);
            // Lighting follows i + 1, the position within this run, not start + i.
            _background.NewHoleLandLightSetting(i + 1);

            yield return StartCoroutine(CaptureNoCourse(courseMesh, green, start, i));

            // Not awaited here; the WaitUntil on SettingDone below holds the shot until the
            // terrain step reports done.
            _ = StartCoroutine(_background.LowerTerrain(_courses[i].Course, 10, true, 3, 100));

            // Basic images, fbx added
            MoveCenterPos(courseMesh, _cam);

            yield return new WaitUntil(() => _background.SettingDone);

            // ReadPixels reads the current render target, so the shot waits until the frame has
            // finished rendering.
            yield return new WaitForEndOfFrame();

            var tex = ScreenShot(_resolution.x, _resolution.y);
            // Example: key AB, start 3 and i 0, with the camera at x 120, z -40 and size 350, give
            // AB03_minimap_120_-40_350.png.
            var fileName =
                $"{CurrentGCInfo.key}{start + i:00}_minimap_{_camTR.position.x}_{_camTR.position.z}_{_cam.orthographicSize}";

            SaveTextureToPng(tex, fileName);
            Destroy(tex);

            MoveCenterPos(green, _cam);

            yield return IVYieldInstructionCache.WaitForSeconds(1);
            yield return new WaitForEndOfFrame();

            var tex2 = ScreenShot(_resolution.x, _resolution.y);
            var fileName2 =
                $"{CurrentGCInfo.key}{start + i:00}_minimap_{_camTR.position.x}_{_camTR.position.z}_{_cam.orthographicSize}_c";

            SaveTextureToPng(tex2, fileName2);
            Destroy(tex2);

            // Hides the finished hole before the next one is set up.
            _courses[i].gameObject.SetActive(false);
        }
        Capturing = false;

        Debug.Log("정상 종료");
    }

    /// <summary>
    /// Takes the two shots without course meshes: terrain heightmap off, foliage heightmap on, and
    /// Course hidden while each frame renders, then shown again.
    /// </summary>
    private IEnumerator CaptureNoCourse(MeshCollider courseMesh, Transform green, int start, int i)
    {
        // Creating images of NoFBX 
        _background.Terrain.drawHeightmap = false;
        _background.TerrainFoliage.drawHeightmap = true;
        MoveCenterPos(courseMesh, _cam);
        _courses[i].Course.SetActive(false);

        yield return IVYieldInstructionCache.WaitForSeconds(1);
        yield return new WaitForEndOfFrame();

        var texNoFBX = ScreenShot(_resolution.x, _resolution.y);
        var fileNameNoFBX =
            $"{CurrentGCInfo.key}{start + i:00}_minimap_{_camTR.position.x}_{_camTR.position.z}_{_cam.orthographicSize}_NoFBX";

        SaveTextureToPng(texNoFBX, fileNameNoFBX);
        Destroy(texNoFBX);
        _courses[i].Course.SetActive(true);

        // Creating images of hole 
        MoveCenterPos(green, _cam);
        _courses[i].Course.SetActive(false);

        yield return IVYieldInstructionCache.WaitForSeconds(1);
        yield return new WaitForEndOfFrame();

        var tex2NoFBX = ScreenShot(_resolution.x, _resolution.y);
        var fileName2NoFBX =
            $"{CurrentGCInfo.key}{start + i:00}_minimap_{_camTR.position.x}_{_camTR.position.z}_{_cam.orthographicSize}_c_NoFBX";

        SaveTextureToPng(tex2NoFBX, fileName2NoFBX);
        Destroy(tex2NoFBX);
        _courses[i].Course.SetActive(true);



        // Turns foliage heightmap drawing back off; Terrain.drawHeightmap stays off for the later
        // shots.
        _background.TerrainFoliage.drawHeightmap = false;
    }

    /// <summary>
    /// Releases valid handles and destroys the background and course instances from the previous
    /// load; IsValid skips handles that are still default on the first call.
    /// </summary>
    private void HandleRelease()
    {
        if (_backgroundHandle.IsValid())
            Addressables.Release(_backgroundHandle);

        if (_background != null)
            Destroy(_background.gameObject);

        if (_courseHandle != null)
        {
            for (int i = 0; i < _courseHandle.Length; ++i)
            {
                if (_courseHandle[i].IsValid())
                    Addressables.Release(_courseHandle[i]);
            }
        }

        if (_courses != null)
        {
            for (int i = 0; i < _courses.Length; ++i)
            {
                if (_courses[i] != null)
                    Destroy(_courses[i].gameObject);
            }
        }
    }

    /// <summary>
    /// Activates the hole, places trees, then scans the direct children of Course by lowercased
    /// name and fills green and courseMesh only when a child matches.
    /// </summary>
    private void CourseSetting(IVGame3DCourse game3dCourse, IVGame3DHoleAssetParent holeAsset, ref Transform green, ref MeshCollider courseMesh)
    {
        game3dCourse.gameObject.SetActive(true);

        var courseTR = game3dCourse.Course.transform;

        List<Material> fairways = new List<Material>();
        List<Material> greenFringes = new List<Material>();
        List<Material> rough = new List<Material>();

        TreeSetting(game3dCourse);

        var childCount = courseTR.childCount;
        for (int j = 0; j < childCount; ++j)
        {
            var grandChild = courseTR.GetChild(j);
            var grandChildName = grandChild.name.ToLower();


            // Branch order matters: a greenfringe name also contains _green, so it is excluded
            // here to reach the fringe branch below.
            if (grandChildName.Contains("_green") && !grandChildName.Contains("hole50") && !grandChildName.Contains("_greenfringe"))
            {
                green = courseTR.GetChild(j);
            }
            else if (grandChildName.Contains("_deeprough") && grandChildName.Contains("hole99"))
            {

                var grandChildMeshFilter = grandChild.gameObject.GetComponent<MeshFilter>();
                // The hole99 deeprough mesh becomes the collider that MoveCenterPos(MeshCollider)
                // frames.
                courseMesh = grandChild.gameObject.GetOrAddComponent<MeshCollider>();

                courseMesh.sharedMesh = grandChildMeshFilter.sharedMesh;
                _camTR.position = new Vector3(_camTR.position.x, courseMesh.bounds.center.y + 200, _camTR.position.z);
            }
            else if (grandChildName.Contains("greenfringe"))
            {
                var meshRenderer = grandChild.gameObject.GetComponent<MeshRenderer>();
                // Renderer.material gives each renderer its own instance, so
                // CourseDirectionSetting changes only this hole's renderers.
                greenFringes.Add(meshRenderer.material);
            }
            else if (grandChildName.Contains("fairway"))
            {
                var meshRenderer = grandChild.gameObject.GetComponent<MeshRenderer>();
                fairways.Add(meshRenderer.material);
            }
            else if (grandChildName.Contains("semirough"))
            {
                var meshRenderer = grandChild.gameObject.GetComponent<MeshRenderer>();
                rough.Add(meshRenderer.material);
            }
        }

        IVGameAsset3DController.CourseDirectionSetting(holeAsset.Info.transform, fairways.ToArray(), greenFringes.ToArray(), rough.ToArray());
    }

    private void TreeSetting(IVGame3DCourse game3dCourse)
    {
        IVTree3DManager.SetMinimapTree(game3dCourse.VSP, TreeIds, _cam, _background.Sun, _background.TerrainFoliage.gameObject);
    }

    /// <summary>
    /// Preview path for Show: waits like MoveAndCapture, sets up only the first loaded hole, then
    /// frames its course or its green.
    /// </summary>
    private IEnumerator MoveCenterPos(bool isGreen)
    {
        while (true)
        {
            if (_state == AssetState.ASSET_LOADED) break;
            else if (_state == AssetState.FAIL) yield break;

            yield return null;
        }

        Transform green = null;
        MeshCollider courseMesh = null;

        CourseSetting(_courses[0], _holeAssets[0], ref green, ref courseMesh);

        if (!isGreen)
            MoveCenterPos(courseMesh, _cam);
        else
            MoveCenterPos(green, _cam);
    }

    /// <summary>
    /// Probes the mesh along both diagonals with GetMeshVec, keeps the probe with the longer span,
    /// centers the camera there and sizes the view from that span.
    /// </summary>
    public static void MoveCenterPos(MeshCollider courseMesh, Camera cam)
    {
        var camTR = cam.transform;

        Vector3 courseCenter;

        float centerX;
        float centerY;

        float maxMag;
        Vector2 maxMagPos;
        int dir;
        maxMagPos = GetMeshVec(courseMesh, new Vector2(500, 500), out maxMag);

        Vector2 minMagPos;
        float minMag;
        minMagPos = GetMeshVec(courseMesh, new Vector2(-500, 500), out minMag);

        if (maxMag > minMag)
        {
            maxMag = maxMag;
            courseCenter = maxMagPos;
        }
        else
        {
            maxMag = minMag;
            courseCenter = minMagPos;
        }

        centerX = (courseCenter.x);
        centerY = (courseCenter.y); ;
        // Example: span 400 gives 400/√2 ≈ 282.8, then /50 ≈ 5.66, rounded to 6, so the size is
        // 6*50+50 = 350, a view 700 units tall.
        dir = Mathf.RoundToInt(Mathf.Sqrt(maxMag * maxMag / 2) / 50) * 50 + 50;

        camTR.position = new Vector3(centerX, camTR.position.y, centerY);
        cam.orthographicSize = dir;
    }

    /// <summary>
    /// Centers on the XZ middle of the green collider's bounds at a fixed orthographic size of 100,
    /// with the collider enabled before its bounds are read.
    /// </summary>
    public static void MoveCenterPos(Transform green, Camera cam)
    {
        Transform camTR = cam.transform;

        MeshCollider greenMC = green.GetComponent<MeshCollider>();
        greenMC.enabled = true;

        float centerX;
        float centerY;
        int dir;

        var max = greenMC.bounds.max;
        var min = greenMC.bounds.min;
        centerX = (max.x + min.x) / 2;
        centerY = (max.z + min.z) / 2;
        dir = 100;

        camTR.position = new Vector3(centerX, camTR.position.y, centerY);
        cam.orthographicSize = dir;
    }

    /// <summary>
    /// From the collider's bounds center in XZ, keeps the vertex nearest center + offset and the
    /// one nearest center - offset, skipping vertices more than 300 away; dist is the gap between
    /// the two.
    /// </summary>
    private static Vector2 GetMeshVec(MeshCollider meshCol, Vector2 offset, out float dist)
    {
        var meshRenderer = meshCol.GetComponent<MeshRenderer>();

        var edgePos = new Vector2(meshCol.bounds.center.x, meshCol.bounds.center.z);
        var plusWordPos = edgePos + offset;
        var minusWordPos = edgePos - offset;
        var plusWordEdgePos = edgePos;
        var minusWordEdgePos = edgePos;

        float maxX = edgePos.x;
        float minX = edgePos.x;

        meshRenderer.enabled = true;

        var vertices = meshCol.sharedMesh.vertices;

        for (int i = 0; i < vertices.Length; i++)
        {
            var p = new Vector2(vertices[i].x, vertices[i].z);

            if (Vector2.Distance(p, edgePos) > 300) continue;

            // Example: center (0,0) and offset (500,500) aim at (500,500) and (-500,-500); a
            // vertex that moves the plus end is not tested against the minus end.
            if (Vector2.Distance(p, plusWordPos) < Vector2.Distance(plusWordEdgePos, plusWordPos))
            {
                plusWordEdgePos = p;
            }
            else if (Vector2.Distance(p, minusWordPos) < Vector2.Distance(minusWordEdgePos, minusWordPos))
            {
                minusWordEdgePos = p;
            }

            if (p.x < minX)
            {
                minX = p.x;
            }
            else if (p.x > maxX)
            {
                maxX = p.x;
            }
        }

        // The returned point is the midpoint of the two ends, with x replaced by the middle of the
        // x range seen.
        edgePos = (plusWordEdgePos + minusWordEdgePos) / 2;
        edgePos.x = (maxX + minX) / 2;

        dist = Vector2.Distance(plusWordEdgePos, minusWordEdgePos);

        return edgePos;
    }

    /// <summary>
    /// Copies the bottom-left width×height pixels of the current render target into a new texture
    /// that the caller must destroy.
    /// </summary>
    public static Texture2D ScreenShot(int width, int height)
    {
        Texture2D result = new Texture2D(width, height);

        result.ReadPixels(new Rect(0, 0, width, height), 0, 0);
        result.Apply();

        return result;
    }

    /// <summary>
    /// Creates MAIN_PATH when missing and overwrites any file with the same name.
    /// </summary>
    public static void SaveTextureToPng(Texture2D texture, string fileName)
    {
        if (!System.IO.Directory.Exists(MAIN_PATH))
            System.IO.Directory.CreateDirectory(MAIN_PATH);

        byte[] bytes = texture.EncodeToPNG();
        System.IO.File.WriteAllBytes(MAIN_PATH + '/' + fileName + ".png", bytes);
    }
}
