/*
 * Base class that configures the vegetation system each time a hole is set. Awake and OnDestroy
 * subscribe and unsubscribe `OnSetHole`, which subclasses implement, usually by locating the
 * system and calling `SetupNewTree`. Instance helpers forward the stored `_vsp` to static
 * overloads, which can also be called with any system.
 */
using AwesomeTechnologies.ColliderSystem;
using AwesomeTechnologies.VegetationSystem;
using UnityEngine;
using UnityEngine.Events;

public abstract class IVTree3DManager : MonoBehaviour
{
    [SerializeField] private Camera _shotCam;
    [SerializeField] private WindZone _windzone;
    protected VegetationSystemPro _vsp;

    private void Awake()
    {
        IVGameEvent.AddListener(IVGameEventEnum.SetHole, OnSetHole);
    }

    private void OnDestroy()
    {
        IVGameEvent.RemoveListener(IVGameEventEnum.SetHole, OnSetHole);
    }

    protected abstract void OnSetHole();

    protected virtual void SetupNewTree(Light sun)
    {
        // Does nothing until a system has been found, for example by `FindVSP`.
        if(_vsp == null) return;

        SetCamera();
        SetWindzone();
        SetTreeShadow(true);

        _vsp.SunDirectionalLight = sun;
        SetLayer("Rendermesh");

        // Turns off the vegetation collider system while this setup is active.
        _vsp.GetComponent<ColliderSystemPro>().enabled = false;
    }

    protected void FindVSP()
    {
        _vsp = FindAnyObjectByType<VegetationSystemPro>();
    }

    protected void SetWindzone()
    {
        _vsp.SelectedWindZone = _windzone;
        // Uses the serialized wind zone, with wind speed factor 0.
        _vsp.WindSpeedFactor = 0;
    }
    protected void SetCamera()
    {
        SetCamera(_vsp, _shotCam);
    }
    protected void SetRenderDistance(float plant = 150 , float treeMesh = 100 , float billboard = 3000)
    {
        SetRenderDistance(_vsp, plant, treeMesh, billboard);
    }

    protected void SetTreeShadow(bool on)
    {
        SetTreeShadow(_vsp, on);
    }

    protected void SetLayer(string layerMask)
    {
        SetLayer(_vsp, layerMask);
    }

    protected void SetTreeLodFactor(float value, params string[] ids)
    {
        SetTreeLodFactor(_vsp, value, ids);
    }

    protected void SetTerrain(GameObject terrain)
    {
        // Leaves the given terrain as the only one registered.
        _vsp.RemoveAllTerrains();
        _vsp.AddTerrain(terrain);
    }

    protected void SetGrass(string grassID)
    {
        _vsp.GetVegetationItemInfo(grassID).VegetationRenderMode = VegetationRenderMode.InstancedIndirect;
    }

    public static void SetMinimapTree(VegetationSystemPro vsp, string[] treeIDs, Camera renderCam, Light sun, GameObject terrain)
    {

    }

    protected static void SetLayer(VegetationSystemPro vsp, string layerMask)
    {
        // Puts all six vegetation kinds on the same layer index.
        vsp.VegetationSettings.GrassLayer = IVUtil.FindLayerIndex(layerMask);
        vsp.VegetationSettings.PlantLayer = IVUtil.FindLayerIndex(layerMask);
        vsp.VegetationSettings.TreeLayer = IVUtil.FindLayerIndex(layerMask);
        vsp.VegetationSettings.ObjectLayer = IVUtil.FindLayerIndex(layerMask);
        vsp.VegetationSettings.BillboardLayer = IVUtil.FindLayerIndex(layerMask);
        vsp.VegetationSettings.LargeObjectLayer = IVUtil.FindLayerIndex(layerMask);
    }

    protected static void SetTreeShadow(VegetationSystemPro vsp, bool on)
    {
        vsp.VegetationSettings.GrassShadows = on;
        vsp.VegetationSettings.PlantShadows = on;
        vsp.VegetationSettings.TreeShadows = on;
        vsp.VegetationSettings.ObjectShadows = on;
        vsp.VegetationSettings.BillboardShadows = on;
        vsp.VegetationSettings.LargeObjectShadows = on;
    }

    protected static void SetTreeLodFactor(VegetationSystemPro vsp, float value, params string[] ids)
    {
        foreach (string id in ids)
        {
            VegetationItemInfoPro infoPro = vsp.GetVegetationItemInfo(id);
            // IDs the system does not know are skipped.
            if (infoPro != null)
            {
                infoPro.LODFactor = value;
            }
        }
    }

    protected static void SetCamera(VegetationSystemPro vsp, Camera renderCam)
    {
        // 카메라 설정
        vsp.RemoveCamera(null);
        while (vsp.VegetationStudioCameraList.Count > 0)
        {
            vsp.RemoveCamera(vsp.VegetationStudioCameraList[0].SelectedCamera);
        }

        vsp.AddCamera(renderCam, false, false, false);
        // Frustum culling, drawing straight to the given camera.
        vsp.VegetationStudioCameraList[0].CameraCullingMode = CameraCullingMode.FrustumCulling;
        vsp.VegetationStudioCameraList[0].RenderDirectToCamera = true;
    }

    protected static void SetRenderDistance(VegetationSystemPro vsp, float plant = 150, float treeMesh = 100, float billboard = 3000)
    {
        vsp.VegetationSettings.PlantDistance = plant;
        vsp.VegetationSettings.AdditionalTreeMeshDistance = treeMesh;
        vsp.VegetationSettings.AdditionalBillboardDistance = billboard;
    }
}
