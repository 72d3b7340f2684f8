/*
 * Shows cubemap images on up to three cube objects (shot, bound and an optional DGC cube), each
 * made of six child faces. A setup coroutine takes a texture slot and fetches the image as two
 * halves, from Addressables or over HTTP. It joins the halves and hands them to the texture to
 * split into faces and decompress. SetImage then waits on the texture's State, decodes it, uploads
 * it and assigns it to that cube's face renderers. Shot and bound setups share two texture slots
 * used in turn, while the DGC cube has its own slot. The Done flags rise when a setup finishes and
 * are cleared by the ShotDone event.
 */
using System.Collections;
using Cysharp.Threading.Tasks;
using UnityEngine;
using UnityEngine.Events;

public class IVCubemapController : MonoBehaviour
{
    [Header("Cubemap")]
    [SerializeField] protected GameObject _shotCube;
    [SerializeField] protected GameObject _boundCube;
    [SerializeField] protected GameObject _DGCCube;
    [SerializeField] protected bool _useDGC;

    /// <summary>
    /// Index i in each renderer array is child i of its cube and receives face i of a texture in
    /// SetTexture.
    /// </summary>
    private Renderer[] _shotCubeRenderers = new Renderer[6];
    private Renderer[] _boundCubeRenderers = new Renderer[6];
    private Renderer[] _DGCCubeRenderers = new Renderer[6];

    /// <summary>
    /// Slot the next shot or bound setup will fill. It flips 0, 1, 0, 1, so a shot load into slot 0
    /// followed by a bound load into slot 1 leaves the shot's buffers untouched.
    /// </summary>
    private int _current = 0;
    private readonly IVCubemapTexture[] _textures = new IVCubemapTexture[2];

    /// <summary>
    /// Created only when _useDGC is set in Awake, so the DGC paths must not run without it.
    /// </summary>
    private IVCubemapTexture _DGCtexture;
    private readonly int _colorWidth = 2048;
    private readonly int _colorHeight = 1536;
    private readonly int _depthWidth = 512;
    private readonly int _depthHeight = 512;

    /// <summary>
    /// SetDGC waits for this task to report Succeeded before it copies the DGC image onto the bound
    /// cube.
    /// </summary>
    private UniTask getDGCTask = new UniTask();

    /// <summary>
    /// Holds only the request most recently created by Download, which is what CancleDownload acts
    /// on.
    /// </summary>
    private IVHTTPRequest _request;

    private bool _depthFormatSupport;
    private bool _astcFormatSupport;

    public bool SetShotCubeDone { get; private set; }
    public bool SetBoundCubeDone { get; private set; }
    public bool SetDGCCubeDone { get; private set; }

    public Vector3 ShotCubePosition => _shotCube.transform.position;
    public Vector3 BoundCubePosition => _boundCube.transform.position;
    public Vector3 DGCCubePosition => _DGCCube.transform.position;

    protected void Awake()
    {
        // Without R16 support, Decode expands each 16-bit depth face into RGB24 bytes before
        // upload.
        if (SystemInfo.SupportsTextureFormat(TextureFormat.R16))
        {
            _depthFormatSupport = true;
        }

        // Without ASTC support, Decode turns the compressed color faces into RGBA32 on the CPU.
        if (SystemInfo.SupportsTextureFormat(TextureFormat.ASTC_10x10))
        {
            _astcFormatSupport = true;
        }

        _textures[0] = new IVCubemapTexture(_colorWidth, _colorHeight, _depthWidth, _depthHeight, _astcFormatSupport, _depthFormatSupport, (int)IVCompatibilityManager.ASTC_DEC_SUPPORT);
        _textures[1] = new IVCubemapTexture(_colorWidth, _colorHeight, _depthWidth, _depthHeight, _astcFormatSupport, _depthFormatSupport, (int)IVCompatibilityManager.ASTC_DEC_SUPPORT);

        if (_useDGC)
        {
            _DGCtexture = new IVCubemapTexture(_colorWidth, _colorHeight, _depthWidth, _depthHeight, _astcFormatSupport, _depthFormatSupport, (int)IVCompatibilityManager.ASTC_DEC_SUPPORT);
        }

        // GetChild(i) needs at least six children under each cube. If either cube is unassigned,
        // the renderer arrays stay empty.
        if (_shotCube != null && _boundCube != null)
        {
            for (int i = 0; i < 6; i++)
            {
                _shotCubeRenderers[i] = _shotCube.transform.GetChild(i).GetComponent<MeshRenderer>();
                _boundCubeRenderers[i] = _boundCube.transform.GetChild(i).GetComponent<MeshRenderer>();

                if (_useDGC && _DGCCube != null)
                {
                    _DGCCubeRenderers[i] = _DGCCube.transform.GetChild(i).GetComponent<MeshRenderer>();
                }
            }
        }

        // OnDestroy removes a new delegate for the same method and target, which compares equal to
        // this one.
        IVGameEvent.AddListener(IVGameEventEnum.ShotDone, new UnityAction(OnShotDone));
    }

    private void OnDestroy()
    {
        IVGameEvent.RemoveListener(IVGameEventEnum.ShotDone, new UnityAction(OnShotDone));
    }

    /// <summary>
    /// Runs the full load for the shot cube, then shows it alone at the given position and hides
    /// the bound and DGC cubes.
    /// </summary>
    public IEnumerator SetupShotCubemap(string url, Vector3 position, bool isAddressable = false)
    {
        SetShotCubeDone = false;

        // The slot advances before the url check, so a null url still consumes a slot.
        var texture = _textures[_current];
        _current = (++_current) % 2;
        texture.Reset();

        if (url == null)
        {
            Debug.LogError("SetupShotCubemap:: url is empty");
            yield break;
        }

        if (isAddressable)
        {
            yield return StartCoroutine(GetFromAddressable(url, texture));
        }
        else
        {
            // Download errors here raise the error manager's retry flow instead of marking the
            // texture Error.
            yield return GetImage(url, texture).ToCoroutine();
        }

        // Error sorts after Decompressed in ImageState, so this wait also ends when loading fails.
        yield return new WaitUntil(() => texture.State >= IVCubemapTexture.ImageState.Decompressed);
        yield return SetImage(texture, _shotCubeRenderers).ToCoroutine();

        _boundCube.gameObject.SetActive(false);
        if (_DGCCube)
        {
            _DGCCube.gameObject.SetActive(false);
        }
        _shotCube.gameObject.SetActive(true);
        _shotCube.transform.position = position;
        SetShotCubeDone = true;
    }

    /// <summary>
    /// Unlike the shot setup, this only moves the bound cube and leaves visibility to
    /// ToggleCubemap.
    /// </summary>
    public IEnumerator SetupBoundCubemap(string url, Vector3 position, bool isAddressable = false)
    {
        if (url == null)
        {
            Debug.LogError("SetupBoundCubemap:: url is empty");
            yield break;
        }

        SetBoundCubeDone = false;
        var texture = _textures[_current];
        _current = (++_current) % 2;
        texture.Reset();

        if (isAddressable)
        {
            yield return StartCoroutine(GetFromAddressable(url, texture));
        }
        else
        {
            // ignoreError is true, so a failed download marks the texture Error and ends the waits
            // below without showing a retry prompt.
            yield return GetImage(url, texture, true).ToCoroutine();
        }
        yield return new WaitUntil(() => texture.State >= IVCubemapTexture.ImageState.Decompressed);
        yield return SetImage(texture, _boundCubeRenderers).ToCoroutine();

        _boundCube.transform.position = position;
        SetBoundCubeDone = true;
    }

    public IEnumerator SetupDGCCubemap(string url, Vector3 position, bool isAddressable = false)
    {
        // Comparing the GameObject to false uses Unity's object check, which is true when it is
        // unassigned or destroyed.
        if (_useDGC == false || _DGCCube == false)
        {
            yield break;
        }

        if (url == null)
        {
            Debug.LogError("SetupDGCCubemap:: url is empty");
            yield break;
        }

        _DGCtexture.Reset();

        SetDGCCubeDone = false;
        if (isAddressable)
        {
            yield return StartCoroutine(GetFromAddressable(url, _DGCtexture));
        }
        else
        {
            yield return GetImage(url, _DGCtexture).ToCoroutine();
        }
        yield return new WaitUntil(() => _DGCtexture.State >= IVCubemapTexture.ImageState.Decompressed);

        yield return SetImage(_DGCtexture, _DGCCubeRenderers).ToCoroutine();

        _DGCCube.transform.position = position;
        SetDGCCubeDone = true;
    }

    /// <summary>
    /// Reads "&lt;url&gt;0.bytes" and "&lt;url&gt;1.bytes" as TextAssets; for url "cube_a" that is
    /// "cube_a0.bytes" and "cube_a1.bytes".
    /// </summary>
    public IEnumerator GetFromAddressable(string url, IVCubemapTexture texture)
    {
        string index0 = url + "0.bytes";
        string index1 = url + "1.bytes";

        byte[] firstData = null;
        byte[] secondData = null;

        // Retrying restarts this whole coroutine as a new coroutine, which loads both halves
        // again.
        var retryCallback = new IVRetryCallback(() => { StartCoroutine(GetFromAddressable(url, texture)); }, IVRetryCallback.QuitType.GoToMain);

        // Both loads start at once, and the WaitUntil below resumes only after both callbacks have
        // stored their bytes.
        StartCoroutine(SingletonMonoBehaviour<IVAddressableManager>.Instance.LoadAssetAsync<TextAsset>(index0, true, (result) =>
        {
            firstData = result.bytes;
        }, retryCallback));

        StartCoroutine(SingletonMonoBehaviour<IVAddressableManager>.Instance.LoadAssetAsync<TextAsset>(index1, true, (result) =>
        {
            secondData = result.bytes;
        }, retryCallback));

        yield return new WaitUntil(() => firstData != null && secondData != null);

        // Half 0 must come first, because SeparateImage reads its face table from the last 128
        // bytes of the joined buffer.
        byte[] data = new byte[firstData.Length + secondData.Length];
        System.Array.Copy(firstData, 0, data, 0, firstData.Length);
        System.Array.Copy(secondData, 0, data, firstData.Length, secondData.Length);

        try
        {
            texture.SeparateImage(data);
        }
        catch (System.Exception e)
        {
            Debug.LogException(e);
            texture.State = IVCubemapTexture.ImageState.Error;
            yield break;
        }

        try
        {
            // Decompress is not awaited here. Callers learn it finished by polling texture.State.
            texture.Decompress(_astcFormatSupport).Forget();
        }
        catch (System.Exception e)
        {
            Debug.LogException(e);
            yield break;
        }
    }

    /// <summary>
    /// Puts the DGC texture's faces onto the bound cube's renderers and moves the bound cube.
    /// _DGCtexture must already hold a loaded image.
    /// </summary>
    public async UniTask SetDGC(Vector3 position)
    {
        await UniTask.WaitUntil(() => getDGCTask.Status == UniTaskStatus.Succeeded);
        await SetImage(_DGCtexture, _boundCubeRenderers);

        _boundCube.transform.position = position;
    }

    #region Toggle cubemap
    public enum Cube
    {
        ShotCube,
        BoundCube,
        DGCCube
    }
    /// <summary>
    /// Activates exactly the named cube and deactivates the others. The DGC cube is touched only
    /// when _useDGC is set.
    /// </summary>
    public void ToggleCubemap(Cube activeCube)
    {
        _shotCube.gameObject.SetActive(activeCube == Cube.ShotCube);

        _boundCube.gameObject.SetActive(activeCube == Cube.BoundCube);

        if (_useDGC)
        {
            _DGCCube.gameObject.SetActive(activeCube == Cube.DGCCube);
        }
    }

    public void Hide()
    {
        _shotCube.gameObject.SetActive(false);
        _boundCube.gameObject.SetActive(false);
        if (_DGCCube)
        {
            _DGCCube.gameObject.SetActive(false);
        }
    }
    #endregion

    #region Get Image
    /// <summary>
    /// Removes every ".astc" from the url, then appends the half index; "dir/img.astc" becomes
    /// "dir/img0.astc" and "dir/img1.astc".
    /// </summary>
    protected async UniTask GetImage(string url, IVCubemapTexture texture, bool ignoreError = false)
    {
        var baseFileName = url.Replace(".astc", string.Empty);
        string index0 = baseFileName + "0.astc";
        string index1 = baseFileName + "1.astc";

        byte[] firstData = null;
        byte[] secondData = null;

        try
        {
            (firstData, secondData) = await UniTask.WhenAll(Download(index0), Download(index1));
        }
        catch (IVException e)
        {
            if (!ignoreError)
            {
                // The retry reruns GetImage with ignoreError false. Until then State stays Null,
                // so callers keep waiting.
                var retryCallback = new IVRetryCallback(() =>
                                    {
                                        GetImage(url, texture).Forget();
                                    }, IVRetryCallback.QuitType.GoToMain);

                SingletonMonoBehaviour<IVErrorManager>.Instance.RaiseError(e, retryCallback);
            }
            else
            {
                // No retry comes, so the callers' waits end on the error.
                texture.State = IVCubemapTexture.ImageState.Error;
            }
            return;
        }

        byte[] data = new byte[firstData.Length + secondData.Length];
        System.Array.Copy(firstData, 0, data, 0, firstData.Length);
        System.Array.Copy(secondData, 0, data, firstData.Length, secondData.Length);

        try
        {
            texture.SeparateImage(data);
        }
        catch (System.Exception e)
        {
            Debug.LogException(e);
            texture.State = IVCubemapTexture.ImageState.Error;
            return;
        }

        try
        {
            // Awaited here, unlike the Addressable path, so this method completes only after the
            // faces are decompressed.
            await texture.Decompress(_astcFormatSupport);
        }
        catch (System.Exception e)
        {
            Debug.LogException(e);
        }
    }

    /// <summary>
    /// Uploads a decompressed texture in three steps: Decode, then Load, then SetTexture. A failure
    /// in Decode or Load is only logged, and the renderers still receive whatever the textures
    /// hold.
    /// </summary>
    protected async UniTask SetImage(IVCubemapTexture texture, Renderer[] renderers)
    {
        await UniTask.WaitUntil(() => texture.State >= IVCubemapTexture.ImageState.Decompressed);
        // A failed image keeps the cube's last textures.
        if (texture.State == IVCubemapTexture.ImageState.Error)
            return;

        try
        {
            await texture.Decode(_astcFormatSupport, _depthFormatSupport);
        }
        catch (System.Exception e)
        {
            Debug.LogException(e);
        }

        try
        {
            texture.Load(_astcFormatSupport, _depthFormatSupport);
        }
        catch (System.Exception e)
        {
            Debug.LogException(e);
        }

        texture.SetTexture(renderers);
    }

    /// <summary>
    /// Returns the response body on success. On failure it throws IVException carrying the
    /// response's error type, which GetImage catches.
    /// </summary>
    protected async UniTask<byte[]> Download(string url, bool disableCaching = true)
    {
        Debug.Log("[##] Request Image (" + System.DateTime.Now.ToString("hh-mm-ss-fff") + "): " + url);
        _request = new IVHTTPRequest(url);
        // no-store asks that this response not be cached.
        _request.SetHeader("Cache-Control", "no-store");
        IVHTTPRequest.Response response = await _request.GetHTTPResponseAsync();
        if (response.IsSuccess)
        {
            return response.Data;
        }
        else
        {
            throw new IVException(response.errorType, IVErrorWork.ImageDownloadCubemap, response.request.Exception);
        }
    }

    /// <summary>
    /// Does nothing when no request exists or the last one has already Finished.
    /// </summary>
    protected void CancleDownload()
    {
        if (_request == null)
        {
            return;
        }
        if (_request.State == BestHTTP.HTTPRequestStates.Finished)
        {
            return;
        }
        Debug.Log("[##] Cancel Requeset Image (" + System.DateTime.Now.ToString("hh-mm-ss-fff") + ") : " + _request.url);
        _request.Abort();
    }
    #endregion

    /// <summary>
    /// Clears only the shot and bound flags; SetDGCCubeDone is left as it is.
    /// </summary>
    private void OnShotDone()
    {
        SetShotCubeDone = false;
        SetBoundCubeDone = false;
    }
}
