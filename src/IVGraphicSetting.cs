/*
 * Shows a separate rendered view on its own canvas. Awake routes the render camera into a new
 * render texture shown by a RawImage. Start assigns per-renderer textures, places the camera and
 * cube, and publishes the camera's facing to shaders. The opener calls Set, which hides its main
 * canvas, and Close later restores it, returns UI focus and destroys this object.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class IVGraphicSetting : MonoBehaviour
{
    [SerializeField]
    private Camera _renderCamera;
    [SerializeField]
    private Canvas _canvas;
    [SerializeField]
    private RawImage _renderImage;
    [SerializeField, Space]
    private GameObject _renderCube;
    [SerializeField]
    private Renderer[] _renderers;
    [SerializeField]
    private Texture[] _colorTextures;
    [SerializeField]
    private Texture[] _depthTextures;

    [SerializeField, Space]
    private IVGraphicSettingAspectRatio _ratioSetting;

    private RenderTexture _renderTexture;
    private Action _onFinish;
    private GameObject _lastSelectedObject;

    void Awake()
    {
        // 1920x1080 target with a 16-bit depth buffer; it is created here and released in
        // OnDestroy.
        _renderTexture = new RenderTexture(1920 , 1080, 16);
        _renderTexture.Create();

        // If either reference is missing, the texture is still created but nothing renders into it
        // or displays it.
        if (_renderImage != null && _renderCamera != null)
        {
            _renderCamera.targetTexture = _renderTexture;
            _renderImage.texture = _renderTexture;
        }

        // Remembered so Close can hand UI focus back to whatever was selected before this view
        // opened.
        _lastSelectedObject = EventSystem.current.currentSelectedGameObject;
    }

    void Start()
    {
        // Index i pairs each renderer with the same slot in _colorTextures and _depthTextures, so
        // both arrays need at least as many entries as _renderers.
        for (int i = 0; i < _renderers.Length; i++)
        {
            _renderers[i].material.SetTexture("_MainTex", _colorTextures[i]);
            _renderers[i].material.SetTexture("_DepthTexture", _depthTextures[i]);
        }
        Vector3 pos = new Vector3(1062,42.18f,979.9f);
        Vector3 center = new Vector3(1117.25f, 0, 1192.85f);
        _renderCube.transform.position = pos;
        _renderCamera.transform.position = pos;
        _renderCamera.transform.LookAt(center);
        // Keeps only the yaw from LookAt, zeroing pitch and roll so the camera stays level while
        // still facing the center horizontally.
        _renderCamera.transform.localEulerAngles = new Vector3(0, _renderCamera.transform.localEulerAngles.y, 0);
        _renderCamera.gameObject.SetActive(true);
        _renderCube.gameObject.SetActive(true);
        _canvas.enabled = true;

        SingletonMonoBehaviour<IVHelper>.Instance.WaitFrameAct(1, () => {
            Vector3 forward = _renderCamera.transform.forward.normalized;
            Vector4 forward2;
            forward2.x = forward.x;
            forward2.y = forward.y;
            forward2.z = forward.z;
            // w = 0 marks the vector as a direction rather than a position.
            forward2.w = 0.0f;

            Shader.SetGlobalVector("_Camera_NVector", forward2);
        });
    }

    void OnDestroy()
    {
        if (_renderTexture != null)
        {
            _renderTexture.Release();
        }
    }

    public void Close()
    {
        // Null when Set was never called, in which case no canvas is re-enabled.
        _onFinish?.Invoke();
        EventSystem.current.SetSelectedGameObject(_lastSelectedObject);
        Destroy(gameObject);
    }

    public void Set(Canvas mainCanvas)
    {
        mainCanvas.enabled = false;
        _onFinish = () =>
        {
            mainCanvas.enabled = true;
        };
    }
}
