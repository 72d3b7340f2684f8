// The host's part of Unity's player (stand-in): the Main scene's course and player panels on the game page (their buttons there,
// the course item prefab, the four player rows); the game scenes' scoreboard rows.
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.Host;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public static partial class Scenes
{
    // Registered on the scene table's first use, before the Main scene loads.
    static readonly bool gamePanels = Hook();

    static bool Hook() { SceneManager.sceneLoaded += (s, m) => { if (s.name == "Main") GamePanels(); else if (s.name.StartsWith("Game")) Scoreboard(); }; return true; }

    // Each panel's open button sits on the game page; a course item is a button with five level marks per rating; the player
    // rows show the four player assets. The panels start active, so that they wake (list the courses, set the playing rows by
    // the number of players) and close themselves.
    static void GamePanels()
    {
        if (!(Object.FindObjectOfType<IVHome>(true) is IVHome home) || !(Field(home, "_coursePanel") is IVGameCoursePanel courses) || courses.gameObject.activeSelf) return;
        var players = (IVGamePlayerPanel)Field(home, "_playerPanel");
        foreach (var (panel, button) in new (Component, string)[] { (courses, "_courseSelect"), (players, "_playerSetting") })
            ((Button)Field(panel, button)).transform.SetParent(panel.transform.parent, false);
        var item = HostObjects.Build(typeof(IVGolfCourseItem), "IVGolfCourseItem", true);
        foreach (var t in new[] { typeof(Button), typeof(IVImageChangeAnim) }) item.AddComponent(t);
        var gi = item.GetComponent<IVGolfCourseItem>();
        gi._levelCourse = Enumerable.Range(0, 5).Select(i => (Image)Make(typeof(Image), "Course" + i, item.transform)).ToArray();
        gi._levelGreen = Enumerable.Range(0, 5).Select(i => (Image)Make(typeof(Image), "Green" + i, item.transform)).ToArray();
        Put(courses, "_courseItemPrefab", item);
        var assets = (List<IVPlayerInfoSO>)Field(Object.FindObjectOfType<IVPlayerSOInitializer>(true), "_playerList");
        Put(players, "_playerList", assets.Select(p =>
        {
            var row = HostObjects.Build(typeof(IVPlayerSettingItem), "Player" + (p.ID + 1), true).GetComponent<IVPlayerSettingItem>();
            row.player = p;
            row.transform.SetParent(players.transform, false);
            return row;
        }).ToArray());
        courses.gameObject.SetActive(true);
        players.gameObject.SetActive(true);
    }

    // The scoreboard: the par row and a row for each of the four players (18 hole scores, the two nines' subtotals, total,
    // points, ranking).
    static void Scoreboard()
    {
        if (!(Object.FindObjectOfType<IVScoreBoard>(true) is IVScoreBoard board) || ((IVScoreBoard.ScoreboardItem)Field(board, "_parInfo")).scoreList?.Count > 0) return;
        IVScoreBoard.ScoreboardItem Row(string name, IVPlayerInfoSO p)
        {
            var go = new GameObject(name);
            go.transform.SetParent(board.transform, false);
            TMP_Text T(string n) => (TMP_Text)Make(typeof(TextMeshProUGUI), n, go.transform);
            return new IVScoreBoard.ScoreboardItem { player = p, colorImage = (Image)Make(typeof(Image), "Color", go.transform), playerGameObject = go, name = T("Name"),
                scoreList = Enumerable.Range(1, 18).Select(i => T("H" + i)).ToList(), subtotal = new List<TMP_Text> { T("Out"), T("In") }, total = T("Total"), points = T("Points"), rankingText = T("Ranking") };
        }
        Put(board, "_parInfo", Row("Par", null));
        Put(board, "_playerList", ((IVPlayerInfoSO[])Field(Object.FindObjectOfType<IVMinimap>(true), "_players")).Select(p => Row("Player" + (p.ID + 1), p)).ToList());
    }
}
