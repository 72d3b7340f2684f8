/// <summary>
/// Sets a ball physics shot penalty multiplier. Tee shots get 1 whatever the field. Field 3 gets
/// 0.9, field 4 gets 0.8, and field 6 gets 0.6 under distance 50, otherwise 0.8.
/// </summary>
public class IVShotPaneltyCalculator
{
    
    public void ShotPanelty(IVBallPhysics phys , int field , float distance , bool isTeeShot)
    {
        //팁샷 패널티 1
        if (isTeeShot)
        {
            phys.SetShotPanelty(1);
            return;
        }

        //러프 0.9
        //벙커 0.8
        if (field == 3)
        {
            phys.SetShotPanelty(0.9f);
        }
        else if (field == 4)
        {
            phys.SetShotPanelty(0.8f);
        }
        else if (field == 6)
        {
            // A distance of exactly 50 takes the 0.8 branch.
            if (distance < 50)
            {
                phys.SetShotPanelty(0.6f);
            }
            else
            {
                phys.SetShotPanelty(0.8f);
            }
        }
        else
        {
            // Any other field value, including unknown ones, gets no penalty.
            phys.SetShotPanelty(1);
        }
        //길이 50 이상이면 0.8 미만이면 0.6
    }
}
