/*
 * Sizes and places a sprite above the hole cup each time the scene initializes, scaling it with
 * the horizontal ball-to-cup distance and turning it to face the shot camera about the vertical
 * axis only. After the first placement it measures the sprite's top and bottom in the camera's
 * viewport. It then shrinks the height so the top does not rise past 0.75 of the screen height,
 * and recomputes the height-dependent lift for the new size.
 */
using UnityEngine;

public class IVHoleCupBody : MonoBehaviour
{
    [SerializeField]
    private Canvas _UICanvas;

    [SerializeField]
    private Camera _shotCam;

    private SpriteRenderer _bodyRenderer;
    private MeshRenderer _stickRenderer;

    private void Awake()
    {
        _bodyRenderer = GetComponent<SpriteRenderer>();

        IVGameEvent.AddListener(IVGameEventEnum.InitializedScene, OnInitializedScene);
    }

    private void OnDestroy()
    {
        IVGameEvent.RemoveListener(IVGameEventEnum.InitializedScene, OnInitializedScene);
    }

    private void OnInitializedScene()
    {
        // Unity's bool conversion makes this true for an unassigned or destroyed camera, and then
        // nothing is placed.
        if (_shotCam == false)
        {
            return;
        }

        float distance = IVUtil.DistanceXZ(IVGameData.BallStartPosition, IVGameData.HolecupPosition);
        // Height grows linearly with distance, so a 30 unit putt gives a height of 1.5.
        float holeHeight = distance / 20f;
        float holeWidth = 0.5f;

        // Up to 5 units the width holds at 0.5. Beyond that it is distance / 10, so 30 units gives
        // 3.0, and the two branches meet at 5.
        if (distance <= 5f)
        {
            holeWidth = 0.5f;
        }
        else
        {
            holeWidth = distance * 1.5f / 15f;
        }

        transform.localScale = new Vector3(holeWidth, holeHeight, transform.localScale.z);

        // The lift includes height / 1.3, so a taller sprite sits higher above the cup.
        transform.position = new Vector3(IVGameData.HolecupPosition.x, IVGameData.HolecupPosition.y + 2.05f + holeHeight / 1.3f, IVGameData.HolecupPosition.z);        
        transform.LookAt(_shotCam.transform.position);
        // Keeps only the yaw from LookAt so the sprite stays upright.
        transform.localEulerAngles = new Vector3(0, transform.localEulerAngles.y, 0);

        // The renderer bounds reflect the scale and position just set, so these viewport points
        // describe the sprite as placed.
        Vector3 uiMax = new Vector3(_bodyRenderer.bounds.center.x, _bodyRenderer.bounds.max.y, _bodyRenderer.bounds.center.z);
        Vector2 uiMaxPosition = _shotCam.WorldToViewportPoint(uiMax);

        Vector3 uiMin = new Vector3(_bodyRenderer.bounds.center.x, _bodyRenderer.bounds.min.y, _bodyRenderer.bounds.center.z);
        Vector2 uiMinPosition = _shotCam.WorldToViewportPoint(uiMin);

        // When the sprite straddles 0.75, the height is scaled by the fraction below the line. A
        // bottom at 0.6 and a top at 0.9 give (0.75 - 0.6) / (0.9 - 0.6) = 0.5, which halves it.
        if (uiMaxPosition.y > 0.75f && uiMinPosition.y < 0.75f)
        {
            float length = uiMaxPosition.y - uiMinPosition.y;
            float tt = 0.75f - uiMinPosition.y;
            float last = tt / length;

            holeHeight *= last;
            transform.localScale = new Vector3(holeWidth, holeHeight, transform.localScale.z);
            transform.position = new Vector3(IVGameData.HolecupPosition.x, IVGameData.HolecupPosition.y + 2.05f + holeHeight / 1.3f, IVGameData.HolecupPosition.z);
        }
        else if(uiMinPosition.y >=  0.75f)
        {
            holeHeight *= 0.1f;
            transform.localScale = new Vector3(holeWidth, holeHeight, transform.localScale.z);
            transform.position = new Vector3(IVGameData.HolecupPosition.x, IVGameData.HolecupPosition.y + 2.05f + holeHeight / 1.3f, IVGameData.HolecupPosition.z);
        }
        /*
          uimax* tt + uimin* (1-tt) = uimin+(uimax-uimin) *tt
          tt =(0.75-uimin)/(uimax-uimin)
         
         */
    }
}
