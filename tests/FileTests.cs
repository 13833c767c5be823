/*
 * Round-trip tests for the file helpers in a fresh temporary folder. SplitFileUtil cuts a random
 * file into numbered parts with an MD5 record for each, and both SplitFileUtil and UpgradeManager
 * join the parts back. ZipUtil unpacks archives from a path or a stream and reports progress per
 * file. Each test makes its own folders under m_root, which Dispose deletes with everything in it.
 * Source bytes come from a Random seeded with the size, so a rerun writes the same file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using ICSharpCode.SharpZipLib.Zip;
using JallaTor;
using SplitFileLib;
using Xunit;

public class FileTests : IDisposable
{
    /// <summary>
    /// The GUID makes the folder unique, so repeated or parallel runs do not share files.
    /// </summary>
    readonly string m_root = Path.Combine(Path.GetTempPath(), "filetests-" + Guid.NewGuid().ToString("N"));

    public FileTests()
    {
        Directory.CreateDirectory(m_root);
    }

    public void Dispose()
    {
        Directory.Delete(m_root, true);
    }

    string Dir(string name)
    {
        // CreateDirectory also returns an existing folder, so asking twice for one name does not
        // fail.
        return Directory.CreateDirectory(Path.Combine(m_root, name)).FullName;
    }

    byte[] WriteSource(string dir, int size)
    {
        var data = new byte[size];
        new Random(size).NextBytes(data);
        File.WriteAllBytes(Path.Combine(dir, "res.zip"), data);
        return data;
    }

    [Fact]
    public void SplitParts_MergeBackThroughUpgradeManager()
    {
        string src = Dir("src"), parts = Dir("parts");
        // 2500 bytes in 1000-byte chunks gives parts of 1000, 1000 and 500 bytes named
        // res.zip.part1 to part3 .package, each keyed in the returned map by file name with the
        // hash of its own bytes.
        byte[] data = WriteSource(src, 2500);
        Dictionary<string, SplitFileUtil.ChunkInfo> info = SplitFileUtil.SplitFile(src, "res.zip", parts, 1000);

        Assert.Equal(new[] { 1000L, 1000L, 500L }, Enumerable.Range(1, 3).Select(i => new FileInfo(Path.Combine(parts, "res.zip.part" + i + ".package")).Length));
        Assert.Equal(3, info.Count);
        Assert.Equal(SplitFileUtil.GetFileHash(data.Skip(2000).ToArray()), info["res.zip.part3.package"].MD5);

        // The upgrade folder also holds a stray download; the merge drops it and joins the parts in order.
        File.WriteAllText(Path.Combine(parts, "aaa.txt"), "stray");
        // Merging into the same folder returns the joined file name and deletes the stray file
        // along the way.
        Assert.Equal("res.zip", UpgradeManager.MergeFile(parts, parts));
        Assert.Equal(data, File.ReadAllBytes(Path.Combine(parts, "res.zip")));
        Assert.False(File.Exists(Path.Combine(parts, "aaa.txt")));

        // A missing or empty folder gives null instead of throwing.
        Assert.Null(UpgradeManager.MergeFile(Path.Combine(m_root, "none"), parts));
        Assert.Null(UpgradeManager.MergeFile(Dir("empty"), parts));
    }

    [Fact]
    public void SplitFileUtil_MergesChecksAndRejectsBadInput()
    {
        string src = Dir("src"), parts = Dir("parts"), outDir = Dir("out");
        byte[] data = WriteSource(src, 3000);
        var info = SplitFileUtil.SplitFile(src, "res.zip", parts, 1000);
        Assert.Equal(3, info.Count); // an exact multiple makes no empty fourth part

        // CheckMD5 hashes each recorded part on disk and compares it with the map.
        Assert.True(SplitFileUtil.CheckMD5(parts, info));
        Assert.Equal("res.zip", SplitFileUtil.MergeFile(parts, outDir));
        Assert.Equal(data, File.ReadAllBytes(Path.Combine(outDir, "res.zip")));

        string part3 = Path.Combine(parts, "res.zip.part3.package");
        File.Move(part3, Path.Combine(m_root, "part3"));
        Assert.False(SplitFileUtil.CheckMD5(parts, info)); // the last recorded part is missing
        File.Move(Path.Combine(m_root, "part3"), part3);

        string part2 = Path.Combine(parts, "res.zip.part2.package");
        byte[] bytes = File.ReadAllBytes(part2);
        // Flipping one byte in the middle of part 2 keeps its size but changes its hash, so the
        // check fails.
        bytes[500] ^= 0xFF;
        File.WriteAllBytes(part2, bytes);
        Assert.False(SplitFileUtil.CheckMD5(parts, info));

        // SplitFile returns null when the chunk is larger than the file or zero, and when the
        // source file or the target folder does not exist.
        Assert.Null(SplitFileUtil.SplitFile(src, "res.zip", parts, 4000)); // smaller than one chunk
        Assert.Null(SplitFileUtil.SplitFile(src, "res.zip", parts, 0));
        Assert.Null(SplitFileUtil.SplitFile(src, "missing.zip", parts, 100));
        Assert.Null(SplitFileUtil.SplitFile(src, "res.zip", Path.Combine(m_root, "none"), 100));
        Assert.Null(SplitFileUtil.MergeFile(Dir("empty"), outDir));
        // An empty folder fails the check because the recorded parts are absent.
        Assert.False(SplitFileUtil.CheckMD5(Dir("empty"), info));
    }

    [Fact]
    public void ZipUtil_UnpacksWithProgressAndReportsErrors()
    {
        string zipPath = Path.Combine(m_root, "res.zip");
        // 30000 random bytes, so the second entry makes up almost all of the progress total.
        byte[] big = new byte[30000];
        new Random(1).NextBytes(big);
        using (var zip = new ZipOutputStream(File.Create(zipPath)))
        {
            // The directory entry gets no progress report; only the two file entries do.
            zip.PutNextEntry(new ZipEntry("webplayer/"));
            zip.PutNextEntry(new ZipEntry("webplayer/version.txt"));
            byte[] text = Encoding.UTF8.GetBytes("1.0.0.2");
            zip.Write(text, 0, text.Length);
            zip.PutNextEntry(new ZipEntry("webplayer/ui/a.bundle"));
            zip.Write(big, 0, big.Length);
        }

        var reports = new List<KeyValuePair<string, float>>();
        string error;
        string outDir = Path.Combine(m_root, "out");
        Assert.True(ZipUtil.Unpack(zipPath, outDir, string.Empty, (f, p) => reports.Add(new KeyValuePair<string, float>(f, p)), out error), error);
        Assert.Equal("1.0.0.2", File.ReadAllText(Path.Combine(outDir, "webplayer/version.txt")));
        Assert.Equal(big, File.ReadAllBytes(Path.Combine(outDir, "webplayer/ui/a.bundle")));
        Assert.Equal(new[] { "webplayer/version.txt", "webplayer/ui/a.bundle" }, reports.Select(r => r.Key));
        // Progress is the running byte count over the total of all entries: 7 of 30007 after
        // version.txt, then exactly 1 after the bundle.
        Assert.Equal(7f / 30007, reports[0].Value, 5);
        Assert.Equal(1f, reports[1].Value);

        // ExtractResCmd's way: a stream from the package.
        string outDir2 = Path.Combine(m_root, "out2");
        // The stream overload accepts a null progress callback.
        Assert.True(ZipUtil.Unpack(File.OpenRead(zipPath), outDir2, string.Empty, null, out error), error);
        Assert.Equal(big, File.ReadAllBytes(Path.Combine(outDir2, "webplayer/ui/a.bundle")));

        File.WriteAllText(Path.Combine(m_root, "bad.zip"), "not a zip");
        // A file that is not a zip fails with an error naming the file; ten zero bytes as a stream
        // fail with some message.
        Assert.False(ZipUtil.Unpack(Path.Combine(m_root, "bad.zip"), outDir, string.Empty, null, out error));
        Assert.Contains("bad.zip", error);
        Assert.False(ZipUtil.Unpack(new MemoryStream(new byte[10]), outDir, string.Empty, null, out error));
        Assert.NotEmpty(error);

        string evil = Path.Combine(m_root, "evil.zip");
        using (var zip = new ZipOutputStream(File.Create(evil)))
            zip.PutNextEntry(new ZipEntry("../escaped.txt"));
        // An entry whose path climbs out with ../ makes Unpack fail with invalid entry, and
        // nothing is written beside the output folder, where m_root/out3/../escaped.txt would
        // land.
        Assert.False(ZipUtil.Unpack(evil, Path.Combine(m_root, "out3"), string.Empty, null, out error));
        Assert.Contains("invalid entry", error);
        Assert.False(File.Exists(Path.Combine(m_root, "escaped.txt")));
    }
}
