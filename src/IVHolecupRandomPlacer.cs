/*
 * Chooses a random hole cup spot near a hole's marker position. Candidates are drawn uniformly
 * from a 20 by 20 square centered on the marker. A candidate is kept only if nine surrounding
 * sample points all read as green from IVFieldChecker, nearby slopes stay under a limit that
 * tightens as the Stimp green speed rises, and a ray finds the Onemesh layer there. If no
 * candidate succeeds within MaxPlacementAttempts, or a passing candidate gets no Onemesh hit, it
 * falls back to the flattest point on a grid around the marker. Get_grad_mag measures each slope
 * from four terrain raycasts.
 */
using UnityEngine;

public class IVHolecupRandomPlacer : MonoBehaviour
{
    [SerializeField]
    private IVHoleAssetController _holeAssetController;

    /// <summary>
    /// Cap on random draws; when it is reached, the fallback runs.
    /// </summary>
    private const int MaxPlacementAttempts = 1000;

    public Vector3 GetRandomHolecupPosition()
    {
        float greenspeed = IVUtil.GetStimpValue();

        // Seeded with the marker position, which remains the result if the fallback's raycasts
        // also miss. The returned bool is ignored here.
        Vector3 holecupPosition = _holeAssetController.HolePosition;
        Green_hole_pos(_holeAssetController.HolePosition, 20, 20, greenspeed, ref holecupPosition);

        return holecupPosition;
    }

    /// <summary>
    /// Writes the chosen point into holepos. Returns true for a random placement and false when the
    /// fallback grid search ran.
    /// </summary>
    public static bool Green_hole_pos(Vector3 greenCenterPos, float green_w, float green_h, float stimp, ref Vector3 holepos)
    {
        // green_w : Green GameObject's localScale x
        // green_h : Green GameObject's localScale z

        // pos
        float green_pos_x = greenCenterPos.x;
        float green_pos_z = greenCenterPos.z;

        float x = 0.0f, y = 0.0f;
        bool valid_hole = false;

        Vector3 ray_orig;
        ray_orig = new Vector3();
        ray_orig.y = IVGlobalConstants.RayHeight;

        // Reseeds the shared UnityEngine.Random state from the clock, which also sets the sequence
        // any later Random call elsewhere sees.
        UnityEngine.Random.InitState((int)(System.DateTime.Now.Ticks));

        // Loops until a spot passes every check. After MaxPlacementAttempts tries it gives up and uses the fallback.
        int attempts = 0;
        while (!valid_hole && attempts < MaxPlacementAttempts)
        {
            attempts++;
            x = UnityEngine.Random.Range(green_pos_x - green_w / 2, green_pos_x + green_w / 2);
            y = UnityEngine.Random.Range(green_pos_z - green_h / 2, green_pos_z + green_h / 2);

            // Every sample on a ring of radius 3.5 must be green before the slope test runs.
            if (IsInnerGreen(x, y, 3.5f))
            {
                Debug.Log("IsAroundGreen");
                if (Check_hole_location(x, y, stimp))
                {
                    Debug.Log("Check_hole_location");
                    ray_orig.x = x;
                    ray_orig.z = y;
                    RaycastHit hit;
                    if (Physics.Raycast(ray_orig, Vector3.down, out hit, Mathf.Infinity, IVUtil.FindLayerMask("Onemesh")))
                    {
                        holepos = hit.point;
                        valid_hole = true;
                        break;
                    }
                    else if (Physics.Raycast(ray_orig, Vector3.up, out hit, Mathf.Infinity, IVUtil.FindLayerMask("Onemesh")))
                    {
                        holepos = hit.point;
                        valid_hole = true;
                        break;
                    }
                    else
                    {
                        // A candidate that passes both checks but has no Onemesh below or above
                        // ends the loop without success, so the fallback runs instead of another
                        // draw.
                        valid_hole = false;
                        break;
                    }


                }
            }
        }

        if (!valid_hole)
        {
            Debug.LogError("******** Gen_Hole_Pos valid_hole = False!! *********");

            // The grid is 13 × 13 points 0.5 apart, from -3 to +3 around the marker on each axis,
            // and the point with the smallest slope wins. Points that cannot be measured are
            // skipped, and if none can be, the offsets stay 0,0, which is the marker itself.
            float mag = 0.0f, min_mag = 100000.0f;
            int pts_min_x = 0, pts_min_y = 0;


            for (int i = -6; i <= 6; i++)
            {
                for (int j = -6; j <= 6; j++)
                {
                    if (Get_grad_mag(green_pos_x + j * 0.5f, green_pos_z + i * 0.5f, out mag))
                    {
                        if (mag < min_mag)
                        {
                            min_mag = mag;
                            pts_min_x = j;
                            pts_min_y = i;
                        }
                    }
                }
            }

            ray_orig.x = green_pos_x + pts_min_x * 0.5f;
            // The fallback casts from height 20 against all layers, not only Onemesh.
            ray_orig.y = 20;
            ray_orig.z = green_pos_z + pts_min_y * 0.5f;

            {
                RaycastHit hit;
                if (Physics.Raycast(ray_orig, Vector3.down, out hit, Mathf.Infinity))
                {
                    holepos = hit.point;
                }
                else if (Physics.Raycast(ray_orig, Vector3.up, out hit, Mathf.Infinity))
                {
                    holepos = hit.point;
                }
                else
                {
                    Debug.LogError("********* Green_hole_pos func Fail!! *********");
                }
            }
            return false;
        }


        else
        {
            return true;
        }

    }

    /// <summary>
    /// Samples the center and eight points around it, along the axes and diagonals at about dist
    /// away. It returns false at the first point whose field mask is not green.
    /// </summary>
    public static bool IsInnerGreen(float x, float z, float dist)
    {
        bool value = true;

        float[] xPos_9holes = new float[] { 0.0f, 0, 0.717f, 1, 0.717f, 0, -0.717f, -1, -0.717f };
        float[] zPos_9holes = new float[] { 0.0f, -1, -0.717f, 0, 0.717f, 1, 0.717f, 0, -0.717f };

        Vector3 origin;
        origin = new Vector3();
        origin.y = IVGlobalConstants.RayHeight;

        for (int i = 0; i < 9; i++)
        {
            origin.x = x + xPos_9holes[i] * dist;
            origin.z = z + zPos_9holes[i] * dist;
            if (IVFieldChecker.GetFieldMask(origin) != (int)IVFieldChecker.MaskType.MT_GREEN)
            {
                return false;
            }
        }

        return value;
    }

    /// <summary>
    /// Like IsInnerGreen but on a square: the center and eight neighbors at ±1 on each axis,
    /// checked by raycasting from height 500 onto the Green layer, first down and then up. Any
    /// point that misses green both ways fails and logs an error.
    /// </summary>
    public static bool CheckIfWithInGreen(float x, float z)
    {
        bool value = true;
        float[] xPos_9holes = new float[] { 0.0f, 0, 1, 1, 1, 0, -1, -1, -1 };
        float[] zPos_9holes = new float[] { 0.0f, -1, -1, 0, 1, 1, 1, 0, -1 };

        Vector3 origin;
        origin = new Vector3();
        int greenLayerIndex;

        RaycastHit hit;
        greenLayerIndex = IVUtil.FindLayerMask("Green");

        origin.y = 500;

        for (int i = 0; i < 9; i++)
        {
            origin.x = x + xPos_9holes[i];
            origin.z = z + zPos_9holes[i];

            if (!Physics.Raycast(origin, Vector3.down, out hit, Mathf.Infinity, greenLayerIndex))
            {
                if (!Physics.Raycast(origin, Vector3.up, out hit, Mathf.Infinity, greenLayerIndex))
                {
                    Debug.LogError("Hole position outside of green");
                    return false;
                }
            }
        }

        return value;
    }

    private static bool Check_hole_location(float x, float y, float stimp)
    {
        int pt_x, pt_y;

        float g_val;

        float outer_grad = 0.0f, inner_grad = 0.0f;
        bool break_for = false;

        // The outer limit falls linearly from 3.5 at Stimp 7 to 1.7 at Stimp 14 and is clamped
        // outside that range. Stimp 10 gives about 2.443.
        if (stimp >= 14.0f)
            outer_grad = 1.7f;
        else if (stimp <= 7.0f)
            outer_grad = 3.5f;

        else
            outer_grad = -1.3f * stimp / 7.0f + 4.3f;

        // Same shape for the inner value: 4.5 at Stimp 7 down to 2.5 at Stimp 14, and about 3.643
        // at Stimp 10.
        if (stimp >= 14.0f)
            inner_grad = 2.5f;
        else if (stimp <= 7.0f)
            inner_grad = 4.5f;
        else
            inner_grad = -2.0f * stimp / 7.0f + 6.5f;

        //gradients for undulation more
        outer_grad *= 1.25f;
        // Both limits are scaled by 1.25, so Stimp 10 allows about 3.054 degrees on the outer
        // check.
        inner_grad *= 1.25f;


        //Check outer region of Hole
        for (pt_y = -2; pt_y <= 2; pt_y++)
        {
            for (pt_x = -2; pt_x <= 2; pt_x++)
            {

                if (Get_grad_mag(x + pt_x * 0.5f, y + pt_y * 0.5f, out g_val))
                {
                    if (g_val > outer_grad)
                        break_for = true;
                }

                if (break_for == true)
                    break;
            }

            if (break_for == true)
                break;
        }

        if (break_for == true)
            return false;

        //Check Inner region of Hole
        for (pt_y = -2; pt_y <= 2; pt_y++)
        {
            for (pt_x = -2; pt_x <= 2; pt_x++)
            {
                if (pt_x >= -2 && pt_x <= 2 && pt_y >= -2 && pt_x <= 2)
                {

                }
                else
                {
                    if (Get_grad_mag(x + pt_x * 0.5f, y + pt_y * 0.5f, out g_val))
                    {
                        if (g_val > inner_grad)
                            break_for = true;
                    }

                    if (break_for == true)
                        break;
                }

            }

            if (break_for == true)
                break;
        }

        if (break_for == true)
            return false;

        return true;
    }

    /// <summary>
    /// Estimates the slope at (x, z) from four downward rays against Onemesh, at ±0.1 on each axis.
    /// If any ray misses, mag is 0 and the method returns false, so callers skip that point.
    /// </summary>
    private static bool Get_grad_mag(float x, float z, out float mag)
    {
        float heightZMinus = 0.0f;
        float heightXPlus = 0.0f;
        float heightZPlus = 0.0f;
        float slopeZ = 0.0f;
        float heightXMinus = 0.0f;
        float slopeZRad, slopeZDeg, grad;

        Vector3 ray_orig;
        ray_orig = new Vector3();
        ray_orig.y = IVGlobalConstants.RayHeight;

        ray_orig.x = x - 0.1f;
        ray_orig.z = z;

        RaycastHit hit;
        if (Physics.Raycast(ray_orig, Vector3.down, out hit, Mathf.Infinity, IVUtil.FindLayerMask("Onemesh")))
        {
            heightXMinus = hit.point.y;
        }
        else
        {
            mag = 0.0f;
            return false;
        }

        ray_orig.x = x + 0.1f;
        ray_orig.z = z;

        if (Physics.Raycast(ray_orig, Vector3.down, out hit, Mathf.Infinity, IVUtil.FindLayerMask("Onemesh")))
        {
            heightXPlus = hit.point.y;
        }
        else
        {
            mag = 0.0f;
            return false;
        }


        ray_orig.x = x;
        ray_orig.z = z - 0.1f;

        if (Physics.Raycast(ray_orig, Vector3.down, out hit, Mathf.Infinity, IVUtil.FindLayerMask("Onemesh")))
        {
            heightZMinus = hit.point.y;
        }
        else
        {
            mag = 0.0f;
            return false;
        }

        ray_orig.x = x;
        ray_orig.z = z + 0.1f;

        if (Physics.Raycast(ray_orig, Vector3.down, out hit, Mathf.Infinity, IVUtil.FindLayerMask("Onemesh")))
        {
            heightZPlus = hit.point.y;
        }
        else
        {
            mag = 0.0f;
            return false;
        }



        // The height difference across the 0.2 spacing, times 5, gives rise over run for each
        // axis.
        float slopeX = (heightXPlus - heightXMinus) * 5;
        slopeZ = (heightZPlus - heightZMinus) * 5;

        float slopeXDeg = Mathf.Atan(slopeX) * Mathf.Rad2Deg;
        slopeZRad = Mathf.Atan(slopeZ);
        slopeZDeg = slopeZRad * Mathf.Rad2Deg;


        // Combines the two axis angles in degrees. A 0.02 rise across x with flat z gives a slope
        // of 0.1, about 5.71 degrees, which exceeds the 3.054 outer limit at Stimp 10.
        grad = Mathf.Sqrt(slopeXDeg * slopeXDeg + slopeZDeg * slopeZDeg);

        mag = grad;

        return true;
    }
}
