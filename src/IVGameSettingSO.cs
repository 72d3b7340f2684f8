/*
 * Holds the user's game settings as a ScriptableObject whose fields Newtonsoft.Json reads and
 * writes under the keys in their JsonProperty attributes. The fields cover general options and the
 * saved values of the shortcut panels for the driving range, normal play and practice, plus the
 * game mode panel. Fields with initializers give those defaults to a fresh asset or object; the
 * rest start at their type's default.
 */
using Newtonsoft.Json;
using UnityEngine;

[CreateAssetMenu(fileName = "GameSetting", menuName = "ScriptableObject/GameSetting")]
public class IVGameSettingSO : ScriptableObject
{
    [JsonProperty("Language")]
    public LanguageOption language;
    [JsonProperty("ServerLocation")]
    public ServerLocationOption serverLocation;
    [JsonProperty("SoundEffect")]
    public OnOffOption soundEffect;
    [JsonProperty("DistanceUnit")]
    public DistanceUnitOption distanceUnit;
    [JsonProperty("SpeedUnit")]
    public SpeedUnitOption speedUnit;
    [JsonProperty("SpinMeasurement")]
    public SpinMeasurementOption spinMeasurement;
    [JsonProperty("CameraWork")]
    public CameraWorkOption cameraWork;
    [JsonProperty("GreenSpeed")]
    public GreenSpeedOption greenSpeed;
    [JsonProperty("SpinDisplay")]
    public SpinDisplayOption spinDisplay;
    [JsonProperty("GraphicQuality")]
    public GraphicQuailtyOption graphicQuality;
    [JsonProperty("AspectRatio")]
    public int aspectRatio;
    /// <summary>
    /// The JSON key is matched exactly as written here, so changing it would stop existing JSON
    /// stored under this key from filling the field.
    /// </summary>
    [JsonProperty("Exoposure")]
    public float exposure;
    [JsonProperty("Saturation")]
    public float saturation;
    [JsonProperty("Sharpness")]
    public float sharpness;

    #region Driving Range ShotCut Panel Values
    [JsonProperty("DR_Range")]
    public DR_RangeOption DR_Range = DR_RangeOption.Bayport;
    [JsonProperty("CarryDistanceAdjustment")]
    public int CarryDistanceAdjustment = 0;
    #endregion

    #region Normal Play ShotCut Panel Values
    [JsonProperty("NP_DistanceMode")]
    public DistanceModeOption NP_DistanceMode;
    [JsonProperty("NP_DistanceMin")]
    public int NP_DistanceMin;
    /// <summary>
    /// Starts at 1 while NP_DistanceMin starts at 0, so a fresh object has a minimum below its
    /// maximum.
    /// </summary>
    [JsonProperty("NP_DistanceMax")]
    public int NP_DistanceMax = 1;
    [JsonProperty("NP_DistanceFixed")]
    public int NP_DistanceFixed = 0;
    [JsonProperty("NP_GreenLevel")]
    public DifficultyLevelOption NP_GreenLevel;
    [JsonProperty("NP_Putting")]
    public OnOffOption NP_Putting = global::OnOffOption.Off;
    #endregion

    #region Practice Shotcut Panel Values
    [JsonProperty("PT_DistanceMode")]
    public DistanceModeOption PT_DistanceMode;
    [JsonProperty("PT_DistanceMin")]
    public int PT_DistanceMin;
    [JsonProperty("PT_DistanceMax")]
    public int PT_DistanceMax = 1;
    [JsonProperty("PT_DistanceFixed")]
    public int PT_DistanceFixed;
    #endregion

    #region Game Mode Panel
    [JsonProperty("GM_NumOfPlayer")]
    public GM_NumOfPlayerOption GM_NumOfPlayer = GM_NumOfPlayerOption._1;
    [JsonProperty("GM_Front9Hole")]
    public int GM_Front9Hole;
    /// <summary>
    /// Starts at 1 while GM_Front9Hole starts at 0.
    /// </summary>
    [JsonProperty("GM_Back9Hole")]
    public int GM_Back9Hole = 1;
    [JsonProperty("GM_PlayerOrder")]
    public GM_PlayerOrderOption GM_PlayerOrder;
    [JsonProperty("GM_AutoPutt")]
    public OnOffOption GM_AutoPutt = global::OnOffOption.Off;
    /// <summary>
    /// The JSON key differs from the field name, so the saved data uses "GM_WindPower" for this
    /// value.
    /// </summary>
    [JsonProperty("GM_WindPower")]
    public GM_WindStrengthOption GM_WindStrength = GM_WindStrengthOption.Light;
    #endregion

    /// <summary>
    /// One string of 13 underscore-separated numbers, falling by 10 from 200 to 80.
    /// </summary>
    [JsonProperty("distance_by_club")]
    public string distance_by_club = "200_190_180_170_160_150_140_130_120_110_100_90_80";
    [JsonProperty("SoundReady")]
    public SoundReadyOption soundReady = SoundReadyOption.Voice;
    [JsonProperty("Concede")]
    public ConcedeOption concede = ConcedeOption._2ft;
    [JsonProperty("GM_Course")]
    public int GM_Course = 1;
}
