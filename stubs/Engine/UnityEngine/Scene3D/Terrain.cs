// Stand-in for UnityEngine.Terrain, TerrainData and TerrainLayer (Unity engine): a real height grid, inert drawing.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Terrain : Behaviour
    {
        TerrainData data;
        /// <summary>
        /// An unset terrainData gives a new empty TerrainData here, unlike Unity, which returns
        /// null.
        /// </summary>
        public TerrainData terrainData { get => data ??= new TerrainData(); set => data = value; }
        public bool drawHeightmap { get; set; } = true;
        public static Terrain[] activeTerrains
        {
            get { var l = new List<Terrain>(); foreach (var t in FindObjectsOfType<Terrain>()) if (t.isActiveAndEnabled) l.Add(t); return l.ToArray(); }
        }
        public Vector3 GetPosition() => transform.position;
        public void Flush() { }
    }

    public class TerrainLayer : Object
    {
        public Texture2D diffuseTexture { get; set; }
        public Texture2D normalMapTexture { get; set; }
        public Texture2D maskMapTexture { get; set; }
        public Vector2 tileSize { get; set; } = new Vector2(15, 15);
        public Vector2 tileOffset { get; set; }
        public Color specular { get; set; }
        public float metallic { get; set; }
        public float smoothness { get; set; }
    }

    public class TerrainData : Object
    {
        int res = 33;
        float[,] heights = new float[33, 33];
        int alphaRes = 512;
        float[,,] alpha = new float[512, 512, 0];
        TerrainLayer[] layers = new TerrainLayer[0];

        public int heightmapResolution
        {
            get => res;
            // The value is only clamped here; Unity also rounds it to a power of two plus one.
            set { res = Mathf.Clamp(value, 33, 4097); heights = new float[res, res]; }
        }
        public Vector3 size { get; set; } = new Vector3(1000, 600, 1000);
        public TerrainLayer[] terrainLayers
        {
            get => (TerrainLayer[])layers.Clone();
            set { layers = (TerrainLayer[])(value ?? new TerrainLayer[0]).Clone(); alpha = new float[alphaRes, alphaRes, layers.Length]; }
        }
        public int alphamapResolution
        {
            get => alphaRes;
            set { alphaRes = Mathf.Clamp(value, 16, 2048); alpha = new float[alphaRes, alphaRes, layers.Length]; }
        }
        public int alphamapWidth => alphaRes;
        public int alphamapHeight => alphaRes;

        public float[,] GetHeights(int xBase, int yBase, int width, int height)
        {
            var r = new float[height, width];
            for (int y = 0; y < height; y++) for (int x = 0; x < width; x++) r[y, x] = heights[yBase + y, xBase + x];
            return r;
        }
        public void SetHeights(int xBase, int yBase, float[,] h)
        {
            for (int y = 0; y < h.GetLength(0); y++) for (int x = 0; x < h.GetLength(1); x++) heights[yBase + y, xBase + x] = Mathf.Clamp01(h[y, x]);
        }
        public float[,,] GetAlphamaps(int x, int y, int width, int height)
        {
            int n = alpha.GetLength(2);
            var r = new float[height, width, n];
            for (int j = 0; j < height; j++) for (int i = 0; i < width; i++) for (int k = 0; k < n; k++) r[j, i, k] = alpha[y + j, x + i, k];
            return r;
        }
        public void SetAlphamaps(int x, int y, float[,,] map)
        {
            int n = map.GetLength(2);
            if (n != alpha.GetLength(2)) alpha = new float[alphaRes, alphaRes, n];
            for (int j = 0; j < map.GetLength(0); j++) for (int i = 0; i < map.GetLength(1); i++) for (int k = 0; k < n; k++) alpha[y + j, x + i, k] = map[j, i, k];
        }

        // Height above the terrain's origin at local x/z, bilinear between grid samples.
        internal float HeightAt(float lx, float lz)
        {
            float gx = Mathf.Clamp(lx / size.x, 0, 1) * (res - 1), gz = Mathf.Clamp(lz / size.z, 0, 1) * (res - 1);
            int x0 = Math.Min((int)gx, res - 2), z0 = Math.Min((int)gz, res - 2);
            float fx = gx - x0, fz = gz - z0;
            float h = heights[z0, x0] * (1 - fx) * (1 - fz) + heights[z0, x0 + 1] * fx * (1 - fz) + heights[z0 + 1, x0] * (1 - fx) * fz + heights[z0 + 1, x0 + 1] * fx * fz;
            return h * size.y;
        }
        internal Vector3 NormalAt(float lx, float lz)
        {
            float dx = size.x / (res - 1), dz = size.z / (res - 1);
            float hx = HeightAt(lx + dx, lz) - HeightAt(lx - dx, lz), hz = HeightAt(lx, lz + dz) - HeightAt(lx, lz - dz);
            return new Vector3(-hx / (2 * dx), 1, -hz / (2 * dz)).normalized;
        }
        // First t where a point (r = 0) or sphere moving from o along unit d meets the height field at origin p0.
        internal static bool March(TerrainData td, Vector3 p0, Vector3 o, Vector3 d, float r, out float t)
        {
            t = 0;
            var s = td.size;
            float t0 = 0, t1 = float.PositiveInfinity;
            float[] O = { o.x, o.y, o.z }, D = { d.x, d.y, d.z }, Lo = { p0.x, p0.y - r - 1, p0.z }, Hi = { p0.x + s.x, p0.y + s.y + r + 1, p0.z + s.z };
            for (int i = 0; i < 3; i++)
            {
                if (Math.Abs(D[i]) < 1e-9f) { if (O[i] < Lo[i] || O[i] > Hi[i]) return false; continue; }
                float a = (Lo[i] - O[i]) / D[i], b = (Hi[i] - O[i]) / D[i];
                if (a > b) { var x = a; a = b; b = x; }
                t0 = Math.Max(t0, a); t1 = Math.Min(t1, b);
            }
            if (t0 > t1) return false;
            Func<float, float> f = u => { var p = o + d * u; return p.y - r - p0.y - td.HeightAt(p.x - p0.x, p.z - p0.z); };
            if (f(t0) <= 0) { if (t0 <= 0) return false; t = t0; return true; }
            float step = Math.Max(0.01f, Math.Min(s.x, s.z) / (td.res - 1) * 0.5f), prev = t0;
            for (float u = t0 + step; ; u += step)
            {
                if (u > t1) u = t1;
                if (f(u) <= 0)
                {
                    float lo = prev, hi = u;
                    for (int k = 0; k < 24; k++) { float m = (lo + hi) * 0.5f; if (f(m) <= 0) hi = m; else lo = m; }
                    t = hi; return true;
                }
                if (u >= t1) return false;
                prev = u;
            }
        }
    }
}
