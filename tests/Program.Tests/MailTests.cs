using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using TMPro;
using UnityEngine;
using UnityEngine.Host;
using Xunit;
using static TestHost;

// The debug tools' mail sender against the mail stand-in (stubs/Mail), started here on a loopback address of its own at
// the code's port 587. The code's host name reaches it through the name-service stand-in (libhosts.so, which test.sh loads
// with LD_PRELOAD) and STANDIN_HOSTS; the stand-in's certificate is trusted through the Mono user store that XDG_CONFIG_HOME names.
public class MailTests : IClassFixture<MailTests.MailHost>, IDisposable
{
    const string User = "tester@mailhost.example";
    readonly MailHost host;
    readonly GameObject manager, sender;

    public sealed class MailHost : IDisposable
    {
        public readonly string Data = Path.Combine(Path.GetTempPath(), "mail-tests-" + Path.GetRandomFileName());
        public readonly ConcurrentQueue<string> Log = new ConcurrentQueue<string>();
        readonly Process server;

        public MailHost()
        {
            var address = $"127.{Process.GetCurrentProcess().Id % 250 + 1}.{new System.Random().Next(1, 250)}.87";
            Environment.SetEnvironmentVariable("STANDIN_HOSTS", "smtp.mailhost.example=" + address);
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(Data, "config"));
            Assert.True(Environment.GetEnvironmentVariable("LD_PRELOAD")?.Contains("libhosts.so") == true, "the name-service stand-in loads through LD_PRELOAD (test.sh)");
            server = StandIn("Mail", $"--listen {address} --user {User} --password secret --data \"{Data}\"", "client settings", Log, 30);
        }

        public string[] Messages => Directory.GetFiles(Data, "*.eml");

        public void Dispose() => Stop(server);
    }

    public MailTests(MailHost host)
    {
        this.host = host;
        NewDataFolder();
        manager = HostObjects.Build(typeof(IVDebugManager), "IVDebugManager", false);
        sender = HostObjects.Build(typeof(IVSMTPMailSender), "IVSMTPMailSender", false);
        HostLoop.Step(1 / 60f);
    }

    public void Dispose()
    {
        UnityEngine.Object.Destroy(sender); UnityEngine.Object.Destroy(manager);
        HostLoop.Step(1 / 60f);
    }

    static object Get(object o, string f) => o.GetType().GetField(f, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(o);

    // Types the account into the sender's fields and presses its Login button; the code checks nothing until it sends.
    IVSMTPMailSender LogIn(string password)
    {
        var mail = sender.GetComponent<IVSMTPMailSender>();
        ((TMP_InputField)Get(mail, "_idInputField")).text = User;
        ((TMP_InputField)Get(mail, "_pwInputField")).text = password;
        mail.LogInOut(new GameObject("Login").AddComponent<UnityEngine.UI.Button>());
        Assert.Equal(("Login Successed.", "Logout"), (Log(mail), ((TextMeshProUGUI)Get(mail, "_logInOutText")).text));
        return mail;
    }

    static string Log(IVSMTPMailSender mail) => ((TextMeshProUGUI)Get(mail, "_smtpLogText")).text;

    // Logged in, the sender mails the performance log to its own address over STARTTLS; the mail host keeps subject and body.
    [Fact]
    public void LoggedInSenderMailsTheLog()
    {
        var mail = LogIn("secret");
        mail.SendEmail("time 20261214_143000", "Device: CPU: [x]\n 1.000 2.000");
        Assert.Equal("Email sent successfully.", Log(mail));
        var message = File.ReadAllText(host.Messages.Single());
        Assert.Contains($"To: {User}\r\nSubject: time 20261214_143000\r\n", message);
        var body = message.Substring(message.IndexOf("\r\n\r\n") + 4);
        Assert.Contains("Content-Transfer-Encoding: base64", message);
        Assert.Equal("Device: CPU: [x]\n 1.000 2.000", Encoding.UTF8.GetString(Convert.FromBase64String(body)));
    }

    // A wrong password: the mail host refuses the login (535) and the sender shows its failure; nothing is kept.
    [Fact]
    public void WrongPasswordFailsToSend()
    {
        var mail = LogIn("wrong");
        var before = host.Messages.Length;
        mail.SendEmail("time 20261214_143000", "log");
        Assert.Equal(("Failed to send email.", before), (Log(mail), host.Messages.Length));
        Assert.True(SpinWait.SpinUntil(() => host.Log.Contains($"login {User}: refused"), 5000), "the mail host refused the login");
    }
}
