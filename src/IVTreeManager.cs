/*
 * On High graphic quality, swaps active "Tree"-tagged scene objects for spawned copies of prefabs
 * looked up by collider mesh name, and shows or hides those copies around the shot camera. SetHole
 * gathers the scene trees into _courseTrees. InitializedScene, StartBoundView and ReplayStart
 * spawn hidden copies of trees within MAX_RENDER_DISTANCE into _instTrees. DefineRenderTree then
 * toggles each copy on a distance and horizontal viewport test, once on TargetRotated and every
 * frame while the realtime coroutine runs. ReplayDone or BallStop ends that coroutine.
 */
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

using SQG.Env.Tree;


public class IVTreeManager : MonoBehaviour
{
    [Header("Random Tree")]
    [SerializeField, Range(1, 10)] float _seed = 1;
    /// <summary>
    /// Threshold on that fractional part. At 0.75, only trees whose scaled x has a fraction above
    /// 0.75 get the alternate C2 material.
    /// </summary>
    [SerializeField, Range(0, 1)] float _ratio = 3f / 4;

    [Header("Settings")]
    [SerializeField] Camera _shotCam;
    /// <summary>
    /// Limit in world units, used both when copies are spawned and when they are shown each frame.
    /// </summary>
    public const float MAX_RENDER_DISTANCE = 150f;
    

    /// <summary>
    /// Maps a collider mesh name to the prefab to spawn for it. SetupTreeManager assigns the data
    /// manager's dictionary here.
    /// </summary>
    Dictionary<string, GameObject> _treeDic = new Dictionary<string, GameObject>();
    /// <summary>
    /// Alternate materials, stored under the same mesh-name keys as _treeDic.
    /// </summary>
    Dictionary<string, Material> _treeC2Mats = new Dictionary<string, Material>();

    /// <summary>
    /// Scene trees that have not been replaced yet. Trees out of range stay here so a later
    /// CreateRenderTree can still spawn them.
    /// </summary>
    List<GameObject> _courseTrees = new List<GameObject>();
    /// <summary>
    /// Spawned copies, parented to this manager and destroyed by ClearTrees.
    /// </summary>
    List<GameObject> _instTrees = new List<GameObject>();

    /// <summary>
    /// Set once in Start. Every tree handler returns early while it is false.
    /// </summary>
    bool _isManageTree = false;

    /// <summary>
    /// Handle of the running RealtimeRender coroutine, or null when none runs.
    /// </summary>
    Coroutine _realtimeRenderCor = null;




    //////////////////////////////////////////////////////////////////////////////////////////
    // Event

    void Awake()
    {
        IVGameEvent.AddListener(IVGameEventEnum.SetHole, CollectTrees);
        IVGameEvent.AddListener(IVGameEventEnum.InitializedScene, CreateRenderTree);
        IVGameEvent.AddListener(IVGameEventEnum.StartBoundView, StartRealtimeRender);
        IVGameEvent.AddListener(IVGameEventEnum.ReplayStart, StartRealtimeRender);
        IVGameEvent.AddListener(IVGameEventEnum.ReplayDone, StopRealtimeRender);
        IVGameEvent.AddListener(IVGameEventEnum.TargetRotated, DefineRenderTree);
        IVGameEvent.AddListener(IVGameEventEnum.BallStop, StopRealtimeRender);
    }

    void OnDestroy()
    {
        IVGameEvent.RemoveListener(IVGameEventEnum.SetHole, CollectTrees);
        IVGameEvent.RemoveListener(IVGameEventEnum.InitializedScene, CreateRenderTree);
        IVGameEvent.RemoveListener(IVGameEventEnum.StartBoundView, StartRealtimeRender);
        IVGameEvent.RemoveListener(IVGameEventEnum.ReplayStart, StartRealtimeRender);
        IVGameEvent.RemoveListener(IVGameEventEnum.ReplayDone, StopRealtimeRender);
        IVGameEvent.RemoveListener(IVGameEventEnum.TargetRotated, DefineRenderTree);
        IVGameEvent.RemoveListener(IVGameEventEnum.BallStop, StopRealtimeRender);
    }




    void Start()
    {
        _isManageTree = IVGameSettingManager.GraphicQuality == GraphicQuailtyOption.High;  // 高の時以外はいらない

        // Must run first, because SetTreeColors reads the dictionaries that SetupTreeManager
        // fills.
        SetupTreeManager();
        SetTreeColors();
    }

    void SetupTreeManager()
    {
        if (!_isManageTree) return;

        _treeDic = IVTreeDataManager.Instance.tree2D_Objects;
        var c2MatsRef = IVTreeDataManager.Instance.tree2D_C2Materials;
        
        foreach(var x in _treeDic)
        {
            // The material lookup is keyed by the prefab object, but the result is stored under
            // the mesh name. Prefabs with no entry get no C2 material.
            if (c2MatsRef.TryGetValue(x.Value, out Material c2Mat)) _treeC2Mats[x.Key] = c2Mat;
        }
    }

    void SetTreeColors()
    {
        if (!_isManageTree) return;


        foreach (var prefab in _treeDic.Values)
        {
            if (IVTreeDataManager.Instance.TryGetTreeColor(prefab, out var treeColor))
            {
                var l_TreeMesh = prefab.GetComponent<MeshRenderer>();
                // Writes to sharedMaterial, so the tint applies to every renderer that uses that
                // material, not just this prefab.
                l_TreeMesh.sharedMaterial.SetColor("_Color", treeColor.tintColor);
                l_TreeMesh.sharedMaterial.SetColor("_HueVariation", treeColor.hueColor);
            }
        }

        foreach (var c2Mat in _treeC2Mats.Values)
        {
            if (IVTreeDataManager.Instance.TryGetTreeColor(c2Mat, out var treeColor))
            {
                c2Mat.SetColor("_Color", treeColor.tintColor);
                c2Mat.SetColor("_HueVariation", treeColor.hueColor);
            }
        }
    }



    ///////////////////////////////////////////////////////////////////////
    // Tree Manager Function

    void CollectTrees()
    {
        if (!_isManageTree) return;

        // Destroys the previous hole's copies before the new hole's trees are gathered.
        ClearTrees();

        // Unity returns only active objects with this tag.
        var x_TreeArr = GameObject.FindGameObjectsWithTag("Tree");

        foreach (var x_Tree in x_TreeArr)
        {
            _courseTrees.Add(x_Tree);
        }
    }

    void CreateRenderTree()
    {
        if (!_isManageTree) return;

        var l_RemoveList = new List<GameObject>();

        foreach (var x_Tree in _courseTrees)
        {
            var l_TreeCollier = x_Tree.GetComponent<MeshCollider>();
            // Trees without a MeshCollider are skipped but stay in _courseTrees.
            if (l_TreeCollier == null) continue;

            var l_ColiderKey = l_TreeCollier.sharedMesh?.name;

            if (l_ColiderKey != null && _treeDic.ContainsKey(l_ColiderKey))
            {
                if (IsNearCamera(x_Tree.transform.position))   // 距離以内の木であるか
                {
                    var l_TreeCopy = Instantiate(_treeDic[l_ColiderKey], x_Tree.transform.position, x_Tree.transform.rotation, transform);
                    // localScale here is relative to this manager's transform, which is the parent
                    // passed to Instantiate.
                    l_TreeCopy.transform.localScale = x_Tree.transform.localScale;
                    l_TreeCopy.name = l_ColiderKey;

                    SetC2Material(l_ColiderKey, l_TreeCopy);

                    // Spawned hidden; DefineRenderTree alone decides visibility.
                    l_TreeCopy.SetActive(false);
                    _instTrees.Add(l_TreeCopy);
                    l_RemoveList.Add(x_Tree);
                }
                else
                {
                    continue;   // 距離以外のやつは除外  
                }
            }
        }

        // Removal happens after the loop because changing _courseTrees inside its foreach would
        // throw.
        foreach (var x_Tree in l_RemoveList)
        {
            _courseTrees.Remove(x_Tree);
        }

        // Gives the new copies their visibility at once, without waiting for an event.
        DefineRenderTree(); // 生成した木でで見えるやつを更新
    }

    void DefineRenderTree()
    {
        if (!_isManageTree) return;

        // Camera.fieldOfView is the vertical angle, here converted to radians.
        var rad = _shotCam.fieldOfView * Mathf.Deg2Rad;
        var aspect = _shotCam.aspect;


        foreach (var x_Tree in _instTrees)
        {
            x_Tree.SetActive(false);

            if (IsNearCamera(x_Tree.transform.position))
            {
                var pos = _shotCam.WorldToViewportPoint(x_Tree.transform.position);
                // Half the frustum height at depth z is tan(fov/2)·z, and multiplying by aspect
                // gives half the width. With fov 60°, aspect 16/9 and z 50: 0.577·50·1.778 ≈ 51.3.
                var worldHalfWidth = Mathf.Tan(rad / 2) * pos.z * aspect;
                // Converts a 20-world-unit margin into viewport units, since the full width
                // 2·halfWidth spans 1. In the example above, 20/102.6 ≈ 0.195, so a tree centre up
                // to about 0.195 beyond either edge stays visible.
                var w_2 = 20 / (2 * worldHalfWidth);

                // Points behind the camera have negative viewport z.
                if (pos.z < 0) continue;
                // Only the horizontal range is tested; a tree above or below the view can still be
                // activated.
                if (pos.x < -w_2) continue;
                if (pos.x > 1 + w_2) continue;

                x_Tree.SetActive(true);
            }       
        }
    }

    void StartRealtimeRender()
    {
        // Stopping first keeps at most one coroutine running. CreateRenderTree then spawns trees
        // the camera has come into range of.
        StopRealtimeRender();
        CreateRenderTree();
        _realtimeRenderCor = StartCoroutine(RealtimeRender());
    }

    void StopRealtimeRender()
    {
        if (_realtimeRenderCor != null)
        {
            StopCoroutine(_realtimeRenderCor);
            _realtimeRenderCor = null;
        }
    }

    void ClearTrees()
    {
        for (int i = 0; i < _instTrees.Count; i++)
        {
            // Unity's null check also catches objects already destroyed elsewhere.
            if (_instTrees[i] != null) Destroy(_instTrees[i]);
        }
        
        _courseTrees.Clear();
        _instTrees.Clear();
    }

    void SetC2Material(string key, GameObject tree)
    {
        // Only trees that pass the C2 test have the prefab's material replaced.
        if (!CheckRandomTree(key, tree.transform.position)) return;

        tree.GetComponent<MeshRenderer>().sharedMaterial = _treeC2Mats[key];
    }

    bool CheckRandomTree(string key, Vector3 pos)
    {
        // この木idはc2 materialが存在するか
        if (!_treeC2Mats.ContainsKey(key)) return false;

        var x_val = pos.x * _seed;
        // (int) truncates toward zero. With seed 1, x 10.9 gives 0.9 > 0.75, which is true, while
        // x 10.3 gives 0.3, which is false. A negative x gives a negative fraction, so such trees
        // never pass.
        return x_val - (int)x_val > _ratio;
    }

    bool IsNearCamera(Vector3 pos)
    {
        var l_TreeDistXZ = IVUtil.DistanceXZ(pos, _shotCam.transform.position);
        // The comparison is inclusive: a tree exactly 150 units away counts as near.
        return l_TreeDistXZ <= MAX_RENDER_DISTANCE;
    }

    IEnumerator RealtimeRender()
    {
        while (true)
        {
            // RealtimeでTreeの表示を更新
            DefineRenderTree();
            // Yielding null resumes the loop on the next frame, until StopRealtimeRender stops it.
            yield return null;
        }
    }
}
