/*
 * Keeps the player's game settings in a ScriptableObject copy and exposes each one as a static
 * property on the singleton. On awake the settings come from the JSON saved in PlayerPrefs, or
 * from a clone of the default asset; on application quit they are written back as JSON. Each
 * property setter stores the value and calls RaiseEvent, which invokes the UnityEvent registered
 * under that setting's IVGameSettingEnum key, so other code subscribes with AddListener.
 * Reflection maps enum keys to properties, so generic code can read, write, list options for and
 * localize any setting. Loading JSON or resetting replaces the whole settings object and
 * rebroadcasts every setting.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.Events;

public class IVGameSettingManager : SingletonMonoBehaviour<IVGameSettingManager> {

    /// <summary>
    /// Template asset. It is only cloned with Instantiate and never edited directly.
    /// </summary>
    [SerializeField] private IVGameSettingSO _defaultGameSetting;

    /// <summary>
    /// Live settings object that every property reads and writes. It is replaced wholesale by
    /// OnAwake, SetGameSettingFromJson and ResetGameSetting.
    /// </summary>
    [SerializeField] private IVGameSettingSO _gameSetting;

    /// <summary>
    /// PlayerPrefs returns the empty-string default when nothing has been saved under
    /// "LastGameSetting", and that selects the default branch. Cloning the default asset means
    /// later edits change the copy and leave the asset untouched.
    /// </summary>
    protected override void OnAwake() {
        var jsonData = PlayerPrefs.GetString("LastGameSetting", string.Empty);
        if (jsonData != string.Empty) {
            _gameSetting = JsonConvert.DeserializeObject<IVGameSettingSO>(jsonData, new SOCreationConverter<IVGameSettingSO>());
        }
        else {
            _gameSetting = Instantiate(_defaultGameSetting);
        }
    }

    /// <summary>
    /// Settings are persisted only here, so changes made during a session that does not end through
    /// OnApplicationQuit are not stored.
    /// </summary>
    protected override void OnApplicationQuit() {
        PlayerPrefs.SetString("LastGameSetting", JsonConvert.SerializeObject(_gameSetting));

        base.OnApplicationQuit();
    }

    /// <summary>
    /// One UnityEvent per setting key, created lazily by AddListener. A key with no entry has never
    /// had a listener added.
    /// </summary>
    private readonly IDictionary<IVGameSettingEnum, UnityEvent<object>> _events = new Dictionary<IVGameSettingEnum, UnityEvent<object>>();


    /// <summary>
    /// Does nothing while Quitting is set, and does nothing for a key with no listeners. The value
    /// is boxed as object, so each listener must cast it back to the setting's own type.
    /// </summary>
    private void RaiseEvent(IVGameSettingEnum type, object value) {
        if (Quitting) return;
        if (_events.TryGetValue(type, out UnityEvent<object> eventInstance)) {
            eventInstance.Invoke(value);
        }
    }

    /// <summary>
    /// Creates the UnityEvent for a key on its first subscription. Calls made while quitting or
    /// before an Instance exists are dropped, so those listeners are never registered.
    /// </summary>
    public static void AddListener(IVGameSettingEnum type, UnityAction<object> action) {
        if (Quitting) return;
        if (Instance == null) return;
        if (Instance._events.TryGetValue(type, out UnityEvent<object> eventInstance)) {
            eventInstance.AddListener(action);
            return;
        }
        Instance._events.Add(type, new UnityEvent<object>());
        Instance._events[type].AddListener(action);
    }

    /// <summary>
    /// Unknown keys are ignored. An event whose last listener is removed stays in the dictionary.
    /// </summary>
    public static void RemoveListener(IVGameSettingEnum type, UnityAction<object> action) {
        if (Quitting) return;
        if (Instance == null) return;
        if (Instance._events == null) return;
        if (Instance._events.TryGetValue(type, out UnityEvent<object> eventInstance)) {
            eventInstance.RemoveListener(action);
        }
    }

    /// <summary>
    /// Like every setter below that compares values, this one writes and raises only when the value
    /// actually changes, so assigning the current value is silent.
    /// </summary>
    public static LanguageOption Language {
        get => Instance._gameSetting.language;
        set {
            if (Instance._gameSetting.language != value) {
                Instance._gameSetting.language = value;
                Instance.RaiseEvent(IVGameSettingEnum.Language, value);
            }
        }
    }

    public static ServerLocationOption ServerLocation {

        get => Instance._gameSetting.serverLocation;
        set {
            if (Instance._gameSetting.serverLocation != value) {
                Instance._gameSetting.serverLocation = value;

                Instance.RaiseEvent(IVGameSettingEnum.ServerLocation, value);
            }
        }
    }

    /// <summary>
    /// No range check is made here. The option list offered for this setting runs from -10 to 10.
    /// </summary>
    public static int CarryDistanceAdjustment {
        get => Instance._gameSetting.CarryDistanceAdjustment;
        set {
            if (Instance._gameSetting.CarryDistanceAdjustment != value) {
                Instance._gameSetting.CarryDistanceAdjustment = value;

                Instance.RaiseEvent(IVGameSettingEnum.CarryDistanceAdjustment, value);
            }
        }
    }

    public static OnOffOption SoundEffect {

        get => Instance._gameSetting.soundEffect;
        set {
            if (Instance._gameSetting.soundEffect != value) {
                Instance._gameSetting.soundEffect = value;

                Instance.RaiseEvent(IVGameSettingEnum.SoundEffect, value);
            }
        }
    }

    public static SoundReadyOption SoundReady {

        get => Instance._gameSetting.soundReady;
        set {
            if (Instance._gameSetting.soundReady != value) {
                Instance._gameSetting.soundReady = value;

                Instance.RaiseEvent(IVGameSettingEnum.SoundReady, value);
            }
        }
    }

    public static DistanceUnitOption DistanceUnit {
        get => Instance._gameSetting.distanceUnit;
        set {
            if (Instance._gameSetting.distanceUnit != value) {
                Instance._gameSetting.distanceUnit = value;

                Instance.RaiseEvent(IVGameSettingEnum.DistanceUnit, value);
            }
        }
    }

    public static SpeedUnitOption SpeedUnit {
        get => Instance._gameSetting.speedUnit;
        set {
            if (Instance._gameSetting.speedUnit != value) {
                Instance._gameSetting.speedUnit = value;

                Instance.RaiseEvent(IVGameSettingEnum.SpeedUnit, value);
            }
        }
    }

    public static SpinMeasurementOption SpinMeasurement {
        get => Instance._gameSetting.spinMeasurement;
        set {
            if (Instance._gameSetting.spinMeasurement != value) {
                Instance._gameSetting.spinMeasurement = value;

                Instance.RaiseEvent(IVGameSettingEnum.SpinMeasurement, value);
            }
        }
    }

    public static CameraWorkOption CameraWork {
        get => Instance._gameSetting.cameraWork;
        set {
            if (Instance._gameSetting.cameraWork != value) {
                Instance._gameSetting.cameraWork = value;

                Instance.RaiseEvent(IVGameSettingEnum.CameraWork, value);
            }
        }
    }

    public static GreenSpeedOption GreenSpeed {
        get => Instance._gameSetting.greenSpeed;
        set {
            if (Instance._gameSetting.greenSpeed != value) {
                Instance._gameSetting.greenSpeed = value;

                Instance.RaiseEvent(IVGameSettingEnum.GreenSpeed, value);
            }
        }
    }

    public static SpinDisplayOption SpinDisplay {
        get => Instance._gameSetting.spinDisplay;
        set {
            if (Instance._gameSetting.spinDisplay != value) {
                Instance._gameSetting.spinDisplay = value;

                Instance.RaiseEvent(IVGameSettingEnum.SpinDisplay, value);
            }
        }
    }

    public static ConcedeOption Concede {
        get => Instance._gameSetting.concede;
        set {
            if (Instance._gameSetting.concede != value) {
                Instance._gameSetting.concede = value;

                Instance.RaiseEvent(IVGameSettingEnum.Concede, value);
            }
        }
    }

    public static GraphicQuailtyOption GraphicQuality {
        get => Instance._gameSetting.graphicQuality;
        set {
            if (Instance._gameSetting.graphicQuality != value) {
                Instance._gameSetting.graphicQuality = value;

                Instance.RaiseEvent(IVGameSettingEnum.GraphicQuality, value);
            }
        }
    }

    public static int AspectRatio {
        get => Instance._gameSetting.aspectRatio;
        set {
            if (Instance._gameSetting.aspectRatio != value) {
                Instance._gameSetting.aspectRatio = value;

                Instance.RaiseEvent(IVGameSettingEnum.AspectRatio, value);
            }
        }
    }

    /// <summary>
    /// The float comparison is exact, so any difference, however small, counts as a change and
    /// raises the Exposure event.
    /// </summary>
    public static float Exoposure {
        get => Instance._gameSetting.exposure;
        set {
            if (Instance._gameSetting.exposure != value) {
                Instance._gameSetting.exposure = value;

                Instance.RaiseEvent(IVGameSettingEnum.Exposure, value);
            }
        }
    }


    public static float Saturation {
        get => Instance._gameSetting.saturation;
        set {
            if (Instance._gameSetting.saturation != value) {
                Instance._gameSetting.saturation = value;

                Instance.RaiseEvent(IVGameSettingEnum.Saturation, value);
            }
        }
    }

    public static float Sharpness {
        get => Instance._gameSetting.sharpness;
        set {
            if(Instance._gameSetting.sharpness != value) {
                Instance._gameSetting.sharpness = value;

                Instance.RaiseEvent(IVGameSettingEnum.Sharpness, value);
            }
        }
    }

    public static DR_RangeOption DR_Range {
        get => Instance._gameSetting.DR_Range;
        set {
            if(Instance._gameSetting.DR_Range != value) {
                Instance._gameSetting.DR_Range = value;

                Instance.RaiseEvent(IVGameSettingEnum.DR_Range, value);
            }
        }
    }

    public static DistanceModeOption NP_DistanceMode {
        get => Instance._gameSetting.NP_DistanceMode;
        set {
            if (Instance._gameSetting.NP_DistanceMode != value) {
                Instance._gameSetting.NP_DistanceMode = value;

                Instance.RaiseEvent(IVGameSettingEnum.NP_DistanceMode, value);
            }
        }
    }

    public static int NP_DistanceMin {
        get => Instance._gameSetting.NP_DistanceMin;
        set {
            if (Instance._gameSetting.NP_DistanceMin != value) {
                Instance._gameSetting.NP_DistanceMin = value;

                Instance.RaiseEvent(IVGameSettingEnum.NP_DistanceMin, value);
            }
        }
    }

    public static int NP_DistanceMax {
        get => Instance._gameSetting.NP_DistanceMax;
        set {
            if (Instance._gameSetting.NP_DistanceMax != value) {
                Instance._gameSetting.NP_DistanceMax = value;

                Instance.RaiseEvent(IVGameSettingEnum.NP_DistanceMax, value);
            }
        }
    }

    public static int NP_DistanceFixed {
        get => Instance._gameSetting.NP_DistanceFixed;
        set {
            if (Instance._gameSetting.NP_DistanceFixed != value) {
                Instance._gameSetting.NP_DistanceFixed = value;

                Instance.RaiseEvent(IVGameSettingEnum.NP_DistanceFixed, value);
            }
        }
    }

    public static OnOffOption NP_Putting {
        get => Instance._gameSetting.NP_Putting;
        set {
            if (Instance._gameSetting.NP_Putting != value) {
                Instance._gameSetting.NP_Putting = value;

                Instance.RaiseEvent(IVGameSettingEnum.NP_Putting, value);
            }
        }
    }

    public static DifficultyLevelOption NP_GreenLevel {
        get => Instance._gameSetting.NP_GreenLevel;
        set {
            if (Instance._gameSetting.NP_GreenLevel != value) {
                Instance._gameSetting.NP_GreenLevel = value;

                Instance.RaiseEvent(IVGameSettingEnum.NP_GreenLevel, value);
            }
        }
    }

    public static DistanceModeOption PT_DistanceMode {
        get => Instance._gameSetting.PT_DistanceMode;
        set {
            if (Instance._gameSetting.PT_DistanceMode != value) {
                Instance._gameSetting.PT_DistanceMode = value;

                Instance.RaiseEvent(IVGameSettingEnum.PT_DistanceMode, value);
            }
        }
    }

    public static int PT_DistanceMin {
        get => Instance._gameSetting.PT_DistanceMin;
        set {
            if (Instance._gameSetting.PT_DistanceMin != value) {
                Instance._gameSetting.PT_DistanceMin = value;

                Instance.RaiseEvent(IVGameSettingEnum.PT_DistanceMin, value);
            }
        }
    }

    public static int PT_DistanceMax {
        get => Instance._gameSetting.PT_DistanceMax;
        set {
            if (Instance._gameSetting.PT_DistanceMax != value) {
                Instance._gameSetting.PT_DistanceMax = value;

                Instance.RaiseEvent(IVGameSettingEnum.PT_DistanceMax, value);
            }
        }
    }

    public static int PT_DistanceFixed {
        get => Instance._gameSetting.PT_DistanceFixed;
        set {
            if (Instance._gameSetting.PT_DistanceFixed != value) {
                Instance._gameSetting.PT_DistanceFixed = value;

                Instance.RaiseEvent(IVGameSettingEnum.PT_DistanceFixed, value);
            }
        }
    }

    public static GM_NumOfPlayerOption GM_NumOfPlayer {
        get => Instance._gameSetting.GM_NumOfPlayer;
        set {
            if (Instance._gameSetting.GM_NumOfPlayer != value) {
                Instance._gameSetting.GM_NumOfPlayer = value;

                Instance.RaiseEvent(IVGameSettingEnum.GM_NumOfPlayer, value);
            }
        }
    }

    public static GM_WindStrengthOption GM_WindStrength {
        get => Instance._gameSetting.GM_WindStrength;
        set {
            if (Instance._gameSetting.GM_WindStrength != value) {
                Instance._gameSetting.GM_WindStrength = value;

                Instance.RaiseEvent(IVGameSettingEnum.GM_WindStrength, value);
            }
        }
    }

    public static int GM_Course {
        get => Instance._gameSetting.GM_Course;
        set {
            // After the course event fires, the holes are reset to 0 and 1 through their own
            // setters. Each of those setters raises its own event as well.
            if (Instance._gameSetting.GM_Course != value) {
                Instance._gameSetting.GM_Course = value;

                Instance.RaiseEvent(IVGameSettingEnum.GM_Course, value);

                // Example: with Front=1 and Back=0, setting Front to 0 swaps Back to 1. Setting
                // Back to 1 on the next line then stores the same value and raises the Back event
                // a second time.
                GM_Front9Hole = 0;
                GM_Back9Hole = 1;
            }
        }
    }

    /// <summary>
    /// Unlike the other setters, this one writes and raises even when the value is unchanged.
    /// </summary>
    public static int GM_Front9Hole {
        get => Instance._gameSetting.GM_Front9Hole;
        set {

            // If the new value equals Back, Back takes the old Front value so the two stay
            // distinct. Example: Front=0, Back=1; setting Front=1 sets Back to 0. The Back setter
            // raises its event first, and the Front event follows.
            var lastGM_Front9Hole = Instance._gameSetting.GM_Front9Hole;
            Instance._gameSetting.GM_Front9Hole = value;
            if(GM_Back9Hole == value) {
                GM_Back9Hole = lastGM_Front9Hole;
            }
            Instance.RaiseEvent(IVGameSettingEnum.GM_Front9Hole, value);
        }
    }

    public static int GM_Back9Hole {
        get => Instance._gameSetting.GM_Back9Hole;
        set {
            
            // Mirror of the Front setter. Example: Front=0, Back=1; setting Back=0 moves Front to
            // 1, raising the Front event before the Back event.
            var lastGM_Back9Hole = Instance._gameSetting.GM_Back9Hole;
            Instance._gameSetting.GM_Back9Hole = value;
            if (GM_Front9Hole == value) {
                GM_Front9Hole = lastGM_Back9Hole;
            }
            Instance.RaiseEvent(IVGameSettingEnum.GM_Back9Hole, value);
        }
    }

    public static OnOffOption GM_AutoPutt {
        get => Instance._gameSetting.GM_AutoPutt;
        set {
            if (Instance._gameSetting.GM_AutoPutt != value) {
                Instance._gameSetting.GM_AutoPutt = value;

                Instance.RaiseEvent(IVGameSettingEnum.GM_AutoPutt, value);
            }
        }
    }

    public static GM_PlayerOrderOption GM_PlayerOrder {

        get => GM_PlayerOrderOption.Normal;
        set {
            if (Instance._gameSetting.GM_PlayerOrder != value) {
                Instance._gameSetting.GM_PlayerOrder = value;

                Instance.RaiseEvent(IVGameSettingEnum.GM_PlayerOrder, value);
            }
        }
    }

    public static object GetGameSettingFromGameSettingEnum(IVGameSettingEnum gameSettingEnum) {

        // The property is looked up by the enum member's name (Exposure maps to Exoposure), so a
        // setting only resolves when a static property of that name exists. Otherwise this
        // returns null.
        var fieldInfo = Instance.GetType().GetProperty(PropertyNameFor(gameSettingEnum));

        if(fieldInfo != null) {
            return fieldInfo.GetValue(Instance);
        }
        return null;
    }

    /// <summary>
    /// Value must be boxed as the property's exact type, otherwise PropertyInfo.SetValue throws. A
    /// key with no matching property is silently ignored. Writing through the property runs its
    /// setter, so the usual change events still fire.
    /// </summary>
    public static void SetGameSettingWithGameSettingEnum(IVGameSettingEnum gameSettingEnum, object value) {
        
        var fieldInfo = Instance.GetType().GetProperty(PropertyNameFor(gameSettingEnum));

        if(fieldInfo != null) {
            fieldInfo.SetValue(Instance, value);
        }
    }

    /// <summary>
    /// Maps the Exposure key to the Exoposure property, and every other key to the property named
    /// like the enum member.
    /// </summary>
    private static string PropertyNameFor(IVGameSettingEnum gameSettingEnum) {
        return gameSettingEnum == IVGameSettingEnum.Exposure ? nameof(Exoposure) : gameSettingEnum.ToString();
    }


    // Json
    public static string GameSettingToJson()
    {
        // Serializes the live settings object with Newtonsoft's default settings, the same way
        // OnApplicationQuit stores it.
        return JsonConvert.SerializeObject(Instance._gameSetting);
    }

    public static void SetGameSettingFromJson(string jsonData)
    {
        // A null argument restores a fresh clone of the default settings instead of parsing.
        if(jsonData == null) {
            Instance._gameSetting = Instantiate(Instance._defaultGameSetting);
        }
        else { 
            var gameSetting = JsonConvert.DeserializeObject<IVGameSettingSO>(jsonData, new SOCreationConverter<IVGameSettingSO>());
            Instance._gameSetting = gameSetting;
        }

        // Every key is rebroadcast whether or not its value changed, because the whole object was
        // swapped and the property setters were bypassed. Keys with no matching property are
        // raised with null.
        foreach ( IVGameSettingEnum type in Enum.GetValues(typeof(IVGameSettingEnum))) {
            Instance.RaiseEvent(type, GetGameSettingFromGameSettingEnum(type));
        }
    }

    /// <summary>
    /// A missing translation, returned as null, becomes the empty string.
    /// </summary>
    public static string GetLocalizedGameSettingTitle(IVGameSettingEnum setting) {
        return IVLocalizationManager.Localize(GetGameSettingTitleLocalizationKey(setting)) ?? "";
    }
    /// <summary>
    /// Strings, such as the hole names from GetGameSettingOptionList, are returned as they are.
    /// Option must not be null, since GetType is called on it.
    /// </summary>
    public static string GetLocalizedGameSettingOption(object option) {

        if(option.GetType() == typeof(string)) {
            return option.ToString();
        }

        return IVLocalizationManager.Localize(GetGameSettingOptionLocalizationKey(option)) ?? "";

    }

    /// <summary>
    /// Example: the Language key gives "GameSettingEnum.Language".
    /// </summary>
    public static string GetGameSettingTitleLocalizationKey(IVGameSettingEnum setting) {
        return "GameSettingEnum." + setting;
    }

    /// <summary>
    /// Key is the runtime type name, a dot, then the value. An int option 5 gives "Int32.5", and an
    /// enum value gives "LanguageOption.&lt;member&gt;" for a LanguageOption.
    /// </summary>
    public static string GetGameSettingOptionLocalizationKey(object option) {
        return option.GetType().Name + "." + option.ToString();
    }

    /// <summary>
    /// Returns the choices a settings UI can cycle through. Keys with no case here, such as
    /// AspectRatio, Exposure, Saturation, Sharpness and GM_Course, get an empty list.
    /// </summary>
    public static List<object> GetGameSettingOptionList(IVGameSettingEnum setting) {

        switch (setting) {
            case IVGameSettingEnum.Language:
            case IVGameSettingEnum.ServerLocation:
            case IVGameSettingEnum.SoundEffect:
            case IVGameSettingEnum.SoundReady:
            case IVGameSettingEnum.DistanceUnit:
            case IVGameSettingEnum.SpeedUnit:
            case IVGameSettingEnum.SpinMeasurement:
            case IVGameSettingEnum.CameraWork:
            case IVGameSettingEnum.GreenSpeed:
            case IVGameSettingEnum.SpinDisplay:
            case IVGameSettingEnum.Concede:
            case IVGameSettingEnum.GraphicQuality:
            case IVGameSettingEnum.DR_Range:
            case IVGameSettingEnum.NP_DistanceMode:
            case IVGameSettingEnum.NP_Putting:
            case IVGameSettingEnum.NP_GreenLevel:
            case IVGameSettingEnum.PT_DistanceMode:
            case IVGameSettingEnum.GM_NumOfPlayer:
            case IVGameSettingEnum.GM_WindStrength:
            case IVGameSettingEnum.GM_AutoPutt:
            case IVGameSettingEnum.GM_PlayerOrder:
                // Uses the raw enum name rather than PropertyNameFor. Every value of the
                // property's enum type is listed in declaration order.
                var fieldInfo = Instance.GetType().GetProperty(setting.ToString());

                if(fieldInfo != null) {
                    return fieldInfo.PropertyType.GetEnumValues().Cast<object>().ToList();
                }

                break;
            case IVGameSettingEnum.CarryDistanceAdjustment:
                // 21 entries, from -10 to 10.
                return new List<object> { -10, -9, -8, -7, -6, -5, -4, -3, -2, -1, 0, 1, 2, 3, 4, 5, 6, 7, 8, 9, 10 };
            case IVGameSettingEnum.NP_DistanceMin:
            case IVGameSettingEnum.NP_DistanceMax:
            case IVGameSettingEnum.NP_DistanceFixed:
                // 20 entries, from 0 to 19.
                return new List<object> {0,1,2,3,4,5,6,7,8,9,10,11,12,13,14,15,16,17,18,19,};
            case IVGameSettingEnum.PT_DistanceMin:
            case IVGameSettingEnum.PT_DistanceMax:
            case IVGameSettingEnum.PT_DistanceFixed:
                // Range depends on the unit setting at the time of the call: 10 entries (0 to 9)
                // for YardFeet and 14 entries (0 to 13) otherwise.
                if(DistanceUnit == DistanceUnitOption.YardFeet) {
                    return  new List<object> { 0, 1, 2, 3, 4, 5, 6, 7, 8, 9 };
                }
                else  {
                    return new List<object> { 0, 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11, 12, 13 };
                }
            case IVGameSettingEnum.GM_Front9Hole:
            case IVGameSettingEnum.GM_Back9Hole:
                // Hole names come from the current course's courseList split on "/", so the
                // options are strings, not ints.
                return SingletonMonoBehaviour<IVGolfCourseManager>.Instance.CurrentGCInfo.courseList.Split("/").ToList<object>();

            default:
                return new List<object>();
        }

        // Reached only when an enum-backed key has no property of the same name.
        return new List<object>();
    }


    public static void ResetGameSetting()
    {
        // Same rebroadcast as SetGameSettingFromJson, but from a fresh clone of the defaults.
        // Listeners therefore receive every setting even if it already held its default.
        Instance._gameSetting = Instantiate(Instance._defaultGameSetting);

        foreach (IVGameSettingEnum type in Enum.GetValues(typeof(IVGameSettingEnum))) {
            Instance.RaiseEvent(type, GetGameSettingFromGameSettingEnum(type));
        }
    }
}
