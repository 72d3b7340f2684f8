/*
 * A ScriptableObject that forwards color lookups to a referenced IVTreeColorPreset and builds the
 * string keys those lookups use from objects, materials and names.
 */
using AwesomeTechnologies.VegetationSystem;
using AwesomeTechnologies.VegetationSystem.Biomes;
using AwesomeTechnologies.VegetationSystem.Demo;
using Cysharp.Threading.Tasks;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using VegetationStudioPro.DemoScripts.ScreenshotModePro;
using static IVVegetationDatas;

[CreateAssetMenu(fileName = "TreeColorSetter", menuName = "ScriptableObject/TreeColorSetter", order = 6)]
public class IVTreeColorSetter : ScriptableObject
{    
    [SerializeField]
    private IVTreeColorPreset _preset;


    public Dictionary<string, IVTreeColorPreset.TreeColor> GetTree2DColors() => _preset.GetTree2DColors();
    public Dictionary<string, IVTreeColorPreset.Tree3DColor> GetTree3DColors() => _preset.GetTree3DColors();

    /// <summary>
    /// 3D keys use the full object name with no trimming.
    /// </summary>
    public static string GetTree3DNameKey(GameObject tree)
    {
        return tree.name;
    }

    public static string GetTreeNameKey(GameObject tree)
    {
        return GetTreeNameKey(tree.name);
    }

    public static string GetTreeNameKey(Material material)
    {
        return GetTreeNameKey(material.name) + "_c2";
    }

    /// <summary>
    /// Keeps the text before the first _LOD, e.g. Oak_LOD0 gives Oak; a name without _LOD comes
    /// back whole. The material overload appends _c2, so a material named Oak_LOD1 gives Oak_c2.
    /// </summary>
    public static string GetTreeNameKey(string treeName)
    {
        return treeName.Split(new string[] { "_LOD" }, System.StringSplitOptions.None)[0];
    }
}
