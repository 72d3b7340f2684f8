/*
 * Fills a row from one log's stored JSON. The shot data, shot result and club data are parsed on
 * every call, then written into the columns in a fixed order starting with the club type.
 * EmptyTuple puts a dash in every column.
 */
using TMPro;
using UnityEngine;

public class IVShotLogRowDeviationDR : IVShotLogRow
{
    [Space]
    [SerializeField]
    private TMP_Text[] _columns;

    public override void EmptyTuple()
    {
        int size = _columns.Length;

        for (int i = 0; i < size; i++)
        {
            _columns[i].text = "-";
        }
    }

    public override void UpdateTuple()
    {
        IVShotData shotData = IVShotData.FromJson(_log.ShotData);
        IVShotResult shotResult = IVShotResult.FromJson(_log.ShotResult);
        IVClubData clubData = IVClubData.FromJson(_log.ClubData);

        // The order must match the _columns array set in the Inspector, which needs at least 17
        // entries. Values use one decimal, except spin rate, backspin and sidespin, which use
        // none.
        int column = 0;
        string clubType = _log.ClubType.ToString();
        // A log with SessionID 0 shows a dash instead of its club type.
        _columns[column++].text = _log.SessionID == 0 ? "-" : clubType;
        _columns[column++].text = shotData.Speed.ToString("F1");             // 구속
        _columns[column++].text = shotData.Direction.ToString("F1");        // 방향
        _columns[column++].text = shotData.Angle.ToString("F1");            // 발사각
        _columns[column++].text = shotData.SpinRate.ToString("F0");         // 스핀량
        _columns[column++].text = shotData.SpinAxis.ToString("F1");         // 스핀축
        _columns[column++].text = shotData.BackSpin.ToString("F0");         // 백스핀량
        _columns[column++].text = shotData.SideSpin.ToString("F0");         // 좌우회전값

        _columns[column++].text = shotResult.ApexHeight.ToString("F1");         // 최고높이
        _columns[column++].text = shotResult.CarryDistance.ToString("F1");      // 탄도거리
        _columns[column++].text = shotResult.TotalDistance.ToString("F1");      // 총비거리
        _columns[column++].text = shotResult.SideError.ToString("F1");          // 좌우이탈
        _columns[column++].text = shotResult.LandingAngle.ToString("F1");       // 낙하각
        _columns[column++].text = clubData.Path.ToString("F1");                 // 스윙패스
        _columns[column++].text = clubData.FaceAngle.ToString("F1");            // 페이스앵글
        _columns[column++].text = clubData.AttackAngle.ToString("F1");          // 타격각
        _columns[column++].text = clubData.DynamicLoft.ToString("F1");          // 헤드로프트
    }
}
