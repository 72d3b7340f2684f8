/*
 * On each hole, finds the vegetation system, runs the base tree setup with the inspector-assigned
 * sun, then applies LOD factor, shadows, render distances and grass.
 */
using UnityEngine;
using AwesomeTechnologies.Vegetation.PersistentStorage;
using AwesomeTechnologies.VegetationSystem;

/// <summary>
/// 3Dスタジオの木を管理するクラス
/// </summary>
public class IVTree3DManagerNP : IVTree3DManager
{
    /// <summary>
	/// 太陽
	/// </summary>
	[SerializeField]
    Light _sun = null;

    protected override void OnSetHole()
    {
        FindVSP();
        SetupNewTree(_sun);
    }

    /// <summary>
	/// 新しい木をセットアップする
	/// </summary>
	/// <param name="sun">太陽</param>
	protected override void SetupNewTree(Light sun)
    {
        base.SetupNewTree(sun);
        // Same numbers as IVTree3DManagerGM.SetTree3D, but the LOD factor targets only TreeID, and
        // no layer, tree colors or render modes are applied here.
        this.SetTreeLodFactor(20f, new string[] { TreeID });
        this.SetTreeShadow(true);
        this.SetRenderDistance(150f, 100f, 3000f);
        SetGrass(GrassID);
    }

    /// <summary>
	/// 木のプリセットid
	/// </summary>
    public readonly static string TreeID = "c3b1f938-210d-4710-9156-d18463812415";

    /// <summary>
	/// 草のプリセットid
	/// </summary>
    public readonly static string GrassID = "478f0d7b-8479-4d86-b9a2-504eef503b97";
}
