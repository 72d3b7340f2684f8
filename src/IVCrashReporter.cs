using UnityEngine.CrashReportHandler;

/// <summary>
/// Adds key/value metadata to Unity crash reports.
/// </summary>
public class IVCrashReporter
{
    /// <summary>
    /// string 기준 256자 제한
    /// </summary>
    public enum MetaDataKey
    {
        /// <summary>
        /// 유저 식별용 UID
        /// </summary>
        User_ID,
        /// <summary>
        /// 유저 식별용 닉네임
        /// </summary>
        Nickname,
        /// <summary>
        /// Global Lumin Ueser Server
        /// </summary>
        Server_Location,

        ASTCDEC_Support,
        ErrorCode,

        /// <summary>
        /// SceneManager.getActiveScene().name 참조
        /// </summary>
        Scene,
        /// <summary>
        /// Mirrors iOS Version
        /// </summary>
        Device_MMI_Version,
        /// <summary>
        /// Mirrors Launcher Version
        /// </summary>
        Device_LM_Version,
        /// <summary>
        /// XL 소프트웨어 버전 참조
        /// </summary>
        Device_OS_Version,


        DebugMode,
        ChineseVersion
    }


    public static void SetMetaData(MetaDataKey metadataKey, string value)
    {
        // Underscores in the enum name become spaces, e.g. User_ID is sent as "User ID".
        CrashReportHandler.SetUserMetadata(metadataKey.ToString().Replace("_", " "), value);    // enum -> string 시 _ -> space
    }
}
