/*
 * A ScriptableObject of serialized key/value lists tying tree names and objects to prefabs,
 * materials, IDs and render modes. A generic helper turns any such list into a dictionary.
 * TreeData is the serializable pair used here and by the color preset.
 */
using System.Collections.Generic;
using AwesomeTechnologies.VegetationSystem;
using UnityEngine;
using UnityEngine.UIElements;

[CreateAssetMenu(fileName = "VegetationDatas", menuName = "ScriptableObject/VegetationDatas", order = 6)]
public class IVVegetationDatas : ScriptableObject
{
    [System.Serializable]
    public struct TreeData<K, V>
    {
        public K key;
        public V value;

        public TreeData(K key, V value)
        {
            this.key = key;
            this.value = value;
        }

        public void SetKey(K key) => this.key = key;
        public void SetValue(V value) => this.value = value;
    }

    
    [SerializeField]
    public List<TreeData<string, GameObject>> tree2D_Objects;
    [SerializeField]
    public List<TreeData<GameObject, Material>> tree2D_C2Materials;

    [Space]
    [SerializeField]
    public List<TreeData<GameObject, string>> tree3D_IDs;
    [SerializeField]
    public List<TreeData<GameObject, VegetationRenderMode>> tree3D_RenderMode;

    /// <summary>
    /// A null list yields an empty dictionary; entries with a null key are skipped and a repeated
    /// key keeps its last value. For GameObject keys this null test is a plain reference check, not
    /// UnityEngine.Object's overloaded equality.
    /// </summary>
    public static Dictionary<K, V> MakeDictionary<K, V>(List<TreeData<K, V>> list)
    {
        Dictionary<K, V> dict = new Dictionary<K, V>();

        if (list != null)
            foreach (var item in list)
            {
                if (item.key == null) continue;
                dict[item.key] = item.value;
            }
        
        return dict;
    }

    public Dictionary<string, GameObject> GetTree2D_Objects() => MakeDictionary<string, GameObject>(tree2D_Objects);
    public Dictionary<GameObject, Material> GetTree2D_C2Materials() => MakeDictionary<GameObject, Material>(tree2D_C2Materials);
    public Dictionary<GameObject, string> GetTree3D_IDs() => MakeDictionary<GameObject, string>(tree3D_IDs);
    public Dictionary<GameObject, VegetationRenderMode> GetTree3D_RenderMode() => MakeDictionary<GameObject, VegetationRenderMode>(tree3D_RenderMode);
}
