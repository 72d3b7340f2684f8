/*
 * Fills a row straight from a log's JSON: a fixed dash, then speed and direction from the shot
 * data, then total distance and distance to hole from the result, each with one decimal. _columns
 * needs at least five entries.
 */
using TMPro;
using UnityEngine;

public class IVShotLogRowDevationPT : IVShotLogRow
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

        int column = 0;
        _columns[column++].text = "-";
        _columns[column++].text = shotData.Speed.ToString("F1");
        _columns[column++].text = shotData.Direction.ToString("F1");
        _columns[column++].text = shotResult.TotalDistance.ToString("F1");
        _columns[column++].text = shotResult.DistanceToHole.ToString("F1");
    }
}
