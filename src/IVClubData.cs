/*
 * Holds club measurements (path, face angle, attack angle, dynamic loft), each with a validity
 * flag, and notifies per-field listeners from the setters. Each setter stores the value and passes
 * it with the field's current flag, so a flag must be set before its value for listeners to see
 * it. Average and Deviation summarise a list over valid values only. They work on the private
 * fields, so no events fire, and ToJson and FromJson round-trip through Newtonsoft.
 */
using UnityEngine;
using UnityEngine.Events;
using System.Collections.Generic;
using Newtonsoft.Json;

[System.Serializable]
public class IVClubData
{
    /// <summary>
    /// One event per field, created on the first AddListener for it; changes to fields nobody
    /// listens to are dropped.
    /// </summary>
    private readonly Dictionary<ClubDataEnum, UnityEvent<float, bool>> _valueChanged = new Dictionary<ClubDataEnum, UnityEvent<float, bool>>();

    public bool IsValidPath { set; get; }
    public bool IsValidFaceAngle { set; get; }
    public bool IsValidAttackAngle { set; get; }
    public bool IsValidDynamicLoft { set; get; }

    private float _path;
    public float Path
    {
        set
        {
            _path = value;
            OnValueChanged(ClubDataEnum.Path, _path, IsValidPath);
        }
        get { return _path; }
    }

    private float _faceAngle;
    public float FaceAngle
    {
        set
        {
            _faceAngle = value;
            OnValueChanged(ClubDataEnum.FaceAngle, _faceAngle, IsValidFaceAngle);
        }
        get { return _faceAngle; }
    }

    private float _attackAngle;
    public float AttackAngle
    {
        set
        {
            _attackAngle = value;
            OnValueChanged(ClubDataEnum.AttackAngle, _attackAngle, IsValidAttackAngle);
        }
        get { return _attackAngle; }
    }

    private float _dynamicLoft;
    public float DynamicLoft
    {
        set
        {
            _dynamicLoft = value;
            OnValueChanged(ClubDataEnum.DynamicLoft, _dynamicLoft, IsValidDynamicLoft);
        }
        get { return _dynamicLoft; }
    }

    /// <summary>
    /// Creates the field's event on demand, so listeners can be added before any value is set.
    /// </summary>
    public void AddListener(ClubDataEnum clubDataEnum, UnityAction<float, bool> action)
    {
        if (!_valueChanged.ContainsKey(clubDataEnum))
        {
            _valueChanged.Add(clubDataEnum, new UnityEvent<float, bool>());
        }

        _valueChanged[clubDataEnum].AddListener(action);
    }

    /// <summary>
    /// Does nothing when no listener was ever added for the field.
    /// </summary>
    public void RemoveListener(ClubDataEnum clubDataEnum, UnityAction<float, bool> action)
    {
        if (_valueChanged.TryGetValue(clubDataEnum, out UnityEvent<float, bool> evt))
        {
            evt.RemoveListener(action);
        }
    }

    /// <summary>
    /// Public, so callers can re-send a value and flag without changing the stored field; fields
    /// with no entry are skipped.
    /// </summary>
    public void OnValueChanged(ClubDataEnum clubDataEnum, float value, bool isValid)
    {
        if (_valueChanged.TryGetValue(clubDataEnum, out UnityEvent<float, bool> evt))
        {
            evt.Invoke(value, isValid);
        }
    }

    /// <summary>
    /// With fewer than two entries the sums are returned as they stand: one entry gives its own
    /// valid values and zero for invalid ones, and an empty list gives all zeros.
    /// </summary>
    public static IVClubData Average(List<IVClubData> list)
    {
        int count = list.Count; // 카운트를 전에 가지고 있숴야한다.
        IVClubData avg = new IVClubData();
        // Only values flagged valid are summed, each counted under its flag.
        int pathCount = 0, faceAngleCount = 0, attackAngleCount = 0, dynamicLoftCount = 0;

        for (int i = 0; i < list.Count; i++)
        {
            var clubData = list[i];
            if (clubData.IsValidPath) { avg._path += clubData._path; pathCount++; }
            if (clubData.IsValidFaceAngle) { avg._faceAngle += clubData._faceAngle; faceAngleCount++; }
            if (clubData.IsValidAttackAngle) { avg._attackAngle += clubData._attackAngle; attackAngleCount++; }
            if (clubData.IsValidDynamicLoft) { avg._dynamicLoft += clubData._dynamicLoft; dynamicLoftCount++; }
        }


        if (count < 2)
            return avg;

        // Example: paths 2 and 4 give 6 / 2 = 3; a field with no valid value keeps its sum of 0.
        // The IsValid flags of the result keep their default of false.
        return new IVClubData { _path = avg._path / Mathf.Max(pathCount, 1), _faceAngle = avg._faceAngle / Mathf.Max(faceAngleCount, 1), _attackAngle = avg._attackAngle / Mathf.Max(attackAngleCount, 1), _dynamicLoft = avg._dynamicLoft / Mathf.Max(dynamicLoftCount, 1) };
    }

    /// <summary>
    /// Returns all zeros for fewer than two entries. The difference is computed for every entry but
    /// added only when that entry's flag is valid; e.g. valid paths 1 and 3 against an average of 2
    /// give (1+1)/2 = 1, square root 1.
    /// </summary>
    public static IVClubData Deviation(List<IVClubData> list, IVClubData average)
    {
        int count = list.Count;
        var deviation = new IVClubData();
        if (count < 2)
            return deviation;
        // Over the values flagged valid, as in Average.
        int pathCount = 0, faceAngleCount = 0, attackAngleCount = 0, dynamicLoftCount = 0;

        for (int i = 0; i < list.Count; i++)
        {
            var pathDiv = list[i]._path - average._path;
            var faceAngleDiv = list[i]._faceAngle - average._faceAngle;
            var attackAngleDiv = list[i]._attackAngle - average._attackAngle;
            var dynamicLoftDiv = list[i]._dynamicLoft - average._dynamicLoft;
            if (list[i].IsValidPath) { deviation._path += pathDiv * pathDiv; pathCount++; }
            if (list[i].IsValidFaceAngle) { deviation._faceAngle += faceAngleDiv * faceAngleDiv; faceAngleCount++; }
            if (list[i].IsValidAttackAngle) { deviation._attackAngle += attackAngleDiv * attackAngleDiv; attackAngleCount++; }
            if (list[i].IsValidDynamicLoft) { deviation._dynamicLoft += dynamicLoftDiv * dynamicLoftDiv; dynamicLoftCount++; }
        }

        // Mathf.Max keeps a field with no valid entries at 0 instead of dividing by zero.
        deviation._path = Mathf.Sqrt(deviation._path / Mathf.Max(pathCount, 1));
        deviation._faceAngle = Mathf.Sqrt(deviation._faceAngle / Mathf.Max(faceAngleCount, 1));
        deviation._attackAngle = Mathf.Sqrt(deviation._attackAngle / Mathf.Max(attackAngleCount, 1));
        deviation._dynamicLoft = Mathf.Sqrt(deviation._dynamicLoft / Mathf.Max(dynamicLoftCount, 1));

        return deviation;
    }

    /// <summary>
    /// Newtonsoft writes the public properties, flags included; the private event dictionary is not
    /// written.
    /// </summary>
    public string ToJson()
    {
        return JsonConvert.SerializeObject(this);
    }
    /// <summary>
    /// Deserializing goes through the setters of a fresh object that has no listeners, so no events
    /// reach existing code.
    /// </summary>
    public static IVClubData FromJson(string json)
    {
        return JsonConvert.DeserializeObject<IVClubData>(json);
    }
}
