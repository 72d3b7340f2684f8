/*
 * Checks how IVLevelBonusCalculator.LevelBonus adjusts a shot and the wind by player level, target
 * distance and lie. Each case feeds in a fixed shot and reads back the changed values.
 */
using Xunit;

// Lie penalty and level bonus.
public class ShotRulesTests
{
    /// <summary>
    /// Every case starts from the given speed, with direction, spin axis and wind all at 10, so
    /// each asserted value shows the scale LevelBonus applied. Wind is passed by ref, so its change
    /// comes back in the tuple.
    /// </summary>
    static (IVShotData shot, float wind) Bonus(int level, float target, IVFieldChecker.MaskType lie, float speed)
    {
        var shot = new IVShotData { Speed = speed, Direction = 10, SpinAxis = 10 };
        float wind = 10;
        new IVLevelBonusCalculator().LevelBonus(target, lie, shot, ref wind, false, level);
        return (shot, wind);
    }

    [Fact]
    public void LevelBonusSoftensByLevelAndRaisesWeakAmateurShots()
    {
        var pro = Bonus(2, 100, IVFieldChecker.MaskType.MT_FAIRWAY, 20);
        Assert.Equal((20f, 10f, 10f, 10f), (pro.shot.Speed, pro.shot.Direction, pro.shot.SpinAxis, pro.wind));
        var semi = Bonus(1, 100, IVFieldChecker.MaskType.MT_FAIRWAY, 20);
        // Level 2 changes nothing, while level 1 keeps speed and direction but scales spin axis
        // and wind from 10 to 7.
        Assert.Equal((20f, 10f, 7f, 7f), (semi.shot.Speed, semi.shot.Direction, semi.shot.SpinAxis, semi.wind));

        var amateur = Bonus(0, 100, IVFieldChecker.MaskType.MT_FAIRWAY, 20);
        // Level 0 cuts direction and wind to 3, and raises a speed of 20 toward a 100 target by 1
        // + 20/39, giving about 30.26.
        Assert.Equal(3f, amateur.shot.Direction, 3);
        Assert.Equal(3f, amateur.wind, 3);
        Assert.Equal(20f * (1 + 20f / 39f), amateur.shot.Speed, 2);
        // The table caps the raised speed at 90% of the row's speed (row "under 105": 36).
        Assert.Equal(36f, Bonus(0, 100, IVFieldChecker.MaskType.MT_FAIRWAY, 35).shot.Speed, 3);
        // Short targets and the green get no raise.
        Assert.Equal(20f, Bonus(0, 60, IVFieldChecker.MaskType.MT_FAIRWAY, 20).shot.Speed);
        Assert.Equal(20f, Bonus(0, 100, IVFieldChecker.MaskType.MT_GREEN, 20).shot.Speed);
    }
}
