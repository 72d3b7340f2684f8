using AwesomeTechnologies.VegetationSystem;
using UnityEngine;

namespace AwesomeTechnologies.External.MapMagicInterface
{
    public class MapMagicInfiniteTerrain : MonoBehaviour
    {
        private void OnEnable()
        {
#if MM_INF_TERRAIN
            MapMagic.TerrainProvider.Terrain_Ready.AddListener(OnGenerateCompleted);
#endif
        }

        private void OnDisable()
        {
#if MM_INF_TERRAIN
            MapMagic.TerrainProvider.Terrain_Ready.RemoveListener(OnGenerateCompleted);
#endif
        }

        private void OnGenerateCompleted(Terrain terrain)
        {
            var unityTerrain = terrain.gameObject.GetComponent<UnityTerrain>();
            if (!unityTerrain)
            {
                unityTerrain = terrain.gameObject.AddComponent<UnityTerrain>();
            }


            unityTerrain.TerrainPosition = terrain.transform.position;
            unityTerrain.AutoAddToVegegetationSystem = true;
            unityTerrain.AddTerrainToVegetationSystem();
        }
    }
}
