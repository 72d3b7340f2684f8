/*
 * Shows the live aiming-stick angle from the shared IVGameData.AimingData and lets the user
 * confirm or cancel it. Awake subscribes to that data and sets up the club and the sensor
 * highlighting. Start asks the golf manager to begin detection a second later, and each data
 * change hides, shows or redraws the pointer line. Confirming either saves the current reading to
 * PlayerPrefs or, when the reading is unstable, restores the last saved one; it then sends the
 * angle to the sensor and closes with true. Cancelling sends the unstable status and closes with
 * false.
 */
using System.Collections;
using UnityEngine;
using TMPro;
using UnityEngine.UI;

public class IVAimingStickPopup : IVBasePopup<bool>
{
    [SerializeField] GameObject PointLine;
    [SerializeField] GameObject Ok;
    [SerializeField] GameObject Cancel;
    [SerializeField] GameObject CenterLine;
    [SerializeField] Image LSensor;
    [SerializeField] Image RSensor;
    [SerializeField] TMP_Text AngleText;
    [SerializeField] TMP_Text MessageText;
    [SerializeField] TMP_Text _amingTitle;
    [SerializeField] TMP_Text _amingOK;
    [SerializeField] TMP_Text _amingCancle;

    /// <summary>
    /// Status codes compared with IVGameData.AimingData.Status and passed as the confirm argument
    /// to the sensor; finish has no branch in OnValueChanged.
    /// </summary>
    private const int unstable = 0, stable = 1, finish = 2;
    private const float _limitAngle = 5.1f; //절대값 5.0여도 정상값.

    private enum Message { None = 0, RemovePlz = 1, RangeOver = 2 };

    /// <summary>
    /// Each flag is set once by its button handler. Either one stops further drawing and turns a
    /// repeated click into a no-op.
    /// </summary>
    private bool _isOk = false, _isCancel = false;

    /// <summary>
    /// The sensor image for the user's hand is drawn at full opacity and the other one at reduced
    /// alpha.
    /// </summary>
    private readonly Color _originSensorColor = new Color(1f, 1f, 1f, 1f);
    private readonly Color _transparentSensorColor = new Color(1f, 1f, 1f, 0.3137255f);

    const float _mmTopixel_x = 0.75f, _mmTopixel_y = 0.75f;

    private bool _right; //오른손 잡이 여부.

    private IVClubInfoSO _virtuclClub;

    private void Awake()
    {
        // OnDestroy removes this listener, so the popup stops reacting once it is destroyed.
        IVGameData.AimingData.AddListener(OnValueChanged);

        // A club info object with clubSel 8 is created here and passed to the golf manager
        // together with the user's handedness.
        _virtuclClub = ScriptableObject.CreateInstance<IVClubInfoSO>();
        _virtuclClub.clubSel = 8;
        SingletonMonoBehaviour<IVHomeGolfManager>.Instance.HG_Set_Club(SingletonMonoBehaviour<IVUserManager>.Instance.Handed, _virtuclClub);

        if (SingletonMonoBehaviour<IVUserManager>.Instance.Handed == HandedOption.Left)
        {
            _right = false;
            LSensor.color = _originSensorColor;
            RSensor.color = _transparentSensorColor;
        }
        else
        {
            _right = true;

            LSensor.color = _transparentSensorColor;
            RSensor.color = _originSensorColor;
        }

        Cancel.GetComponent<Button>().onClick.AddListener(OnClickCancelButton);
        Ok.GetComponent<Button>().onClick.AddListener(OnClickOkButton);

        // The angle text starts in the normal colour with a dash until the first stable reading is
        // drawn.
        AngleText.color = GetTextColor(true);
        AngleText.text = "-";
        MessageText.GetComponent<IVLocalizedText>().UpdateLocalizeKey(GetMessageTextLocalizationKey(Message.None));
    }

    private void OnDestroy()
    {
        IVGameData.AimingData.RemoveListener(OnValueChanged);
    }

    private IEnumerator Start()
    {
        // HG_Detect_Shot(2) is requested only after this one-second wait.
        yield return IVYieldInstructionCache.WaitForSeconds(1f);

        SingletonMonoBehaviour<IVHomeGolfManager>.Instance.HG_Detect_Shot(2);
    }

    private void OnValueChanged()
    {
        // Unstable hides the pointer. Stable shows it and redraws, unless OK or Cancel was already
        // pressed. Any other status, such as finish, changes nothing.
        switch (IVGameData.AimingData.Status)
        {
            case unstable:
                {
                    if (PointLine.gameObject.activeSelf == true)
                        PointLine.SetActive(false);
                    break;
                }
            case stable:
                {
                    if (PointLine.gameObject.activeSelf == false)
                        PointLine.SetActive(true);

                    if (_isOk == false && _isCancel == false)
                        Draw(IVGameData.AimingData);
                    break;
                }
        }
    }

    private void OnClickOkButton()
    {
        if (_isOk == true)
            return;

        Ok.SetActive(false);
        Cancel.SetActive(false);

        _isOk = true;

        // For an unstable reading the last saved values are restored first, so the sensor gets the
        // stored angle; when a key is missing, the PlayerPrefs default keeps the current value.
        if (IVGameData.AimingData.Status == unstable)
        {
            ReadAimingDataFromPlayerPref();
            SendAimingDataToSensor(stable, IVGameData.AimingData.Angle);
        }
        else if (IVGameData.AimingData.Status == stable)
        {
            // A stable reading is saved before it is sent, so a later confirm made while unstable
            // can restore it.
            WriteAimingData();
            SendAimingDataToSensor(stable, IVGameData.AimingData.Angle);

            MessageText.GetComponent<IVLocalizedText>().UpdateLocalizeKey(GetMessageTextLocalizationKey(Message.RemovePlz));
        }

        Debug.Log($"To PlayPref -----> Status: {IVGameData.AimingData.Status}, Angle: {IVGameData.AimingData.Angle}, Position: {IVGameData.AimingData.Position}");

        // Close(bool) stores the result before the base Close passes it to the callback.
        Close(result : true);
    }

    private void OnClickCancelButton()
    {
        if (_isCancel == true)
            return;

        Ok.SetActive(false);
        Cancel.SetActive(false);

        _isCancel = true;

        // Cancel reports the unstable code together with the current angle.
        SendAimingDataToSensor(unstable, IVGameData.AimingData.Angle);

        MessageText.GetComponent<IVLocalizedText>().UpdateLocalizeKey(GetMessageTextLocalizationKey(Message.RemovePlz));

        Close(result: false);
    }

    private void Draw(IVAimingData aimingData)
    {
        // Both halves reduce to |angle|, rounded to one decimal, being at least 5.1. So 5.04
        // rounds to 5.0, stays in range and shows OK, while 5.06 rounds to 5.1 and gets the
        // warning colour, the range message and a hidden OK button.
        if (-(float)System.Math.Round(Mathf.Abs(aimingData.Angle), 1) <= -(float)System.Math.Round(_limitAngle, 1) || (float)System.Math.Round(_limitAngle, 1) <= (float)System.Math.Round(Mathf.Abs(aimingData.Angle), 1))
        {
            AngleText.color = GetTextColor(false);
            MessageText.GetComponent<IVLocalizedText>().UpdateLocalizeKey(GetMessageTextLocalizationKey(Message.RangeOver));
            Ok.SetActive(false);
        }
        else
        {
            AngleText.color = GetTextColor(true);
            MessageText.GetComponent<IVLocalizedText>().UpdateLocalizeKey(GetMessageTextLocalizationKey(Message.None));
            Ok.SetActive(true);
        }

        AngleText.text = GetAngleText(aimingData.Angle) ?? "";

        // The pointer is placed on the centre line and rotated by the negated angle, so a positive
        // angle turns it clockwise on screen.
        PointLine.transform.localPosition = CenterLine.transform.localPosition;

        float angle = -aimingData.Angle;
        PointLine.transform.localRotation = Quaternion.Euler(new Vector3(0, 0, angle));
    }

    private void WriteAimingData()
    {
        // ReadAimingDataFromPlayerPref reads these same five keys back.
        PlayerPrefs.SetInt("aiming_stick_status", IVGameData.AimingData.Status);
        PlayerPrefs.SetFloat("aiming_stick_angle", IVGameData.AimingData.Angle);
        PlayerPrefs.SetFloat("aiming_stick_position.x", IVGameData.AimingData.Position.x);
        PlayerPrefs.SetFloat("aiming_stick_position.y", IVGameData.AimingData.Position.y);
        PlayerPrefs.SetFloat("aiming_stick_position.z", IVGameData.AimingData.Position.z);
    }

    private void ReadAimingDataFromPlayerPref()
    {
        // Each key falls back to the matching current value when it is absent, so a missing key
        // leaves that field unchanged.
        IVAimingData aimingData_playerPref = new IVAimingData
        {
            Status = PlayerPrefs.GetInt("aiming_stick_status", IVGameData.AimingData.Status),
            Angle = PlayerPrefs.GetFloat("aiming_stick_angle", IVGameData.AimingData.Angle),
            Position = new Vector3(
                            PlayerPrefs.GetFloat("aiming_stick_position.x", IVGameData.AimingData.Position.x),
                            PlayerPrefs.GetFloat("aiming_stick_position.y", IVGameData.AimingData.Position.y),
                            PlayerPrefs.GetFloat("aiming_stick_position.z", IVGameData.AimingData.Position.z))
        };

        IVGameData.AimingData.Status = aimingData_playerPref.Status;
        IVGameData.AimingData.Angle = aimingData_playerPref.Angle;
        IVGameData.AimingData.Position = aimingData_playerPref.Position;
    }

    private Color GetTextColor(bool normal)
    {
        Color color;
        // Normal readings use the first colour and out-of-range readings use the second.
        if (normal == true)
            ColorUtility.TryParseHtmlString("#F3BC11", out color);
        else
            ColorUtility.TryParseHtmlString("#FF8800", out color);

        return color;
    }

    private string GetMessageTextLocalizationKey(Message msg)
    {
        // Only RangeOver maps to a non-empty key; None and RemovePlz both return an empty key.
        switch (msg)
        {
            case Message.None:
                return "";
            case Message.RemovePlz:
                return "";
            case Message.RangeOver:
                return "AmingStick.Wrong";
        }

        return "";
    }

    private string GetAngleText(float angle)
    {
        // For example, 2.34 gives "R2.3", -2.34 gives "L2.3", and a value approximately equal to 0
        // gives "0.0". N1 uses the current culture's separators.
        string resultText = string.Format("R{0:N1}", Mathf.Abs(angle));

        if (Mathf.Approximately(0.0f, angle))
        {
            resultText = string.Format("{0:N1}", 0.0F);
        }
        else if (angle < 0)
        {
            resultText = string.Format("L{0:N1}", Mathf.Abs(angle));
        }
        return resultText;
    }

    public static void SendAimingDataToSensor(int confirm, float angle)
    {
        // The angle is sent in hundredths as an int. Convert.ToInt32 rounds to the nearest whole
        // number, with halves going to even, so 3.257 becomes 326 and -1.5 becomes -150.
        int newAngle = System.Convert.ToInt32(angle * 100);
        Debug.Log($"[SendAimingDataToSensor] confirm:{confirm}, Angle:{angle}, NewAngle:{newAngle}");

        SingletonMonoBehaviour<IVHomeGolfManager>.Instance.HG_Set_Stick(confirm, newAngle);
    }

    public void Close(bool result)
    {
        // _result has to be set before Close(), which hands it to the callback.
        _result = result;

        Close();
    }
}
