/*
 * SimpleSQL table row for a bag preset, with an auto-increment ID and a unique name used for
 * ordering.
 */
using SimpleSQL;

public class IVMyBagPreset
{
    [PrimaryKey, AutoIncrement]
    public int MyBagID { get; set; } // 프리셋의 고유 ID

    [Unique, Indexed, NotNull]
    public string Name { get; set; } // 프리셋의 이름

    public int CompareByName(IVMyBagPreset other)
    {
        return Name.CompareTo(other.Name);
    }
}
