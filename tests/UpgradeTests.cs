// UpgradeManager as the startup joins it: the Player's scene runs against a work copy of res/ whose config.txt
// points at an in-process HTTP server holding a temp copy of stubs/UpgradeServer (port substituted).
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using JallaTor;
using JallaTor.Application;
using JallaTor.Command;
using JallaTor.Data;
using JallaTor.UI;
using Player;
using PureMVC.Interfaces;
using PureMVC.Patterns;
using UnityEngine;
using UnityFramework.Resource;
using Xunit;

public class UpgradeTests : IDisposable
{
    const BindingFlags Any = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static;

    readonly string m_served = Path.Combine(Path.GetTempPath(), "upgrade-" + Guid.NewGuid().ToString("N"));
    readonly HttpListener m_http = new HttpListener();
    readonly List<string> m_requests = new List<string>();
    readonly List<INotification> m_notes = new List<INotification>();
    readonly string m_work;
    readonly int m_port;

    public UpgradeTests()
    {
        ResetStatics();
        string checkout = AppDomain.CurrentDomain.BaseDirectory;
        while (!File.Exists(Path.Combine(checkout, "Client.slnx")))
            checkout = Path.GetDirectoryName(checkout.TrimEnd('/'));
        TcpListener l = new TcpListener(IPAddress.Loopback, 0);
        l.Start();
        m_port = ((IPEndPoint)l.LocalEndpoint).Port;
        l.Stop();
        string stub = Path.Combine(checkout, "stubs/UpgradeServer");
        foreach (string f in Directory.GetFiles(stub, "*", SearchOption.AllDirectories))
        {
            string to = Path.Combine(m_served, f.Substring(stub.Length + 1));
            Directory.CreateDirectory(Path.GetDirectoryName(to));
            if (f.EndsWith(".json"))
                File.WriteAllText(to, File.ReadAllText(f).Replace("127.0.0.1:18080", "127.0.0.1:" + m_port));
            else
                File.Copy(f, to);
        }
        m_http.Prefixes.Add("http://127.0.0.1:" + m_port + "/");
        m_http.Start();
        new Thread(Serve) { IsBackground = true }.Start();
        m_work = StartUpScene.PrepareWorkCopy(Path.Combine(checkout, "res"));
    }

    public void Dispose()
    {
        m_http.Close();
        ResetStatics();
        Directory.Delete(m_served, true);
        Directory.Delete(m_work, true);
    }

    void Serve()
    {
        try
        {
            while (true)
            {
                HttpListenerContext c = m_http.GetContext();
                lock (m_requests)
                    m_requests.Add(c.Request.Url.PathAndQuery);
                string file = Path.Combine(m_served, c.Request.Url.AbsolutePath.TrimStart('/'));
                if (File.Exists(file))
                {
                    byte[] bytes = File.ReadAllBytes(file);
                    c.Response.ContentLength64 = bytes.Length;
                    c.Response.OutputStream.Write(bytes, 0, bytes.Length);
                }
                else
                    c.Response.StatusCode = 404;
                c.Response.Close();
            }
        }
        catch (Exception)
        {
        }
    }

    static void ResetStatics()
    {
        Engine.Reset();
        UnityEngine.Application.platform = RuntimePlatform.LinuxPlayer;
        UnityEngine.Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
        UnityEngine.Application.QuitRequested = false;
        UnityEngine.Application.LastOpenedURL = null;
        UFResource.DeInit();
        typeof(Facade).GetField("m_instance", Any).SetValue(null, null);
        foreach (Type t in new[] { typeof(App), typeof(UIMgr), typeof(AtlasMgr), typeof(FontMgr) })
            t.GetField("s_instance", Any).SetValue(null, null);
        foreach (string dic in new[] { "s_helpResPathDic", "s_upgradeResDic" })
            ((IDictionary)typeof(ResPathManager).GetField(dic, Any).GetValue(null)).Clear();
        typeof(ResPathManager).GetField("s_bInit", Any).SetValue(null, false);
        ExtractResCmd.CurrentExtractFile = ExtractResCmd.ExtractFileError = string.Empty;
        App.IsRunning = true;
    }

    // Records the notifications the startup sends, in order.
    sealed class Recorder : Mediator
    {
        static readonly string[] s_names = { "UpgradeInfoFetchSuccess", "UpgradeInfoFetchFailed", "UpgradePercent", "UpgradeBytes", "InstallUpgrade", "UpgradeFinish" };
        readonly List<INotification> m_notes;

        public Recorder(List<INotification> notes) : base("UpgradeTestsRecorder")
        {
            m_notes = notes;
        }

        public override IList<string> ListNotificationInterests()
        {
            return s_names;
        }

        public override void HandleNotification(INotification notification)
        {
            lock (m_notes)
                m_notes.Add(notification);
        }
    }

    // Builds the Player's scene with config.txt's UPGRADE_URL at the served path and the recorder in the facade.
    App Start(string upgradePath)
    {
        string config = Path.Combine(m_work, "res/webplayer/config.txt");
        File.WriteAllText(config, File.ReadAllText(config).Replace("127.0.0.1:18080/upgrade.json", "127.0.0.1:" + m_port + upgradePath).Replace("127.0.0.1:18080", "127.0.0.1:" + m_port));
        AppFacade.Instance.RegisterMediator(new Recorder(m_notes));
        return StartUpScene.Build();
    }

    List<string> Names()
    {
        lock (m_notes)
            return m_notes.Select(n => n.Name).ToList();
    }

    int Requests(string prefix)
    {
        lock (m_requests)
            return m_requests.Count(r => r.StartsWith(prefix));
    }

    string Served(string file)
    {
        return Path.Combine(m_served, file);
    }

    // Runs frames at about 30 a second of real time, as the Player does, so the game-time request timeouts
    // (App.RequestTimeout, the 15 s query watchdog) mean what they mean in the game.
    static bool Run(Func<bool> done, int maxFrames)
    {
        return Engine.RunUntil(() =>
        {
            Thread.Sleep(32);
            return done();
        }, maxFrames);
    }

    static MsgBox OpenBox()
    {
        Assert.True(Run(() => MsgBox.s_instance.Actived, 600), "no box");
        return MsgBox.s_instance;
    }

    static AppVersionInfoProxy VersionProxy()
    {
        return (AppVersionInfoProxy)AppFacade.Instance.RetrieveProxy(ProxyDef.PROXY_VERSION_INFO);
    }

    [Fact]
    public void NewerVersion_IsDownloadedMergedUnpackedAndRechecked_ThenTheStartupGoesOn()
    {
        // A ForceInstall_Version equal to the current version is not above it: the upgrade goes on.
        File.WriteAllText(Served("newer/upgrade.json"), File.ReadAllText(Served("newer/upgrade.json")).Replace("\"ForceInstall_Version\": \"\"", "\"ForceInstall_Version\": \"1.0.0.0\""));
        App app = Start("/newer/upgrade.json");
        bool started = false;
        app.OnScriptStartUp = () => started = true;
        Assert.True(Run(() => started, 900), "startup did not end");
        Assert.Null(Engine.LastException);
        Assert.False(MsgBox.s_instance.Actived);

        // Downloads with rising progress to 1 and the total, then install, then the re-check's UpgradeFinish.
        List<string> names = Names();
        Assert.Equal(new[] { "UpgradeInfoFetchSuccess", "InstallUpgrade", "UpgradeFinish" }, names.Where(n => n != "UpgradePercent" && n != "UpgradeBytes"));
        Assert.True(names.LastIndexOf("UpgradeBytes") < names.IndexOf("InstallUpgrade"));
        List<float> percents = m_notes.Where(n => n.Name == "UpgradePercent").Select(n => (float)n.Body).ToList();
        List<Vector2> bytes = m_notes.Where(n => n.Name == "UpgradeBytes").Select(n => (Vector2)n.Body).ToList();
        Assert.Equal(1f, percents.Last());
        Assert.True(percents.Zip(percents.Skip(1), (a, b) => a <= b).All(x => x));
        Assert.True(bytes.Zip(bytes.Skip(1), (a, b) => a.x <= b.x).All(x => x));
        Assert.Equal(new Vector2(3118, 3118), bytes.Last());
        Assert.Contains(bytes, b => b.x == 213f);
        foreach (string f in new[] { "patch_1.0.1.0.zip", "res_1.0.1.0.zip.part1.package", "res_1.0.1.0.zip.part2.package", "res_1.0.1.0.zip.part3.package" })
            Assert.Equal(1, Requests("/newer/files/" + f));

        // Both zips unpacked into the persistent res folder (the work copy on desktop); the merged zip is the
        // concatenation of the parts, its banner whole; the download folder and the plain zip are gone.
        string res = Path.Combine(m_work, "res/webplayer/");
        Assert.Contains("UPDATED,Updated to 1.0.1.0", File.ReadAllText(res + "language/Localization.txt"));
        Assert.StartsWith("Version 1.0.1.0", File.ReadAllText(res + "text/UpgradeNotes.txt"));
        byte[] banner = File.ReadAllBytes(res + "texture/UpgradeBanner.png");
        Assert.Equal(2008, banner.Length);
        Assert.Equal("IEND", System.Text.Encoding.ASCII.GetString(banner, banner.Length - 8, 4));
        Assert.False(Directory.Exists(Path.Combine(m_work, "tmpZipDir1.0.1.0")));
        Assert.False(File.Exists(Path.Combine(m_work, "patch_1.0.1.0.zip")));

        // The version proxy and version.txt moved on, and the rest of the startup asked with the new version.
        Assert.Equal("1.0.1.0", VersionProxy().CurrentVersion.ToString());
        Assert.Equal("1.0.1.0", File.ReadAllText(res + "version.txt").Trim());
        Assert.Equal(1, Requests("/serverlist.json?channel=dev&version=1.0.1.0&"));
    }

    [Fact]
    public void ForceInstallAboveTheCurrentVersion_OpensTheForceUpdateBox_AndGoesNoFurther()
    {
        File.WriteAllText(Served("newer/upgrade.json"), File.ReadAllText(Served("newer/upgrade.json"))
            .Replace("\"ForceInstall_Version\": \"\"", "\"ForceInstall_Version\": \"1.0.1.0\"")
            .Replace("\"InstallURL\": \"\"", "\"InstallURL\": \"http://127.0.0.1/install\""));
        Start("/newer/upgrade.json");
        MsgBox box = OpenBox();
        Assert.Equal(TextDef.ForceUpdate, box.LabDescLabel.text);
        Assert.Equal(TextDef.OK, box.BtnOkListener.GetComponentInChildren<UILabel>().text);
        Run(() => false, 15);
        Assert.Equal(new[] { "UpgradeInfoFetchSuccess" }, Names());
        Assert.Equal(0, Requests("/newer/upgrade_1.0.0.0.json"));
        Assert.Equal("1.0.0.0", VersionProxy().CurrentVersion.ToString());

        box.BtnOkListener.SendMessage("OnClick");
        Assert.Equal("http://127.0.0.1/install", UnityEngine.Application.LastOpenedURL);
        Run(() => false, 15);
        Assert.Equal(new[] { "UpgradeInfoFetchSuccess" }, Names());
        Assert.Null(Engine.LastException);
    }

    [Fact]
    public void CarrierDataNetwork_AsksWithTheSizeFirst_AndNoQuitsWithoutDownloading()
    {
        UnityEngine.Application.internetReachability = NetworkReachability.ReachableViaCarrierDataNetwork;
        Start("/newer/upgrade.json");
        MsgBox box = OpenBox();
        Assert.Equal(string.Format(TextDef.TIP_NO_WIFI, "3.04Kb"), box.LabDescLabel.text);
        Assert.True(box.BtnNoListener.gameObject.activeSelf);
        Run(() => false, 15);
        Assert.DoesNotContain("UpgradeBytes", Names());

        box.BtnNoListener.SendMessage("OnClick");
        Assert.True(UnityEngine.Application.QuitRequested);
        Run(() => false, 15);
        Assert.Equal(new[] { "UpgradeInfoFetchSuccess" }, Names());
        Assert.Equal(0, Requests("/newer/files/"));
        Assert.Null(Engine.LastException);
    }

    [Fact]
    public void FileNameEscapingThePersistentFolder_GivesUpgradeInfoFetchFailed_AndWritesNothingOutside()
    {
        string escape = "../" + Guid.NewGuid().ToString("N") + ".zip";
        File.WriteAllText(Served("newer/upgrade_1.0.0.0.json"), File.ReadAllText(Served("newer/upgrade_1.0.0.0.json")).Replace("\"patch_1.0.1.0.zip\"", "\"" + escape + "\""));
        File.Copy(Served("newer/files/patch_1.0.1.0.zip"), Served("newer/" + escape.Substring(3)));
        Start("/newer/upgrade.json");
        MsgBox box = OpenBox();
        Assert.Equal(TextDef.FETCH_UPGRADE_FAIL_TEXT, box.LabDescLabel.text);
        Assert.Equal(new[] { "UpgradeInfoFetchSuccess", "UpgradeInfoFetchFailed" }, Names());
        Assert.False(File.Exists(Path.Combine(m_work, escape)));
        Assert.Equal(0, Requests("/newer/" + escape.Substring(3)));

        box.BtnOkListener.SendMessage("OnClick");
        Assert.True(UnityEngine.Application.QuitRequested);
        Assert.Null(Engine.LastException);
    }

    [Fact]
    public void RuntimeQuery_CallsOnNewVersionCatch_OnlyWhenTheServerVersionMovesOn()
    {
        App app = Start("/upgrade.json");
        bool started = false, caught = false;
        app.OnScriptStartUp = () => started = true;
        app.OnNewVersionCatch = () => caught = true;
        Assert.True(Run(() => started, 900));
        Assert.Contains("UpgradeFinish", Names());

        // The upgrade info is asked again every 300 s of unscaled time after Finish; the same version is no news.
        Engine.Frame(200f);
        Run(() => false, 15);
        Assert.Equal(1, Requests("/upgrade.json"));
        Engine.Frame(101f);
        Assert.True(Run(() => Requests("/upgrade.json") == 2, 300));
        Run(() => false, 15);
        Assert.False(caught);

        File.WriteAllText(Served("upgrade.json"), File.ReadAllText(Served("upgrade.json")).Replace("\"1.0.0.0\"", "\"1.0.1.0\""));
        Engine.Frame(301f);
        Assert.True(Run(() => caught, 300));
        Assert.Equal(3, Requests("/upgrade.json"));
        Assert.Null(Engine.LastException);
    }
}
