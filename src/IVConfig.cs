/*
 * Holds the program's shared settings: asset bundle and atlas names, credit-use type and reason
 * labels, server and CDN roots, map path fragments and the HTTP timeout. The const fields are
 * fixed at compile time. The static fields can be reassigned at runtime, and IV_MAP_CDN_ROOT is
 * rebuilt from IV_CDN_ROOT on every read.
 */
using UnityEngine;

/// <summary>
/// Immutable Variable
/// </summary>
public static class IVConfig
{
    // AssetBundle 키값
    public const string IV_DRIVING3D_ASSET_KEY = "drivingranges3d";
    // AtlaseTexture Name.
    public const string IV_PROFILE_ATLAS_NAME = "ProfileFolderAtlas";
    public const string IV_Level_ATLAS_NAME = "LevelFolderAtlas";
    public const string IV_EMOJI_ATLAS_NAME = "EmojiFolderAtlas";
    public const string IV_FLAG_ATLAS_NAME = "FlagsFolderAtlas";
    public const string IV_CLUB_ATLAS_NAME = "ClubFolderAtlas";
    public const string IV_CLUB_DATAMODE_ATLAS_NAME = "ClubDataModeFolderAtlas";
    public const string IV_GOLF_COURSE_THUMBNAIL_ATLAS_NAME = "GolfCourseThumbnailAtlas";
  
    //사용자 토큰.
    public const string IV_USE_CREDIT_TYPE_USER = "User";
    public const string IV_USE_CREDIT_TYPE_DEVICE = "Device";
    public const string IV_USE_CREDIT_REASON_GAME = "PlayGame";
 
    /// <summary>
    /// These are static fields rather than const, so code elsewhere can point them at another
    /// server or path while the app runs.
    /// </summary>
    public static string WWW_HOST = "https://api.drivingrange.example/";
    public static string IV_CDN_ROOT                = "https://cdn.drivingrange.example/live/";
    /// <summary>
    /// This is computed on each access rather than stored, so a runtime change to IV_CDN_ROOT also
    /// moves the map root: it is always the current CDN root followed by AssetData/maps/games/.
    /// </summary>
    public static string IV_MAP_CDN_ROOT            { get { return IV_CDN_ROOT + "AssetData/maps/games/"; } }
    public static string IV_LOCALIZATION_KEY        = "Localization_lorrovex";
    public static string IV_MAP_LOCAL_ROOT          = "\\\\192.168.0.33\\DRANOFEN_S3_Storage\\live\\AssetData\\maps\\games\\";

    // 맵 한개의 리소스를 말 함.
    public static string IV_MAP_360PATH_SERVER  = "/map_p/";
    public static string IV_MAP_CUBEMAPPATH_SERVER  = "/map_c/";

    // 맵 불러오는 URL사용을 위해 추가.
    public static string   IV_GET_MAP_CDN_TEXT    = "";

    //앱 버전 체크.
    public static string IV_APP_UPDATE_STORE_PATH   = "";

    public static string UserPublicIP = string.Empty;

    // HTTP Timeout 시간
    public static float IV_TIMEOUT_BESTHTTP = 10;

}
