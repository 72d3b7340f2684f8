/*
 * Shows one of a ring of up to 36 panorama images, one every 10 degrees around a point, and turns
 * the view one degree at a time. LoadImage finds the neighbouring steps on disk, reads them and
 * starts SetPanel. SetPanel unpacks and decompresses each read image, then SetImage decodes,
 * uploads and binds only the current one and pushes camera matrices to global shader values.
 * RotatePanel reuses the prepared textures and switches image when the direction enters another
 * 10-degree step. Init must run first, and _manager.Loaded is false while a load or turn runs.
 */
using System.Globalization;
using Cysharp.Threading.Tasks;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public class IV360Viewer : MonoBehaviour
{
    [SerializeField]
    private Camera _mainCam;



    /// <summary>
    /// One texture slot per 10-degree step, so index i holds the image taken at i*10 degrees; the
    /// same objects are reset and refilled on every load.
    /// </summary>
    private readonly IV360Texture[] _textures = new IV360Texture[36];
    private readonly int _colorWidth = 2048;
    private readonly int _colorHeight = 1024;
    private readonly int _depthWidth = 672;
    private readonly int _depthHeight = 340;



    private Renderer _renderer;
    private IVImage25DManager _manager;
    private bool[] _load;
    /// <summary>
    /// View yaw in whole degrees; RotatePanel wraps it into 0..359.
    /// </summary>
    private int _targetDirection;
    /// <summary>
    /// Difference between the current image's own angle and _targetDirection, passed to shaders as
    /// the w of _IVBasePosNRotY.
    /// </summary>
    private int _rotationY;
    /// <summary>
    /// Index into _textures of the image being shown.
    /// </summary>
    private int _current;


    private bool AstcFormatSupport => _manager.AstcFormatSupport;
    private bool DepthFormatSupport => _manager.DepthFormatSupport;






    /// <summary>
    /// Builds all 36 slots up front with the fixed color and depth sizes and the manager's format
    /// flags; must run before LoadImage, because AstcFormatSupport and DepthFormatSupport read
    /// _manager.
    /// </summary>
    public void Init(IVImage25DManager manager)
    {
        _renderer = GetComponent<MeshRenderer>();
        _manager = manager;


        for (int i = 0; i < 36; i++)
        {
            _textures[i] = new IV360Texture(_colorWidth, _colorHeight, _depthWidth, _depthHeight, AstcFormatSupport, DepthFormatSupport, (int)_manager.ASTC_DEC_SUPPORT);
        }
    }


    public void LoadImage(string filePath)
    {
        // Cleared on each load so flags from an earlier set of files do not carry over.
        _load = new bool[36];


        //올바른 경로인지 확인
        foreach (var texture in _textures)
            texture.Reset();

        // On a missing file the textures stay reset and nothing is started.
        if (!File.Exists(filePath))
        {
            Debug.LogError($"Invalid Path\n{filePath}");
            return;
        }


        //Center Degree 얻기
        string fileName = Path.GetFileNameWithoutExtension(filePath);
        string[] split = fileName.Split('_');
        // Names need at least seven underscore-separated fields; the seventh holds the capture
        // angle in degrees.
        if (split.Length < 7)
        {
            Debug.LogError($"Invalid FileName\n{fileName}");
            return;
        }

        // Invariant culture keeps parsing the same under any device locale; a non-numeric field
        // throws here.
        float degree = float.Parse(split[6], CultureInfo.InvariantCulture);

        // Angle to the nearest 10-degree step, e.g. 120 and 123 both give index 12.
        _current = Mathf.RoundToInt(degree / 10f);
        _load[_current] = true;

        // Flags the unbroken run of neighbouring steps whose files exist on either side of
        // _current.
        FindAround(filePath);


        // The view starts 4 degrees past the image's own angle, e.g. index 12 gives 124, so
        // _rotationY is always -4 right after a load.
        _targetDirection = _current * 10 + 4;
        _rotationY = _current * 10 - _targetDirection;


        var buffers = new Dictionary<int, byte[]>();
        var directory = IVImage25DManager.GetValidDirectory(filePath);

        // Only flagged steps are read, with paths rebuilt by MakeFileName from the picked name and
        // each step's angle, including the step for _current.
        for (int i = 0; i < _load.Length; i++)
        {
            if (_load[i])
            {
                string newFilePath = MakeFileName(fileName, i * 10);
                string targetPath = directory + "/" + newFilePath;

                buffers[i] = File.ReadAllBytes(targetPath);
            }
        }

        // Decoding runs as a coroutine, so LoadImage returns before anything is displayed.
        StartCoroutine(SetPanel(buffers));
    }

    /// <summary>
    /// Turns the view by one degree; any switch to a neighbouring image happens in RotatePanel.
    /// </summary>
    public void RotateDirection(bool right)
    {
        int direction = _targetDirection;
        if (right)
            direction += 1;
        else
            direction -= 1;

        StartCoroutine(RotatePanel(direction));
    }

    public (Texture2D, Texture2D) GetTextures()
    {
        // Returns the pair for the image currently shown, whose state depends on how far SetPanel
        // has got.
        return (_textures[_current].ColorTexture, _textures[_current].DepthTexture);
    }





    /// <summary>
    /// Prepares every read step but binds only _current, so later turns inside the loaded arc skip
    /// unpacking and decompressing. An exception logs and ends the coroutine, leaving
    /// _manager.Loaded false.
    /// </summary>
    IEnumerator SetPanel(Dictionary<int, byte[]> buffers)
    {
        _manager.Loaded = false;
        //언패킹
        try
        {
            foreach (var pair in buffers)
            {
                _textures[pair.Key].SeparateImage(pair.Value);
            }
        }
        catch (Exception ex)
        {
            Debug.LogException(ex);
            yield break;
        }


        //디코딩X SAW로 디코딩
        try
        {
            foreach (var index in buffers.Keys)
            {
                _textures[index].Decompress(AstcFormatSupport);
            }
        }
        catch (Exception ex)
        {
            Debug.LogException(ex);
            yield break;
        }

        // The waits sit outside the try blocks because C# forbids yield return inside a try that
        // has a catch; each slot is polled until its state reads Decompressed.
        foreach (var index in buffers.Keys)
        {
            yield return new WaitUntil(() => _textures[index].State == IV360Texture.ImageState.Decompressed);
        }


        // Only the shown image goes through SetImage; the others stay decompressed until a turn
        // selects them.
        yield return SetImage(_textures[_current], _renderer, _targetDirection).ToCoroutine();

        _manager.Loaded = true;
    }
    IEnumerator RotatePanel(int targetDircetion)
    {
        _manager.Loaded = false;

        //보정
        targetDircetion = (targetDircetion + 360) % 360;

        // After the wrap into 0..359, index i covers directions i*10-4 to i*10+5: 125 gives 129/10
        // = 12 and 126 gives 13. The % 36 sends 356..359 to index 0, where rotationY becomes
        // -356..-359; elsewhere it stays in -5..4.
        int currentIndex = (targetDircetion + 4) / 10 % 36;
        int rotationY = currentIndex * 10 - targetDircetion;

        if (_current != currentIndex)
        {
            // A turn into a step whose file was not found is ignored: direction, index and
            // rotation keep their values, and Loaded is still set true.
            if (_load[currentIndex])
            {
                _targetDirection = targetDircetion;
                _rotationY = rotationY;
                _current = currentIndex;

                yield return SetImage(_textures[_current], _renderer, _targetDirection).ToCoroutine();
            }
        }
        else
        {
            _targetDirection = targetDircetion;
            _rotationY = rotationY;

            // Same image, so only the camera and shader values are refreshed, without decoding
            // again.
            UpdateBaseMatrixToShader(_manager.PlayerPosition, _targetDirection);
        }

        _manager.Loaded = true;
    }


    /// <summary>
    /// Decode and Load failures are only logged, so binding and shader setup still run after a
    /// failure.
    /// </summary>
    async UniTask SetImage(IV360Texture texture, Renderer renderer, int targetDirection)
    {
        //기타 디코딩
        try
        {
            await texture.Decode(AstcFormatSupport, DepthFormatSupport);
        }
        catch (Exception ex)
        {
            Debug.LogException(ex);
        }

        //Mipmap
        try
        {
            texture.Load(AstcFormatSupport, DepthFormatSupport);
        }
        catch (Exception ex)
        {
            Debug.LogException(ex);
        }

        //SetTexture(좌,우,상,하,앞,뒤)
        texture.SetTexture(renderer);

        //Shader에 Base PERP(A)행렬 and Base World(C) 셋팅   
        UpdateBaseMatrixToShader(_manager.PlayerPosition, targetDirection);
    }


    /// <summary>
    /// Each loop walks outward one step at a time, wrapping with Mathf.Repeat (e.g. forward from 35
    /// to 0), and stops at the first missing file; if every file exists the first loop flags all 36
    /// and the second only rechecks them.
    /// </summary>
    private void FindAround(string filePath)
    {
        string directory = IVImage25DManager.GetValidDirectory(filePath);
        string fileName = Path.GetFileNameWithoutExtension(filePath);

        for (int i = 1; i < _load.Length; i++)
        {
            var loadIndex = (int)Mathf.Repeat(_current + i, _load.Length);
            string newFileName = MakeFileName(fileName, loadIndex * 10);

            string newPath = directory + "/" + newFileName;

            if (!File.Exists(newPath))
                break;

            _load[loadIndex] = true;
        }

        for (int i = 1; i < _load.Length; i++)
        {
            var loadIndex = (int)Mathf.Repeat(_current - i, _load.Length);
            string newFileName = MakeFileName(fileName, loadIndex * 10);

            string newPath = directory + "/" + newFileName;

            if (!File.Exists(newPath))
                break;

            _load[loadIndex] = true;
        }
    }

    /// <summary>
    /// Keeps the first six fields and appends the given angle and a fixed _m.astc ending, e.g.
    /// a_b_c_d_e_f_120_x with 130 gives a_b_c_d_e_f_130_m.astc; fields after the sixth are dropped.
    /// Returns null for names with fewer than seven fields.
    /// </summary>
    private string MakeFileName(string fileName, int degree)
    {
        string[] split = fileName.Split('_');
        if (split.Length < 7)
            return null;

        
        string pre = "";
        for (int i = 0; i < 6; i++)
            pre += split[i] + "_";


        pre = $"{pre}{degree}_m.astc";

        return pre;
    }


    /// <summary>
    /// Places the camera 4 units behind the player along the yaw and 1.7 up, pitched down 5
    /// degrees, keeping its roll: dir 0 gives offset (0, 1.7, -4) and dir 90 gives (-4, 1.7, 0).
    /// </summary>
    private void Set360CameraPos(int dir)
    {
        var x = Mathf.Sin(dir * Mathf.Deg2Rad) * -4f;
        var z = Mathf.Cos(dir * Mathf.Deg2Rad) * -4f;
        
        _mainCam.transform.localPosition = _manager.PlayerPosition;
        _mainCam.transform.localPosition += new Vector3(x, 1.7f, z);

        _mainCam.transform.localEulerAngles = new Vector3(5, dir, _mainCam.transform.localEulerAngles.z);
    }

    private void UpdateBaseMatrixToShader(Vector3 imageCenterPos, int targetDirection)
    {
        //Ball 공간에서 vertex가 있다고 가정하고 쉐이더를 작성하였기에 ImageCenterPos과 Ball 중심과의 차이만큼을 MVP 행렬 연산시에 빼줌
        //Matrix 균등 좌표
        Vector3 basePos = imageCenterPos + Vector3.up * IVGlobalConstants.IV_BALL_RADIUS;
        Vector4 firstPos = new Vector4(basePos.x, basePos.y, basePos.z, 1);
        Shader.SetGlobalVector("_IVBallPos", firstPos);


        // Packs the _rotationY field, not an argument, so callers must set it before calling.
        Vector4 basePosNRotY = new Vector4(imageCenterPos.x, imageCenterPos.y, imageCenterPos.z, _rotationY);
        Shader.SetGlobalVector("_IVBasePosNRotY", basePosNRotY);


        //Pano Dir
        Shader.SetGlobalFloat("_IVDirY", targetDirection);

        // The camera is moved before its world-to-camera and camera-to-world matrices are read
        // below, and it stays there afterwards.
        Set360CameraPos(targetDirection);

        //Caclualte PERP(A) Matrix
        var backupFOV = _mainCam.fieldOfView;
        var backupAspect = _mainCam.aspect;

        var width = 2688f;
        var height = 1360f;
        var fov = 60f;

        // About 1.976; with fov 60 the tangent is about 0.577, so near 0.3 gives top about 0.173
        // and right about 0.342.
        var aspect = width / height;

        _mainCam.fieldOfView = fov;
        _mainCam.aspect = aspect;

        var near = _mainCam.nearClipPlane;
        var far = _mainCam.farClipPlane;

        var tan = Mathf.Tan(fov / 2 * Mathf.Deg2Rad);
        var top = tan * near;
        var bottom = -top;

        var right = top * aspect;
        var left = -right;

        // The frustum is symmetric, so the off-centre terms come out zero.
        var basePERP = PerspectiveOffCenter(left, right, bottom, top, near, far);
        var basePERPInv = basePERP.inverse;

        var baseWorldToCamera = _mainCam.worldToCameraMatrix;
        var baseCameraToWorld = _mainCam.cameraToWorldMatrix;

        //Shader
        Shader.SetGlobalMatrix("_IVBaseCamProj", basePERP);
        Shader.SetGlobalMatrix("_IVBaseCamInvProj", basePERPInv);
        Shader.SetGlobalMatrix("_IVBaseWorldToCamera", baseWorldToCamera);
        Shader.SetGlobalMatrix("_IVBaseCameraToWorld", baseCameraToWorld);

        _mainCam.fieldOfView = backupFOV;
        _mainCam.aspect = backupAspect;
    }

    /// <summary>
    /// Builds a right-handed OpenGL-style projection that maps view depth -near..-far to clip
    /// -1..1, with row 3 copying -z into w for the perspective divide.
    /// </summary>
    private Matrix4x4 PerspectiveOffCenter(float left, float right, float bottom, float top, float near, float far)
    {
        var _2n = 2 * near;
        var rl = right - left;
        var tb = top - bottom;
        var fn = far - near;

        var m00 = _2n / rl;
        var m05 = 0f;
        var m02 = (right + left) / rl;
        var m09 = 0f;

        var m11 = _2n / tb;
        var m12 = (top + bottom) / tb;
        var m15 = 0f;

        var m22 = -(far + near) / fn;
        var m23 = -(2 * far * near) / fn;

        var m32 = -1f;
        var m35 = 0f;

        Matrix4x4 m = new Matrix4x4()
        {
            [0, 0] = m00,
            [0, 1] = m05,
            [0, 2] = m02,
            [0, 3] = m09,

            [1, 0] = 0,
            [1, 1] = m11,
            [1, 2] = m12,
            [1, 3] = m15,

            [2, 0] = 0,
            [2, 1] = 0,
            [2, 2] = m22,
            [2, 3] = m23,

            [3, 0] = 0,
            [3, 1] = 0,
            [3, 2] = m32,
            [3, 3] = m35
        };

        return m;
    }
}
