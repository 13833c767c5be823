// DevFrame's buttons and LoggerUI's GM line in the Player's scene, after the startup has run against a test copy
// of the data, a served temp copy of stubs/UpgradeServer, and stubs/GameServer.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using JallaTor;
using JallaTor.Application;
using JallaTor.Data;
using JallaTor.Net;
using JallaTor.UI;
using LitJson;
using Player;
using UnityEngine;
using Xunit;

public class DevToolsTests : IDisposable
{
    readonly UpgradeServerCopy m_server;
    readonly string m_work;
    Process m_gameServer;

    public DevToolsTests()
    {
        TestHarness.ResetStartup();
        m_server = new UpgradeServerCopy(TestHarness.FreePort());
        m_work = TestHarness.PrepareWorkCopy();
    }

    public void Dispose()
    {
        RPCMgr.Get().CloseServer();
        TestHarness.Kill(m_gameServer);
        m_server.Dispose();
        TestHarness.ResetStartup();
        Directory.Delete(m_work, true);
    }

    void Serve(string file, string text)
    {
        File.WriteAllText(m_server.FilePath(file), text);
    }

    // The startup of the Player's scene against the served copy, run to its end (EngineStart).
    App RunStartUp()
    {
        File.WriteAllText(Path.Combine(m_work, "res/webplayer/config.txt"), TestHarness.ConfigAt(m_server.Port));
        App app = StartUpScene.Build();
        bool started = false;
        app.OnScriptStartUp = () => started = true;
        // Paced like the Player (game time about real time): requests time out after App.RequestTimeout of
        // game time, and mono's first http request alone takes a good part of a second.
        Assert.True(TestHarness.RunInRealTime(() => started, 600));
        return app;
    }

    static DevFrame OpenDevFrame()
    {
        StartUpFrame frame = StartUpFrame.s_instance;
        for (int i = 0; i < 10; i++)
            frame.BtnDev.SendMessage("OnClick");
        Assert.True(frame.DevFrame.activeSelf);
        return frame.DevFrame.GetComponent<DevFrame>();
    }

    // Closes an open box, presses the button and returns the text of the box it opens.
    static string BoxAfter(UIEventListener button)
    {
        MsgBox box = MsgBox.s_instance;
        if (box.Actived)
            PressOK();
        Engine.RunFrames(10);
        button.SendMessage("OnClick");
        Assert.True(Engine.RunUntil(() => box.Actived, 300));
        return box.LabDescLabel.text;
    }

    static void PressOK()
    {
        MsgBox.s_instance.BtnOkListener.SendMessage("OnClick");
    }

    static void AssertNetworkErrorThenFailed()
    {
        MsgBox box = MsgBox.s_instance;
        Assert.Equal(TextDef.Reconnect, box.BtnOkListener.GetComponentInChildren<UILabel>().text);
        PressOK();
        Assert.True(box.Actived);
        Assert.Equal("测试失败！", box.LabDescLabel.text);
    }

    [Fact]
    public void DevFrame_ShowsSettings_ClearCacheEmptiesPlatformFolder_TestButtonsReportPassOrFailure()
    {
        RunStartUp();
        DevFrame dev = OpenDevFrame();
        string url = "http://127.0.0.1:" + m_server.Port;
        Assert.Equal("Version : 1.0.0.0\nSandbox : False\nServerURL : " + url + "/serverlist.json?channel=dev\nUpgradeURL : " + url + "/upgrade.json\n", dev.LabelInfo.text);

        // On desktop the persistent platform folder is the package folder of the work copy.
        string platform = ResPathManager.PERSISTENT_RES_PLATFORM_URL;
        Assert.Equal(Path.GetFullPath(Path.Combine(m_work, "res/webplayer/")), Path.GetFullPath(platform));
        Assert.NotEmpty(Directory.GetDirectories(platform));
        dev.btnClearCache.SendMessage("OnClick");
        Assert.True(Directory.Exists(platform));
        Assert.Empty(Directory.GetFileSystemEntries(platform));

        // Test Server: the list passes; one without serverList, or not JSON, is reported; no server gives the
        // network-error box whose Reconnect leads to the failure box.
        string list = File.ReadAllText(m_server.FilePath("serverlist.json"));
        Assert.Equal("测试通过！", BoxAfter(dev.btnTestServer));
        Assert.Equal(list, dev.LabelInfo.text);
        Serve("serverlist.json", "{\"myList\":[1]}");
        Assert.Equal("load serverList error: {\"myList\":[1]}", BoxAfter(dev.btnTestServer));
        Serve("serverlist.json", "<html>");
        Assert.Equal("load serverList exception", BoxAfter(dev.btnTestServer));
        Assert.Equal("<html>", dev.LabelInfo.text);

        // Test Update: the upgrade info parses; a reply that does not parse shows the error box, and its text
        // only after Reconnect.
        string upgrade = File.ReadAllText(m_server.FilePath("upgrade.json"));
        Assert.Equal("测试通过！", BoxAfter(dev.btnTestUpdate));
        Assert.Equal(upgrade, dev.LabelInfo.text);
        Serve("upgrade.json", "not json");
        Assert.Equal(TextDef.NetworkError, BoxAfter(dev.btnTestUpdate));
        Assert.Equal(upgrade, dev.LabelInfo.text);
        AssertNetworkErrorThenFailed();
        Assert.Equal("not json", dev.LabelInfo.text);

        m_server.Stop();
        Assert.Equal(TextDef.NetworkError, BoxAfter(dev.btnTestServer));
        AssertNetworkErrorThenFailed();
        Assert.Equal(TextDef.NetworkError, BoxAfter(dev.btnTestUpdate));
        AssertNetworkErrorThenFailed();
        Engine.RunFrames(10);
        Assert.True(MsgBox.s_instance.gameObject.activeSelf);
        Assert.Null(Engine.LastException);
    }

    [Fact]
    public void LoggerUI_GmLine_GoesToTheGameServerOfTheServerList_AndComesBackToOnInvokeCommand()
    {
        m_gameServer = TestHarness.StartGameServer(out int port);
        JsonData list = JsonMapper.ToObject(File.ReadAllText(m_server.FilePath("serverlist.json")));
        for (int i = 0; i < list["serverList"].Count; i++)
            list["serverList"][i]["port"] = port.ToString();
        Serve("serverlist.json", list.ToJson());

        App app = RunStartUp();
        var received = new List<KeyValuePair<short, Packet>>();
        app.OnInvokeCommand = (op, p) => received.Add(new KeyValuePair<short, Packet>(op, p));
        var servers = (ServerListInfo)AppFacade.Instance.RetrieveProxy(ProxyDef.PROXY_SERVER_LIST).Data;
        Assert.Equal("127.0.0.1", servers.LastServer.IP);
        RPCMgr.Get().ConnectServer(servers.LastServer.IP, servers.LastServer.Port);
        Assert.True(Engine.RunUntil(() => RPCMgr.Get().Connected, 5000));

        GUI.PendingText = "/gm add item 7\n";
        Engine.Frame();
        Assert.True(Engine.RunUntil(() => received.Count == 1, 5000));
        Assert.Equal(0, received[0].Key);
        received[0].Value.GetInt();
        Assert.Equal("add item 7", received[0].Value.GetString());
        Assert.True(received[0].Value.End());
        Assert.Equal("Logger", GUI.Shown[0]);
        Assert.Contains("gm: add item 7\n", GUI.Shown[1]);
        Assert.Contains("Repeat /gm add item 7", GUI.Shown);

        // Only a /gm line ending in a newline is sent; other lines ending in one are dropped.
        GUI.PendingText = "/gm level 9";
        Engine.RunFrames(3);
        GUI.PendingText = "level 9\n";
        Engine.RunFrames(10);
        Assert.Single(received);
        Assert.Equal("", TestHarness.FieldValue(TestHarness.LoggerUI, "gmStr"));

        // Repeat puts the last command back in the area; Clear Logger empties the log.
        GUI.PendingClicks.Add("Repeat /gm add item 7");
        Engine.Frame();
        Assert.Equal("/gm add item 7", TestHarness.FieldValue(TestHarness.LoggerUI, "gmStr"));
        GUI.PendingClicks.Add("Clear Logger");
        Engine.Frame();
        Assert.Equal(0, ((StringBuilder)TestHarness.FieldValue(TestHarness.LoggerUI, "StrLogUI")).Length);
        Assert.Null(Engine.LastException);
    }
}
