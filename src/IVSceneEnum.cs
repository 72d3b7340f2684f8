/// <summary>
/// Scene identifiers numbered in order from 0 (INTRO_SCENE) to 8 (MULTI_SCENE).
/// </summary>
public enum IVSceneEnum
{
    INTRO_SCENE = 0,
    MAIN_SCENE,
    DRIVINGRANGES_SCENE,
    DRIVINGRANGES3D_SCENE,
    NEARPIN3D_SCENE,
    PUTTINGPRACTICE_SCENE,
    GAME_SCENE,
    GAME3D_SCENE,
    MULTI_SCENE
}
