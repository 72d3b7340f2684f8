/*
 * Holds the scene's sun, land light and terrain, and reshapes a copy of the terrain to sit under a
 * course. `LowerTerrain` collects the course's child meshes and enables their colliders. It then
 * clones the terrain and, within a rectangle around one marker mesh, raycasts down from every
 * heightmap sample onto the course layers to pull the terrain below the course surface. After
 * writing back only the changed rectangle, it destroys the non-green colliders and sets
 * `SettingDone`. `Terrain` returns the clone once one exists, while `TerrainFoliage` always
 * returns the original.
 */
using AwesomeTechnologies.VegetationSystem;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.TerrainTools;

public class IVGame3DBackground : MonoBehaviour
{
    [SerializeField] private Light _sun;
    [SerializeField] private Light _landLight;
    [SerializeField] private Terrain _terrain;

    [Space]
    [Header("Setting")]
    [SerializeField] private LightSetting[] _lightSettings;
    [SerializeField] private int[] _lightSettingSelects;

    private Terrain _clone;

    public Light Sun { get { return _sun; } }
    public Light LandLight { get { return _landLight; } }
    public Terrain Terrain
    {
        get
        {
            if (_clone != null)
                return _clone;

            return _terrain;
        }
    }
    public Terrain TerrainFoliage { get { return _terrain; } }
    public bool SettingDone { get; private set; }

    /// <summary>
    /// One light preset. `_lightSettingSelects` maps each hole to one of these.
    /// </summary>
    [Serializable]
    private struct LightSetting
    {
        public float Intensity;
        public Vector3 EulerAngles;
    }

    public void Init()
    {
        SettingDone = false;
    }

    /// <summary>
    /// `holenum` is 1-based. Hole 3 reads `_lightSettingSelects[2]`; if that holds 1, the intensity
    /// and angles come from `_lightSettings[1]`.
    /// </summary>
    public void NewHoleLandLightSetting(int holenum)
    {
        _landLight.intensity = _lightSettings[_lightSettingSelects[holenum - 1]].Intensity;
        _landLight.transform.localEulerAngles = _lightSettings[_lightSettingSelects[holenum - 1]].EulerAngles;
    }

    /// <summary>
    /// Coroutine that spreads its last steps over frames with `yield return null`. Callers can poll
    /// `SettingDone`, which is false until the final step.
    /// </summary>
    public IEnumerator LowerTerrain(GameObject course, float lowerHeight = 5f, bool endEnable = false, float lowerBound = 1.5f, float checkBound= 100)
    {
        System.DateTime start = System.DateTime.Now;
        List<MeshCollider> deleteMeshCol = new List<MeshCollider>();
        List<GameObject> existMeshCol = new List<GameObject>();
        GameObject holeDown = null;
        // `GetComponentInChildren<Transform>` returns the course's own transform, so this loops
        // over its direct children.
        foreach (Transform tr in course.GetComponentInChildren<Transform>())
        {
            if (tr.GetComponent<MeshRenderer>() == null) continue;

            string name = tr.name.ToLower();
            // The child whose name contains both "deeprough" and "hole99" sets the search area.
            // `GetCheckBound` needs it to exist and to carry a `MeshCollider`.
            if (name.Contains("deeprough") && name.Contains("hole99")) holeDown = tr.gameObject;

            MeshCollider meshCol = tr.GetComponent<MeshCollider>();
            if (meshCol == null) continue;
            // Green meshes, but not fringes, keep their colliders afterwards. Every other collider
            // is only enabled for the raycasts and then destroyed.
            if (name.Contains("green") && !name.Contains("fringe"))
            {
                existMeshCol.Add(tr.gameObject);
            }
            else
            {
                deleteMeshCol.Add(meshCol);
            }
        }
        // Colliders must be enabled before the raycasts below or they would not be hit.
        EnableMeshCollider(existMeshCol.ToArray(), true);
        EnableOrDeleteMeshCollider(deleteMeshCol.ToArray(), true);

        Vector2[] checkBoundTerrain = GetCheckBound(holeDown, checkBound);

        // Each run starts from a fresh copy of the original terrain, so lowering never accumulates
        // across runs and never edits the original data.
        if (_clone != null)
            Destroy(_clone.gameObject);
        _clone = CloneTerrain(_terrain);

        TerrainData tData = _clone.terrainData;
        int res = tData.heightmapResolution;
        Vector3 size = tData.size;
        float[,] arr = tData.GetHeights(0, 0, res, res);
        SettingDone = false;

        Vector2Int max = Vector2Int.zero;
        Vector2Int min = Vector2Int.one * res;
        for (int h = 0; h < res; h++)
        {
            for (int w = 0; w < res; w++)
            {
                // World position of heightmap sample (w, h). Samples outside the marker bounds
                // plus margin are skipped.
                Vector3 pos = new Vector3((float)w / res * size.x + _terrain.transform.position.x, 0, (float)h / res * size.z + _terrain.transform.position.z);
                if (pos.x < checkBoundTerrain[0].x || pos.x > checkBoundTerrain[1].x || pos.z < checkBoundTerrain[0].y || pos.z > checkBoundTerrain[1].y) continue;
                // Casts from 10 units above the current terrain height.
                pos.y = arr[h, w] * size.y + _terrain.transform.position.y + 10;
                Ray ray = new Ray(pos, Vector3.down);
                LayerMask mask = IVUtil.FindLayerMask("Coursemesh") | IVUtil.FindLayerMask("Green");

                RaycastHit hit;
                if (Physics.Raycast(ray, out hit, pos.y + 20, mask))
                {
                    Vector3[] ranges = GetRangeVector(pos, lowerBound);
                    bool isMatch = true;
                    for (int i = 0; i < ranges.Length; i++)
                    {
                        // A sample is lowered only if all eight points at radius `lowerBound` also
                        // hit the course. This keeps samples near the course edge at their height.
                        isMatch &= Physics.Raycast(ranges[i], Vector3.down, ranges[i].y + 20, mask);
                    }

                    if (isMatch)
                    {
                        // Heights are normalized to the terrain size. Hit y 30, `lowerHeight` 5,
                        // terrain y 0 and `size.y` 600 give 25 / 600 ≈ 0.042.
                        arr[h, w] = (hit.point.y - lowerHeight - _terrain.transform.position.y) / size.y;
                    }
                    // The rectangle grows to cover every sample with a hit, lowered or not, so the
                    // write below covers all of them.
                    max.x = Mathf.Max(max.x, w);
                    max.y = Mathf.Max(max.y, h);
                    min.x = Mathf.Min(min.x, w);
                    min.y = Mathf.Min(min.y, h);
                }
            }
        }
        // Copies just that rectangle, rows by h and columns by w, so `SetHeights` rewrites only
        // the affected region.
        float[,] modHeights = new float[max.y - min.y + 1, max.x - min.x + 1];
        for(int i = 0; i < modHeights.GetLength(0); i++)
        {
            for (int j = 0; j < modHeights.GetLength(1); j++)
            {
                modHeights[i, j] = arr[i + min.y, j + min.x];
            }
        }
        
        yield return null;
        tData.SetHeights(min.x, min.y, modHeights);

        yield return null;
        // Green colliders end enabled or disabled as `endEnable` asks. All the others are removed.
        EnableMeshCollider(existMeshCol.ToArray(), endEnable);
        EnableOrDeleteMeshCollider(deleteMeshCol.ToArray(), false);
        SettingDone = true;

        System.DateTime end = System.DateTime.Now;
        Debug.Log(string.Format("Lower Terrain 3D size :{0}ms", (int)(end - start).TotalMilliseconds));
    }

    /// <summary>
    /// Eight points at distance `range` around `pos` on the horizontal plane. The diagonals are
    /// normalized so they lie on the same circle as the four axis points.
    /// </summary>
    internal static Vector3[] GetRangeVector(Vector3 pos, float range)
    {
        return new Vector3[] 
        {
            pos + Vector3.forward * range,
            pos + Vector3.back * range,
            pos + Vector3.right * range,
            pos + Vector3.left * range,
            pos + (Vector3.forward + Vector3.right).normalized * range,
            pos + (Vector3.forward + Vector3.left).normalized * range,
            pos + (Vector3.back + Vector3.left).normalized * range,
            pos + (Vector3.back + Vector3.right).normalized * range
        };
    }

    /// <summary>
    /// Returns the collider's XZ bounds, min then max, each pushed outward by `checkBound` world
    /// units.
    /// </summary>
    private Vector2[] GetCheckBound(GameObject go, float checkBound)
    {
        MeshCollider mesh = go.GetComponent<MeshCollider>();
        Vector2[] bound = new Vector2[2];
        Vector3 min = mesh.bounds.min;
        Vector3 max = mesh.bounds.max;
        Vector2 margin = Vector2.one * checkBound;

        bound[0] = new Vector2(min.x, min.z) - margin;
        bound[1] = new Vector2(max.x, max.z) + margin;

        return bound;
    }

    private void EnableMeshCollider(GameObject[] gameObjects, bool on = true)
    {
        foreach (GameObject go in gameObjects)
        {
            go.GetComponent<MeshCollider>().enabled = on;
        }
    }

    private void EnableOrDeleteMeshCollider(MeshCollider[] meshCols, bool on = true)
    {
        foreach (MeshCollider collider in meshCols)
        {
            if (on)
            {
                collider.enabled = true;
            }
            else
            {
                Destroy(collider);
            }
        }
    }

    /// <summary>
    /// Builds a new `TerrainData` rather than sharing the original, so later height edits affect
    /// only the clone.
    /// </summary>
    private Terrain CloneTerrain(Terrain terrain)
    {
        // terrain data clone
        TerrainData terrainData = new TerrainData();

        int res = terrain.terrainData.heightmapResolution;
        terrainData.heightmapResolution = terrain.terrainData.heightmapResolution;
        terrainData.size = terrain.terrainData.size;
        // Resolution and size are set before the heights are copied so the full res × res array
        // fits.
        terrainData.SetHeights(0, 0, terrain.terrainData.GetHeights(0, 0, res, res));

        TerrainLayer[] originTerrLayers = terrain.terrainData.terrainLayers;
        TerrainLayer[] terrLayers = new TerrainLayer[originTerrLayers.Length];
        for (int i = 0; i < terrLayers.Length; i++)
        {
            TerrainLayer origin = originTerrLayers[i];
            // Each layer is rebuilt as a new object holding the same textures and settings.
            terrLayers[i] = new TerrainLayer
            {
                diffuseTexture = origin.diffuseTexture,
                normalMapTexture = origin.normalMapTexture,
                maskMapTexture = origin.maskMapTexture,
                tileSize = origin.tileSize,
                tileOffset = origin.tileOffset,
                specular = origin.specular,
                metallic = origin.metallic,
                smoothness = origin.smoothness,
            };
        }
        // Layers are assigned before the splat maps because `SetAlphamaps` expects one channel per
        // layer.
        terrainData.terrainLayers = terrLayers;

        int alphaWidth = terrain.terrainData.alphamapWidth;
        int alphaHeight = terrain.terrainData.alphamapHeight;
        float[,,] alphaMaps = terrain.terrainData.GetAlphamaps(0, 0, alphaWidth, alphaHeight);
        // The alphamap resolution is set first so the copied array matches it.
        terrainData.alphamapResolution = terrain.terrainData.alphamapResolution;
        terrainData.SetAlphamaps(0, 0, alphaMaps);


        // create terrain clone gameobject
        var terGo = Instantiate(terrain.gameObject);
        terGo.transform.SetParent(terrain.transform.parent);
        terGo.name = terrain.name + "_clone";
        terGo.transform.position = terrain.transform.position;
        terGo.transform.rotation = terrain.transform.rotation;
        terGo.transform.localScale = terrain.transform.localScale;
        // The copy keeps the original's parent and pose and is activated even if the source is
        // inactive.
        terGo.SetActive(true);

        var vegeTer = terGo.GetComponent<UnityTerrain>();

        // The vegetation system's terrain component is removed from the copy only.
        if(vegeTer != null)
            Destroy(vegeTer);

        var clone = terGo.GetComponent<Terrain>();
        clone.terrainData = terrainData;
        clone.drawHeightmap = true;

        return clone;
    }
}
