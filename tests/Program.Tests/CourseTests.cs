using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading;
using UnityEngine;
using UnityEngine.Host;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using VELSALIO.Web;
using Xunit;
using static TestHost;

// Course play on the shipped 2D course (Lakeside: a shared par-3 hole from src/Content; spot lists and blank pictures from the
// server stand-in's cdn folder), through the Game scene as the Player's scene table builds it; then the scoring rules.
public class CourseTests : CoursePlay, IClassFixture<AccountServer>
{
    readonly AccountServer server;

    public CourseTests(AccountServer server)
    {
        this.server = server;
        // The player setting's result: two players playing, from the front tee.
        foreach (var p in players) (p.tee, p.level) = (TeeOption.Front, LevelOption.Amature);
        // The 2D course and its halves.
        Settings();
    }

    static void Settings()
    {
        IVGameSettingManager.GM_Course = 1;
        IVGameSettingManager.GM_Front9Hole = 0;
        IVGameSettingManager.GM_Back9Hole = 1;
        IVGameSettingManager.GM_NumOfPlayer = GM_NumOfPlayerOption._2;
        IVGameSettingManager.GM_WindStrength = GM_WindStrengthOption.None;
    }


    // The course list gives the 2D course; the game page's half button lists its nines and picks one (the front on Forest
    // moves the back to Lake), and the round then plays the course's holes 10..18 before 1..9, with their pars.
    [Fact]
    public void CourseAndHalvesGiveTheHoleNumbersAndPars()
    {
        Assert.Equal("Lakeside", Course.CurrentGCInfo.key);
        SignIn(false);
        OpenGamePage().transform.Find("GM_Front9Hole").GetComponent<Button>().onClick.Invoke();
        var radios = UnityEngine.Object.FindObjectOfType<IVGameSettingPopupSelectInt>().GetComponentsInChildren<IVSelectOptionRadioToggle>();
        Assert.Equal(new[] { "Lake", "Forest" }, radios.Select(r => ((IVLocalizedText)typeof(IVSelectOptionRadioToggle).GetField("_title", Any).GetValue(r)).text));
        radios[1].GetComponent<Toggle>().isOn = true;
        Assert.Equal((1, 0), (IVGameSettingManager.GM_Front9Hole, IVGameSettingManager.GM_Back9Hole));
        LoadGame();
        Assert.Equal(10, Course.CourseNum);
        Assert.Contains("/lakeside/h10/", IVGameData.CurrentPlayer.nextShotURL);
        Course.HoleNum = 9;
        Assert.Equal(1, Course.CourseNum);
        Assert.Equal(3, Course.CurrentHolePar);
        Assert.Equal(54, Course.GetParInfoArray().Sum());
    }

    // The Main scene's game page, opened by the home row's game button.
    static IVMainMenuPanelGame OpenGamePage()
    {
        SceneManager.LoadScene("Main");
        HostLoop.Step(1 / 30f); HostLoop.Step(1 / 30f);
        var home = UnityEngine.Object.FindObjectOfType<IVHome>();
        ((Button[])typeof(IVHome).GetField("_buttons", Any).GetValue(home))[3].onClick.Invoke();
        HostLoop.Step(1 / 30f);
        return UnityEngine.Object.FindObjectOfType<IVMainMenuPanelGame>();
    }

    // The entrance popup lets a round start only with a credit per hole and player.
    [Fact]
    public void CreditGateNeedsAHoleTimesPlayersCredits()
    {
        // A signed-in user's credit wallet.
        var user = typeof(IVUserManager).GetField("_user", Any).GetValue(Manager<IVUserManager>());
        user.GetType().GetField("wallets").SetValue(user, new[] { new VELSALIO.Model.UserWallet { type = "Credit", balance = 0 } });
        IVUserManager.Instance.CreditBalance = 35;
        var popup = IVPopupManager.CreatePopup(HostObjects.Build(typeof(IVGameSceneEntrancePopup), "IVGameSceneEntrancePopup", true), (bool r) => { }).GetComponent<IVGameSceneEntrancePopup>();
        popup.Set(GM_Hole.HOLE_TEST1);
        Assert.False(((Button)typeof(IVGameSceneEntrancePopup).GetField("_playButton", Any).GetValue(popup)).interactable);
        Assert.True(((GameObject)typeof(IVGameSceneEntrancePopup).GetField("_creditAlert", Any).GetValue(popup)).activeSelf);

        IVUserManager.Instance.CreditBalance = 36;
        var ok = IVPopupManager.CreatePopup(HostObjects.Build(typeof(IVGameSceneEntrancePopup), "IVGameSceneEntrancePopup", true), (bool r) => { }).GetComponent<IVGameSceneEntrancePopup>();
        ok.Set(GM_Hole.HOLE_TEST1);
        Assert.True(((Button)typeof(IVGameSceneEntrancePopup).GetField("_playButton", Any).GetValue(ok)).interactable);
    }

    // The Game scene loads the first hole from the content (onemesh, tees, centre line), places the cup on the green,
    // loads the hole's spot lists from the server and puts each player's ball on the tee spot; the farthest player starts.
    // The remote's Right key turns the view (the tee's cube view) right of the target, a degree a step.
    [Fact]
    public void FirstHoleIsSetUpFromTheContentAndTheCdn()
    {
        LoadGame();
        var hole = UnityEngine.Object.FindObjectOfType<IVHoleAssetController>();
        Assert.Equal("Lakeside01_onemesh", hole.Onemesh.name);
        Assert.Equal(new Vector3(0, 0, 10), hole.GetTeePosition(TeeOption.Front));
        Assert.Equal(6, hole.MapcenterPoints.Length);
        var cup = IVGameData.HolecupPosition;
        Assert.InRange(cup.x, -10f, 10f);
        Assert.InRange(cup.z, 120f, 140f);
        Assert.Equal((int)IVFieldChecker.MaskType.MT_GREEN, IVFieldChecker.GetFieldMask(cup));
        foreach (var p in players.Take(2))
        {
            Assert.Contains("/lakeside/h01/map_c/", p.nextShotURL);
            Assert.Equal(0, p.stopBallPos.z % 5, 3);
            Assert.InRange(p.remainDistance, 80f, 140f);
        }
        Assert.Equal(players.Take(2).Max(p => p.remainDistance), IVGameData.CurrentPlayer.remainDistance);
        var cam = ((Camera)typeof(IVSceneManager).GetField("_shotCam", Any).GetValue(UnityEngine.Object.FindObjectOfType<IVGame2DSceneManager>())).transform;
        var yaw = cam.eulerAngles.y;
        IR(106);
        Assert.True(IVGameData.RotateDirection > 0 && Mathf.Approximately(Mathf.DeltaAngle(yaw, cam.eulerAngles.y), IVGameData.RotateDirection), "turned right");
        // A bound picture that the CDN lacks (its error is ignored) still ends the bound cube's setup.
        var cubes = UnityEngine.Object.FindObjectOfType<IVCubemapController>();
        cubes.StartCoroutine(cubes.SetupBoundCubemap(IVGameData.CurrentPlayer.nextShotURL.Replace("/map_c/", "/none/"), Vector3.zero));
        Assert.True(Run(() => cubes.SetBoundCubeDone, 10), "bound cube set up");
    }

    static void LoadGame() => LoadGame("Game", IVSceneEnum.GAME_SCENE);


    // A shot from the sensor's data through the Game scene's shot checker: the ball flies and stops, the stroke counts,
    // the lie is read and the next view is set up for the player farthest from the cup.
    [Fact]
    public void ShotThroughTheShotCheckerCountsAndTurnsToTheNextPlayer()
    {
        LoadGame();
        var first = IVGameData.CurrentPlayer;
        float before = first.remainDistance;
        Assert.True(Swing(25, 28, 0, 8000, IVGameEventEnum.InitializedScene), "next player's view");
        Assert.Equal(1, first.shotCount);
        Assert.False(first.isTeeShot);
        Assert.True(first.remainDistance < before);
        Assert.NotNull(first.nextShotURL);
        // Short of the green: the other player, still on the tee, is farther.
        Assert.False(first.isPutt);
        Assert.Same(players.Take(2).Single(p => p != first), IVGameData.CurrentPlayer);
    }

    // A shot into the water right of the fairway: the checker drops the ball beside it, on the fairway by the escape pole, and
    // the hazard adds a stroke.
    [Fact]
    public void HazardDropAddsAStrokeAndPlaysFromBesideTheHazard()
    {
        LoadGame();
        var first = IVGameData.CurrentPlayer;
        Assert.True(Swing(30, 28, 25, 8000, IVGameEventEnum.Hazard, 0), "Hazard");
        Assert.Equal(2, first.shotCount);
        Assert.False(IVFieldChecker.IsHazard(first.stopBallPos) || IVFieldChecker.IsOB(first.stopBallPos));
        Assert.Equal((int)IVFieldChecker.MaskType.MT_FAIRWAY, IVFieldChecker.GetFieldMask(first.stopBallPos));
    }

    // The remote's Menu key opens one in-game menu, also in a round started after another: the earlier scene's caller is gone.
    [Fact]
    public void MenuKeyOpensOneInGameMenuInANewRound()
    {
        LoadGame();
        LoadGame();
        IR(139);
        Assert.Single(UnityEngine.Object.FindObjectsOfType<IVInGameMenuPopup>());
    }

    // A Game scene's player controller with the two players on hole 1 (par 3) and the current player.
    IVPlayerController Hole()
    {
        var pc = Manager<IVPlayerController>();
        HostLoop.Step(1 / 30f);
        Course.InitGameCourse(0, 1);
        Course.HoleNum = 0;
        foreach (var p in players.Take(2)) { p.Reset(); p.scoreArray = new int[18]; p.holeEnd = p.isPutt = false; p.shotCount = 0; }
        // A new current player: the balls of an earlier scene stop listening for Shot.
        IVGameData.CurrentPlayer = players[0];
        IVGameEvent.RaiseEvent(IVGameEventEnum.SetPlayer);
        return pc;
    }

    // Stroke counting: each shot counts; OB adds one (and replays from where it was played), a hazard adds one.
    [Fact]
    public void StrokesCountShotsAndPenalties()
    {
        Hole();
        var p = players[0];
        p.stopBallPos = new Vector3(0, 0, 10);
        IVGameEvent.RaiseEvent(IVGameEventEnum.Shot);
        Assert.Equal(1, p.shotCount);
        p.stopBallPos = new Vector3(50, 0, 90);
        IVGameEvent.RaiseEvent(IVGameEventEnum.OB);
        Assert.Equal(2, p.shotCount);
        Assert.Equal(new Vector3(0, 0, 10), p.stopBallPos);
        Assert.True(p.isTeeShot);
        IVGameEvent.RaiseEvent(IVGameEventEnum.Shot);
        IVGameData.ShotResult.StopPosition = new Vector3(0, 0, 100);
        IVGameEvent.RaiseEvent(IVGameEventEnum.Hazard);
        Assert.Equal(4, p.shotCount);
        Assert.Equal(new Vector3(0, 0, 100), p.stopBallPos);
        Assert.False(p.holeEnd);
        // The next penalty reaches double par less one (5 on a par 3): the hole ends at double par, scored +3.
        IVGameEvent.RaiseEvent(IVGameEventEnum.OB);
        Assert.True(p.holeEnd);
        Assert.Equal(6, p.shotCount);
        Assert.Equal(3, p.score);
        Assert.Equal(3, p.scoreArray[0]);
    }

    // The double-par cap: a hole ends at double par, scored +par.
    [Fact]
    public void DoubleParCapEndsTheHoleAtTwiceThePar()
    {
        Hole();
        var p = players[0];
        p.shotCount = 5; // the fifth stroke played
        IVGameEvent.RaiseEvent(IVGameEventEnum.ShotDone);
        Assert.True(p.holeEnd);
        Assert.Equal(6, p.shotCount);
        Assert.Equal(3, p.score);
        Assert.Equal(6, p.subTotal9);
    }

    // Score names against par (the hole-out banner).
    [Fact]
    public void ScoreNamesAreCountedAgainstPar()
    {
        var ui = Manager<IVShotDoneUI>();
        var notice = typeof(IVShotDoneUI).GetMethod("GetNotice", Any);
        string Name(int score, bool doublePar = false, bool one = false) => (string)notice.Invoke(ui, new object[] { score, doublePar, one });
        Assert.Equal("BIRDIE", Name(-1));
        Assert.Equal("PAR", Name(0));
        Assert.Equal("BOGEY", Name(1));
        Assert.Equal("DOUBLE BOGEY", Name(2));
        Assert.Equal("EAGLE", Name(-2));
        Assert.Equal("HOLE IN ONE", Name(-2, false, true));
        Assert.Equal("DOUBLE PAR", Name(-2, true, true));
    }

    // Turn order: farthest from the cup first, players on the green after those off it, finished players last.
    [Fact]
    public void TurnOrderIsFarthestFirst()
    {
        var pc = Hole();
        IVGameSettingManager.GM_PlayerOrder = GM_PlayerOrderOption.Normal;
        players[0].remainDistance = 40; players[1].remainDistance = 90;
        Assert.Same(players[1], pc.GetNextPlayer());
        players[1].isPutt = true;
        Assert.Same(players[0], pc.GetNextPlayer());
        players[0].holeEnd = true;
        Assert.Same(players[1], pc.GetNextPlayer());
    }

    // Hole-in (the cup's trigger raises HoleIn): the hole ends and is scored against par; the signed-in first player
    // earns points by the result (a birdie: 20).
    [Fact]
    public void HoleInScoresAgainstParAndEarnsPoints()
    {
        Hole();
        typeof(IVUserManager).GetProperty("IsGuest").SetValue(Manager<IVUserManager>(), false);
        var p = players[0];
        Assert.Equal(0, p.ID);
        p.shotCount = 2;
        IVGameEvent.RaiseEvent(IVGameEventEnum.HoleIn);
        Assert.True(p.holeEnd);
        Assert.Equal(-1, p.score);
        Assert.Equal(-1, p.scoreArray[0]);
        Assert.Equal(20, p.earnPoints);
        Assert.True(IVGameData.NeedReplay);
    }

    // Concede (the ball inside the concede zone): one stroke is added and the hole ends; the next turn goes to the other player.
    [Fact]
    public void ConcedeAddsAStrokeAndEndsTheHole()
    {
        var pc = Hole();
        typeof(IVUserManager).GetProperty("IsGuest").SetValue(Manager<IVUserManager>(), true);
        var p = players[0];
        p.shotCount = 4;
        IVGameEvent.RaiseEvent(IVGameEventEnum.Concede);
        Assert.True(p.holeEnd);
        Assert.Equal(5, p.shotCount);
        Assert.Equal(2, p.score);
        Assert.Equal(0, p.earnPoints);
        Assert.Same(players[1], pc.GetNextPlayer());
    }

    // The round's end (GameEnd after the last hole's credits) shows the winner, the fewest strokes, and the scoreboard
    // with its way back to Main.
    [Fact]
    public void RoundEndShowsTheWinnerAndTheScoreboard()
    {
        LoadGame();
        (players[0].totalShotCount, players[0].totalScore, players[1].totalShotCount, players[1].totalScore) = (60, 6, 55, 1);
        IVGameEvent.RaiseEvent(IVGameEventEnum.GameEnd);
        var winner = UnityEngine.Object.FindObjectOfType<IVWinnerUI>();
        Assert.True(((GameObject)typeof(IVWinnerUI).GetField("_winnerText", Any).GetValue(winner)).activeSelf);
        Assert.Same(players[1], UnityEngine.Object.FindObjectOfType<IVPlayerController>().playerInfo[0]);
        var board = UnityEngine.Object.FindObjectOfType<IVScoreBoard>(true);
        Assert.True(board.gameObject.activeSelf);
        Assert.True(((Button)typeof(IVScoreBoard).GetField("_backButton", Any).GetValue(board)).gameObject.activeSelf);
        var rows = (List<IVScoreBoard.ScoreboardItem>)typeof(IVScoreBoard).GetField("_playerList", Any).GetValue(board);
        Assert.Equal(new[] { "6", "1" }, players.Take(2).Select(p => rows.Single(r => r.player == p).total.text));
    }

    // A saved round comes back with its settings, hole, wind, cup and players.
    [Fact]
    public void SaveAndResumeRoundTrip()
    {
        Hole();
        var save = Manager<IVGameSaveManager>();
        Course.HoleNum = 4;
        players[0].score = 2; players[0].totalScore = 5; players[0].scoreArray[3] = 2;
        IVGameData.WindSpeed = 3.5f; IVGameData.WindDirection = 120f;
        IVGameData.HolecupPosition = new Vector3(1.5f, 0, 131.25f);
        save.Save();

        IVGameSettingManager.GM_Course = 0; IVGameSettingManager.GM_NumOfPlayer = GM_NumOfPlayerOption._1;
        players[0].totalScore = 0; players[0].scoreArray[3] = 0; IVGameData.Reset();
        save.CheckSavedData();
        Assert.True(IVGameSaveManager.HasSavedData);
        save.LoadGameSetting(); save.LoadHoleNum(); save.LoadGameData(); save.LoadPlayerInfo();
        Assert.Equal(1, IVGameSettingManager.GM_Course);
        Assert.Equal(GM_NumOfPlayerOption._2, IVGameSettingManager.GM_NumOfPlayer);
        Assert.Equal(3, Course.HoleNum); // one less: the hole change that follows advances to it
        Assert.Equal(3.5f, IVGameData.WindSpeed);
        Assert.Equal(new Vector3(1.5f, 0, 131.25f), IVGameData.HolecupPosition);
        Assert.Equal(5, players[0].totalScore);
        Assert.Equal(2, players[0].scoreArray[3]);
        save.LoadDone();
        save.CheckSavedData();
        Assert.False(IVGameSaveManager.HasSavedData);
    }

    static Api.Response Call(Action<Action<Api.Response>> send)
    {
        Api.Response r = null;
        send(x => r = x);
        Assert.True(Run(() => r != null), "no response");
        return r;
    }

    // A new user signed in as the login popup leaves it, with the coupon's credits if asked, through the server.
    static string SignIn(bool coupon)
    {
        var um = Manager<IVUserManager>();
        if (um.PlayerInfo == null) typeof(IVUserManager).GetField("_playerInfo", Any).SetValue(um, HostObjects.Build(typeof(IVUserManager), "IVUserManager", true).GetComponent<IVUserManager>().PlayerInfo);
        var id = "c" + Guid.NewGuid().ToString("N").Substring(0, 10);
        Assert.True(Call(cb => Api.Register(id, "password1", id + "@example.invalid", cb)).IsSuccess);
        var uuid = Call(cb => Api.Login(id, "password1", cb)).data["uuid"].ToString();
        um.Login(Call(cb => Api.GetUserProfile(uuid, cb)).data.ToString());
        if (coupon) Assert.True(Call(cb => Api.CouponRegister(IVUserManager.Instance.UUID, "", "WELCOME100", cb)).IsSuccess);
        IVUserManager.Instance.CreditBalance = Wallet();
        // The user's own settings came with the profile; the round's are set again, as the game page does.
        Settings();
        return id;
    }

    static int Wallet() => int.Parse((string)Call(cb => Api.GetWallet(IVUserManager.Instance.UUID, "", cb)).data["userCreditWallet"]["balance"]);

    // The Game scene with a counter of its player views (InitializedScene), listening before the scene's own listeners.
    int views;
    void LoadCounted()
    {
        UnityEngine.Events.UnityAction on = () => views++;
        IVGameEvent.AddListener(IVGameEventEnum.InitializedScene, on);
        LoadGame();
    }

    // Each player in turn holes out with a par conceded (the cup's concede zone), and the shot ends; the next player's view
    // follows, and after the last the hole's charge.
    void ConcedeHole()
    {
        for (int i = 0; i < 2; i++)
        {
            int seen = views;
            IVGameData.CurrentPlayer.shotCount = 2;
            IVGameEvent.RaiseEvent(IVGameEventEnum.Concede);
            IVGameEvent.RaiseEvent(IVGameEventEnum.ShotDone);
            if (i == 0) Assert.True(Run(() => views > seen, 30), "next player's view");
        }
    }

    // When the last player's hole ends, the server charges a credit per player, and only then the next hole starts.
    [Fact]
    public void EachHoleChargesACreditPerPlayerBeforeTheNextHole()
    {
        SignIn(true);
        LoadCounted();
        for (int hole = 1; hole <= 2; hole++)
        {
            ConcedeHole();
            int seen = views;
            Assert.True(Run(() => views > seen && Course.HoleNum == hole, 40), "next hole");
            Assert.Equal(100 - 2 * hole, IVUserManager.Instance.CreditBalance);
            Assert.Equal(100 - 2 * hole, Wallet());
            Assert.All(players.Take(2), p => Assert.False(p.holeEnd));
        }
        Assert.True(Run(() => server.Activities(IVUserManager.Instance.UUID).Count(a => (string)a["activity"] == "Credit Changed") == 2));
    }

    // A charge the server refuses (no credits) shows the error popup; its retry charges again, and the hole waits meanwhile.
    [Fact]
    public void RefusedChargeShowsTheErrorPopupWithRetry()
    {
        SignIn(false);
        LoadCounted();
        ConcedeHole();
        IVErrorPopup popup = null;
        Assert.True(Run(() => (popup = UnityEngine.Object.FindObjectOfType<IVErrorPopup>()) != null, 20), "error popup");
        int charges = server.Log.Count(l => l.Contains("credit/use"));
        ((Button)typeof(IVErrorPopup).GetField("_retryButton", Any).GetValue(popup)).onClick.Invoke();
        Assert.True(Run(() => server.Log.Count(l => l.Contains("credit/use")) > charges && UnityEngine.Object.FindObjectOfType<IVErrorPopup>() != null, 20), "retried");
        Assert.Equal(0, Course.HoleNum);
        Assert.Equal(0, Wallet());
    }

    // After a shot, the next view offers the previous player a mulligan; using it puts that player back before the shot.
    [Fact]
    public void MulliganTakesTheLastShotBack()
    {
        LoadCounted();
        var first = IVGameData.CurrentPlayer;
        var tee = first.stopBallPos;
        var s = IVGameData.ShotData;
        s.Speed = 25; s.Angle = 28; s.Direction = 0; s.SpinRate = 8000; s.SpinAxis = 0; s.IsPutt = false;
        int seen = views;
        IVGameEvent.RaiseEvent(IVGameEventEnum.Shot);
        Assert.True(Run(() => views > seen, 90), "next player's view");
        Assert.Equal(1, first.shotCount);
        var ui = UnityEngine.Object.FindObjectOfType<IVMulliganUI>();
        Assert.True(((GameObject)typeof(IVMulliganUI).GetField("_parentUI", Any).GetValue(ui)).activeSelf);
        ((Button)typeof(IVMulliganUI).GetField("_button", Any).GetValue(ui)).onClick.Invoke();
        var popup = UnityEngine.Object.FindObjectOfType<IVMulliganPopup>();
        seen = views;
        popup.OnClickUseButton();
        Assert.True(Run(() => views > seen, 30), "view again");
        Assert.Same(first, IVGameData.CurrentPlayer);
        Assert.Equal(0, first.shotCount);
        Assert.Equal(tee, first.stopBallPos);
        Assert.Equal(2, first.mulligan);
        Assert.True(first.useMulligan);
    }

    // The game page's player panel adds a player, names them and sets their level; its rows hold the round's player
    // assets, each saved; a third player is added and removed again.
    [Fact]
    public void PlayerPanelAddsAndNamesAPlayer()
    {
        players[1].isPlaying = false;
        SignIn(false);
        IVGameSettingManager.GM_NumOfPlayer = GM_NumOfPlayerOption._1;
        OpenGamePage();
        var panel = UnityEngine.Object.FindObjectOfType<IVGamePlayerPanel>(true);
        foreach (var b in new[] { "_playerSetting", "_addPlayer" }) ((Button)typeof(IVGamePlayerPanel).GetField(b, Any).GetValue(panel)).onClick.Invoke();
        Assert.Equal(GM_NumOfPlayerOption._2, IVGameSettingManager.GM_NumOfPlayer);
        var row = panel.GetComponentsInChildren<IVPlayerSettingItem>().Last();
        Assert.Same(players[1], row.player);
        Assert.True(players[1].isPlaying);
        row.nicknameButton.onClick.Invoke();
        var popup = UnityEngine.Object.FindObjectOfType<IVPlayerNicknamePopup>();
        var field = ((IVInputfieldTemplate)typeof(IVPlayerNicknamePopup).GetField("_input", Any).GetValue(popup))._inputField;
        field.text = "Robert";
        field.onEndEdit.Invoke("Robert");
        ((Button)typeof(IVPlayerNicknamePopup).GetField("_okButton", Any).GetValue(popup)).onClick.Invoke();
        Assert.Equal("Robert", players[1].nickname);
        Assert.Contains("Robert", PlayerPrefs.GetString("Player1"));
        HostLoop.Step(1 / 30f);
        row.levelButton.onClick.Invoke();
        UnityEngine.Object.FindObjectOfType<IVSelectDescriptionPopup>().GetComponentsInChildren<IVSelectOptionRadioToggle>()[2].GetComponent<Toggle>().isOn = true;
        Assert.Equal(LevelOption.Pro, players[1].level);
        ((Button)typeof(IVGamePlayerPanel).GetField("_addPlayer", Any).GetValue(panel)).onClick.Invoke();
        panel.GetComponentsInChildren<IVPlayerSettingItem>().Last().subButton.onClick.Invoke();
        Assert.Equal(GM_NumOfPlayerOption._2, IVGameSettingManager.GM_NumOfPlayer);
        Assert.False(players[2].isPlaying);
    }
}
