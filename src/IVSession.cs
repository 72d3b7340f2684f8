/*
 * SimpleSQL row for one practice session, with an auto-incremented key and a comparer that orders
 * sessions by their LastModified text.
 */
using System;
using SimpleSQL;

public class IVSession
{
    [PrimaryKey]
    [AutoIncrement]
    public int SessionID { get; set; }
    public string Name { get; set; }
	public int Mode  { get; set; }
	    
    public string CreatedAt { get; set; }
    
	public string LastModified  { get; set; }
	public int ShotCount { get; set; }
	public string ShotCountByClub { get; set; }

	/// <summary>
	/// Uses culture-aware string comparison, so the order is chronological only if the timestamps
	/// are stored in a sortable text format.
	/// </summary>
	public int CompareByLastModified(IVSession other)
    {
        return LastModified.CompareTo(other.LastModified);
    }
}
