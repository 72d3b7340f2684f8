/*
 * Overlays a slope grid, drawn by a projector, around the ball toward the target. The projector's
 * material receives the grid's size, height band, colour ramp and a flow-phase array. Game events
 * drive it: scene initialization places and checks the grid and resets the flow, target rotation
 * repositions it, and a shot hides it. Placement sets this object's transform, then Draw samples
 * the terrain through a GridMap and copies its height range into the material. Update then
 * advances the GridMap's flow phases each frame and uploads them.
 */
using UnityEngine;

public class Grid2 : MonoBehaviour
{
    public const float DEFAULT_HALF_WIDTH = 5.03f;
    public const float DEFAULT_HALF_HEIGHT = 5.03f;
    public const float DEFAULT_MIN_ALTITUDE = -10f;
    public const float DEFAULT_MAX_ALTITUDE = 10f;
    public const string HALF_WIDTH_PROP_NAME = "_RangeX";
    public const string HALF_HEIGHT_PROP_NAME = "_RangeZ";
    public const string BASE_ALTITUDE_PROP_NAME = "_BasePosY";
    public const string HALF_ALTITUDE_LENGTH_PROP_NAME = "_Height";
    public const string COLOR_TEX_PROP_NAME = "_ColorRamp";
    public const string FLUID_MAP_PROP_NAME = "_FluidMap";
    public const string GRID_SPACING = "_GridSpacing";

    public Projector projector;
    /// <summary>
    /// Colour ramps indexed by GridMap.getFieldColorIdx, which returns 0, 1 or 2, so this needs at
    /// least three entries.
    /// </summary>
    public Texture2D[] fieldColor;

    /// <summary>
    /// The material every property below reads and writes; it is assigned in Awake, so the
    /// properties cannot be used before Awake runs.
    /// </summary>
    private Material Mat;
    private Transform trans;
    private GridMap map;
    /// <summary>
    /// Multiplies frame time before it reaches GridMap.UpdateFluidMap, so doubling it doubles how
    /// far the flow phases move per second.
    /// </summary>
    public float fluidSpeedFactor = 5f;
    /// <summary>
    /// Caches the component's transform on first use.
    /// </summary>
    public Transform Transform
    {
        get
        {
            if (trans == null)
            {
                trans = transform;
            }
            return trans;
        }
    }

    public float GridSpacing
    {
        get
        {
            return Mat.GetFloat(GRID_SPACING);
        }
        set
        {
            Mat.SetFloat(GRID_SPACING, value);
        }
    }

    public float BaseY
    {
        get
        {
            return Mat.GetFloat(BASE_ALTITUDE_PROP_NAME);
        }
        set
        {
            Mat.SetFloat(BASE_ALTITUDE_PROP_NAME, value);
        }
    }

    /// <summary>
    /// The material holds half the span: setting 6 stores 3 under the height property, and reading
    /// doubles it back to 6.
    /// </summary>
    public float AltitudeLength
    {
        get
        {
            return (Mat.GetFloat(HALF_ALTITUDE_LENGTH_PROP_NAME) * 2);
        }
        set
        {
            Mat.SetFloat(HALF_ALTITUDE_LENGTH_PROP_NAME, value * 0.5f);
        }
    }

    /// <summary>
    /// The material stores the half-width, and setting it redraws. Draw passes sizes only when it
    /// first creates the GridMap, so an existing map keeps the size it was built with.
    /// </summary>
    public float Width
    {
        get
        {
            return (Mat.GetFloat(HALF_WIDTH_PROP_NAME) * 2);
        }
        set
        {
            Mat.SetFloat(HALF_WIDTH_PROP_NAME, value * 0.5f);
            Draw();
        }
    }

    public float Height
    {
        get
        {
            return (Mat.GetFloat(HALF_HEIGHT_PROP_NAME) * 2);
        }
        set
        {
            Mat.SetFloat(HALF_HEIGHT_PROP_NAME, value * 0.5f);
            Draw();
        }
    }

    public Texture ColorRamp
    {
        get
        {
            return Mat.GetTexture(COLOR_TEX_PROP_NAME);
        }
        set
        {
            Mat.SetTexture(COLOR_TEX_PROP_NAME, value);
        }
    }

    void Awake()
    {
        // In the NEARPIN3D_SCENE scene the projector's material is replaced by an Instantiate
        // copy, so writes below change only this projector's instance.
        if (projector && IVSceneController.CurrentScene == IVSceneEnum.NEARPIN3D_SCENE)
        {
            Mat = Instantiate(projector.material);
            projector.material = Mat;               // change instance
        }

        // Outside that scene this is the projector's assigned material itself, so property writes
        // go to whatever material it references.
        Mat = projector.material;

        if (IVSceneController.CurrentScene == IVSceneEnum.NEARPIN3D_SCENE)
        {
            Mat.SetColor("_BaseColour", new Color32(91, 14, 29, 0));
        }

        IVGameEvent.AddListener(IVGameEventEnum.InitializedScene, OnInitializedScene);
        IVGameEvent.AddListener(IVGameEventEnum.TargetRotated, OnTargetRotated);
        IVGameEvent.AddListener(IVGameEventEnum.Shot, OnShot);
    }

    private void OnDestroy()
    {
        IVGameEvent.RemoveListener(IVGameEventEnum.InitializedScene, OnInitializedScene);
        IVGameEvent.RemoveListener(IVGameEventEnum.TargetRotated, OnTargetRotated);
        IVGameEvent.RemoveListener(IVGameEventEnum.Shot, OnShot);
    }

    private void OnInitializedScene()
    {
        // When the next shot uses a cubemap, the grid stays hidden and no placement or flow reset
        // happens.
        if (IVGameData.CurrentPlayer.nextShotUseCubemap)
        {
            this.gameObject.SetActive(false);
            return;
        }

        this.gameObject.SetActive(true);
        SetGrid(IVGameData.BallStartPosition, IVGameData.TargetPosition, IVGameData.RotateDirection);

        // map stays null until the first Draw, and SetGrid skips Draw when it finds no green or
        // apron. Resetting and then stepping with zero time uploads the uniform starting phases of
        // 0.5, because (0.5 - 0) % 1 is 0.5.
        if(map != null)
        {
            map.InitFluidMap();
            float[] fluidMap = map.UpdateFluidMap(0);
            Mat.SetFloatArray(FLUID_MAP_PROP_NAME, fluidMap);
        }
    }

    private void OnTargetRotated()
    {
        // This only repositions a grid that is already shown, and it skips the field check that
        // SetGrid makes.
        if (this.gameObject.activeSelf)
            UpdateGrid(IVGameData.BallStartPosition, IVGameData.TargetPosition, IVGameData.RotateDirection);
    }

    private void OnShot()
    {
        this.gameObject.SetActive(false);
    }

    /// <summary>
    /// Runs only while the object is active, so the flow stops while the grid is hidden.
    /// </summary>
    private void Update()
    {
        if (map != null)
        {
            float[] fluidMap = map.UpdateFluidMap(Time.deltaTime * fluidSpeedFactor);
            Mat.SetFloatArray(FLUID_MAP_PROP_NAME, fluidMap);
        }
    }

    /// <summary>
    /// The first call builds the GridMap from the current Width and Height with one-unit cells;
    /// later calls resample it at the new position and facing. Example: a height range of 1.0 to
    /// 4.0 gives BaseY 2.5 and AltitudeLength 3, which the material stores as 1.5.
    /// </summary>
    public void Draw()
    {
        if (map == null)
        {
            map = new GridMap(Transform.position, Transform.forward, Width, Height, 1f, 1f);
        }
        else
        {
            map.UpdateMap(Transform.position, Transform.forward);
        }

        var maxY = map.GetYMax();
        var minY = map.GetYMin();
        ColorRamp = fieldColor[map.getFieldColorIdx()];
        BaseY = (maxY + minY) * 0.5f;
        AltitudeLength = (maxY - minY);
    }

    /// <summary>
    /// Centers the grid 5 units from the ball along the ball-to-target direction, turned localDir
    /// degrees about the vertical axis. LookAt then turns the grid to face the ball. If target and
    /// ball coincide, the normalized direction is zero, so the center and every probe sit on the
    /// ball.
    /// </summary>
    public void SetGrid(Vector3 ballPos, Vector3 targetPos, int localDir)
    {
        Vector3 horizontalRot = (targetPos - ballPos).normalized;
        Vector3 fwd = Quaternion.Euler(0, localDir, 0) * horizontalRot;
        Transform.position = ballPos + fwd * 5f;
        Transform.LookAt(ballPos);

        //check field grid
        Vector3 probePos = ballPos;
        {
            // The ball's own spot is probed first, so a ball already on green or apron never
            // enters the loop.
            int mask = IVFieldChecker.GetFieldMask(probePos);
            if (mask == (int)IVFieldChecker.MaskType.MT_GREEN || mask == (int)IVFieldChecker.MaskType.MT_APRON)
            {
                gameObject.SetActive(true);
                Draw();
                return;
            }
        }

        const int cnt = 9;
        // Steps up to 9 units out along the direction, one unit at a time; if no probe lands on
        // green or apron, the grid is hidden and not drawn.
        for (int i = 0; i < cnt; ++i)
        {
            probePos += fwd.normalized;
            int mask = IVFieldChecker.GetFieldMask(probePos);
            if (mask == (int)IVFieldChecker.MaskType.MT_GREEN || mask == (int)IVFieldChecker.MaskType.MT_APRON)
            {
                gameObject.SetActive(true);
                Draw();
                return;
            }
        }

        gameObject.SetActive(false);
    }

    /// <summary>
    /// Uses the same placement as SetGrid, but draws unconditionally and leaves the active state
    /// unchanged.
    /// </summary>
    public void UpdateGrid(Vector3 ballPos, Vector3 targetPos, int localDir)
    {
        Vector3 horizontalRot = (targetPos - ballPos).normalized;
        Vector3 fwd = Quaternion.Euler(0, localDir, 0) * horizontalRot;
        Transform.position = ballPos + fwd * 5f;
        Transform.LookAt(ballPos);

        Draw();
    }

}
