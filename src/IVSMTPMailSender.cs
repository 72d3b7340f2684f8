using System.Collections;
using System.Net;
using System.Net.Mail;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

#if IV_DEBUG_ON
public class IVSMTPMailSender : MonoBehaviour
{
    [SerializeField] private TMP_InputField _idInputField;
    [SerializeField] private TMP_InputField _pwInputField;
    [SerializeField] private TextMeshProUGUI _logInOutText;
    [SerializeField] private TextMeshProUGUI _smtpLogText;

    private const string SmtpServerAddress = "smtp.mailhost.example";
    private const int SmtpPort = 587;
    private string _id;
    private string _pw;
    private bool _logined;
    private Coroutine _coroutine;

    private void Start()
    {
        SetTextColorAlpha(_smtpLogText, 0);
    }

    public void LogInOut(UnityEngine.UI.Button button)
    {
        IVDebugManager.Instance.StartCoroutine(ButtonWaitActive(button));

        if (_logined)
        {
            _id = "";
            _pw = "";
            _logInOutText.text = "Login";
            _logined = false;
            return;
        }

        bool isSuccess = false;
        try
        {
            _id = _idInputField.text;
            _pw = _pwInputField.text;
            using (SmtpClient smtpClient = new SmtpClient(SmtpServerAddress, SmtpPort))
            {
                smtpClient.Credentials = new NetworkCredential(_id, _pw);
                smtpClient.EnableSsl = true;
                smtpClient.UseDefaultCredentials = false;
                smtpClient.DeliveryMethod = SmtpDeliveryMethod.Network;
                isSuccess = true;
            }
        }
        catch
        {
            ShowSMTPLog("Login Failed.");
            return;
        }

        if (isSuccess)
        {
            ShowSMTPLog("Login Successed.");
            _logined = true;
            _logInOutText.text = "Logout";
        }
    }

    public void SendEmail(string title, string content)
    {
        if (!_logined)
        {
            return;
        }

        MailMessage mailMessage = new MailMessage();
        mailMessage.From = new MailAddress(_id);
        mailMessage.To.Add(_id);
        mailMessage.Subject = title;
        mailMessage.Body = content;
        mailMessage.IsBodyHtml = true;
        mailMessage.SubjectEncoding = Encoding.UTF8;
        mailMessage.BodyEncoding = Encoding.UTF8;

        SmtpClient smtpClient = new SmtpClient();
        smtpClient.Host = SmtpServerAddress;
        smtpClient.Port = SmtpPort;
        smtpClient.Timeout = 10000;
        smtpClient.DeliveryMethod = SmtpDeliveryMethod.Network;
        smtpClient.Credentials = new NetworkCredential(_id, _pw);
        smtpClient.EnableSsl = true;

        try
        {
            smtpClient.Send(mailMessage);
            mailMessage.Dispose();
            ShowSMTPLog("Email sent successfully.");
        }
        catch
        {
            ShowSMTPLog("Failed to send email.");
        }
    }

    private IEnumerator ButtonWaitActive(Button button)
    {
        button.interactable = false;
        yield return IVYieldInstructionCache.WaitForSeconds(0.5f);
        button.interactable = true;
    }

    private void ShowSMTPLog(string content)
    {
        if (_coroutine != null)
        {
            IVDebugManager.Instance.StopCoroutine(_coroutine);
            _coroutine = null;
        }
        _coroutine = IVDebugManager.Instance.StartCoroutine(ShowSMTPLogCor(content));
    }

    private IEnumerator ShowSMTPLogCor(string content)
    {
        _smtpLogText.text = content;
        SetTextColorAlpha(_smtpLogText, 0);

        for (int i = 0; i < 10; i++)
        {
            SetTextColorAlpha(_smtpLogText, 0.1f * i);
            yield return IVYieldInstructionCache.WaitForSeconds(0.05f);
        }
        SetTextColorAlpha(_smtpLogText, 1);

        yield return IVYieldInstructionCache.WaitForSeconds(1);

        for (int i = 0; i < 10; i++)
        {
            SetTextColorAlpha(_smtpLogText, 1f - 0.1f * i);
            yield return IVYieldInstructionCache.WaitForSeconds(0.05f);
        }
        SetTextColorAlpha(_smtpLogText, 0);
    }

    private void SetTextColorAlpha(TextMeshProUGUI text, float alpha)
    {
        alpha = Mathf.Clamp01(alpha);
        Color newColor = text.color;
        newColor.a = alpha;
        text.color = newColor;
    }
}

#endif
