using AwesomeTechnologies.VegetationStudioPro.Instances;
using AwesomeTechnologies.VegetationSystem;
using UnityEngine;

/// <summary>
/// Variant that re-finds the vegetation system on each new hole, runs the base setup with its own
/// sun, and then raises the render distances.
/// </summary>
public class IVTree3DManagerDR : IVTree3DManager
{
    [SerializeField] private Light _sun;

    protected override void OnSetHole()
    {
        FindVSP();
        SetupNewTree(_sun);
    }

    protected override void SetupNewTree(Light sun)
    {
        base.SetupNewTree(sun);
        // Runs after the base setup so these distances apply: plants 350, extra tree mesh 350,
        // extra billboard 3000.
        SetRenderDistance(350, 350, 3000);
    }
}
