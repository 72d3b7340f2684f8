/*
 * Display formatters for game-setting values: each viewer turns a stored option into the text
 * shown for it, and the factory picks the viewer for a setting. Distance viewers index fixed
 * string lists and add the current unit text, and the min-max viewer joins two distances with a
 * dash. The course and hole viewers read the current course from the golf-course manager. The hole
 * viewer also writes a clamped option back to the settings.
 */
using System.Collections.Generic;

public class GameSettingOptionPTDistanceViewer : IVGameSettingOptionViewer
{
    /// <summary>
    /// Options are indexes into these lists, e.g. index 0 is "2" and index 13 is "15"; the feet
    /// list runs in steps of 5 up to "50".
    /// </summary>
    protected static List<string> _distanceMeterYard = new List<string>() { "2", "3", "4", "5", "6", "7", "8", "9", "10", "11", "12", "13", "14", "15" };
    protected static List<string> _distanceFeet = new List<string>() { "5", "10", "15", "20", "25", "30", "35", "40", "45", "50" };

    public GameSettingOptionPTDistanceViewer(IVGameSettingEnum gameSetting) : base(gameSetting) { }

    /// <summary>
    /// The option must be a boxed int. YardFeet picks the feet list and any other unit the
    /// meter/yard list, so index 3 shows "20" in feet and "5" otherwise, followed by the unit text.
    /// </summary>
    public override string GetOptionValue(object option)
    {
        if (IVGameSettingManager.DistanceUnit == DistanceUnitOption.YardFeet)
        {
            return _distanceFeet[(int)option] + IVUtil.CurrentDistanceUnit(true);
        }
        else
        {
            return _distanceMeterYard[(int)option] + IVUtil.CurrentDistanceUnit(true);
        }
    }
}

public class GameSettingOptionPTDistanceMinMaxViewer : GameSettingOptionPTDistanceViewer
{
    public GameSettingOptionPTDistanceMinMaxViewer(IVGameSettingEnum gameSetting) : base(gameSetting) { }

    /// <summary>
    /// Shows both stored bounds whichever of Min or Max this viewer was made for; e.g. indexes 0
    /// and 3 in meter/yard mode give "2" and "5", each with its unit, joined by "-".
    /// </summary>
    public override string GetCurrentOptionValue()
    {
        var retVal = GetOptionValue(IVGameSettingManager.PT_DistanceMin);
        retVal += "-";
        retVal += GetOptionValue(IVGameSettingManager.PT_DistanceMax);
        return retVal;
    }
}

public class GameSettingOptionCourseViewer : IVGameSettingOptionViewer
{
    public GameSettingOptionCourseViewer(IVGameSettingEnum gameSetting) : base(gameSetting) { }

    /// <summary>
    /// The option is ignored; the text is always the current course's shortened name.
    /// </summary>
    public override string GetOptionValue(object option)
    {
        var currentGC = SingletonMonoBehaviour<IVGolfCourseManager>.Instance.CurrentGCInfo;
        return currentGC.GolfCourseName;
    }
}

public class GameSettingOptionHoleOptionViewer : IVGameSettingOptionViewer
{
    public GameSettingOptionHoleOptionViewer(IVGameSettingEnum gameSetting) : base(gameSetting) { }

    public override string GetOptionValue(object option)
    {
        // e.g. "Out/In" with a stored option of 2 clamps to 1, saves 1 to the setting and shows
        // "In".
        var courses = SingletonMonoBehaviour<IVGolfCourseManager>.Instance.CurrentGCInfo.courseList.Split("/");
        if ((int)option >= courses.Length)
        {
            option = courses.Length - 1;
            IVGameSettingManager.SetGameSettingWithGameSettingEnum(_gameSetting, option);
        }
        return courses[(int)option];
    }
}

public class GameSettingOptionCarryDistanceAdjustmentViewer : IVGameSettingOptionViewer
{
    public GameSettingOptionCarryDistanceAdjustmentViewer(IVGameSettingEnum gameSetting) : base(gameSetting) { }


    public override string GetOptionValue(object option)
    {
        // Zero and positive values get "+", and negatives keep their own minus: 5 shows "+5%", -3
        // shows "-3%" and 0 shows "+0%".
        var signedText = (int)option < 0 ? "" : "+";
        return string.Format("{0}{1}%", signedText, option);
    }
}

public class IVGameSettingOptionViewerFactory
{
    /// <summary>
    /// Min and Max of a range share one viewer that shows both bounds. Any setting not listed
    /// returns null, so callers must handle that case.
    /// </summary>
    public static IVGameSettingOptionViewer GetViewer(IVGameSettingEnum gameSetting)
    {
        switch (gameSetting)
        {
            case IVGameSettingEnum.Language:
            case IVGameSettingEnum.ServerLocation:
            case IVGameSettingEnum.SoundEffect:
            case IVGameSettingEnum.SoundReady:
            case IVGameSettingEnum.DistanceUnit:
            case IVGameSettingEnum.SpeedUnit:
            case IVGameSettingEnum.SpinMeasurement:
            case IVGameSettingEnum.CameraWork:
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
                return new GameSettingOptionLocalizeViewer(gameSetting);
            case IVGameSettingEnum.CarryDistanceAdjustment:
                return new GameSettingOptionCarryDistanceAdjustmentViewer(gameSetting);
            case IVGameSettingEnum.GreenSpeed:
                return new GameSettingOptionGreenSpeedViewer(gameSetting);
            case IVGameSettingEnum.NP_DistanceFixed:
                return new GameSettingOptionNPDistanceViewer(gameSetting);
            case IVGameSettingEnum.NP_DistanceMin:
            case IVGameSettingEnum.NP_DistanceMax:
                return new GameSettingOptionNPDistanceMinMaxViewer(gameSetting);
            case IVGameSettingEnum.PT_DistanceFixed:
                return new GameSettingOptionPTDistanceViewer(gameSetting);
            case IVGameSettingEnum.PT_DistanceMin:
            case IVGameSettingEnum.PT_DistanceMax:
                return new GameSettingOptionPTDistanceMinMaxViewer(gameSetting);
            case IVGameSettingEnum.GM_Course:
                return new GameSettingOptionCourseViewer(gameSetting);
            case IVGameSettingEnum.GM_Front9Hole:
            case IVGameSettingEnum.GM_Back9Hole:
                return new GameSettingOptionHoleOptionViewer(gameSetting);
        }

        return null;
    }
}
