/// <summary>
/// Enumerations and string constants for golf club and shot data, game settings and their option
/// values; most members start at 0 and count up in declaration order, so a numeric value is a
/// position, not the named quantity.
/// </summary>
public enum ClubDataEnum
{
    Path,
    FaceAngle,
    AttackAngle,
    DynamicLoft
}

public enum ShotDataEnum
{
    Speed,
    Angle,
    Direction,
    SpinRate,
    SpinAxis,
    BackSpin,
    SideSpin
}

public enum ShotResultEnum
{
    ApexTime,
    CarryTime,
    ApexHeight,
    CarryDistance,
    TotalDistance,
    RunDistance,
    SideError,
    DistanceToHole,
    LandingAngle
}

public enum LanguageOption
{
    English,
    Korean,
    Japanese,
    Vietnamese
}

public enum ServerLocationOption
{
    Auto,
    Asia,
    Europe,
    USA
}

public enum SpeedUnitOption
{
    MeterPerSecond,
    MilePerHour
}

public enum IVGameSettingEnum
{
    /// <summary>
    /// Language is pinned to 0, so the 35 settings run from 0 to 34 in order; inserting or
    /// reordering members shifts every later value.
    /// </summary>
    Language = 0,
    ServerLocation,
    CarryDistanceAdjustment,
    SoundEffect,
    SoundReady,
    DistanceUnit,
    SpeedUnit,
    SpinMeasurement,
    CameraWork,
    GreenSpeed,
    SpinDisplay,
    Concede,
    GraphicQuality,
    AspectRatio,
    Exposure,
    Saturation,
    Sharpness,
    DR_Range,
    NP_DistanceMode,
    NP_DistanceMin,
    NP_DistanceMax,
    NP_DistanceFixed,  
    NP_Putting,
    NP_GreenLevel,
    PT_DistanceMode,
    PT_DistanceMin,
    PT_DistanceMax,
    PT_DistanceFixed,
    GM_NumOfPlayer,
    GM_WindStrength,
    GM_Course,
    GM_Front9Hole,
    GM_Back9Hole,
    GM_AutoPutt,
    GM_PlayerOrder
}

public enum HandedOption
{
    Right,
    Left
}

public enum TeeOption
{
    Kids,
    Lady,
    Front,
    Back
}

public enum DR_RangeOption
{
    Highland,
    Bayport
}

public enum DistanceModeOption
{
    Fixed,
    Increased,
    Random
}

public enum DistanceUnitOption
{
    Meter,
    YardFeet,
    YardYard
}

public enum SpinDisplayOption
{
    BackAndSide,
    TotalAndAxis
}

public enum SpinMeasurementOption
{
    Measurement,
    Calculation
}

public enum SoundReadyOption
{
    None,
    Voice,
    Bell
}

public enum CameraWorkOption
{
    Tracking,
    Fixed
}

public enum LevelOption
{
    /// <summary>
    /// Values run opposite to declaration order, so Pro (2) compares greater than Amature (1) and
    /// Rookie (0).
    /// </summary>
    Pro = 2,
    Amature = 1,
    Rookie = 0
}

public enum ConcedeOption
{
    _0ft,
    _2ft,
    _3ft,
    _4ft
}

public enum GreenSpeedOption
{
    /// <summary>
    /// The numeric value is the position, not the label: _8 is 0 and _13 is 5.
    /// </summary>
    _8,
    _9,
    _10,
    _11,
    _12,
    _13,
}

public enum GraphicQuailtyOption
{
    High,
    Medium
}
    
public enum GM_NumOfPlayerOption
{
    /// <summary>
    /// Each value equals its player count, so casting to int gives 1 to 4, and no member is 0.
    /// </summary>
    _1 = 1,
    _2 = 2,
    _3 = 3,
    _4 = 4
}

public enum GM_WindStrengthOption
{
    None,
    Light,
    Medium,
    Strong
}

public enum GM_PlayerOrderOption
{
    Normal,
    Continuous,
}

public enum OnOffOption
{
    /// <summary>
    /// On is 0, so an unset OnOffOption field reads as On.
    /// </summary>
    On,
    Off
}

public static class CreditFieldTitle
{
    /// <summary>
    /// Each constant's value is its own name.
    /// </summary>
    public const string user = "user";
    public const string product = "product";
    public const string receipt = "receipt";
}

public enum DifficultyLevelOption
{
    Easy,
    Medium,
    Hard,
}
