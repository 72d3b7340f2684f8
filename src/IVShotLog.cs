/*
 * SimpleSQL row for one shot, linked to a session by SessionID, with club type and target distance
 * indexed and shot, result and club data stored as strings. Two nested comparers sort logs by club
 * or by target distance, and both fall back to ShotID.
 */
using System.Collections.Generic;
using SimpleSQL;

public class IVShotLog
{
    [PrimaryKey]
    [AutoIncrement]
    public int ShotID { get; set; }
    [NotNull]
    public int SessionID { get; set; }
    [Indexed]
    [NotNull] // Cannot be null
    public IVClubTypeEnum ClubType { get; set; }
    [Indexed]
    public int TargetDistance { get; set; }
    public HandedOption HandedOption { get; set; }
    public string Mode { get; set; }
    public string GreenSpeed { get; set; }
    public string ShotData { get; set; }
    public string ShotResult { get; set; }
    public string ClubData { get; set; }
    public DistanceUnitOption DistanceUnitOption { get; set; }
    public SpeedUnitOption SpeedUnitOption { get; set; }
    
    public class CompareByClub : IComparer<IVShotLog>
    {
        /// <summary>
        /// Enum comparison follows the enum's underlying numeric values, so the club order is
        /// declaration order.
        /// </summary>
        public int Compare(IVShotLog a, IVShotLog b)
        {
            var result = a.ClubType.CompareTo(b.ClubType);
            if (result != 0)
            {
                return result;
            }
            // The ShotID tie-break gives a total order, so sorts are repeatable even for equal
            // clubs.
            return a.ShotID.CompareTo(b.ShotID);
        }
    }
  
    public class CompareByTargetDistance : IComparer<IVShotLog>
    {
        public int Compare(IVShotLog a, IVShotLog b)
        {
            var result = a.TargetDistance.CompareTo(b.TargetDistance);
            if (result != 0)
            {
                return result;
            }
            return a.ShotID.CompareTo(b.ShotID);
        }
    }
    
    }
