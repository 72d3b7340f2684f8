/*
 * Shows or hides a tee under the ball and places the ball and the ready-ball marker either on the
 * tee or at ground level, depending on whether the current player is teeing off with a driver. On
 * scene initialization it records the start position and begins listening for club changes. Hole
 * changes, mulligans and shots stop that listening and clear the set flag, so the tee is adjusted
 * again only after the next initialization. The chosen ball position is written back to
 * IVGameData.BallStartPosition.
 */
using UnityEngine;

public class IVTeeCupController : MonoBehaviour
{
    #region SEIALIZE_FIELDS

    [SerializeField] private IVReadyBall _readyBall;

    #endregion

    private MeshRenderer _meshRen;
    private Vector3 _ballPosOnTee = Vector3.zero;
    private Vector3 _ballPosLanded = Vector3.zero;
    private bool _isSetted = false;
    private GameObject _ball;
    private IVPlayerInfoSO _currentPlayer;

    private void Awake()
    {
        _meshRen = GetComponent<MeshRenderer>();

        IVGameEvent.AddListener(IVGameEventEnum.InitializedScene, OnInitailizedScene);
        IVGameEvent.AddListener(IVGameEventEnum.ChangeHole, OnShot);
        IVGameEvent.AddListener(IVGameEventEnum.Mulligan, OnShot);
        IVGameEvent.AddListener(IVGameEventEnum.Shot, OnShot);
    }

    private void OnDestroy()
    {
        IVGameEvent.RemoveListener(IVGameEventEnum.InitializedScene, OnInitailizedScene);
        IVGameEvent.RemoveListener(IVGameEventEnum.ChangeHole, OnShot);
        IVGameEvent.RemoveListener(IVGameEventEnum.Mulligan, OnShot);
        IVGameEvent.RemoveListener(IVGameEventEnum.Shot, OnShot);
        // ClubChanged is added only during initialization, so it is removed here as well in case
        // no shot removed it.
        IVGameEvent.RemoveListener(IVGameEventEnum.ClubChanged, OnClubChanged);
    }

    private void OnInitailizedScene()
    {
        _currentPlayer = IVGameData.CurrentPlayer;
        _ball = _currentPlayer.ball;
        IVGameEvent.AddListener(IVGameEventEnum.ClubChanged, OnClubChanged);
        // Calls the handler once directly so the tee reflects the current club before any change
        // event arrives.
        OnClubChanged();
        SetTeePosition(IVGameData.BallStartPosition);
        SetTeeCup();
    }


    private void OnShot()
    {
        IVGameEvent.RemoveListener(IVGameEventEnum.ClubChanged, OnClubChanged);
        _isSetted = false;
    }

    private void OnClubChanged()
    {
        SetTeeCup();
    }

    private void SetTeePosition(Vector3 ballPos)
    {
        _ballPosLanded = ballPos;
        // The ball rests 1.15 ball radii above the landing point, and the tee mesh sits a quarter
        // radius below it.
        _ballPosOnTee = ballPos + Vector3.up * IVGlobalConstants.IV_BALL_RADIUS * 1.15f;
        gameObject.transform.position = ballPos - Vector3.up * (IVGlobalConstants.IV_BALL_RADIUS / 4);
        _isSetted = true;
    }

    private void SetTeeCup()
    {
        // Skips the update until initialization has set both the player and the tee position.
        if (_currentPlayer == null || !_isSetted)
        {
            return;
        }

        // Hides the tee for non-tee shots and leaves the ball where it is.
        if (!_currentPlayer.isTeeShot)
        {
            _meshRen.enabled = false;
            return;
        }

        if (IVGameData.CurrentPlayer.currentClub.type == IVClubTypeEnum.Driver)
        {
            _ball.transform.position = _ballPosOnTee;
            _readyBall.transform.position = _ballPosOnTee;
            _meshRen.enabled = true;
        }
        else
        {
            _meshRen.enabled = false;
            _ball.transform.position = _ballPosLanded;
            _readyBall.transform.position = _ballPosLanded;
        }

        IVGameData.BallStartPosition = _ball.transform.position;
    }
}
