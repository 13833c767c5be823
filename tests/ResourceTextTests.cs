/*
 * These tests check ReqText and ReqTextBytes on file URLs: first results arrive after frames, a
 * loaded text answers at once, and a missing file fails once and leaves no entry.
 */
using System;
using System.IO;
using System.Text;
using UnityEngine;
using UnityFramework.Resource;
using Xunit;

public class ResourceTextTests : IDisposable
{
    readonly string m_dir;

    public ResourceTextTests()
    {
        UFTest.Reset();
        m_dir = UFTest.Dir;
    }

    public void Dispose()
    {
        UFTest.Cleanup();
    }

    [Fact]
    public void ReqTextAndBytes_OfFileUrl_CallBackAfterFrames()
    {
        // Written as UTF-8 without a byte-order mark, so the text read back must match exactly,
        // including the Chinese characters.
        File.WriteAllText(Path.Combine(m_dir, "config.txt"), "UPGRADE_URL = x\n中文", new UTF8Encoding(false));
        // The bytes 250, 255, CR and LF would be altered by any text decoding or line-ending
        // conversion.
        byte[] bytes = { 0, 1, 2, 250, 255, 13, 10 };
        File.WriteAllBytes(Path.Combine(m_dir, "data.bytes"), bytes);
        string textUrl = "file://" + Path.Combine(m_dir, "config.txt");

        string text = null;
        byte[] got = null;
        string id = UFResource.ReqText(textUrl, t => text = t);
        UFResource.ReqTextBytes("file://" + Path.Combine(m_dir, "data.bytes"), b => got = b);
        // The first request returns an id and does not call back synchronously.
        Assert.NotEqual("0", id);
        Assert.Null(text);
        Assert.True(Engine.RunUntil(() => text != null && got != null, 1000));
        Assert.Equal("UPGRADE_URL = x\n中文", text);
        Assert.Equal(bytes, got);

        // A text already loaded answers at once, without frames.
        string again = null;
        Assert.Equal("0", UFResource.ReqText(textUrl, t => again = t));
        Assert.Equal(text, again);
        Assert.Null(Engine.LastException);
    }

    [Fact]
    public void ReqText_OfMissingFile_ReachesFailureAfterRetries()
    {
        string url = "file://" + Path.Combine(m_dir, "missing.txt");
        int failed = 0;
        bool loaded = false;
        UFResource.ReqText(url, t => loaded = true, () => failed++);
        Assert.True(Engine.RunUntil(() => failed > 0, 1000));
        // The extra frames confirm that the failure callback fires once and not again on later
        // frames.
        Engine.RunFrames(5);
        Assert.Equal(1, failed);
        Assert.False(loaded);

        // The failed entry is dropped, so a later request loads the file once it is there.
        File.WriteAllText(Path.Combine(m_dir, "missing.txt"), "now here");
        string text = null;
        // The request gets a fresh id and loads the file that now exists; the old failure handler
        // is not called again.
        Assert.NotEqual("0", UFResource.ReqText(url, t => text = t, () => failed++));
        Assert.True(Engine.RunUntil(() => text != null, 1000));
        Assert.Equal("now here", text);
        Assert.Equal(1, failed);
        Assert.Null(Engine.LastException);
    }
}
