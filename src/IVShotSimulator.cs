/*
 * Runs the ball physics' offline simulation for a flight or a putt and copies its output into the
 * shared IVGameData.SimulationResult. Both methods overwrite and return that object rather than
 * creating a new result. A flight also derives apex, carry, side error, run and distance to hole.
 * A putt fills only start, target, stop and total distance, so its other fields keep values from
 * earlier simulations. Both raise ShotSimulated after storing their results.
 */
using UnityEngine;
using UnityEngine.Serialization;

public class IVShotSimulator
{
    public IVShotResult SimulateFlight(IVBallPhysics phy, Vector3 startPosition, Vector3 targetPosition,
        IVShotData shotData, float wspd, float wdir, float deg, float smeter, bool ismesh)
    {
        IVGameData.SimulationResult.StartPosition = startPosition;
        IVGameData.SimulationResult.TargetPosition = targetPosition;
        phy.sim_flight(startPosition, targetPosition, Time.fixedDeltaTime, shotData.Speed, shotData.Angle,
            shotData.Direction, shotData.SpinRate, shotData.SpinAxis, wspd, wdir, deg, smeter, ismesh);

        IVGameData.SimulationResult.ApexPosition = phy._sim_apex;
        // The physics reports apex and carry as step indices, so times are the index times the
        // fixed step; index 150 at 0.02 s is 3 s.
        IVGameData.SimulationResult.ApexTime = phy._sim_apex_index * Time.fixedDeltaTime;
        IVGameData.SimulationResult.CarryPosition = phy._sim_carry;
        IVGameData.SimulationResult.CarryTime = phy._sim_carry_index * Time.fixedDeltaTime;
        IVGameData.SimulationResult.CarryIndex = phy._sim_carry_index;
        IVGameData.SimulationResult.ApexIndex = phy._sim_apex_index;
        IVGameData.SimulationResult.LandingAngle = phy._sim_landing_angle;
        IVGameData.SimulationResult.BallPostions.Clear();
        // Copies only positions before the stop index, so samples past the stop are left out of
        // the path.
        for (int i = 0; i < phy._sim_stop_index; i++)
        {
            IVGameData.SimulationResult.BallPostions.Add(phy._sim_pos[i]);
        }

        IVGameData.SimulationResult.StopPosition = phy._sim_total;
        IVGameData.SimulationResult.TotalDistance = phy.GetSimDistance();
        IVGameData.SimulationResult.CalcuateApexHeight();
        IVGameData.SimulationResult.CalcuateCarryDistance();
        IVGameData.SimulationResult.SideError = IVGameData.SimulationResult.GetCarrySideError();
        IVGameData.SimulationResult.CalcuateRunDistance();
        IVGameData.SimulationResult.DistanceToHole =
            IVGameData.SimulationResult.GetDistanceToHole(IVGameData.HolecupPosition);

        IVGameEvent.RaiseEvent(IVGameEventEnum.ShotSimulated);
        return IVGameData.SimulationResult;
    }

    public IVShotResult SimulatePutt(IVBallPhysics phy, Vector3 startPosition, Vector3 targetPosition,
        IVShotData shotData, float wspd, float wdir, float deg, float smeter, bool ismesh)
    {
        IVGameData.SimulationResult.StartPosition = startPosition;
        IVGameData.SimulationResult.TargetPosition = targetPosition;
        phy.sim_putt(startPosition, targetPosition, Time.fixedDeltaTime, shotData.Speed, shotData.Angle,
            shotData.Direction, shotData.SpinRate, shotData.SpinAxis, wspd, wdir, deg, smeter, ismesh);
        // No path, apex or carry is copied here, so those fields keep whatever a previous flight
        // stored.
        IVGameData.SimulationResult.StopPosition = phy._sim_total;
        IVGameData.SimulationResult.TotalDistance = phy.GetSimDistance();

        IVGameEvent.RaiseEvent(IVGameEventEnum.ShotSimulated);
        return IVGameData.SimulationResult;
    }
}
