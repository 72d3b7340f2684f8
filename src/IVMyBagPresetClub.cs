using SimpleSQL;

/// <summary>
/// One club row in a preset, linked by MyBagID, which is indexed for lookup per preset.
/// </summary>
public class IVMyBagPresetClub
{
    [PrimaryKey, AutoIncrement]
    public int ClubID { get; set; }         // 각 클럽의 고유 ID

    [Indexed]
    public int MyBagID { get; set; }      // Preset의 Id

    public IVClubTypeEnum ClubType { get; set; } // 클럽 타입

    public int TargetDistance { get; set; } // 타겟 거리
    
    /// <summary>
    /// Rows saved without this column read as false.
    /// </summary>
    [Default(false)]
    public bool IsSwingStick { get; set; } // 스윙 스틱 여부
}
