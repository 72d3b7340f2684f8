/*
 * Loads the nearpin3d prefab and, on Capture, frames its course and up to three greens with the
 * shared IVMinimapCapture helpers, saving one course shot and one shot per green. Capture samples
 * the screen size, which must match MiniMap_Resolution, sets Capturing and starts MoveAndCapture.
 * FindCourse locates the course mesh and the greens by name under GroundCourse.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;

public class IVMinimapNPCapture : MonoBehaviour
{
    public const string MAIN_PATH = "D:/MinimapCapture";

    public IVMinimapCapture.AssetState State => _state;
    /// <summary>
    /// Reuses IVMinimapCapture's enum; here only NONE, ASSET_LOADING, ASSET_LOADED and FAIL are
    /// set.
    /// </summary>
    private IVMinimapCapture.AssetState _state;

    private AsyncOperationHandle<GameObject> _assetHandle;

    public bool Capturing { get; private set; }
    public readonly Vector2Int MiniMap_Resolution = new Vector2Int(4096, 4096);
    /// <summary>
    /// Sampled when a capture is requested.
    /// </summary>
    private Vector2Int _resolution;
    private Camera _cam;
    private Transform _camTR;

    private void Awake()
    {
        _state = IVMinimapCapture.AssetState.NONE;
        Capturing = false;
    }

    private void Start()
    {
        IVGraphicQualitySetter.SetCustomQualityLevel();

        StartCoroutine(LoadAsset());

        _camTR = transform;
        _camTR.position = new Vector3(_camTR.position.x, 400, _camTR.position.z);
        _camTR.eulerAngles = new Vector3(90, 0, 0);

        _cam = GetComponent<Camera>();
        _cam.orthographic = true;
        _cam.orthographicSize = 300;
    }

    private IEnumerator LoadAsset()
    {
        _state = IVMinimapCapture.AssetState.ASSET_LOADING;

        _assetHandle = Addressables.LoadAssetAsync<GameObject>("nearpin3d");

        yield return _assetHandle;

        if (_assetHandle.Status == AsyncOperationStatus.Succeeded)
        {
            _state = IVMinimapCapture.AssetState.ASSET_LOADED;
            var obj = Instantiate(_assetHandle.Result);

            obj.name = _assetHandle.Result.name;
        }
        else
        {
            Debug.LogError($"Course Info Load Fail");

            _state = IVMinimapCapture.AssetState.FAIL;
        }
    }

    /// <summary>
    /// Each shot waits one second and then for end of frame, so ReadPixels sees the new framing
    /// fully rendered.
    /// </summary>
    private IEnumerator MoveAndCapture()
    {
        Transform[] greens = null;
        MeshCollider courseMesh = null;

        // Creating images of course 
        FindCourse(out courseMesh, out greens);
        IVMinimapCapture.MoveCenterPos(courseMesh, _cam);

        yield return IVYieldInstructionCache.WaitForSeconds(1);
        yield return new WaitForEndOfFrame();

        var tex = IVMinimapCapture.ScreenShot(_resolution.x, _resolution.y);
        var fileName =
            $"{"Nearpin3D_"}01_minimap_{_camTR.position.x}_{_camTR.position.z}_{_cam.orthographicSize}";

        IVMinimapCapture.SaveTextureToPng(tex, fileName);
        Destroy(tex);

        // Creating images of hole 
        for (int i = 0; i < greens.Length; i++)
        {
            IVMinimapCapture.MoveCenterPos(greens[i], _cam);

            yield return IVYieldInstructionCache.WaitForSeconds(1);
            yield return new WaitForEndOfFrame();

            var tex2 = IVMinimapCapture.ScreenShot(_resolution.x, _resolution.y);
            var fileName2 =
                $"{"Nearpin3D_"}{i + 1:00}_minimap_{_camTR.position.x}_{_camTR.position.z}_{_cam.orthographicSize}_c";

            IVMinimapCapture.SaveTextureToPng(tex2, fileName2);
            Destroy(tex2);
        }

        Capturing = false;

        Debug.Log("정상 종료");
    }

    private bool CheckResoultion()
    {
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

    public void Capture()
    {
        // Sampled only while idle, so a call made during a capture cannot replace the size in use;
        // CheckResoultion reads this value.
        if (!Capturing) _resolution = new Vector2Int(Screen.width, Screen.height);
        if (CheckResoultion() == false) return;
        if (Capturing) return;

        Capturing = true;
        StartCoroutine(MoveAndCapture());
    }

    private void FindCourse(out MeshCollider courseMesh, out Transform[] greens)
    {
        // Slot j holds the child whose name contains green{j+1}; a slot with no match stays null.
        greens = new Transform[3];
        courseMesh = null;

        // Visits every active transform under GroundCourse, including the root; the course mesh is
        // picked by exact name, and that match also sets camera height to 200 above its center.
        var golfCourseObj = GameObject.Find("GroundCourse");
        var childCount = golfCourseObj.GetComponentsInChildren<Transform>();
        for (int i = 0; i < childCount.Length; i++)
        {
            var child = childCount[i];
            var childName = child.name.ToLower();

            if (childName.Contains("green") && !childName.Contains("fringe"))
            {
                // Slots are tested in order and the first match wins, so a name containing green12
                // lands in slot 0.
                for(int j = 0; j < greens.Length; ++j)
                {
                    if (childName.Contains($"green{j + 1}"))
                    {
                        greens[j] = child; break;
                    }
                }
            }
            else if (child.name == "Spline__Hole01-path4387_Rough")
            {
                var childMeshFilter = child.GetComponent<MeshFilter>();
                courseMesh = child.gameObject.AddComponent<MeshCollider>();

                courseMesh.sharedMesh = childMeshFilter.sharedMesh;
                _camTR.position = new Vector3(_camTR.position.x, courseMesh.bounds.center.y + 200, _camTR.position.z);
            }
        }

        SetupTree();
    }

    private void SetupTree()
    {
    }
}
