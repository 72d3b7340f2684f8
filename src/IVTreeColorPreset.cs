/*
 * A ScriptableObject asset holding tint and hue colors per tree key, one list for 2D trees and one
 * for 3D trees, where 3D entries also carry a billboard color. Index-based setters replace one
 * entry's colors, and the getters turn each list into a dictionary through MakeDictionary.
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

[CreateAssetMenu(fileName = "TreeColorPreset", menuName = "ScriptableObject/TreeColorPreset", order = 5)]
public class IVTreeColorPreset : ScriptableObject
{
    public List<TreeData<string, TreeColor>> tree2D;

    public List<TreeData<string, Tree3DColor>> tree3D;


    /// <summary>
    /// TreeData is a struct and the list indexer returns a copy, so the entry is rebuilt with its
    /// old key and stored back. An index outside the list throws.
    /// </summary>
    public void SetTree2DColor(int index, TreeColor treeColor)
    {
        tree2D[index] = new TreeData<string, TreeColor>(tree2D[index].key, treeColor);
    }
    /// <summary>
    /// A repeated key keeps its last entry's colors; null keys are skipped.
    /// </summary>
    public Dictionary<string, TreeColor> GetTree2DColors() => MakeDictionary(tree2D);


    public void SetTree3DColor(int index, Tree3DColor tree3DColor)
    {
        this.tree3D[index] = new TreeData<string, Tree3DColor>(this.tree3D[index].key, tree3DColor);
    }
    public Dictionary<string, Tree3DColor> GetTree3DColors() => MakeDictionary(tree3D);


    [System.Serializable]
    public struct TreeColor
    {
        public Color tintColor;
        public Color hueColor;

        public TreeColor(Color tintColor, Color hueColor)
        {
            this.tintColor = tintColor;
            this.hueColor = hueColor;
        }
    }

    [System.Serializable]
    public struct Tree3DColor
    {
        public Color tintColor;
        public Color hueColor;
        public Color billboard;

        public Tree3DColor(Color tintColor, Color hueColor, Color bollboard)
        {
            this.tintColor = tintColor;
            this.hueColor = hueColor;
            this.billboard = bollboard;
        }
    }
}
