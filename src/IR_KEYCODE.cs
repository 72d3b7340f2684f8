/// <summary>
/// Remote key codes as unsigned values; IR_POWER and IR_STAT take the two highest uint values.
/// </summary>
internal enum IR_KEYCODE : uint
{
    IR_MENU = 139,
    IR_BACK = 158,
    IR_UP = 103,
    IR_DOWN = 108,
    IR_LEFT = 105,
    IR_RIGHT = 106,
    IR_OK = 352,
    IR_MULLIGAN = 131,
    IR_MUTE = 113,
    IR_HELP = 138,
    IR_CLUB_UP = 104,
    IR_CLUB_DOWN = 109,
    IR_POWER = 0xFFFFFFFF,
    IR_STAT = 0xFFFFFFFE
}
