/*
 * Turns stored shot logs into text for export and for on-screen tables. The base class builds a
 * lookup of formatting handlers, one per value of the shot-data, shot-result and club-data enums,
 * when it is constructed. Subclasses then find a handler by field to turn a raw number into a
 * display string. The driving-range printer uses those handlers in two ways. ToSCV builds a
 * comma-separated report grouped by club, with a row per shot, then an average row and a deviation
 * row for each club. ToTuple fills one row of UI text fields from a single log, after parsing the
 * log's three JSON payloads.
 */
using System;
using System.Collections.Generic;
using System.Text;
using TMPro;

public abstract class IVShotLogPrinter
{
    /// <summary>
    /// These three maps are keyed by field. The constructor fills them with an entry for every enum
    /// value, so each later indexer lookup on them finds its key.
    /// </summary>
    protected readonly Dictionary<ShotDataEnum, IVShotDataHandler> _shotDataHandler = new();
    protected readonly Dictionary<ShotResultEnum, IVShotResultHandler> _shotResultHandler = new();
    protected readonly Dictionary<ClubDataEnum, IVClubDataHandler> _clubDataHandler = new();

    /// <summary>
    /// The handlers are fetched from their factories only here. Every later formatting call on this
    /// printer reuses the same handler objects.
    /// </summary>
    public IVShotLogPrinter()
    {
        //핸들러 딕셔너리 초기화
        foreach (ShotDataEnum shotDataEnum in typeof(ShotDataEnum).GetEnumValues())
        {
            _shotDataHandler.Add(shotDataEnum, IVShotDataHandlerFactory.GetHandler(shotDataEnum));
        }

        foreach (ShotResultEnum shotResultEnum in typeof(ShotResultEnum).GetEnumValues())
        {
            _shotResultHandler.Add(shotResultEnum, IVShotResultHandlerFactory.GetHandler(shotResultEnum));
        }

        foreach (ClubDataEnum clubDataEnum in typeof(ClubDataEnum).GetEnumValues())
        {
            _clubDataHandler.Add(clubDataEnum, IVClubDataHandlerFactory.GetHandler(clubDataEnum));
        }
    }

    /// <summary>
    /// Returns the whole report as a single string; the date is written into the first line as
    /// given.
    /// </summary>
    public abstract string ToSCV(List<IVShotLog> shotLogs, string date);
    /// <summary>
    /// Writes formatted values into the given text fields in a fixed column order.
    /// </summary>
    public abstract void ToTuple(ref TMP_Text[] _texts, IVShotLog log);
}

public class IVShotLogPrinterDR : IVShotLogPrinter
{
    public override string ToSCV(List<IVShotLog> shotLogs, string date)
    {
        // An empty list gives an empty string, with no date line and no header at all.
        if (shotLogs.Count == 0)
        {
            return string.Empty;
        }

        StringBuilder stringBuilder = new();

        // The embedded line break plus AppendLine leaves a blank line after the date line. For
        // example, date D gives "Dates,D,Place,Driving Ranges", then an empty line, then the
        // header.
        stringBuilder.AppendLine("Dates," + date + ",Place,Driving Ranges\r\n");

        // Unit labels come from the current settings when the report is built, not from the units
        // stored on each log.
        string velocityUnitStr = IVUtil.CurrentSpeedUnit(false);
        string distanceUnitStr = IVUtil.CurrentDistanceUnit(false);

        // The header has 18 columns: Club, Index, and 16 measurements (7 shot-data, 5 shot-result
        // and 4 club-data), in the same order the rows below write them.
        stringBuilder.Append("Club,");
        #region title string
        stringBuilder.AppendLine(
            "Index," +
            "Ball Speed(" + velocityUnitStr + "),Launch Direction,Launch Angle,Spin Rate,Spin Axis,Back Spin,Side Spin," +
            "Apex(" + distanceUnitStr + "),Carry(" + distanceUnitStr + "),Total(" + distanceUnitStr + "),Offline(" + distanceUnitStr + "),Landing Angle," +
            "Club Path,Face Angle,Attack Angle, Dynamic Loft");
        #endregion

        //클럽 타입별로 구분
        Dictionary<IVClubTypeEnum, List<IVShotLog>> shotLogByClubType = new();
        // Grouping keeps the input order of logs within each club, so the per-club Index follows
        // the order of the list passed in.
        foreach (IVShotLog log in shotLogs)
        {
            if (shotLogByClubType.TryGetValue(log.ClubType, out List<IVShotLog> outLogs))
            {
                outLogs.Add(log);
            }
            else
            {
                // The first log of a club creates its list here; later logs of that club take the
                // branch above.
                shotLogByClubType.Add(log.ClubType, new()); //리스트 새로 만들기
                shotLogByClubType[log.ClubType].Add(log);
            }
        }

        //CSV의 클럽 레이아웃의 클럽 순서를 위해, 클럽타입의 enum 순서로 순회한다.
        for (IVClubTypeEnum clubTypeEnum = IVClubTypeEnum.Driver; clubTypeEnum <= IVClubTypeEnum.Putter; clubTypeEnum++)
        {
            // Only clubs that have logs produce a section. Logs whose club type lies outside the
            // Driver to Putter range of the enum never reach the output.
            if (shotLogByClubType.TryGetValue(clubTypeEnum, out List<IVShotLog> logs))
            {
                List<IVShotData> shotDatas = new();
                List<IVShotResult> shotResults = new();
                List<IVClubData> clubDatas = new();

                // j restarts at 0 for each club, so Index counts shots within a club, not across
                // the report.
                for (int j = 0; j < logs.Count; j++)
                {
                    IVShotLog shotLog = logs[j];
                    // The first cell is the club's full name, so each shot row begins under the
                    // Club column.
                    stringBuilder.Append(SingletonMonoBehaviour<IVClubInfoManager>.Instance.AllClubInfoSO.FindClubInfo(shotLog.ClubType).fullName + ",");

                    // Each payload is parsed once here. The parsed object is both formatted for
                    // the row and kept in a list for the club's average and deviation.
                    IVShotData shotData = IVShotData.FromJson(shotLog.ShotData);
                    shotDatas.Add(shotData);
                    IVShotResult shotResult = IVShotResult.FromJson(shotLog.ShotResult);
                    shotResults.Add(shotResult);
                    IVClubData clubData = IVClubData.FromJson(shotLog.ClubData);
                    clubDatas.Add(clubData);

                    // The shot-data handlers receive the value, its validity flag and a numeric
                    // format string, and return the cell text.
                    string speedStr = _shotDataHandler[ShotDataEnum.Speed].OnValueChanged(shotData.Speed, shotData.IsValidSpeed, "N1");
                    string launchAngleStr = _shotDataHandler[ShotDataEnum.Angle].OnValueChanged(shotData.Angle, shotData.IsValidAngle, "N1");
                    string launchDirectionStr = _shotDataHandler[ShotDataEnum.Direction].OnValueChanged(shotData.Direction, shotData.IsValidDirection, "F1");
                    string spinRateStr = _shotDataHandler[ShotDataEnum.SpinRate].OnValueChanged(shotData.SpinRate, shotData.IsValidSpinRate, "F0");
                    string spinAxisStr = _shotDataHandler[ShotDataEnum.SpinAxis].OnValueChanged(shotData.SpinAxis, shotData.IsValidSpinAxis, "N1");
                    string backSpinStr = _shotDataHandler[ShotDataEnum.BackSpin].OnValueChanged(shotData.BackSpin, shotData.IsValidBackSpin, "F0");
                    string sideSpinStr = _shotDataHandler[ShotDataEnum.SideSpin].OnValueChanged(shotData.SideSpin, shotData.IsValidSideSpin, "F0");
                    // carrySideStr holds the apex height and carryFrontStr holds the carry
                    // distance. They are written in the Apex and Carry columns.
                    string carrySideStr = _shotResultHandler[ShotResultEnum.ApexHeight].OnValueChanged(shotResult.ApexHeight, "N1");
                    string carryFrontStr = _shotResultHandler[ShotResultEnum.CarryDistance].OnValueChanged(shotResult.CarryDistance, "N1");
                    string totalStr = _shotResultHandler[ShotResultEnum.TotalDistance].OnValueChanged(shotResult.TotalDistance, "N1");
                    string sideErrorStr = _shotResultHandler[ShotResultEnum.SideError].OnValueChanged(shotResult.SideError, "N1");
                    string landingAngleStr = _shotResultHandler[ShotResultEnum.LandingAngle].OnValueChanged(shotResult.LandingAngle, "N1");
                    // The club-data handlers take no validity flag; they get only the value and a
                    // format.
                    string pathStr = _clubDataHandler[ClubDataEnum.Path].ToShotLogView(clubData.Path, "F1");
                    string faceAngleStr = _clubDataHandler[ClubDataEnum.FaceAngle].ToShotLogView(clubData.FaceAngle, "F1");
                    string attackAngleStr = _clubDataHandler[ClubDataEnum.AttackAngle].ToShotLogView(clubData.AttackAngle, "F1");
                    string dynamicLoftStr = _clubDataHandler[ClubDataEnum.DynamicLoft].ToShotLogView(clubData.DynamicLoft, "F1");

                    // The cell order must stay in step with the header above. Reordering either
                    // one shifts values under the wrong titles.
                    stringBuilder.AppendLine(
                        $"{j}," +
                        $"{speedStr},{launchDirectionStr},{launchAngleStr},{spinRateStr},{spinAxisStr},{backSpinStr},{sideSpinStr}," +
                        $"{carrySideStr},{carryFrontStr},{totalStr},{sideErrorStr},{landingAngleStr}," +
                        $"{pathStr},{faceAngleStr},{attackAngleStr},{dynamicLoftStr}");
                }

                // Averages are taken over the shots of this club only, after all of its rows are
                // written.
                var averageSD = IVShotData.Average(shotDatas);
                var averageSR = IVShotResult.Average(shotResults);
                var averageCD = IVClubData.Average(clubDatas);

                // The averaged values go through the same handlers as single shots, so they use
                // the same display rules and formats.
                string speedStr_A = _shotDataHandler[ShotDataEnum.Speed].OnValueChanged(averageSD.Speed, averageSD.IsValidSpeed, "N1");
                string launchAngleStr_A = _shotDataHandler[ShotDataEnum.Angle].OnValueChanged(averageSD.Angle, averageSD.IsValidAngle, "N1");
                string launchDirectionStr_A = _shotDataHandler[ShotDataEnum.Direction].OnValueChanged(averageSD.Direction, averageSD.IsValidDirection, "F1");
                string spinRateStr_A = _shotDataHandler[ShotDataEnum.SpinRate].OnValueChanged(averageSD.SpinRate, averageSD.IsValidSpinRate, "F0");
                string spinAxisStr_A = _shotDataHandler[ShotDataEnum.SpinAxis].OnValueChanged(averageSD.SpinAxis, averageSD.IsValidSpinAxis, "N1");
                string backSpinStr_A = _shotDataHandler[ShotDataEnum.BackSpin].OnValueChanged(averageSD.BackSpin, averageSD.IsValidBackSpin, "F0");
                string sideSpinStr_A = _shotDataHandler[ShotDataEnum.SideSpin].OnValueChanged(averageSD.SideSpin, averageSD.IsValidSideSpin, "F0");
                string carrySideStr_A = _shotResultHandler[ShotResultEnum.ApexHeight].OnValueChanged(averageSR.ApexHeight, "N1");
                string carryFrontStr_A = _shotResultHandler[ShotResultEnum.CarryDistance].OnValueChanged(averageSR.CarryDistance, "N1");
                string totalStr_A = _shotResultHandler[ShotResultEnum.TotalDistance].OnValueChanged(averageSR.TotalDistance, "N1");
                string sideErrorStr_A = _shotResultHandler[ShotResultEnum.SideError].OnValueChanged(averageSR.SideError, "N1");
                string landingAngleStr_A = _shotResultHandler[ShotResultEnum.LandingAngle].OnValueChanged(averageSR.LandingAngle, "N1");
                string pathStr_A = _clubDataHandler[ClubDataEnum.Path].ToShotLogView(averageCD.Path, "F1");
                string faceAngleStr_A = _clubDataHandler[ClubDataEnum.FaceAngle].ToShotLogView(averageCD.FaceAngle, "F1");
                string attackAngleStr_A = _clubDataHandler[ClubDataEnum.AttackAngle].ToShotLogView(averageCD.AttackAngle, "F1");
                string dynamicLoftStr_A = _clubDataHandler[ClubDataEnum.DynamicLoft].ToShotLogView(averageCD.DynamicLoft, "F1");

                // The leading empty cell leaves the Club column blank and puts "Average" under
                // Index.
                stringBuilder.AppendLine(
                    ",Average," +
                    $"{speedStr_A},{launchDirectionStr_A},{launchAngleStr_A},{spinRateStr_A},{spinAxisStr_A},{backSpinStr_A},{sideSpinStr_A}," +
                    $"{carrySideStr_A},{carryFrontStr_A},{totalStr_A},{sideErrorStr_A},{landingAngleStr_A}," +
                    $"{pathStr_A},{faceAngleStr_A},{attackAngleStr_A},{dynamicLoftStr_A}");

                // Deviation takes the average just computed, so these calls must follow the
                // averaging step.
                var deviationSD = IVShotData.Deviation(shotDatas, averageSD);
                var deviationSR = IVShotResult.Deviation(shotResults, averageSR);
                var deviationCD = IVClubData.Deviation(clubDatas, averageCD);

                // Deviation values are printed directly with format specifiers rather than through
                // the handlers, so no validity flag or handler conversion is applied to them.
                stringBuilder.AppendLine(
                    $",Deviation," +
                    $"{deviationSD.Speed:F1},{deviationSD.Direction:F1},{deviationSD.Angle:F1},{deviationSD.SpinRate:F0},{deviationSD.SpinAxis:F1},{deviationSD.BackSpin:F0},{deviationSD.SideSpin:F1}," +
                    $"{deviationSR.ApexHeight:F1},{deviationSR.CarryDistance:F1},{deviationSR.TotalDistance:F1},{deviationSR.SideError:F1},{deviationSR.LandingAngle:F1}," +
                    $"{deviationCD.Path:F1},{deviationCD.FaceAngle:F1},{deviationCD.AttackAngle:F1},{deviationCD.DynamicLoft:F1}");
            }
        }

        // The result holds one section per club present, in enum order, each ending with its
        // Average and Deviation rows.
        return stringBuilder.ToString();
    }

    /// <summary>
    /// Fills _texts[0] through _texts[16] in order, 17 fields in all, so the array must hold at
    /// least 17 elements. The club column comes first, then the same 16 measurements as the CSV.
    /// </summary>
    public override void ToTuple(ref TMP_Text[] _texts, IVShotLog log)
    {
        // Parses the three JSON payloads stored on the log before any field is formatted.
        IVShotData shotData = IVShotData.FromJson(log.ShotData);
        IVShotResult shotResult = IVShotResult.FromJson(log.ShotResult);
        IVClubData clubData = IVClubData.FromJson(log.ClubData);

        int index = 0;
        // The club name is looked up even when it will not be shown.
        string title = SingletonMonoBehaviour<IVClubInfoManager>.Instance.AllClubInfoSO.FindClubInfo(log.ClubType).fullName;
        // A log with SessionID 0 shows "-" instead of the club name in the first field.
        _texts[index++].text = log.SessionID == 0 ? "-" : title;
        string speedStr = _shotDataHandler[ShotDataEnum.Speed].OnValueChanged(shotData.Speed, shotData.IsValidSpeed, "N1");
        _texts[index++].text = speedStr;
        string launchDirectionStr = _shotDataHandler[ShotDataEnum.Direction].OnValueChanged(shotData.Direction, shotData.IsValidDirection, "F1");
        _texts[index++].text = launchDirectionStr;
        string launchAngleStr = _shotDataHandler[ShotDataEnum.Angle].OnValueChanged(shotData.Angle, shotData.IsValidAngle, "N1");
        _texts[index++].text = launchAngleStr;
        string spinRateStr = _shotDataHandler[ShotDataEnum.SpinRate].OnValueChanged(shotData.SpinRate, shotData.IsValidSpinRate, "F0");
        _texts[index++].text = spinRateStr;
        string spinAxisStr = _shotDataHandler[ShotDataEnum.SpinAxis].OnValueChanged(shotData.SpinAxis, shotData.IsValidSpinAxis, "N1");
        _texts[index++].text = spinAxisStr;
        string backSpinStr = _shotDataHandler[ShotDataEnum.BackSpin].OnValueChanged(shotData.BackSpin, shotData.IsValidBackSpin, "F0");
        _texts[index++].text = backSpinStr;
        string sideSpinStr = _shotDataHandler[ShotDataEnum.SideSpin].OnValueChanged(shotData.SideSpin, shotData.IsValidSideSpin, "F0");
        _texts[index++].text = sideSpinStr;
        // From here on, the field order matches the measurement order of the CSV row: apex, carry,
        // total, side error and landing angle, then the four club values.
        string carryHighStr = _shotResultHandler[ShotResultEnum.ApexHeight].OnValueChanged(shotResult.ApexHeight, "N1");
        _texts[index++].text = carryHighStr;
        string carrySideStr = _shotResultHandler[ShotResultEnum.CarryDistance].OnValueChanged(shotResult.CarryDistance, "N1");
        _texts[index++].text = carrySideStr;
        string totalStr = _shotResultHandler[ShotResultEnum.TotalDistance].OnValueChanged(shotResult.TotalDistance, "N1");
        _texts[index++].text = totalStr;
        string sideErrorStr = _shotResultHandler[ShotResultEnum.SideError].OnValueChanged(shotResult.SideError, "N1");
        _texts[index++].text = sideErrorStr;
        string landingAngleStr = _shotResultHandler[ShotResultEnum.LandingAngle].OnValueChanged(shotResult.LandingAngle, "N1");
        _texts[index++].text = landingAngleStr;
        string pathStr = _clubDataHandler[ClubDataEnum.Path].ToShotLogView(clubData.Path, "F1");
        _texts[index++].text = pathStr;
        string faceAngleStr = _clubDataHandler[ClubDataEnum.FaceAngle].ToShotLogView(clubData.FaceAngle, "F1");
        _texts[index++].text = faceAngleStr;
        string attackAngleStr = _clubDataHandler[ClubDataEnum.AttackAngle].ToShotLogView(clubData.AttackAngle, "F1");
        _texts[index++].text = attackAngleStr;
        string dynamicLoftStr = _clubDataHandler[ClubDataEnum.DynamicLoft].ToShotLogView(clubData.DynamicLoft, "F1");
        _texts[index++].text = dynamicLoftStr;
    }
}
