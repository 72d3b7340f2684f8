/*
 * Starts a server process on a free loopback port with its own temporary data folder and points
 * HostSettings.ServerUrl at it. It then drives the Main scene's account popups, managers and Api
 * calls against that server. AccountServer is an xUnit class fixture, so one server process serves
 * every test in AccountTests. Each AccountTests instance reuses any scene managers that already
 * exist and builds the missing ones, and it logs out before and after each test. Tests set private
 * fields through reflection, press buttons or call handlers, then poll with Run until a callback,
 * colour or text changes. Server-side effects are checked in the server's output lines and in the
 * server.json file it writes.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using Newtonsoft.Json.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Host;
using VELSALIO.Web;
using Xunit;
using static TestHost;

// Accounts and credits through the popups and managers of the Main scene against the
// server stand-in (stubs/Server), started here on a free loopback port with its own data folder.
public sealed class AccountServer : IDisposable
{
    /// <summary>
    /// Process handle of the running server, kept only so Dispose can stop it.
    /// </summary>
    readonly Process server;
    /// <summary>
    /// Field initializers run before the constructor body, so this holds the URL in force before
    /// the constructor replaces it, and Dispose puts it back.
    /// </summary>
    readonly string url = HostSettings.ServerUrl;
    /// <summary>
    /// A random folder name per fixture, so the server.json read by Activities belongs to this
    /// run's server alone.
    /// </summary>
    public readonly string Data = Path.Combine(Path.GetTempPath(), "server-tests-" + Path.GetRandomFileName());
    /// <summary>
    /// Output lines collected from the server; tests search them for request lines such as "POST
    /// /v1/auth/signin ... -&gt; 409", which end in the answered status.
    /// </summary>
    public readonly ConcurrentQueue<string> Log = new ConcurrentQueue<string>();

    public AccountServer()
    {
        // Binding to port 0 makes the operating system pick a free loopback port; the listener is
        // stopped at once so the server can bind that port.
        var l = new TcpListener(IPAddress.Loopback, 0);
        l.Start();
        int port = ((IPEndPoint)l.LocalEndpoint).Port;
        l.Stop();
        server = StandIn("Server", $"--port {port} --data \"{Data}\"", "listening", Log, 20);
        // Set after the server has started, so every Api call made from here on reaches this
        // server.
        HostSettings.ServerUrl = $"http://127.0.0.1:{port}";
        // Falls back to the repository's src/Content when the configured content folder does not
        // exist.
        if (!Directory.Exists(HostSettings.ContentPath)) HostSettings.ContentPath = Path.Combine(Root, "src/Content");
    }

    // The activities the server has stored for a user.
    public JToken[] Activities(string uuid)
    {
        // Reads server.json afresh on each call and keeps the content of Activities entries whose
        // uuid matches, so callers can poll it with Run until the server has written the entry.
        try { return JObject.Parse(File.ReadAllText(Path.Combine(Data, "server.json")))["Activities"].Where(a => (string)a["uuid"] == uuid).Select(a => a["content"]).ToArray(); }
        catch (Exception e) when (e is IOException || e is Newtonsoft.Json.JsonException) { return new JToken[0]; }
    }

    public void Dispose()
    {
        // The URL is restored before the process stops, so no later code is left pointing at a
        // dead port.
        HostSettings.ServerUrl = url;
        Stop(server);
    }
}

public class AccountTests : IClassFixture<AccountServer>, IDisposable
{
    readonly AccountServer server;
    /// <summary>
    /// Captures the Setup hook in force before the constructor swaps in Prefabs.Setup; Dispose puts
    /// it back.
    /// </summary>
    readonly Action<GameObject[]> setup = HostObjects.Setup;
    /// <summary>
    /// Shortcut to the single user manager that every test reads and logs in or out.
    /// </summary>
    static IVUserManager User => IVUserManager.Instance;

    public AccountTests(AccountServer server)
    {
        this.server = server;
        TestHost.NewDataFolder();
        // Objects built with HostObjects.Build are completed by Prefabs.Setup for the length of
        // this test.
        HostObjects.Setup = Prefabs.Setup;
        // Managers found in the scene are reused, so their state carries over between tests; that
        // is why the constructor and Dispose both log out.
        Manager<IVGameSettingManager>();
        Manager<EventSystem>();
        var um = Manager<IVUserManager>();
        // When the user manager has no PlayerInfo, a second IVUserManager is built with the flag
        // set to true, and its PlayerInfo is copied into the first one's private _playerInfo
        // field.
        if (um.PlayerInfo == null) typeof(IVUserManager).GetField("_playerInfo", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(um, HostObjects.Build(typeof(IVUserManager), "IVUserManager", true).GetComponent<IVUserManager>().PlayerInfo);
        Manager<IVUserActivityManager>();
        Manager<IVPopupManager>();
        Manager<IVLocalizationManager>();
        // Waits for localization, because later assertions compare localized texts and keys.
        Assert.True(Run(() => IVLocalizationManager.Instance.Localized), "localization");
        // Logs out any user left signed in, so each test starts from a signed-out state.
        if (User.IsLogin) User.LogOut();
    }

    public void Dispose()
    {
        if (User.IsLogin) User.LogOut();
        HostObjects.Setup = setup;
    }

    static T Manager<T>() where T : Component
    {
        // Returns an existing component of type T if one is found; otherwise builds a new object
        // named after the type, with the flag set to false.
        var found = UnityEngine.Object.FindObjectOfType<T>();
        return found != null ? found : HostObjects.Build(typeof(T), typeof(T).Name, false).GetComponent<T>();
    }

    // Frames until done holds (frame and real-time limits).

    static Api.Response Call(Action<Action<Api.Response>> send)
    {
        // The callback only stores the response, and Run steps the host loop until it arrives; the
        // assertion fails with "no response" if the limits pass first.
        Api.Response r = null;
        send(x => r = x);
        Assert.True(Run(() => r != null), "no response");
        return r;
    }

    // A popup from its prefab, as the Player's prefab data (Prefabs.Setup) completes it.
    static T Popup<T, R>(Action<R> done = null) where T : Component
    {
        // Builds the prefab object and hands it to IVPopupManager together with the result
        // callback. One 1/60 s frame is then stepped, so the popup has run its first frame before
        // the test touches its fields.
        var popup = IVPopupManager.CreatePopup(HostObjects.Build(typeof(T), typeof(T).Name, true), done).GetComponent<T>();
        HostLoop.Step(1 / 60f);
        return popup;
    }

    /// <summary>
    /// Overload for popups whose callback reports a bool.
    /// </summary>
    static T Popup<T>(Action<bool> done = null) where T : Component => Popup<T, bool>(done);

    /// <summary>
    /// "t" plus the first 10 hex digits of a new GUID, for 11 characters, so each registration
    /// within the fixture uses a fresh ID.
    /// </summary>
    static string NewId() => "t" + Guid.NewGuid().ToString("N").Substring(0, 10);

    /// <summary>
    /// Registers through the Api directly, bypassing the signup popup, with the e-mail built from
    /// the ID; it returns the new ID.
    /// </summary>
    static string Register(string pw = "password1")
    {
        var id = NewId();
        Assert.True(Call(cb => Api.Register(id, pw, id + "@example.invalid", cb)).IsSuccess);
        return id;
    }

    // Login as the login popup does it: type, press Login, wait until it closes.
    static bool LogIn(string id, string pw, out IVLoginPopup popup)
    {
        // Stays null until the popup's callback fires; true means the login closed the popup
        // successfully.
        bool? closed = null;
        popup = Popup<IVLoginPopup>(r => closed = r);
        Field(popup, "_idInputTPL").text = id;
        Field(popup, "_pwInputTPL").text = pw;
        Get<UnityEngine.UI.Button>(popup, "_loginButton").onClick.Invoke();
        // An out parameter cannot be captured by a lambda, so a local copy is used in the wait
        // condition.
        var p = popup;
        // Waits either for the popup to report its result or for its warning message to appear;
        // the Run result is ignored, and a timeout returns false.
        Run(() => closed != null || Get<GameObject>(p, "_warningMessage").activeSelf);
        return closed == true;
    }

    /// <summary>
    /// GetField on the runtime type finds that type's own fields and public inherited ones, but not
    /// private fields declared in base classes; a name that is not found ends in a
    /// NullReferenceException.
    /// </summary>
    static T Get<T>(object o, string field) => (T)o.GetType().GetField(field, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance).GetValue(o);
    /// <summary>
    /// Reaches the TMP input field wrapped by an IVInputfieldTemplate.
    /// </summary>
    static TMP_InputField Field(object o, string field) => Get<IVInputfieldTemplate>(o, field)._inputField;
    static IVInputfieldTemplate Tpl(object o, string field) => Get<IVInputfieldTemplate>(o, field);

    static void CloseDescription()
    {
        IVDescriptionPopup d = null;
        // The description popup appears only after a server reply, so the test waits until one
        // exists.
        Assert.True(Run(() => (d = UnityEngine.Object.FindObjectOfType<IVDescriptionPopup>()) != null), "description popup");
        d.OnYesButtonClick();
        // One frame lets the yes-button handling finish before the test reads the result it
        // reported.
        HostLoop.Step(1 / 60f);
    }

    [Fact]
    public void SignUpChecksIdAndEmailThenRegisters()
    {
        var id = NewId();
        (bool, string)? result = null;
        var popup = Popup<IVSignupPopup, (bool, string)>(r => result = r);
        // A valid ID starts a server check; "ab" replaces it straight away and is marked red.
        popup.OnIDInput(NewId());
        popup.OnIDInput("ab");
        Assert.Equal(IVGlobalConstants.IV_COLOR_ACCENT_RED, Tpl(popup, "_idInputTPL")._filed.color);
        // Polls for at most 2 and expects no change: a late reply for the earlier ID must not
        // recolour the field.
        Assert.False(Run(() => Tpl(popup, "_idInputTPL")._filed.color != IVGlobalConstants.IV_COLOR_ACCENT_RED, 2), "reply for the ID before the edit");
        popup.OnIDInput(id);
        // Yellow right after a valid ID, while its server check is still pending.
        Assert.Equal(IVGlobalConstants.IV_COLOR_YELLO, Tpl(popup, "_idInputTPL")._filed.color);
        popup.OnEmailInput(id + "@example.invalid");
        Field(popup, "_pwInputTPL").text = "password1";
        popup.OnPWInput("password1");
        popup.OnPWConfirm("password1");
        // Green for both fields means the server accepted the ID and the e-mail as unused.
        Assert.True(Run(() => Tpl(popup, "_idInputTPL")._filed.color == IVGlobalConstants.IV_COLOR_ACCENT_GREEN && Tpl(popup, "_emailInputTPL")._filed.color == IVGlobalConstants.IV_COLOR_ACCENT_GREEN));
        popup.OnClickSignup();
        CloseDescription();
        // The signup callback reports success together with the registered ID.
        Assert.Equal((true, id), result);

        // The same ID and e-mail again: the server answers 406 and both fields turn red.
        var again = Popup<IVSignupPopup, (bool, string)>();
        again.OnIDInput(id);
        again.OnEmailInput(id + "@example.invalid");
        Assert.True(Run(() => Tpl(again, "_idInputTPL")._filed.color == IVGlobalConstants.IV_COLOR_ACCENT_RED && Tpl(again, "_emailInputTPL")._filed.color == IVGlobalConstants.IV_COLOR_ACCENT_RED));
        Assert.Equal("Login.CreateProfile.ID.WrongID.Exist", Tpl(again, "_idInputTPL")._description.GetComponent<IVLocalizedText>().LocalizationKey);
        // The server itself answers 406 when asked about an ID that already exists.
        Assert.Equal(406, Call(cb => Api.ExistID(id, cb)).statusCode);
    }

    // A server that answers 506 ("not connected") to the ID check turns the field red with the not-connected text.
    [Fact]
    public void IdCheckAnsweredNotConnectedTurnsRed()
    {
        var l = new TcpListener(IPAddress.Loopback, 0);
        l.Start();
        int port = ((IPEndPoint)l.LocalEndpoint).Port;
        l.Stop();
        var http = new HttpListener();
        http.Prefixes.Add($"http://127.0.0.1:{port}/");
        http.Start();
        // Only one BeginGetContext is issued, so only the first request receives the 506 answer.
        http.BeginGetContext(r => { var c = http.EndGetContext(r); c.Response.StatusCode = 506; c.Response.Close(); }, null);
        var url = HostSettings.ServerUrl;
        // Swapped only for this test; the finally block restores the fixture URL and closes the
        // listener.
        HostSettings.ServerUrl = $"http://127.0.0.1:{port}";
        try
        {
            var popup = Popup<IVSignupPopup, (bool, string)>();
            popup.OnIDInput(NewId());
            Assert.True(Run(() => Tpl(popup, "_idInputTPL")._filed.color == IVGlobalConstants.IV_COLOR_ACCENT_RED));
            Assert.Equal("Network.Server.Error.NotConnected", Tpl(popup, "_idInputTPL")._description.GetComponent<IVLocalizedText>().LocalizationKey);
        }
        finally { HostSettings.ServerUrl = url; http.Close(); }
    }

    [Fact]
    public void LogInShowsTheErrorAndRetriesAnOpenSession()
    {
        var id = Register();
        Assert.False(LogIn(id, "wrongpass1", out var failed));
        // The warning shows the server's message with its detail code appended in brackets.
        Assert.Equal("The password is incorrect. (602)", Get<IVLocalizedText>(failed, "_warningText").text);

        Assert.True(LogIn(id, "password1", out _));
        Assert.True(User.IsLogin && !User.IsGuest);
        Assert.Equal(id, User.UserName);
        // The successful login leaves the password saved in PlayerPrefs.
        Assert.Equal("password1", PlayerPrefs.GetString("userPW"));
        // The login activity reaches the server.
        Assert.True(Run(() => server.Activities(User.UUID).Any(a => (string)a["activity"] == "Login")));

        // The session is still open on the server: 605, sign out, then the retry logs in.
        int signouts = server.Log.Count(l => l.StartsWith("POST /v1/auth/signout"));
        Assert.True(LogIn(id, "password1", out _));
        // The second signin is answered 409 while the first session is still open, yet LogIn still
        // returns true after the retry.
        Assert.Contains(server.Log, l => l.StartsWith("POST /v1/auth/signin") && l.EndsWith("-> 409"));
        Assert.True(Run(() => server.Log.Count(l => l.StartsWith("POST /v1/auth/signout")) > signouts));
    }

    // The account page shows the signed-in user; a guest (from the login popup's guest button) gets dimmed sections.
    [Fact]
    public void AccountPageShowsTheUserAndDimsItForAGuest()
    {
        var id = Register();
        Assert.True(LogIn(id, "password1", out _));
        var page = HostObjects.Build(typeof(IVMyAccount), "IVMyAccount", false).GetComponent<IVMyAccount>();
        HostLoop.Step(1 / 60f);
        // The page shows the nickname, the e-mail and a point balance of "0" after one frame.
        Assert.Equal((User.Nickname, id + "@example.invalid", "0"), (Get<TMP_Text>(page, "_idText").text, Get<TMP_Text>(page, "_emailText").text, Get<TMP_Text>(page, "_pointText").text));
        Assert.True(Get<UnityEngine.UI.Button>(page, "_deleteAccountButton").gameObject.activeSelf);
        // Logs out on the server first, then locally.
        Call(cb => Api.Logout(id, cb));
        User.LogOut();

        bool clubs = false;
        // Club infos are loaded and awaited before the guest button is pressed.
        Manager<IVClubInfoManager>().GetClubInfosFromAddressable(() => clubs = true);
        Assert.True(Run(() => clubs));
        bool? closed = null;
        var login = Popup<IVLoginPopup>(r => closed = r);
        Get<UnityEngine.UI.Button>(login, "_guestButton").onClick.Invoke();
        // Checked without Run: the guest button closes the popup within the click itself.
        Assert.True(closed == true && User.IsGuest);
        // Deactivating and reactivating the page fires Unity's OnDisable and OnEnable again, so
        // the page redraws for the guest.
        page.gameObject.SetActive(false);
        page.gameObject.SetActive(true);
        Assert.All(Get<TMP_Text[]>(page, "_sectionTexts"), t => Assert.Equal("-", t.text));
        Assert.False(Get<UnityEngine.UI.Button>(page, "_deleteAccountButton").gameObject.activeSelf);
    }

    [Fact]
    public void LogOutThenChangePassword()
    {
        var id = Register();
        Assert.True(LogIn(id, "password1", out _));
        // Logout as IVMain does it: the local logout follows the server's answer.
        var res = Call(cb => Api.Logout(User.UserName, cb));
        Assert.True(res.IsSuccess);
        User.LogOut();
        Assert.False(User.IsLogin);
        Assert.Null(User.UUID);

        // A wrong current password gets 403 and a red field; the right one closes the popup.
        Assert.True(LogIn(id, "password1", out _));
        bool? closed = null;
        var popup = Popup<IVChangePasswordPopup>(r => closed = r);
        Field(popup, "_currentPWInput").text = "wrongpass1";
        Field(popup, "_newPWInput").text = "newpassword2";
        Field(popup, "_newPWInput2").text = "newpassword2";
        popup.OnOkButton();
        // Waits for both the localized error key and a 403 answer to PUT /v1/user in the server
        // log.
        Assert.True(Run(() => Tpl(popup, "_currentPWInput")._description.GetComponent<IVLocalizedText>().LocalizationKey == "Login.CreateProfile.Password.Wrong.CheckPW" && server.Log.Any(l => l.StartsWith("PUT /v1/user") && l.EndsWith("-> 403"))));
        Assert.Equal(IVGlobalConstants.IV_COLOR_ACCENT_RED, Tpl(popup, "_currentPWInput")._filed.color);
        Field(popup, "_currentPWInput").text = "password1";
        popup.OnOkButton();
        Assert.True(Run(() => closed == true));
        // With remember-me left on, the new password replaces the stored one.
        Assert.Equal("newpassword2", PlayerPrefs.GetString("userPW"));
        Call(cb => Api.Logout(id, cb));
        // The server now accepts the new password.
        Assert.True(Call(cb => Api.Login(id, "newpassword2", cb)).IsSuccess);
        // Signed in without remember-me, the new password is not kept either.
        Call(cb => Api.Logout(id, cb));
        User.LogOut();
        var login = Popup<IVLoginPopup>(r => closed = r);
        // Remember-me is turned off before logging in.
        Get<UnityEngine.UI.Toggle>(login, "_rememberMe").isOn = false;
        Field(login, "_idInputTPL").text = id;
        Field(login, "_pwInputTPL").text = "newpassword2";
        closed = null;
        Get<UnityEngine.UI.Button>(login, "_loginButton").onClick.Invoke();
        // A login without remember-me leaves userPW empty.
        Assert.True(Run(() => closed == true) && PlayerPrefs.GetString("userPW") == "", "login without remember-me");
        closed = null;
        popup = Popup<IVChangePasswordPopup>(r => closed = r);
        Field(popup, "_currentPWInput").text = "newpassword2";
        Field(popup, "_newPWInput").text = "newpassword3";
        Field(popup, "_newPWInput2").text = "newpassword3";
        popup.OnOkButton();
        Assert.True(Run(() => closed == true));
        // A password change made after such a login stores nothing either.
        Assert.Equal("", PlayerPrefs.GetString("userPW"));
    }

    [Fact]
    public void ProfileChangesReachTheServer()
    {
        Assert.True(LogIn(Register(), "password1", out _), "login");
        // The nickname popup checks the name, the server takes it, then the whole profile is sent.
        bool? closed = null;
        var popup = Popup<IVChangeNicknamePopup>(r => closed = r);
        Field(popup, "_input").text = "ab!";
        // Name checks answer at once, without a server call, so each is asserted without Run.
        popup.OnOkButton();
        Assert.Equal("NicknameChange.Description.Symbol", Tpl(popup, "_input")._description.GetComponent<IVLocalizedText>().LocalizationKey);
        Field(popup, "_input").text = "Stupid1";
        popup.OnOkButton();
        Assert.Equal("NicknameChange.Description.BadWord", Tpl(popup, "_input")._description.GetComponent<IVLocalizedText>().LocalizationKey);
        Field(popup, "_input").text = "Abcdefghijklm";
        popup.OnOkButton();
        // "Abcdefghijklm" has 13 letters, no symbol and no rejected word, so only its length is
        // refused.
        Assert.Equal("NicknameChange.Description.Lengh", Tpl(popup, "_input")._description.GetComponent<IVLocalizedText>().LocalizationKey);
        Field(popup, "_input").text = "Birdie42";
        popup.OnOkButton();
        Assert.True(Run(() => closed == true), "nickname popup");
        Assert.Equal("Birdie42", User.Nickname);
        // The log line carries the nickname and an emoji field, which shows the whole profile was
        // sent.
        Assert.True(Run(() => server.Log.Any(l => l.Contains("nickname=Birdie42 emoji="))), "whole profile sent");
        // Emoji, then handedness. Each change sends the whole profile; the requests are not ordered, so one at a time.
        User.Emoji = "Smile";
        // Waits for each change to reach the server before the next property is set.
        ServerProfile(p => (string)p["emoji"] == "Smile");
        User.Handed = HandedOption.Left;
        var profile = ServerProfile(p => (string)p["handed"] == "Left");
        Assert.Equal("Birdie42", (string)profile["nickname"]);
        Assert.NotNull((string)profile["settings"]);
    }

    static JObject ServerProfile(Func<JObject, bool> cond)
    {
        JObject p = null;
        // Each poll makes a new GetUserProfile request and keeps the last profile in p, so the
        // profile returned is the one that met the condition.
        Assert.True(Run(() => cond(p = (JObject)Call(cb => Api.GetUserProfile(User.UUID, cb)).data["profile"])), "server profile");
        return p;
    }

    static void TypeCoupon(IVCouponCodeRegisterPopup popup, string code)
    {
        var field = popup._input._inputField;
        // The text setter raises onValueChanged, so appending one character at a time feeds the
        // popup's per-keystroke handler as typing would; "abcdefghijklmnop" reaches the server as
        // "ABCD-EFGH-IJKL-MNOP".
        foreach (var c in code) field.text += c;
        field.onEndEdit.Invoke(field.text);
        // The end-of-edit event fires before OK is clicked, as it would when a user leaves the
        // field.
        popup._ok.onClick.Invoke();
    }

    [Fact]
    public void CouponAddsCreditsAndPlayingSpendsThem()
    {
        Assert.True(LogIn(Register(), "password1", out _));
        // Built before the coupon is used, so the label is present when the balance changes.
        var label = Manager<IVCreditUI>();
        // An unknown code shows the server's error text and logs the failure.
        var popup = Popup<IVCouponCodeRegisterPopup>();
        TypeCoupon(popup, "abcdefghijklmnop");
        Assert.True(Run(() => popup._input._description.text == "The coupon code is not valid. (606)"));
        Assert.Contains(server.Log, l => l.Contains("couponSerialNumber=ABCD-EFGH-IJKL-MNOP"));
        // A refused coupon is also recorded as an activity on the server.
        Assert.True(Run(() => server.Activities(User.UUID).Any(a => (string)a["activity"] == "Fail to Resister Coupon")));

        bool? closed = null;
        TypeCoupon(Popup<IVCouponCodeRegisterPopup>(r => closed = r), "welcome100");
        Assert.True(Run(() => closed == true && User.CreditBalance == 100));
        // The balance label follows.
        Assert.Equal("100", Get<TMP_Text>(label, "_creditText").text);

        // A hole's end charges one credit per player and waits until the balance drops.
        var courses = Manager<IVGolfCourseManager>();
        bool loaded = false;
        // The course list is loaded before the game scene manager is built.
        courses.StartCoroutine(courses.GetCourseInfoListFromAddressable(() => loaded = true));
        Assert.True(Run(() => loaded), "course list");
        var game = HostObjects.Build(typeof(IVGame2DSceneManager), "IVGame2DSceneManager", true).GetComponent<IVGameSceneManager>();
        // Fetches the private SpendCredit coroutine through reflection and runs it by hand.
        var spend = (IEnumerator)typeof(IVGameSceneManager).GetMethod("SpendCredit", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(game, null);
        int players = (int)IVGameSettingManager.GM_NumOfPlayer;
        // Only the first step runs, up to the coroutine's first yield; that step has to start the
        // charge.
        Assert.True(spend.MoveNext());
        Assert.True(Run(() => User.CreditBalance < 100));
        // One credit per player; with two players, 100 becomes 98.
        Assert.Equal(100 - players, User.CreditBalance);
        // The server wallet shows the same balance as the client.
        Assert.Equal(100 - players, int.Parse((string)Call(cb => Api.GetWallet(User.UUID, "", cb)).data["userCreditWallet"]["balance"]));
        Assert.True(Run(() => server.Activities(User.UUID).Any(a => (string)a["activity"] == "Credit Changed")));
    }

    [Fact]
    public void DeleteAccountNeedsThePassword()
    {
        var id = Register();
        Assert.True(LogIn(id, "password1", out _));
        bool? closed = null;
        var popup = Popup<IVDeleteAccountPopup>(r => closed = r);
        Field(popup, "_pwInputTPL").text = "wrongpass1";
        popup.OnContinueButtonClick();
        // A wrong password shows the server's message together with its code.
        Assert.True(Run(() => Tpl(popup, "_pwInputTPL")._description.text == "The password is incorrect. (602)"));
        Field(popup, "_pwInputTPL").text = "password1";
        popup.OnContinueButtonClick();
        CloseDescription();
        Assert.True(closed);
        // Deleting the account clears the saved user ID.
        Assert.Equal("", PlayerPrefs.GetString("userID", ""));
        var res = Call(cb => Api.Login(id, "password1", cb));
        // Logging in to the deleted account is refused the same way as an unknown ID.
        Assert.Equal((401, "601"), (res.statusCode, res.detailCode));
    }

    [Fact]
    public void FindIdPasswordAndResendTheMail()
    {
        var id = Register();
        // A known e-mail gets the "sent" notice; an unknown one the server's error text.
        bool? closed = null;
        var find = Popup<IVFindIDPopup>(r => closed = r);
        find.OnEmailInput("nobody@example.invalid");
        find._findButton.onClick.Invoke();
        // An unknown e-mail shows the server's text with its detail code.
        Assert.True(Run(() => find._description.text == "No account uses this e-mail. (610)"));
        find.OnEmailInput(id + "@example.invalid");
        find._findButton.onClick.Invoke();
        CloseDescription();
        Assert.True(closed);
        // The same server check with the ID as well.
        Assert.True(Call(cb => Api.FindPW(id, id + "@example.invalid", cb)).IsSuccess);
        // A fresh ID paired with a registered e-mail is refused with detail code 610.
        Assert.Equal("610", Call(cb => Api.FindPW(NewId(), id + "@example.invalid", cb)).detailCode);
        // The resend popup (the login popup's resend button opens it) sends the ID and e-mail; an empty e-mail is refused.
        bool? sent = null;
        var resend = Popup<IVResendTokenPopup>(r => sent = r);
        resend.OnIDInput(id);
        resend._findButton.onClick.Invoke();
        // With no e-mail entered, the field turns red at once and nothing is sent.
        Assert.Equal(IVGlobalConstants.IV_COLOR_ACCENT_RED, resend._emailInputTPL._filed.color);
        resend.OnEmailInput(id + "@example.invalid");
        resend._findButton.onClick.Invoke();
        CloseDescription();
        Assert.True(sent);
    }

    [Fact]
    public void ResponsesMapStatusBodyAndCode()
    {
        // An empty error body maps the status; a JSON error body keeps its code; a non-object body is invalid JSON.
        var missing = Call(cb => new Api.Request("nothing/").Get(cb));
        // An unknown path returns 404 with no body, so the error type comes from the status and
        // data stays null.
        Assert.Equal((false, 404, IVErrorType.NotFound), (missing.IsSuccess, missing.statusCode, missing.errorType));
        Assert.Null(missing.data);
        var refused = Call(cb => Api.Login(NewId(), "password1", cb));
        // A JSON error body supplies the detail code, so the error type keeps its default value.
        Assert.Equal((false, 401, "601", default(IVErrorType)), (refused.IsSuccess, refused.statusCode, refused.detailCode, refused.errorType));
        var array = Call(cb => new Api.Request("notice").Get(cb));
        // A body that is not a JSON object still counts as success, but it is flagged InvanlidJson
        // and leaves data null.
        Assert.Equal((true, IVErrorType.InvanlidJson), (array.IsSuccess, array.errorType));
        Assert.Null(array.data);
    }
}
