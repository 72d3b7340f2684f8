/*
 * Holds the launch measurements of a shot (speed, angle, direction, spin rate, spin axis, back and
 * side spin) with validity flags, and notifies per-field listeners from the setters. Angle and
 * direction share the speed flag. Setting SpinRate or SpinAxis recomputes BackSpin and SideSpin
 * through their setters, so one assignment can fire three events. Average, Deviation and Clone
 * work on the private fields, so they fire no events and run no spin recalculation.
 */
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine;
using Newtonsoft.Json;

[System.Serializable]
public class IVShotData : System.ICloneable
{
    /// <summary>
    /// Events are created on the first AddListener per field; objects made by Clone and FromJson
    /// start with an empty dictionary.
    /// </summary>
    private readonly Dictionary<ShotDataEnum, UnityEvent<float, bool>> _valueChanged = new Dictionary<ShotDataEnum, UnityEvent<float, bool>>();

    /// <summary>
    /// Flags default to true, so a new object counts as valid, including the objects Average and
    /// Deviation return.
    /// </summary>
    public bool IsValidSpeed { set; get; } = true;
    private float _speed;
    public float Speed
    {
        set
        {
            _speed = value;
            OnValueChanged(ShotDataEnum.Speed, _speed, IsValidSpeed);
        }
        get { return _speed; }
    }


    /// <summary>
    /// Read-only: angle and direction validity follow IsValidSpeed, and Average and Deviation gate
    /// all three under the speed flag.
    /// </summary>
    public bool IsValidAngle { get { return IsValidSpeed; } }
    private float _angle;
    public float Angle
    {
        set
        {
            _angle = value;
            OnValueChanged(ShotDataEnum.Angle, _angle, IsValidAngle);
        }
        get { return _angle; }
    }

    public bool IsValidDirection { get { return IsValidSpeed; } }
    private float _direction;
    public float Direction
    {
        set
        {
            _direction = value;
            OnValueChanged(ShotDataEnum.Direction, _direction, IsValidDirection);
        }
        get { return _direction; }
    }

    public bool IsValidSpinRate { set; get; } = true;
    private float _spinRate;
    public float SpinRate
    {
        set
        {
            _spinRate = value;
            OnValueChanged(ShotDataEnum.SpinRate, _spinRate, IsValidSpinRate);
            // Runs after the event, so listeners see the new rate before the derived back and side
            // spin events fire.
            CalcSpins();
        }
        get { return _spinRate; }
    }

    public bool IsValidSpinAxis { set; get; } = true;
    private float _spinAxis;
    public float SpinAxis
    {
        set
        {
            _spinAxis = value;
            OnValueChanged(ShotDataEnum.SpinAxis, _spinAxis, IsValidSpinAxis);
            // Setting rate and then axis computes the spins twice; only the second result, which
            // uses both new values, remains.
            CalcSpins();
        }
        get { return _spinAxis; }
    }

    public bool IsValidBackSpin { set; get; } = true;
    private float _backSpin;
    public float BackSpin
    {
        set
        {
            _backSpin = value;
            OnValueChanged(ShotDataEnum.BackSpin, _backSpin, IsValidBackSpin);
        }
        get { return _backSpin; }
    }

    public bool IsValidSideSpin { set; get; } = true;
    private float _sideSpin;
    public float SideSpin
    {
        set
        {
            _sideSpin = value;
            OnValueChanged(ShotDataEnum.SideSpin, _sideSpin, IsValidSideSpin);
        }
        get { return _sideSpin; }
    }

    public bool IsPutt { set; get; }

    public void AddListener(ShotDataEnum shotDataEnum, UnityAction<float, bool> action)
    {
        if (!_valueChanged.ContainsKey(shotDataEnum))
        {
            _valueChanged.Add(shotDataEnum, new UnityEvent<float, bool>());
        }

        _valueChanged[shotDataEnum].AddListener(action);
    }

    public void RemoveListener(ShotDataEnum shotDataEnum, UnityAction<float, bool> action)
    {
        if (_valueChanged.TryGetValue(shotDataEnum, out UnityEvent<float, bool> evt))
        {
            evt.RemoveListener(action);
        }
    }

    /// <summary>
    /// Public, so a field can be re-sent without changing it; the flag passed is whatever the
    /// caller gives, not the stored one.
    /// </summary>
    public void OnValueChanged(ShotDataEnum shotDataEnum, float value, bool isValid)
    {
        if (_valueChanged.TryGetValue(shotDataEnum, out UnityEvent<float, bool> evt))
        {
            evt.Invoke(value, isValid);
        }
    }

    /// <summary>
    /// Splits the total spin by the axis in degrees: rate 3000 at axis 0 gives back 3000 and side
    /// 0; at axis 10 back is about 2954 and side about 521; a negative axis gives negative side
    /// spin. A BackSpin or SideSpin set directly is overwritten by the next rate or axis change.
    /// </summary>
    public void CalcSpins()
    {
        BackSpin = SpinRate * Mathf.Cos(SpinAxis * Mathf.PI / 180f);
        SideSpin = SpinRate * Mathf.Sin(SpinAxis * Mathf.PI / 180f);
    }

    /// <summary>
    /// With fewer than two entries the sums are returned as they stand: one entry gives its valid
    /// values and zero for invalid ones, and an empty list gives all zeros.
    /// </summary>
    public static IVShotData Average(List<IVShotData> list)
    {
        int count = list.Count; // 카운트를 전에 가지고 있숴야한다.
        IVShotData avg = new IVShotData();
        // Only values flagged valid are summed, each counted under its flag.
        int speedCount = 0, spinRateCount = 0, spinAxisCount = 0, backSpinCount = 0, sideSpinCount = 0;

        for (int i = 0; i < list.Count; i++)
        {
            var shotData = list[i];
            if (shotData.IsValidSpeed) { avg._speed += shotData._speed; avg._angle += shotData._angle; avg._direction += shotData._direction; speedCount++; }
            if (shotData.IsValidSpinRate) { avg._spinRate += shotData._spinRate; spinRateCount++; }
            if (shotData.IsValidSpinAxis) { avg._spinAxis += shotData._spinAxis; spinAxisCount++; }
            if (shotData.IsValidBackSpin) { avg._backSpin += shotData._backSpin; backSpinCount++; }
            if (shotData.IsValidSideSpin) { avg._sideSpin += shotData._sideSpin; sideSpinCount++; }
        }


        if (count < 2)
            return avg;


        // Back and side spin are averaged on their own, not derived from the averaged rate and
        // axis. A field with no valid value keeps its sum of 0.
        return new IVShotData { _speed = avg._speed / Mathf.Max(speedCount, 1), _angle = avg._angle / Mathf.Max(speedCount, 1), _direction = avg._direction / Mathf.Max(speedCount, 1), _spinRate = avg._spinRate / Mathf.Max(spinRateCount, 1), _spinAxis = avg._spinAxis / Mathf.Max(spinAxisCount, 1), _backSpin = avg._backSpin / Mathf.Max(backSpinCount, 1), _sideSpin = avg._sideSpin / Mathf.Max(sideSpinCount, 1) };
    }

    /// <summary>
    /// Population standard deviation (divide by n) per field against the given average, over the
    /// values flagged valid as in Average.
    /// </summary>
    public static IVShotData Deviation(List<IVShotData> list, IVShotData average)
    {
        // Returns all zeros for fewer than two entries. Example: valid speeds 60 and 64 against an
        // average of 62 give (4+4)/2 = 4, so a deviation of 2.
        int count = list.Count;
        var deviation = new IVShotData();
        if (count < 2)
            return deviation;
        int speedCount = 0, spinRateCount = 0, spinAxisCount = 0, backSpinCount = 0, sideSpinCount = 0;

        for (int i = 0; i < list.Count; i++)
        {
            var speedDiv = list[i]._speed - average._speed;
            var angleDiv = list[i]._angle - average._angle;
            var directionDiv = list[i]._direction - average._direction;
            var spinRateDiv = list[i]._spinRate - average._spinRate;
            var spinAxisDiv = list[i]._spinAxis - average._spinAxis;
            var backSpinDiv = list[i]._backSpin - average._backSpin;
            var sideSpinDiv = list[i]._sideSpin - average._sideSpin;
            if (list[i].IsValidSpeed) { deviation._speed += speedDiv * speedDiv; deviation._angle += angleDiv * angleDiv; deviation._direction += directionDiv * directionDiv; speedCount++; }
            if (list[i].IsValidSpinRate) { deviation._spinRate += spinRateDiv * spinRateDiv; spinRateCount++; }
            if (list[i].IsValidSpinAxis) { deviation._spinAxis += spinAxisDiv * spinAxisDiv; spinAxisCount++; }
            if (list[i].IsValidBackSpin) { deviation._backSpin += backSpinDiv * backSpinDiv; backSpinCount++; }
            if (list[i].IsValidSideSpin) { deviation._sideSpin += sideSpinDiv * sideSpinDiv; sideSpinCount++; }
        }

        // Mathf.Max keeps a field with no valid entries at 0 rather than dividing by zero.
        deviation._speed = Mathf.Sqrt(deviation._speed / Mathf.Max(speedCount, 1));
        deviation._angle = Mathf.Sqrt(deviation._angle / Mathf.Max(speedCount, 1));
        deviation._direction = Mathf.Sqrt(deviation._direction / Mathf.Max(speedCount, 1));
        deviation._spinRate = Mathf.Sqrt(deviation._spinRate / Mathf.Max(spinRateCount, 1));
        deviation._spinAxis = Mathf.Sqrt(deviation._spinAxis / Mathf.Max(spinAxisCount, 1));
        deviation._backSpin = Mathf.Sqrt(deviation._backSpin / Mathf.Max(backSpinCount, 1));
        deviation._sideSpin = Mathf.Sqrt(deviation._sideSpin / Mathf.Max(sideSpinCount, 1));

        return deviation;
    }

    /// <summary>
    /// Copies the backing fields directly, so the clone fires no events and keeps the stored back
    /// and side spin unchanged; listeners are not carried over.
    /// </summary>
    public object Clone()
    {
        return new IVShotData
        {
            _speed = _speed,
            _angle = _angle,
            _direction = _direction,
            _spinRate = _spinRate,
            _spinAxis = _spinAxis,
            _backSpin = _backSpin,
            _sideSpin = _sideSpin,
            IsPutt = IsPutt,
            IsValidSpeed = IsValidSpeed,
            IsValidSpinRate = IsValidSpinRate,
            IsValidSpinAxis = IsValidSpinAxis,
            IsValidBackSpin = IsValidBackSpin,
            IsValidSideSpin = IsValidSideSpin
        };
    }

    /// <summary>
    /// Newtonsoft writes the public properties; the event dictionary is private and is not written.
    /// </summary>
    public string ToJson()
    {
        return JsonConvert.SerializeObject(this);
    }
    /// <summary>
    /// Deserializing goes through the setters, so setting SpinRate and SpinAxis recomputes BackSpin
    /// and SideSpin as they are read.
    /// </summary>
    public static IVShotData FromJson(string json)
    {
        return JsonConvert.DeserializeObject<IVShotData>(json);
    }
}
