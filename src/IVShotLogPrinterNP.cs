/*
 * Renders stored shot logs as CSV text and as on-screen text cells. Each log keeps its ball,
 * result and club data as JSON strings, which are parsed per row. Each value is formatted by the
 * inherited handler tables, which take a value, an optional validity flag and a numeric format.
 * ToSCV groups logs by target distance. It writes one row per shot and then one averages row per
 * group, with groups in ascending distance. While it runs, the global IsPutt flag is held at
 * false.
 */
using System.Collections.Generic;
using System.Text;
using System;
using UnityEngine;
using TMPro;
using Newtonsoft.Json;

public class IVShotLogPrinterNP : IVShotLogPrinter
{
    /// <summary>
    /// Distinct target distances in first-seen order, sorted later. The list is rebuilt on every
    /// ToSCV call.
    /// </summary>
    private List<int> _targetDistances;
    public override string ToSCV(List<IVShotLog> shotLogs, string date)
    {
        // With no logs the result is an empty string, with no header lines at all.
        if (shotLogs.Count == 0)
            return string.Empty;

        // The caller's IsPutt value is saved so it can be put back once the CSV is built.
        bool flag = IVGameData.ShotData.IsPutt;
        IVGameData.ShotData.IsPutt = false;

        StringBuilder sb = new StringBuilder();

        // The text already ends in "\r\n", so AppendLine adds a blank line after the title line.
        sb.AppendLine("Dates," + date + ",Place,Closest to Pin" + "\r\n");

        string ssu = IVUtil.CurrentSpeedUnit(false);
        string sdu = IVUtil.CurrentDistanceUnit(false);
        // The header row has 18 columns: Target Distance followed by the 17 names in the format
        // string. Data rows and average rows fill the same 18.
        sb.Append("Target Distance,");
        sb.AppendLine(string.Format("Index,Green Speed,Ball Speed({0}),Launch Angle,Launch Direction,Spin Rate,Spin Axis,Back Spin,Side Spin,Apex({1}),Carry({1}),Total({1}),Distance to Hole({1}),Club Path,Face Angle,Attack Angle, Dynamic Loft", ssu, sdu));

        // Maps each target distance to its logs, kept in input order.
        Dictionary<int, List<IVShotLog>> dic = new Dictionary<int, List<IVShotLog>>();
        _targetDistances = new List<int>();
        foreach (var v in shotLogs)
        {
            // The first log at a distance creates that group and records the distance. Later logs
            // at the same distance only join its list.
            if (dic.TryGetValue(v.TargetDistance, out var list))
                list.Add(v);
            else
            {
                dic.Add(v.TargetDistance, new List<IVShotLog>());
                dic[v.TargetDistance].Add(v);
                _targetDistances.Add(v.TargetDistance);
            }
        }
        // Ascending sort fixes the group order. For example, targets 100, 50 and 100 give the
        // group for 50 first, then the two shots at 100.
        _targetDistances.Sort();
        for (int i = 0; i < _targetDistances.Count; ++i)
        {
            int key = _targetDistances[i];
            // This always succeeds, because every key in the list was added to dic at the same
            // time.
            if (dic.TryGetValue(key, out var list))
            {
                IVShotData sumShotData = new IVShotData();
                IVShotResult sumShotResult = new IVShotResult();
                IVClubData sumClubData = new IVClubData();
                // Only values flagged valid are summed, each counted under its flag. Back and side
                // spin are summed apart, as the rate and axis setters recompute them on sumShotData.
                float backSpinSum = 0, sideSpinSum = 0;
                int speedCount = 0, spinRateCount = 0, spinAxisCount = 0, backSpinCount = 0, sideSpinCount = 0;
                int pathCount = 0, faceAngleCount = 0, attackAngleCount = 0, dynamicLoftCount = 0;
                for (int j = 0; j < list.Count; j++)
                {
                    IVShotLog log = list[j];
                    // Each shot row starts with its group's target distance.
                    sb.Append(string.Format("{0},", log.TargetDistance));

                    IVShotData _shotData = IVShotData.FromJson(log.ShotData);
                    IVShotResult _shotResult = IVShotResult.FromJson(log.ShotResult);
                    IVClubData _clubData = IVClubData.FromJson(log.ClubData);

                    // The returned text is the handler's display form of the value, which it
                    // receives together with its validity flag and numeric format.
                    string speed = _shotDataHandler[ShotDataEnum.Speed].OnValueChanged(_shotData.Speed, _shotData.IsValidSpeed, "N1");
                    if (_shotData.IsValidSpeed) { sumShotData.Speed += _shotData.Speed; speedCount++; }
                    string angle = _shotDataHandler[ShotDataEnum.Angle].OnValueChanged(_shotData.Angle, _shotData.IsValidAngle, "N1");
                    // Angle and direction are summed when valid but have no counters of their own.
                    // Their averages further down divide by speedCount.
                    if (_shotData.IsValidAngle) sumShotData.Angle += _shotData.Angle;
                    string direction = _shotDataHandler[ShotDataEnum.Direction].OnValueChanged(_shotData.Direction, _shotData.IsValidDirection, "F2");
                    if (_shotData.IsValidDirection) sumShotData.Direction += _shotData.Direction;

                    string spinRate = _shotDataHandler[ShotDataEnum.SpinRate].OnValueChanged(_shotData.SpinRate, _shotData.IsValidSpinRate, "F0");
                    if (_shotData.IsValidSpinRate) { sumShotData.SpinRate += _shotData.SpinRate; spinRateCount++; }
                    string spinAxis = _shotDataHandler[ShotDataEnum.SpinAxis].OnValueChanged(_shotData.SpinAxis, _shotData.IsValidSpinAxis, "N1");
                    if (_shotData.IsValidSpinAxis) { sumShotData.SpinAxis += _shotData.SpinAxis; spinAxisCount++; }

                    string backSpin = _shotDataHandler[ShotDataEnum.BackSpin].OnValueChanged(_shotData.BackSpin, _shotData.IsValidBackSpin, "F0");
                    if (_shotData.IsValidBackSpin) { backSpinSum += _shotData.BackSpin; backSpinCount++; }
                    string sideSpin = _shotDataHandler[ShotDataEnum.SideSpin].OnValueChanged(_shotData.SideSpin, _shotData.IsValidSideSpin, "F0");
                    if (_shotData.IsValidSideSpin) { sideSpinSum += _shotData.SideSpin; sideSpinCount++; }


                    // Result values have no validity flags, so every shot's apex, carry, total and
                    // distance to hole is summed.
                    string apex = _shotResultHandler[ShotResultEnum.ApexHeight].OnValueChanged(_shotResult.ApexHeight, "N1");
                    sumShotResult.ApexHeight += _shotResult.ApexHeight;
                    string carry = _shotResultHandler[ShotResultEnum.CarryDistance].OnValueChanged(_shotResult.CarryDistance, "N1");
                    sumShotResult.CarryDistance += _shotResult.CarryDistance;
                    string total = _shotResultHandler[ShotResultEnum.TotalDistance].OnValueChanged(_shotResult.TotalDistance, "N1");
                    sumShotResult.TotalDistance += _shotResult.TotalDistance;
                    string dth = _shotResultHandler[ShotResultEnum.DistanceToHole].OnValueChanged(_shotResult.DistanceToHole, "N1");
                    sumShotResult.DistanceToHole += _shotResult.DistanceToHole;

                    string path = _clubDataHandler[ClubDataEnum.Path].OnValueChanged(_clubData.Path, _clubData.IsValidPath, format:"F1", useSymbol:false);
                    if (_clubData.IsValidPath) { sumClubData.Path += _clubData.Path; pathCount++; }
                    string faceAngle = _clubDataHandler[ClubDataEnum.FaceAngle].OnValueChanged(_clubData.FaceAngle, _clubData.IsValidFaceAngle, format:"F1", useSymbol:false);
                    if (_clubData.IsValidFaceAngle) { sumClubData.FaceAngle += _clubData.FaceAngle; faceAngleCount++; }
                    string attackAngle = _clubDataHandler[ClubDataEnum.AttackAngle].OnValueChanged(_clubData.AttackAngle, _clubData.IsValidAttackAngle, format:"F1", useSymbol:false);
                    if (_clubData.IsValidAttackAngle) { sumClubData.AttackAngle += _clubData.AttackAngle; attackAngleCount++; }
                    string dynamicLoft = _clubDataHandler[ClubDataEnum.DynamicLoft].OnValueChanged(_clubData.DynamicLoft, _clubData.IsValidDynamicLoft, format:"F1", useSymbol:false);
                    if (_clubData.IsValidDynamicLoft) { sumClubData.DynamicLoft += _clubData.DynamicLoft; dynamicLoftCount++; }

                    // j is the shot's index within its group and starts at 0 for each new
                    // distance.
                    sb.AppendLine(string.Format("{0},{1},{2},{3},{4},{5},{6},{7},{8},{9},{10},{11},{12},{13},{14},{15},{16}",
                j, log.GreenSpeed, speed, angle, direction, spinRate, spinAxis, backSpin, sideSpin, apex, carry, total, dth, path, faceAngle, attackAngle, dynamicLoft));
                }
                // Each average divides by its count of valid values, and is valid when there was
                // one (a zero count leaves the sum of 0). Example: speeds 60 and 64 average to 62.
                sumShotData.Speed /= Mathf.Max(speedCount, 1);
                string speedAvg = _shotDataHandler[ShotDataEnum.Speed].OnValueChanged(sumShotData.Speed, speedCount > 0, "N1");
                // Angle and direction are divided by speedCount and marked valid when speedCount >
                // 0. The average direction is formatted with "N1", while each shot row uses "F2".
                sumShotData.Angle /= Mathf.Max(speedCount, 1);
                string angleAvg = _shotDataHandler[ShotDataEnum.Angle].OnValueChanged(sumShotData.Angle, speedCount > 0, "N1");
                sumShotData.Direction /= Mathf.Max(speedCount, 1);
                string directionAvg = _shotDataHandler[ShotDataEnum.Direction].OnValueChanged(sumShotData.Direction, speedCount > 0, "N1");

                sumShotData.SpinRate /= Mathf.Max(spinRateCount, 1);
                string spinRateAvg = _shotDataHandler[ShotDataEnum.SpinRate].OnValueChanged(sumShotData.SpinRate, spinRateCount > 0, "F0");
                sumShotData.SpinAxis /= Mathf.Max(spinAxisCount, 1);
                string spinAxisAvg = _shotDataHandler[ShotDataEnum.SpinAxis].OnValueChanged(sumShotData.SpinAxis, spinAxisCount > 0, "N1");

                // The spin averages are assigned from the separate sums, which replaces whatever
                // the rate and axis setters left in these fields.
                sumShotData.BackSpin = backSpinSum / Mathf.Max(backSpinCount, 1);
                string backSpinAvg = _shotDataHandler[ShotDataEnum.BackSpin].OnValueChanged(sumShotData.BackSpin, backSpinCount > 0, "F0");
                sumShotData.SideSpin = sideSpinSum / Mathf.Max(sideSpinCount, 1);
                string sideSpinAvg = _shotDataHandler[ShotDataEnum.SideSpin].OnValueChanged(sumShotData.SideSpin, sideSpinCount > 0, "F0");

                // Result averages divide by every shot in the group. A group always has at least
                // one log, so the divisor is never 0. For example, carries of 150, 160 and 170
                // average to 160.
                sumShotResult.ApexHeight /= list.Count;
                string apexAvg = _shotResultHandler[ShotResultEnum.ApexHeight].OnValueChanged(sumShotResult.ApexHeight, "N1");
                sumShotResult.CarryDistance /= list.Count;
                string carryAvg = _shotResultHandler[ShotResultEnum.CarryDistance].OnValueChanged(sumShotResult.CarryDistance, "N1");
                sumShotResult.TotalDistance /= list.Count;
                string totalAvg = _shotResultHandler[ShotResultEnum.TotalDistance].OnValueChanged(sumShotResult.TotalDistance, "N1");
                sumShotResult.DistanceToHole /= list.Count;
                string dthAvg = _shotResultHandler[ShotResultEnum.DistanceToHole].OnValueChanged(sumShotResult.DistanceToHole, "N1");

                sumClubData.Path /= Mathf.Max(pathCount, 1);
                string pathAvg = _clubDataHandler[ClubDataEnum.Path].OnValueChanged(sumClubData.Path, pathCount > 0, format:"F1", useSymbol:false);
                sumClubData.FaceAngle /= Mathf.Max(faceAngleCount, 1);
                string faceAngleAvg = _clubDataHandler[ClubDataEnum.FaceAngle].OnValueChanged(sumClubData.FaceAngle, faceAngleCount > 0, format:"F1", useSymbol:false);
                sumClubData.AttackAngle /= Mathf.Max(attackAngleCount, 1);
                string attackAngleAvg = _clubDataHandler[ClubDataEnum.AttackAngle].OnValueChanged(sumClubData.AttackAngle, attackAngleCount > 0, format:"F1", useSymbol:false);
                sumClubData.DynamicLoft /= Mathf.Max(dynamicLoftCount, 1);
                string dynamicLoftAvg = _clubDataHandler[ClubDataEnum.DynamicLoft].OnValueChanged(sumClubData.DynamicLoft, dynamicLoftCount > 0, format:"F1", useSymbol:false);
                // The averages row leaves Target Distance and Green Speed empty and puts "Average"
                // in the Index column. The 15 averages follow in the same order as the shot
                // columns.
                sb.AppendLine(",Average,," + speedAvg + "," + angleAvg + "," + directionAvg +
                    "," + spinRateAvg + "," + spinAxisAvg + "," + backSpinAvg + "," + sideSpinAvg + "," + apexAvg + "," + carryAvg + "," + totalAvg +
                    "," + dthAvg + "," + pathAvg + "," + faceAngleAvg + "," + attackAngleAvg + "," + dynamicLoftAvg);
            }

        }
        // IsPutt is put back to the value saved at the start, before the text is returned.
        IVGameData.ShotData.IsPutt = flag;
        return sb.ToString();
    }

    /// <summary>
    /// Fills 16 cells in a fixed order: target, the seven ball values, the four result values, then
    /// the four club values. Unlike the CSV, there is no index or green speed cell. _texts needs at
    /// least 16 entries, or the indexing throws.
    /// </summary>
    public override void ToTuple(ref TMP_Text[] _texts, IVShotLog log)
    {
        IVShotData _shotData = IVShotData.FromJson(log.ShotData);
        IVShotResult _shotResult = IVShotResult.FromJson(log.ShotResult);
        IVClubData _clubData = IVClubData.FromJson(log.ClubData);

        int index = 0;
        string target = log.TargetDistance.ToString("F0");
        // A log with SessionID 0 shows "-" in place of its target distance.
        _texts[index++].text = log.SessionID == 0 ? "-" : target;
        string speed = _shotDataHandler[ShotDataEnum.Speed].OnValueChanged(_shotData.Speed, _shotData.IsValidSpeed, "N1");
        _texts[index++].text = speed;
        string angle = _shotDataHandler[ShotDataEnum.Angle].OnValueChanged(_shotData.Angle, _shotData.IsValidAngle, "N1");
        _texts[index++].text = angle;
        // Direction uses "F2" here, the same as in the CSV shot rows.
        string direction = _shotDataHandler[ShotDataEnum.Direction].OnValueChanged(_shotData.Direction, _shotData.IsValidDirection, "F2");
        _texts[index++].text = direction;
        string spinRate = _shotDataHandler[ShotDataEnum.SpinRate].OnValueChanged(_shotData.SpinRate, _shotData.IsValidSpinRate, "F0");
        _texts[index++].text = spinRate;
        string spinAxis = _shotDataHandler[ShotDataEnum.SpinAxis].OnValueChanged(_shotData.SpinAxis, _shotData.IsValidSpinAxis, "N1");
        _texts[index++].text = spinAxis;

        string backSpin = _shotDataHandler[ShotDataEnum.BackSpin].OnValueChanged(_shotData.BackSpin, _shotData.IsValidBackSpin, "F0");
        _texts[index++].text = backSpin;
        string sideSpin = _shotDataHandler[ShotDataEnum.SideSpin].OnValueChanged(_shotData.SideSpin, _shotData.IsValidSideSpin, "F0");
        _texts[index++].text = sideSpin;

        string apex = _shotResultHandler[ShotResultEnum.ApexHeight].OnValueChanged(_shotResult.ApexHeight, "N1");
        _texts[index++].text = apex;
        string carry = _shotResultHandler[ShotResultEnum.CarryDistance].OnValueChanged(_shotResult.CarryDistance, "N1");
        _texts[index++].text = carry;
        string total = _shotResultHandler[ShotResultEnum.TotalDistance].OnValueChanged(_shotResult.TotalDistance, "N1");
        _texts[index++].text = total;
        string dth = _shotResultHandler[ShotResultEnum.DistanceToHole].OnValueChanged(_shotResult.DistanceToHole, "N1");
        _texts[index++].text = dth;

        string path = _clubDataHandler[ClubDataEnum.Path].OnValueChanged(_clubData.Path, _clubData.IsValidPath, format:"F1", useSymbol:false);
        _texts[index++].text = path;
        string faceAngle = _clubDataHandler[ClubDataEnum.FaceAngle].OnValueChanged(_clubData.FaceAngle, _clubData.IsValidFaceAngle, format:"F1", useSymbol:false);
        _texts[index++].text = faceAngle;
        string attackAngle = _clubDataHandler[ClubDataEnum.AttackAngle].OnValueChanged(_clubData.AttackAngle, _clubData.IsValidAttackAngle, format:"F1", useSymbol:false);
        _texts[index++].text = attackAngle;
        string dynamicLoft = _clubDataHandler[ClubDataEnum.DynamicLoft].OnValueChanged(_clubData.DynamicLoft, _clubData.IsValidDynamicLoft, format:"F1", useSymbol:false);
        _texts[index++].text = dynamicLoft;       
    }
}
