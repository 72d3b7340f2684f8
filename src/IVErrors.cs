/// <summary>
/// Error kinds, and the task that was running when an error arose; Unknown is 0 in both enums, so
/// it is the default value of each.
/// </summary>
public enum IVErrorType
{
    Unknown,
    InvanlidJson,
    BadRequest,
    Unauthorized,
    Forbidden,
    NotFound,
    RequestTimeout,
    ServerError,
    Aborted,
    ConnectionTimeout,
    ConnectionRefused,
    NetworkUnreachable,
    InvalidKeyException
}

public enum IVErrorWork
{
    Unknown,
    LoadLocalization,
    CommonAssetsDownload,
    LoadDRAssets,
    LoadNPAssets,
    LoadPTAssets,
    GetHoleJson,
    GetHoleAsset,
    ImageDownloadCubemap,
    ImageDownload360,
    SpendCredit,
    NewSession,
    DeleteSession,
    AddShotLog,
    QueryShotLog
}
