/*
 * Runs an in-game debug panel that slides in from the left edge, shows live game, shot and
 * performance data, and offers test actions such as firing shots, moving the ball, ending the hole
 * and changing the shot count. Awake ties five ShotDataInput rows to the shared shot data and
 * subscribes to game events; those events show the panel after scene load, hide it on a shot, and
 * move it between two canvases. Update reads hotkeys and LateUpdate copies IVGameData into the
 * text fields. Every move of the panel goes through Show or Hide, which share one slide coroutine.
 * ShotDataInput keeps a slider and a text field in step with one shot value without echoing its
 * own edits back.
 */
#define IV_DEBUG_ON // Debuger 기능 활성화
using System.Collections; 
using System.Collections.Generic;
using TMPro;
using UnityEngine; 
using UnityEngine.UI;

public class IVDebugger : MonoBehaviour
{ 
    /// <summary>
    /// Fires shots for the S hotkey, the presets and RandomShot; Awake adds one to this object if
    /// none is assigned in the Inspector.
    /// </summary>
    public IVShotGenerator shotGenerator;

    [Space] 
    public Image _toggleButtonArrowImage;
    
    [Space] 
    public ShotDataInput speed;
    public ShotDataInput angle;
    public ShotDataInput direction;
    public ShotDataInput spinRate;
    public ShotDataInput spinAxis;

    [Space] 
    public TMP_InputField goToInputFieldX;
    
    
    public TMP_InputField goToInputFieldY;    
    
    public TMP_InputField goToInputFieldZ;
    public TMP_InputField randomShotInputField;
    

    [Space] 
    public TMP_Text playerText;
    public TMP_Text playerShotCountText;    
    public TMP_Text ballPositionText;    
    
    public TMP_InputField windSpeedInputField;
    public TMP_InputField windDirectionInputField;
    
    public TMP_Text targetPositionText;    
    public TMP_Text holecupPositionText;  
    
    public TMP_Text rotationText;
    public TMP_Text maskTypeText;
    public TMP_Text obText;    
    public TMP_Text hazardText;
    
    [Space] 
    public TMP_Text hgStautsText;    
    public TMP_Text readyStatusText;
    
    [Space] 
    public TMP_Text resolutionText;
    public TMP_Text fpsText;
    public TMP_Text CPUTimeText;
    public TMP_Text GPUTimeText;

    public TMP_Text gcMemoryText;
    public TMP_Text unityMemoryText;
    public TMP_Text totalMemoryText;
    
    public IVDebugLogger debugLogger;
    [Space]
    public GameObject[] gameOnly;
    /// <summary>
    /// Disabled in Start while _isDevelopBuildMode is false.
    /// </summary>
    public GameObject[] developBuildOnly;
    /// <summary>
    /// Always disabled in Start.
    /// </summary>
    public GameObject[] mobileOnly;

    
    [Space(10)]
    public TMP_Text shotResultStartPositionText;
    public TMP_Text shotResultTargetPositionText;
    public TMP_Text shotResultApexPositionText;
    public TMP_Text shotResultCarryPositionText;
    public TMP_Text shotResultStopPositionText;
    public TMP_Text shotResultSideErrorText;

    [Space(10)]
    public TMP_Text shotSimulatedStartPositionText;
    public TMP_Text shotSimulatedTargetPositionText;
    public TMP_Text shotSimulatedApexPositionText;
    public TMP_Text shotSimulatedCarryPositionText;
    public TMP_Text shotSimulatedStopPositionText;
    public TMP_Text shotSimulatedSideErrorText;

    
    /// <summary>
    /// The panel's own RectTransform, slid along x by ShowHideCoroutine.
    /// </summary>
    RectTransform _rectTransform;

    /// <summary>
    /// Smoothed frame time in seconds, used for the FPS readout.
    /// </summary>
    private float deltaTime = 0.0f;
    
    /// <summary>
    /// Tracks whether ScoreBoard last opened or closed the scoreboard.
    /// </summary>
    bool _scoreboardMode = false;

    /// <summary>
    /// The running slide, kept so a new Show or Hide can stop it first.
    /// </summary>
    Coroutine _showHideCoroutine = null;
    bool _isDevelopBuildMode = false;

    void Awake()
    {
        if (shotGenerator == null)
        {
            shotGenerator = gameObject.GetOrAddComponent<IVShotGenerator>();
        }
        
        _rectTransform = GetComponent<RectTransform>();
        speed.Init(ShotDataEnum.Speed);
        angle.Init(ShotDataEnum.Angle);
        direction.Init(ShotDataEnum.Direction);
        spinRate.Init(ShotDataEnum.SpinRate);
        spinAxis.Init(ShotDataEnum.SpinAxis);
        // Same values as preset 0 in SetPreset, so the panel starts on the Short preset.
        shotGenerator.SetShotData(65, 13, 0, 2000, 0);

        // Gates the developBuildOnly objects in Start and the CPU/GPU readouts in LateUpdate.
        _isDevelopBuildMode = false;

        // Text that does not parse is ignored; the field keeps the typed text and the wind value
        // stays unchanged.
        windSpeedInputField.onEndEdit.AddListener(value=> { if (float.TryParse(value, out float windSpeed)) { IVGameData.WindSpeed = windSpeed; } });
        windDirectionInputField.onEndEdit.AddListener(value => { if (float.TryParse(value, out float windDirection)) { IVGameData.WindDirection = windDirection; } });

        IVGameEvent.AddListener(IVGameEventEnum.InitializedScene, OnInitailized);
        IVGameEvent.AddListener(IVGameEventEnum.Shot, OnShot);
        IVGameEvent.AddListener(IVGameEventEnum.SwitchDataMode, OnDataMode);
        IVGameEvent.AddListener(IVGameEventEnum.SwitchGraphicMode, OnGraphicMode);
    }

    /// <summary>
    /// Unsubscribes everything Awake and ShotDataInput.Init registered, so the shared event lists
    /// hold no handlers of a destroyed panel.
    /// </summary>
    void OnDestroy()
    {
        speed.Dispose();
        angle.Dispose();
        direction.Dispose();
        spinRate.Dispose();
        spinAxis.Dispose();
        
        IVGameEvent.RemoveListener(IVGameEventEnum.InitializedScene, OnInitailized);
        IVGameEvent.RemoveListener(IVGameEventEnum.Shot, OnShot);
        IVGameEvent.RemoveListener(IVGameEventEnum.SwitchDataMode, OnDataMode);
        IVGameEvent.RemoveListener(IVGameEventEnum.SwitchGraphicMode, OnGraphicMode);
    }

    void Start()
    {
        // Read once at start, so a later change of resolution is not shown.
        resolutionText.text = string.Format("{0}x{1}", Screen.width, Screen.height);

        if(IVSceneController.IsAnyGameScene == false)
        {
            for (int i = 0; i < gameOnly.Length; i++)
            {
                gameOnly[i].SetActive(false);
            }
        }
        
        if (_isDevelopBuildMode == false)
        {
            for (int i = 0; i < developBuildOnly.Length; i++)
            {
                developBuildOnly[i].SetActive(false);
            }
        }

        for (int i = 0; i < mobileOnly.Length; i++)
        {
            mobileOnly[i].SetActive(false);
        }
    }

    void Update()
    {
        // Exponential moving average with weight 0.1: from 0.020 s, a 0.030 s frame gives 0.020 +
        // 0.010 * 0.1 = 0.021 s, so short spikes barely move the FPS readout.
        deltaTime += (Time.deltaTime - this.deltaTime) * 0.1f; 
        
        // Both modifiers must be held while F1 goes down for the panel to toggle.
        if (Input.GetKey(KeyCode.LeftControl) && Input.GetKey(KeyCode.LeftShift) && Input.GetKeyDown(KeyCode.F1))
        {
            Toggle();
        }

        if (Input.GetKeyDown(KeyCode.S))
        {
            shotGenerator.Shot();
        }

        if (Input.GetKeyDown(KeyCode.G))
        {
            Green();
        }

        if (Input.GetKeyDown(KeyCode.N))
        {
            Next();
        }
    }

    /// <summary>
    /// Runs after every Update, so the readouts show this frame's final state.
    /// </summary>
    void LateUpdate()
    {
        if (IVGameData.CurrentPlayer == null)
        {
            // Without a current player only this label changes; every other readout keeps its last
            // value.
            playerText.text = "Null";
            return;
        }
            
        playerText.text = IVGameData.CurrentPlayer.nickname;
        playerShotCountText.text = IVGameData.CurrentPlayer.shotCount.ToString();
        ballPositionText.text = IVGameData.CurrentPlayer.ball.transform.position.ToString();
        
        targetPositionText.text = IVGameData.TargetPosition.ToString();
        holecupPositionText.text = IVGameData.HolecupPosition.ToString();
        
        rotationText.text = IVGameData.RotateDirection.ToString();
        maskTypeText.text = IVGameData.CurrentPlayer.BallFieldInfo.MaskType.ToString();
        obText.text = IVGameData.CurrentPlayer.BallFieldInfo.IsOB ? "TRUE" : "FALSE";
        hazardText.text = IVGameData.CurrentPlayer.BallFieldInfo.IsHazard ? "TRUE" : "FALSE";

        hgStautsText.text = IVHomeGolfManager.Instance.HG_Status.ToString();
        readyStatusText.text = IVGameData.BallReadyData.Status.ToString();
        shotResultStartPositionText.text = IVGameData.ShotResult.StartPosition.ToString();
        shotResultTargetPositionText.text = IVGameData.ShotResult.TargetPosition.ToString();
        shotResultApexPositionText.text = IVGameData.ShotResult.ApexPosition.ToString();
        shotResultCarryPositionText.text = IVGameData.ShotResult.CarryPosition.ToString();
        shotResultStopPositionText.text = IVGameData.ShotResult.StopPosition.ToString();
        shotResultSideErrorText.text = IVGameData.ShotResult.SideError.ToString();
        
        shotSimulatedStartPositionText.text = IVGameData.SimulationResult.StartPosition.ToString();
        shotSimulatedTargetPositionText.text = IVGameData.SimulationResult.TargetPosition.ToString();
        shotSimulatedApexPositionText.text = IVGameData.SimulationResult.ApexPosition.ToString();
        shotSimulatedCarryPositionText.text = IVGameData.SimulationResult.CarryPosition.ToString();
        shotSimulatedStopPositionText.text = IVGameData.SimulationResult.StopPosition.ToString();
        shotSimulatedSideErrorText.text = IVGameData.SimulationResult.SideError.ToString();
        // Memory is sampled every 300 frames and FPS every 60, so the string formatting does not
        // run each frame.
        if (Time.frameCount % 300 == 0)
        {
            // Bytes divided by 1048576 (1024 * 1024) give megabytes.
            gcMemoryText.text = string.Format("{0}MB", System.GC.GetTotalMemory(false) / 1048576f);
            unityMemoryText.text = string.Format("{0}MB", UnityEngine.Profiling.Profiler.GetTotalAllocatedMemoryLong() / 1048576f);
            totalMemoryText.text = string.Format("{0}MB", UnityEngine.Profiling.Profiler.GetTotalReservedMemoryLong() / 1048576f);
        }

        if (Time.frameCount % 60 == 0)
        {
            // Inverse of the smoothed frame time: 0.021 s shows about 47.6.
            fpsText.text = string.Format("{0}", (1f / deltaTime));
            if (_isDevelopBuildMode == true)
            {
                // The 00.0 format pads to two integer digits with one decimal, so 12.34 shows as
                // 12.3.
                CPUTimeText.text = string.Format("{0:00.0}m/s", debugLogger.CPUTime);
                GPUTimeText.text = string.Format("{0:00.0}m/s", debugLogger.GPUTime);
            }
        }
    }
    
    /// <summary>
    /// Preset numbers outside 0 to 7 match no case and leave the shot data unchanged.
    /// </summary>
    public void SetPreset(int preset)
    {
        switch (preset)
        {
            case 0: // Short
                shotGenerator.SetShotData(65, 13, 0, 2000, 0);
                break;
            case 1: // Lob
                shotGenerator.SetShotData(58, 15, 0, 2500, 0);
                break;
            case 2: //Wedge
                shotGenerator.SetShotData(54, 17, 0, 3500, 0);
                break;
            case 3: // #9
                shotGenerator.SetShotData(50, 19, 0, 4500, 0);
                break;
            case 4: // #8
                shotGenerator.SetShotData(46, 21, 0, 6000, 0);
                break;
            case 5: // #7
                shotGenerator.SetShotData(42, 23, 0, 8000, 0);
                break;
            case 6: //Driver
                shotGenerator.SetShotData(38, 25, 0, 10000, 0);
                break;
            case 7: //Putter
                shotGenerator.SetShotData(3, 0, 0, 0, 0);
                break;
        }

    }

    /// <summary>
    /// The 2D y goes into the Z field; the Y field is left as it is.
    /// </summary>
    public void SetGoTO(Vector2 pos)
    {
        goToInputFieldX.text = pos.x.ToString();
        goToInputFieldZ.text = pos.y.ToString();
    }

    void OnInitailized()
    {
        // 골프장 데이터 로딩 후에 디버그 창을 보여줍니다.
        Show();
        // N1 gives one decimal place, so 3.456 shows as 3.5.
        windSpeedInputField.text = IVGameData.WindSpeed.ToString("N1");
        windDirectionInputField.text = IVGameData.WindDirection.ToString("N1");
    }

    void OnShot()
    {
        Hide();
    }

    /// <summary>
    /// Moves the panel onto the main canvas; FindObjectOfType with true also finds an inactive
    /// canvas.
    /// </summary>
    void OnGraphicMode()
    {
        var canvas = FindObjectOfType<IVMainCanvas>(true);
        var parent = canvas.transform;
        // SetParent keeps the world transform by default, which alters local scale and position,
        // so both are reset right after.
        transform.SetParent(parent);
        transform.localScale = Vector3.one;
        transform.localPosition = new Vector3(-400, 0, 0);
        Hide(); 
    }

    /// <summary>
    /// Same as OnGraphicMode but onto the camera canvas.
    /// </summary>
    void OnDataMode()
    {
        var canvas = FindObjectOfType<IVCameraCanvas>(true);
        var parent = canvas.transform;
        transform.SetParent(parent);
        transform.localScale = Vector3.one;
        transform.localPosition = new Vector3(-400, 0, 0);

        Hide();
    }
    
    /// <summary>
    /// A localScale other than one means Hide ran last, so the panel opens; otherwise it closes.
    /// </summary>
    public void Toggle()
    {
        if (_toggleButtonArrowImage.transform.localScale != Vector3.one)
        {
            Show();
        }
        else
        {
            Hide();
        }
    }

    public void Show()
    {
        // Coroutines cannot start on an inactive object, so an inactive panel neither moves nor
        // changes its arrow.
        if (gameObject.activeInHierarchy == false)
        {
            return;
        }

        if (_showHideCoroutine != null)
        {
            // Stops a slide still running so two coroutines never drive anchoredPosition at once.
            StopCoroutine(_showHideCoroutine);
        }

        _showHideCoroutine = StartCoroutine(ShowHideCoroutine(true));
        _toggleButtonArrowImage.transform.localScale = Vector3.one;
    }

    public void Hide()
    {
        if (gameObject.activeInHierarchy == false)
        {
            return;
        }
        
        if (_showHideCoroutine != null)
        {
            StopCoroutine(_showHideCoroutine);
        }

        _showHideCoroutine = StartCoroutine(ShowHideCoroutine(false));
        _toggleButtonArrowImage.transform.localScale = new Vector3(-1, 1, 1);
    }

    /// <summary>
    /// Places the ball at a random spot near the hole cup on green or apron, as a putting test.
    /// </summary>
    public void Green()
    {
        Hide();
        var holeCupPosition = IVGameData.HolecupPosition;

        Vector3 ballPos = Vector3.zero;
        int mask;
        float distanceToHolecup = 0f;
        bool found = false;
        for (int attempt = 0; attempt < 1000; attempt++)
        {
            // Each try picks a point in a 20 by 20 square centred on the hole cup.
            var xOffset = Random.Range(-10f, 10f);
            var zOffset = Random.Range(-10f, 10f);
            
            ballPos = new Vector3(holeCupPosition.x + xOffset, holeCupPosition.y, holeCupPosition.z + zOffset);


            // The callback writes the ground height plus 0.215 into the captured ballPos, so the
            // distance below is measured from the raised point, y included.
            mask = IVFieldChecker.GetFieldMask(ballPos, height =>
            {
                ballPos.y = height + 0.215f;
            });
            
            distanceToHolecup = Vector3.Distance(ballPos, holeCupPosition);
            
            // A point needs a green or apron mask and must lie more than 1.2 units from the cup.
            if ((mask == (int)IVFieldChecker.MaskType.MT_GREEN || mask == (int)IVFieldChecker.MaskType.MT_APRON) && distanceToHolecup > 1.2f)
            {
                found = true;
                break;
            }
        }

        if (found == false)
        {
            // After 1000 failed tries the ball stays put, though the panel has already been
            // hidden.
            return;
        }

        StartCoroutine(GoToCoroutine(ballPos));
    }

    /// <summary>
    /// Ends the hole for everyone still playing, then raises the same BallStop then ShotDone pair a
    /// stopped ball would.
    /// </summary>
    public void Next()
    {
        var playerController = FindObjectOfType<IVPlayerController>();
        List<IVPlayerInfoSO>     playerInfos; 
        if (playerController == null)
        {
            return;
        }
        else
        {
            playerInfos = playerController.playerInfo;
        }

        if (playerInfos == null)
        {
            return;
        }
        Hide();

        for (int i = 0; i < playerInfos.Count; i++)
        {
            if(playerInfos[i].isPlaying == true)
            {
                playerInfos[i].holeEnd = true;
            }
        }

        IVGameEvent.RaiseEvent(IVGameEventEnum.BallStop);
        IVGameEvent.RaiseEvent(IVGameEventEnum.ShotDone);
    }

    /// <summary>
    /// Each call flips between showing the scoreboard on the camera canvas and hiding it on the
    /// main canvas; the Find calls include inactive objects so a hidden scoreboard can be reopened.
    /// </summary>
    public void ScoreBoard()
    {
        if (!_scoreboardMode)
        {
            _scoreboardMode = true;
            FindAnyObjectByType<IVScoreBoard>(FindObjectsInactive.Include).gameObject.SetActive(true);
            IVGameEvent.RaiseEvent(IVGameEventEnum.ModalPopupOpend);
            OnDataMode();
        }
        else
        {
            _scoreboardMode = false;
            FindAnyObjectByType<IVScoreBoard>(FindObjectsInactive.Include).gameObject.SetActive(false);
            IVGameEvent.RaiseEvent(IVGameEventEnum.ModalPopupClosed); 
            OnGraphicMode();
        }
    }

    public void GameEnd()
    {
        IVGameEvent.RaiseEvent(IVGameEventEnum.GameEnd);
        Hide();
    }

    /// <summary>
    /// Any parse failure lands in the empty catch, so a bad field makes this do nothing.
    /// </summary>
    public void GoTo()
    {
        try
        {
            var posX = float.Parse(goToInputFieldX.text);
            var posY = float.Parse(goToInputFieldY.text);
            var posZ = float.Parse(goToInputFieldZ.text);
            // RayHeight is added to the typed Y before the field checks and the move.
            var ballPos = new Vector3(posX, posY + IVGlobalConstants.RayHeight, posZ);
            if(IVFieldChecker.IsOB(ballPos) || IVFieldChecker.IsHazard(ballPos))
            {
                return;
            }
            // Mask 14 is refused like OB and hazard, and the panel stays open.
            if(IVFieldChecker.GetFieldMask(ballPos) == 14)
            {
                return;
            }
            Hide();
            StartCoroutine(GoToCoroutine(ballPos));

        } catch
        {

        }
        
    }
    
    /// <summary>
    /// Non-numeric text is swallowed by the catch; a count of zero or less starts a coroutine that
    /// fires no shot.
    /// </summary>
    public void RandomShot()
    {
        try
        {
            var count = int.Parse(randomShotInputField.text);
            StartCoroutine(RandomShotCoroutine(count));
        }
        catch
        {
            
        }
    }

    /// <summary>
    /// Reads the private static field renderer of IVFieldChecker through reflection and flips its
    /// enabled flag; a null or non-Renderer value changes nothing.
    /// </summary>
    public void DrawOnemesh()
    {
        var value = typeof(IVFieldChecker).GetField("renderer", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).GetValue(null);
        if (value is Renderer renderer)
        {
            renderer.enabled = !renderer.enabled;
            return;
        }
    }

    /// <summary>
    /// Adds add to the shot count and clamps it to 0 through par * 2 - 1: on a par 4, a count of 9
    /// becomes 7 and -1 becomes 0.
    /// </summary>
    public void ShotCount(int add)
    {
        if (IVGameData.CurrentPlayer == null)
        {
            return;
        }

        IVGameData.CurrentPlayer.shotCount += add;
        if (IVGameData.CurrentPlayer.shotCount < 0)
        {
            IVGameData.CurrentPlayer.shotCount = 0;
        }
        else if (IVGameData.CurrentPlayer.shotCount >= IVGolfCourseManager.Instance.CurrentHolePar * 2)
        {
            IVGameData.CurrentPlayer.shotCount = IVGolfCourseManager.Instance.CurrentHolePar * 2 -1;
        }
    }

    /// <summary>
    /// With a player controller it calls UseMulligan; without one it raises the Mulligan event. In
    /// both cases the current player's mulligan count goes up by one.
    /// </summary>
    public void Undo()
    {
        var playerController = FindObjectOfType<IVPlayerController>();
        if (playerController == null)
        {
            IVGameEvent.RaiseEvent(IVGameEventEnum.Mulligan);
        }
        else
        {
            playerController.UseMulligan();
        }
        Hide();
        IVGameData.CurrentPlayer.mulligan++;
    }

    public void ClearPlayerPrefab()
    {
        // Deletes every PlayerPrefs key, not only those of this panel.
        PlayerPrefs.DeleteAll();
    }
    public void GenerateShotLogs()
    {
        Hide();
        FindObjectOfType<IVShotLogger>().MakeTestShotLogs();
        Debug.Log("Generating shot logs done.");
    }

    IEnumerator ShowHideCoroutine(bool isShow)
    {
        // Shown is anchored x = 0; hidden is one panel width to the left, so the panel sits just
        // off its left edge.
        var target = isShow ? Vector2.zero : new Vector2(-_rectTransform.rect.width, 0);

        var currentVelocity = Vector2.zero;
        // SmoothDamp with 0.2 s smoothing slows as it nears the target, so the loop ends within
        // 0.1 units and the last line snaps to the exact spot.
        while (Mathf.Abs(_rectTransform.anchoredPosition.x - target.x) >= 0.1f)
        {
            _rectTransform.anchoredPosition = Vector2.SmoothDamp(_rectTransform.anchoredPosition, target, ref currentVelocity, 0.2f);
            yield return null;
        }

        _rectTransform.anchoredPosition = target;
    }

    /// <summary>
    /// Moves the current player's ball, records it as the stop position with the hole cup as
    /// target, and marks the player as playing and past the tee.
    /// </summary>
    IEnumerator GoToCoroutine(Vector3 ballPos)
    {
        IVGameData.CurrentPlayer.ball.gameObject.SetActive(true);
        IVGameData.CurrentPlayer.ball.transform.position = ballPos;
        IVGameData.CurrentPlayer.stopBallPos = ballPos;
        IVGameData.ShotResult.StopPosition = ballPos;
        IVGameData.CurrentPlayer.targetPos = IVGameData.HolecupPosition;
        IVGameData.CurrentPlayer.isTeeShot = false;
        IVGameData.CurrentPlayer.isPlaying = true;
        // Two physics steps run with the ball at its new place before BallStop and ShotDone go
        // out.
        yield return IVYieldInstructionCache.WaitForFixedUpdate;
        yield return IVYieldInstructionCache.WaitForFixedUpdate;
        IVGameEvent.RaiseEvent(IVGameEventEnum.BallStop);
        IVGameEvent.RaiseEvent(IVGameEventEnum.ShotDone);
    }

    /// <summary>
    /// Each shot is followed by 1 s, then a wait until the generator reports ShotReady, then 1 s
    /// more before the next.
    /// </summary>
    IEnumerator RandomShotCoroutine(int count)
    {
        for (int i = 0; i < count; i++)
        {
            shotGenerator.RandomShot();
            yield return IVYieldInstructionCache.WaitForSeconds(1.0f);
            yield return new WaitUntil(()=>shotGenerator.ShotReady);
            yield return IVYieldInstructionCache.WaitForSeconds(1.0f);
        }
    }
}

[System.Serializable]
public class ShotDataInput
{
    /// <summary>
    /// The slider only shows values within its range; the text field shows all values.
    /// </summary>
    public Slider slider;
    public TMP_InputField input;
    /// <summary>
    /// Enabled while the shared shot data reports this value as invalid.
    /// </summary>
    public Image isUnvalid;

    public float value;
    /// <summary>
    /// These two flags mark a change made here, so OnValueChanged does not write the value back
    /// into the control that just set it.
    /// </summary>
    bool _changedFromSlider;
    bool _changedFromInputField;

    ShotDataEnum shotDataEnum;

    /// <summary>
    /// Must run once before use; Dispose removes the shot data and event listeners added here, but
    /// not the slider and field listeners.
    /// </summary>
    public void Init(ShotDataEnum shotDataEnum)
    {
        this.shotDataEnum = shotDataEnum;
        IVGameData.ShotData.AddListener(shotDataEnum, OnValueChanged);
        IVGameEvent.AddListener(IVGameEventEnum.Shot, OnShot);
        IVGameEvent.AddListener(IVGameEventEnum.InitializedScene, OnInitializedScene);

        slider.onValueChanged.AddListener(OnSliderValueChanged);
        input.onEndEdit.AddListener(OnEndEdit);
        
    }

    /// <summary>
    /// Parse failure is caught and ignored, leaving the shot data and the flag unchanged.
    /// </summary>
    void OnEndEdit(string value)
    {
        try
        {
            var number = float.Parse(value);
            // Set before the write so that, when the shot data listener runs for this write, the
            // text field keeps what the user typed.
            _changedFromInputField = true;
            switch (shotDataEnum)
            {
                case ShotDataEnum.Speed:
                    IVGameData.ShotData.Speed = number;
                    break;
                case ShotDataEnum.Angle:
                    IVGameData.ShotData.Angle = number;
                    break;
                case ShotDataEnum.Direction:
                    IVGameData.ShotData.Direction = number;
                    break;
                case ShotDataEnum.SpinRate:
                    IVGameData.ShotData.SpinRate = number;
                    break;
                case ShotDataEnum.SpinAxis:
                    IVGameData.ShotData.SpinAxis = number;
                    break;
            }
        }
        catch
        {
            
        }
    }
    

    void OnSliderValueChanged(float value)
    { 
        // Set before the write so the listener does not set slider.value again from inside the
        // slider's own change callback.
        _changedFromSlider = true;
        switch (shotDataEnum)
        {
            case ShotDataEnum.Speed:
                IVGameData.ShotData.Speed = value;
                break;
            case ShotDataEnum.Angle:
                IVGameData.ShotData.Angle = value;
                break;
            case ShotDataEnum.Direction:
                IVGameData.ShotData.Direction = value;
                break;
            case ShotDataEnum.SpinRate:
                IVGameData.ShotData.SpinRate = value;
                break;
            case ShotDataEnum.SpinAxis:
                IVGameData.ShotData.SpinAxis = value;
                break;
        }
    }

    public void Dispose()
    { 
        IVGameData.ShotData.RemoveListener(shotDataEnum, OnValueChanged);
        IVGameEvent.RemoveListener(IVGameEventEnum.Shot, OnShot);
        IVGameEvent.RemoveListener(IVGameEventEnum.InitializedScene, OnInitializedScene);
    }

    void OnInitializedScene()
    {
        slider.interactable = true;
        input.interactable = true;
    }

    void OnShot()
    {
        slider.interactable = false;
        input.interactable = false;
    }

    /// <summary>
    /// Called through the shot data listener with the new value and its validity.
    /// </summary>
    void OnValueChanged(float value, bool isValid)
    {
        this.value = value;
        isUnvalid.enabled = !isValid;

        // An out-of-range value, such as a speed above slider.maxValue, leaves the slider where it
        // is.
        if(_changedFromSlider == false && value >= slider.minValue && value <= slider.maxValue)
        {
            slider.value = value;
        }

        if(_changedFromInputField == false)
        {
            // Shown with one decimal place, so 2000 appears as 2,000.0 under cultures that group
            // thousands with commas.
            input.text = value.ToString("N1");
        }
        

        // Both flags are cleared after each notification, so they only skip the echo of the change
        // that set them.
        _changedFromSlider = false;
        _changedFromInputField = false;
    }
}
