/*
 * Holds an aiming status, angle and position with one parameterless event; setting the properties
 * does not notify, so callers set them and then call RaiseEvent.
 */
using UnityEngine;
using UnityEngine.Events;

public class IVAimingData
{
    public int Status { get; set; }
    public float Angle { get; set; }
    public Vector3 Position { set; get; }

    private readonly UnityEvent _valueChanged = new UnityEvent();

    public void AddListener(UnityAction action)
    {
        _valueChanged.AddListener(action);
    }

    public void RemoveListener(UnityAction action)
    {
        _valueChanged.RemoveListener(action);
    }

    public void RaiseEvent()
    {
        _valueChanged?.Invoke();
    }
}
