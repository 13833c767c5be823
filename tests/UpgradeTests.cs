// UpgradeManager as the startup joins it: the Player's scene runs against a work copy of res/ whose config.txt
// points at a served temp copy of stubs/UpgradeServer (port substituted).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using JallaTor;
using JallaTor.Application;
using JallaTor.Data;
using JallaTor.UI;
using Player;
using UnityEngine;
using Xunit;

public class UpgradeTests : IDisposable
{
    /// <summary>
    /// The recorder listens only for these six notifications; Names gives them in the order they
    /// arrive and Notes also keeps their bodies.
    /// </summary>
    readonly NotificationRecorder m_recorder = new NotificationRecorder("UpgradeInfoFetchSuccess", "UpgradeInfoFetchFailed", "UpgradePercent", "UpgradeBytes", "InstallUpgrade", "UpgradeFinish");
    readonly UpgradeServerCopy m_server;
    readonly string m_work;

    public UpgradeTests()
    {
        // Startup statics are reset before the server and work copy are made, so a failed earlier
        // test cannot leave its state behind.
        TestHarness.ResetStartup();
        // The server serves its own temp copy on a free port, so a test can rewrite the served
        // files without touching the stubs.
        m_server = new UpgradeServerCopy(TestHarness.FreePort());
        m_work = TestHarness.PrepareWorkCopy();
    }

    public void Dispose()
    {
        m_server.Dispose();
        TestHarness.ResetStartup();
        // The work copy is deleted recursively after the startup state is reset.
        Directory.Delete(m_work, true);
    }

    // Builds the Player's scene with config.txt's UPGRADE_URL at the served path and the recorder in the facade.
    App Start(string upgradePath)
    {
        File.WriteAllText(Path.Combine(m_work, "res/webplayer/config.txt"), TestHarness.ConfigAt(m_server.Port).Replace("/upgrade.json", upgradePath));
        // The recorder is registered before the scene is built, so the first notifications of the
        // startup are caught.
        AppFacade.Instance.RegisterMediator(m_recorder);
        return StartUpScene.Build();
    }

    static MsgBox OpenBox()
    {
        // Waits in real time until the box is shown, and fails with "no box" if it never opens.
        Assert.True(TestHarness.RunInRealTime(() => MsgBox.s_instance.Actived, 600), "no box");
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
        File.WriteAllText(m_server.FilePath("newer/upgrade.json"), File.ReadAllText(m_server.FilePath("newer/upgrade.json")).Replace("\"ForceInstall_Version\": \"\"", "\"ForceInstall_Version\": \"1.0.0.0\""));
        App app = Start("/newer/upgrade.json");
        bool started = false;
        app.OnScriptStartUp = () => started = true;
        Assert.True(TestHarness.RunInRealTime(() => started, 900), "startup did not end");
        Assert.Null(Engine.LastException);
        Assert.False(MsgBox.s_instance.Actived);

        // Downloads with rising progress to 1 and the total, then install, then the re-check's UpgradeFinish.
        List<string> names = m_recorder.Names();
        // Leaving out the progress notes, the order must be fetch success, install, then finish.
        Assert.Equal(new[] { "UpgradeInfoFetchSuccess", "InstallUpgrade", "UpgradeFinish" }, names.Where(n => n != "UpgradePercent" && n != "UpgradeBytes"));
        // All byte progress comes before the install starts.
        Assert.True(names.LastIndexOf("UpgradeBytes") < names.IndexOf("InstallUpgrade"));
        List<float> percents = m_recorder.Notes.Where(n => n.Name == "UpgradePercent").Select(n => (float)n.Body).ToList();
        List<Vector2> bytes = m_recorder.Notes.Where(n => n.Name == "UpgradeBytes").Select(n => (Vector2)n.Body).ToList();
        Assert.Equal(1f, percents.Last());
        Assert.True(percents.Zip(percents.Skip(1), (a, b) => a <= b).All(x => x));
        Assert.True(bytes.Zip(bytes.Skip(1), (a, b) => a.x <= b.x).All(x => x));
        // The last note shows 3118 of 3118 bytes, and 213 must appear among the notes, so progress
        // is sent during the download and not only at its end.
        Assert.Equal(new Vector2(3118, 3118), bytes.Last());
        Assert.Contains(bytes, b => b.x == 213f);
        foreach (string f in new[] { "patch_1.0.1.0.zip", "res_1.0.1.0.zip.part1.package", "res_1.0.1.0.zip.part2.package", "res_1.0.1.0.zip.part3.package" })
            Assert.Equal(1, m_server.Requests("/newer/files/" + f));

        // Both zips unpacked into the persistent res folder (the work copy on desktop); the merged zip is the
        // concatenation of the parts, its banner whole; the download folder and the plain zip are gone.
        string res = Path.Combine(m_work, "res/webplayer/");
        Assert.Contains("UPDATED,Updated to 1.0.1.0", File.ReadAllText(res + "language/Localization.txt"));
        Assert.StartsWith("Version 1.0.1.0", File.ReadAllText(res + "text/UpgradeNotes.txt"));
        byte[] banner = File.ReadAllBytes(res + "texture/UpgradeBanner.png");
        Assert.Equal(2008, banner.Length);
        // A PNG ends with the IEND chunk type followed by its 4-byte CRC, so IEND 8 bytes from the
        // end means the merged banner was written in full.
        Assert.Equal("IEND", System.Text.Encoding.ASCII.GetString(banner, banner.Length - 8, 4));
        Assert.False(Directory.Exists(Path.Combine(m_work, "tmpZipDir1.0.1.0")));
        Assert.False(File.Exists(Path.Combine(m_work, "patch_1.0.1.0.zip")));

        // The version proxy and version.txt moved on, and the rest of the startup asked with the new version.
        Assert.Equal("1.0.1.0", VersionProxy().CurrentVersion.ToString());
        Assert.Equal("1.0.1.0", File.ReadAllText(res + "version.txt").Trim());
        Assert.Equal(1, m_server.Requests("/serverlist.json?channel=dev&version=1.0.1.0&"));
    }

    [Fact]
    public void ForceInstallAboveTheCurrentVersion_OpensTheForceUpdateBox_AndGoesNoFurther()
    {
        File.WriteAllText(m_server.FilePath("newer/upgrade.json"), File.ReadAllText(m_server.FilePath("newer/upgrade.json"))
            .Replace("\"ForceInstall_Version\": \"\"", "\"ForceInstall_Version\": \"1.0.1.0\"")
            .Replace("\"InstallURL\": \"\"", "\"InstallURL\": \"http://127.0.0.1/install\""));
        Start("/newer/upgrade.json");
        MsgBox box = OpenBox();
        Assert.Equal(TextDef.ForceUpdate, box.LabDescLabel.text);
        Assert.Equal(TextDef.OK, box.BtnOkListener.GetComponentInChildren<UILabel>().text);
        // The predicate is never true: this only waits out the time so that any further work would
        // have had time to run before the asserts.
        TestHarness.RunInRealTime(() => false, 15);
        Assert.Equal(new[] { "UpgradeInfoFetchSuccess" }, m_recorder.Names());
        // The version list file is never fetched once the forced install is required.
        Assert.Equal(0, m_server.Requests("/newer/upgrade_1.0.0.0.json"));
        Assert.Equal("1.0.0.0", VersionProxy().CurrentVersion.ToString());

        box.BtnOkListener.SendMessage("OnClick");
        // OK opens the InstallURL written into upgrade.json.
        Assert.Equal("http://127.0.0.1/install", UnityEngine.Application.LastOpenedURL);
        TestHarness.RunInRealTime(() => false, 15);
        Assert.Equal(new[] { "UpgradeInfoFetchSuccess" }, m_recorder.Names());
        Assert.Null(Engine.LastException);
    }

    [Fact]
    public void CarrierDataNetwork_AsksWithTheSizeFirst_AndNoQuitsWithoutDownloading()
    {
        // The reachability is set before Start so the upgrade sees a carrier network from the
        // first check.
        UnityEngine.Application.internetReachability = NetworkReachability.ReachableViaCarrierDataNetwork;
        Start("/newer/upgrade.json");
        MsgBox box = OpenBox();
        // The newer download totals 3118 bytes, and 3118 / 1024 = 3.04 Kb is the size shown in the
        // tip.
        Assert.Equal(string.Format(TextDef.TIP_NO_WIFI, "3.04Kb"), box.LabDescLabel.text);
        Assert.True(box.BtnNoListener.gameObject.activeSelf);
        TestHarness.RunInRealTime(() => false, 15);
        Assert.DoesNotContain("UpgradeBytes", m_recorder.Names());

        box.BtnNoListener.SendMessage("OnClick");
        Assert.True(UnityEngine.Application.QuitRequested);
        TestHarness.RunInRealTime(() => false, 15);
        Assert.Equal(new[] { "UpgradeInfoFetchSuccess" }, m_recorder.Names());
        Assert.Equal(0, m_server.Requests("/newer/files/"));
        Assert.Null(Engine.LastException);
    }

    [Fact]
    public void FileNameEscapingThePersistentFolder_GivesUpgradeInfoFetchFailed_AndWritesNothingOutside()
    {
        // A fresh GUID names the escaping file, so no file from another run can make the
        // File.Exists check pass.
        string escape = "../" + Guid.NewGuid().ToString("N") + ".zip";
        File.WriteAllText(m_server.FilePath("newer/upgrade_1.0.0.0.json"), File.ReadAllText(m_server.FilePath("newer/upgrade_1.0.0.0.json")).Replace("\"patch_1.0.1.0.zip\"", "\"" + escape + "\""));
        // The patch is copied where the escaping name resolves on the server, so a request for it
        // would succeed; the asserts show it is never requested.
        File.Copy(m_server.FilePath("newer/files/patch_1.0.1.0.zip"), m_server.FilePath("newer/" + escape.Substring(3)));
        Start("/newer/upgrade.json");
        MsgBox box = OpenBox();
        Assert.Equal(TextDef.FETCH_UPGRADE_FAIL_TEXT, box.LabDescLabel.text);
        Assert.Equal(new[] { "UpgradeInfoFetchSuccess", "UpgradeInfoFetchFailed" }, m_recorder.Names());
        Assert.False(File.Exists(Path.Combine(m_work, escape)));
        Assert.Equal(0, m_server.Requests("/newer/" + escape.Substring(3)));

        box.BtnOkListener.SendMessage("OnClick");
        Assert.True(UnityEngine.Application.QuitRequested);
        Assert.Null(Engine.LastException);
    }

    [Fact]
    public void NoVersionListEntryFromTheInstalledVersion_GivesUpgradeInfoFetchFailed()
    {
        File.WriteAllText(m_server.FilePath("newer/upgrade.json"), File.ReadAllText(m_server.FilePath("newer/upgrade.json")).Replace("\"Original_Version\": \"1.0.0.0\"", "\"Original_Version\": \"0.9.0.0\""));
        Start("/newer/upgrade.json");
        MsgBox box = OpenBox();
        Assert.Equal(TextDef.FETCH_UPGRADE_FAIL_TEXT, box.LabDescLabel.text);
        Assert.Equal(new[] { "UpgradeInfoFetchSuccess", "UpgradeInfoFetchFailed" }, m_recorder.Names());
        Assert.Equal(0, m_server.Requests("/newer/upgrade_1.0.0.0.json"));
        Assert.Null(Engine.LastException);
    }

    // A downloaded zip cut short, the plain one or the last part of the split one, cannot be unpacked: the IO error
    // box opens and the version stays.
    [Theory]
    [InlineData("patch_1.0.1.0.zip")]
    [InlineData("res_1.0.1.0.zip.part3.package")]
    public void ZipCutShort_OpensTheIOErrorBox_AndKeepsTheVersion(string file)
    {
        string served = m_server.FilePath("newer/files/" + file);
        // Only the first 100 bytes of the file are kept.
        File.WriteAllBytes(served, File.ReadAllBytes(served).Take(100).ToArray());
        Start("/newer/upgrade.json");
        MsgBox box = OpenBox();
        Assert.Equal(TextDef.IO_EXCEPTION, box.LabDescLabel.text);
        TestHarness.RunInRealTime(() => false, 15);
        Assert.DoesNotContain("UpgradeFinish", m_recorder.Names());
        Assert.Equal("1.0.0.0", VersionProxy().CurrentVersion.ToString());
        Assert.Null(Engine.LastException);
    }

    [Fact]
    public void UpgradeInfoAnsweredAfterFifteenSeconds_IsStillDownloadedAndInstalled()
    {
        // A request timeout above the 15 s query watchdog, so a slow answer still arrives.
        App.RequestTimeout = 30;
        ManualResetEvent asked = new ManualResetEvent(false), answer = new ManualResetEvent(false);
        // The handler blocks until the test sets answer, or for at most 30000 ms, and only then
        // sends the upgrade info.
        using (LocalHttp slow = new LocalHttp(c =>
        {
            asked.Set();
            answer.WaitOne(30000);
            byte[] bytes = File.ReadAllBytes(m_server.FilePath("newer/upgrade.json"));
            c.Response.OutputStream.Write(bytes, 0, bytes.Length);
            c.Response.Close();
        }))
        {
            // The whole URL, host and port included, is swapped for the slow server.
            File.WriteAllText(Path.Combine(m_work, "res/webplayer/config.txt"), TestHarness.ConfigAt(m_server.Port).Replace("http://127.0.0.1:" + m_server.Port + "/upgrade.json", slow.Url + "newer/upgrade.json"));
            App app = StartUpScene.Build();
            bool started = false;
            app.OnScriptStartUp = () => started = true;
            Assert.True(TestHarness.RunInRealTime(() => asked.WaitOne(0), 300), "not asked");
            // One frame advances 16 s of game time while the request is still pending, which
            // passes the 15 s watchdog before the answer is released.
            Engine.Frame(16f);
            answer.Set();
            Assert.True(TestHarness.RunInRealTime(() => started, 900), "startup did not end");
            Assert.Equal("1.0.1.0", VersionProxy().CurrentVersion.ToString());
            Assert.Null(Engine.LastException);
        }
    }

    [Fact]
    public void RuntimeQuery_CallsOnNewVersionCatch_OnlyWhenTheServerVersionMovesOn()
    {
        App app = Start("/upgrade.json");
        bool started = false, caught = false;
        app.OnScriptStartUp = () => started = true;
        app.OnNewVersionCatch = () => caught = true;
        Assert.True(TestHarness.RunInRealTime(() => started, 900));
        Assert.Contains("UpgradeFinish", m_recorder.Names());

        // The upgrade info is asked again every 300 s of unscaled time after Finish; the same version is no news.
        Engine.Frame(200f);
        // After 200 s the 300 s interval has not passed, so only the first request has been made.
        TestHarness.RunInRealTime(() => false, 15);
        Assert.Equal(1, m_server.Requests("/upgrade.json"));
        // 200 + 101 = 301 s passes the interval, so a second request follows.
        Engine.Frame(101f);
        Assert.True(TestHarness.RunInRealTime(() => m_server.Requests("/upgrade.json") == 2, 300));
        TestHarness.RunInRealTime(() => false, 15);
        Assert.False(caught);

        File.WriteAllText(m_server.FilePath("upgrade.json"), File.ReadAllText(m_server.FilePath("upgrade.json")).Replace("\"1.0.0.0\"", "\"1.0.1.0\""));
        // Another 301 s brings the third request, which returns the new version and calls
        // OnNewVersionCatch.
        Engine.Frame(301f);
        Assert.True(TestHarness.RunInRealTime(() => caught, 300));
        Assert.Equal(3, m_server.Requests("/upgrade.json"));
        Assert.Null(Engine.LastException);
    }
}
