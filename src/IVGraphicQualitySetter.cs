using UnityEngine;

/// <summary>
/// Static helpers that switch quality level and screen resolution between a menu setup and the 3D
/// game view. The original screen size is captured once, and a device resolution is derived from
/// it.
/// </summary>
public static class IVGraphicQualitySetter
{
    public static Vector2Int DeviceResolution = Vector2Int.zero;
    /// <summary>
    /// Read from `Screen` when the class is first initialized, then reused by every restore.
    /// </summary>
    public static Vector2Int ORIGINAL_RESOLUTION = new Vector2Int(Screen.width, Screen.height);

    public const int RESOLUTION_WIDTH = 1920;
    public const int RESOLUTION_HEIGHT = 1080;

    public static void SetCustomQualityLevel()
    {
        int currentVsyncCount = QualitySettings.vSyncCount;
        // A quality level carries its own vSync count, so the current count is saved and put back.
        QualitySettings.SetQualityLevel(7);
        QualitySettings.vSyncCount = currentVsyncCount;
    }
    
    public static void SetOriginQualityLevel()
    {
        int currentVsyncCount = QualitySettings.vSyncCount;
        QualitySettings.SetQualityLevel(5);
        QualitySettings.vSyncCount = currentVsyncCount;

        Screen.SetResolution(ORIGINAL_RESOLUTION.x, ORIGINAL_RESOLUTION.y, Screen.fullScreenMode);
        IVUtil.SetCameraLetterBoxMenu(Camera.main, IVGameSettingManager.AspectRatio, ORIGINAL_RESOLUTION.x, ORIGINAL_RESOLUTION.y);
    }

    public static void SetOrginalResolution()
    {
        Screen.SetResolution(ORIGINAL_RESOLUTION.x, ORIGINAL_RESOLUTION.y, Screen.fullScreenMode);
    }

    public static void SetGame3DResolution()
    {
        Screen.SetResolution(RESOLUTION_WIDTH, RESOLUTION_HEIGHT, Screen.fullScreenMode);
    }
    
    public static void SetGame3DDeviceResolution()
    {
        // Computed once and reused by later calls.
        if(DeviceResolution == Vector2Int.zero)
        {
            DeviceResolution = GetDeviceResolution();
        }

        Screen.SetResolution(DeviceResolution.x, DeviceResolution.y, Screen.fullScreenMode);
    }

    private static Vector2Int GetDeviceResolution()
    {
        // Keeps the original aspect ratio at the largest whole multiple that fits in 1920×1080
        // pixels.
        const int maxPixelCnt = RESOLUTION_WIDTH * RESOLUTION_HEIGHT;
        int gcd = IVUtil.GCD(ORIGINAL_RESOLUTION.x, ORIGINAL_RESOLUTION.y);
        // If the screen size has a GCD below 4, 10 is used instead, and the integer division
        // truncates the ratio.
        if (gcd < 4) gcd = 10;
        int width = ORIGINAL_RESOLUTION.x / gcd;
        int height = ORIGINAL_RESOLUTION.y / gcd;
        int maxWidth = 0, maxHeight = 0, num = 1;
        // 2560×1440 gives GCD 160 and ratio 16:9. The loop passes 1920×1080, which is not over the
        // limit, and stops at 1936×1089. The step back returns 1920×1080.
        while (maxWidth * maxHeight <= maxPixelCnt)
        {
            maxWidth = width * num;
            maxHeight = height * num;
            num++;
        }
        
        if(maxWidth * maxHeight > maxPixelCnt)
        {
            maxWidth -= width;
            maxHeight -= height;
        }

        return new Vector2Int(maxWidth, maxHeight);
    }
}
