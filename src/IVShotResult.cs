/*
 * Holds the outcome of one shot: key ball positions, the flight path, times and distances, with
 * per-field listeners fired from the setters of the time and distance values. The Calcuate methods
 * and side-error helpers derive values from the stored positions, so positions must be set first,
 * and CalcuateRunDistance needs total and carry already set. Average and Deviation summarise a
 * list over every entry, with no validity flags. Clone and the JSON methods copy or round-trip the
 * data.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.Events;

[System.Serializable]
public class IVShotResult : System.ICloneable
{
    /// <summary>
    /// One single-value event per field, created on the first AddListener; unlike the shot and club
    /// data there is no validity flag.
    /// </summary>
    private readonly Dictionary<ShotResultEnum, UnityEvent<float>> _valueChanged = new Dictionary<ShotResultEnum, UnityEvent<float>>();
    /// <summary>
    /// Excluded from JSON, so FromJson gives an empty list.
    /// </summary>
    [JsonIgnore]
    public List<Vector3> BallPostions { set; get; } = new List<Vector3>();

    /// <summary>
    /// Each position is written and read by Vector3JsonConverter.
    /// </summary>
    [JsonConverter(typeof(Vector3JsonConverter))]
    public Vector3 StartPosition { set; get; }
    [JsonConverter(typeof(Vector3JsonConverter))]
    public Vector3 TargetPosition { set; get; }
    [JsonConverter(typeof(Vector3JsonConverter))]
    public Vector3 ApexPosition { set; get; }
    [JsonConverter(typeof(Vector3JsonConverter))]
    public Vector3 CarryPosition { set; get; }
    [JsonConverter(typeof(Vector3JsonConverter))]
    public Vector3 StopPosition { set; get; }
    [JsonConverter(typeof(Vector3JsonConverter))]
    public Vector3 HolecupPosition { set; get; }

    public int ApexIndex { get; set; }
    public int CarryIndex { get; set; }

    /// <summary>
    /// Plain property: changes to it raise no event.
    /// </summary>
    public float LandingAngle { get; set; }

    private float _apexTime;
    public float ApexTime
    {
        set
        {
            _apexTime = value;
            OnValueChanged(ShotResultEnum.ApexTime, value);
        }
        get { return _apexTime; }
    }

    private float _carryTime;
    public float CarryTime
    {
        set
        {
            _carryTime = value;
            OnValueChanged(ShotResultEnum.CarryTime, value);
        }
        get { return _carryTime; }
    }

    private float _apexHeight;
    public float ApexHeight
    {
        set
        {
            _apexHeight = value;
            OnValueChanged(ShotResultEnum.ApexHeight, value);
        }
        get { return _apexHeight; }
    }

    private float _carryDistance;
    public float CarryDistance
    {
        set
        {
            _carryDistance = value;
            OnValueChanged(ShotResultEnum.CarryDistance, value);
        }
        get { return _carryDistance; }
    }

    private float _totalDistance;
    public float TotalDistance
    {
        set
        {
            _totalDistance = value;
            OnValueChanged(ShotResultEnum.TotalDistance, value);
        }
        get { return _totalDistance; }
    }

    private float _runDistance;
    public float RunDistance
    {
        set
        {
            _runDistance = value;
            OnValueChanged(ShotResultEnum.RunDistance, value);
        }
        get { return _runDistance; }
    }

    private float _sideError;
    public float SideError
    {
        set
        {
            _sideError = value;
            OnValueChanged(ShotResultEnum.SideError, value);
        }
        get { return _sideError; }
    }

    private float _distanceToHole;
    public float DistanceToHole
    {
        set
        {
            _distanceToHole = value;
            OnValueChanged(ShotResultEnum.DistanceToHole, value);
        }
        get { return _distanceToHole; }
    }

    public void AddListener(ShotResultEnum shotDataEnum, UnityAction<float> action)
    {
        if (!_valueChanged.ContainsKey(shotDataEnum))
        {
            _valueChanged.Add(shotDataEnum, new UnityEvent<float>());
        }

        _valueChanged[shotDataEnum].AddListener(action);
    }

    public void RemoveListener(ShotResultEnum shotDataEnum, UnityAction<float> action)
    {
        if (_valueChanged.TryGetValue(shotDataEnum, out UnityEvent<float> evt))
        {
            evt.RemoveListener(action);
        }
    }

    /// <summary>
    /// When the settings manager singleton is missing nothing is sent, but the setter has already
    /// stored the value.
    /// </summary>
    public void OnValueChanged(ShotResultEnum shotDataEnum, float value)
    {
        if (SingletonMonoBehaviour<IVGameSettingManager>.Instance == null)
        {
            return;
        }

        if (_valueChanged.TryGetValue(shotDataEnum, out UnityEvent<float> evt))
        {
            evt.Invoke(value);
        }
    }

    /// <summary>
    /// Assigning through the setters sends 0 to each field's listeners. BallPostions is cleared in
    /// place, so a clone that shares the list is emptied too.
    /// </summary>
    public void Reset()
    {
        StartPosition = Vector3.zero;
        TargetPosition = Vector3.zero;
        ApexPosition = Vector3.zero;
        CarryPosition = Vector3.zero;
        StopPosition = Vector3.zero;
        HolecupPosition = Vector3.zero;

        ApexTime = 0;
        CarryTime = 0;
        ApexHeight = 0;
        CarryDistance = 0;
        TotalDistance = 0;
        RunDistance = 0;
        DistanceToHole = 0;
        LandingAngle = 0;

        BallPostions.Clear();
    }

    /// <summary>
    /// Horizontal distance from the stop point to the hole; it returns the value without assigning
    /// DistanceToHole.
    /// </summary>
    public float GetDistanceToHole(Vector3 holePos)
    {
        return Mathf.Abs(IVUtil.DistanceXZ(holePos, StopPosition));
    }

    /// <summary>
    /// Signed horizontal distance of the carry point from the start-to-target line. It projects the
    /// point onto that line and drops the height; e.g. start (0,0,0), target (0,0,10), carry
    /// (3,0,5) give t = 50/100 = 0.5, foot (0,0,5) and offset 3, and the cross-product y of 30
    /// makes it +3. A point on the line counts as positive.
    /// </summary>
    public float GetCarrySideError()
    {
        var baseVector = TargetPosition - StartPosition;
        var calcVector = CarryPosition - StartPosition;

        float signed = Vector3.Cross(baseVector, calcVector).y >= 0f ? 1 : -1;
        float t = Vector3.Dot(calcVector, baseVector) / baseVector.sqrMagnitude;
        Vector3 pointAtBase = StartPosition + baseVector * t;
        Vector3 result = CarryPosition - pointAtBase;
        result.y = 0;

        return result.magnitude * signed;
    }

    /// <summary>
    /// Same projection as GetCarrySideError, measured at the stop point instead of the carry point.
    /// </summary>
    public float GetStopSideError()
    {
        var baseVector = TargetPosition - StartPosition;
        var calcVector = StopPosition - StartPosition;

        float signed = Vector3.Cross(baseVector, calcVector).y >= 0f ? 1 : -1;
        float t = Vector3.Dot(calcVector, baseVector) / baseVector.sqrMagnitude;
        Vector3 pointAtBase = StartPosition + baseVector * t;
        Vector3 result = StopPosition - pointAtBase;
        result.y = 0;

        return result.magnitude * signed;
    }

    public void CalcuateApexHeight()
    {
        // Height is relative to the start, e.g. start y 0.5 and apex y 30.5 give 30.
        ApexHeight = ApexPosition.y - StartPosition.y;
    }

    public void CalcuateCarryDistance()
    {
        // Uses only x and z, so a landing point above or below the tee does not change the
        // distance.
        CarryDistance = IVUtil.DistanceXZ(StartPosition, CarryPosition);
    }

    public void CalcuateRunDistance()
    {
        // Reads the stored values, so TotalDistance and CarryDistance must be set beforehand; e.g.
        // 250 total and 230 carry give 20.
        RunDistance = TotalDistance - CarryDistance;
    }

    public string ToJson()
    {
        return JsonConvert.SerializeObject(this);
    }

    /// <summary>
    /// Setters run during deserialization, and each calls OnValueChanged, which reads the settings
    /// manager singleton.
    /// </summary>
    public static IVShotResult FromJson(string json)
    {
        return JsonConvert.DeserializeObject<IVShotResult>(json);
    }

    /// <summary>
    /// Sums every entry with no validity check; with fewer than two entries the sums come back as
    /// they stand. Only apex height, distances, landing angle, distance to hole and side error are
    /// averaged; positions and times stay at their defaults.
    /// </summary>
    public static IVShotResult Average(List<IVShotResult> list)
    {
        int count = list.Count; // 카운트를 전에 가지고 있숴야한다.
        IVShotResult avg = new IVShotResult();

        for (int i = 0; i < list.Count; i++)
        {
            var shotResult = list[i];
            avg._carryDistance += shotResult._carryDistance;
            avg._apexHeight += shotResult._apexHeight;
            avg._runDistance += shotResult._runDistance;
            avg._totalDistance += shotResult._totalDistance;
            avg.LandingAngle += shotResult.LandingAngle;
            avg._distanceToHole += shotResult._distanceToHole;
            avg._sideError += shotResult._sideError;
        }


        if (count < 2)
            return avg;


        // Private fields are assigned directly, so building the result fires no events.
        var shotResultAverage = new IVShotResult { _apexHeight = avg._apexHeight / count, _carryDistance = avg._carryDistance / count, _runDistance = avg._runDistance / count, _totalDistance = avg._totalDistance / count };
        shotResultAverage.LandingAngle = shotResultAverage.LandingAngle + avg.LandingAngle / count;
        shotResultAverage._distanceToHole = avg._distanceToHole / count;
        shotResultAverage._sideError = shotResultAverage._sideError + avg._sideError / count;

        return shotResultAverage;
    }

    /// <summary>
    /// Population standard deviation (divide by n) of the fields Average fills, against the given
    /// average; fewer than two entries give all zeros. E.g. carries 200 and 210 with an average of
    /// 205 give sqrt((25+25)/2) = 5.
    /// </summary>
    public static IVShotResult Deviation(List<IVShotResult> list, IVShotResult average)
    {
        int count = list.Count;
        var deviation = new IVShotResult();

        if (count < 2)
            return deviation;

        for (int i = 0; i < list.Count; i++)
        {
            var apexHeightDiv = list[i]._apexHeight - average._apexHeight;
            var carryDistanceDiv = list[i]._carryDistance - average._carryDistance;
            var runDistanceDiv = list[i]._runDistance - average._runDistance;
            var totalDistanceDiv = list[i]._totalDistance - average._totalDistance;
            var landingAngleDiv = list[i].LandingAngle - average.LandingAngle;
            var distanceToHoleDiv = list[i]._distanceToHole - average._distanceToHole;
            var sideErrorDiv = list[i]._sideError - average._sideError;
            deviation._apexHeight += apexHeightDiv * apexHeightDiv;
            deviation._carryDistance += carryDistanceDiv * carryDistanceDiv;
            deviation._runDistance += runDistanceDiv * runDistanceDiv;
            deviation._totalDistance += totalDistanceDiv * totalDistanceDiv;
            deviation.LandingAngle += landingAngleDiv * landingAngleDiv;
            deviation._distanceToHole += distanceToHoleDiv * distanceToHoleDiv;
            deviation._sideError += sideErrorDiv * sideErrorDiv;
        }

        deviation._apexHeight = Mathf.Sqrt(deviation._apexHeight / count);
        deviation._carryDistance = Mathf.Sqrt(deviation._carryDistance / count);
        deviation._runDistance = Mathf.Sqrt(deviation._runDistance / count);
        deviation._totalDistance = Mathf.Sqrt(deviation._totalDistance / count);
        deviation.LandingAngle = Mathf.Sqrt(deviation.LandingAngle / count);
        deviation._distanceToHole = Mathf.Sqrt(deviation._distanceToHole / count);
        deviation._sideError = Mathf.Sqrt(deviation._sideError / count);

        return deviation;
    }

    /// <summary>
    /// Backing fields are copied without raising events. BallPostions is assigned, not copied, so
    /// the clone and the source share one list.
    /// </summary>
    public object Clone()
    {
        return new IVShotResult
        {
            StartPosition = StartPosition,
            TargetPosition = TargetPosition,
            ApexPosition = ApexPosition,
            CarryPosition = CarryPosition,
            StopPosition = StopPosition,
            HolecupPosition = HolecupPosition,
            _apexTime = _apexTime,
            _carryTime = _carryTime,
            _apexHeight = _apexHeight,
            _carryDistance = _carryDistance,
            _totalDistance = _totalDistance,
            _runDistance = _runDistance,
            _distanceToHole = _distanceToHole,
            LandingAngle = LandingAngle,
            BallPostions = BallPostions
        };
    }
}
