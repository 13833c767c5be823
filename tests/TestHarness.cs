// Helpers the test classes share: the static state the startup leaves behind, the checkout and its data,
// free ports, frames paced like the Player, the served copy of stubs/UpgradeServer, the game-server stand-in,
// a notification recorder, and the resource framework's fresh start.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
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
using UnityFramework.Runtime;
using Xunit;

internal static class TestHarness
{
    const BindingFlags Any = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.Instance;
    public static readonly string Checkout = FindCheckout();
    public static readonly Type LoggerUI = typeof(App).Assembly.GetType("JallaTor.Common.LoggerUI");

    static string FindCheckout()
    {
        string dir = AppDomain.CurrentDomain.BaseDirectory;
        while (!File.Exists(Path.Combine(dir, "Client.slnx")))
            dir = Path.GetDirectoryName(dir.TrimEnd('/'));
        return dir;
    }

    // A field by name, private ones too; a static one when target is a Type.
    public static void SetField(object target, string name, object value)
    {
        Type type = target as Type ?? target.GetType();
        type.GetField(name, Any).SetValue(target is Type ? null : target, value);
    }

    public static object FieldValue(object target, string name)
    {
        Type type = target as Type ?? target.GetType();
        return type.GetField(name, Any).GetValue(target is Type ? null : target);
    }

    public static int FreePort()
    {
        TcpListener l = new TcpListener(IPAddress.Loopback, 0);
        l.Start();
        int port = ((IPEndPoint)l.LocalEndpoint).Port;
        l.Stop();
        return port;
    }

    // ResPathManager caches each resolved path and the upgrade index for good.
    public static void ForgetResPaths()
    {
        foreach (string dic in new[] { "s_helpResPathDic", "s_upgradeResDic" })
            ((IDictionary)FieldValue(typeof(ResPathManager), dic)).Clear();
        SetField(typeof(ResPathManager), "s_bInit", false);
    }

    // The static state a startup leaves behind: audio, engine objects, facade, singletons, caches, extraction and
    // config-loading state, the LoggerUI's GM line and the stand-in's platform, network, quit, URL and GUI input.
    public static void ResetStartup()
    {
        AudioMgr.Clear();
        ((IDictionary)FieldValue(typeof(AudioMgr), "m_seCacheDic")).Clear();
        AudioMgr.SetBMGVolume(1f);
        AudioMgr.SetSEVolume(1f);
        Engine.Reset();
        App.IsRunning = true;
        App.RequestTimeout = 5;
        SetField(typeof(Facade), "m_instance", null);
        foreach (Type t in new[] { typeof(App), typeof(UIMgr), typeof(RPCMgr), typeof(FontMgr), typeof(AtlasMgr) })
            SetField(t, "s_instance", null);
        MsgBox.s_instance = null;
        StartUpFrame.s_instance = null;
        UFResource.DeInit();
        JallaTor.Common.Logger.DEBUG = false;
        SetField(typeof(RPCMgr).Assembly.GetType("JallaTor.Net.StreamSock"), "_usingEncrypt", false);
        ForgetResPaths();
        ExtractResCmd.CurrentExtractFile = ExtractResCmd.ExtractFileError = string.Empty;
        ExtractResCmd.CurrentExtractProgress = 0;
        ConfFact.OnReloaddHandler = null;
        ConfFact.OnConfLoadedHandler = null;
        ConfFact.OnReqConfHandler = null;
        SetField(typeof(ConfFact), "toLoadIdx", -1);
        SetField(typeof(ConfFact), "loadedIdx", -1);
        SetField(LoggerUI, "gmStr", "");
        SetField(LoggerUI, "gmStrRecord", "");
        ((StringBuilder)FieldValue(LoggerUI, "StrLogUI")).Length = 0;
        UnityEngine.Application.platform = RuntimePlatform.LinuxPlayer;
        UnityEngine.Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
        UnityEngine.Application.QuitRequested = false;
        UnityEngine.Application.LastOpenedURL = null;
        GUI.PendingClicks.Clear();
        GUI.PendingText = null;
    }

    // The Player's work copy of the checkout's res/ (the stand-in's paths point at it).
    public static string PrepareWorkCopy()
    {
        return StartUpScene.PrepareWorkCopy(Path.Combine(Checkout, "res"));
    }

    // Every 127.0.0.1 address of the text at the port.
    public static string AtPort(string text, int port)
    {
        return Regex.Replace(text, @"127\.0\.0\.1:\d+", "127.0.0.1:" + port);
    }

    // The checkout's res/webplayer/config.txt pointed at the port: URLs live in config.txt only.
    public static string ConfigAt(int port)
    {
        return AtPort(File.ReadAllText(Path.Combine(Checkout, "res/webplayer/config.txt")), port);
    }

    // The settings of a package folder, pointed at the port, with LOCAL_TEST set as asked.
    public static void Configure(string pkg, int port, bool localTest = false)
    {
        string config = Regex.Replace(ConfigAt(port), "LOCAL_TEST *= *\\w+", "LOCAL_TEST = " + localTest.ToString().ToLower());
        File.WriteAllText(Path.Combine(pkg, "config.txt"), config);
    }

    // Frames with game time about real time, as the Player runs them, so game-time request timeouts mean what
    // they mean in the game (RunUntil sleeps the last millisecond of each frame).
    public static bool RunInRealTime(Func<bool> done, int maxFrames, float dt = 1f / 30)
    {
        return Engine.RunUntil(() =>
        {
            Thread.Sleep((int)(dt * 1000) - 1);
            return done();
        }, maxFrames, dt);
    }

    // stubs/GameServer's exe (copied beside the tests) on a port it picks.
    public static Process StartGameServer(out int port)
    {
        string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "GameServer.exe");
        Process p = Process.Start(new ProcessStartInfo("mono", "\"" + exe + "\" 0") { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true });
        p.StandardError.BaseStream.CopyToAsync(Stream.Null);
        string first = p.StandardOutput.ReadLine();
        p.StandardOutput.BaseStream.CopyToAsync(Stream.Null);
        port = int.Parse(Regex.Match(first ?? "", @"127\.0\.0\.1:(\d+)").Groups[1].Value);
        return p;
    }

    public static void Kill(Process p)
    {
        if (p != null && !p.HasExited)
        {
            p.Kill();
            p.WaitForExit();
        }
    }

    // An App object as a scene holds it (no shaders listed); enabled is set before it wakes.
    public static App NewApp(bool enabled)
    {
        GameObject go = new GameObject("App");
        go.SetActive(false);
        App app = go.AddComponent<App>();
        app.enabled = enabled;
        go.GetComponent<GraphicsResMgr>().shaders = new Shader[0];
        go.SetActive(true);
        return app;
    }
}

// Records the notifications of the given names in order (ExtractResCmd sends from a pool thread).
sealed class NotificationRecorder : Mediator
{
    readonly string[] m_names;
    readonly List<INotification> m_notes = new List<INotification>();

    public NotificationRecorder(params string[] names) : base("NotificationRecorder")
    {
        m_names = names;
    }

    public override IList<string> ListNotificationInterests()
    {
        return m_names;
    }

    public override void HandleNotification(INotification notification)
    {
        lock (m_notes)
            m_notes.Add(notification);
    }

    public INotification[] Notes
    {
        get { lock (m_notes) return m_notes.ToArray(); }
    }

    public List<string> Names()
    {
        return Notes.Select(n => n.Name).ToList();
    }
}

// An HTTP server on 127.0.0.1 answering each request on a pool thread.
sealed class LocalHttp : IDisposable
{
    readonly HttpListener m_listener = new HttpListener();
    public readonly string Url;

    public LocalHttp(Action<HttpListenerContext> handle) : this(TestHarness.FreePort(), handle)
    {
    }

    public LocalHttp(int port, Action<HttpListenerContext> handle)
    {
        Url = "http://127.0.0.1:" + port + "/";
        m_listener.Prefixes.Add(Url);
        m_listener.Start();
        new Thread(() =>
        {
            try
            {
                while (true)
                {
                    HttpListenerContext c = m_listener.GetContext();
                    ThreadPool.QueueUserWorkItem(_ => handle(c));
                }
            }
            catch (Exception)
            {
            }
        }) { IsBackground = true }.Start();
    }

    public void Dispose()
    {
        m_listener.Close();
    }
}

// The upgrade/server-list stand-in: a temp copy of stubs/UpgradeServer with its URLs at the port, served on
// 127.0.0.1:port (404 for a missing file); the path and query of every request is recorded.
sealed class UpgradeServerCopy : IDisposable
{
    public readonly int Port;
    readonly string m_dir = Path.Combine(Path.GetTempPath(), "upgradeserver-" + Guid.NewGuid().ToString("N"));
    readonly List<string> m_requests = new List<string>();
    readonly LocalHttp m_http;

    public UpgradeServerCopy(int port)
    {
        Port = port;
        string stub = Path.Combine(TestHarness.Checkout, "stubs/UpgradeServer");
        foreach (string f in Directory.GetFiles(stub, "*", SearchOption.AllDirectories))
        {
            string to = FilePath(f.Substring(stub.Length + 1));
            Directory.CreateDirectory(Path.GetDirectoryName(to));
            if (f.EndsWith(".json"))
                File.WriteAllText(to, TestHarness.AtPort(File.ReadAllText(f), port));
            else
                File.Copy(f, to);
        }
        m_http = new LocalHttp(port, Answer);
    }

    void Answer(HttpListenerContext c)
    {
        lock (m_requests)
            m_requests.Add(c.Request.Url.PathAndQuery);
        string file = FilePath(c.Request.Url.AbsolutePath.TrimStart('/'));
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

    public string FilePath(string name)
    {
        return Path.Combine(m_dir, name);
    }

    // The number of requests whose path and query start with the text.
    public int Requests(string start)
    {
        lock (m_requests)
            return m_requests.Count(r => r.StartsWith(start));
    }

    public void Stop()
    {
        m_http.Dispose();
    }

    public void Dispose()
    {
        Stop();
        Directory.Delete(m_dir, true);
    }
}

// Shared by the resource, runtime, manager and UI tests: a fresh engine, resource framework and runtime pools, and
// bundles written as stand-in JSON under a temp res/webplayer/.
static class UFTest
{
    public static string Root;

    public static string Dir
    {
        get { return Root + "res/webplayer/"; }
    }

    public static void Reset()
    {
        RuntimeHelpers.RunClassConstructor(typeof(UFRuntime).TypeHandle);
        Engine.Reset();
        UFResource.DeInit();
        UFResource.SetDebug(false);
        foreach (string name in new[] { "s_instanceMgr", "s_materialMgr", "s_gameObjPoolMgr" })
        {
            FieldInfo f = typeof(UFRuntime).GetField(name, BindingFlags.NonPublic | BindingFlags.Static);
            f.SetValue(null, Activator.CreateInstance(f.FieldType, true));
        }
        Root = Path.Combine(Path.GetTempPath(), "uftest-" + Guid.NewGuid().ToString("N")) + "/";
        Directory.CreateDirectory(Dir);
    }

    // A package folder as ResPathManager finds it on desktop (dataPath/../../res/webplayer/), with UFResource
    // initialised and no path cached by an earlier test.
    public static void InitRes()
    {
        UnityEngine.Application.dataPath = Directory.CreateDirectory(Root + "Player/Data").FullName;
        TestHarness.ForgetResPaths();
        UFResource.Init("");
        ResPathManager.Init(Root);
    }

    public static void Cleanup()
    {
        UnityEngine.Application.platform = RuntimePlatform.LinuxPlayer;
        Directory.Delete(Root, true);
    }

    // Writes a bundle of the assets at res/webplayer/path and returns its file URL.
    public static string Bundle(string path, params string[] assets)
    {
        string file = Dir + path;
        Directory.CreateDirectory(Path.GetDirectoryName(file));
        File.WriteAllText(file, "{\"assets\":[" + string.Join(",", assets) + "]}");
        return "file://" + file;
    }

    public static string Asset(string name, string type, string fields = "{}")
    {
        return "{\"name\":\"" + name + "\",\"type\":\"" + type + "\",\"fields\":" + fields + "}";
    }

    // Makes the request with a callback that records its argument and runs frames until it is called.
    public static T Load<T>(Func<Action<T>, string> request) where T : class
    {
        T result = null;
        bool done = false;
        request(x =>
        {
            result = x;
            done = true;
        });
        Assert.True(Engine.RunUntil(() => done, 5000), "no callback");
        return result;
    }
}
