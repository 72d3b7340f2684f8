/// <summary>
/// Club types numbered from Driver at 0 through Putter at 24, in declaration order.
/// </summary>
public enum IVClubTypeEnum
{
    Driver = 0,
    Wood2,
    Wood3,
    Wood4,
    Wood5,
    Wood6,
    Wood7,
    Hybrid2,
    Hybrid3,
    Hybrid4,
    Hybrid5,
    Hybrid6,
    Hybrid7,
    Iron3,
    Iron4,
    Iron5,
    Iron6,
    Iron7,
    Iron8,
    Iron9,
    P_Wedge,
    G_Wedge,
    S_Wedge,
    L_Wedge,
    Putter
}
