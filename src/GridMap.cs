/*
 * Samples terrain heights over a rectangle of cells by casting rays straight down, and keeps
 * per-point height and forward-difference slope tables. It also advances a flow-phase array that
 * follows those slopes. The constructor rounds the size up, sizes the tables, and runs
 * InitFluidMap and then UpdateMap; UpdateMap rebuilds the tables for a new center and facing.
 * Lookups turn a world position into fractional cell indices, measured from the bottom-left corner
 * along the grid's own axes.
 */
using UnityEngine;

public class GridMap
{
    public readonly Vector3 center, forward;
    public readonly int width, height;
    public readonly float dx, dz;

    /// <summary>
    /// Indexed [ix, iz], with ix along xNormal and iz along zNormal, each running from 0 to ixMax
    /// or izMax inclusive; points whose ray hits nothing hold 0.
    /// </summary>
    public float[,] yMap, dydxMap, dydzMap;
    /// <summary>
    /// Holds two halves of width*height phases each: the first half moves along x and the second
    /// along z. UpdateFluidMap wraps every value it writes into [0, 1).
    /// </summary>
    public float[] FluidMap { get; private set; }

    private int ixMax, izMax;
    private int halfWidth, halfHeight;
    private Vector3 xNormal, zNormal;
    private Vector3 bottomLeft;
    /// <summary>
    /// Extremes of the sampled heights, read by GetYMin, GetYMax and getFieldColorIdx.
    /// </summary>
    private float yMin = 10000f, yMax;

    public GridMap(Vector3 center, Vector3 forward, float width, float height, float dx, float dz)
    {
        this.center = center;
        this.forward = forward;
        // Sizes are rounded up to whole even numbers: a width of 10.06 gives halfWidth 6 and width
        // 12. With dx 1, ixMax is then 12, so the tables hold 13 points per row.
        this.halfWidth = Mathf.CeilToInt(width * 0.5f);
        this.halfHeight = Mathf.CeilToInt(height * 0.5f);
        this.width = halfWidth * 2;
        this.height = halfHeight * 2;
        this.dx = dx;
        this.dz = dz;
        this.ixMax = Mathf.CeilToInt(this.width / dx);
        this.izMax = Mathf.CeilToInt(this.height / dz);

        InitFluidMap();
        UpdateMap(center, forward);
      
    }

    public float[] GetIndexOfMap(float x, float z)
    {
        // Flattens the height to the corner's level, then splits the offset into its xNormal part
        // and the remainder; each length divided by the cell size is a fractional index.
        Vector3 Pos = new Vector3(x, bottomLeft.y, z);
        Vector3 localPos = Pos - bottomLeft;
        Vector3 xVec = Vector3.Project(localPos, xNormal);
        Vector3 zVec = localPos - xVec;
        float ix = xVec.magnitude / dx;
        float iz = zVec.magnitude / dz;
        return new float[] { ix, iz };
    }

    public float GetY(float x, float z, bool useInterpolation = false)
    {
        return GetLerpMapValue(yMap, x, z, useInterpolation);
    }

    public float GetY(Vector2 pos, bool useInterpolation = false)
    {
        return GetY(pos.x, pos.y, useInterpolation);
    }

    public float GetY(Vector3 pos, bool useInterpolation = false)
    {
        return GetY(pos.x, pos.z, useInterpolation);
    }

    public float GetDyDx(float x, float z, bool useInterpolation = false)
    {
        return GetLerpMapValue(dydxMap, x, z, useInterpolation);
    }

    public float GetDyDx(Vector2 pos, bool useInterpolation = false)
    {
        return GetDyDx(pos.x, pos.y, useInterpolation);
    }

    public float GetDyDx(Vector3 pos, bool useInterpolation = false)
    {
        return GetDyDx(pos.x, pos.z, useInterpolation);
    }

    public float GetDyDz(float x, float z, bool useInterpolation = false)
    {
        return GetLerpMapValue(dydzMap, x, z, useInterpolation);
    }

    public float GetDyDz(Vector2 pos, bool useInterpolation = false)
    {
        return GetDyDz(pos.x, pos.y, useInterpolation);
    }

    public float GetDyDz(Vector3 pos, bool useInterpolation = false)
    {
        return GetDyDz(pos.x, pos.z, useInterpolation);
    }

    public float GetYMax()
    {
        return yMax;
    }

    public float GetYMin()
    {
        return yMin;
    }

    public int getFieldColorIdx()
    {
        // Buckets the height range: 0.8 gives 0, 1.5 gives 1 and 2.5 gives 2.
        float height = yMax - yMin;
        if (height <= 1f)
            return 0;
        else if (height <= 2f)
            return 1;
        else
            return 2;
    }

    public void InitFluidMap()
    {
        // Example: a 12 by 12 map gets 288 phases, all starting at 0.5.
        FluidMap = new float[2 * width * height];
        for (long i = FluidMap.Length - 1L; i >= 0L; --i)
        {
            FluidMap[i] = 0.5f;
        }
    }

    public void UpdateMap(Vector3 center, Vector3 forward)
    {
        // xNormal is horizontal and perpendicular to forward, while zNormal keeps any vertical
        // tilt of forward.
        this.xNormal = Vector3.Cross(Vector3.up, forward).normalized;
        this.zNormal = forward.normalized;

        this.bottomLeft = center - (halfHeight * zNormal + halfWidth * xNormal);

        // Rays start 20 units above the corner's height and run down without limit, hitting only
        // the Onemesh and Green layers.
        var rayStart = bottomLeft + Vector3.up * 20f;

        this.yMap = new float[ixMax + 1, izMax + 1];
        this.dydxMap = new float[ixMax + 1, izMax + 1];
        this.dydzMap = new float[ixMax + 1, izMax + 1];

        var canAccessArr = new byte[ixMax + 1, izMax + 1];

        // Both loops count down, so the +1 neighbours used for the forward differences are already
        // sampled when a point is reached.
        for (int iz = izMax; iz >= 0; --iz)
        {
            Vector3 row = rayStart + iz * dz * zNormal;
            for (int ix = ixMax; ix >= 0; --ix)
            {
                canAccessArr[ix, iz] = 0;
                if (Physics.Raycast(row + ix * dx * xNormal, Vector3.down, out RaycastHit hit, Mathf.Infinity, IVUtil.FindLayerMask("Onemesh") | IVUtil.FindLayerMask("Green")))
                {
                    var y = hit.point.y;

                    this.yMap[ix, iz] = y;
                    {
                        var dydx = (ix + 1) <= ixMax ? (yMap[ix + 1, iz] - y) / dx : 0;
                        // Slopes smaller than 0.00005 per unit are snapped to zero, so nearly flat
                        // ground produces no flow.
                        this.dydxMap[ix, iz] = Mathf.Abs(dydx) < 0.00005f ? 0f : dydx;
                    }
                    {
                        var dydz = (iz + 1) <= izMax ? (yMap[ix, iz + 1] - y) / dz : 0;
                        this.dydzMap[ix, iz] = Mathf.Abs(dydz) < 0.00005f ? 0f : dydz;
                    }
                }
                else
                {
                    this.yMap[ix, iz] = 0f;
                    this.dydxMap[ix, iz] = 0f;
                    this.dydzMap[ix, iz] = 0f;
                    // Marks a point with no ground under it.
                    canAccessArr[ix, iz] = 1;
                }

                if (yMax < yMap[ix, iz])
                    yMax = yMap[ix, iz];

                if (yMin > yMap[ix, iz])
                    yMin = yMap[ix, iz];
            }
        }


        // This pass zeroes every slope that starts at a missed point or reaches toward one,
        // because a missed point's 0 is a placeholder height, not a sample.
        for (int iz = izMax; iz >= 0; --iz)
        {
            for (int ix = ixMax; ix >= 0; --ix)
            {
                if ((ix + 1) <= ixMax && canAccessArr[ix + 1, iz] == 1)
                    this.dydxMap[ix, iz] = 0;

                if(canAccessArr[ix, iz] == 1)
                    this.dydxMap[ix, iz] = 0;

                if ((iz + 1) <= izMax && canAccessArr[ix, iz + 1] == 1)
                    this.dydzMap[ix, iz] = 0;

                if (canAccessArr[ix, iz] == 1)
                    this.dydzMap[ix, iz] = 0;
            }
        }
    }


    /// <summary>
    /// Each grid point, at one-unit steps from the corner regardless of dx, is offset by its phase
    /// along the axis. The slope at that offset is read by flooring and clamping into the table,
    /// and slope times deltaTime is subtracted. The result wraps into [0, 1): phase 0.2 minus a
    /// step of 0.5 gives -0.3, since C# remainders keep the dividend's sign, and adding 1 gives
    /// 0.7.
    /// </summary>
    public float[] UpdateFluidMap(float deltaTime, bool useInterpolation = false)
    {
        Vector3 rowStart = bottomLeft;

        int idx = 0;
        Vector3 arrow, pos;

        for (int i = 0; i < height; i++)
        {
            pos = rowStart;
            for (int j = 0; j < width; j++)
            {
                arrow = pos + FluidMap[idx] * xNormal;

                // get Index
                Vector3 Pos = new Vector3(arrow.x, bottomLeft.y, arrow.z);
                Vector3 localPos = Pos - bottomLeft;
                Vector3 xVec = Vector3.Project(localPos, xNormal);
                int ix = Mathf.Clamp(Mathf.FloorToInt(xVec.magnitude / dx), 0, ixMax);
                int iz = Mathf.Clamp(Mathf.FloorToInt((localPos - xVec).magnitude / dz), 0, izMax);
                float dydx = dydxMap[ix, iz] * deltaTime;

                var deltax = (FluidMap[idx] - dydx) % 1;
                FluidMap[idx] = deltax < 0 ? deltax + 1 : deltax;

                pos += xNormal;
                idx += 1;
            }
            rowStart += zNormal;
        }

        rowStart = bottomLeft;
        // The second half starts at index width*height and moves the z phases with the z slopes in
        // the same way.
        idx = width * height;
        for (int i = 0; i < height; i++)
        {
            pos = rowStart;
            for (int j = 0; j < width; j++)
            {
                arrow = pos + FluidMap[idx] * zNormal;

                // get Index
                Vector3 Pos = new Vector3(arrow.x, bottomLeft.y, arrow.z);
                Vector3 localPos = Pos - bottomLeft;
                Vector3 xVec = Vector3.Project(localPos, xNormal);
                int ix = Mathf.Clamp(Mathf.FloorToInt(xVec.magnitude / dx), 0, ixMax);
                int iz = Mathf.Clamp(Mathf.FloorToInt((localPos - xVec).magnitude / dz), 0, izMax);
                float dydz = dydzMap[ix, iz] * deltaTime;

                var deltaz = (FluidMap[idx] - dydz) % 1;
                FluidMap[idx] = deltaz < 0 ? deltaz + 1 : deltaz;

                pos += xNormal;
                idx += 1;
            }
            rowStart += zNormal;
        }

        return FluidMap;
    }

    /// <summary>
    /// Floors the fractional index and clamps it into the table. With interpolation, it blends the
    /// four surrounding points; Mathf.Lerp clamps its weight to [0, 1]. Example: index (2.25, 3.5)
    /// blends columns 2 and 3 at 0.25, then rows 3 and 4 at 0.5.
    /// </summary>
    float GetLerpMapValue(float[,] map, float x, float z, bool useInterpolation)
    {
        var indexMap = GetIndexOfMap(x, z);
        int ix = Mathf.Clamp(Mathf.FloorToInt(indexMap[0]), 0, ixMax - 1);
        int iz = Mathf.Clamp(Mathf.FloorToInt(indexMap[1]), 0, izMax - 1);

        if (useInterpolation)
        {
            var ix1 = Mathf.Clamp(ix + 1, 0, ixMax - 1);
            var iz1 = Mathf.Clamp(iz + 1, 0, izMax - 1);

            // The blend weight is the fraction of a cell, since the index is already in cell units.
            return Mathf.Lerp(
                     Mathf.Lerp(map[ix, iz], map[ix1, iz], indexMap[0] - ix),
                     Mathf.Lerp(map[ix, iz1], map[ix1, iz1], indexMap[0] - ix),
                     indexMap[1] - iz);
        }
        else
        {
            return map[ix, iz];
        }
    }
}
