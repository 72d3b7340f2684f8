/*
 * Adjusts a non-putt shot by player level: it scales the wind speed passed by reference and damps
 * spin axis and direction for lower levels. For level 0 on a long field shot with a slow ball, it
 * raises ball speed with a speed-dependent coefficient. That boost is capped by a distance table,
 * using the target distance converted for the lie.
 */
using UnityEngine;

public class IVLevelBonusCalculator
{
    private readonly float[,] stab = new float[,]
    {
        //dist speed
        {10, 10},
        {25, 15},
        {65, 30},
        {85, 35},
        {105, 40},
        {125, 45},
    };

    // 나이스샷 멀건은 이제 레벨샷으로 사용되지 않는다. 비율로 계산.
    public void LevelBonus(float target_distance, IVFieldChecker.MaskType maskType, IVShotData shotData, ref float wspd, bool putt_mode, int player_level)
    {
        // The caps are 90% of the table's second column: 9, 13.5, 27, 31.5, 36 and 40.5.
        float[] speedLimits = new float[6];
        for(int i = 0;i < 6;i++) 
        {
            speedLimits[i] = this.stab[i, 1] * 0.9f;
        }

        if (!putt_mode)
        {
            if (player_level == 2)
            {//Pro
                wspd = wspd * 1;
            }
            else if (player_level == 1)
            {//Semi
                wspd = wspd * 0.7f;
            }
            else
            {//Amateur
                // Every level other than 1 or 2 gets the 0.3 wind factor, but only level 0 also
                // gets the direction and spin damping below.
                wspd = wspd * 0.3f;
            }

            if (player_level == 1)
            {//Semi
                shotData.SpinAxis = shotData.SpinAxis * 0.7f;
            }
            else if (player_level == 0)
            {//Amateur
                shotData.Direction = shotData.Direction * 0.3f;
                shotData.SpinAxis = shotData.SpinAxis * 0.3f;

                float coef = 0;

                if ((target_distance > 80) && shotData.Speed < 40)
                {
                    if ((maskType != IVFieldChecker.MaskType.MT_GREEN) && (maskType != IVFieldChecker.MaskType.MT_APRON))
                    {//필드에서만 적용된다.
                        // The coefficient falls linearly from 2 at speed 1 to 1 at speed 40. For
                        // example, speed 20.5 gives (40 - 20.5) / 39 + 1 = 1.5.
                        pl_coefcal(1, shotData.Speed, 1, 40, 1, 2, ref coef);

                        //경사를 보정한다.
                        float convert_distance = 0;
                        float convert_speed = 0;

                        convert_speed = shotData.Speed * coef;
                        // NOTE:경사 계수에 따라 거리를 계산
                        convert_distance = target_distance * (1.0f / (1.0f - Mathf.Abs(IVFieldChecker.FieldDependentSpeed((int)maskType)) / 100.0f));

                        // The cap comes from the first row whose distance bound exceeds the
                        // converted distance and whose cap is below the boosted speed. For
                        // example, speed 35 gives a coefficient of about 1.128 and a boosted speed
                        // of 39.5; a converted distance of 90 first fits the 105 row, so its cap
                        // of 36 applies.
                        if (convert_distance < stab[0, 0] && convert_speed > speedLimits[0])
                        {
                            convert_speed = speedLimits[0];
                        }
                        else if (convert_distance < stab[1, 0] && convert_speed > speedLimits[1])
                        {
                            convert_speed = speedLimits[1];
                        }
                        else if (convert_distance < stab[2, 0] && convert_speed > speedLimits[2])
                        {
                            convert_speed = speedLimits[2];
                        }
                        else if (convert_distance < stab[3, 0] && convert_speed > speedLimits[3])
                        {
                            convert_speed = speedLimits[3];
                        }
                        else if (convert_distance < stab[4, 0] && convert_speed > speedLimits[4])
                        {
                            convert_speed = speedLimits[4];
                        }
                        else if (convert_distance < stab[5, 0] && convert_speed > speedLimits[5])
                        {
                            convert_speed = speedLimits[5];
                        }

                        // Speed is only raised. If capping left the boosted value below the
                        // original, the original is kept; in the example above, 36 replaces 35.
                        if (convert_speed > shotData.Speed)
                        {
                            shotData.Speed = convert_speed;
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Maps vdat from [vmin, vmax] onto [cmin, cmax] and clamps values outside that range. Type 1
    /// maps inversely, so a higher vdat gives a smaller coef; any other type maps directly.
    /// </summary>
    private void pl_coefcal(int type, float vdat, float vmin, float vmax, float cmin, float cmax, ref float coef)
    {
        float vd = vmax - vmin;
        float cd = cmax - cmin;
        // A zero-width range has no slope, so the midpoint of cmin and cmax is used.
        if ((vd == 0) || (cd == 0))
        {
            coef = (cmin + cmax) / 2.0f;
            return;
        }

        if (type == 1)
        {
            if (vdat < vmin)
            {
                coef = cmax;
            }
            else if (vdat > vmax)
            {
                coef = cmin;
            }
            else
            {
                coef = ((vmax - vdat) / vd) * cd + cmin;
            }
        }
        else
        {
            if (vdat < vmin)
            {
                coef = cmin;
            }
            else if (vdat > vmax)
            {
                coef = cmax;
            }
            else
            {
                coef = ((vdat - vmin) / vd) * cd + cmin;
            }
        }
    }

}
