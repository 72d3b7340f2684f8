using System.Collections;
using System.Collections.Generic;
using System.IO;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;

#if  IV_DEBUG_ON
public class IVDebugLogger : MonoBehaviour
{
    [SerializeField] private IVDebugger _debugger;
    [SerializeField] private IVSMTPMailSender _mailSender;

    [Space]
    [SerializeField] private TextMeshProUGUI _modeText;
    [SerializeField] private ActiveButton _logActiveButton;
    [Space]
    [SerializeField] private TextMeshProUGUI _debugLoggerSettingText;
    [SerializeField] private SlideInputField _debugLoggerSetting;
    [SerializeField] private UnityEngine.UI.Button _stopButton;

    private enum LogType { Basic, Hole, Long }
    private LogType _logType;
    private readonly FrameTiming[] _frameTimings = new FrameTiming[1];
    private bool _logging;
    private StreamWriter _writer;
    private int _wLine;
    private string _content;
    private bool _holeReady;
    private Coroutine _coroutine;

    private int LogTypeLength => System.Enum.GetNames(typeof(LogType)).Length;
    public double CPUTime { get; private set; }
    public double GPUTime { get; private set; }

    private string DateTitle
    {
        get
        {
            System.DateTime now = System.DateTime.Now;
            return $"{now.Year:00}{now.Month:00}{now.Day:00}_{now.Hour:00}{now.Minute:00}{now.Second:00}";
        }
    }

    private string SettingText
    {
        get
        {
            string qualityName = "QualitySetting(" + QualitySettings.names[QualitySettings.GetQualityLevel()] + ")";

            GolfCourseInfo courseInfo = IVGolfCourseManager.Instance.CurrentGCInfo;
            IVGameBoardUI gameBoardUI = FindFirstObjectByType<IVGameBoardUI>();

            int num = IVGolfCourseManager.Instance.CourseNum;
            string course;

            if (IVSceneController.IsAnyGameScene)
            {
                course = $"Course({courseInfo.key}{num:00})";
            }
            else
            {
                course = SceneManager.GetActiveScene().name;
            }

            return qualityName + ", " + course;
        }
    }

    private void Awake()
    {
        _logType = LogType.Basic;
        _writer = null;
        _wLine = 0;
        _logging = false;

        IVGameEvent.AddListener(IVGameEventEnum.SetHole, OnSetHole);
        IVGameEvent.AddListener(IVGameEventEnum.InitializedScene, OnInitializedScene);
    }

    private void OnDestroy()
    {
        IVGameEvent.RemoveListener(IVGameEventEnum.SetHole, OnSetHole);
        IVGameEvent.RemoveListener(IVGameEventEnum.InitializedScene, OnInitializedScene);
    }

    private void Start()
    {
        _modeText.text = _logType.ToString();
        _logActiveButton.SetOnOffText("Log", "Logging");
        _logActiveButton.SetActive(true);

        _debugLoggerSetting.Init();
        DrawSetting();
    }

    private void Update()
    {
        if (_logging)
        {
            LogProfile();
        }

        if (Time.frameCount % 60 == 0)
        {
            FrameTimingManager.CaptureFrameTimings();
            FrameTimingManager.GetLatestTimings((uint)_frameTimings.Length, _frameTimings);
            CPUTime = _frameTimings[0].cpuFrameTime;
            GPUTime = _frameTimings[0].gpuFrameTime;
        }
    }

    //===================================

    private void OnSetHole()
    {
        if (_logType == LogType.Hole)
        {
            float lefstHole = CommonConstants.NUMBER_OF_HOLES_18 - IVGolfCourseManager.Instance.HoleNum;
            _debugLoggerSetting.SetRange(1, lefstHole, lefstHole);
        }
    }

    private void OnInitializedScene()
    {
        _holeReady = true;
    }

    //===================================

    public void ChangeMode()
    {
        _logType = (LogType)(((int)_logType + 1) % LogTypeLength);
        if (!IsAbleType(_logType))
        {
            ChangeMode();
            return;
        }

        _modeText.text = _logType.ToString();
        DrawSetting();
    }

    public void StartLog()
    {
        switch (_logType)
        {
            case LogType.Basic:
                StartLogProfile();
                break;
            case LogType.Hole:
                _coroutine = IVDebugManager.Instance.StartCoroutine(StartHoleLog((int)_debugLoggerSetting.slider.value));
                break;
            case LogType.Long:
                _coroutine = IVDebugManager.Instance.StartCoroutine(StartLongLog((int)_debugLoggerSetting.slider.value));
                break;
        }
    }

    public void StopLog()
    {
        if (_coroutine != null)
        {
            IVDebugManager.Instance.StopCoroutine(_coroutine);
            _coroutine = null;
        }
        SetActiveLogSetting(false);
    }

    private bool IsAbleType(LogType logType)
    {
        if (logType == LogType.Hole)
        {
            return IVSceneController.IsAnyGameScene;
        }

        return true;
    }

    /// <summary>
    /// Basic(Off), Hole(RestHole), Long(Time)
    /// </summary>
    private void DrawSetting()
    {
        _stopButton.gameObject.SetActive(false);

        switch (_logType)
        {
            case LogType.Basic:
                SetActiveSetting(false);
                break;
            case LogType.Hole:
                SetActiveSetting(true);
                _debugLoggerSettingText.text = "Rest Hole";

                float lefstHole = CommonConstants.NUMBER_OF_HOLES_18 - IVGolfCourseManager.Instance.HoleNum;
                _debugLoggerSetting.SetRange(1, lefstHole, lefstHole);
                break;
            case LogType.Long:
                SetActiveSetting(true);
                _debugLoggerSettingText.text = "Time";

                _debugLoggerSetting.SetRange(0, 180, 60);
                break;
            default:
                break;
        }
    }

    private void SetActiveSetting(bool on)
    {
        _debugLoggerSetting.SetDraw(on);
        _debugLoggerSettingText.gameObject.SetActive(on);
    }

    private void SetActiveLogSetting(bool start)
    {
        _logActiveButton.SetActive(!start);
        _stopButton.gameObject.SetActive(start);
        _debugLoggerSetting.SetActive(!start);
    }

    //==================================

    /// <summary>
    /// <para>1. logging = true;</para>
    /// <para>2. Update() -> LogProfile();</para>
    /// <para>3. 100 Line -> logging = false; -> call this again</para> 
    /// </summary> 
    private void StartLogProfile()
    {
        if (_logging) return;

        _logActiveButton.SetActive(false);
        _logging = true;
    }

    private void LogProfile()
    {
        if (_writer == null)
        {
            string logDir = IVGlobalConstants.dataPath + "/DebugLogs";
            if (!Directory.Exists(logDir))
            {
                Directory.CreateDirectory(logDir);
            }

            _writer = new StreamWriter(logDir + $"/time {DateTitle}.txt", false);

            string device = SystemInfo.deviceModel;
            string cpuInfo = $"CPUModel({SystemInfo.processorType}), Core({SystemInfo.processorCount}), Clock({SystemInfo.processorFrequency}), CPUMemory({SystemInfo.systemMemorySize})";
            string gpuInfo = $"GPUModel({SystemInfo.graphicsDeviceName}), Type({SystemInfo.graphicsDeviceType}), GPUMemory({SystemInfo.graphicsMemorySize})";

            _content = device + ": CPU: [" + cpuInfo + "]\t GPU: [" + gpuInfo + "]" + $"\n{SettingText}\t TotalAllocatedMemory({UnityEngine.Profiling.Profiler.GetTotalAllocatedMemoryLong()})";
            _writer.WriteLine(_content);
            _content += "\n";
            _writer.Flush();
        }

        FrameTimingManager.CaptureFrameTimings();
        FrameTimingManager.GetLatestTimings((uint)_frameTimings.Length, _frameTimings);
        var timing = _frameTimings[0];
        string content = $" {timing.cpuFrameTime:F3} {timing.cpuMainThreadFrameTime:F3} {timing.cpuMainThreadPresentWaitTime:F3} {timing.cpuRenderThreadFrameTime:F3} {timing.gpuFrameTime:F3} {timing.cpuTimeFrameComplete} {timing.cpuTimePresentCalled} {timing.firstSubmitTimestamp} {timing.frameStartTimestamp} {timing.syncInterval}";
        content = $"{Time.realtimeSinceStartup:F3} {content}";

        _writer.WriteLine(content);
        _content = _content + content + "\n";
        _writer.Flush();
        _wLine++;

        if (_wLine >= 100)
        {
            _mailSender.SendEmail("time " + DateTitle, _content ?? "");

            _writer.Close();
            _writer = null;
            _wLine = 0;

            _logActiveButton.SetActive(true);
            _logging = false;
        }
    }

    private IEnumerator StartHoleLog(int count)
    {
        SetActiveLogSetting(true);

        for (int i = 0; i < count; i++)
        {
            if (i > 0)
            {
                while (!_holeReady)
                {
                    yield return IVYieldInstructionCache.WaitForSeconds(1f);
                }

                //Delay
                yield return IVYieldInstructionCache.WaitForSeconds(2);
                _debugger.Show();
            }

            StartLogProfile();
            yield return new WaitUntil(()=> !_logging);
            _logActiveButton.button.interactable = false;

            _debugger.Next();
            _holeReady = false;
        }

        SetActiveLogSetting(false);
    }

    private IEnumerator StartLongLog(int time)
    {
        SetActiveLogSetting(true);
        time *= 2;

        for (int i = 0; i < time; i++)
        {
            StartLogProfile();
            yield return new WaitUntil(() => !_logging);
            _logActiveButton.SetActive(false);
            yield return IVYieldInstructionCache.WaitForSeconds(30);

            _debugLoggerSetting.SetValue((time - i) / 2);
        }

        SetActiveLogSetting(false);
    }
}

[System.Serializable]
public class ActiveButton
{
    public UnityEngine.UI.Button button;
    public TextMeshProUGUI text;
    private string _onText;
    private string _offText;

    public void SetOnOffText(string onText, string offText)
    {
        _onText = onText;
        _offText = offText;
    }
    public void SetActive(bool on)
    {
        if (on)
            text.text = _onText;
        else
            text.text = _offText;
        button.interactable = on;
    }
}

[System.Serializable]
public class SlideInputField
{
    public UnityEngine.UI.Slider slider;
    public TMP_InputField inputField;
    public bool IntType => slider.wholeNumbers;

    public void Init()
    {
        inputField.onEndEdit.AddListener(delegate (string text) 
        { 
            if (string.IsNullOrEmpty(text)) 
            {
                SetValue(slider.value);
            }

            try
            {
                float value = float.Parse(text);
                SetValue(value);
            }
            catch
            {
                SetValue(slider.value);
            }
        });

        slider.onValueChanged.AddListener(delegate (float value) { SetValue(value); });
    }

    public void AddListener(System.Action<float> callback)
    {
        slider.onValueChanged.AddListener(delegate (float value)
        {
            callback?.Invoke(value);
            SetValue(value);
        });

        inputField.onEndEdit.AddListener(delegate (string text) 
        {
            try
            {
                float value = float.Parse(text);
                callback?.Invoke(value);
                SetValue(value);
            }
            catch
            {
                ;//NOP
            }
        });
    }

    public void SetRange(float minValue, float maxValue, float value)
    {
        slider.minValue = minValue;
        slider.maxValue = maxValue;
        SetValue(value);
    }

    public void SetValue(float value)
    {
        if (value > slider.maxValue)
        {
            value = slider.maxValue;
        }
        else if (value < slider.minValue)
        {
            value = slider.minValue;
        }

        slider.value = value;
        inputField.text = value.ToString(string.Format("F{0}", GetDecimalPoint(value)));
    }

    public void SetDraw(bool on)
    {
        slider.gameObject.SetActive(on);
        inputField.gameObject.SetActive(on);
    }

    public void SetActive(bool on)
    {
        slider.interactable = on;
        inputField.interactable = on;
    }

    private int GetDecimalPoint(float value)
    {
        if (IntType)
        {
            return 0;
        }
        else
        {
            int count = 9;
            string text = value.ToString(string.Format("G{0}", count));
            int index = text.IndexOf('.');
            if (index == -1)
            {
                return 0;
            }
            else
            {
                int result = count;//9

                for (int i = text.Length - 1; i > index; i--)
                {
                    if (text[i] != '0')
                    {
                        break;
                    }
                    result--;
                }

                return result;
            }
        }
    }
}
#endif
