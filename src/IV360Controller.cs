#define IV_DEBUG_ON

using System.Collections;
using BestHTTP;
using Cysharp.Threading.Tasks;
using UnityEngine;

public class IV360Controller : MonoBehaviour
{
    [Header("360 Panel")]
    [SerializeField] protected GameObject _panel;
    [SerializeField] protected Camera _shotCam;

    private Renderer _renderer;

    private readonly IV360Texture[] _textures = new IV360Texture[36];
    private readonly int _colorWidth = 2048;
    private readonly int _colorHeight = 1024;
    private readonly int _depthWidth = 672;
    private readonly int _depthHeight = 340;

    private string _shotURL = string.Empty;

    private IVHTTPRequest _request;

    private bool _depthFormatSupport;
    private bool _astcFormatSupport;

    private int _current;
    private int _rotY;

    public bool SetDone { get; private set; }

    protected void Awake()
    {
        if (SystemInfo.SupportsTextureFormat(TextureFormat.R16))
        {
            _depthFormatSupport = true;
        }

        if (SystemInfo.SupportsTextureFormat(TextureFormat.ASTC_10x10))
        {
            _astcFormatSupport = true;
        }

        long preMemory, postMemory;

        preMemory = System.GC.GetTotalMemory(true);

        for (int i = 0; i < 36; i++)
        {
            _textures[i] = new IV360Texture(_colorWidth, _colorHeight, _depthWidth, _depthHeight, _astcFormatSupport, _depthFormatSupport, (int)IVCompatibilityManager.ASTC_DEC_SUPPORT);
        }

        postMemory = System.GC.GetTotalMemory(true);

        Debug.Log($"360 Texture memory size : {postMemory - preMemory}bytes");

        if (_panel != null)
        {
            _renderer = _panel.GetComponent<MeshRenderer>();
        }
    }

    public IEnumerator SetupImage(string nextShotURL, Vector3 imageCenterPos, int targetDirection)
    {
        SetDone = false;
        for (int i = 0; i < _textures.Length; i++)
        {
            _textures[i].Reset();
        }

        _shotURL = nextShotURL;

        targetDirection = ((targetDirection % 360) + 360) % 360;
        int index = (((targetDirection + 4) / 10) % 36);
        int targetDegree = index * 10;

        _current = index;

        _rotY = targetDegree - targetDirection;

        string url = nextShotURL + targetDegree + "_m.astc";

        yield return GetImage(url, imageCenterPos, _textures[index]).ToCoroutine();

        yield return new WaitUntil(() => _textures[index].State >= IV360Texture.ImageState.Decoded);

        yield return SetImage(_textures[index], _renderer, targetDirection).ToCoroutine();

        _renderer.gameObject.SetActive(true);
        SetDone = true;

        int firstPreIndex = (index + 35) % 36;
        int secondPreIndex = (index + 1) % 36;

        string firstPreUrl = nextShotURL + (firstPreIndex * 10) + "_m.astc";
        string secondPreUrl = nextShotURL + (secondPreIndex * 10) + "_m.astc";

        GetImage(firstPreUrl, imageCenterPos, _textures[firstPreIndex], true).Forget();
        GetImage(secondPreUrl, imageCenterPos, _textures[secondPreIndex], true).Forget();
    }

    public void Hide()
    {
        _renderer.gameObject.SetActive(false);
    }

    public IEnumerator Rotate(int targetDirection)
    {
        targetDirection = (targetDirection + 360) % 360;
        int next = ((targetDirection + 4) / 10) % 36;

        int targetDegree = next * 10;

        _rotY = targetDegree - targetDirection;

        if (_current != next)
        {
            if (_textures[next].GetDone)
            {
                yield return SetImage(_textures[next], _renderer, targetDirection).ToCoroutine();
            }
            else
            {
                Debug.Log("360 Image is not ready to rotate");

                if (_textures[next].State == IV360Texture.ImageState.Null || _textures[next].State == IV360Texture.ImageState.Error)
                {
                    string url = _shotURL + targetDegree + "_m.astc";
                    yield return GetImage(url, _textures[_current].ImageCenterPos, _textures[next]).ToCoroutine();
                    yield return SetImage(_textures[next], _renderer, targetDirection).ToCoroutine();
                }
                else
                {
                    yield return new WaitUntil(() => _textures[next].GetDone);
                    yield return SetImage(_textures[next], _renderer, targetDirection).ToCoroutine();
                }
            }

            if (_current > next)
            {
                int preIndex = (next + 35) % 36;
                if (!_textures[preIndex].GetDone)
                {
                    string url = _shotURL + (preIndex * 10) + "_m.astc";
                    GetImage(url, _textures[_current].ImageCenterPos, _textures[preIndex], true).Forget();
                }
            }
            else
            {
                int postIndex = (next + 37) % 36;
                if (!_textures[postIndex].GetDone)
                {
                    string url = _shotURL + (postIndex * 10) + "_m.astc";
                    GetImage(url, _textures[_current].ImageCenterPos, _textures[postIndex], true).Forget();
                }
            }
            _current = next;
        }
        else
        {
            UpdateBaseMatrixToShader(_textures[_current].ImageCenterPos, targetDirection);
        }
    }

    protected async UniTask GetImage(string url, Vector3 ballPos, IV360Texture texture, bool ignoreError = false)
    {
        try
        {
            byte[] data = await Download(url);
            texture.SeparateImage(data);
        }
        catch (IVException ex)
        {
            if (!ignoreError)
            {
                SingletonMonoBehaviour<IVErrorManager>.Instance.RaiseError(ex, new IVRetryCallback(() => GetImage(url, ballPos, texture).Forget(), IVRetryCallback.QuitType.GoToMain));
            }

            return;
        }

        try
        {
            await texture.Decompress(_astcFormatSupport);
        }
        catch (System.Exception e)
        {
            Debug.LogException(e);
            return;
        }

        try
        {
            await texture.Decode(_astcFormatSupport, _depthFormatSupport);
        }
        catch (System.Exception e)
        {
            Debug.LogException(e);
            return;
        }

        texture.ImageCenterPos = ballPos;
    }

    protected async UniTask SetImage(IV360Texture texture, Renderer renderer, int targetDirection)
    {
        await UniTask.WaitUntil(() => texture.State >= IV360Texture.ImageState.Decompressed);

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

        texture.SetTexture(renderer);

        UpdateBaseMatrixToShader(texture.ImageCenterPos, targetDirection);
    }

    protected async UniTask<byte[]> Download(string url, bool disableCaching = true)
    {
#if IV_DEBUG_ON
        Debug.Log("[##] Request Image (" + System.DateTime.Now.ToString("hh-mm-ss-fff") + "): " + url);
#endif
        _request = new IVHTTPRequest(url);
        _request.SetHeader("Cache-Control", "no-store");

        IVHTTPRequest.Response response = await _request.GetHTTPResponseAsync();
        if (response.IsSuccess)
        {
            return response.Data;
        }
        else
        {
            throw new IVException(response.errorType, IVErrorWork.ImageDownload360, response.request.Exception);
        }
    }

    protected void CancleDownload()
    {
        if (_request == null)
        {
            return;
        }

        if (_request.State == HTTPRequestStates.Finished)
        {
            return;
        }
#if IV_DEBUG_ON
        Debug.Log($"[##] Cancel Requeset Image ({System.DateTime.Now.ToString("hh-mm-ss-fff")}) : {_request.url}");
#endif
        _request.Abort();
    }

    //https://answers.unity.com/questions/361275/cant-convert-matrix4x4-perspectiveoffcenter-to-ge.html
    //float right → the coordinate of right edge of the camera
    //float left → the coordinate of the left edge
    //float bottom → the coordinate of the bottom edge
    //float top → the coordinate of the top edge
    //float near → the distance of the near clipping plane from the center of the camera
    //float far → the distance of the far clipping plane from the center of the camera

    private Matrix4x4 PerspectiveOffCenter(float left, float right, float bottom, float top, float near, float far)
    {
        float x = 2.0f * near / (right - left);
        float y = 2.0f * near / (top - bottom);
        float a = (right + left) / (right - left);
        float b = (top + bottom) / (top - bottom);
        float c = -(far + near) / (far - near);
        float d = -(2.0f * far * near) / (far - near);
        float e = -1.0f;

        Matrix4x4 m = new Matrix4x4();
        m[0, 0] = x;
        m[0, 1] = 0f;
        m[0, 2] = a;
        m[0, 3] = 0f;
        m[1, 0] = 0f;
        m[1, 1] = y;
        m[1, 2] = b;
        m[1, 3] = 0f;
        m[2, 0] = 0f;
        m[2, 1] = 0f;
        m[2, 2] = c;
        m[2, 3] = d;
        m[3, 0] = 0f;
        m[3, 1] = 0f;
        m[3, 2] = e;
        m[3, 3] = 0f;
        return m;
    }

    //360 이미지의 돔에서 플레이어의 위치를 계산해서 보내줌.
    //돔과 플레이어의 시야의 일치는 이 부분에서 수학을 잘 활용해서 처리해 냈다고 보시면 됩니다.
    //신경쓰지 마세요...
    public void UpdateBaseMatrixToShader(Vector3 imageCenterPos, int targetDirection)
    {
        Vector3 pos = imageCenterPos + Vector3.up * IVGlobalConstants.IV_BALL_RADIUS;
        Vector4 ballPos = new Vector4(pos.x, pos.y, pos.z, 1f);
        Shader.SetGlobalVector("_IVBallPos", ballPos);

        Vector4 shaderBase = new Vector4(imageCenterPos.x, imageCenterPos.y, imageCenterPos.z, _rotY);
        Shader.SetGlobalVector("_IVBasePosNRotY", shaderBase);

        Shader.SetGlobalFloat("_IVDirY", targetDirection);

        Set360CameraPos(targetDirection);

        float prevFOV = _shotCam.fieldOfView;
        float prevAspect = _shotCam.aspect;

        float shotWidth = 2688f;
        float shotHeight = 1360f;

        float FOV = 60f;
        float aspect = shotWidth / shotHeight;

        _shotCam.fieldOfView = FOV;
        _shotCam.aspect = aspect;

        float nearClipPlane = _shotCam.nearClipPlane;
        float farClipPlane = _shotCam.farClipPlane;

        float n = Mathf.Tan(Mathf.Deg2Rad * (FOV / 2)) * nearClipPlane;
        float bottom = -n;
        float top = n;

        float right = top * aspect;
        float left = -right;
        Matrix4x4 proj = PerspectiveOffCenter(left, right, bottom, top, nearClipPlane, farClipPlane);
        Matrix4x4 invProj = proj.inverse;


        Matrix4x4 normalWorldToCamera = _shotCam.worldToCameraMatrix;
        Matrix4x4 normalCameraToWorld = _shotCam.cameraToWorldMatrix;

        Shader.SetGlobalMatrix("_IVBaseCamProj", proj);
        Shader.SetGlobalMatrix("_IVBaseCamInvProj", invProj);
        Shader.SetGlobalMatrix("_IVBaseWorldToCamera", normalWorldToCamera);
        Shader.SetGlobalMatrix("_IVBaseCameraToWorld", normalCameraToWorld);

        _shotCam.fieldOfView = prevFOV;
        _shotCam.aspect = prevAspect;
    }

    private void Set360CameraPos(int dir)
    {
        Set360CameraPos(_shotCam, dir);
    }

    public static void Set360CameraPos(Camera shotcam, int dir)
    {
        float x = Mathf.Sin(dir * Mathf.Deg2Rad) * -4;
        float z = Mathf.Cos(dir * Mathf.Deg2Rad) * -4;

        shotcam.transform.localPosition = IVGameData.BallStartPosition;
        shotcam.transform.localPosition += new Vector3(x, 1.7f, z);

        shotcam.transform.localEulerAngles = new Vector3(5f, dir, shotcam.transform.localEulerAngles.z);
    }
}
