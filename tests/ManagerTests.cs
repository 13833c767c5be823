/*
 * Two test classes. The first checks effects, shaders and the UI root on an App object built by
 * TestHarness. That App is made the singleton and given its UIMgr by reflection, and its bundles
 * are fake descriptions registered through UFTest. Because App.Update does not run, the Run helper
 * pumps FXManager.Update each frame. The second builds the Player's startup scene on a temp work
 * copy and checks that audio sources fade, switch and call back by frame time, and that HTTP
 * replies arrive on the test thread only through frames.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using JallaTor;
using JallaTor.Application;
using JallaTor.UI;
using Player;
using UnityEngine;
using UnityFramework.Resource;
using Xunit;

// FXManager, GraphicsResMgr and UIMgr on an App object as the startup scene holds it; the App behaviour is
// disabled so its startup does not run, and the tests call FXManager.Update as App.Update does.
public class ManagerTests : IDisposable
{
    readonly App m_app;
    readonly string m_dataPath = UnityEngine.Application.dataPath;

    public ManagerTests()
    {
        // The resource stub is reset and initialised before the App exists, so the App is built
        // against a clean resource layer.
        UFTest.Reset();
        UFTest.InitRes();

        m_app = TestHarness.NewApp(false);
        // The startup code that would set the singleton and the UI manager does not run while the
        // behaviour is disabled, so both are set by reflection for code that reaches them through
        // App.
        TestHarness.SetField(typeof(App), "s_instance", m_app);
        TestHarness.SetField(m_app, "m_uiMgr", m_app.GetComponent<UIMgr>());

        // FXManager keeps static state, including active singletons, which an earlier test could
        // leave behind.
        FXManager.ClearAll();
    }

    public void Dispose()
    {
        // Undoes each static change the constructor and tests made: the singleton, the running
        // flag, the data path and the cached resource paths, then the resource stub.
        UnityEngine.Object.DestroyImmediate(m_app.gameObject);
        TestHarness.SetField(typeof(App), "s_instance", null);
        App.IsRunning = true;
        UnityEngine.Application.dataPath = m_dataPath;
        TestHarness.ForgetResPaths();
        UFTest.Cleanup();
    }

    /// <summary>
    /// Returns whether done became true within the frame budget, updating FXManager before each
    /// check as App.Update would.
    /// </summary>
    static bool Run(Func<bool> done, int frames = 5000)
    {
        return Engine.RunUntil(() =>
        {
            FXManager.Update();
            return done();
        }, frames);
    }

    GameObject LoadRoot()
    {
        string url = UFTest.Bundle("ngui/UIRoot.bundle", "{\"name\":\"UIRoot\",\"type\":\"GameObject\",\"children\":[{\"name\":\"Camera\"}]}");
        // The root is described as a fake bundle, loaded through UFResource and handed to
        // OnRootLoaded, whose return value is the root the tests use.
        return m_app.UIMgr.OnRootLoaded(UFTest.Load<GameObject>(cb => UFResource.ReqGameObject(url, g => cb(g))));
    }

    [Fact]
    public void FXManager_PlaysUnderTheUIRoot_RefusesAnActiveSingleton_SetsLayerAndPosition_Expires()
    {
        GameObject root = LoadRoot();
        UFTest.Bundle("uieffect/spark.bundle", "{\"name\":\"Spark\",\"type\":\"GameObject\",\"children\":[{\"name\":\"Glow\"}]}");
        GameObject fx = null;
        // The effect loads asynchronously with a 2 s life as a singleton; a second request for the
        // same singleton while it is active is refused with -1.
        int key = FXManager.PlayUIEffect("spark", null, new Vector3(1f, 2f, 0f), false, 2f, true, g => fx = g);
        Assert.Equal(-1, FXManager.PlayUIEffect("spark", Vector3.zero, false, 2f, true));
        // A layer set while the effect is still loading is applied once it arrives, reaching the
        // Glow child.
        FXManager.SetLayer(key, 5);
        Assert.True(Run(() => fx != null));

        Assert.Same(root.transform, fx.transform.parent);
        Assert.True(fx.activeInHierarchy);
        Assert.True(fx.transform.localPosition == new Vector3(1f, 2f, 0f));
        Assert.Equal(5, fx.transform.Find("Glow").gameObject.layer);
        // Once loaded, SetLayer and SetPosition act on the object at once, the position as a local
        // offset under the root.
        FXManager.SetLayer(key, 7);
        Assert.Equal(7, fx.transform.Find("Glow").gameObject.layer);
        FXManager.SetPosition(key, new Vector3(3f, 0f, 0f), true);
        Assert.True(fx.transform.localPosition == new Vector3(3f, 0f, 0f));

        // After its 2 s life the effect deactivates, its key no longer stops anything, and the
        // singleton slot is free again.
        Assert.True(Run(() => !fx.activeSelf, 90));
        Assert.True(Time.time > 2f);
        Assert.False(FXManager.StopUIEffect(key));
        Assert.NotEqual(-1, FXManager.PlayUIEffect("spark", Vector3.zero, false, 0f, true));
        Assert.Null(Engine.LastException);
    }

    [Fact]
    public void FXManager_StopDuringLoadSkipsTheEffect_ClearAllStopsAllAndFreesSingletons()
    {
        LoadRoot();
        UFTest.Bundle("uieffect/spark.bundle", "{\"name\":\"Spark\",\"type\":\"GameObject\"}");
        bool stoppedLoaded = false;
        GameObject a = null, b = null;
        // An effect stopped while still loading never calls its callback, and StopUIEffect reports
        // true for it.
        int stopped = FXManager.PlayUIEffect("spark", null, Vector3.zero, true, 0f, false, g => stoppedLoaded = true);
        FXManager.PlayUIEffect("spark", null, Vector3.zero, true, 0f, true, g => a = g);
        Assert.True(FXManager.StopUIEffect(stopped));
        FXManager.PlayUIEffect("spark", null, Vector3.zero, true, 0f, false, g => b = g);
        Assert.True(Run(() => a != null && b != null));
        Assert.False(stoppedLoaded);

        // ClearAll deactivates every live effect and releases singletons, so a new singleton
        // request succeeds.
        FXManager.ClearAll();
        Assert.False(a.activeSelf || b.activeSelf);
        Assert.NotEqual(-1, FXManager.PlayUIEffect("spark", Vector3.zero, true, 0f, true));
    }

    [Fact]
    public void FXManager_SetFog_TurnsFogOnOnlyWithFogEnable()
    {
        try
        {
            // Without FogEnable the call leaves fog off; with it, the mode becomes linear and the
            // density and end distance are stored as given.
            FXManager.SetFog(true);
            Assert.False(RenderSettings.fog);
            FXManager.FogEnable = true;
            FXManager.SetFog(true, Color.white, 0.2f, 10f, 50f);
            Assert.True(RenderSettings.fog);
            Assert.Equal(FogMode.Linear, RenderSettings.fogMode);
            Assert.Equal(50f, RenderSettings.fogEndDistance);
            Assert.Equal(0.2f, RenderSettings.fogDensity);
        }
        finally
        {
            // FogEnable and RenderSettings are static, so they are reset for the next test even on
            // failure.
            FXManager.FogEnable = false;
            FXManager.SetFog(false);
        }
    }

    [Fact]
    public void GraphicsResMgr_GetShader_FromItsListThenThroughShaderFind()
    {
        string url = UFTest.Bundle("shader/shared.bundle", UFTest.Asset("Custom/Listed", "Shader"), UFTest.Asset("Custom/Loaded", "Shader"));
        bool loaded = false;
        UFResource.ReqAssetBundle(url, () => loaded = true, null);
        Assert.True(Engine.RunUntil(() => loaded, 5000));
        GameObject go = new GameObject("Graphics");
        // The object stays inactive until the shader list is set, so the component is enabled with
        // the list already in place; the null entry in the list is tolerated.
        go.SetActive(false);
        GraphicsResMgr graphics = go.AddComponent<GraphicsResMgr>();
        Shader listed = Shader.Find("Custom/Listed");
        graphics.shaders = new[] { listed, null };
        go.SetActive(true);

        // Renaming the listed shader does not break lookup under its old name, so the list is
        // matched by the name it had when the component came up.
        listed.name = "Custom/Renamed";
        Assert.Same(listed, graphics.GetShader("Custom/Listed"));
        // A shader not in the list is found by name among loaded ones and then kept, so later
        // renaming does not lose it; an unknown name gives null.
        Shader found = graphics.GetShader("Custom/Loaded");
        Assert.Equal("Custom/Loaded", found.name);
        found.name = "Custom/Other";
        Assert.Same(found, graphics.GetShader("Custom/Loaded"));
        Assert.Null(graphics.GetShader("Custom/Missing"));
        Assert.Null(Engine.LastException);
    }

    [Fact]
    public void UIMgr_OnRootLoaded_InstantiatesTheRootAndUI3DRoot_AttachUIObjParentsUnderIt()
    {
        List<string> calls = new List<string>();
        m_app.OnResetUIRoot = g => calls.Add("reset " + g.name);
        m_app.OnNGUIRootLoaded = g => calls.Add("loaded " + g.name);
        m_app.OnAttachUIObj = (g, cam) => calls.Add("attach " + g.name);
        m_app.OnResetFontAndAtlas = g => calls.Add("fonts " + g.name);
        UIMgr ui = m_app.UIMgr;
        GameObject frame = new GameObject("Frame");
        frame.transform.localScale = new Vector3(2f, 2f, 2f);
        frame.transform.localPosition = new Vector3(5f, 0f, 0f);
        // Attaching before a root exists leaves the frame unparented and fires no callback.
        ui.AttachUIObj(frame);
        Assert.Null(frame.transform.parent);

        GameObject root = LoadRoot();
        Assert.Same(root, ui.RootObj);
        Assert.Equal("UIRoot", root.name);
        Assert.True(root.activeInHierarchy);
        Assert.NotNull(root.transform.Find("Camera"));
        // Loading also creates UI3DRoot on layer 15.
        Assert.Equal("UI3DRoot", ui.RootObj3D.name);
        Assert.Equal(15, ui.RootObj3D.layer);

        // Once the root exists, attaching parents the frame under it and resets its scale to one
        // and its position to zero.
        ui.AttachUIObj(frame);
        Assert.Same(root.transform, frame.transform.parent);
        Assert.True(frame.transform.localScale == Vector3.one && frame.transform.localPosition == Vector3.zero);
        // The App hooks fire in this order, for the root first and then for the attached frame.
        Assert.Equal(new[] { "reset UIRoot", "loaded UIRoot", "attach Frame", "fonts Frame" }, calls);
    }
}

// AudioMgr and HttpUtil as the running client drives them: the Player's scene on a work copy of the shipped data,
// set to LOCAL_TEST so that its startup contacts no server; ClientApp starts AudioMgr and updates both each frame.
public class ClientServiceTests : IDisposable
{
    readonly string m_work;

    public ClientServiceTests()
    {
        // The startup state is reset and the config set to LOCAL_TEST so the scene contacts no
        // server; one frame lets the startup begin and create the audio objects.
        TestHarness.ResetStartup();
        m_work = TestHarness.PrepareWorkCopy();
        TestHarness.Configure(Path.Combine(m_work, "res/webplayer"), TestHarness.FreePort(), localTest: true);
        StartUpScene.Build();
        Engine.Frame();
    }

    public void Dispose()
    {
        TestHarness.ResetStartup();
        Directory.Delete(m_work, true);
    }

    void Clip(string name, float length)
    {
        // Writes a fake bundle holding one AudioClip of the given length into the audio folder of
        // the work copy.
        string dir = Directory.CreateDirectory(Path.Combine(m_work, "res/webplayer/audio")).FullName;
        File.WriteAllText(Path.Combine(dir, name + ".bundle"), "{\"assets\":[" + UFTest.Asset(name, "AudioClip", "{\"length\":" + length + "}") + "]}");
    }

    [Fact]
    public void AudioMgr_Bgm_FadesIn_SwitchesAfterAFadeOut_StopsAndDisables()
    {
        Clip("bgm1", 100f);
        Clip("bgm2", 100f);
        // The first AudioSource on the Audio object carries the music.
        AudioSource bgm = GameObject.Find("Audio").GetComponents<AudioSource>()[0];

        AudioMgr.PlayBGM("bgm1");
        Assert.True(Engine.RunUntil(() => bgm.isPlaying, 5000));
        Assert.Equal("bgm1", bgm.clip.name);
        // Music starts quiet and fades in to the set volume within 100 frames.
        Assert.True(bgm.volume < 0.5f);
        Engine.RunFrames(100);
        Assert.Equal(1f, bgm.volume);
        // Looping music stopped from outside plays again on the next frame.
        bgm.Stop();
        Engine.Frame();
        Assert.True(bgm.isPlaying);

        AudioMgr.SetBMGVolume(0.4f);
        // Switching first fades the old clip out, and the new clip starts at least 0.9 s of game
        // time later before fading in to 0.4.
        AudioMgr.PlayBGM("bgm2");
        Assert.True(Engine.RunUntil(() => bgm.volume < 0.4f, 5000));
        float fadeOut = Time.time;
        Assert.True(Engine.RunUntil(() => bgm.clip.name == "bgm2", 100));
        Assert.True(Time.time - fadeOut >= 0.9f);
        Engine.RunFrames(100);
        Assert.Equal(0.4f, bgm.volume);

        // Disabling stops playback and enabling restarts it at the same volume.
        AudioMgr.DisableBGM(true);
        Assert.False(bgm.isPlaying);
        AudioMgr.DisableBGM(false);
        Assert.True(bgm.isPlaying);
        Engine.RunFrames(100);
        Assert.Equal(0.4f, bgm.volume, 3);

        // StopBGM takes effect on the next frame and clears the clip.
        AudioMgr.StopBGM();
        Engine.Frame();
        Assert.False(bgm.isPlaying);
        Assert.Null(bgm.clip);
        Assert.Null(Engine.LastException);
    }

    [Fact]
    public void AudioMgr_Se_CallsBackAfterTheClip_SoleSeRestarts_VolumesDisableAndClear()
    {
        Clip("hit", 0.5f);
        Clip("voice", 2f);
        AudioSource se = AudioMgr.GetSEAudioSource(), sole = AudioMgr.GetSoleSEAudioSource();

        bool done = false;
        // The callback fires once the clip's 0.5 s has run, measured in game time.
        AudioMgr.PlaySE("hit", () => done = true);
        Assert.True(Engine.RunUntil(() => se.isPlaying, 5000));
        float start = Time.time;
        Assert.True(Engine.RunUntil(() => done, 100));
        Assert.InRange(Time.time - start, 0.49f, 0.6f);
        Assert.False(se.isPlaying);

        AudioMgr.SetSEVolume(0.3f);
        AudioMgr.PlaySoleSE("voice");
        Assert.True(Engine.RunUntil(() => sole.isPlaying, 5000));
        Engine.RunFrames(30);
        // Playing the sole sound again restarts it, so it still plays 75 frames after its first
        // start.
        AudioMgr.PlaySoleSE("voice");
        Engine.RunFrames(45);
        Assert.True(sole.isPlaying);
        // The sound volume applies to both the normal and the sole source.
        Assert.Equal(0.3f, se.volume);
        Assert.Equal(0.3f, sole.volume);

        // While sounds are disabled, PlaySE starts nothing.
        AudioMgr.DisableSE(true);
        AudioMgr.PlaySE("hit");
        Assert.False(se.isPlaying || sole.isPlaying);

        // Clear removes the Audio object, and later play calls neither recreate it nor throw.
        AudioMgr.Clear();
        AudioMgr.PlaySE("hit");
        AudioMgr.PlayBGM("hit");
        Engine.RunFrames(5);
        Assert.Null(GameObject.Find("Audio"));
        Assert.Null(Engine.LastException);
    }

    [Fact]
    public void HttpPost_DeliversTheResponseInUpdateOnTheMainThread()
    {
        string body = null, type = null;
        ManualResetEvent answered = new ManualResetEvent(false);
        // The server handler runs on a listener thread, records what was posted and signals once
        // its reply has gone out.
        using (LocalHttp http = new LocalHttp(c =>
        {
            body = new StreamReader(c.Request.InputStream).ReadToEnd();
            type = c.Request.ContentType;
            byte[] reply = Encoding.UTF8.GetBytes("ok:" + body);
            c.Response.OutputStream.Write(reply, 0, reply.Length);
            c.Response.Close();
            answered.Set();
        }))
        {
            string got = null;
            int thread = 0;
            HttpUtil.HttpPost(http.Url + "login", "user=a&pw=b", r =>
            {
                got = r;
                thread = Thread.CurrentThread.ManagedThreadId;
            });
            Assert.True(answered.WaitOne(10000));
            // Without frames the callback stays pending even after the reply has arrived.
            Thread.Sleep(200);
            Assert.Null(got);
            // The reply is handed over during frame updates on the test thread, with the body
            // posted as a form.
            Assert.True(Engine.RunUntil(() => got != null, 5000));
            Assert.Equal("ok:user=a&pw=b", got);
            Assert.Equal("application/x-www-form-urlencoded", type);
            Assert.Equal(Thread.CurrentThread.ManagedThreadId, thread);
        }
    }

    [Fact]
    public void HttpPost_ToAServerThatNeverAnswers_ShowsTheNetworkErrorBoxThenCallsErrorAfterTimeout()
    {
        // Accepts connections but never answers, so the request can only end by timeout.
        TcpListener silent = new TcpListener(IPAddress.Loopback, 0);
        silent.Start();
        List<string> calls = new List<string>();
        // Timeout is static; the finally block puts back 15 s.
        HttpUtil.Timeout = 1f;
        try
        {
            HttpUtil.HttpPost("http://127.0.0.1:" + ((IPEndPoint)silent.LocalEndpoint).Port + "/", "a=1", r => calls.Add("answer"), () => calls.Add("error"));
            // The timeout runs on game time: no box after 25 frames, then the network-error box
            // within 30 more frames.
            Engine.RunFrames(25);
            Assert.False(MsgBox.s_instance.Actived);
            Assert.True(Engine.RunUntil(() => MsgBox.s_instance.Actived, 30));
            Assert.Equal(TextDef.NetworkError, MsgBox.s_instance.LabDescLabel.text);
            Assert.Empty(calls);
            // The error callback fires only when the box's OK is pressed, not when the box
            // appears.
            MsgBox.s_instance.BtnOkListener.SendMessage("OnClick");
            Assert.Equal(new[] { "error" }, calls);
        }
        finally
        {
            HttpUtil.Timeout = 15f;
            silent.Stop();
        }
    }
}
