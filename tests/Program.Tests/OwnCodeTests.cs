using UnityEngine;
using UnityEngine.Host;
using Xunit;

// The project's own code that was missing (IVUtil, IVClubInfoSO, IVAllClubInfoSO), through its callers.
public class OwnCodeTests
{
    [Fact]
    public void ShotResultTextFollowsTheDistanceUnit()
    {
        TestHost.NewDataFolder();
        if (Object.FindObjectOfType<IVGameSettingManager>() == null)
            HostObjects.Build(typeof(IVGameSettingManager), "IVGameSettingManager", false);
        var carry = IVShotResultHandlerFactory.GetHandler(ShotResultEnum.CarryDistance);
        var total = IVShotResultHandlerFactory.GetHandler(ShotResultEnum.TotalDistance);
        IVGameData.ShotData.IsPutt = false;
        IVGameSettingManager.DistanceUnit = DistanceUnitOption.Meter;
        Assert.Equal("100.0", carry.OnValueChanged(100));
        IVGameSettingManager.DistanceUnit = DistanceUnitOption.YardYard;
        Assert.Equal("109.4", carry.OnValueChanged(100));
        Assert.EndsWith("10.9", IVShotResultHandlerFactory.GetHandler(ShotResultEnum.SideError).OnValueChanged(10));
        // A putt in yards and feet reads in feet and inches.
        IVGameData.ShotData.IsPutt = true;
        IVGameSettingManager.DistanceUnit = DistanceUnitOption.YardFeet;
        Assert.Equal("3' 6\"", total.OnValueChanged(3.5f * 0.3048f));
        IVGameData.ShotData.IsPutt = false;
    }

    static IVClubInfoSO Club(IVClubTypeEnum type, float distance)
    {
        var c = ScriptableObject.CreateInstance<IVClubInfoSO>();
        c.type = type; c.targetDistance = distance; c.isIncludedInBag = true;
        return c;
    }

    [Fact]
    public void BagPicksTheClubForTheDistance()
    {
        var all = ScriptableObject.CreateInstance<IVAllClubInfoSO>();
        all.clubInfos = new[] { Club(IVClubTypeEnum.Putter, 30), Club(IVClubTypeEnum.Driver, 230), Club(IVClubTypeEnum.Iron7, 150), Club(IVClubTypeEnum.Iron9, 120) };
        var bag = ScriptableObject.CreateInstance<IVMyBagSO>();
        bag.Init(all);
        Assert.Equal(IVClubTypeEnum.Iron9, bag.GetClubByDistance(110, false, false).type);
        Assert.Equal(IVClubTypeEnum.Iron7, bag.GetClubByDistance(149.8f, false, false).type);
        // Past the longest club: the driver off the tee, else the shortest club that is not the putter.
        Assert.Equal(IVClubTypeEnum.Driver, bag.GetClubByDistance(260, true, false).type);
        Assert.Equal(IVClubTypeEnum.Driver, bag.GetClubByDistance(260, false, false).type);
        Assert.Equal(IVClubTypeEnum.Putter, bag.GetClubByDistance(5, false, true).type);
        // The list goes back to type order for the up/down buttons.
        Assert.Equal(IVClubTypeEnum.Driver, bag.clubs[0].type);
    }
}
