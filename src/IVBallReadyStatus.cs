/// <summary>
/// Ball detection states, with NoFound at 0 and therefore the default.
/// </summary>
public enum IVBallReadyStatus
{
    NoFound,
    Found,
    BallReady,
    StickReady
}
