/*
 * Shows a spinning marker that follows the ball on screen during a shot. A shot that is not a putt
 * shows it and sets a signed spin speed from the shot's side spin and spin axis. Each LateUpdate
 * rotates the marker, places it over the ball's screen position, and swaps to an alternative
 * sprite while the ball is not visible. Landing results from the current ball either hide it or
 * blink it off briefly, scene initialization hides it, and a player change switches the tracked
 * ball.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class IVAuraUI : MonoBehaviour
{
    [SerializeField] private RectTransform _rectTransform;
    [SerializeField] private Sprite _unvisibleSprite;

    private Image _image;
    private Sprite _originSprite;
    private GameObject _ball;
    private IVBallController _ballController;
    private Rigidbody _rb;
    
    private Coroutine onHitCoroutine = null;

    private float sideSpin = 0;
    private float spinAxis = 0;
    private float direction;
    private float speed;

    private RectTransform _parentRectTransform = null;

    private void Awake()
    {
        // Falls back to components on this object when the serialized reference is empty.
        if(_rectTransform == false)
            _rectTransform = GetComponent<RectTransform>();

        if (_image == false)
            _image = GetComponent<Image>();

        _parentRectTransform = transform.parent.GetComponent<RectTransform>();
        _originSprite = _image.sprite;
        IVGameEvent.AddListener(IVGameEventEnum.SetPlayer, OnChangePlayer);
        IVGameEvent.AddListener(IVGameEventEnum.Shot, OnShot);
        IVGameEvent.AddListener(IVGameEventEnum.InitializedScene, Hide);
    }

    /// <summary>
    /// Deactivating the object stops a running blink coroutine, which can leave the image disabled;
    /// enabling restores it.
    /// </summary>
    private void OnEnable()
	{
        if(_image.enabled == false)
            _image.enabled = true;
	}

    private void OnDestroy()
    {
        IVGameEvent.RemoveListener(IVGameEventEnum.SetPlayer, OnChangePlayer);
        IVGameEvent.RemoveListener(IVGameEventEnum.Shot, OnShot);
        IVGameEvent.RemoveListener(IVGameEventEnum.InitializedScene, Hide);
    }

    private void LateUpdate()
    {
        if (gameObject.activeInHierarchy == false)
            return;

        if (Camera.main == null)
            return;

        if (_ball == null)
            return;

        var cam = Camera.main;

        // Needs _rb from SetupBall. The rotation sign flips while the ball's velocity points back
        // toward the camera.
        float dir = Vector3.Dot(cam.transform.forward, _rb.velocity) < 0 ? -1 : 1;
        transform.Rotate(0, 0, speed * dir * Time.deltaTime);

        var out_uiPos =  Extension.IVConvertCoord(cam, _ball.transform.position, _parentRectTransform.rect);
        _rectTransform.anchoredPosition = out_uiPos;

        _image.sprite = _ballController.Visible ? _originSprite : _unvisibleSprite;
    }

    void BallLandingOnTargetEvent(GameObject ball, RaycastHit otherHitResult)
    {

        int fieldMask = IVFieldChecker.GetMaskFromRaycastHit(otherHitResult);

        // Masks 0 through 8 hide the marker. Any other mask except 10 blanks the image for half a
        // second, but only while the marker is active.
        if (0 <= fieldMask && fieldMask <= 8)
        {
            Hide();
        }
        else
        {
            if (onHitCoroutine == null && this.gameObject.activeInHierarchy && fieldMask != 10)
                StartCoroutine(OnHitCouroutine());
        }
    }

    private void OnChangePlayer()
    {
        SetupBall(IVGameData.CurrentPlayer.ball);
    }

    IEnumerator OnHitCouroutine()
    {
        _image.enabled = false;
        yield return IVYieldInstructionCache.WaitForSeconds(0.5f);
        _image.enabled = true;
    }

    private void OnShot()
    {
        if (IVGameData.ShotData.IsPutt == false)
        {
            this.Show();

            // Invalid spin values count as zero. Example: side spin -1500 with spin axis -3 gives
            // 300 turned negative, so -300 degrees per second before LateUpdate applies the camera
            // sign.
            sideSpin = IVGameData.ShotData.IsValidSideSpin ? IVGameData.ShotData.SideSpin : 0f;
            spinAxis = IVGameData.ShotData.IsValidSpinAxis ? IVGameData.ShotData.SpinAxis : 0;

            direction = spinAxis >= 0 ? 1 : -1;
            speed = Mathf.Abs(sideSpin) / 5f;
            speed *= direction;  
        }
        else
            this.Hide();
    }
    public void SetupBall(GameObject ball)
    {
        // Detaches from the previous ball first, so an old ball's landings stop reaching this
        // marker; a null ball only detaches and keeps the old references.
        if (_ball != null)
        {
            _ball.GetComponent<IVShot>().BallLandedOnTargetEvent.RemoveListener(BallLandingOnTargetEvent);
        }

        if (ball == null)
            return;

        _ball = ball;
        _rb = _ball.GetComponent<Rigidbody>();
        _ballController = _ball.GetComponent<IVBallController>();
        _ball.GetComponent<IVShot>().BallLandedOnTargetEvent.AddListener(BallLandingOnTargetEvent);
    }

    public void Hide()
	{
        this.gameObject.SetActive(false);
    }

    public void Show()
	{
        this.gameObject.SetActive(true);
    }
}
