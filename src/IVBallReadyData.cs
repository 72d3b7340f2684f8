/*
 * Carries a ball-ready status and ball coordinates and notifies listeners on request. The setters
 * only store values, so OnValueChanged must be called after them; it sends the status with BallX,
 * BallY and BallZ packed into one Vector3.
 */
using UnityEngine;
using UnityEngine.Events;

public class IVBallReadyData
{
    public IVBallReadyStatus Status { set; get; }
    public float BallX { get; set; }
    public float BallY { get; set; }
    public float BallZ { get; set; }

    private readonly UnityEvent<IVBallReadyStatus, Vector3> _valueChanged = new UnityEvent<IVBallReadyStatus, Vector3>();

    public void AddListener(UnityAction<IVBallReadyStatus, Vector3> action)
	{
        _valueChanged.AddListener(action);
    }

    public void RemoveListener(UnityAction<IVBallReadyStatus, Vector3> action)
    {
        _valueChanged.RemoveListener(action);
    }

    public void OnValueChanged()
    {
        _valueChanged.Invoke(Status, new Vector3(BallX, BallY, BallZ));
    }
}
