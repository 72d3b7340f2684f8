/*
 * Runs the hole cup's physics and visuals in response to game events. On scene initialization it
 * moves the cup to IVGameData.HolecupPosition and bends the hole box and cup meshes onto the
 * Onemesh/Green ground by raycasting their upper vertices, starting each time from mesh copies
 * saved in Awake. Three IVHolecup triggers drive ball handling. A slow ball entering the outer
 * trigger is moved to the "Ignore Onemesh" layer with the hole box collider enabled, and leaving
 * restores both. The hole-in trigger raises HoleIn, and the concede trigger raises Concede when
 * the ball is close enough. BallStop resets the colliders for the next stroke, and SetPlayer picks
 * which ball to watch.
 */
using System;
using UnityEngine;

public class IVHolecupController : MonoBehaviour
{
    [SerializeField]
    private GameObject _holecup;

    [SerializeField]
    private GameObject _holeBox;

    [SerializeField]
    private GameObject _holecupCup;

    [SerializeField, Space]
    private Collider _holeBoxCollider;

    [SerializeField]
    private Collider _onemeshCollider;

    [SerializeField]
    private SphereCollider _concedeCollider;

    [SerializeField, Header("Flag Shadow"), Space]
    private GameObject _flagProjector;

    [SerializeField]
    private GameObject _directionalLight;

    [SerializeField, Space]
    private IVHolecup _holecupTrrigger;

    [SerializeField]
    private IVHolecup _holeInTrrigegr;

    [SerializeField]
    private IVHolecup _concedeInTrrigegr;

    /// <summary>
    /// Rigidbody of the current player's ball, set in OnSetPlayer. Every trigger handler
    /// dereferences it, so SetPlayer must be raised before the ball reaches any trigger.
    /// </summary>
    private Rigidbody _ball;

    private Mesh _holeBoxMesh;
    private Mesh _holecupCupMesh;

    /// <summary>
    /// Unmodified copies taken in Awake. Each reshape reads from these, so repeated placements do
    /// not build on earlier edits. They are destroyed in OnDestroy because they belong to no
    /// GameObject.
    /// </summary>
    private Mesh _originHoleBoxMesh;
    private Mesh _originHolecupCupMesh;

    private void Awake()
    {
        // MeshFilter.mesh gives this object its own mesh instance, so the vertex edits below
        // affect only this object.
        _holeBoxMesh = _holeBox.GetComponent<MeshFilter>().mesh;
        _holecupCupMesh = _holecupCup.GetComponent<MeshFilter>().mesh;

        // The copies must exist before any SetHolecupPosition call, which is why they are made
        // here.
        _originHoleBoxMesh = Instantiate(_holeBoxMesh);
        _originHolecupCupMesh = Instantiate(_holecupCupMesh);

        _holecupTrrigger.triggerEnter.AddListener(HolecupEnter);
        _holecupTrrigger.triggerExit.AddListener(HolecupExit);
        _holeInTrrigegr.triggerEnter.AddListener(HoleInTrigger);
        _concedeInTrrigegr.triggerEnter.AddListener(ConcedeInTrigger);

        IVGameEvent.AddListener(IVGameEventEnum.SetHole, OnSetHole);
        IVGameEvent.AddListener(IVGameEventEnum.SetPlayer, OnSetPlayer);
        IVGameEvent.AddListener(IVGameEventEnum.InitializedScene, SetHolecupPosition);
        IVGameEvent.AddListener(IVGameEventEnum.BallStop, OnBallStop);

        
    }

    private void OnDestroy()
    {
        _holecupTrrigger.triggerEnter.RemoveListener(HolecupEnter);
        _holecupTrrigger.triggerExit.RemoveListener(HolecupExit);
        _holeInTrrigegr.triggerEnter.RemoveListener(HoleInTrigger);
        _concedeInTrrigegr.triggerEnter.RemoveListener(ConcedeInTrigger);

        Destroy(_originHoleBoxMesh);
        Destroy(_originHolecupCupMesh);

        IVGameEvent.RemoveListener(IVGameEventEnum.SetHole, OnSetHole);
        IVGameEvent.RemoveListener(IVGameEventEnum.SetPlayer, OnSetPlayer);
        IVGameEvent.RemoveListener(IVGameEventEnum.InitializedScene, SetHolecupPosition);
        IVGameEvent.RemoveListener(IVGameEventEnum.BallStop, OnBallStop);
    }

    private void OnSetHole()
    {
        if (IVSceneController.IsAnyGameScene)
        {
            var hoAssetControll = FindObjectOfType<IVHoleAssetController>();
            // Replaces the serialized terrain collider with the current hole's Onemesh
            // MeshCollider. Outside game scenes the serialized or SetOnemesh value stays.
            _onemeshCollider = hoAssetControll?.Onemesh.GetComponent<MeshCollider>();
        }

        SetFlagProjector();
    }

    private void OnSetPlayer()
    {
        _ball = IVGameData.CurrentPlayer.ball.GetComponent<Rigidbody>();

        // The concede trigger stays off until the next BallStop turns it on.
        _concedeCollider.enabled = false;

        IVGameData.NeedReplay = false;
    }

    public GameObject GetHoleCup()
    {
        return _holecupCup;
    }

    public void SetDirectionalLight(Light light)
    {
        _directionalLight = light.gameObject;
    }

    public void SetOnemesh(GameObject onemesh)
    {
        _onemeshCollider = onemesh.GetComponent<Collider>();
    }

    public Collider GetOnemesh()
    {
        return _onemeshCollider;
    }

    public void SetHolecupPosition()
    {
        // IVGameData.HolecupPosition must already hold the placer's result, which
        // IVHoleAssetController.OnSetHole writes.
        _holecup.transform.position = IVGameData.HolecupPosition;

        Debug.Log(string.Format("SetHolecupPosition HolecupPosition({0})", IVGameData.HolecupPosition));
        // The meshes are reshaped after the move because the raycasts use world positions from the
        // current transforms. The cup's vertices are set slightly below the ground hit, by
        // 0.00125.
        AssignMat(0.0F);
        AdjustHolecupCup(-0.00125f);
        
    }

    private void SetFlagProjector()
    {
        if (_flagProjector != null && _directionalLight != null)
        {
            Vector3 dirLightAngle =
                _directionalLight.gameObject.transform.rotation.eulerAngles;
            // Keeps the light's yaw and roll but fixes the pitch at 30 degrees, so the flag shadow
            // angle does not follow the light's elevation.
            dirLightAngle.x = 30;
            _flagProjector.transform.rotation = Quaternion.identity;
            
            _flagProjector.transform.Rotate(dirLightAngle, Space.World);
            // The rotation is applied first because the offset uses the new forward: the projector
            // is set 0.1 up and 4 units back along its facing, as a local position.
            _flagProjector.transform.localPosition =
                Vector3.up * 0.1f + _flagProjector.transform.forward * (-4);
        }
        else
        {
            Debug.LogError("Missing Reference Error: missing reference for Flag shadow projector or Directional light");
        }
    }

    /// <summary>
    /// Moves each hole box vertex whose z is at or beyond the bounds' center onto the ground hit,
    /// zOffset above it in world y. Other vertices, and those whose casts both miss, keep their
    /// original place.
    /// </summary>
    private void AssignMat(float zOffset)
    {
        Vector3[] vertices = _originHoleBoxMesh.vertices;
        Vector2[] UVs = _originHoleBoxMesh.uv;
        // Writes go straight into the array read from the original mesh. Mesh.vertices returns a
        // new array, so the saved original mesh stays unchanged.
        Vector3[] copyVertices = vertices;

        int index = 0;

        RaycastHit hit;

        Bounds mBound = _originHoleBoxMesh.bounds;
        while (index < vertices.Length)
        {
            if (mBound.center.z > vertices[index].z)
            {
                index++;
                continue;
            }

            Vector3 local = _holeBox.transform.TransformPoint(vertices[index]);
            // Starting 100 above the vertex puts the downward ray's origin above the ground.
            local.y += 100; //Increse height to ensure raycast works
            Ray ray = new Ray(local, Vector3.down);
            if (Physics.Raycast(ray, out hit, Mathf.Infinity, IVUtil.FilterLayer("Onemesh", "Green")))
            {
                Vector3 tempLocal = hit.point;
                tempLocal.y += zOffset;
                tempLocal = _holeBox.transform.InverseTransformPoint(tempLocal);
                copyVertices[index] = tempLocal;
            }
            else
            {
                // If the downward cast misses, an upward cast from the same raised point is tried.
                local = _holeBox.transform.TransformPoint(vertices[index]);
                local.y += 100; //Increse height to ensure raycast works
                ray = new Ray(local, Vector3.up);
                if (Physics.Raycast(ray, out hit, Mathf.Infinity, IVUtil.FilterLayer("Onemesh", "Green")))
                {
                    Vector3 tempLocal = hit.point;
                    tempLocal.y += zOffset;
                    tempLocal = _holeBox.transform.InverseTransformPoint(tempLocal);
                    copyVertices[index] = tempLocal;
                }
            }
            index++;
        }

        _holeBoxMesh.uv = UVs;
        _holeBoxMesh.vertices = copyVertices;
        // Re-assigning sharedMesh makes the MeshCollider use the edited vertices.
        // UploadMeshData(false) keeps the mesh readable on the CPU.
        _holeBox.GetComponent<MeshCollider>().sharedMesh = _holeBoxMesh;
        _holeBoxMesh.UploadMeshData(false);

        
    }

    /// <summary>
    /// Same approach as AssignMat for the cup mesh, but only vertices with y at or above center +
    /// 0.8 × extents move, which is the top tenth of its height. For bounds from -1 to 1 in y, the
    /// cutoff is 0.8. There is no upward fallback cast.
    /// </summary>
    private void AdjustHolecupCup(float zOffset)
    {
        Vector3[] vertices = _originHolecupCupMesh.vertices;
        Vector2[] UVs = null;
        Vector3[] copyVertices = null;

        int index = 0;

        UVs = _originHolecupCupMesh.uv;
        copyVertices = vertices;

        RaycastHit hit;
        Vector3 target  = _originHolecupCupMesh.bounds.center + _originHolecupCupMesh.bounds.extents * 0.8f;
        while (index < vertices.Length)
        {
            if (target.y > vertices[index].y)
            {
                index++;
                continue;
            }

            Vector3 local = _holecupCup.transform.TransformPoint(vertices[index]);
            local.y += 100; //Increse height to ensure raycast works
            Ray ray = new Ray(local, Vector3.down);
            if (Physics.Raycast(ray, out hit, Mathf.Infinity, IVUtil.FilterLayer("Onemesh", "Green")))
            {
                Vector3 tempLocal = hit.point;
                tempLocal.y += zOffset;
                tempLocal = _holecupCup.transform.InverseTransformPoint(tempLocal);
                copyVertices[index] = tempLocal;
            }

            index++;
        }

        _holecupCupMesh.uv = UVs;
        _holecupCupMesh.vertices = copyVertices;
        _holecupCup.GetComponent<MeshCollider>().sharedMesh = _holecupCupMesh;
        _holecupCupMesh.UploadMeshData(false);
    }

    private void OutOnemeshBall(Collider other)
    {
        if (other.tag == "Ball")
        {
            other.gameObject.layer = IVUtil.FindLayerIndex("Ignore Onemesh");
        }
    }

    private void InOnemeshBall(Collider other)
    {
        if (other.tag == "Ball")
        {
            other.gameObject.layer = IVUtil.FindLayerIndex("Ball");
        }
    }

    /// <summary>
    /// Only the watched ball counts, and only below a speed of 1.8. A faster ball passes through
    /// without its layer changing or the hole box collider being enabled.
    /// </summary>
    public void HolecupEnter(Collider other)
    {
        if (other.gameObject != _ball.gameObject)
        {
            return;
        }

        if (_ball.velocity.magnitude < 1.8f)
        {
            OutOnemeshBall(other);
            _holeBoxCollider.enabled = true;
        }
    }

    public void HolecupExit(Collider other)
    {
        if (other.gameObject != _ball.gameObject)
        {
            return;
        }

        // Undoes HolecupEnter whatever the speed, returning the ball to the "Ball" layer.
        InOnemeshBall(other);
        _holeBoxCollider.enabled = false;
    }

    public void HoleInTrigger(Collider other)
    {
        if (other.gameObject != _ball.gameObject)
        {
            return;
        }

        Debug.Log("HoleInTrigger!!");

        _concedeCollider.enabled = false;

        IVSoundManager.PlayHoleIn();

        // During a replay HoleIn is not raised, and the ball is restored as on exit instead.
        if (!IVGameData.NeedReplay)
        {
            IVGameEvent.RaiseEvent(IVGameEventEnum.HoleIn);
        }
        else
        {
            InOnemeshBall(other);
            _holeBoxCollider.enabled = false;
        }
    }

    public void ConcedeInTrigger(Collider other)
    {
        if (other.gameObject != _ball.gameObject)
        {
            return;
        }

        if (IVGameData.NeedReplay)
        {
            return;
        }

        // No concede once the player's hole has ended, nor during replays (checked above).
        if (IVGameData.CurrentPlayer.holeEnd)
        {
            return;
        }

        // Both distances are truncated to three decimals before comparing. A radius of 1.2345
        // gives 1.234, minus 0.1 about 1.134, so a ball at 1.1349 (truncated to 1.134) concedes
        // and one at 1.135 does not. The ball distance is measured in 3D.
        var dist = Math.Truncate((IVGameData.HolecupPosition - IVGameData.CurrentPlayer.ball.transform.position).magnitude * 1000d) / 1000d;
        var concedeDist  = Math.Truncate((double)(_concedeCollider.radius * 1000f)) / 1000d;

        concedeDist -= 0.1f;

        if (dist > concedeDist)
        {
            return;
        }

        IVGameEvent.RaiseEvent(IVGameEventEnum.Concede);
    }

    private void OnBallStop()
    {
        // Restores the state for the next stroke: terrain collider on, hole box off, concede on.
        _onemeshCollider.enabled = true;
        _holeBoxCollider.enabled = false;
        _concedeCollider.enabled = true;
    }
}
