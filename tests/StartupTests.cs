using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using JallaTor;
using JallaTor.Application;
using JallaTor.Command;
using JallaTor.Common;
using JallaTor.Net;
using JallaTor.UI;
using Player;
using PureMVC.Interfaces;
using PureMVC.Patterns;
using UnityEngine;
using UnityFramework.Resource;
using Xunit;

// Job 1, the startup: the Player's scene and frames against a temp copy of res/ and python3's http.server
// serving a temp copy of stubs/UpgradeServer; a mediator on the facade records every notification in order.
public class StartupTests : IDisposable
{
    const BindingFlags Any = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static;
    static readonly string s_checkout = FindCheckout();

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

    readonly string m_tmp = Path.Combine(Path.GetTempPath(), "startuptests-" + Guid.NewGuid().ToString("N"));
    readonly List<string> m_seen = new List<string>();
    readonly List<string> m_requests = new List<string>();
    string m_work;
    Process m_server;
    bool m_engineStarted;

    public StartupTests()
    {
        ResetStartup();
    }

    public void Dispose()
    {
        if (m_server != null && !m_server.HasExited)
        {
            m_server.Kill();
            m_server.WaitForExit();
        }
        ResetStartup();
        foreach (string dir in new[] { m_tmp, m_work })
            if (dir != null && Directory.Exists(dir))
                Directory.Delete(dir, true);
    }

    // The static state a startup leaves behind: engine objects, facade, singletons, caches and the stand-in's platform.
    static void ResetStartup()
    {
        Engine.Reset();
        App.IsRunning = true;
        App.RequestTimeout = 5;
        typeof(Facade).GetField("m_instance", Any).SetValue(null, null);
        foreach (Type t in new[] { typeof(App), typeof(UIMgr), typeof(RPCMgr), typeof(FontMgr), typeof(AtlasMgr) })
            t.GetField("s_instance", Any).SetValue(null, null);
        MsgBox.s_instance = null;
        StartUpFrame.s_instance = null;
        UFResource.DeInit();
        JallaTor.Common.Logger.DEBUG = false;
        typeof(RPCMgr).Assembly.GetType("JallaTor.Net.StreamSock").GetField("_usingEncrypt", Any).SetValue(null, false);
        foreach (string dic in new[] { "s_helpResPathDic", "s_upgradeResDic" })
            ((IDictionary)typeof(ResPathManager).GetField(dic, Any).GetValue(null)).Clear();
        typeof(ResPathManager).GetField("s_bInit", Any).SetValue(null, false);
        ExtractResCmd.CurrentExtractFile = ExtractResCmd.ExtractFileError = string.Empty;
        ExtractResCmd.CurrentExtractProgress = 0;
        ConfFact.OnReloaddHandler = null;
        ConfFact.OnConfLoadedHandler = null;
        ConfFact.OnReqConfHandler = null;
        typeof(ConfFact).GetField("toLoadIdx", Any).SetValue(null, -1);
        typeof(ConfFact).GetField("loadedIdx", Any).SetValue(null, -1);
        UnityEngine.Application.platform = RuntimePlatform.LinuxPlayer;
        UnityEngine.Application.QuitRequested = false;
    }

    static string FindCheckout()
    {
        string dir = AppDomain.CurrentDomain.BaseDirectory;
        while (!Directory.Exists(Path.Combine(dir, "res/webplayer")) || !Directory.Exists(Path.Combine(dir, "stubs/UpgradeServer")))
            dir = Path.GetDirectoryName(dir.TrimEnd('/'));
        return dir;
    }

    static int FreePort()
    {
        TcpListener l = new TcpListener(IPAddress.Loopback, 0);
        l.Start();
        int port = ((IPEndPoint)l.LocalEndpoint).Port;
        l.Stop();
        return port;
    }

    sealed class Recorder : Mediator
    {
        readonly List<string> m_seen;

        public Recorder(List<string> seen) : base("StartupTests")
        {
            m_seen = seen;
        }

        public override IList<string> ListNotificationInterests()
        {
            return s_names;
        }

        // ExtractResCmd sends from a pool thread.
        public override void HandleNotification(INotification notification)
        {
            lock (m_seen)
                m_seen.Add(notification.Name);
        }
    }

    // The upgrade/server-list stand-in: a temp copy of stubs/UpgradeServer (edit may change it) served on the port.
    string Serve(int port, Action<string> edit = null)
    {
        string dir = Path.Combine(m_tmp, "server");
        Directory.CreateDirectory(dir);
        foreach (string file in Directory.GetFiles(Path.Combine(s_checkout, "stubs/UpgradeServer"), "*.json"))
            File.Copy(file, Path.Combine(dir, Path.GetFileName(file)), true);
        if (edit != null)
            edit(dir);
        var info = new ProcessStartInfo("python3", "-m http.server --bind 127.0.0.1 " + port + " --directory " + dir)
        {
            UseShellExecute = false, RedirectStandardError = true, RedirectStandardOutput = true,
        };
        m_server = Process.Start(info);
        m_server.ErrorDataReceived += (s, e) => { lock (m_requests) m_requests.Add(e.Data); };
        m_server.BeginErrorReadLine();
        m_server.BeginOutputReadLine();
        for (int i = 0; ; i++)
        {
            try
            {
                new TcpClient("127.0.0.1", port).Close();
                return dir;
            }
            catch (SocketException)
            {
                Assert.True(i < 100, "http.server did not start");
                Thread.Sleep(50);
            }
        }
    }

    // The settings of a package folder, pointed at the port: URLs live in config.txt only.
    static void Configure(string pkg, int port, bool localTest = false)
    {
        string config = File.ReadAllText(Path.Combine(s_checkout, "res/webplayer/config.txt"));
        config = Regex.Replace(config, @"127\.0\.0\.1:\d+", "127.0.0.1:" + port);
        config = Regex.Replace(config, "LOCAL_TEST *= *\\w+", "LOCAL_TEST = " + localTest.ToString().ToLower());
        File.WriteAllText(Path.Combine(pkg, "config.txt"), config);
    }

    // The Player's work copy of res/ and its startup scene, with the recorder on the facade before App.Start.
    // prepare gets the package folder (res/webplayer of the copy) to change before the first frame.
    void Start(Action<string> prepare)
    {
        m_work = StartUpScene.PrepareWorkCopy(Path.Combine(s_checkout, "res"));
        prepare(Path.Combine(m_work, "res/webplayer"));
        AppFacade.Instance.RegisterMediator(new Recorder(m_seen));
        StartUpScene.Build().OnScriptStartUp = () => m_engineStarted = true;
    }

    // Game time runs no faster than real time, so a request's timeout (game time) is not reached before its reply.
    static void Run(Func<bool> done, string what)
    {
        for (int i = 0; i < 2000 && !done(); i++)
        {
            Engine.Frame(0.01f);
            Thread.Sleep(10);
        }
        Assert.True(done(), what);
        Assert.Null(Engine.LastException);
    }

    string[] Seen()
    {
        lock (m_seen)
            return m_seen.ToArray();
    }

    static MsgBox Box
    {
        get { return MsgBox.s_instance; }
    }

    static void ClickOk()
    {
        Box.BtnOkListener.onClick(Box.BtnOkListener.gameObject);
    }

    [Fact]
    public void Startup_RunsEachStepInOrder_ToFontsAndAtlasRoot()
    {
        int port = FreePort();
        Serve(port);
        Start(pkg => Configure(pkg, port));
        Run(() => m_engineStarted, "EngineStart not reached");

        Assert.Equal(s_happy, Seen());
        StartUpFrame frame = StartUpFrame.s_instance;
        Assert.Equal("Initialising fonts", frame.LabelInfo.text);
        Assert.Equal(0.5f, frame.LoadingBar.value, 3);
        Assert.False(Box.Actived);
        Assert.NotNull(FontMgr.Instance.GetFont("TitleFont"));
        Assert.NotNull(AtlasMgr.Instance.GetAtlas("CommonAtlas"));
        Assert.NotNull(AppFacade.Instance.RetrieveProxy(JallaTor.Data.ProxyDef.PROXY_SERVER_LIST));
        lock (m_requests)
        {
            Assert.Contains(m_requests, r => r != null && r.Contains("GET /upgrade.json?guid="));
            Assert.Contains(m_requests, r => r != null && r.Contains("GET /serverlist.json?channel=dev&version=1.0.0.0&platform="));
        }
    }

    [Fact]
    public void MissingPackageVersion_FetchVersionInfoFailed_OpensBoxThatQuits()
    {
        Start(pkg =>
        {
            Configure(pkg, FreePort());
            File.Delete(Path.Combine(pkg, "version.txt"));
        });
        Run(() => Box.Actived, "no box");
        Engine.RunFrames(30);

        Assert.Equal(new[] { "AppStartUp", "LoadPridetraText", "FetchVersionInfo", "FetchVersionInfoFailed" }, Seen());
        Assert.Equal("Failed to get the version information, please check your network", Box.LabDescLabel.text);
        Assert.False(StartUpFrame.s_instance.LoadingBar.gameObject.activeSelf);
        ClickOk();
        Assert.True(UnityEngine.Application.QuitRequested);
    }

    [Fact]
    public void UnreachableUpgradeUrl_ReconnectBox_RetriesTheQuery()
    {
        App.RequestTimeout = 1;
        int port = FreePort();
        Start(pkg => Configure(pkg, port));
        Run(() => Box.Actived, "no box");

        Assert.Equal(s_happy.Take(7), Seen());
        Assert.Equal(TextDef.NetworkError, Box.LabDescLabel.text);
        Assert.Equal("Reconnect", Box.BtnOkListener.GetComponentInChildren<UILabel>().text);

        Serve(port);
        ClickOk();
        Run(() => m_engineStarted, "EngineStart not reached after Reconnect");
        Assert.Equal(s_happy, Seen());
    }

    [Fact]
    public void ServerListWithoutServerList_ReconnectBox_RetriesTheList()
    {
        int port = FreePort();
        string dir = Serve(port, d => File.WriteAllText(Path.Combine(d, "serverlist.json"), "{ \"myList\": [1], \"lastLogin\": 1 }"));
        Start(pkg => Configure(pkg, port));
        Run(() => Box.Actived, "no box");

        Assert.Equal(s_happy.Take(14), Seen());
        Assert.Equal(TextDef.NetworkError, Box.LabDescLabel.text);
        Assert.Equal("Reconnect", Box.BtnOkListener.GetComponentInChildren<UILabel>().text);

        File.Copy(Path.Combine(s_checkout, "stubs/UpgradeServer/serverlist.json"), Path.Combine(dir, "serverlist.json"), true);
        ClickOk();
        Run(() => m_engineStarted, "EngineStart not reached after Reconnect");
        Assert.Equal(s_happy, Seen());
        lock (m_requests)
            Assert.Equal(2, m_requests.Count(r => r != null && r.Contains("GET /serverlist.json")));
    }

    [Fact]
    public void LocalTest_StopsAfterCSharpConfigs()
    {
        // No server: a local test contacts no URL.
        Start(pkg => Configure(pkg, FreePort(), localTest: true));
        Run(() => Seen().Contains("LoadCSharpConfSuccess"), "configs not loaded");
        Engine.RunFrames(60);

        Assert.Equal(s_happy.Take(7).Concat(new[] { "LoadCSharpConf", "LoadCSharpConfSuccess" }), Seen());
        Assert.False(Box.Actived);
        Assert.False(m_engineStarted);
    }

    [Fact]
    public void OlderPersistentVersion_OnIPhone_ExtractsResZipAndStartsFromIt()
    {
        int port = FreePort();
        Serve(port);
        string stream = Path.Combine(m_tmp, "stream"), persistent = Path.Combine(m_tmp, "persistent");
        string persistentRes = Path.Combine(persistent, "res/ios");
        Start(webplayer =>
        {
            // The package holds only what is read from it (texts, version, settings); the bundles come from res.zip.
            string pkg = Directory.CreateDirectory(Path.Combine(stream, "res/ios")).FullName;
            foreach (string file in new[] { "version.txt", "pridetra_text.txt" })
                File.Copy(Path.Combine(webplayer, file), Path.Combine(pkg, file));
            Configure(pkg, port);
            File.Copy(Path.Combine(s_checkout, "res/res.zip"), Path.Combine(stream, "res.zip"));
            Directory.CreateDirectory(persistentRes);
            File.WriteAllText(Path.Combine(persistentRes, "version.txt"), "0.9.0.0");
            File.WriteAllText(Path.Combine(persistentRes, "stale.txt"), "old");
            UnityEngine.Application.platform = RuntimePlatform.IPhonePlayer;
            UnityEngine.Application.streamingAssetsPath = stream;
            UnityEngine.Application.persistentDataPath = persistent;
        });
        Run(() => m_engineStarted, "EngineStart not reached");

        Assert.Equal(s_happy.Take(5).Concat(new[] { "ExtractResource" }).Concat(s_happy.Skip(5)), Seen());
        Assert.False(File.Exists(Path.Combine(persistentRes, "stale.txt")));
        Assert.True(File.Exists(Path.Combine(persistentRes, "font/TitleFont.bundle")));
        Assert.Equal("1.0.0.0", File.ReadAllText(Path.Combine(persistentRes, "version.txt")).Trim());
        Assert.NotNull(FontMgr.Instance.GetFont("TitleFont"));
    }
}
