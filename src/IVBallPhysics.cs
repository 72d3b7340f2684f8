/*
 * Simulates a golf ball's flight, bounces and roll for a Unity Rigidbody, and predicts shot
 * distances without moving it. A caller seeds a shot with set_Input or set_input_putt, then calls
 * calc_Force once per physics step with a rising index t. Flight ticks apply drag, lift, gravity
 * and wind. A sphere-cast hit freezes the body, and the next call restarts it from the bounce that
 * calc_bounce_ext computed. Slow bounces switch to rolling, and positions are recorded per tick.
 * sim_flight and sim_putt reuse the force and bounce code on a private Euler-integrated body to
 * fill the _sim_ results.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Plain C# class, not a component, so nothing calls it on its own: the owner must call calc_Force
/// from its fixed-step loop and keep passing increasing frame indices for one shot.
/// </summary>
public class IVBallPhysics
{
    #region PrivateValue

    /// <summary>
    /// Raised with the ball's GameObject and the RaycastHit whenever a live (non-simulation)
    /// collision check finds a hit; it may be null, since every call site uses the null-conditional
    /// invoke.
    /// </summary>
    UnityEvent<GameObject, RaycastHit> _ballLandedOnTargetEvent;

    /// <summary>
    /// Shot constants set once in the constructor; ttick copies Time.fixedDeltaTime at that moment,
    /// while the collision probes in calc_Force read Time.fixedDeltaTime afresh on each call.
    /// </summary>
    struct GolfFlightParam
    {
        public float bmass;
        public float ttick;
        public float b_rad;
        public float w_hgt;
        public float m_bh;
        public float mu;
        public float roe;
        public float srdc;
        public float stimp;
        public float b_mu;
    };

    GolfFlightParam _gfp;

    /// <summary>
    /// Nine Reynolds-number band edges, one per row of _scd_tbl and _cl_tbl; calc_cl blends the two
    /// rows on either side of Re, while calc_cd only picks a single row.
    /// </summary>
    float RE10 = 27400;
    float RE20 = 54700;
    float RE30 = 82100;
    float RE40 = 109400;
    float RE50 = 136800;
    float RE60 = 164100;
    float RE70 = 191400;
    float RE80 = 218800;
    float RE90 = 247000;

    /// <summary>
    /// Drag coefficients: 9 rows, one per Reynolds band, by 10 columns read by calc_cd at spin
    /// ratios 0, 0.05, 0.1, 0.2, 0.3, 0.4, 0.5, 1, 2 and 3, with linear interpolation between
    /// neighbouring columns.
    /// </summary>
    float[,] _scd_tbl = new float[,]
        {
            { 0.6f, 0.6f, 0.6f, 0.6f, 0.55f, 0.5f, 0.5f, 0.53f, 0.65f, 1.1f },
            { 0.5f, 0.3f, 0.265f, 0.35f, 0.385f, 0.43f, 0.49f, 0.49f, 0.59f, 0.9f },
            { 0.2f, 0.23f, 0.275f, 0.29f, 0.32f, 0.355f, 0.39f, 0.46f, 0.55f, 0.9f },
            { 0.12f, 0.19f, 0.255f, 0.315f, 0.33f, 0.385f, 0.4f, 0.47f, 0.55f, 0.9f },
            { 0.125f, 0.175f, 0.23f, 0.295f, 0.315f, 0.4f, 0.39f, 0.45f, 0.59f, 0.9f },
            { 0.125f, 0.175f, 0.23f, 0.29f, 0.34f, 0.375f, 0.375f, 0.57f, 0.725f, 0.9f },
            { 0.135f, 0.18f, 0.227f, 0.3f, 0.33f, 0.36f, 0.39f, 0.7f, 0.8f, 0.9f },
            { 0.13f, 0.175f, 0.23f, 0.3f, 0.35f, 0.38f, 0.5f, 0.8f, 0.85f, 0.9f },
            { 0.15f, 0.175f, 0.235f, 0.275f, 0.36f, 0.39f, 0.5f, 0.8f, 0.85f, 0.9f }
        };

    /// <summary>
    /// Row-major 3x3 rotation matrix shared between calc_rodrigues_rotation, which writes it, and
    /// calc_bounce_ext, which reads it forwards (R·v) and transposed (Rᵀ·v); every bounce
    /// overwrites it.
    /// </summary>
    float[] _R = new float[9];

    /// <summary>
    /// Green stimp values selected by the GreenSpeed setting; OnGreenSpeedChanged copies entry
    /// [setting] into _smeter_surface[2], so the setting must be 0..6.
    /// </summary>
    public float[] _smeter_surface_green = { 8.0F, 9.0F, 10.0F, 11.0F, 12.0F, 13.0F, 14.0F };
    /// <summary>
    /// Per-surface stimp, indexed by MaskType (15 entries, MT_TEE..MT_OTHER); calc_force_roll
    /// divides by it, so a larger value gives a smaller rolling decelation. Index 2 is replaced at
    /// runtime by the green-speed setting, because readonly protects only the array reference.
    /// </summary>
    readonly float[] _smeter_surface = { 3.0F, 3.0F, 10.0F, 1.0F, 0.5F, 5.0F, 0.5f, 3.0F, 0.1F, 2.0F, 2.0F, 10.0F, 10.0F, 2.0F, 0.1f };
    /// <summary>
    /// Per-surface bounce friction, indexed by the mask passed to calc_bounce_ext; it scales
    /// restitution by (1.1 − mu) and decides slide versus roll, so a value of −0.4 raises the
    /// factor to 1.5.
    /// </summary>
    readonly float[] _mu_surface = { 0.45f, 0.45f, 0.35f, 0.55f, 0.7f, 0.5f, 1.0f, -0.4f, 0.8f, -0.2f, 0.0f, -0.2f, -0.4f, 0.85f, 1.0f };

    /// <summary>
    /// Lift coefficients: 9 Reynolds-band rows by 80 columns, where column i holds spin ratio i ×
    /// 0.025 (0 to 1.975); calc_cl interpolates within a row and then between two rows.
    /// </summary>
    float[,] _cl_tbl = new float[,]
        {
            { -0.030f, 0.014f, 0.069f, 0.124f, 0.168f, 0.1977f, 0.2175f, 0.2300f, 0.2450f, 0.2560f, 0.2680f, 0.2800f, 0.2920f, 0.3030f, 0.3130f, 0.3230f, 0.3330f, 0.340f, 0.3500f, 0.3580f, 0.3680f, 0.3730f, 0.3800f, 0.3880f, 0.3950f, 0.4000f, 0.4070f, 0.4150f, 0.4210f, 0.4260f, 0.4330f, 0.440f, 0.4452f, 0.4507f, 0.4551f, 0.4595f, 0.4628f, 0.4672f, 0.4711f, 0.4760f, 0.4804f, 0.4852f, 0.4870f, 0.4914f, 0.4957f, 0.4992f, 0.5027f, 0.5056f, 0.5079f, 0.5099f, 0.5132f, 0.5155f, 0.5167f, 0.5189f, 0.5222f, 0.5233f, 0.5248f, 0.5260f, 0.5272f, 0.5283f, 0.5295f, 0.5307f, 0.5319f, 0.5330f, 0.5342f, 0.5353f, 0.5365f, 0.5377f, 0.5388f, 0.5400f,  0.5406f, 0.5412f,  0.5417f, 0.5423f, 0.5429f, 0.5435f, 0.5441f, 0.5447f, 0.5452f, 0.5458f },
			{ 0.000f, 0.040f, 0.080f, 0.120f, 0.170f, 0.2070f, 0.2250f, 0.2400f, 0.2520f, 0.2650f, 0.2780f, 0.2880f, 0.2990f, 0.3090f, 0.3190f, 0.3270f, 0.3350f, 0.343f, 0.3500f, 0.3570f, 0.3640f, 0.3710f, 0.3770f, 0.3840f, 0.390f, 0.396f, 0.402f, 0.408f, 0.412f, 0.4170f, 0.4230f, 0.4280f, 0.4320f, 0.4370f, 0.441f, 0.4450f, 0.4480f, 0.4520f, 0.4555f, 0.4600f, 0.4640f, 0.4684f, 0.4715f, 0.4747f, 0.4779f, 0.4811f, 0.4843f, 0.4869f, 0.4890f, 0.4908f, 0.4938f, 0.4959f, 0.4985f, 0.4998f, 0.5023f, 0.5033f, 0.5044f, 0.5055f, 0.5065f, 0.5076f, 0.5086f, 0.5097f, 0.5108f, 0.5118f, 0.5129f, 0.5139f, 0.5150f, 0.5161f, 0.5171f, 0.5182f, 0.5187f, 0.5192f, 0.5198f, 0.5203f, 0.5208f, 0.5214f, 0.5219f, 0.5224f, 0.5230f, 0.5235f },
			{ 0.000f, 0.0794f, 0.140f, 0.1900f, 0.2232f, 0.2401f, 0.2549f, 0.2698f, 0.2807f, 0.2916f, 0.3016f, 0.3115f, 0.3204f, 0.3284f, 0.3363f, 0.3432f, 0.3502f, 0.3571f, 0.3631f, 0.3700f, 0.3770f, 0.3839f, 0.3890f, 0.3950f, 0.4008f, 0.4057f, 0.4117f, 0.4156f, 0.4216f, 0.4266f, 0.4310f, 0.4355f, 0.4395f, 0.444f, 0.4475f, 0.4505f, 0.4540f, 0.4580f, 0.4615f, 0.4646f, 0.4678f, 0.4709f, 0.4741f, 0.4772f, 0.4804f, 0.4830f, 0.4851f, 0.4869f, 0.4898f, 0.4920f, 0.4945f, 0.4958f, 0.4983f, 0.4993f, 0.5004f, 0.5014f, 0.5025f, 0.5035f, 0.5046f, 0.5056f, 0.5067f, 0.5077f, 0.5088f, 0.5098f, 0.5109f, 0.5119f, 0.5130f, 0.5140f, 0.5146f, 0.5151f, 0.5156f, 0.5161f, 0.5167f, 0.5172f, 0.5177f, 0.5182f, 0.5188f, 0.5193f, 0.5193f, 0.5193f },
			{ 0.000f,  0.060f,  0.110f, 0.170f, 0.200f,  0.235f,  0.260f,  0.276f,  0.290f,  0.3016f, 0.3016f, 0.3115f, 0.3204f, 0.3284f, 0.3363f, 0.3432f, 0.3502f, 0.3571f, 0.3631f, 0.3700f, 0.3770f, 0.3839f, 0.3890f, 0.3950f, 0.4008f, 0.4057f, 0.4117f, 0.4156f, 0.4216f, 0.4266f, 0.4310f, 0.4355f, 0.4395f, 0.444f, 0.4475f, 0.4505f, 0.4540f, 0.4580f, 0.4615f, 0.4646f, 0.4678f, 0.4709f, 0.4741f, 0.4772f, 0.4804f, 0.4830f, 0.4851f, 0.4869f, 0.4898f, 0.4920f, 0.4945f, 0.4958f, 0.4983f, 0.4993f, 0.5004f, 0.5014f, 0.5025f, 0.5035f, 0.5046f, 0.5056f, 0.5067f, 0.5077f, 0.5088f, 0.5098f, 0.5109f, 0.5119f, 0.5130f, 0.5140f, 0.5146f, 0.5151f, 0.5156f, 0.5161f, 0.5167f, 0.5172f, 0.5177f, 0.5182f, 0.5188f, 0.5193f, 0.5193f, 0.5193f },
			{ 0.000f,   0.10f,  0.130f,  0.170f, 0.210f,  0.225f,  0.240f,  0.255f,   0.270f,  0.291f,   0.312f,  0.325f,  0.335f,  0.343f,   0.350f,  0.357f,  0.363f,  0.3690f,  0.3755f, 0.3800f, 0.3860f, 0.3910f, 0.3970f, 0.4008f, 0.4057f, 0.4117f, 0.4156f, 0.4216f, 0.4266f, 0.4310f, 0.4310f, 0.4355f, 0.4395f, 0.444f, 0.4475f, 0.4505f, 0.4540f, 0.4580f, 0.4615f, 0.4646f, 0.4678f, 0.4709f, 0.4741f, 0.4772f, 0.4804f, 0.4830f, 0.4851f, 0.4869f, 0.4898f, 0.4920f, 0.4945f, 0.4958f, 0.4983f, 0.4993f, 0.5004f, 0.5014f, 0.5025f, 0.5035f, 0.5046f, 0.5056f, 0.5067f, 0.5077f, 0.5088f, 0.5098f, 0.5109f, 0.5119f, 0.5130f, 0.5140f, 0.5146f, 0.5151f, 0.5156f, 0.5161f, 0.5167f, 0.5172f, 0.5177f, 0.5182f, 0.5188f, 0.5193f, 0.5193f, 0.5193f },
			{ 0.000f,   0.020f, 0.100f,  0.170f,  0.200f, 0.217f,  0.238f,  0.253f,  0.265f,  0.277f,   0.290f,  0.300f,  0.310f,  0.320f,   0.330f,  0.338f,  0.345f,  0.3530f, 0.361f,  0.370f, 0.377f,  0.3839f, 0.3890f, 0.3950f, 0.4010f, 0.4070f, 0.4120f, 0.4180f, 0.424f,  0.430f,  0.4350f, 0.439f,  0.4430f, 0.448f,  0.452f,  0.455f,  0.459f,  0.462f,  0.465f,  0.468f,  0.471f,  0.474f,  0.477f,  0.479f,  0.481f,  0.483f,  0.485f,  0.487f,  0.489f,  0.491f,  0.4930f, 0.4950f, 0.4965f, 0.4975f, 0.4985f, 0.4995f, 0.5005f, 0.5015f, 0.5025f, 0.5030f, 0.5035f, 0.5040f, 0.5045f, 0.5050f, 0.5055f, 0.5060f, 0.5065f, 0.5070f, 0.5075f, 0.5077f, 0.5079f, 0.5081f, 0.5083f, 0.5085f, 0.5087f, 0.5089f, 0.5091f, 0.5093f, 0.5095f, 0.5097f },
			{ 0.000f,   0.035f, 0.121f,  0.145f,  0.190f, 0.235f,  0.255f,  0.270f,  0.290f,  0.3016f,  0.3016f, 0.3115f, 0.3204f, 0.3284f, 0.3363f, 0.3432f, 0.3502f, 0.3571f, 0.3631f, 0.3700f, 0.3770f, 0.3839f, 0.3890f, 0.3950f, 0.4008f, 0.4057f, 0.4117f, 0.4156f, 0.4216f, 0.4266f, 0.4310f, 0.4355f, 0.4395f, 0.444f, 0.4475f, 0.4505f, 0.4540f, 0.4580f, 0.4615f, 0.4646f, 0.4678f, 0.4709f, 0.4741f, 0.4772f, 0.4804f, 0.4830f, 0.4851f, 0.4869f, 0.4898f, 0.4920f, 0.4945f, 0.4958f, 0.4983f, 0.4993f, 0.5004f, 0.5014f, 0.5025f, 0.5035f, 0.5046f, 0.5056f, 0.5067f, 0.5077f, 0.5088f, 0.5098f, 0.5109f, 0.5119f, 0.5130f, 0.5140f, 0.5146f, 0.5151f, 0.5156f, 0.5161f, 0.5167f, 0.5172f, 0.5177f, 0.5182f, 0.5188f, 0.5193f, 0.5193f, 0.5193f },
			{ 0.000f,  -0.045f, 0.080f,  0.150f,  0.180f, 0.200f,  0.220f,  0.235f,  0.249f,  0.260f,   0.275f,  0.288f,  0.300f,  0.310f,   0.320f,  0.328f,  0.340f,  0.3470f, 0.3570f, 0.3630f, 0.371f,  0.377f,  0.385f,  0.3920f, 0.4008f, 0.4057f, 0.4117f, 0.4156f, 0.4216f, 0.4266f, 0.4310f, 0.4355f, 0.4395f, 0.444f, 0.4475f, 0.4505f, 0.4540f, 0.4580f, 0.4615f, 0.4646f, 0.4678f, 0.4709f, 0.4741f, 0.4772f, 0.4804f, 0.4830f, 0.4851f, 0.4869f, 0.4898f, 0.4920f, 0.4945f, 0.4958f, 0.4983f, 0.4993f, 0.5004f, 0.5014f, 0.5025f, 0.5035f, 0.5046f, 0.5056f, 0.5067f, 0.5077f, 0.5088f, 0.5098f, 0.5109f, 0.5119f, 0.5130f, 0.5140f, 0.5146f, 0.5151f, 0.5156f, 0.5161f, 0.5167f, 0.5172f, 0.5177f, 0.5182f, 0.5188f, 0.5193f, 0.5193f, 0.5193f },
			{ -0.050f,  0.005f, 0.050f,  0.075f,  0.110f, 0.140f,  0.165f,  0.190f,  0.210f,  0.235f,   0.253f,  0.270f,  0.285f,  0.297f,   0.310f,  0.320f,  0.333f,  0.3420f, 0.3520f, 0.3600f, 0.370f,  0.377f,  0.385f,  0.3920f, 0.3990f, 0.4057f, 0.4117f, 0.4156f, 0.4216f, 0.4266f, 0.4310f, 0.4355f, 0.4395f, 0.444f, 0.4475f, 0.4505f, 0.4540f, 0.4580f, 0.4615f, 0.4646f, 0.4678f, 0.4709f, 0.4741f, 0.4772f, 0.4804f, 0.4830f, 0.4851f, 0.4869f, 0.4898f, 0.4920f, 0.4945f, 0.4958f, 0.4983f, 0.4993f, 0.5004f, 0.5014f, 0.5025f, 0.5035f, 0.5046f, 0.5056f, 0.5067f, 0.5077f, 0.5088f, 0.5098f, 0.5109f, 0.5119f, 0.5130f, 0.5140f, 0.5146f, 0.5151f, 0.5156f, 0.5161f, 0.5167f, 0.5172f, 0.5177f, 0.5182f, 0.5188f, 0.5193f, 0.5193f, 0.5193f }
    };

    /// <summary>
    /// Computed once per instance; flight collision probes, GetFieldMask and RepairHitSurfaceNormal
    /// test these three layers, while rolling-phase collisions use only _puttingLayerMask.
    /// </summary>
    readonly int _layerMask = (IVUtil.FindLayerMask("Onemesh") | IVUtil.FindLayerMask("Collisionmesh") | IVUtil.FindLayerMask("Hole"));
    readonly int _puttingLayerMask = (IVUtil.FindLayerMask("Collisionmesh"));

    /// <summary>
    /// Rewritten from GetFieldMask at the start of every calc_Force tick, so during a shot it
    /// reflects the surface under the ball at that tick.
    /// </summary>
    public MaskType _masktype = MaskType.MT_GREEN;

    /// <summary>
    /// Values double as indexes into _smeter_surface and _mu_surface, so adding a member requires
    /// extending both arrays in step.
    /// </summary>
    public enum MaskType
    {
        MT_TEE = 0,
        MT_FAIRWAY = 1,
        MT_GREEN = 2,
        MT_ROUGH = 3,
        MT_ROUGH_HEAVY = 4,
        MT_APRON = 5,
        MT_BUNKER = 6,
        MT_ROAD = 7,
        MT_WATER = 8,
        MT_TREE = 9,
        MT_LEAF = 10,
        MT_STRUCTURE = 11,
        MT_ROCK = 12,
        MT_HOLEFLAG = 13,
        MT_OTHER = 14,
    };

    // 시뮬레이션용 RIGID BODY
    struct SimRigidBody
    {
        /// <summary>
        /// Minimal body for the predictors: sim_rb_AddForce adds to velocity (mode 2) or force
        /// (mode 0), and sim_rb_Update turns force into acceleration, integrates it and then clears
        /// the force.
        /// </summary>
        public Vector3 position;
        public Vector3 velocity;
        public Vector3 force;
        public Vector3 acc;
        public int constraints;
    }

    /// <summary>
    /// Hand-off record for one collision: ip is the interpolated impact point, iv and iw are the
    /// incoming velocity and spin, cp is the hit point, bv, bw and ba are the bounce outputs, and
    /// dp and dv are the restart position and velocity that the next tick consumes.
    /// </summary>
    struct sCollisionInfo
    {
        public Vector3 ip;
        public Vector3 iv;
        public float iw;
        public Vector3 cp;
        public Vector3 bv;
        public float bw;
        public float ba;
        public Vector3 dp;
        public Vector3 dv;
    };

    /// <summary>
    /// Stimp used by the live shot's rolling; InitPuttPhysics sets it, and calc_Force overwrites it
    /// from the surface when a putt starts.
    /// </summary>
    float _smeter = 10.83f;
    /// <summary>
    /// With 0.22, the skid threshold is start speed² × 0.6084, so a putt keeps the stronger skid
    /// while its speed exceeds 78 % of the start speed.
    /// </summary>
    float _SKID_DROP = 0.22f;
    /// <summary>
    /// Factor applied to the skid term while a putt is above the skid threshold.
    /// </summary>
    float _SKID_ROE = 2.69f;

    /// <summary>
    /// Negative gain in calc_force_roll: it turns skid into deceleration opposite the heading, and
    /// together with +9.81 it leaves a net slope gain of 2.8028565.
    /// </summary>
    float _ROE_COEFF = -7.0071435f;
    public float vWeight = 0.05f;
    public float wWeight = 0.05f;
    /// <summary>
    /// Fills the constants, registers both setting listeners and then calls each handler once with
    /// the current value, so _smeter_surface[2] and _cda are valid before the first shot.
    /// </summary>
    public IVBallPhysics(Rigidbody rigidbody, UnityEvent<GameObject, RaycastHit> ballLandedOnTargetEvent)
    {
        _ballLandedOnTargetEvent = ballLandedOnTargetEvent;
        _rb = rigidbody;
        _gfp.bmass = 0.04593f;
        // Captured once; the predictors integrate with this value even if the physics step changes
        // later.
        _gfp.ttick = Time.fixedDeltaTime;
        _gfp.b_rad = IVGlobalConstants.IV_BALL_RADIUS;		//  golf ball radius = 21.35mm
        _gfp.w_hgt = 10.0f;
        _gfp.mu = 0.00001849f;         //  공기의 점성계수
        _gfp.roe = 1.1839f;       // 공기 밀도 [kg/m^3]; 20C
        _gfp.srdc = 0.00002f;             //  skin-friction coefficient
        _gfp.m_bh = 0.05f;          //  최대 범프 높이
        _gfp.stimp = 2.0f;            // 스팀프 그린스피드
        _gfp.b_mu = 0.500f;      //  마찰계수

        IVGameSettingManager.AddListener(IVGameSettingEnum.GreenSpeed, OnGreenSpeedChanged);
        IVGameSettingManager.AddListener(IVGameSettingEnum.CarryDistanceAdjustment, OnCarryDistanceAdjustmentChanged);
        OnGreenSpeedChanged(IVGameSettingManager.GreenSpeed);
        OnCarryDistanceAdjustmentChanged(IVGameSettingManager.CarryDistanceAdjustment);
    }

    /// <summary>
    /// Removes the two handlers added by the constructor; it runs only when the garbage collector
    /// finalizes this instance.
    /// </summary>
    ~IVBallPhysics()
    {
        IVGameSettingManager.RemoveListener(IVGameSettingEnum.GreenSpeed, OnGreenSpeedChanged);
        IVGameSettingManager.RemoveListener(IVGameSettingEnum.CarryDistanceAdjustment, OnCarryDistanceAdjustmentChanged);
    }

    /// <summary>
    /// Prepares a putt: it stores the stimp, boosts the speed and derives the squared-speed
    /// threshold used by calc_force_roll. For ispeed 2, the result is 2.1724 and the threshold is
    /// 2.1724² × 0.6084 ≈ 2.871.
    /// </summary>
    public float InitPuttPhysics(float ispeed, float ismeter)
    {
        _smeter = ismeter;
        _input_speed = ispeed;
        _start_speed = AdjustSpeed(ispeed);
        _skid_threshold = _start_speed * _start_speed * (1.0f - _SKID_DROP) * (1.0f - _SKID_DROP);
        return _start_speed;
    }

    /// <summary>
    /// Adds 1/(spd² + 1.8), so slow putts gain the most: 0 becomes 0.556, 1 becomes 1.357 and 5
    /// becomes 5.037. The denominator is always at least 1.8, so it never divides by zero.
    /// </summary>
    public float AdjustSpeed(float spd)
    {
        return (float)(spd + 1.0f / (spd * spd + 1.8f));
    }
    #endregion

    #region Editor
    /// <summary>
    /// _ball_pos_len holds the last index written by calc_Force, not a count; _ball_pos_time is
    /// that index times the fixed step.
    /// </summary>
    [SerializeField] int _ball_pos_len;
    [SerializeField] float _ball_pos_time;

    /// <summary>
    /// Per-tick replay buffers filled by calc_Force; frames with t ≥ 2048 are not stored.
    /// </summary>
    Vector3[] _ball_pos = new Vector3[2048];
    byte[] _ball_status = new byte[2048];
    bool[] _ball_collisions = new bool[2048];

    /// <summary>
    /// Kept apart from _rb and _col so that predictions do not touch the live collision record. The
    /// predictors do still share _wspd, _wdir, _bounce_cnt, _ray and _hit with the live shot.
    /// </summary>
    SimRigidBody _simRb;
    sCollisionInfo _simCol;

    /// <summary>
    /// Results of the last sim_flight or sim_putt: tick indices and positions of apex, first
    /// landing and stop, elapsed time, landing angle and the per-tick path.
    /// </summary>
    public int _sim_apex_index;
    public int _sim_carry_index;
    public int _sim_stop_index;
    public float _sim_time;
    public Vector3 _sim_apex;
    public Vector3 _sim_carry;
    public Vector3 _sim_total;
    public float _sim_landing_angle;
    public Vector3[] _sim_pos = new Vector3[2048];

    sCollisionInfo _col;
    public Rigidbody _rb;

    /// <summary>
    /// Squared speed (m²/s²) compared against v.sqrMagnitude in calc_force_roll.
    /// </summary>
    float _skid_threshold;
    float _start_speed;
    float _input_speed;

    /// <summary>
    /// Counts landings in the current shot; while it is zero, calc_force_flight divides the flight
    /// force by the carry and penalty factors.
    /// </summary>
    int _bounce_cnt;

    float _ballspeed;
    /// <summary>
    /// Current spin in rad/s, carried from tick to tick: flight decays it, a bounce replaces it
    /// with _col.bw, and rolling sets it to speed / radius.
    /// </summary>
    float _w0;
    float _spin;
    /// <summary>
    /// Spin-axis tilt in degrees, held to ±80 by set_Input and by calc_bounce_ext's own clamp.
    /// </summary>
    float _saxis;

    /// <summary>
    /// Wind speed and direction (degrees) for calc_force_flight; set_Input stores 70 % of the
    /// requested speed.
    /// </summary>
    float _wspd;
    float _wdir;

    public int _shot_frame_cnt;
    /// <summary>
    /// 0 means a collision was found and the next tick must apply the bounce, 1 is the first tick
    /// of a segment (velocity applied, no force), and above 1 means force is applied and collisions
    /// are checked.
    /// </summary>
    public int _shot_flight_cnt;

    /// <summary>
    /// Static, so it is shared by every instance: 0 selects flight and 1 selects rolling.
    /// </summary>
    public static int _shot_roll_start = 0;

    bool _putt_mode;

    /// <summary>
    /// Divisor for flight force before the first landing: 1 + setting/100, so a setting of 10 gives
    /// 1.1.
    /// </summary>
    float _cda = 1.0f;
    /// <summary>
    /// Also divides first-flight force; it is clamped to 0.6–1, so the product with _cda stays
    /// positive while _cda does.
    /// </summary>
    float _shotPanelty = 1.0f;

    Vector3 _v3d = new Vector3(0f, 0f, 0f);
    /// <summary>
    /// Only y is used afterwards: it holds the ball's clamped distance above the field, which the
    /// next flight tick passes as the wind height.
    /// </summary>
    Vector3 _prev_pos = new Vector3(0f, 0f, 0f);
    Vector3 _check;

    /// <summary>
    /// Shared scratch ray and hit; check_ray, check_collision, GetGradient_Normal,
    /// sim_check_collision and sim_rb_Update all overwrite _hit.
    /// </summary>
    Ray _ray;
    RaycastHit _hit;

    //-------------------------------------------------
    // set one physics tick frame
    //-------------------------------------------------
    public void set_Input(Vector3 v, float srate, float saxis, float wspd, float wdir, float ball_speed, bool putt_mode)
    {
        _v3d.x = v.x;
        _v3d.z = v.z;
        _v3d.y = v.y;
        _spin = srate;
        _saxis = saxis;

        // Keeps the tilt within ±80° so that cos(axis) in calc_bounce_ext stays at or above 0.17,
        // and w_x is non-zero whenever spin is.
        if (_saxis > 80.0f)
        {
            _saxis = 80.0f;
        }
        else if (_saxis < -80.0f)
        {
            _saxis = -80.0f;
        }

        // A requested 10 m/s is stored as 7 m/s; the predictors set _wspd directly, without this
        // scaling.
        _wspd = wspd * 0.7f;
        _wdir = wdir;
        _ballspeed = ball_speed;
        _putt_mode = putt_mode;
        // Resetting the counters and bounce count lets the next calc_Force(0) start a fresh shot
        // with the carry adjustment active.
        _shot_frame_cnt = 0;
        _shot_flight_cnt = 0;
        _bounce_cnt = 0;
    }

    /// <summary>
    /// Seeds a putt on the green: stimp comes from _smeter_surface[2], which follows the
    /// green-speed setting, and the velocity is viewdir rotated by dir degrees about up, scaled by
    /// the boosted start speed.
    /// </summary>
    public void set_input_putt(float speed, float dir, Vector3 viewdir)
    {
        _masktype = MaskType.MT_GREEN;
        InitPuttPhysics(speed, _smeter_surface[(int)_masktype]);
        // The speed is exact only for a unit viewdir, because the rotation keeps viewdir's length
        // and then multiplies it by _start_speed.
        Vector3 vd = (Quaternion.AngleAxis(dir, Vector3.up) * viewdir) * _start_speed;

        _v3d.x = vd.x;
        _v3d.y = vd.y;
        _v3d.z = vd.z;

        _spin = 0;					    // back spin rate in rpm
        _saxis = 0;					    // spin axis
        _wspd = 0;						// wind speed
        _wdir = 0;						// wind direction  -180 <= degree < +180
        _ballspeed = speed;
        _putt_mode = true;
        _shot_frame_cnt = 0;
        _shot_flight_cnt = 0;
    }

    public void SetShotPanelty(float shotPanelty)
    {
        // Out-of-range values are pinned: 0.5 becomes 0.6 and 1.3 becomes 1.
        _shotPanelty = Mathf.Clamp(shotPanelty, 0.6f, 1f);
    }
    public void OnGreenSpeedChanged(object setting)
    {
        // The boxed setting must be an int between 0 and 6, or the cast or the index throws.
        _smeter_surface[2] = _smeter_surface_green[(int)setting];
    }

    void OnCarryDistanceAdjustmentChanged(object setting)
    {
        // The cast to float division keeps fractions: a setting of −5 gives _cda 0.95, and a
        // setting of 20 gives 1.2.
        var t = ((int)setting) / 100.0f;
        _cda = 1.0f + t;
    }

    //-----------------------------------------------
    // - update rigidbody velocity and position with ball flight equation
    // - add forces calculated with ball flight equation
    // - check field collision ball flight path
    // - store ball positions and collision flags
    //----------------------------------------------
    public Vector3 calc_Force(int t)
    {
        // One physics tick. It chooses the start velocity for this tick (launch, bounce restart or
        // current), computes a flight or rolling force, checks for a field hit ahead, and adds the
        // force only on ticks above 1 of a segment. It returns that force, rebuilt as acceleration
        // × mass.
        Vector3 v = _rb.velocity;
        Vector3 _acc, _vpos;
        bool collision_flag = false;

        // Sampled before any branch, so that the putt start below reads the surface the ball is
        // lying on.
        _masktype = (MaskType)GetFieldMask(_rb.transform.position);

        //--------------------------------------------------------------
        // t == 0인 경우 샷 시작 프레임 send {벡터화: 스피드, 스핀, 각도(회전축(=노멀라이즈 상태))}
        //--------------------------------------------------------------
        if (t == 0)
        {
            // Launch tick: the velocity comes from set_Input or set_input_putt, not from the
            // rigidbody.
            v.x = _v3d.x;
            v.z = _v3d.z;
            v.y = _v3d.y;
            // rpm to rad/s: 3000 rpm gives 2π × 3000 / 60 ≈ 314.16 rad/s.
            _w0 = 2.0f * Mathf.PI * _spin / 60.0f; 	// convert [rpm] to [radian]
            _shot_flight_cnt = 1;  // 샷 시작 프레임에서 비행경로 계산 1회 완료

            // A putt starts directly in rolling mode with the stimp of the surface under the ball,
            // and this replaces the value InitPuttPhysics stored.
            if (!_putt_mode)
            {
                _shot_roll_start = 0;
            }
            else					// 그린상에서의 퍼팅 효과 실현.
            {
                _shot_roll_start = 1;
                _smeter = _smeter_surface[(int)_masktype];
            }
        }
        //----------------------------------------------------
        // Collision detected frame, bouncing start
        //---------------------------------------------------
        else if (_shot_flight_cnt == 0)
        {
            // The tick after a hit: it restarts from the bounce velocity and spin that
            // check_collision stored, resets the rigidbody's velocity and moves it to the
            // post-bounce point before unfreezing it.
            v.x = _col.dv.x;
            v.z = _col.dv.z;
            v.y = _col.dv.y;

            _w0 = _col.bw;
            _saxis = _col.ba;
            _rb.velocity = Vector3.zero;

            _rb.transform.position = _col.dp;
            _rb.constraints = RigidbodyConstraints.None;

            _shot_flight_cnt = 1;
            _shot_roll_start = 0;

            //-------------------------------------
            // check rolling state by comparing vertical velocity (v.y) with threshold 
            if (_col.dv.y < 0.7 && _col.dv.y > 0)
            {
                float dist = Mathf.Sqrt(v.x * v.x + v.y * v.y + v.z * v.z);
                float pdist = Mathf.Sqrt(v.x * v.x + v.z * v.z);

                if (pdist == 0)
                {
                    v.x = 0.0f;
                    v.z = 0.0f;
                }
                else
                {
                    v.x = dist * v.x / pdist;
                    v.z = dist * v.z / pdist;
                }
                v.y = 0.0f;
                _shot_roll_start = 1;
            }
        }
        else
        {
            // Mid-segment: the rigidbody's own integrated velocity is the input.
            v.x = _rb.velocity.x;
            v.z = _rb.velocity.z;
            v.y = _rb.velocity.y;
            _shot_flight_cnt += 1;
        }

        // Keeps the spin away from zero for the division w_y·|u3/w_x| in calc_bounce_ext; a tiny
        // negative spin becomes +0.001.
        if (Mathf.Abs(_w0) < 0.001f)
        {
            _w0 = 0.001f;
        }

        float neww;

        //---------------------------------------------
        // Calculate flight equation and update force vector
        // _acc : current acceletion, _vpos : current position, _w0 : current backspin radians/sec, neww : new backspin speed
        //---------------------------------------------         
        if (_shot_roll_start == 0)
        {
            // calc flight from applied force            
            _acc = calc_force_flight(_gfp.ttick, v, _prev_pos.y, _w0, _saxis, _cda, out neww);
        }
        else //_shot_roll_start != 0
        {
            //------------------------------------------------
            // Compute spin-rate decay and rolling acceleration      
            //------------------------------------------------
            _acc = calc_force_roll(_rb.transform.position, v, _w0, _saxis, _smeter, _skid_threshold, _masktype, _putt_mode, true);
            // Rolling forces pure rolling spin, speed / radius: 1 m/s on a 0.02135 m radius gives
            // about 46.8 rad/s.
            neww = Mathf.Sqrt(v.x * v.x + v.y * v.y + v.z * v.z) / _gfp.b_rad;
        }
        // Committed before any collision check, so check_collision passes the updated spin to the
        // bounce.
        _w0 = neww;

        // apply force
        Vector3 dv = _acc / _gfp.bmass;

        // On the first tick of a segment the start velocity is added as an instant velocity
        // change, and no force is added this tick. In the bounce branch the velocity was zeroed
        // first, while at t == 0 it adds to whatever the body already has.
        if (_shot_flight_cnt == 1)
        {
            _vpos.x = v.x;
            _vpos.z = v.z;
            _vpos.y = v.y;

            _rb.AddForce(_vpos, ForceMode.VelocityChange);	// initial force
        }

        // Rebuilds the force from the acceleration; this is the value returned to the caller.
        _vpos = dv;
        _vpos *= _gfp.bmass;

        // Height above the field, held to 0–100 m; the next flight tick uses it in the wind
        // profile, where 0 gives no wind.
        _prev_pos = _rb.transform.position;
        _prev_pos.y = IVFieldChecker.GetDistanceToField(_prev_pos);
        if (_prev_pos.y < 0)
        {
            _prev_pos.y = 0;
        }
        else if (_prev_pos.y > 100)
        {
            _prev_pos.y = 100;
        }

        //-----------------------------------
        // check ball and field collision
        //-----------------------------------  
        if (_shot_flight_cnt > 1 && _shot_roll_start == 0)  // 비행 경로 계산 중
        {
            // Flight probes use the rigidbody's velocity and the live fixed step. A hit sets the
            // counter to 0, so the next call takes the bounce branch; freezing keeps the engine
            // from moving the ball meanwhile, and the landing count turns off the carry scaling.
            if (check_collision(_rb.transform.position, _rb.velocity, neww, Time.fixedDeltaTime) == 1)
            {
                _shot_flight_cnt = 0;

                _rb.constraints = RigidbodyConstraints.FreezeAll;
                collision_flag = true;
                _bounce_cnt++;
            }
        }
        else if (_shot_flight_cnt > 1 && _shot_roll_start == 1)   // 그린 상 굴러가는 효과 계산 중
        {
            // Rolling checks only Collisionmesh, and these contacts are not counted as landings,
            // so _bounce_cnt stays unchanged.
            if (check_collision_putting(_rb.transform.position, _rb.velocity, neww, Time.fixedDeltaTime) == 1)
            {
                _shot_flight_cnt = 0;
                _rb.constraints = RigidbodyConstraints.FreezeAll;
                collision_flag = true;
            }
        }

        // Skipped on segment-start ticks and on the tick a hit is found, because the counter is
        // then 1 or 0.
        if (_shot_flight_cnt > 1)
        {
            _rb.AddForce(_acc, ForceMode.Force);
        }

        //-------------------------------
        // save ball positions and collision flag
        //-------------------------------
        if (t < 2048)
        {
            // Records the position after the force is queued but before the engine steps, together
            // with whether this tick found a hit.
            _ball_pos[t] = _rb.transform.position;
            _ball_collisions[t] = collision_flag;
            _ball_pos_len = t;
            _ball_pos_time = (t) * Time.fixedDeltaTime;
        }
        return _vpos;
    }

    //---------------------------------------
    // calculate flight alorithm using Standard method
    //--------------------------------------- 
    Vector3 calc_force_flight(float tick, Vector3 v, float z, float w0, float saxis, float cda, out float neww)
    {
        //-----------------------------------------------
        // v : current velocity
        // vd : velocitry with wind power
        // cp : total amount of force added by wind power to velocity vector
        // lp : total amount of force added by rotationi power to velocity vector
        // w0 : current backspin rate [rad/s]
        // roe : air density [kg/m^3]
        //-----------------------------------------------
        Vector3 wind;
        // Sums the flight forces for one tick: drag along the air-relative velocity, lift
        // perpendicular to it and to the tilted spin axis, and gravity. Spin decays first, and the
        // decayed value feeds both coefficients and neww.
        Vector3 vd;
        Vector3 fv;          // resolved force vector
        Vector3 cp;          // total force vector applied to drag                 
        Vector3 lp;          // total force vector applied to lift
        Vector3 lift_dir;    // lift vector's direction
        Vector3 axis;        // spin axis               

        float vmag;				// velocity magnitude
        float srd;
        float _rey;
        float _sr;

        float g = 9.81f;	// acceleration of gravity m/s/s

        // Zeroed so that wind is defined even though wind_speed overwrites it on every path.
        wind.x = 0.0f;
        wind.y = 0.0f;
        wind.z = 0.0f;
        wind_speed(_wspd, _wdir, z, _gfp.w_hgt, out wind);
        // Air-relative velocity; drag opposes it, and lift is perpendicular to it.
        vd.x = v.x - wind.x;
        vd.z = v.z - wind.z;
        vd.y = v.y - wind.y;
        vmag = vd.magnitude;

        // Floor that keeps the spin ratio and the drag direction finite for a ball at rest
        // relative to the air.
        if (vmag < 0.001f)
        {
            vmag = 0.001f;
        }

        // Exponential decay per tick, faster at higher air speed; it scales w0 by a positive
        // factor, so the spin never changes sign.
        srd = calc_srd(w0, vmag, _gfp.srdc, _gfp.b_rad, tick);
        w0 = srd;

        // Example: vmag 50 m/s with a 0.02135 m radius gives 1.1839·50·0.0427/0.00001849 ≈
        // 136,700, which lies in the RE40–RE50 band.
        _rey = _gfp.roe * vmag * 2 * _gfp.b_rad / _gfp.mu;				// Reynolds number		
        // Radius·spin/speed: 300 rad/s at 50 m/s with a 0.02135 m radius gives about 0.128, and
        // the sign of the spin carries through to calc_cl.
        _sr = _gfp.b_rad * srd / vmag;					// spin ratio
        float area = Mathf.PI * _gfp.b_rad * _gfp.b_rad;		// area = pai * radius * radius

        // Drag magnitude Cd·ρ·A·v²/2 along the unit air-relative velocity; it is subtracted in fv.
        cp = calc_cd(_rey, _sr, vmag, srd) * _gfp.roe * area * vmag * vmag / 2 * vd / vmag;
        // Lift magnitude Cl·ρ·A·v²/2; a negative spin ratio makes Cl, and so the lift, negative.
        float lift = calc_cl(_rey, _sr) * _gfp.roe * area * vmag * vmag / 2;

        //------------------------------------
        // calculate spin power for rotating velocity vectore forwardly
        // axis : spin axis vector
        // rv : rotate vector
        // lift_dir : lift force's direction
        // lp : normalize lift vector from calculated lift vector
        //------------------------------------
        Vector3 rv;
        // (v.z, 0, −v.x) is horizontal and perpendicular to the ground track. A purely vertical v
        // makes it zero, so axis, lift_dir and lift all become zero.
        rv.x = v.z;
        rv.y = 0;
        rv.z = -v.x;
        // Tilts the base axis about the velocity by saxis degrees; at 0 the axis is rv itself.
        axis = axis_angle_rot(v, rv, saxis);
        // Unity's normalized returns zero for a near-zero vector, so a degenerate cross product
        // adds no lift rather than NaN.
        lift_dir = Vector3.Cross(vd, axis).normalized;
        lp = lift * lift_dir;

        //--------------------------------------------------------
        // calculate total force applied to drag and lift force
        // fv : total 
        //--------------------------------------------------------
        fv.x = -cp.x + lp.x;
        fv.z = -cp.z + lp.z;
        // Gravity goes only into y, as mass × 9.81.
        fv.y = -cp.y + lp.y - _gfp.bmass * g;

        // Before the first landing the whole force, gravity included, is divided by cda·penalty:
        // 1.1 × 0.8 = 0.88, so every component grows by about 13.6 %.
        if (_bounce_cnt == 0 && cda != 0 && _shotPanelty != 0)
        {
            fv.x = fv.x / (cda * _shotPanelty);
            fv.y = fv.y / (cda * _shotPanelty);
            fv.z = fv.z / (cda * _shotPanelty);
        }

        neww = srd;

        return fv;
    }

    //------------------------------------
    // calc field's Gradient for x and z magnituded
    //------------------------------------
    int GetGradient(Vector3 p, out float dx, out float dz)
    {
        // Central-difference slope from four probes 0.1 m either side of p, cast down from y =
        // 1000 with no layer mask.
        int i;

        dx = 0.0f;
        dz = 0.0f;
        _check.y = 1000;
        for (i = 0; i < 4; i++)
        {
            if (i == 0)
            {
                _check.x = p.x - 0.1f;
                _check.z = p.z;
            }
            else if (i == 1)
            {
                _check.x = p.x + 0.1f;
                _check.z = p.z;
            }
            else if (i == 2)
            {
                _check.x = p.x;
                _check.z = p.z - 0.1f;
            }
            else if (i == 3)
            {
                _check.x = p.x;
                _check.z = p.z + 0.1f;
            }

            _ray.origin = _check;
            _ray.direction = Vector3.down;

            // A probe that misses adds nothing, so the slope is then built from one height only.
            if (Physics.Raycast(_ray, out _hit, float.PositiveInfinity))
            {
                if (i == 0)
                {
                    dx = dx - _hit.point.y;
                }
                else if (i == 1)
                {
                    dx = dx + _hit.point.y;
                }
                else if (i == 2)
                {
                    dz = dz - _hit.point.y;
                }
                else if (i == 3)
                {
                    dz = dz + _hit.point.y;
                }
            }
        }

        // ×5 equals dividing by the 0.2 m probe spacing: h(x+0.1) − h(x−0.1) = 0.01 gives dx 0.05.
        dx = dx * 5;
        dz = dz * 5;

        // The return is always 1, hit or miss.
        return 1;
    }

    int GetGradient_Normal(Vector3 p, out float dx, out float dz)
    {
        // Slopes are derived from the Onemesh normal under p; if the ray misses, the slopes stay 0
        // and the ground is treated as flat.
        dx = dz = 0.0f;

        // Casting from 500 m above over 1000 m reaches ground up to 500 m below p.
        p.y += 500;
        if (Physics.Raycast(p, Vector3.down, out _hit, 1000, IVUtil.FindLayerMask("Onemesh")))
        {
            // 90° − acos(n·axis) equals asin of that normal component. A normal of (−0.05, 0.9987,
            // 0) gives −2.87° and dx = −tan(−2.87°) ≈ 0.05; dz is built the same way from n.z.
            float angleX = Mathf.Acos(Vector3.Dot(_hit.normal, Vector3.right)) * Mathf.Rad2Deg;
            if (_hit.normal.y < 0)
            {
                angleX = -angleX;
            }
            angleX = 90f - angleX;

            float angleZ = Mathf.Acos(Vector3.Dot(_hit.normal, Vector3.forward)) * Mathf.Rad2Deg;
            if (_hit.normal.y < 0)
            {
                angleZ = -angleZ;
            }
            angleZ = 90f - angleZ;

            dx = -Mathf.Tan(angleX * Mathf.Deg2Rad);
            dz = -Mathf.Tan(angleZ * Mathf.Deg2Rad);
        }

        return 1;
    }

    int MaskLayerToIndex(string tag)
    {
        // Tag-to-index table: "Rough" and "SemiRough" share 3, and any unlisted tag falls back to
        // 12, the same value as "Untagged".
        int value = 0;
        if (tag == "Tee")
        {
            value = 0;
        }
        else if (tag == "Fairway")
        {
            value = 1;
        }
        else if (tag == "Green")
        {
            value = 2;
        }
        else if (tag == "Rough")
        {
            value = 3;
        }
        else if (tag == "SemiRough")
        {
            value = 3;
        }
        else if (tag == "RoughHeavy")
        {
            value = 4;
        }
        else if (tag == "Apron")
        {
            value = 5;
        }
        else if (tag == "Bunker")
        {
            value = 6;
        }
        else if (tag == "Road")
        {
            value = 7;
        }
        else if (tag == "Tree")
        {
            value = 8;
        }
        else if (tag == "Leaf")
        {
            value = 9;
        }
        else if (tag == "Structure")
        {
            value = 10;
        }
        else if (tag == "HoleCup")
        {
            value = 11;
        }
        else if (tag == "Untagged")
        {
            value = 12;
        }
        else if (tag == "Lake")
        {
            value = 13;
        }
        else
        {
            value = 12;
        }

        return value;
    }

    public int GetFieldMask(Vector3 p)
    {
        // 레이 start위치는 p.y 충분히 위에서 아래쪽으로 레이 케스팅. (월드 클리핑 발생)
        Vector3 check_start = new Vector3();
        // Ray from 10 m above p, so that a ball slightly below the surface still finds it; the
        // returned mask is used to index 15-entry tables, so it must be 0..14.
        Ray check_ray = new Ray();

        check_start.x = p.x;
        check_start.y = p.y + 10;
        check_start.z = p.z;

        check_ray.origin = check_start;
        check_ray.direction = Vector3.down;

        RaycastHit hit = new RaycastHit();

        if (Physics.Raycast(check_ray, out hit, float.PositiveInfinity, _layerMask))
        {
            return IVFieldChecker.GetMaskFromRaycastHit(hit);
        }
        else // XZ 축으로 겹친 Layer가 없으면 다시 Sphere 로 레이 케스팅
        {
            // Second try with a ball-radius sphere, for points where a thin ray slips through a
            // gap or an edge.
            if (Physics.SphereCast(check_start, IVGlobalConstants.IV_BALL_RADIUS, Vector3.down, out hit, Mathf.Infinity, _layerMask))
            {
                return IVFieldChecker.GetMaskFromRaycastHit(hit);
            }
        }

        // With no hit at all, the surface is MT_OTHER (14).
        return (int)MaskType.MT_OTHER;
    }
    //--------------------------------------------
    // Calculate nem velocities of linear and angular for spin drag using Squire formula
    //--------------------------------------------
    Vector3 calc_force_roll(Vector3 p, Vector3 v, float w0, float saxis, float smeter_green, float skid_threshold, MaskType masktype, bool putt_mode = false, bool ismesh = false)
    {
        // Returns the rolling force: deceleration along the heading, from skid, plus slope terms,
        // plus gravity, all times mass. Flat mode (ismesh false) uses smeter_green and zero slope.
        // Mesh mode takes stimp from the mask table and slope from the Onemesh normal.
        float dx, dz;
        float smp; //smeter
        float vel;                // squared velocity
        float skid;
        float theta;
        float phi, psi, sinphi, sinpsi, cosphi, cospsi;
        Vector3 k;

        if (!ismesh)
        {
            smp = smeter_green;
            dx = 0;
            dz = 0;
        }
        else
        {
            smp = _smeter_surface[(int)masktype];
            GetGradient_Normal(p, out dx, out dz);
        }

        vel = v.sqrMagnitude;
        // Skid grows with speed²: stimp 10 at v² = 4 gives 0.07028 × 1.026 ≈ 0.0721.
        skid = 0.7028f / smp * (1 + 0.0065f * vel);
        // A putt above the squared-speed threshold skids 2.69 times harder: 0.0721 becomes about
        // 0.194.
        if (putt_mode == true && vel > skid_threshold)
        {
            skid *= _SKID_ROE;
        }
        // Gradients become slope angles, so that the friction term can be projected by
        // cos(phi)·cos(psi).
        phi = Mathf.Atan(dx);          // x axis slope angle
        psi = Mathf.Atan(dz);          // z axis slope angle
        // Heading measured from +z toward +x: v = (1, 0, 0) gives 90°, and a zero horizontal
        // velocity gives Atan2(0, 0) = 0.
        theta = Mathf.Atan2(v.x, v.z);     // putting direction
        cosphi = Mathf.Cos(phi);
        sinphi = Mathf.Sin(phi);
        cospsi = Mathf.Cos(psi);
        sinpsi = Mathf.Sin(psi);

        // 사면에 의한 중력 가속도 + 마찰력에 의한 감속도.

        k.x = (_ROE_COEFF * skid * cosphi * cospsi * Mathf.Sin(theta) + _ROE_COEFF * sinphi);
        // On flat ground with heading +z and skid 0.0721, k.z = −7.007 × 0.0721 ≈ −0.505 m/s²,
        // which is −0.0232 N after the mass scaling below.
        k.z = (_ROE_COEFF * skid * cosphi * cospsi * Mathf.Cos(theta) + _ROE_COEFF * cosphi * sinpsi);

        // Vertical is plain gravity; the body's contacts or the predictor's ground clamp have to
        // carry the ball.
        k.y = -9.81f;

        // Added to the −7.007·sin(phi) slope term above, the net slope gain along x is
        // 2.80·sin(phi); for z it is the same when phi is 0.
        k.x += 9.81f * Mathf.Sin(phi);
        k.z += 9.81f * Mathf.Sin(psi);

        // Accelerations become forces, so that the callers can treat flight and roll output alike.
        k.x *= _gfp.bmass;
        k.z *= _gfp.bmass;
        k.y *= _gfp.bmass;

        return k;
    }

    //--------------------------------------------
    //	calculate wind velocity vector
    //--------------------------------------------
    void wind_speed(float wspd, float wdir, float height, float w_hgt, out Vector3 wind)
    {
        // Scales wind with height by a power law referenced to w_hgt, using an exponent that falls
        // as speed rises, and returns it as a horizontal vector.
        float ws, _ang, vwind;
        float qh;
        float hO, rghs;

        if (wspd == 0)
        {
            wind.x = 0;
            wind.y = 0;
            wind.z = 0;
            return;
        }
        ws = wspd;
        hO = w_hgt;
        qh = height;
        // Exponent 0.37 − 0.0881·ln(ws): 7 m/s gives 0.1986, so at 20 m height the wind is 7 ×
        // 2^0.1986 ≈ 8.03 m/s.
        rghs = (0.37f - 0.0881f * Mathf.Log(ws));

        // The exponent reaches 0 at about 66.7 m/s (e^4.2), and from that speed up the wind is
        // dropped entirely.
        if (rghs <= 0)
        {
            wind.x = 0;
            wind.y = 0;
            wind.z = 0;
            return;
        }
        else
        {
            if (hO == 0)
            {
                vwind = 0;
            }
            else
            {
                // At height 0 the power gives 0, so a ball on the ground feels no wind.
                vwind = ws * Mathf.Pow(qh / hO, rghs);
            }
        }
        _ang = 0;
        // Elevation 0 keeps the wind horizontal, with direction in degrees measured from +z toward
        // +x.
        velocity3d(out wind, vwind, wdir, _ang);
    }

    //------------------------------------------------
    // convert v3d vector to velocity, direction, angle
    //------------------------------------------------ 
    public void velocity3d(out Vector3 v3d, float spd, float dir, float ang)
    {
        float psi, the;

        psi = ang * Mathf.Deg2Rad;		// convert degree to radian for sin & cos
        the = dir * Mathf.Deg2Rad;

        // Direction turns from +z toward +x, and elevation lifts toward +y: dir 90 with ang 0
        // gives (spd, 0, 0).
        v3d.x = spd * Mathf.Cos(psi) * Mathf.Sin(the);
        v3d.z = spd * Mathf.Cos(psi) * Mathf.Cos(the);
        v3d.y = spd * Mathf.Sin(psi);
    }

    //------------------------------------------------
    // 2차 보간법 lift coef
    // cl_tbl[9][80] ; Cavg[Re][sr]
    // spin ratio step 0.025, up to 2.0
    //------------------------------------------------
    float calc_cl(float Re, float S)
    {
        // Lift coefficient by bilinear interpolation: a column position from the spin ratio, rows
        // from the Reynolds band, a per-band scale and offset, and the sign of S applied at the
        // end.
        int idx;
        int sv1, sv2;		// cl_tbl row index
        int so = 0;		// next column index
        float s;			// temporal
        float pos;		// position in sr array
        float ks;		// Re step
        float v11, v12, v21, v22;

        float kv;
        float _cl, _cla, _clb;
        float r1, r2;

        // Below RE10 and from RE90 up, both rows are the same and kv is 0, so no blending across
        // Reynolds occurs.
        if (Re < RE10)		// Re < 2.74 x 10**4
        {
            sv1 = 0;
            sv2 = 0;
            kv = 0;
            ks = 1;
        }
        else if (Re < RE20)	// Re < 5.47 x 10**4
        {
            sv1 = 0;
            sv2 = 1;
            kv = (float)(Re - RE10);
            ks = (float)(RE20 - RE10);
        }
        else if (Re < RE30)	//	Re < 8.21 x 10**4
        {
            sv1 = 1;
            sv2 = 2;
            kv = (float)(Re - RE20);
            ks = (float)(RE30 - RE20);
        }
        else if (Re < RE40)	//	Re < RE40
        {
            sv1 = 2;
            sv2 = 3;
            kv = (float)(Re - RE30);
            ks = (float)(RE40 - RE30);
        }
        else if (Re < RE50)		// Re < 1.368 x 10**5
        {
            sv1 = 3;
            sv2 = 4;
            kv = (float)(Re - RE40);
            ks = (float)(RE50 - RE40);
        }
        else if (Re < RE60)		// Re < 1.641 x 10**5
        {
            sv1 = 4;
            sv2 = 5;
            kv = (float)(Re - RE50);
            ks = (float)(RE60 - RE50);
        }
        else if (Re < RE70)		// Re < 1.914 x 10**5
        {
            sv1 = 5;
            sv2 = 6;
            kv = (float)(Re - RE60);
            ks = (float)(RE70 - RE60);
        }
        else if (Re < RE80)		// Re < 2.188 x 10**5
        {
            sv1 = 6;
            sv2 = 7;
            kv = (float)(Re - RE70);
            ks = (float)(RE80 - RE70);
        }
        else if (Re < RE90)		// Re < 2.470 x 10**5
        {
            sv1 = 7;
            sv2 = 8;
            kv = (float)(Re - RE80);
            ks = (float)(RE90 - RE80);
        }
        else		//	2.470 x 10**5 <= Re
        {
            sv1 = 8;
            sv2 = 8;
            kv = 0;
            ks = 1;
        }

        // Re 구간별 보정 계수 (scale, offset)
        if (Re < RE10)
        {
            // Each band scales both rows by the same factor (v11 = v21) and adds the same offset,
            // and only the RE80–RE90 band has a non-zero offset.
            v11 = 0.95f;
            v12 = 0f;
            v21 = 0.95f;
            v22 = 0f;
        }
        else if (Re < RE20)
        {
            v11 = 1.02f;
            v12 = 0;
            v21 = 1.02f;
            v22 = 0;
        }
        else if (Re < RE30)
        {
            v11 = 0.99f;
            v12 = 0f;
            v21 = 0.99f;
            v22 = 0;
        }
        else if (Re < RE40)
        {
            v11 = 1.008f;
            v12 = 0;
            v21 = 1.008f;
            v22 = 0f;
        }
        else if (Re < RE50)
        {
            v11 = 0.955f;
            v12 = 0;
            v21 = 0.955f;
            v22 = 0;
        }
        else if (Re < RE60)
        {
            v11 = 0.925f;
            v12 = 0;
            v21 = 0.925f;
            v22 = 0;
        }
        else if (Re < RE70)
        {
            v11 = 0.83f;
            v12 = 0;
            v21 = 0.83f;
            v22 = 0;
        }
        else if (Re < RE80)
        {
            v11 = 0.8f;
            v12 = 0;
            v21 = 0.8f;
            v22 = 0;
        }
        else if (Re < RE90)
        {
            v11 = 0.89f;
            v12 = -0.01f;
            v21 = 0.89f;
            v22 = -0.01f;
        }
        else
        {
            v11 = 0.8f;
            v12 = 0;
            v21 = 0.8f;
            v22 = 0;
        }

        // Only the magnitude picks the column; the sign returns through the final branch.
        s = Mathf.Abs(S);

        // From 1.975 up, both columns are 79 and pos − idx is 0, so Cl is constant.
        if (s >= 1.975f)
        {
            pos = 79;
            idx = 79;									// cl_tbl array index
            so = 79;
            s = 2;
        }
        else if (s == 0)
        {
            pos = 0;
            idx = 0;
            so = 0;
        }
        else
        {
            // Example S 0.128: pos 5.12 reads columns 5 and 6, weighted 0.88 and 0.12.
            pos = s / 0.025f;					// sr array에서 찾아진 위치	
            idx = (int)pos;
            so = idx + 1;
        }

        // cl_tbl index into 2 dimension array, Cavg[Re][sr]
        r1 = _cl_tbl[sv1, idx];
        r2 = _cl_tbl[sv1, so];

        // With Re ≈ 136,700 (rows 3 and 4), row 3 gives (0.235 + 0.025 × 0.12) × 0.955 ≈ 0.2273.
        _cla = (r1 + (r2 - r1) * (pos - idx)) * v11 + v12;

        // 두번째 줄
        r1 = _cl_tbl[sv2, idx];
        r2 = _cl_tbl[sv2, so];

        // Row 4 gives (0.225 + 0.015 × 0.12) × 0.955 ≈ 0.2166.
        _clb = (r1 + (r2 - r1) * (pos - idx)) * v21 + v22;

        // kv/ks = (136,700 − 109,400) / 27,400 ≈ 0.996, so Cl ≈ 0.2166, almost exactly row 4's
        // value.
        _cl = _cla + (_clb - _cla) * kv / ks;							        // proper cl to final Re
        if (S >= 0)
        {
            return _cl;
        }
        else
        {
            return -_cl;
        }
    }

    //------------------------------------------------
    // 2차 보간법 drag coef
    //------------------------------------------------
    float calc_cd(float Re, float S, float v, float w)
    {
        // Drag coefficient from one Reynolds row, piecewise linear in the absolute spin ratio,
        // with no blending between rows.
        float cda;
        float rs = Mathf.Abs(S);				// check only positive side
        float cd1, cd2, cd3, cd4, cd5, cd6, cd7, cd8, cd9, cd10;
        int index;
        // Spin-ratio breakpoints matching _scd_tbl's ten columns.
        float cx = 0.0f, cx1 = 0.05f, cx2 = 0.1f, cx3 = 0.2f, cx4 = 0.3f, cx5 = 0.4f,
            cx6 = 0.5f, cx7 = 1f, cx8 = 2f, cx9 = 3f;
        // Band choice works as in calc_cl, except that Re from RE80 up shares row 8.
        if (Re < RE10)
        {
            index = 0;
        }
        else if (Re < RE20)
        {
            index = 1;
        }
        else if (Re < RE30)
        {
            index = 2;
        }
        else if (Re < RE40)
        {
            index = 3;
        }
        else if (Re < RE50)
        {
            index = 4;
        }
        else if (Re < RE60)
        {
            index = 5;
        }
        else if (Re < RE70)
        {
            index = 6;
        }
        else if (Re < RE80)
        {
            index = 7;
        }
        else if (Re < RE90)
        {
            index = 8;
        }
        else
        {
            index = 8;
        }

        cd1 = _scd_tbl[index, 0];
        cd2 = _scd_tbl[index, 1];
        cd3 = _scd_tbl[index, 2];
        cd4 = _scd_tbl[index, 3];
        cd5 = _scd_tbl[index, 4];
        cd6 = _scd_tbl[index, 5];
        cd7 = _scd_tbl[index, 6];
        cd8 = _scd_tbl[index, 7];
        cd9 = _scd_tbl[index, 8];
        cd10 = _scd_tbl[index, 9];

        // Example: ratio 0.128 in row 4 falls between 0.1 and 0.2, so cd = 0.23 + (0.295 − 0.23) ×
        // 0.28 ≈ 0.248.
        if (rs < cx1)
        {
            cda = cd1 + (cd2 - cd1) * (rs - cx) / (cx1 - cx);
        }
        else if (rs < cx2)
        {
            cda = cd2 + (cd3 - cd2) * (rs - cx1) / (cx2 - cx1);
        }
        else if (rs < cx3)
        {
            cda = cd3 + (cd4 - cd3) * (rs - cx2) / (cx3 - cx2);
        }
        else if (rs < cx4)
        {
            cda = cd4 + (cd5 - cd4) * (rs - cx3) / (cx4 - cx3);
        }
        else if (rs < cx5)
        {
            cda = cd5 + (cd6 - cd5) * (rs - cx4) / (cx5 - cx4);
        }
        else if (rs < cx6)
        {
            cda = cd6 + (cd7 - cd6) * (rs - cx5) / (cx6 - cx5);
        }
        else if (rs < cx7)
        {
            cda = cd7 + (cd8 - cd7) * (rs - cx6) / (cx7 - cx6);
        }
        else if (rs < cx8)
        {
            cda = cd8 + (cd9 - cd8) * (rs - cx7) / (cx8 - cx7);
        }
        else if (rs < cx9)
        {
            cda = cd9 + (cd10 - cd9) * (rs - cx8) / (cx9 - cx8);
        }
        else
        {
            // Spin ratios of 3 and above hold the last column.
            cda = cd10;
        }
        return cda * 1.0f;
    }

    //-------------------------------------------
    // apply spin power to velocity
    //-------------------------------------------
    float calc_srd(float w0, float v, float srdc, float b_rad, float t)
    {

        // Per-tick decay factor exp(−srdc·v·t/r); it is 1 at zero speed and stays positive.
        return w0 * Mathf.Exp(-srdc * v * t / b_rad);
    }

    Vector3 axis_angle_rot(Vector3 v, Vector3 u, float saxis)
    {
        // Rotates u about the direction of v by saxis degrees with the axis-angle matrix;
        // calc_force_flight uses it to tilt the spin axis.
        float c, s, t;
        float mag;
        float[,] m = new float[3, 3];

        Vector3 r;

        mag = Mathf.Sqrt(v.x * v.x + v.y * v.y + v.z * v.z);

        // A zero v gives no rotation axis, so u is returned unrotated.
        if (mag == 0)
        {
            return u;
        }

        v.x = v.x / mag;
        v.y = v.y / mag;
        v.z = v.z / mag;

        // saxis 0 gives c = 1 and s = 0, so the matrix is the identity and u comes back unchanged.
        c = Mathf.Cos(saxis * Mathf.Deg2Rad);
        s = Mathf.Sin(saxis * Mathf.Deg2Rad);
        t = 1.0f - c;

        m[0, 0] = t * v.x * v.x + c;
        m[0, 1] = t * v.x * v.y - s * v.z;
        m[0, 2] = t * v.z * v.x + s * v.y;

        m[1, 0] = t * v.x * v.y + s * v.z;
        m[1, 1] = t * v.y * v.y + c;
        m[1, 2] = t * v.y * v.z - s * v.x;

        m[2, 0] = t * v.z * v.x - s * v.y;
        m[2, 1] = t * v.y * v.z + s * v.x;
        m[2, 2] = t * v.z * v.z + c;

        // Matrix × u, written out row by row.
        r = new Vector3((m[0, 0] * u.x + m[0, 1] * u.y + m[0, 2] * u.z), (m[1, 0] * u.x + m[1, 1] * u.y + m[1, 2] * u.z), (m[2, 0] * u.x + m[2, 1] * u.y + m[2, 2] * u.z));

        return r;
    }

    #endregion

    #region WIP collision 
    //--------------------------------------------
    // check field collision while ball rigidbody is pushed by computed force vector
    //--------------------------------------------
    int check_collision(Vector3 p, Vector3 v, float w, float dt, bool simulation = false)
    {
        // Live flight collision. It probes ahead, interpolates the impact point, computes the
        // bounce for mask 0..7 or a damped reflection otherwise, and stores where and how the ball
        // resumes. It returns 1 on a hit and 0 otherwise, including for mask 10.
        if (check_ray(p, v, dt, out _hit) == 1)
        {
            // ray hit 성공했을 경우 볼 방향, 힘을 필드의 비스듬한 정도에 따라 조정
            if (!simulation)
            {
                // The event fires as soon as the probe hits, before the mask check, so a mask-10
                // hit that returns 0 still fires it.
                _ballLandedOnTargetEvent?.Invoke(_rb.gameObject, _hit);
            }

            int mv;
            float t;

            Vector3 dist = _hit.point - p;
            // Fraction of this step reached before contact: a hit 0.31 m ahead at 30 m/s with a
            // 0.02 s step and a 0.021 m radius gives 0.31 / 0.621 ≈ 0.5. Values are capped at 1.
            t = Mathf.Abs(dist.magnitude / (v.magnitude * dt + _gfp.b_rad));
            if (t > 1)
            {
                t = 1.0f;
            }
            _col.ip.x = p.x + v.x * dt * t;
            _col.ip.y = p.y + v.y * dt * t;
            _col.ip.z = p.z + v.z * dt * t;

            _col.iv.x = v.x;
            _col.iv.y = v.y;
            _col.iv.z = v.z;

            _col.iw = w;

            _col.cp.x = _hit.point.x;
            _col.cp.y = _hit.point.y;
            _col.cp.z = _hit.point.z;

            // The mask selects both the bounce model here and the friction row in calc_bounce_ext,
            // so only 0..7 can go to calc_bounce_ext.
            mv = IVFieldChecker.GetMaskFromRaycastHit(_hit);
            if (mv >= 0 && mv <= 7)
            {
                //-----------------
                // mask 1:fairway, 2:green, 3:rough, 4:hraud, 5:apron, 6:bunker, 7:path
                // 튐과 회전 정도(회전축은 튐 효과 적용) 계산.
                // input var : incoming velocity, incoming w, spin axis, normal vector
                // output var : bounced velocity, outgoing w, new spin axix
                //-------------------
                calc_bounce_ext(_col.iv, _col.iw, _saxis, _hit.normal, mv, ref _col.bv, ref _col.bw, ref _col.ba);
            }
            else
            {
                // Mask 10 is ignored: no hit is reported, and the ball keeps flying through.
                if (mv == 10)
                {
                    return 0;
                }

                _col.ba = _saxis;
                Vector3 incomingVec = _col.iv;
                incomingVec = incomingVec.normalized;
                Vector3 normalVec = _hit.normal;
                Vector3 reflectVec = Vector3.Reflect(incomingVec, normalVec);
                // Other surfaces mirror the direction about the normal and keep 25 % of the speed
                // and half of the spin, with the spin axis unchanged.
                _col.bv = reflectVec.normalized * _col.iv.magnitude * 0.25f;
                _col.bw = _col.iw / 2;
            }

            // The ball travels the rest of the step, (1 − t), at the bounce velocity from the
            // impact point; calc_Force moves it there on the next tick.
            _col.dp.x = _col.ip.x + _col.bv.x * dt * (1.0f - t);
            _col.dp.y = _col.ip.y + _col.bv.y * dt * (1.0f - t);
            _col.dp.z = _col.ip.z + _col.bv.z * dt * (1.0f - t);

            _col.dv.x = _col.bv.x;
            _col.dv.y = _col.bv.y;
            _col.dv.z = _col.bv.z;

            // 튐 효과의 컨트롤은 calc_bounce_ext 에서 _col.bv(field 충돌 후 가용한 속도 방향), _ col.bw (field 충돌 후 회전 속도),  _col.ba (회전축으로 인한 운동) 이 3가지 입력값으로 조정
            return 1;
        }

        return 0;
    }

    //--------------------------------------------
    // check field collision while ball rigidbody is pushed by computed force vector
    //--------------------------------------------
    int check_collision_putting(Vector3 p, Vector3 v, float w, float dt, bool simulation = false)
    {
        // Rolling-phase counterpart of check_collision: it uses a sphere probe only on
        // Collisionmesh, and the fallback reflection keeps 15 % of the speed.
        RaycastHit hit;
        if (check_ray_putting(p, v, dt, out hit) == 1)
        {
            // ray hit 성공했을 경우 볼 방향, 힘을 필드의 비스듬한 정도에 따라 조정
            if (!simulation)
            {
                _ballLandedOnTargetEvent?.Invoke(_rb.gameObject, hit);
            }

            int mv;
            float t;

            Vector3 dist = hit.point - p;
            // The same step-fraction estimate as in check_collision, even though the putting probe
            // length has no radius added.
            t = Mathf.Abs(dist.magnitude / (v.magnitude * dt + _gfp.b_rad));
            if (t > 1)
            {
                t = 1.0f;
            }
            _col.ip.x = p.x + v.x * dt * t;
            _col.ip.y = p.y + v.y * dt * t;
            _col.ip.z = p.z + v.z * dt * t;

            _col.iv.x = v.x;
            _col.iv.y = v.y;
            _col.iv.z = v.z;

            _col.iw = w;

            _col.cp.x = hit.point.x;
            _col.cp.y = hit.point.y;
            _col.cp.z = hit.point.z;
            mv = IVFieldChecker.GetMaskFromRaycastHit(hit);
            if (mv >= 0 && mv <= 7)
            {
                //-----------------
                // mask 1:fairway, 2:green, 3:rough, 4:hraud, 5:apron, 6:bunker, 7:path
                // 튐과 회전 정도(회전축은 튐 효과 적용) 계산.
                // input var : incoming velocity, incoming w, spin axis, normal vector
                // output var : bounced velocity, outgoing w, new spin axix
                //-------------------
                calc_bounce_ext(_col.iv, _col.iw, _saxis, hit.normal, mv, ref _col.bv, ref _col.bw, ref _col.ba);
            }

            else
            {
                if (mv == 10)
                {
                    return 0;
                }

                _col.ba = _saxis;
                Vector3 incomingVec = _col.iv;
                incomingVec = incomingVec.normalized;
                Vector3 normalVec = hit.normal;
                Vector3 reflectVec = Vector3.Reflect(incomingVec, normalVec);
                _col.bv = reflectVec.normalized * _col.iv.magnitude * 0.15f;
                _col.bw = _col.iw * 0.5f;
            }

            _col.dp.x = _col.ip.x + _col.bv.x * dt * (1.0f - t);
            _col.dp.y = _col.ip.y + _col.bv.y * dt * (1.0f - t);
            _col.dp.z = _col.ip.z + _col.bv.z * dt * (1.0f - t);

            _col.dv.x = _col.bv.x;
            _col.dv.y = _col.bv.y;
            _col.dv.z = _col.bv.z;

            // 튐 효과의 컨트롤은 calc_bounce_ext 에서 _col.bv(field 충돌 후 가용한 속도 방향), _ col.bw (field 충돌 후 회전 속도),  _col.ba (회전축으로 인한 운동) 이 3가지 입력값으로 조정
            return 1;
        }

        return 0;
    }

    //--------------------------------------------
    // check field top place (ray length is calculated from destination vector)
    //--------------------------------------------
    int check_ray(Vector3 p, Vector3 v, float dt, out RaycastHit hit)
    {
        // 다음 프레임의 위치
        _ray.origin = p;
        // A zero velocity normalizes to a zero direction.
        _ray.direction = v.normalized;
        // Reach is one step of travel plus one radius, and the sphere is 5 mm larger than the
        // ball, so contact registers slightly early.
        float checkDistance = (v * dt).magnitude + _gfp.b_rad;
        float r = _gfp.b_rad + 0.005f;

        // ray hit 성공했을 경우 볼 방향, 힘을 필드의 비스듬한 정도에 따라 조정
        if (Physics.SphereCast(_ray, r, out hit, checkDistance, _layerMask))
        {
            // SphereCast의 노멀은 Sphere의 중심과 hit Point가 이루는 선 기준이므로, ray 원점을 기준으로 노멀을 다시 계산함.
            RepairHitSurfaceNormal(_ray, hit.point, ref hit);
            // Any sphere hit counts; the normal has already been replaced with the surface normal
            // along the ray from the ball's centre.
            return 1;
        }

        // Fallback for a ball that is slow or moving sideways: a short downward ray of radius + 5
        // mm detects a surface it is already touching.
        _ray.direction = Vector3.down;
        if (Physics.Raycast(_ray, out hit, _gfp.b_rad + 0.005f, _layerMask))
        {
            return 1;
        }

        return 0;
    }

    int check_ray_putting(Vector3 p, Vector3 v, float dt, out RaycastHit hit, bool simulation = false)
    {
        // 다음 프레임의 위치
        _ray.origin = p;
        _ray.direction = v.normalized;
        // Reach is only one step of travel, and the sphere is 5 mm smaller than the ball, so
        // rolling on the ground beneath the ball is not reported as a hit.
        float checkDistance = (v * dt).magnitude;
        float r = _gfp.b_rad - 0.005f;

        // ray hit 성공했을 경우 볼 방향, 힘을 필드의 비스듬한 정도에 따라 조정
        if (Physics.SphereCast(_ray, r, out hit, checkDistance, _puttingLayerMask))
        {
            RepairHitSurfaceNormal(_ray, hit.point, ref hit);
            return 1;
        }
        return 0;
    }

    //-------------------------------------------
    // calculate bouncing vector using Rodrigues' rotation 
    //  - rotation : rotation matrix
    //  - v : incoming velocity
    //  - w : incoming spin velocity
    //  - np : field's normal vector
    //  - mask : field layer index
    //  - newv : computed bouncing velocity
    //  - re_w : computed bouncing spin velocity
    //  - newaxis : computed bouncing spin along axis
    //-------------------------------------------	
    void calc_bounce_ext(Vector3 v, float w, float waxis, Vector3 np, int mask, ref Vector3 newv, ref float neww, ref float newaxis)
    {
        // Bounce model. It rotates the incoming velocity into a frame where the surface normal is
        // +y, tilts the contact plane by a speed- and angle-dependent bump, applies restitution
        // and a slide-or-roll friction rule, rebuilds the spin and its axis, and rotates back.
        float w_x, w_y, y, xz_mag, vt, vn, u1, u2, u3, v3_mag, new_b_mu, v1, v2, r1, r2, r3, wi, wf;
        Vector3 v2d;
        Vector3 v3;
        // _R maps the surface normal onto +y, so that the rest of the method can treat the ground
        // as level.
        calc_rodrigues_rotation(np, ref _R);
        // Field normal vector(0, 1, 0)
        // new field normal을 회전 시켜 (0, 1, 0)을 맞추기 위한 작업. _R이 rotation matrix.		
        v2d.x = _R[0] * v.x + _R[1] * v.y + _R[2] * v.z;
        // R·v: rows of _R applied to v, giving v in surface coordinates.
        v2d.y = _R[3] * v.x + _R[4] * v.y + _R[5] * v.z;
        v2d.z = _R[6] * v.x + _R[7] * v.y + _R[8] * v.z;

        v.x = v2d.x; v.y = v2d.y; v.z = v2d.z;

        // Same ±80° limit as set_Input, since the caller may pass any axis.
        if (waxis < -80.0f)waxis = -80.0f;
        else if (waxis > 80.0f)waxis = 80.0f;

        // 회전 w를 회전축 기준으로 분리.
        w_x = w * Mathf.Cos(waxis * Mathf.Deg2Rad);
        // Spin split into a back-spin part w_x and a side part w_y by the axis tilt.
        w_y = w * Mathf.Sin(waxis * Mathf.Deg2Rad);
        v3_mag = Mathf.Sqrt(v.x * v.x + v.y * v.y + v.z * v.z);
        xz_mag = Mathf.Sqrt(v.x * v.x + v.z * v.z); // xz : 필드 평면에 평행한 수평 속도
        // Floors that keep xz_mag and y usable as divisors for a straight-down or grazing impact.
        if (xz_mag == 0)xz_mag = 0.0001f;

        y = v.y; if (y == 0)y = 0.0001f;
        float theta;

        float xzvec; // 범프 각도
        // Impact angle from the normal, in degrees: 45° for equal horizontal and vertical speed.
        theta = Mathf.Atan(Mathf.Abs(xz_mag / y)) * Mathf.Rad2Deg;
        // 범프 각도, 비스듬히 떨어진 상태이면 범프 각은약간 더 줄어야 함.
        xzvec = 15.4f * (v3_mag * Mathf.Cos(theta * Mathf.Deg2Rad)) / 13.3f * (theta / 44.4f);

        // 범프 평면 기준 접선(vt)/법선(vn) 속도
        vt = xz_mag * Mathf.Cos(xzvec * Mathf.Deg2Rad) - Mathf.Abs(y) * Mathf.Sin(xzvec * Mathf.Deg2Rad);
        // For xz 10 and y −10 (45°, normal speed 10), the bump tilt is 15.4 × 10 / 13.3 × 45 /
        // 44.4 ≈ 11.74°, so vt ≈ 7.76 and vn ≈ 11.83.
        vn = xz_mag * Mathf.Sin(xzvec * Mathf.Deg2Rad) + Mathf.Abs(y) * Mathf.Cos(xzvec * Mathf.Deg2Rad);

        vn = Mathf.Abs(vn);

        float c_e, A_y; // A_y : y 방향(수직 방향) 튐 계수
        // Restitution falls with normal speed up to 20 m/s and then stays at 0.1212, which the
        // quadratic also reaches at 20, so the curve is continuous.
        if (vn <= 20.0f)
        {
            // At vn 11.83: 0.51 − 0.4434 + 0.1263 ≈ 0.193.
            A_y = 0.51f - 0.0375f * vn + 0.000903f * vn * vn;
        }
        else
        {
            A_y = 0.1212f;
        }

        new_b_mu = _mu_surface[mask];
        // Surface friction lowers restitution by the factor (1.1 − mu): on the green (mu 0.35),
        // 0.193 becomes about 0.145.
        A_y *= (1.0f - new_b_mu + 0.1f);

        // v_ci
        c_e = 2.0f * (vt + _gfp.b_rad * w_x) / (7.0f * (1.0f + A_y) * vn);

        // Slide if friction is below the tangential-to-normal ratio c_e. The example without spin
        // gives 2 × 7.76 / (7 × 1.145 × 11.83) ≈ 0.164, which is below 0.35, so the ball takes the
        // rolling branch.
        if (new_b_mu < c_e)
        {   // 미끄러짐 slide : new_b_mu -> mu
            // Sliding: friction impulse μ·(1 + e)·vn reduces the tangential speed and, scaled by
            // 5/(2r), the spin.
            u1 = vt - new_b_mu * vn * (1.0f + A_y);
            u2 = A_y * vn;
            u3 = w_x - 5.0f * new_b_mu * vn * (1.0f + A_y) / (2.0f * _gfp.b_rad);
        }
        else
        {   // 굴러감 roll
            // Rolling: the tangential speed is set by 5/7 of vt minus 2/7 of r·w_x, and the spin
            // matches it; the example gives 5 × 7.76 / 7 ≈ 5.54.
            u1 = 5.0f * vt / 7.0f - 2.0f * _gfp.b_rad * w_x / 7.0f;
            u2 = A_y * vn;
            u3 = -u1 / _gfp.b_rad;
        }

        // The 15 % cut applies only when the ball keeps moving forward: the example's 5.54 becomes
        // about 4.71.
        if (u1 * vt > 0f)
            u1 *= 0.85f; // 튀는경우(굴러가는 경우 제외)

        // v_f
        v1 = u1 * Mathf.Cos(xzvec * Mathf.Deg2Rad) - u2 * Mathf.Sin(xzvec * Mathf.Deg2Rad);
        // Undoing the bump tilt: the example's (4.71, 0.145 × 11.83 ≈ 1.71) becomes about (4.26,
        // 2.63).
        v2 = u1 * Mathf.Sin(xzvec * Mathf.Deg2Rad) + u2 * Mathf.Cos(xzvec * Mathf.Deg2Rad);

        // The outgoing horizontal speed keeps the incoming ground-track direction; only its size
        // changes.
        r1 = v1 * v.x / xz_mag; // x_compo
        r3 = v1 * v.z / xz_mag; // z_compo
        r2 = v2;

        // new_v
        newv.x = r1;
        newv.z = r3;
        newv.y = r2;

        // Side spin is scaled by the same ratio as back spin (|u3/w_x|); w_x is non-zero because
        // the spin is floored and the axis clamped.
        wi = w_y * Mathf.Abs(u3 / w_x);
        wf = u3;

        // The spin magnitude combines both parts, and the sign follows the new back spin.
        if (wf < 0)
        {
            neww = -Mathf.Sqrt(wf * wf + wi * wi);
        }
        else
        {
            neww = Mathf.Sqrt(wf * wf + wi * wi);
        }

        if (wf == 0)
        {
            newaxis = 0;
        }
        else
        {
            // The new axis tilt in degrees comes from the side-to-back ratio, so it stays within
            // ±90°.
            newaxis = Mathf.Atan(wi / wf) * Mathf.Rad2Deg;
        }

        // Rᵀ·v: columns of _R applied, rotating the result back to world coordinates.
        v3.x = _R[0] * newv.x + _R[3] * newv.y + _R[6] * newv.z;
        v3.y = _R[1] * newv.x + _R[4] * newv.y + _R[7] * newv.z;
        v3.z = _R[2] * newv.x + _R[5] * newv.y + _R[8] * newv.z;

        newv.x = v3.x;
        newv.y = v3.y;
        newv.z = v3.z;
        // 벙커에 빠질 경우 벙커의 특성에 따라 조정
        if (mask == (int)IVFieldChecker.MaskType.MT_BUNKER)
        {
            // Bunker hits keep only 40 % of the velocity and 4 % of the spin.
            newv.x *= 0.4f;
            newv.y *= 0.4f;
            newv.z *= 0.4f;
            neww = neww * 0.04f;
        }
    }

    //-------------------------------------------
    // Calculates a rotation matrix to rotate from 'v1' to 'v2'
    // n = normal vector , r = rotation matrix
    //-------------------------------------------
    public void calc_rodrigues_rotation(Vector3 n, ref float[] r)
    {
        // Builds the rotation that turns normal n onto +y, about the axis n × y by the angle
        // between them, and writes it row-major into r.
        Vector3 n1;
        Vector3 v2; // y(0,1,0)
        Vector3 v;
        Vector3 v3;

        float ai;  // a : Axis, i : inverse
        float mi;  // Magnitude
        float ang; // dot product, 즉 vn과 v2의 각 ang

        mi = Mathf.Sqrt(n.x * n.x + n.y * n.y + n.z * n.z);
        // A zero normal has no direction, so r becomes the identity.
        if (mi == 0)
        {
            r[0] = 1;
            r[1] = 0;
            r[2] = 0;
            r[3] = 0;
            r[4] = 1;
            r[5] = 0;
            r[6] = 0;
            r[7] = 0;
            r[8] = 1;
            return;
        }
        // Normalised, so the dot product below is a pure cosine.
        n1.x = n.x / mi;
        n1.y = n.y / mi;
        n1.z = n.z / mi;

        v2.x = 0;
        v2.y = 1;
        v2.z = 0;
        // ang value : dot product, 즉 지형 normal 벡터와 y축(0, 1, 0) 단위벡터 사이의 각.
        ang = (float)Mathf.Acos(n1.x * v2.x + n1.y * v2.y + n1.z * v2.z);

        // A normal already pointing up needs no rotation.
        if (Mathf.Abs((float)ang) < 0.00001)			// same direction between vn and v2
        {
            r[0] = 1;
            r[1] = 0;
            r[2] = 0;
            r[3] = 0;
            r[4] = 1;
            r[5] = 0;
            r[6] = 0;
            r[7] = 0;
            r[8] = 1;
            return;
        }

        // v : length 1 vector normal to the rotation plane. cross products.
        // vx = ay*bz - az*by;
        // vy = az*bx - ax*bz;
        // vz = ax*by - ay*bx;
        v.x = n1.y * v2.z - n1.z * v2.y;
        // With v2 = +y, the cross product reduces to (−n.z, 0, n.x), a horizontal axis.
        v.y = n1.z * v2.x - n1.x * v2.z;
        v.z = n1.x * v2.y - n1.y * v2.x;

        // 외적의 결과인 v를 단위 벡터로 정규화
        v3.x = v.x / Mathf.Sqrt(v.x * v.x + v.y * v.y + v.z * v.z);
        // Example: n = (sin 10°, cos 10°, 0) gives axis (0, 0, 1) and angle 10°, and the matrix
        // maps n to (0, 1, 0).
        v3.y = v.y / Mathf.Sqrt(v.x * v.x + v.y * v.y + v.z * v.z);
        v3.z = v.z / Mathf.Sqrt(v.x * v.x + v.y * v.y + v.z * v.z);

        // dot product 의 코사인.
        float vr;
        // cos(acos(n.y)) equals n.y, and sin(ang) is the horizontal length of n.
        vr = (float)Mathf.Cos(ang);		// function of dot product

        // dot product 사인 .
        float vs;
        vs = (float)Mathf.Sin(ang);

        // The one-minus-cosine term of the axis-angle matrix.
        ai = 1 - vr;

        // https://mathworld.wolfram.com/RodriguesRotationFormula.html
        r[0] = vr + v3.x * v3.x * ai;
        // Standard right-handed axis-angle matrix, in the same form as axis_angle_rot.
        r[1] = v3.x * v3.y * ai - v3.z * vs;
        r[2] = v3.x * v3.z * ai + v3.y * vs;

        r[3] = v3.x * v3.y * ai + v3.z * vs;
        r[4] = vr + v3.y * v3.y * ai;
        r[5] = v3.y * v3.z * ai - v3.x * vs;

        r[6] = v3.z * v3.x * ai - v3.y * vs;
        r[7] = v3.z * v3.y * ai + v3.x * vs;
        r[8] = vr + v3.z * v3.z * ai;

        return;
    }

    #endregion

    #region Simulation
    //-----------------------------------
    // to simulate and output image for distance calc based on surface type.
    //-----------------------------------    
    public void sim_flight(Vector3 bpos, Vector3 tpos, float dt, float speed, float angle, float dir, float srate, float saxis, float wspd, float wdir, float deg, float smeter, bool ismesh)
    {
        // Predicts a full shot without moving any real body. It integrates _simRb for up to 1000
        // ticks with the same force and bounce code as calc_Force, and records the path, apex,
        // first landing with its angle, stop point and time. It stops early on a long stall or
        // repeated reversals.
        int t;
        bool col_flag;
        Vector3 dv, vec, force;
        // Holds the previous tick's position; its y serves as the wind height, so the first tick
        // uses 0.
        Vector3 _vpos = Vector3.zero;
        float neww = 0.0f;
        float srad = 0.0f;
        int col_cnt = 0;
        int roll_flag = 0;
        float _b_rad = _gfp.b_rad;
        int stop_cnt = 0;
        // Set at the first landing, so that carry and landing angle are recorded only once.
        bool apex_flag = false;
        int bound_cnt = 0;
        Vector3 prev_dv = Vector3.zero;
        int mask = 0;
        // simulation에 사용될 변수들을 초기화.
        _sim_apex_index = 0;
        // Outputs are cleared before the speed check, so a rejected call leaves zeros but an old
        // _sim_pos path.
        _sim_carry_index = 0;
        _sim_stop_index = 0;
        _sim_time = 0.0f;
        _sim_apex = Vector3.zero;
        _sim_carry = Vector3.zero;
        _sim_total = Vector3.zero;
        // Writes the shared wind fields without set_Input's 70 % scaling, so the live shot that
        // follows sees this wind until it is set again.
        _wspd = wspd;
        _wdir = wdir;
        // Zero or negative speed returns at once, and _sim_stop_index stays 0.
        if (speed <= 0)
        {
            return;
        }

        // Also zeroes the shared _bounce_cnt, so the first-flight carry scaling applies again.
        sim_rb_reset();

        _simRb.position = bpos;
        // Launch velocity aimed from bpos toward tpos, turned by deg and dir and raised by angle.
        dv = calc_dir(bpos, tpos, dir, angle, speed, deg);
        col_flag = true;
        stop_cnt = 0;
        // The loop ends through the break tests below or after 1000 ticks.
        for (t = 0; t < 1000; t++)
        {
            if (col_flag == false)
            {
                break;
            }

            if (t == 0) // send {벡터화: 스피드, 스핀, 각도(회전축(=노멀라이즈 상태), 좌/우, 상/하)}
            {
                // Launch tick: the velocity is dv and the spin converts from rpm, as in
                // calc_Force.
                vec = dv;
                srad = 2.0f * Mathf.PI * srate / 60.0f; 	// convert [rpm] to [radian]
                col_cnt = 1;
                roll_flag = 0;
            }
            else if (col_cnt == 0)
            {
                // The tick after a landing resumes from _simCol, reset and moved just as the live
                // branch does.
                vec = _simCol.dv;
                srad = _simCol.bw;
                saxis = _simCol.ba;
                _simRb.velocity = Vector3.zero;
                _simRb.position = _simCol.dp;
                col_cnt = 1;
                roll_flag = 0;

                // The same 0–0.7 m/s rule switches to rolling; with zero horizontal speed the ball
                // stops dead.
                if (_simCol.dv.y < 0.7 && _simCol.dv.y > 0)
                {
                    float dist = (float)Math.Sqrt(vec.x * vec.x + vec.y * vec.y + vec.z * vec.z);
                    float pdist = (float)Math.Sqrt(vec.x * vec.x + vec.z * vec.z);       // pdist : 현재 볼이 바라보는 방향으로의 속도
                    if (pdist == 0)
                    {
                        vec.x = 0;
                        vec.y = 0;
                        vec.z = 0;
                    }
                    else
                    {
                        vec.x = dist * vec.x / pdist;
                        vec.z = dist * vec.z / pdist;
                        vec.y = 0;
                    }
                    roll_flag = 1;
                    // rolling start
                }
            }
            else
            {
                vec = _simRb.velocity;
                col_cnt++;
            }

            // The same spin floor as in calc_Force.
            if (Mathf.Abs(srad) < 0.001f)
            {
                srad = 0.001f;
            }
            // Mesh mode reads the surface each tick; flat mode always rolls with index 1's stimp
            // (3).
            if (ismesh == true)
            {
                mask = this.GetFieldMask(_simRb.position);
                smeter = _smeter_surface[mask];
            }
            else
            {
                // Flat mode uses surface index 1 for both stimp and bounce.
                mask = 1;
                smeter = _smeter_surface[mask];
            }

            if (roll_flag == 0)
            {
                // calc flight from applied force
                force = calc_force_flight(dt, vec, _vpos.y, srad, saxis, _cda, out neww);
            }
            else
            {
                //------------------------------------------------
                // Compute spin-rate decay and rolling acceleration      
                //------------------------------------------------  
                force = calc_force_roll(_simRb.position, vec, srad, saxis, smeter, 0, (MaskType)mask, false, ismesh);
                // Rolling spin is tied to speed, as in calc_Force.
                neww = vec.magnitude / _b_rad;
            }
            srad = neww;

            // apply force
            if (col_cnt == 1)
            {
                // The first tick of each segment adds the start velocity directly (mode 2) and
                // adds no force.
                sim_rb_AddForce(vec, 2);
            }
            _vpos = _simRb.position;
            // In flat mode _vpos.y stays the body's own y, and that is used as the wind height.
            if (ismesh == true)
            {
                _vpos.y = IVFieldChecker.GetDistanceToField(_vpos);
                if (_vpos.y < 0)
                {
                    _vpos.y = 0;
                }
                else if (_vpos.y > 100)
                {
                    _vpos.y = 100;
                }
            }
            // check ball and field collision
            if (col_cnt > 1 && roll_flag == 0)  // 비행 경로 계산 중
            {
                // 필드 충돌 시 col_cnt를 0으로 리셋하여 다음 프레임에 튐 효과를 계산함.
                if (sim_check_collision(_simRb.position, _simRb.velocity, neww, saxis, dt, ismesh) == 1)
                {
                    // A landing resets the segment, so the next tick applies the bounce.
                    col_cnt = 0;
                    _bounce_cnt++;

                    // First landing: the carry tick, position and descent angle are stored.
                    if (apex_flag == false)
                    {
                        _sim_carry_index = t;
                        _sim_carry = _simRb.position;
                        apex_flag = true;
                        Vector3 land_v = _simRb.velocity;

                        // Angle below horizontal: landing velocity (20, −15, 0) gives acos(20/25)
                        // ≈ 36.87°.
                        _sim_landing_angle = (float)(Math.Acos(Math.Sqrt(land_v.x * land_v.x + land_v.z * land_v.z) / land_v.magnitude) * Mathf.Rad2Deg);
                    }

                }
            }
            // The force goes into the accumulator for the next sim_rb_Update; it is not added on
            // segment-start or landing ticks.
            if (col_cnt > 1)
            {
                sim_rb_AddForce(force, 0);
            }

            _sim_pos[t] = _simRb.position;
            // Apex is the highest y seen, starting from 0, so a path that never rises above 0
            // leaves it at zero.
            if (_simRb.position.y > _sim_apex.y)
            {
                _sim_apex_index = t;
                _sim_apex = _simRb.position;
            }

            // Counts every tick below 0.2 m/s without resetting, and ends after 16 such ticks.
            if (_simRb.velocity.sqrMagnitude < 0.2f * 0.2f)
            {
                stop_cnt++;
                if (stop_cnt > 15)
                {
                    break;
                }
            }

            // 진행 방향이 150도 넘게 뒤집히는 경우가 5회를 넘으면 종료.
            vec = _simRb.velocity;
            // Angle between this tick's and the previous tick's velocity; it is 0 when either is
            // zero, as on the first tick.
            float prev_mag = vec.magnitude * prev_dv.magnitude;
            float theta = 0;
            if (prev_mag == 0)
            {
                theta = 0;
            }
            else
            {
                theta = (float)(Mathf.Acos(Vector3.Dot(vec, prev_dv) / prev_mag) * Mathf.Rad2Deg);
            }
            theta = Mathf.Abs(theta);

            // A turn of more than 150° counts as a reversal, and a sixth reversal ends the run.
            if (theta > 150)
            {
                bound_cnt++;
            }

            if (bound_cnt > 5)
            {
                break;
            }

            prev_dv = vec;

            // Integration uses _gfp.ttick, while dt feeds spin decay and the collision probe
            // length.
            sim_rb_Update(roll_flag == 1, ismesh);
        }
        // Stop index and time come from the tick where the loop ended, or 1000.
        _sim_stop_index = t;
        _sim_total = _simRb.position;
        _sim_time = t * dt;
    }

    //-----------------------------------
    // to simulate and output image for distance calc based on surface type.
    //-----------------------------------    
    public void sim_putt(Vector3 bpos, Vector3 tpos, float dt, float speed, float angle, float dir, float srate,
        float saxis, float wspd, float wdir, float deg, float smeter, bool ismesh)
    {
        // Putt predictor: the shot starts rolling on a flat aim, gets the same speed boost and
        // skid threshold as InitPuttPhysics, and runs up to 1500 ticks. A stall ends the run after
        // 6 slow ticks instead of 16, and apex and carry are not recorded.
        int t;
        bool col_flag;
        Vector3 dv, vec, force;
        Vector3 _vpos = Vector3.zero;
        float neww = 0.0f;
        float srad = 0.0f;
        int col_cnt = 0;
        int roll_flag = 0;
        float _b_rad = _gfp.b_rad;
        int stop_cnt = 0;
        int mask = 0;
        // base_speed and input_speed give the ratio that turns the raw aim speed into the boosted
        // speed.
        float base_speed = 0.0f;
        float input_speed = 0.0f;
        float skid_threshold = 0.0f;
        int bound_cnt = 0;
        Vector3 prev_dv = Vector3.zero;

        // simulation에 사용될 변수들을 초기화.
        _sim_apex_index = 0;
        _sim_carry_index = 0;
        _sim_stop_index = 0;
        _sim_time = 0.0f;
        _sim_apex = Vector3.zero;
        _sim_carry = Vector3.zero;
        _sim_total = Vector3.zero;

        // Zero or negative speed returns with the outputs already zeroed.
        if (speed <= 0)
        {
            return;
        }

        if (smeter == 0)
        {
            // This reads the start position bpos, because the simulated body is not placed yet.
            mask = this.GetFieldMask(bpos);
            // Only reached when smeter is 0; in mesh mode the loop reads the surface again anyway,
            // so the passed smeter matters only in flat mode.
            smeter = _smeter_surface[mask];
        }
        // Resets the simulated body and the shared landing count before placing the ball.
        sim_rb_reset();

        _simRb.position = bpos;
        col_flag = true;

        stop_cnt = 0;

        // for putting
        bpos.y = 0;     // tpos에는 높이(y) 값이 없음. 따라서, bpos 높이(y) 값 도 0으로 셋팅하지 않으면, calc_dir에서 잘못된 초기 방향을 구하게 됨.
        // With both heights zeroed, calc_dir returns a purely horizontal direction, and the 0
        // angle keeps it there.
        tpos.y = 0;
        dv = calc_dir(bpos, tpos, dir, 0, speed, deg);
        // Up to 1500 ticks, all of which fit in the 2048-entry _sim_pos.
        for (t = 0; t < 1500; t++)
        {
            if (col_flag == false)
            {
                break;
            }
            if (t == 0) // send {벡터화: 스피드, 스핀, 각도(회전축(=노멀라이즈 상태), 좌/우, 상/하)}
            {
                vec = dv;
                srad = 2.0f * Mathf.PI * srate / 60.0f; 	// convert [rpm] to [radian]
                col_cnt = 1;
                // The putt starts rolling, so no flight force or flight collision check runs
                // unless a bounce occurs later.
                roll_flag = 1;
                // 필드 타입 선택
                if (ismesh == true)
                {
                    mask = this.GetFieldMask(_simRb.position);
                    smeter = _smeter_surface[mask];
                }

                base_speed = speed;
                // Same boost as AdjustSpeed for the live putt: speed 2 becomes 2.1724, with a
                // threshold of about 2.871.
                input_speed = AdjustSpeed(speed);
                skid_threshold = input_speed * input_speed * (1.0f - _SKID_DROP) * (1.0f - _SKID_DROP);

                // Scales the aimed vector by 2.1724 / 2 ≈ 1.086 in the example, so the launch
                // matches the live putt.
                vec *= input_speed / base_speed;
            }
            else if (col_cnt == 0)
            {
                // Bounce handling is the same as in sim_flight, for a putt that left the ground.
                vec = _simCol.dv;
                srad = _simCol.bw;
                saxis = _simCol.ba;
                _simRb.velocity = Vector3.zero;
                _simRb.position = _simCol.dp;
                col_cnt = 1;
                roll_flag = 0;

                if (_simCol.dv.y < 0.7 && _simCol.dv.y > 0)
                {
                    float dist = (float)Math.Sqrt(vec.x * vec.x + vec.y * vec.y + vec.z * vec.z);
                    float pdist = (float)Math.Sqrt(vec.x * vec.x + vec.z * vec.z);       // pdist : 현재 볼이 바라보는 방향으로의 속도
                    if (pdist == 0)
                    {
                        vec.x = 0;
                        vec.y = 0;
                        vec.z = 0;
                    }
                    else
                    {
                        vec.x = dist * vec.x / pdist;
                        vec.z = dist * vec.z / pdist;
                        vec.y = 0;
                    }
                    roll_flag = 1;
                    // rolling start
                }
            }
            else
            {
                vec = _simRb.velocity;
                col_cnt++;
            }

            if (Mathf.Abs(srad) < 0.001f)
            {
                srad = 0.001f;
            }
            // 필드 타입 선택
            if (ismesh == true)
            {
                // The stimp follows the surface under the rolling ball on every tick.
                mask = this.GetFieldMask(_simRb.position);
                smeter = _smeter_surface[mask];
            }
            if (roll_flag == 0)
            {
                // calc flight from applied force
                force = calc_force_flight(dt, vec, _vpos.y, srad, saxis, _cda, out neww);
            }
            else
            {
                //------------------------------------------------
                // Compute spin-rate decay and rolling acceleration      
                //------------------------------------------------  
                force = calc_force_roll(_simRb.position, vec, srad, saxis, smeter, skid_threshold, (MaskType)mask, true, ismesh);
                // Rolling spin is tied to speed.
                neww = vec.magnitude / _b_rad;
            }

            srad = neww;

            // apply force
            if (col_cnt == 1)
            {
                // Launch and bounce restarts add velocity directly.
                sim_rb_AddForce(vec, 2);
            }
            _vpos = _simRb.position;
            if (ismesh == true)
            {
                _vpos.y = IVFieldChecker.GetDistanceToField(_vpos);
                if (_vpos.y < 0)
                {
                    _vpos.y = 0;
                }
                else if (_vpos.y > 100)
                {
                    _vpos.y = 100;
                }
            }
            // check ball and field collision
            if (col_cnt > 1 && roll_flag == 0)  // 비행 경로 계산 중
            {
                // 필드 충돌 시 col_cnt를 0으로 리셋
                if (sim_check_collision(_simRb.position, _simRb.velocity, neww, saxis, dt, true) == 1)
                {
                    // The bounce applies on the next tick; putts do not count landings.
                    col_cnt = 0;
                }
            }
            if (col_cnt > 1)
            {
                sim_rb_AddForce(force, 0);
            }

            _sim_pos[t] = _simRb.position;


            // Six slow ticks (below 0.2 m/s, counted cumulatively) end the putt.
            if (_simRb.velocity.sqrMagnitude < 0.2f * 0.2f)
            {
                stop_cnt++;
                if (stop_cnt > 5)
                {
                    break;
                }
            }
            vec = _simRb.velocity;
            float prev_mag = vec.magnitude * prev_dv.magnitude;
            float theta = 0;
            if (prev_mag == 0)
            {
                theta = 0;
            }
            else
            {
                theta = (float)(Mathf.Acos(Vector3.Dot(vec, prev_dv) / prev_mag) * Mathf.Rad2Deg);
            }
            theta = Mathf.Abs(theta);

            // Same reversal limit as sim_flight.
            if (theta > 150)
            {
                bound_cnt++;
            }

            if (bound_cnt > 5)
            {
                break;
            }

            prev_dv = vec;



            // Rolling keeps the body on the Onemesh surface in mesh mode.
            sim_rb_Update(roll_flag == 1, ismesh);

        }

        _sim_stop_index = t;
        _sim_total = _simRb.position;
        _sim_time = t * dt;
    }

    //--------------------------------------------
    // check field collision while ball rigidbody is pushed by computed force vector
    //--------------------------------------------
    int sim_check_collision(Vector3 p, Vector3 v, float w, float saxis, float dt, bool ismesh)
    {
        // Predictor version of check_collision: no event, the caller's saxis, and in flat mode
        // every hit counts as surface 1; the result is stored in _simCol.
        if (sim_check_ray(p, v, dt, ref _hit, ismesh) == 1)
        {
            // ray hit 성공했을 경우 볼 방향, 힘을 필드의 비스듬한 정도에 따라 조정
            int mv;
            float t;
            Vector3 dist = _hit.point - p;
            // Step fraction before contact, as in check_collision, capped at 1.
            t = Mathf.Abs(dist.magnitude / (v.magnitude * dt + _gfp.b_rad));
            if (t > 1)
            {
                t = 1.0f;
            }
            _simCol.ip.x = p.x + v.x * dt * t;
            _simCol.ip.y = p.y + v.y * dt * t;
            _simCol.ip.z = p.z + v.z * dt * t;

            _simCol.iv.x = v.x;
            _simCol.iv.y = v.y;
            _simCol.iv.z = v.z;

            _simCol.iw = w;

            _simCol.cp.x = _hit.point.x;
            _simCol.cp.y = _hit.point.y;
            _simCol.cp.z = _hit.point.z;
            // Flat ground is always treated as surface 1 in the bounce model.
            if (ismesh == false)
            {
                mv = 1;
            }
            else
            {
                mv = IVFieldChecker.GetMaskFromRaycastHit(_hit);
            }
            if (mv >= 0 && mv <= 7)
            {
                //-----------------
                // mask 1:fairway, 2:green, 3:rough, 4:hraud, 5:apron, 6:bunker, 7:path
                // 튐과 회전 정도(회전축은 튐 효과 적용) 계산.
                // input var : incoming velocity, incoming w, spin axis, normal vector
                // output var : bounced velocity, outgoing w, new spin axix
                //-------------------
            	calc_bounce_ext(_simCol.iv, _simCol.iw, saxis, _hit.normal, mv , ref _simCol.bv, ref _simCol.bw, ref _simCol.ba);
            }
            else
            {
                // Mask 10 is ignored, as in the live check.
                if (mv == 10)
                {
                    return 0;
                }

                _simCol.ba = saxis;
                Vector3 incomingVec = _simCol.iv;
                incomingVec = incomingVec.normalized;
                Vector3 normalVec = _hit.normal;
                Vector3 reflectVec = Vector3.Reflect(incomingVec, normalVec);
                // Other surfaces reflect with 25 % of the speed and half of the spin.
                _simCol.bv = reflectVec.normalized * _simCol.iv.magnitude * 0.25f;
                _simCol.bw = _simCol.iw / 2;
            }

            // The restart point is the rest of the step at the bounce velocity.
            _simCol.dp.x = _simCol.ip.x + _simCol.bv.x * dt * (1.0f - t);
            _simCol.dp.y = _simCol.ip.y + _simCol.bv.y * dt * (1.0f - t);
            _simCol.dp.z = _simCol.ip.z + _simCol.bv.z * dt * (1.0f - t);

            _simCol.dv.x = _simCol.bv.x;
            _simCol.dv.y = _simCol.bv.y;
            _simCol.dv.z = _simCol.bv.z;

            // 튐 효과의 컨트롤은 calc_bounce_ext 에서 _col.bv(field 충돌 후 가용한 속도 방향), _ col.bw (field 충돌 후 회전 속도),  _col.ba (회전축으로 인한 운동) 이 3가지 입력값으로 조정
            return 1;
        }

        return 0;
    }

    //--------------------------------------------
    // check field top place (ray length is calculated from destination vector)
    //--------------------------------------------
    int sim_check_ray(Vector3 p, Vector3 v, float dt, ref RaycastHit hit, bool ismesh)
    {
        // 다음 프레임의 위치
        _ray.origin = p;
        // The probe setup is shared by the mesh branch; the flat branch does not use it.
        _ray.direction = v.normalized;
        // Reach is one step of travel, with a sphere 5 mm smaller than the ball.
        float checkDistance = (v * dt).magnitude;
        float r = (_gfp.b_rad) - 0.005f;
        Vector3 p1;
        Vector3 p2;
        float height = 0.0f;

        // Flat mode checks against a virtual plane at y = 0 instead of scene geometry.
        if (ismesh == false)
        {
            // Predicted centre position one step ahead.
            p2.x = p.x + v.x * dt;        // p: 볼 위치, v = 볼 위치 변화량, p2 = 다음프레임 볼 위치(시뮬)
            p2.y = p.y + v.y * dt;
            p2.z = p.z + v.z * dt;
            p1.x = 0;
            p1.y = height;                // mesh가 아닐 때는 평지를 가상으로 설치해서 충돌체크
            p1.z = 0;
            // A hit is reported once the next centre is within radius + 1 cm of the plane.
            if (p2.y <= (_gfp.b_rad + 0.01) + p1.y)
            {
                // 볼이 실제 평지 아래로 파묻혀서 비례 계산 처리가 필요할 경우 처리하는 로직
                float t = 0;
                // Nearly no vertical movement gives no usable ratio, so the contact is placed
                // mid-step.
                if (Mathf.Abs(p2.y - p.y) < 0.001f)
                {
                    t = 0.5f;
                }
                else
                {
                    // Fraction of the step until the centre reaches y = 0: from y 0.3 at −20 m/s
                    // with dt 0.02, p2.y is −0.1 and t = 0.3 / 0.4 = 0.75.
                    t = Mathf.Abs((p1.y - p.y) / (p2.y - p.y));
                }
                if (t < 0)
                    t = 0;
                else if (t > 1.0)
                    t = 1;
                Vector3 dist = Vector3.zero;
                Vector3 norm = Vector3.zero;
                dist.x = p.x + v.x * dt * t;     // 충돌 지점의 볼 위치
                dist.y = p.y + v.y * dt * t;
                dist.z = p.z + v.z * dt * t;
                // A synthetic hit at the interpolated point with an upward normal feeds the same
                // bounce code.
                hit.point = dist;
                norm.x = 0;
                norm.y = 1.0f;
                norm.z = 0;
                hit.normal = norm;
                return 1;
            }
            hit.point = Vector3.zero;
            hit.normal = Vector3.zero;
            return 0;
        }

        // ray hit 성공했을 경우 볼 방향, 힘을 필드의 비스듬한 정도에 따라 조정
        if (Physics.SphereCast(_ray, r, out hit, checkDistance, _layerMask))
        {
            // SphereCast의 노멀은 Sphere의 중심과 hit Point가 이루는 선 기준이므로, ray 원점을 기준으로 노멀을 다시 계산함.
            RepairHitSurfaceNormal(_ray, hit.point, ref hit);
            return 1;
        }

        _ray.direction = Vector3.down;
        // Fallback downward ray of radius + 1 cm.
        if (Physics.Raycast(_ray, out hit, _gfp.b_rad + 0.01f, _layerMask, QueryTriggerInteraction.UseGlobal))
        {
            return 1;
        }

        return 0;
    }

    public Vector3 calc_dir(Vector3 bpos, Vector3 tpos, float dir, float angle, float speed, float deg)
    {
        // Builds the launch velocity: the horizontal unit vector from ball to target, turned by
        // deg and then dir about up, pitched by angle and multiplied by speed.
        Vector3 v;
        Vector3 axis;

        Vector3 bp = bpos;
        Vector3 tp = tpos;

        // Heights are ignored; a ball directly above or below the target gives a zero forward
        // vector, and so a zero velocity.
        bp.y = 0;
        tp.y = 0;

        Vector3 forward = (tp - bp).normalized;
        // Positive angles about up turn +z toward +x.
        forward = (Quaternion.AngleAxis(deg, Vector3.up) * forward);
        Vector3 aim = (Quaternion.AngleAxis(dir, Vector3.up) * forward);

        // Horizontal axis perpendicular to the aim: for aim (0, 0, 1) it is (−1, 0, 0).
        axis.x = -aim.z;
        axis.y = aim.y;
        axis.z = aim.x;
        // About that axis a positive angle lifts the aim: 10° on aim (0, 0, 1) gives (0, sin 10°,
        // cos 10°) × speed.
        v = Quaternion.AngleAxis(angle, axis) * aim * speed;
        return v;
    }

    private void sim_rb_reset()
    {
        // Clears the body, but keeps its constraints field.
        _simRb.position = Vector3.zero;
        _simRb.velocity = Vector3.zero;
        _simRb.force = Vector3.zero;
        _simRb.acc = Vector3.zero;
        // Shared with the live shot, so a prediction made mid-shot resets its landing count.
        _bounce_cnt = 0;
    }

    private void sim_rb_AddForce(Vector3 f, int mode = 0)
    {
        // Mode 2 is an instant velocity change, mode 0 adds to the force used by the next update,
        // and any other mode does nothing.
        if (mode == 2)
        {
            _simRb.velocity.x += f.x;
            _simRb.velocity.z += f.z;
            _simRb.velocity.y += f.y;
        }
        else if (mode == 0)
        {
            _simRb.force.x += f.x;
            _simRb.force.z += f.z;
            _simRb.force.y += f.y;
        }
    }

    private void sim_rb_Update(bool isroll, bool ismesh)
    {
        float _b_rad = _gfp.b_rad;
        float _b_mass = _gfp.bmass;
        // Acceleration is force / mass, so calc_force_roll's mass-scaled output returns to m/s².
        _simRb.acc.x = _simRb.force.x / _b_mass;
        _simRb.acc.z = _simRb.force.z / _b_mass;
        _simRb.acc.y = _simRb.force.y / _b_mass;

        // Velocity first and then position with the new velocity (semi-implicit Euler), both with
        // _gfp.ttick.
        _simRb.velocity.x = _simRb.velocity.x + _simRb.acc.x * _gfp.ttick;
        _simRb.velocity.z = _simRb.velocity.z + _simRb.acc.z * _gfp.ttick;
        _simRb.velocity.y = _simRb.velocity.y + _simRb.acc.y * _gfp.ttick;

        _simRb.position.x = _simRb.position.x + _simRb.velocity.x * _gfp.ttick;
        _simRb.position.z = _simRb.position.z + _simRb.velocity.z * _gfp.ttick;
        _simRb.position.y = _simRb.position.y + _simRb.velocity.y * _gfp.ttick;

        // The force is consumed: each update uses only forces added since the previous one.
        _simRb.force.x = 0;
        _simRb.force.z = 0;
        _simRb.force.y = 0;
        if (ismesh == false)
        {
            float field_height = 0;
            // In flat mode the centre never drops below one radius, and the vertical speed is
            // cancelled at contact.
            if (_simRb.position.y <= _b_rad + field_height)
            {
                _simRb.position.y = field_height + _b_rad;
                _simRb.velocity.y = 0;
                return;
            }
        }
        else
        {
            // In mesh mode, ground snapping runs only while rolling; in flight, ground contact
            // comes from sim_check_collision.
            if (isroll == true)
            {
                Vector3 p = _simRb.position;
                // The ray starts 2 m above the ball, so a ball that has sunk into the terrain
                // still finds the surface above it.
                p.y += 2;
                if (Physics.Raycast(p, Vector3.down, out _hit, 10, IVUtil.FindLayerMask("Onemesh")))
                {
                    // The ball is lifted to rest on the surface and its vertical speed is removed.
                    if (_simRb.position.y < _hit.point.y + _b_rad)
                    {
                        _simRb.position.y = _hit.point.y + _b_rad;
                        if (isroll == true)
                        {
                            _simRb.velocity.y = 0;
                        }
                    }
                }
            }
        }
    }
    #endregion

    #region Extension Function
    public float GetSimDistance()
    {
        if (_sim_stop_index >= 0)
        {
            return Vector3.Distance(_sim_pos[0], _sim_pos[_sim_stop_index]);
        }
        else
        {
            return 0;
        }
    }

    public bool Is_Ball_Collide(int idx)
    {
        // idx must be 0..2047.
        return _ball_collisions[idx];
    }

    public Vector3 get_ball_pos(float tsec)
    {

        // Times at or past the last recorded tick return Vector3.zero, not the final position.
        if (tsec >= _ball_pos_time)
        {
            return Vector3.zero;
        }
        // Ticks per second, used to turn seconds into a buffer index.
        float f_tick = 1.0f / Time.fixedDeltaTime;
        int sec = (int)((float)tsec * f_tick);
        // Negative times, and indices past the last written one, also return zero.
        if (sec < 0 || sec > _ball_pos_len)
        {
            return Vector3.zero;
        }

        // Time past the start of tick sec, between 0 and one step.
        float rem = tsec - (float)(sec * Time.fixedDeltaTime);

        // Linear blend of ticks sec and sec + 1: with a 0.02 s step, 0.05 s gives sec 2 and rem
        // 0.01, so the result is the midpoint of _ball_pos[2] and _ball_pos[3].
        return (_ball_pos[sec] * (Time.fixedDeltaTime - rem) + _ball_pos[sec + 1] * rem) * f_tick;
    }

    public float get_ball_pos_time()
    {
        return _ball_pos_time;
    }

    public int get_ball_pos_length()
    {
        return _ball_pos_len;
    }

    public Vector3[] get_ball_pos_list()
    {
        // Returns indices 0 to _ball_pos_len − 1, so the last written position is not included.
        return _ball_pos.Take(_ball_pos_len).ToArray<Vector3>();
    }

    // SphereCast 충돌 후 계산된 노멀은 Sphere의 중심과 hit Point와 이루는 선에 대한 직교벡터임. 따라서, 공과 지면과의 충돌 노멀을 얻기 위해서는 Sphere 중심 대신 ray 원점을 기준으로 노멀을 계산해야함.	
    public void RepairHitSurfaceNormal(Ray ray, Vector3 hitPoint, ref RaycastHit hit) {
        // Kept so that the sphere-cast hit can be restored if the corrective ray misses.
        RaycastHit backupHit = hit;

        RaycastHit fixedNormalHit;
        // Ray from the probe origin through the contact point, so that the normal comes from the
        // surface itself.
        Ray normalCheckRay = new Ray(ray.origin, hitPoint - ray.origin);
        // On success the whole hit is replaced, point and collider included, not just the normal.
        if (Physics.Raycast(normalCheckRay, out fixedNormalHit, 10f, _layerMask))
        {
            hit = fixedNormalHit;
            return;
        }

        // On a miss, an error is logged and the original sphere-cast hit is kept.
        Debug.LogError("Repair Hit Surface Noraml Error!!! ");
        hit = backupHit;
    }
    #endregion
}
