/*
 * Boots the game from the Intro scene through the host's scene table, with the AccountServer
 * fixture answering requests. It then checks what the start sequence leaves behind: the main scene
 * with a login popup, a CDN root picked from config by region, two notices with one urgent popup,
 * and localized text. The scene-loaded hook must be attached before LoadScene so that every scene
 * in the chain passes through Scenes.Loaded.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using UnityEngine;
using UnityEngine.Host;
using UnityEngine.SceneManagement;
using Xunit;
using static TestHost;

// The start to the main menu through the Player's scene table, the CDN region from the config,
// localization and notices, against the server stand-in.
public class StartTests : IClassFixture<AccountServer>
{

    [Fact]
    public void StartReachesMainWithTheLoginAndTheUrgentNotice()
    {
        TestHost.NewDataFolder();
        HostScenes.Table = Scenes.Roots;
        SceneManager.sceneLoaded += Scenes.Loaded;
        SceneManager.LoadScene("Intro");
        // Run keeps stepping the host until both the main scene and the login popup are present,
        // or until its limit of 60 runs out.
        Assert.True(Run(() => IVSceneController.CurrentScene == IVSceneEnum.MAIN_SCENE && UnityEngine.Object.FindObjectOfType<IVLoginPopup>() != null, 60), "Main scene with the login popup");

        // The region whose ping answered first gives the CDN root.
        var region = new System.Collections.Generic.Dictionary<string, string> { ["USA"] = "us_west", ["Europe"] = "eu_central", ["Asia"] = "kr_northeast" }[IVConfig.IV_GET_MAP_CDN_TEXT];
        // The config's cdn_url section is keyed by region code. The chosen root must equal that
        // entry's url and start with the host's server url.
        Assert.Equal(IVConfigManager.Instance.Config["cdn_url"][region]["url"].ToString(), IVConfig.IV_CDN_ROOT);
        Assert.StartsWith(HostSettings.ServerUrl, IVConfig.IV_CDN_ROOT);

        var notices = IVNotificationManager.Instance.notice.notices;
        Assert.Equal(2, notices.Count);
        var urgent = UnityEngine.Object.FindObjectsOfType<IVUrgentNoticePopup>();
        Assert.Single(urgent);
        // Single fails unless exactly one notice has the urgent category. The popup must show that
        // notice's title in one of its text components.
        Assert.Contains(urgent[0].GetComponentsInChildren<TMPro.TMP_Text>(), t => t.text == notices.Single(n => n.category == "urgent").title);

        Assert.Equal("Loading...", IVLocalizationManager.Localize("Scene.Loading"));
        // An unknown key yields an empty string rather than the key itself.
        Assert.Equal("", IVLocalizationManager.Localize("No.Such.Key"));
        IVLocalizationManager.Instance.ChangeLanguage(LanguageOption.Korean);
        Assert.Equal(LanguageOption.Korean, IVLocalizationManager.Instance.CurrentLanguage);
        // The test expects the same text for this key after switching to Korean as before.
        Assert.Equal("Loading...", IVLocalizationManager.Localize("Scene.Loading"));
    }
}
