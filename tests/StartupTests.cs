/*
 * Drives the Player's startup from start to finish and compares the recorded notification names
 * with the expected order. It then checks UI state, fonts, atlases and the requests the served
 * copy received. Each test resets static state, calls Start with a callback that edits the package
 * folder before the first frame, then runs real-time-paced frames until a flag is set or the
 * message box opens. Variants remove version.txt, break the server list, leave the upgrade port
 * unserved, set local-test mode, or fake an iPhone with an older persistent version.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using JallaTor;
using JallaTor.Application;
using JallaTor.UI;
using Player;
using UnityEngine;
using Xunit;

// The startup: the Player's scene and frames against a temp copy of res/ and a served temp copy of
// stubs/UpgradeServer; a mediator on the facade records every notification in order.
public class StartupTests : IDisposable
{
    // Every notification name AppFacade declares, except the per-file extraction ones that App.Update repeats.
    static readonly string[] s_names = typeof(AppFacade).GetFields().Where(f => f.IsLiteral).Select(f => (string)f.GetValue(null))
        .Except(new[] { AppFacade.NOTI_STR_EXTRACT_RES_FILE, AppFacade.NOTI_STR_EXTRACT_RES_PROGRESS }).ToArray();

    // The desktop startup with no newer version, from App.Start to the fonts and atlas root.
    static readonly string[] s_happy =
    {
        "AppStartUp", "LoadPridetraText", "FetchVersionInfo", "SaveVersion", "FetchVersionInfoSuccess", "FetchConfigInfo",
        "FetchConfigInfoSucc", "UpgradeInfoFetchSuccess", "UpgradeFinish", "LoadPridetraConfig", "LoadDLL", "LoadCSharpConf",
        "LoadCSharpConfSuccess", "FetchServerURLInfo", "FetchServerListSuccess", "LuaScriptStartUp",
    };

    /// <summary>
    /// A unique root for each test instance, holding the iPhone test's streaming and persistent
    /// folders.
    /// </summary>
    readonly string m_tmp = Path.Combine(Path.GetTempPath(), "startuptests-" + Guid.NewGuid().ToString("N"));
    readonly NotificationRecorder m_recorder = new NotificationRecorder(s_names);
    string m_work;
    UpgradeServerCopy m_server;
    /// <summary>
    /// Set by the scene's script-startup hook; the tests take it as the sign that startup reached
    /// its end.
    /// </summary>
    bool m_engineStarted;

    /// <summary>
    /// The startup keeps singletons and caches in statics, so anything an earlier test left behind
    /// is cleared first.
    /// </summary>
    public StartupTests()
    {
        TestHarness.ResetStartup();
    }

    public void Dispose()
    {
        // Stays null in tests that serve nothing, such as the local test and the missing-version
        // test.
        if (m_server != null)
            m_server.Dispose();
        TestHarness.ResetStartup();
        // Either folder may never have been created (m_work is null if Start did not run), hence
        // the checks before the recursive delete.
        foreach (string dir in new[] { m_tmp, m_work })
            if (dir != null && Directory.Exists(dir))
                Directory.Delete(dir, true);
    }

    // The Player's work copy of res/ and its startup scene, with the recorder on the facade before App.Start.
    // prepare gets the package folder (res/webplayer of the copy) to change before the first frame.
    void Start(Action<string> prepare)
    {
        m_work = TestHarness.PrepareWorkCopy();
        prepare(Path.Combine(m_work, "res/webplayer"));
        // The recorder is registered before the scene is built so that the first notifications are
        // not missed.
        AppFacade.Instance.RegisterMediator(m_recorder);
        StartUpScene.Build().OnScriptStartUp = () => m_engineStarted = true;
    }

    // Game time runs no faster than real time, so a request's timeout (game time) is not reached before its reply.
    static void Run(Func<bool> done, string what)
    {
        // Up to 2000 frames of 0.01 game time, each sleeping about 9 ms, which gives roughly 20
        // seconds of real time before the assertion fails with the message.
        Assert.True(TestHarness.RunInRealTime(done, 2000, 0.01f), what);
        // Any exception the engine recorded during those frames fails the test as well.
        Assert.Null(Engine.LastException);
    }

    List<string> Seen()
    {
        return m_recorder.Names();
    }

    static MsgBox Box
    {
        get { return MsgBox.s_instance; }
    }

    static void ClickOk()
    {
        // Calls the OK button's click handler directly, as a tap would.
        Box.BtnOkListener.onClick(Box.BtnOkListener.gameObject);
    }

    [Fact]
    public void Startup_RunsEachStepInOrder_ToFontsAndAtlasRoot()
    {
        m_server = new UpgradeServerCopy(TestHarness.FreePort());
        Start(pkg => TestHarness.Configure(pkg, m_server.Port));
        Run(() => m_engineStarted, "EngineStart not reached");

        // The whole list must match in order, so a missing, extra or reordered notification fails.
        Assert.Equal(s_happy, Seen());
        StartUpFrame frame = StartUpFrame.s_instance;
        Assert.Equal("Initialising fonts", frame.LabelInfo.text);
        // The bar is expected at half, to three decimal places, when startup rests at font
        // initialisation.
        Assert.Equal(0.5f, frame.LoadingBar.value, 3);
        Assert.False(Box.Actived);
        Assert.NotNull(FontMgr.Instance.GetFont("TitleFont"));
        // The shipped atlases serve a frame through the App's hook.
        GameObject ui = new GameObject("Frame");
        // The two atlases named on a new frame go through the App's hook, and the callback flag
        // marks when they are loaded.
        ui.AddComponent<FrameAtlasInfo>().AtlasList = new List<string> { "CommonAtlas", "EmotionAtlas" };
        bool atlasesLoaded = false;
        App.Instance.OnLoadRequiredAtlas(ui, () => atlasesLoaded = true);
        Run(() => atlasesLoaded, "atlases not loaded");
        Assert.NotNull(AtlasMgr.Instance.GetAtlas("EmotionAtlas").spriteMaterial.mainTexture);
        Assert.NotNull(AppFacade.Instance.RetrieveProxy(JallaTor.Data.ProxyDef.PROXY_SERVER_LIST));
        // Both the upgrade index and the server list were requested; the list query carries
        // channel dev and version 1.0.0.0.
        Assert.NotEqual(0, m_server.Requests("/upgrade.json?guid="));
        Assert.NotEqual(0, m_server.Requests("/serverlist.json?channel=dev&version=1.0.0.0&platform="));
    }

    [Fact]
    public void Reloads_AfterStartup_FetchTheServerListAndLocalizationsAgain()
    {
        m_server = new UpgradeServerCopy(TestHarness.FreePort());
        Start(pkg => TestHarness.Configure(pkg, m_server.Port));
        Run(() => m_engineStarted, "EngineStart not reached");
        App app = App.Instance;
        // Counts the server-list requests the startup made so the reload's single extra request
        // can be told apart.
        int serverLists = m_server.Requests("/serverlist.json?"), urlReloads = 0, langReloads = 0;
        var loaded = new List<byte[]>();
        app.OnReloadServerURLSucc = () => urlReloads++;
        app.OnReloadLocalizationFinish = () => langReloads++;
        // Collects each localization payload the App delivers, for comparison with the file on
        // disk.
        app.OnLoadLocalization = loaded.Add;

        app.ReloadServerURL();
        app.ReloadLocalization();
        // Both reloads run at once, and the wait ends when each callback has fired once.
        Run(() => urlReloads == 1 && langReloads == 1, "reloads not finished");

        Assert.Equal(serverLists + 1, m_server.Requests("/serverlist.json?"));
        Assert.Equal(File.ReadAllBytes(Path.Combine(m_work, "res/webplayer/language/Localization.txt")), Assert.Single(loaded));
        // Only these two names follow the startup list: the URL reload sends FetchServerURLInfo
        // again, then comes ReloadLocalization.
        Assert.Equal(new[] { "FetchServerURLInfo", "ReloadLocalization" }, Seen().Skip(s_happy.Length));
    }

    [Fact]
    public void NoDependencyBundles_LocalizationsStillLoadBeforeTheFonts()
    {
        m_server = new UpgradeServerCopy(TestHarness.FreePort());
        Start(pkg =>
        {
            TestHarness.Configure(pkg, m_server.Port);
            string conf = Path.Combine(pkg, "pridetra_config.txt");
            // Replaces the one-entry dependency bundle list in the package config with an empty
            // list.
            File.WriteAllText(conf, File.ReadAllText(conf).Replace("[\"Depedencies.bundle\"]", "[]"));
        });
        Run(() => m_engineStarted, "EngineStart not reached");

        Assert.Equal(s_happy, Seen());
        Assert.Equal(0.5f, StartUpFrame.s_instance.LoadingBar.value, 3);   // the localizations' share is in
    }

    [Fact]
    public void MissingPackageVersion_FetchVersionInfoFailed_OpensBoxThatQuits()
    {
        Start(pkg =>
        {
            TestHarness.Configure(pkg, TestHarness.FreePort());
            // Without version.txt the names stop at FetchVersionInfoFailed, so the unserved port
            // is never contacted.
            File.Delete(Path.Combine(pkg, "version.txt"));
        });
        Run(() => Box.Actived, "no box");
        // Thirty more frames show that nothing follows the failure while the box is open.
        Engine.RunFrames(30);

        Assert.Equal(new[] { "AppStartUp", "LoadPridetraText", "FetchVersionInfo", "FetchVersionInfoFailed" }, Seen());
        Assert.Equal("Failed to get the version information, please check your network", Box.LabDescLabel.text);
        Assert.False(StartUpFrame.s_instance.LoadingBar.gameObject.activeSelf);
        ClickOk();
        // Clicking OK requests a quit instead of retrying.
        Assert.True(UnityEngine.Application.QuitRequested);
    }

    [Fact]
    public void UnreachableUpgradeUrl_ReconnectBox_RetriesTheQuery()
    {
        // A timeout of 1 instead of the 5 set by ResetStartup makes the request to the unserved
        // port fail fast.
        App.RequestTimeout = 1;
        int port = TestHarness.FreePort();
        Start(pkg => TestHarness.Configure(pkg, port));
        Run(() => Box.Actived, "no box");

        // The first seven names end at FetchConfigInfoSucc; the upgrade query fails next, so
        // UpgradeInfoFetchSuccess never comes.
        Assert.Equal(s_happy.Take(7), Seen());
        Assert.Equal(TextDef.NetworkError, Box.LabDescLabel.text);
        Assert.Equal("Reconnect", Box.BtnOkListener.GetComponentInChildren<UILabel>().text);

        // The server starts on the same port only now, so the Reconnect retry reaches it and the
        // full list follows, with no extra names from the failed attempt.
        m_server = new UpgradeServerCopy(port);
        ClickOk();
        Run(() => m_engineStarted, "EngineStart not reached after Reconnect");
        Assert.Equal(s_happy, Seen());
    }

    [Fact]
    public void ServerListWithoutServerList_ReconnectBox_RetriesTheList()
    {
        m_server = new UpgradeServerCopy(TestHarness.FreePort());
        // The list file has myList and lastLogin but no server list, so the first 14 names end at
        // FetchServerURLInfo without FetchServerListSuccess.
        File.WriteAllText(m_server.FilePath("serverlist.json"), "{ \"myList\": [1], \"lastLogin\": 1 }");
        Start(pkg => TestHarness.Configure(pkg, m_server.Port));
        Run(() => Box.Actived, "no box");

        Assert.Equal(s_happy.Take(14), Seen());
        Assert.Equal(TextDef.NetworkError, Box.LabDescLabel.text);
        Assert.Equal("Reconnect", Box.BtnOkListener.GetComponentInChildren<UILabel>().text);

        // Restoring the checkout's list before Reconnect lets the retry succeed; the server then
        // counts two list requests, the failed one and the retry.
        File.Copy(Path.Combine(TestHarness.Checkout, "stubs/UpgradeServer/serverlist.json"), m_server.FilePath("serverlist.json"), true);
        ClickOk();
        Run(() => m_engineStarted, "EngineStart not reached after Reconnect");
        Assert.Equal(s_happy, Seen());
        Assert.Equal(2, m_server.Requests("/serverlist.json"));
    }

    [Fact]
    public void LocalTest_StopsAfterCSharpConfigs()
    {
        // No server: a local test contacts no URL.
        Start(pkg => TestHarness.Configure(pkg, TestHarness.FreePort(), localTest: true));
        // The wait watches the recorded names because a local test never reaches the engine-start
        // hook.
        Run(() => Seen().Contains("LoadCSharpConfSuccess"), "configs not loaded");
        // Sixty more frames confirm that nothing follows LoadCSharpConfSuccess.
        Engine.RunFrames(60);

        // UpgradeInfoFetchSuccess through LoadDLL are skipped, so after FetchConfigInfoSucc only
        // the two C# config steps come.
        Assert.Equal(s_happy.Take(7).Concat(new[] { "LoadCSharpConf", "LoadCSharpConfSuccess" }), Seen());
        Assert.False(Box.Actived);
        Assert.False(m_engineStarted);
    }

    [Fact]
    public void OlderPersistentVersion_OnIPhone_ExtractsResZipAndStartsFromIt()
    {
        m_server = new UpgradeServerCopy(TestHarness.FreePort());
        // Both folders sit under m_tmp so that Dispose removes them.
        string stream = Path.Combine(m_tmp, "stream"), persistent = Path.Combine(m_tmp, "persistent");
        string persistentRes = Path.Combine(persistent, "res/ios");
        Start(webplayer =>
        {
            // The package holds only what is read from it (texts, version, settings); the bundles come from res.zip.
            string pkg = Directory.CreateDirectory(Path.Combine(stream, "res/ios")).FullName;
            foreach (string file in new[] { "version.txt", "pridetra_text.txt" })
                File.Copy(Path.Combine(webplayer, file), Path.Combine(pkg, file));
            TestHarness.Configure(pkg, m_server.Port);
            File.Copy(Path.Combine(TestHarness.Checkout, "res/res.zip"), Path.Combine(stream, "res.zip"));
            Directory.CreateDirectory(persistentRes);
            File.WriteAllText(Path.Combine(persistentRes, "version.txt"), "0.9.0.0");
            File.WriteAllText(Path.Combine(persistentRes, "stale.txt"), "old");
            // The platform and both paths are set inside prepare, before the first frame, so the
            // startup sees them from its first step on.
            UnityEngine.Application.platform = RuntimePlatform.IPhonePlayer;
            UnityEngine.Application.streamingAssetsPath = stream;
            UnityEngine.Application.persistentDataPath = persistent;
        });
        Run(() => m_engineStarted, "EngineStart not reached");

        // ExtractResource comes right after FetchVersionInfoSuccess, the fifth name, and the rest
        // follows unchanged; the per-file extraction names are not recorded.
        Assert.Equal(s_happy.Take(5).Concat(new[] { "ExtractResource" }).Concat(s_happy.Skip(5)), Seen());
        Assert.False(File.Exists(Path.Combine(persistentRes, "stale.txt")));
        Assert.True(File.Exists(Path.Combine(persistentRes, "font/TitleFont.bundle")));
        // After extraction the persistent version matches the package's 1.0.0.0.
        Assert.Equal("1.0.0.0", File.ReadAllText(Path.Combine(persistentRes, "version.txt")).Trim());
        // The package folder holds no bundles, so this font can only have come from the extracted
        // files.
        Assert.NotNull(FontMgr.Instance.GetFont("TitleFont"));
    }
}
