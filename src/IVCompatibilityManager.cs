/*
 * Runs three startup checks in a fixed order: Windows build number, CPU support for the native
 * ASTC decoder, and graphics API. Each check may show a popup and hold the coroutine on a shared
 * flag. The first two popups quit the application when answered, while the graphics popup clears
 * the flag and lets startup continue.
 */
using System.Collections;
using System.Runtime.InteropServices;
using UnityEngine;

public class IVCompatibilityManager : MonoBehaviour
{
    #region Engine
    public enum SupportASTCDecode
    {
        None,
        SupportAVX2,
        SupportSSE41,
    }

    [DllImport("astcdec_avx2.dll")]
    public static extern int is_supported_avx2();

    [DllImport("astcdec_avx2.dll")]
    public static extern int is_supported_sse41();

    public static SupportASTCDecode ASTC_DEC_SUPPORT { get; private set; }
    #endregion

    #region Field
    bool _isWaiting = false;
    WaitUntil _waitingUntil;
    #endregion

    #region Unity Callback
    void Awake()
    {
        // Built once and reused by every check; it completes immediately while _isWaiting is
        // false, so Awake must run before CheckCompatibility.
        _waitingUntil = new WaitUntil(() => _isWaiting == false);
    }
    #endregion

    #region Checker
    public IEnumerator CheckCompatibility()
    {
        yield return StartCoroutine(CheckWindowVersion());
        yield return StartCoroutine(CheckSupportASTCDecoding());
        yield return StartCoroutine(CheckGraphicsAPI());
    }
    #endregion

    #region Windows
    IEnumerator CheckWindowVersion()
    {
        if (Application.platform == RuntimePlatform.WindowsPlayer || Application.platform == RuntimePlatform.WindowsEditor)
        {
            int os_build_version = System.Environment.OSVersion.Version.Build;
            // Builds below this number get a popup whose callback quits the application, so the
            // wait below never ends on its own.
            if (os_build_version < 19041)
            {
                _isWaiting = true;
                IVPopupManager.CreatePopup<bool>("Popup/IVSimplePopup", (bool res) =>
                {
                    Application.Quit();
                }).GetComponent<IVSimplePopup>().Set("Alert.Windows.Version.NotSupport.Title", "Alert.Windows.Version.NotSupport.Description");
            }            
        }
        yield return _waitingUntil;
    }
    #endregion

    #region ASTC Decode Check
    IEnumerator CheckSupportASTCDecoding()
    {
        if (Application.platform == RuntimePlatform.WindowsPlayer || Application.platform == RuntimePlatform.WindowsEditor)
        {
            if (is_supported_sse41() == 1)
            {
                ASTC_DEC_SUPPORT = SupportASTCDecode.SupportSSE41;
            }

            // AVX2 is tested after SSE4.1 so that it wins when the CPU supports both.
            if (is_supported_avx2() == 1)
            {
                ASTC_DEC_SUPPORT = SupportASTCDecode.SupportAVX2;
            }
        }
        else
        {
            // Other platforms skip the native calls and are recorded as AVX2.
            ASTC_DEC_SUPPORT = SupportASTCDecode.SupportAVX2;
        }

        IVCrashReporter.SetMetaData(IVCrashReporter.MetaDataKey.ASTCDEC_Support, ASTC_DEC_SUPPORT.ToString());
        // None means neither native test returned 1; the popup then quits the application.
        if (ASTC_DEC_SUPPORT == SupportASTCDecode.None)
        {
            _isWaiting = true;
            IVPopupManager.CreatePopup<bool>("Popup/IVSimplePopup", (bool res) => 
            {
                Application.Quit();
            }).GetComponent<IVSimplePopup>().Set("Alert.ASTC.NotSupport.Title", "Alert.ASTC.NotSupport.Description");
        }
        yield return _waitingUntil;
    }
    #endregion

    #region Graphics API check
    IEnumerator CheckGraphicsAPI()
    {
        // Matches any device type whose name contains "Open", such as OpenGLCore or OpenGLES3. The
        // popup only informs the user, and closing it clears the flag.
        if (SystemInfo.graphicsDeviceType.ToString().Contains("Open"))
        {
            _isWaiting = true;
            IVPopupManager.CreatePopup<bool>("Popup/IVSimplePopup", (bool res) =>
            {
                _isWaiting = false;
            }).GetComponent<IVSimplePopup>().Set("Scene.Main.Header.Notification.Title", "Alert.Graphic.Description");
        }
        yield return _waitingUntil;
    }
    #endregion
}
