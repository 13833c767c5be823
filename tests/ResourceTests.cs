/*
 * These tests drive UFResource through the UFTest helpers and the Engine frame loop. UFTest.Bundle
 * writes a bundle from asset descriptions and returns the URL that is requested. UFTest.Load waits
 * on frames until the callback hands over the result. The tests cover typed requests, loads shared
 * by several requests, cancelling, reference counts and clearing, dependency tables, and retries
 * and timeouts against a local HTTP server. They also cover the version query, scene holds and
 * DES-encrypted bundles. A request returns "0" when a loaded entry answers on the spot, and a
 * request id otherwise.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using UnityEngine;
using UnityFramework.Resource;
using Xunit;
using Object = UnityEngine.Object;

public class ResourceTests : IDisposable
{
    /// <summary>
    /// UFResource keeps static state, and xUnit builds a new instance for every test, so this reset
    /// and the Cleanup in Dispose bracket each test.
    /// </summary>
    public ResourceTests()
    {
        UFTest.Reset();
    }

    public void Dispose()
    {
        UFTest.Cleanup();
    }

    [Fact]
    public void TypedRequests_DeliverTheBundlesAssets()
    {
        // Only Grass has JSON fields (width and height); Sand takes the defaults.
        string[] textures = { UFTest.Asset("Grass", "Texture2D", "{\"width\":64,\"height\":32}"), UFTest.Asset("Sand", "Texture2D") };
        string main = UFTest.Bundle("texture/a.bundle", textures);
        string named = UFTest.Bundle("texture/b.bundle", textures);
        // A request without an asset name gets the first asset in the bundle (Grass); the named
        // request on the next line picks Sand out of the second bundle.
        Texture grass = UFTest.Load<Texture>(cb => UFResource.ReqTexture(main, t => cb(t)));
        Assert.Equal("Grass", grass.name);
        Assert.Equal(64, grass.width);
        Assert.Equal("Sand", UFTest.Load<Texture>(cb => UFResource.ReqTexture(named, "Sand", t => cb(t))).name);

        string audio = UFTest.Bundle("audio/hit.bundle", UFTest.Asset("Hit", "AudioClip", "{\"length\":2.5}"));
        Assert.Equal(2.5f, UFTest.Load<AudioClip>(cb => UFResource.ReqAudio(audio, a => cb(a))).length);

        // The GameObject description sets a field, adds a component and adds a child, and each of
        // these is checked below.
        string hero = UFTest.Bundle("actor/hero.bundle", "{\"name\":\"Hero\",\"type\":\"GameObject\",\"fields\":{\"layer\":3}," +
            "\"components\":[{\"type\":\"BoxCollider2D\"}],\"children\":[{\"name\":\"Body\"}]}");
        GameObject go = UFTest.Load<GameObject>(cb => UFResource.ReqGameObject(hero, g => cb(g)));
        Assert.Equal(3, go.layer);
        Assert.NotNull(go.GetComponent<BoxCollider2D>());
        Assert.NotNull(go.transform.Find("Body"));
        // Loads catch and log exceptions instead of throwing them, so the absence of a logged
        // exception is what shows the build went cleanly.
        Assert.Null(Engine.LastException);
    }

    [Fact]
    public void ReqDll_GivesBytesThatLoadAsAnAssembly()
    {
        string dll = UFTest.Root + "Hello.dll";
        // A one-method assembly is compiled at runtime, and its file bytes are stored
        // base64-encoded in a TextAsset's bytes field.
        CompilerResults built = new Microsoft.CSharp.CSharpCodeProvider().CompileAssemblyFromSource(new CompilerParameters { OutputAssembly = dll },
            "public static class Hello { public static string Hi() { return \"hi\"; } }");
        Assert.Empty(built.Errors);
        string url = UFTest.Bundle("dll/Hello.bundle", UFTest.Asset("Hello", "TextAsset", "{\"bytes\":\"" + Convert.ToBase64String(File.ReadAllBytes(dll)) + "\"}"));

        byte[] bytes = UFTest.Load<byte[]>(cb => UFResource.ReqDll(url, b => cb(b), () => { }));

        // The bytes ReqDll delivers must load as an assembly and run, which shows they arrive
        // unchanged.
        Assembly asm = Assembly.Load(bytes);
        Assert.Equal("hi", asm.GetType("Hello").GetMethod("Hi").Invoke(null, null));
    }

    [Fact]
    public void ReqAssetBundle_KeepsTheWholeBundleThroughClearing()
    {
        string url = UFTest.Bundle("shader/shared.bundle", UFTest.Asset("Custom/Water", "Shader"), UFTest.Asset("Custom/Glass", "Shader"));
        bool loaded = false;
        UFResource.ReqAssetBundle(url, () => loaded = true, null);
        Assert.True(Engine.RunUntil(() => loaded, 5000));

        // The extra frame after clearing lets any deferred unloading run before the shaders are
        // looked up.
        UFResource.ClearUnusedResourceObject();
        Engine.Frame();

        Assert.NotNull(Shader.Find("Custom/Water"));
        Assert.NotNull(Shader.Find("Custom/Glass"));
        // "0" shows the bundle entry survived the clear and answers immediately.
        Assert.Equal("0", UFResource.ReqAssetBundle(url, () => { }, null));
    }

    [Fact]
    public void ReqScene_HoldsTheBundleUntilUnLoadScene()
    {
        string url = UFTest.Bundle("scene/town.bundle", UFTest.Asset("Town", "TextAsset"));
        // ReqScene passes the URL itself to its callback.
        Assert.Equal(url, UFTest.Load<string>(cb => UFResource.ReqScene(url, s => cb(s))));

        UFResource.ClearUnusedResourceObject();
        // The scene entry survives a clear until UnLoadScene releases it; after that, the next
        // clear drops it and a new request gets a real id.
        Assert.Equal("0", UFResource.ReqScene(url, s => { }));

        UFResource.UnLoadScene(url);
        UFResource.ClearUnusedResourceObject();
        Assert.NotEqual("0", UFResource.ReqScene(url, s => { }));
    }

    [Fact]
    public void Requests_ShareOneLoad_CancelDropsOnlyItsCallback_AValidEntryAnswersAtOnce()
    {
        string url = UFTest.Bundle("conf/a.bundle", UFTest.Asset("A", "TextAsset"));
        int first = 0, second = 0;
        // Both requests share a single load but each gets its own id, so cancelling one leaves the
        // other's callback in place.
        string id1 = UFResource.ReqObject(url, o => first++);
        string id2 = UFResource.ReqObject(url, o => second++);
        Assert.NotEqual(id1, id2);

        UFResource.CancelReqResource(id1);
        Assert.True(Engine.RunUntil(() => second == 1, 5000));
        // Extra frames make sure the cancelled callback was not merely late.
        Engine.RunFrames(3);
        Assert.Equal(0, first);

        Object got = null;
        // The entry is already loaded, so the callback runs before ReqObject returns.
        Assert.Equal("0", UFResource.ReqObject(url, o => got = o));
        Assert.Equal("A", got.name);
        // Answering the new request does not call the earlier callback again.
        Assert.Equal(1, second);
    }

    [Fact]
    public void FailedLoads_ReachOnFailed_AfterFiveReloadsOrTheTimeout()
    {
        int hits = 0;
        using (LocalHttp http = new LocalHttp(c =>
        {
            Interlocked.Increment(ref hits);
            c.Response.StatusCode = 404;
            c.Response.Close();
        }))
        {
            bool failed = false;
            UFResource.DownloadResource(http.Url + "webplayer/missing", b => { }, null, () => failed = true);
            Assert.True(Engine.RunUntil(() => failed, 5000));
            // The first attempt plus five reloads gives six hits on the server.
            Assert.Equal(6, hits);
        }

        // The listener is never accepted from and never answers, so only the timeout can end this
        // request.
        TcpListener silent = new TcpListener(IPAddress.Loopback, 0);
        silent.Start();
        try
        {
            bool failed = false, answered = false;
            string id = UFResource.DownloadResource("http://127.0.0.1:" + ((IPEndPoint)silent.LocalEndpoint).Port + "/webplayer/x", b => answered = true, null, () => failed = true);
            UFResource.AddTimeoutTick(id, 2f);
            // After fifty frames the 2f timeout has still not fired; it fires within the next,
            // shorter wait, and the success callback never runs.
            Engine.RunFrames(50);
            Assert.False(failed);
            Assert.True(Engine.RunUntil(() => failed, 30));
            Assert.False(answered);
        }
        finally
        {
            silent.Stop();
        }
    }

    [Fact]
    public void ATimedOutLoad_LeavesTheNextLoadOfItsTaskAlone()
    {
        // Each handler blocks on its own event: paths ending in "slow" wait for slow, and all
        // others wait for next.
        ManualResetEvent slow = new ManualResetEvent(false), next = new ManualResetEvent(false);
        using (LocalHttp http = new LocalHttp(c =>
        {
            bool isSlow = c.Request.Url.AbsolutePath.EndsWith("slow");
            (isSlow ? slow : next).WaitOne(10000);
            byte[] body = Encoding.UTF8.GetBytes(isSlow ? "old" : "new");
            c.Response.OutputStream.Write(body, 0, body.Length);
            c.Response.Close();
        }))
        {
            bool failed = false;
            // The slow request times out while its server handler is still blocked.
            UFResource.AddTimeoutTick(UFResource.DownloadResource(http.Url + "webplayer/slow", b => { }, null, () => failed = true), 1f);
            Assert.True(Engine.RunUntil(() => failed, 100));
            byte[] got = null;
            bool answered = false;
            UFResource.DownloadResource(http.Url + "webplayer/next", b =>
            {
                got = b;
                answered = true;
            });
            // Releasing the old response ("old") while the new request is pending must not
            // complete the new request. It stays unanswered until its own response ("new") is
            // sent.
            slow.Set();
            Engine.RunFrames(20);
            Thread.Sleep(200);
            Engine.RunFrames(5);
            Assert.False(answered);
            next.Set();
            Assert.True(Engine.RunUntil(() => answered, 5000));
            Assert.Equal("new", Encoding.UTF8.GetString(got));
        }
    }

    [Fact]
    public void DownloadResource_ReportsProgressAndBytes()
    {
        // 200000 bytes with values that wrap every 256, so any dropped or reordered chunk shows up
        // in the comparison.
        byte[] body = Enumerable.Range(0, 200000).Select(i => (byte)i).ToArray();
        ManualResetEvent rest = new ManualResetEvent(false);
        using (LocalHttp http = new LocalHttp(c =>
        {
            // The declared length plus a first half that is flushed before the handler blocks lets
            // the client report progress strictly between 0 and 1.
            c.Response.ContentLength64 = body.Length;
            c.Response.OutputStream.Write(body, 0, 100000);
            c.Response.OutputStream.Flush();
            rest.WaitOne(10000);
            c.Response.OutputStream.Write(body, 100000, 100000);
            c.Response.Close();
        }))
        {
            List<float> progress = new List<float>();
            byte[] got = null;
            UFResource.DownloadResource(http.Url + "webplayer/big.bin", b => got = b, p => progress.Add(p));
            Assert.True(Engine.RunUntil(() => progress.Any(p => p > 0f && p < 1f), 5000));
            rest.Set();
            Assert.True(Engine.RunUntil(() => got != null, 5000));
            Assert.Equal(body, got);
        }
    }

    [Fact]
    public void ClearUnused_DropsUnreferencedEntries_KeepsReferencedOnes()
    {
        string kept = UFTest.Bundle("conf/kept.bundle", UFTest.Asset("Kept", "TextAsset"));
        string dropped = UFTest.Bundle("conf/dropped.bundle", UFTest.Asset("Dropped", "TextAsset"));
        Object k = UFTest.Load<Object>(cb => UFResource.ReqObject(kept, o => cb(o)));
        Object d = UFTest.Load<Object>(cb => UFResource.ReqObject(dropped, o => cb(o)));
        // Two adds and one release leave a count of 1, so the clear keeps k. d was never
        // referenced, and a count of -1 means it has no entry.
        UFResource.AddResourceObjRef(k);
        UFResource.AddResourceObjRef(k);
        UFResource.ReleaseResourceObjRef(k);

        UFResource.ClearUnusedResourceObject();

        Assert.Equal(1, UFResource.GetResourceRefCount(k));
        Assert.Equal(-1, UFResource.GetResourceRefCount(d));
        Assert.Equal("0", UFResource.ReqObject(kept, o => { }));
        Assert.NotEqual("0", UFResource.ReqObject(dropped, o => { }));

        // Once k is released down to no references, the next clear removes it as well.
        UFResource.ReleaseResourceObjRef(k);
        UFResource.ReleaseResourceObjRef(k);
        UFResource.ClearUnusedResourceObject();
        Assert.Equal(-1, UFResource.GetResourceRefCount(k));
    }

    [Fact]
    public void DependencyTables_FromDepedenciesInfo_LoadTheDependencyFirst()
    {
        // Folder index 1 maps to "fx/", and resource indexes 1 and 2 map to main.bundle and
        // shared.bundle. The single dependency entry therefore makes fx/main.bundle depend on
        // fx/shared.bundle.
        string info = UFTest.Bundle("dependencies/dep.bundle", UFTest.Asset("Info", "DepedenciesInfo",
            "{\"FolderIdxs\":[1],\"FolderValues\":[\"fx/\"],\"ResIdxs\":[1,2],\"ResValues\":[\"main.bundle\",\"shared.bundle\"]," +
            "\"Depedencies\":[{\"FolderIdx\":1,\"ResIdx\":1,\"FolderIdxs\":[1],\"ResIdxs\":[2]}]}"));
        DepedenciesInfo di = (DepedenciesInfo)UFTest.Load<Object>(cb => UFResource.ReqObject(info, o => cb(o)));
        // The dependency tables give only relative paths; InitResPathInfo supplies the base
        // directory and the upgrade directory they are resolved against.
        UFResource.UFDepedencyDataMgr.InitResPathInfo("file://" + UFTest.Dir, "file://" + UFTest.Dir + "upgrade/");
        UFResource.AddFolderInfos(di.FolderIdxs, di.FolderValues);
        UFResource.AddResInfos(di.ResIdxs, di.ResValues);
        UFResource.AddDepedencyDatas(di.Depedencies);
        // The bundle files are written after the tables are in place and before the request.
        string shared = UFTest.Bundle("fx/shared.bundle", UFTest.Asset("SharedTex", "Texture2D"));
        string main = UFTest.Bundle("fx/main.bundle", UFTest.Asset("Main", "Material"));

        Object s = null;
        Object m = UFTest.Load<Object>(cb => UFResource.ReqObject(main, o =>
        {
            // By the time main's callback runs, its dependency is already loaded, so the request
            // for shared answers with "0" immediately.
            Assert.Equal("0", UFResource.ReqObject(shared, x => s = x));
            cb(o);
        }));
        Assert.Equal("SharedTex", s.name);
        // The one reference to shared comes from main depending on it.
        Assert.Equal(1, UFResource.GetResourceRefCount(s));

        // While main is referenced, clearing keeps shared. Once main is released, a single clear
        // removes both.
        UFResource.AddResourceObjRef(m);
        UFResource.ClearUnusedResourceObject();
        Assert.Equal(1, UFResource.GetResourceRefCount(s));
        UFResource.ReleaseResourceObjRef(m);
        UFResource.ClearUnusedResourceObject();
        Assert.Equal(-1, UFResource.GetResourceRefCount(s));
        Assert.Equal(-1, UFResource.GetResourceRefCount(m));
        Assert.Null(Engine.LastException);
    }

    [Fact]
    public void SetVersion_TagsWebPlayerRequests_AndTakesTheLastNumberAsCode()
    {
        string query = null;
        using (LocalHttp http = new LocalHttp(c =>
        {
            query = c.Request.Url.Query;
            c.Response.Close();
        }))
        {
            // The version query is checked under a web-player platform setting.
            UnityEngine.Application.platform = RuntimePlatform.OSXWebPlayer;
            UFResource.SetVersion("1.2.37");
            Assert.NotNull(UFTest.Load<byte[]>(cb => UFResource.DownloadResource(http.Url + "webplayer/v.txt", b => cb(b))));
        }
        Assert.Equal("?version=1.2.37", query);
        // UFResourceConfig is a non-public static property, so it is read through reflection. Its
        // VersionCode is 37, the last number of "1.2.37".
        object conf = typeof(UFResource).GetProperty("UFResourceConfig", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null, null);
        Assert.Equal(37, conf.GetType().GetField("VersionCode").GetValue(conf));
        // The last component must parse as an integer, so "beta" raises FormatException.
        Assert.Throws<FormatException>(() => UFResource.SetVersion("1.2.beta"));
    }

    [Fact]
    public void UnLoadScene_OfAQueuedScene_DropsItsCallback()
    {
        string url = UFTest.Bundle("scene/port.bundle", UFTest.Asset("Port", "TextAsset"));
        bool called = false;
        // The scene is unloaded while its request is still queued. The load still finishes, since
        // a repeat request eventually answers "0", but the dropped callback never runs.
        UFResource.ReqScene(url, s => called = true);
        UFResource.UnLoadScene(url);
        Assert.True(Engine.RunUntil(() => UFResource.ReqScene(url, s => { }) == "0", 1000));
        Assert.False(called);
    }

    [Fact]
    public void ABundleWithoutAnAsset_ReachesOnFailed_AndLoadsOnceMended()
    {
        string file = UFTest.Dir + "shader/broken.bundle";
        Directory.CreateDirectory(UFTest.Dir + "shader");
        // The file exists but is not a bundle, so the request reaches onFailed exactly once.
        File.WriteAllText(file, "not a bundle");
        int failed = 0;
        bool loaded = false;
        UFResource.ReqAssetBundle("file://" + file, () => loaded = true, () => failed++);
        Assert.True(Engine.RunUntil(() => failed == 1, 1000));

        // After the same path is rewritten as a real bundle, a new request loads it and failed
        // stays at 1: the failed attempt left no entry behind.
        UFTest.Bundle("shader/broken.bundle", UFTest.Asset("Custom/Mended", "Shader"));
        UFResource.ReqAssetBundle("file://" + file, () => loaded = true, () => failed++);
        Assert.True(Engine.RunUntil(() => loaded, 1000));
        Assert.Equal(1, failed);
        Assert.Null(Engine.LastException);
    }

    /// <summary>
    /// Encrypts UTF-8 text with DES using an 8-byte UTF-8 key and a fixed IV, with the provider's
    /// default mode and padding, to produce encrypted bundle files.
    /// </summary>
    static byte[] Des(string text, string key)
    {
        using (DESCryptoServiceProvider des = new DESCryptoServiceProvider())
        {
            byte[] data = Encoding.UTF8.GetBytes(text);
            return des.CreateEncryptor(Encoding.UTF8.GetBytes(key), new byte[] { 1, 2, 3, 4, 5, 6, 7, 8 }).TransformFinalBlock(data, 0, data.Length);
        }
    }

    [Fact]
    public void EncryptedBundles_LoadWithTheKey_AndReachOnFailedWhenMissingOrUnreadable()
    {
        // Bundles are read as uncompressed, DES-encrypted streams. The key must be 8 bytes long.
        UFResource.SetStreamType(ResourceStreamType.UnCompressed | ResourceStreamType.Encrypted);
        UFResource.SetDESKey("bundlek1");
        Directory.CreateDirectory(UFTest.Dir + "shader");
        string sealedFile = UFTest.Dir + "shader/sealed.bundle", bad = UFTest.Dir + "shader/bad.bundle";
        File.WriteAllBytes(sealedFile, Des("{\"assets\":[" + UFTest.Asset("Custom/Sealed", "Shader") + "]}", "bundlek1"));
        File.WriteAllBytes(bad, Des("not a bundle", "bundlek1"));
        int failed = 0;
        bool loaded = false;
        UFResource.ReqAssetBundle(sealedFile, () => loaded = true, () => failed++);
        Assert.True(Engine.RunUntil(() => loaded, 1000));
        Assert.NotNull(Shader.Find("Custom/Sealed"));

        // Three failure paths follow, counted one at a time: a missing file, a file that decrypts
        // but is not a bundle, and a valid bundle read with the wrong key. The copy gets a fresh
        // path so the loaded sealed entry cannot answer from memory.
        UFResource.ReqAssetBundle(UFTest.Dir + "shader/none.bundle", () => { }, () => failed++);
        Assert.True(Engine.RunUntil(() => failed == 1, 100));
        UFResource.ReqAssetBundle(bad, () => { }, () => failed++);
        Assert.True(Engine.RunUntil(() => failed == 2, 100));
        File.Copy(sealedFile, UFTest.Dir + "shader/copy.bundle");
        UFResource.SetDESKey("another1");
        UFResource.ReqAssetBundle(UFTest.Dir + "shader/copy.bundle", () => { }, () => failed++);
        Assert.True(Engine.RunUntil(() => failed == 3, 100));
    }

    // fx/main.bundle depends on fx/shared.bundle.
    static string[] MainAndShared()
    {
        // The index tables are filled before InitResPathInfo here, the reverse of the order in the
        // dependency-table test. The method returns the main URL first and the shared URL second.
        UFResource.AddFolderInfos(new[] { 1 }, new[] { "fx/" });
        UFResource.AddResInfos(new[] { 1, 2 }, new[] { "main.bundle", "shared.bundle" });
        UFResource.AddDepedencyDatas(new[] { new UFDepedencyData { FolderIdx = 1, ResIdx = 1, FolderIdxs = new[] { 1 }, ResIdxs = new[] { 2 } } });
        UFResource.UFDepedencyDataMgr.InitResPathInfo("file://" + UFTest.Dir, "file://" + UFTest.Dir + "upgrade/");
        return new[] { UFTest.Bundle("fx/main.bundle", UFTest.Asset("Main", "Material")), UFTest.Bundle("fx/shared.bundle", UFTest.Asset("SharedTex", "Texture2D")) };
    }

    [Fact]
    public void APeriodicClear_ReleasesDependenciesOnlyOfWhatItClears()
    {
        UFResource.ClearUnusedResourceObject();
        string[] urls = MainAndShared();
        Object m = UFTest.Load<Object>(cb => UFResource.ReqObject(urls[0], o => cb(o)));
        Object s = UFTest.Load<Object>(cb => UFResource.ReqObject(urls[1], o => cb(o)));
        Engine.RunFrames(2, 100f);
        // After an add and a release, m has an entry but no references. s stays referenced through
        // its dependency on m.
        UFResource.AddResourceObjRef(m);
        UFResource.ReleaseResourceObjRef(m);
        UFResource.SetAutoClearResourcePool(true);

        // Two frames after automatic clearing is switched on, s is still held. Three frames later
        // the clear has dropped m and then s.
        Engine.RunFrames(2, 100f);
        Assert.Equal(1, UFResource.GetResourceRefCount(s));
        Engine.RunFrames(3, 100f);
        Assert.Equal(-1, UFResource.GetResourceRefCount(m));
        Assert.Equal(-1, UFResource.GetResourceRefCount(s));
    }

    [Fact]
    public void AFailedReload_TakesTheEntryOutOfTheInstanceMap()
    {
        string[] urls = MainAndShared();
        Object s = UFTest.Load<Object>(cb => UFResource.ReqObject(urls[1], o => cb(o)));
        // With shared's file deleted, requesting main makes its dependency load fail, and the
        // shared entry disappears from the instance map.
        File.Delete(urls[1].Substring("file://".Length));
        UFResource.ReqObject(urls[0], o => { });
        Assert.True(Engine.RunUntil(() => UFResource.GetResourceRefCount(s) == -1, 1000));
    }

    [Fact]
    public void ASynchronousDecompress_OnAPooledAsyncTask_ReleasesItsLoadAtOnce()
    {
        string tex = UFTest.Bundle("texture/pair.bundle", UFTest.Asset("Grass", "Texture2D"), UFTest.Asset("Sand", "Texture2D"));
        UFTest.Load<Texture>(cb => UFResource.ReqTexture(tex, "Sand", t => cb(t)));
        Engine.Frame();
        string url = UFTest.Bundle("conf/after.bundle", UFTest.Asset("After", "TextAsset"));
        UFTest.Load<Object>(cb => UFResource.ReqObject(url, o => cb(o)));
        // The load manager's private task map is read through reflection; a finished load must not
        // stay in it.
        object tasks = TestHarness.FieldValue(TestHarness.FieldValue(typeof(UFResource), "m_ufLoadMgr"), "m_taskDic");
        Assert.False(((System.Collections.IDictionary)tasks).Contains(url));
    }
}
