/*
 * Runs the 3D variant of the golf scene, which loads a 3D hole model instead of looking up images.
 * When HoleNum reaches NUMBER_OF_HOLES_18, SetupNextHole starts GameEnd; otherwise it loads the
 * hole's 3D assets and applies the course design. InitializeScene puts the shot camera at eye
 * height above the ball, or positions it through IV360Controller, and waits for the asset
 * controller before enabling rotation. SetupNextShot chooses the cubemap-style camera for the next
 * shot only when the ball is off the green and farther than GREEN_DISTANCE from it. Rotation
 * finishes within the same call, so _isRotatable is cleared and set again before the method
 * returns.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

using SQG;
using VELSALIO.Web;
using __DEF_HOST__ = VELSALIO.Web.NORVERIXInfo.Host;

public class IVGame3DSceneManager : IVGameSceneManager
{
    [SerializeField] private IVGameAsset3DController _asset3DController;

    /// <summary>
    /// Distance threshold from the green; beyond it, and when not on the green, the next shot uses
    /// the cubemap-style camera.
    /// </summary>
    public const float GREEN_DISTANCE = 7.5f;

    #region Unity LifeCycle Method
    protected override IEnumerator Start()
    {
        yield return StartCoroutine(base.Start());
    }
    #endregion

    #region Setup Next Hole
    protected override IEnumerator SetupNextHole()
    {
        SingletonMonoBehaviour<IVGolfCourseManager>.Instance.HoleNum++;

        if (SingletonMonoBehaviour<IVGolfCourseManager>.Instance.HoleNum >= CommonConstants.NUMBER_OF_HOLES_18)
        {
            // GameEnd is started without waiting for it; CurrentPlayer is still cleared and the
            // base setup still runs afterward.
            base.StartCoroutine(GameEnd());
        }
        else
        {
            yield return StartCoroutine(SingletonMonoBehaviour<IVAddressableManager>.Instance.LoadHoleAssets3D(go =>
            {
                if(go != null)
                {
                    _asset3DController.SetAsset3D(go);
                }
            }));
            // Waits one frame after the asset load before applying the course design and notifying
            // the player controller.
            yield return null;

            _asset3DController.SetCourseDesign();
            _playerController.OnSetHole();
        }

        IVGameData.CurrentPlayer = null;
        yield return StartCoroutine(base.SetupNextHole());
    }
    #endregion

    #region GameScene Rotate
    public override void RotateDirection(bool isRight)
    {
        if (!_isRotatable) return;

        _isRotatable = false;
        int angle = isRight ? 1 : -1;

        IVGameData.RotateDirection += angle;

        // Keeps the offset within 0..359 by wrapping: -1 becomes 359 and 360 becomes 0.
        if (IVGameData.RotateDirection < 0) IVGameData.RotateDirection = 359;
        if (IVGameData.RotateDirection > 359) IVGameData.RotateDirection = 0;

        if (IVGameData.CurrentPlayer.nextShotUseCubemap)
        {
            _shotCam.transform.eulerAngles = new Vector3(_shotCam.transform.eulerAngles.x, _shotCam.transform.eulerAngles.y + angle, _shotCam.transform.eulerAngles.z);
        }
        else
        {
            // Takes an absolute heading, the target yaw plus the accumulated offset.
            IV360Controller.Set360CameraPos(_shotCam, IVGameData.TargetDirection + IVGameData.RotateDirection);
        }

        _isRotatable = true;
        IVGameEvent.RaiseEvent(IVGameEventEnum.TargetRotated);
    }
    #endregion

    protected override IEnumerator InitializeScene()
    {
        IVGameData.BallStartPosition = IVGameData.CurrentPlayer.stopBallPos;
        IVGameData.TargetPosition = IVGameData.CurrentPlayer.targetPos;
        Debug.Log($"BallStartPosition({IVGameData.BallStartPosition}), TargetPosition({IVGameData.TargetPosition})");

        IVGameData.TargetDirection = Mathf.RoundToInt(Quaternion.LookRotation(IVGameData.TargetPosition - IVGameData.BallStartPosition, Vector3.up).eulerAngles.y);
        IVGameData.RotateDirection = 0;

        if (IVGameData.CurrentPlayer.nextShotUseCubemap)
        {
            // Camera at 1.7 units above the ball, turned toward the target and then levelled to
            // yaw only.
            _shotCam.transform.position = IVGameData.BallStartPosition + Vector3.up * 1.7f;
            _shotCam.transform.LookAt(IVGameData.CurrentPlayer.targetPos);
            _shotCam.transform.localEulerAngles = new Vector3(0, _shotCam.transform.localEulerAngles.y, 0);
        }
        else
        {
            IV360Controller.Set360CameraPos(_shotCam, IVGameData.TargetDirection);
        }

        IVGameData.CurrentPlayer.ball.transform.position = IVGameData.CurrentPlayer.stopBallPos;

        // Blocks until the 3D asset controller reports it is set, so rotation and the
        // InitializedScene event come only after that.
        yield return new WaitUntil(() => {
            return _asset3DController.CheckSetDone();
        });

        _isRotatable = true;

        yield return null;

        IVGameEvent.RaiseEvent(IVGameEventEnum.InitializedScene);
    }

    protected override void OnShot()
    {
        _isRotatable = false;
    }

    protected override void SetupNextShot()
    {
        Vector3 point = IVGameData.CurrentPlayer.stopBallPos;
        IVFieldChecker.GetFieldMask(point, (height) =>
        {
            point.y = height + IVGlobalConstants.IV_BALL_RADIUS;
        });

        IVGameData.CurrentPlayer.stopBallPos = point;
        // Example: off the green at 12 units from it gives true (12 > 7.5); at 5 units gives
        // false.
        IVGameData.CurrentPlayer.nextShotUseCubemap = !IVUtil.CheckOnGreen(IVGameData.CurrentPlayer.BallFieldInfo.MaskType) && _asset3DController.GetDistanceGreenTo(IVGameData.CurrentPlayer.stopBallPos) > GREEN_DISTANCE;
    }

    #region Replay
    protected override IEnumerator ReplayCoroutine()
    {
        yield return null;

        Vector3 dir = (IVGameData.HolecupPosition - _holeAssetController.FrontTee.position).normalized;
        // Uses the same point as the 2D DGC camera, 3 units past the cup along the tee-to-cup
        // line, then lifts it to 1.7 units above the ground height there.
        Vector3 startPosition = IVGameData.HolecupPosition + (dir * 3);
        IVUtil.GetFieldHeight(startPosition, out float startY);
        startPosition.y = startY + 1.7f;

        _shotCam.transform.position = startPosition;
        _shotCam.transform.LookAt(IVGameData.BallStartPosition);

        yield return StartCoroutine(base.ReplayCoroutine());
    }
    #endregion
}
