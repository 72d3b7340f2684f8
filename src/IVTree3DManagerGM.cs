using System.Collections.Generic;
using UnityEngine;
using AwesomeTechnologies.Vegetation.PersistentStorage;
using AwesomeTechnologies.Common;
using AwesomeTechnologies.VegetationSystem;
using System.Linq;

/// <summary>
/// 3Dナビーの現存木を管理するクラス
/// </summary>
public class IVTree3DManagerGM : IVTree3DManager
{
    /// <summary>
	/// 全ホールのGOを管理しているクラス
	/// </summary>
	[SerializeField]
    IVGameAsset3DController _asset3DController = null;

    /// <summary>
	/// 現在全ホールに存在するコースで表示されている木の管理ID
	/// </summary>
    string[] _treeKeys = null;

    /// <summary>
	/// 木のレンダーモードを管理名とペアで格納した辞書
	/// </summary>
    Dictionary<string, VegetationRenderMode> _renderModeDic = null;

    /// <summary>
    /// Builds the tree key list and the key-to-render-mode map from the data manager singleton,
    /// which must already exist; SetTreesColor reads _treeKeys, so hole setup relies on Start
    /// having run first.
    /// </summary>
    void Start()
    {
        Dictionary<GameObject, string> trees = SingletonMonoBehaviour<IVTreeDataManager>.Instance.tree3D_IDs;
        var list = new List<string>();
        foreach (var tree in trees)
        {
            list.Add(tree.Value);
        }
        // Key order follows the dictionary's enumeration order, and the index that SetTreeColor
        // takes refers to this order.
        _treeKeys = list.ToArray();

        _renderModeDic = new Dictionary<string, VegetationRenderMode>();
        var tree3D_RenderMode = SingletonMonoBehaviour<IVTreeDataManager>.Instance.tree3D_RenderMode;
        foreach(var tree in trees)
        {
            // A tree ID gets a render mode only when the render-mode table holds the same
            // GameObject; IDs without an entry are left out of the map, and SetRenderMode never
            // touches them.
            if(tree3D_RenderMode.TryGetValue(tree.Key, out var mode))
            {
                _renderModeDic[tree.Value] = mode;
            }
        }
    }

    protected override void OnSetHole()
    {
        // Takes the vegetation system from the course controller instead of searching for it, then
        // sets up with the background's sun.
        _vsp = _asset3DController.Course.VSP;
        SetupNewTree(_asset3DController.Background.Sun);
    }

    /// <summary>
	/// 新しい木をセットアップする
	/// </summary>
	/// <param name="sun">太陽</param>
	protected override void SetupNewTree(Light sun)
    {
        base.SetupNewTree(sun);
        SetTerrain(_asset3DController.Background.TerrainFoliage.gameObject);
        // Colors are set before grass and render modes, and SetTreesColor ends with a Refresh of
        // the whole system.
        SetTreesColor();
        SetGrass(GrassID);
        SetRenderMode();
    }

    /// <summary>
    /// 木のレンダーモードを適用する
    /// </summary>
    void SetRenderMode()
    {
        foreach (var item in _renderModeDic)
        {
            var vegetationItemInfo = _vsp.GetVegetationItemInfo(item.Key);
            if(vegetationItemInfo != null)
                vegetationItemInfo.VegetationRenderMode = item.Value;
        }
    }


    /// <summary>
    /// 木の色のセットアップ
    /// </summary>
    void SetTreesColor()
    {
        // Called before the loop, which reads model infos through SetTreeColor.
        _vsp.SetupVegetationItemModels();

        // Keys whose item is missing, or whose item name has no 3D color in the data manager, are
        // skipped and keep their current colors.
        for (int i = 0; i < _treeKeys.Length; i++)
        {
            var itemInfo = _vsp.GetVegetationItemInfo(_treeKeys[i]);
            if (itemInfo != null)
            {
                var name = itemInfo.Name;
                if (SingletonMonoBehaviour<IVTreeDataManager>.Instance.TryGetTree3DColor(name, out var treeColor))
                {
                    SetTreeColor(i, treeColor);
                }
            }
        }

        Refresh();
    }

    /// <summary>
    /// 個々の木の色をセットする
    /// </summary>
    /// <param name="index">_treeKeysの配列インデックス</param>
    /// <param name="treeColor">木の色</param>
    public void SetTreeColor(int index, IVTreeColorPreset.Tree3DColor treeColor)
    {
        var targets = new string[]{
            "leaves",
            "fronds"
        };
        // index must be within _treeKeys; an out-of-range value throws before anything is changed.
        var itemInfo = _vsp.GetVegetationItemInfo(_treeKeys[index]);
        if (itemInfo != null)
        {
            // The controller property list must hold at least four entries: index 2 is the hue
            // color and index 3 the tint color, the same slots GetTreeColor reads back.
            var prop = itemInfo.ShaderControllerSettings.ControlerPropertyList.ToArray();
            prop[2].ColorValue = treeColor.hueColor;
            prop[3].ColorValue = treeColor.tintColor;
            itemInfo.BillboardTintColor = treeColor.billboard;
        }
        // Materials are updated separately from the item info, so a missing model info still
        // leaves the controller colors and billboard tint applied.
        var modelInfo = _vsp.GetVegetationItemModelInfo(_treeKeys[index]);
        if (modelInfo != null)
        {
            for (int j = 0; j < modelInfo.VegetationMaterialsLOD0.Length; j++)
            {
                // Only LOD0 materials that pass this name check against the targets list get
                // _Color set to tint and _HueVariation set to hue.
                if (modelInfo.VegetationMaterialsLOD0[j].name.ToLower().Contains(targets))
                {
                    modelInfo.VegetationMaterialsLOD0[j].SetColor("_Color", treeColor.tintColor);
                    modelInfo.VegetationMaterialsLOD0[j].SetColor("_HueVariation", treeColor.hueColor);
                }
            }
        }
    }

    /// <summary>
    /// 木の色を返す
    /// </summary>
    /// <param name="key">管理ID</param>
    /// <returns></returns>
    public IVTreeColorPreset.Tree3DColor GetTreeColor(string key)
    {
        if(_vsp == null)
        {
            FindVSP();
        }
        var itemInfo = _vsp.GetVegetationItemInfo(key);
        // An unknown key yields the default Tree3DColor instead of throwing.
        if (itemInfo == null)
            return default(IVTreeColorPreset.Tree3DColor);

        var controlPropertyList = itemInfo.ShaderControllerSettings.ControlerPropertyList;
        var prop = controlPropertyList.ToArray();
        // Reads the slots SetTreeColor writes, index 3 as tint and index 2 as hue; the constructor
        // takes tint first, then hue, then billboard.
        Color tintColor = prop[3].ColorValue;
        Color hueColor = prop[2].ColorValue;
        Color billboard = itemInfo.BillboardTintColor;

        return new IVTreeColorPreset.Tree3DColor(tintColor, hueColor, billboard);
    }

    /// <summary>
    /// 3Dナビーの木のビジュアルを更新する
    /// </summary>
    public void Refresh()
    {
        _vsp.RefreshVegetationSystem();
    }

    /// <summary>
    /// 3Dナビーに木を反映させる
    /// </summary>
    /// <param name="vsp">非ホールコースのビジュアルを傾向しているVSP</param>
    public static void SetTree3D(VegetationSystemPro vsp, string[] treeIds)
    {
        // Works on any given system: shadows on, distances 150, 100 and 3000, LOD factor 20 for
        // treeIds, and layer Rendermesh.
        IVTree3DManager.SetTreeShadow(vsp, true);
        IVTree3DManager.SetRenderDistance(vsp, 150f, 100f, 3000f);
        IVTree3DManager.SetTreeLodFactor(vsp, 20f, treeIds);
        IVTree3DManager.SetLayer(vsp, "Rendermesh");
    }

    /// <summary>
    /// 草のプリセットid
    /// </summary>
    public readonly static string GrassID = "478f0d7b-8479-4d86-b9a2-504eef503b97";
}
