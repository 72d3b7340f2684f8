/*
 * Shows which ground the ball lies on, the green speed while putting, and a penalty badge for
 * bunker or rough lies. On scene initialization it reads the field under the ball's start position
 * and shows the panel. After a shot in a game scene, LateUpdate follows the ball's field info
 * every frame until the ball stops. Both paths draw through UpdateLayer, which activates one image
 * and one name, or only a name for hazard, water or out of bounds.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;

public class IVFieldLayerUI : MonoBehaviour
{
    [SerializeField]
    private GameObject[] _layerImages;

    [SerializeField]
    private GameObject[] _layerNames;

    // 0:Normal, 1:-20, 2:-40
    [SerializeField]
    private GameObject[] _panelty;

    [SerializeField]
    private TMP_Text _greenSpeedText;

    public Button _menu;

    private IVFieldChecker.MaskType _currentField = IVFieldChecker.MaskType.MT_WATER;
    /// <summary>
    /// True only between a shot and the ball stopping; it gates the per-frame field tracking in
    /// LateUpdate.
    /// </summary>
    private bool _needUpdate = false;
    private IVGameSettingOptionViewer _optionViewr;


    private void Awake()
    {
        IVGameSettingManager.AddListener(IVGameSettingEnum.GreenSpeed, OnGreenSpeedChanged);
        IVGameEvent.AddListener(IVGameEventEnum.InitializedScene, OnInitiailzedScene);
        IVGameEvent.AddListener(IVGameEventEnum.Shot, OnShot);
        IVGameEvent.AddListener(IVGameEventEnum.BallStop, OnBallStop);
        IVGameEvent.AddListener(IVGameEventEnum.GameEnd, Hide);

        _optionViewr = IVGameSettingOptionViewerFactory.GetViewer(IVGameSettingEnum.GreenSpeed);
    }

    private void OnDestroy()
    {
        IVGameSettingManager.RemoveListener(IVGameSettingEnum.GreenSpeed, OnGreenSpeedChanged);
        IVGameEvent.RemoveListener(IVGameEventEnum.InitializedScene, OnInitiailzedScene);
        IVGameEvent.RemoveListener(IVGameEventEnum.Shot, OnShot);
        IVGameEvent.RemoveListener(IVGameEventEnum.BallStop, OnBallStop);
        IVGameEvent.RemoveListener(IVGameEventEnum.GameEnd, Hide);
    }

    private void Start()
    {
        OnGreenSpeedChanged(IVGameSettingManager.GetGameSettingFromGameSettingEnum(IVGameSettingEnum.GreenSpeed));
    }

    private void OnInitiailzedScene()
    {
        Show();
        _currentField = (IVFieldChecker.MaskType)IVFieldChecker.GetFieldMask(IVGameData.BallStartPosition);

        // Driving range scenes always show the tee layer, whatever lies under the start position.
        if (IVSceneController.CurrentScene == IVSceneEnum.DRIVINGRANGES_SCENE ||
          IVSceneController.CurrentScene == IVSceneEnum.DRIVINGRANGES3D_SCENE)
        {
            _currentField = IVFieldChecker.MaskType.MT_TEE;
        }

        UpdateLayer();

        _greenSpeedText.gameObject.SetActive(IVGameData.CurrentPlayer.isPutt);

        for (int i = 0; i < _panelty.Length; i++)
        {
            _panelty[i].SetActive(false);
        }

        // Penalty badges appear only for non-tee shots in game scenes from bunker, rough or heavy
        // rough. The field speed picks the badge: -40 or lower shows index 2, above -40 down to
        // -20 shows index 1, anything higher index 0; a speed of -30 shows index 1.
        if (IVGameData.CurrentPlayer.isTeeShot == false && IVSceneController.IsAnyGameScene)
        {
            if (_currentField == IVFieldChecker.MaskType.MT_BUNKER ||
                _currentField == IVFieldChecker.MaskType.MT_ROUGH ||
                _currentField == IVFieldChecker.MaskType.MT_ROUGH_HEAVY)
            {
                float speed = IVFieldChecker.FieldDependentSpeed((int)_currentField);

                if (speed <= -40f)
                {
                    _panelty[2].SetActive(true);
                }
                else if (speed <= -20f)
                {
                    _panelty[1].SetActive(true);
                }
                else
                {
                    _panelty[0].SetActive(true);
                }
            }
        }
    }

    private void LateUpdate()
    {
        if (!IVSceneController.IsAnyGameScene)
        {
            return;
        }

        if (!_needUpdate)
        {
            return;
        }

        if (IVGameData.CurrentPlayer == null)
        {
            return;
        }

        // An out-of-bounds ball counts as OB unless the field is already a hazard, which then
        // keeps the hazard layer; otherwise a hazard flag wins over the raw mask type.
        if (_currentField == IVFieldChecker.MaskType.MT_HAZARD && IVGameData.CurrentPlayer.BallFieldInfo.IsOB)
        {
            _currentField = IVFieldChecker.MaskType.MT_HAZARD;
        }
        else if (IVGameData.CurrentPlayer.BallFieldInfo.IsOB)
        {
            _currentField = IVFieldChecker.MaskType.MT_OB;
        }
        else if (IVGameData.CurrentPlayer.BallFieldInfo.IsHazard)
        {
            _currentField = IVFieldChecker.MaskType.MT_HAZARD;
        }
        else
        {
            _currentField = IVGameData.CurrentPlayer.BallFieldInfo.MaskType;
        }

        UpdateLayer();
    }

    private void UpdateLayer()
    {
        for (int i = 0; i < _layerImages.Length; i++)
        {
            _layerImages[i].SetActive(false);
        }

        for (int i = 0; i < _layerNames.Length; i++)
        {
            _layerNames[i].SetActive(false);
        }

        // Relies on the enum order: every value up to MT_GREEN indexes both arrays directly, so
        // each array needs one entry per such value. Hazard and water share name slot 8 and out of
        // bounds uses slot 9, so _layerNames needs at least ten entries; any other mask type
        // leaves everything hidden.
        if (_currentField <= IVFieldChecker.MaskType.MT_GREEN)
        {
            _layerImages[(int)_currentField].SetActive(true);
            _layerNames[(int)_currentField].SetActive(true);
        }
        else if (_currentField == IVFieldChecker.MaskType.MT_HAZARD ||
                 _currentField == IVFieldChecker.MaskType.MT_WATER)
        {
            _layerNames[8].SetActive(true);
        }
        else if (_currentField == IVFieldChecker.MaskType.MT_OB)
        {
            _layerNames[9].SetActive(true);
        }
    }

    /// <summary>
    /// Clears the putt and penalty info as soon as the ball is hit. Outside game scenes the whole
    /// panel hides instead of tracking the ball.
    /// </summary>
    private void OnShot()
    {
        _greenSpeedText.gameObject.SetActive(false);
        for (int i = 0; i < _panelty.Length; i++)
        {
            _panelty[i].SetActive(false);
        }

        if (!IVSceneController.IsAnyGameScene)
        {
            Hide();
            return;
        }

        _needUpdate = true;
    }

    private void OnBallStop()
    {
        _needUpdate = false;
    }

    public void Hide()
    {
        gameObject.SetActive(false);
    }

    public void Show()
    {
        gameObject.SetActive(true);
    }

    /// <summary>
    /// Runs from Start with the current setting and again on each change, turning the setting value
    /// into display text through the green speed viewer.
    /// </summary>
    private void OnGreenSpeedChanged(object greenSpeed)
    {
        _greenSpeedText.text = _optionViewr.GetOptionValue(greenSpeed);
        _greenSpeedText.color = Color.white;
    }
}
