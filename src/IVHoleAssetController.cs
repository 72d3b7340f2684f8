/*
 * Finds a hole's scene objects by name under a parent transform and exposes them to other code:
 * the single terrain mesh, an info object holding tee and hole markers, and map center points.
 * OnSetHole builds each lookup name from IVGolfCourseManager's course key and hole number. It
 * registers the terrain mesh with IVFieldChecker, caches the tee transforms and the hole position,
 * and collects hazard-escape objects by tag. Last, it asks IVHolecupRandomPlacer for a cup
 * position, and that placer reads HolePosition from its assigned IVHoleAssetController. The
 * parameterless overload uses a parent it creates when none exists yet.
 */
using UnityEngine;

public class IVHoleAssetController : MonoBehaviour
{
    [SerializeField]
    private bool _createParent;

    [SerializeField]
    private IVHolecupRandomPlacer _holecupRandomPlacer;

    public Transform Onemesh { get; private set; }
    public Transform HoleAssetParent { get; private set; }
    public Transform CourseInfoParent { get; private set; }

    public Transform LadyTee { get; private set; }
    public Transform FrontTee { get; private set; }
    public Transform BackTee { get; private set; }
    public Transform KidsTee { get; private set; }
    /// <summary>
    /// Parent whose children are the tee markers in a fixed order: kids, lady, front, then an
    /// optional back tee.
    /// </summary>
    private Transform _teePositions;

    public GameObject[] HazardEscape { get; private set; }

    public Vector3 HolePosition { get; private set; }
    /// <summary>
    /// The X and Z of each child of the centerpoint object, in child order; height is dropped.
    /// </summary>
    public Vector2[] MapcenterPoints { get; private set; }

    private void Awake()
    {
        if (_createParent)
        {
            CrateHoleAssetParent();
        }
    }

    private void CrateHoleAssetParent()
    {
        // The new root GameObject has no children, so lookups under it find nothing until hole
        // assets are parented to it.
        HoleAssetParent = new GameObject("HoleAssetParent").transform;
    }

    public void OnSetHole(Transform holeAssetParent)
    {
        // Lookup names are key + two-digit hole number + suffix, so key "K" and hole 3 look for
        // "K03_onemesh". The object must exist, because its gameObject is used on the next line.
        Onemesh = FindHoleStuff(
            holeAssetParent,
            IVGolfCourseManager.Instance.CourseNum, IVGolfCourseManager.Instance.CurrentGCInfo.key,
            "_onemesh");
        IVFieldChecker.SetHoleOneMesh(Onemesh.gameObject);

        CourseInfoParent = FindHoleStuff(
            holeAssetParent,
            IVGolfCourseManager.Instance.CourseNum, IVGolfCourseManager.Instance.CurrentGCInfo.key,
            "_info");

        // The tee and hole markers are read as children of the info object, so both "Tee" and
        // "Hole" must exist under it.
        _teePositions = CourseInfoParent.Find("Tee");

        // Tees are taken by child index, so at least three tee children are required.
        KidsTee = _teePositions.GetChild(0);
        LadyTee = _teePositions.GetChild(1);
        FrontTee = _teePositions.GetChild(2);

        // With only three tee children, BackTee keeps whatever it held before, which is null on
        // the first set.
        if (_teePositions.childCount >= 4)
        {
            BackTee = _teePositions.GetChild(3);
        }

        var holeTransform = CourseInfoParent.Find("Hole");
        HolePosition = holeTransform.position;

        var centerpointParent = FindHoleStuff(
            holeAssetParent,
            IVGolfCourseManager.Instance.CourseNum, IVGolfCourseManager.Instance.CurrentGCInfo.key,
            "_centerpoint");

        MapcenterPoints = new Vector2[centerpointParent.childCount];
        for (int i = 0; i < centerpointParent.transform.childCount; i++)
        {
            MapcenterPoints[i] = new Vector2(centerpointParent.transform.GetChild(i).transform.position.x, centerpointParent.transform.GetChild(i).transform.position.z);
        }

        // Searches the whole scene by tag, not just under holeAssetParent.
        HazardEscape = GameObject.FindGameObjectsWithTag("Hazard_Escape");

        // Runs last because the placer starts from HolePosition, set above. The result goes into
        // shared IVGameData, where IVHolecupController and IVHoleCupBody read it on scene
        // initialization.
        IVGameData.HolecupPosition = _holecupRandomPlacer.GetRandomHolecupPosition();
    }

    public void OnSetHole()
    {
        // Reuses an existing parent and creates one only on first use.
        if (HoleAssetParent == null)
        {
            CrateHoleAssetParent();
        }

        OnSetHole(HoleAssetParent);
    }

    /// <summary>
    /// Returns the child named course + hnum padded to two digits + s, or null when Transform.Find
    /// finds none.
    /// </summary>
    private Transform FindHoleStuff(Transform aHoleParent, int hnum, string course, string s)
    {
        string n = hnum.ToString("00");
        string str = course + n;

        var find = aHoleParent.Find(str + s);
        if (null == find)
        {
            return null;
        }
        
        return find;
    }

    /// <summary>
    /// Maps a tee option to its marker position. Any value not listed falls back to the front tee,
    /// and Back depends on a fourth tee child having been found.
    /// </summary>
    public Vector3 GetTeePosition(TeeOption tee)
    {
        switch (tee)
        {
            case TeeOption.Lady:
                return LadyTee.position;
            case TeeOption.Front:
                return FrontTee.position;
            case TeeOption.Back:
                return BackTee.position;
            case TeeOption.Kids:
                return KidsTee.position;
        }

        return FrontTee.position;
    }
}
