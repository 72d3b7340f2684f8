/*
 * Loads vegetation lookup tables and tree color presets from two Addressable assets in parallel,
 * then serves color lookups by key. GetTreeDatasFromAddressable starts both loads, waits on a
 * shared flag until the callbacks have reported, and then invokes the finished callback. The
 * lookup methods need it to have completed with a non-null color result.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using AwesomeTechnologies.VegetationSystem;
using UnityEngine;

public class IVTreeDataManager : SingletonMonoBehaviour<IVTreeDataManager>
{
    private const string dataKey = "VegetationDatas";
    private const string colorKey = "TreeColorSetter";

    /// <summary>
    /// These stay null until the data asset loads with a non-null result.
    /// </summary>
    public Dictionary<string, GameObject> tree2D_Objects { get; private set; }
    public Dictionary<GameObject, Material> tree2D_C2Materials { get; private set; }
    public Dictionary<GameObject, string> tree3D_IDs { get; private set; }
    public Dictionary<GameObject, VegetationRenderMode> tree3D_RenderMode { get; private set; }
    
    //색 정보
    private Dictionary<string, IVTreeColorPreset.TreeColor> _treeColorDic;
    private Dictionary<string, IVTreeColorPreset.Tree3DColor> _tree3DColorDic;

    public IEnumerator GetTreeDatasFromAddressable(Action onFinishedCallback = null)
    {
        // Built with 2 for the two loads below. Each callback calls SetDownloadFlag once, even
        // when its result is null.
        var flag = new IVDownloadFlag(2);

        StartCoroutine(SingletonMonoBehaviour<IVAddressableManager>.Instance.LoadAssetAsync<IVVegetationDatas>(dataKey, true, result =>
        {
            if (result != null)
            {
                tree2D_Objects = result.GetTree2D_Objects();
                tree2D_C2Materials = result.GetTree2D_C2Materials();
                tree3D_IDs = result.GetTree3D_IDs();
                tree3D_RenderMode = result.GetTree3D_RenderMode();
            }

            flag.SetDownloadFlag(true);
        }, null));

        StartCoroutine(SingletonMonoBehaviour<IVAddressableManager>.Instance.LoadAssetAsync<IVTreeColorSetter>(colorKey, true, result =>
        {
            if (result != null)
            {
                _treeColorDic = result.GetTree2DColors();
                _tree3DColorDic = result.GetTree3DColors();
            }

            flag.SetDownloadFlag(true);
        }, null));

        while (flag.Downloading) yield return null;

        onFinishedCallback?.Invoke();
    }
    
    public bool TryGetTreeColor(GameObject go, out IVTreeColorPreset.TreeColor treeColor)
    {
        // The key comes from IVTreeColorSetter.GetTreeNameKey. Before the color asset has loaded
        // the dictionary is null, so this throws NullReferenceException.
        var key = IVTreeColorSetter.GetTreeNameKey(go);
        return _treeColorDic.TryGetValue(key, out treeColor);
    }
        
    public bool TryGetTreeColor(Material material, out IVTreeColorPreset.TreeColor treeColor)
    {
        var key = IVTreeColorSetter.GetTreeNameKey(material);
        return _treeColorDic.TryGetValue(key, out treeColor);       
    }

    public bool TryGetTree3DColor(string key, out IVTreeColorPreset.Tree3DColor tree3DColor)
    {
        // Like the 2D lookups, this needs the color asset loaded first or the null dictionary
        // throws.
        return _tree3DColorDic.TryGetValue(key, out tree3DColor);       
    }
}
