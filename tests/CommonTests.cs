/*
 * Unit tests for the shared utilities, each building its objects directly: version codes,
 * config-text parsing, byte-size text and MD5 hex, base64 decoding, the system config and server
 * list records, the clock with its time zone and frame-driven time, the recycle pool, and fast
 * vector lengths. The constructor resets the Engine stub. Both the constructor and Dispose set the
 * platform to LinuxPlayer, because the config test switches it to iPhone and Android. The clock
 * test advances time only through Engine.Frame, so ClockMgr.Update must follow each frame for the
 * clock to see it.
 */
using System;
using System.Collections.Generic;
using JallaTor;
using JallaTor.Common;
using JallaTor.Data;
using LitJson;
using UnityEngine;
using Xunit;

public class CommonTests : IDisposable
{
    public CommonTests()
    {
        // Restarts the Engine stub so that frame time and state from an earlier test do not carry
        // into the frame-driven checks here.
        Engine.Reset();
        UnityEngine.Application.platform = RuntimePlatform.LinuxPlayer;
    }

    public void Dispose()
    {
        // Puts the platform back after tests that switch it, since Application.platform is static
        // and later tests read it.
        UnityEngine.Application.platform = RuntimePlatform.LinuxPlayer;
    }

    [Fact]
    public void VersionCode_ComparesFieldByFieldAndRejectsBadInput()
    {
        Func<string, VersionCode> v = s => new VersionCode(s);
        Assert.True(v("2.0.0.0") > v("1.9.9.9"));
        Assert.True(v("1.10.0.0") > v("1.9.0.0")); // numeric, not text order
        Assert.True(v("1.2.3.4") < v("1.2.4.0"));
        Assert.True(v("1.2.3.4") < v("1.2.3.5"));
        // A leading zero does not change the value, so these compare equal, yet ToString below
        // returns the text exactly as given.
        Assert.True(v("1.2.3.4") == v("01.2.3.4"));
        Assert.True(v("1.2.3.4") <= v("1.2.3.4") && v("1.2.3.4") >= v("1.2.3.4"));
        Assert.False(v("1.2.3.4") != v("1.2.3.4") || v("1.2.3.4") > v("1.2.3.4") || v("1.2.3.4") < v("1.2.3.4"));
        Assert.Equal("01.2.3.4", v("01.2.3.4").ToString());
        // Three or five fields, a letter, a minus sign and empty text each throw;
        // Assert.Throws<Exception> passes only for that exact type, not for a subclass.
        foreach (string bad in new[] { "1.2.3", "1.2.3.4.5", "1.2.x.4", "1.-2.3.4", "" })
            Assert.Throws<Exception>(() => v(bad));
    }

    [Fact]
    public void SysUtil_ParsesConfigTextFormatsSizesAndHashes()
    {
        // Comment lines, blank lines and the line without '=' are dropped. Keys and values are
        // trimmed and keys upper-cased, so Key2 and key2 collide and the later value wins.
        // Splitting happens at the first '=' only, which keeps a=b inside the URL.
        Dictionary<string, string> conf = SysUtil.ParseConfigText(
            "# comment\n\n  upgrade_url = http://h/u?a=b \r\nno separator\n\tKey2=first\nkey2 = second\n# X = hidden\nEMPTY=\n");
        // Three keys survive: UPGRADE_URL, KEY2 and EMPTY, whose empty value is kept rather than
        // skipped.
        Assert.Equal(3, conf.Count);
        Assert.Equal("http://h/u?a=b", conf["UPGRADE_URL"]);
        Assert.Equal("second", conf["KEY2"]);
        Assert.Equal("", conf["EMPTY"]);
        // Empty or null text yields null, not an empty dictionary.
        Assert.Null(SysUtil.ParseConfigText(""));
        Assert.Null(SysUtil.ParseConfigText(null));

        // Replacing ',' lets the expected strings hold under cultures that write decimals with a
        // comma.
        Func<int, string> size = n => SysUtil.ConvertBytesToString(n).Replace(',', '.');
        // Anything under 1024 bytes, zero included, shows as 1Kb; from 1024 up the count is
        // divided by 1024 and shown with two decimals, so 1536 gives 1.50Kb.
        Assert.Equal("1Kb", size(0));
        Assert.Equal("1Kb", size(1023));
        Assert.Equal("1.50Kb", size(1536));
        // 1048575 bytes is one short of a megabyte, so it stays in Kb as 1023.999, rounded to
        // 1024.00; 2621440 is 2.5 × 1048576 and gives 2.50Mb.
        Assert.Equal("1024.00Kb", size(1024 * 1024 - 1));
        Assert.Equal("2.50Mb", size(5 * 512 * 1024));

        // Digests come back as 32 lowercase hex characters.
        Assert.Equal("900150983cd24fb0d6963f7d28e17f72", SysUtil.GetMD5Str("abc"));
        Assert.Equal("d41d8cd98f00b204e9800998ecf8427e", SysUtil.GetMD5Str(""));
    }

    [Fact]
    public void SysUtil_Base64Decode_KeepsZeroBytes()
    {
        string text = "a\0b\0\0c";   // zeros at the second and third place of a 3-byte group
        // Encoding with the framework and decoding with SysUtil must return the string unchanged,
        // zeros included.
        Assert.Equal(text, SysUtil.Base64Decode(Convert.ToBase64String(System.Text.Encoding.ASCII.GetBytes(text))));
    }

    [Fact]
    public void SystemConfigInfo_ReadsKeysAndDefaultsTimeZone()
    {
        // Keys are matched regardless of case, and the urls_config line is what ServerURL returns.
        var info = new SystemConfigInfo("UPGRADE_URL = http://127.0.0.1:1/up.json\nurls_config = http://127.0.0.1:1/list.json\n" +
            "LOCAL_TEST = True\nSANDBOX = false\nFORCE_INSTALL_URL_IOS = ios://x\nFORCE_INSTALL_URL_ANDROID = apk://y\n");
        Assert.Equal("http://127.0.0.1:1/up.json", info.UpgradeURL);
        Assert.Equal("http://127.0.0.1:1/list.json", info.ServerURL);
        Assert.Equal("http://127.0.0.1:1/list.json", (string)info.ConfigJsonData["URLS_CONFIG"]);
        Assert.True(info.IsLocalTest);
        Assert.False(info.IsSandbox);
        // TIME_ZONE was not given, so it defaults to 8.
        Assert.Equal(8, info.TIME_ZONE);
        // A key absent from the text makes its property throw KeyNotFoundException instead of
        // returning a default.
        Assert.Throws<KeyNotFoundException>(() => info.AnnounceURL);

        // FORCE_INSTALL_URL reads the key for the current platform: empty on Linux, the IOS key on
        // iPhone and the ANDROID key on Android.
        Assert.Equal("", info.FORCE_INSTALL_URL);
        UnityEngine.Application.platform = RuntimePlatform.IPhonePlayer;
        Assert.Equal("ios://x", info.FORCE_INSTALL_URL);
        UnityEngine.Application.platform = RuntimePlatform.Android;
        Assert.Equal("apk://y", info.FORCE_INSTALL_URL);

        // The platform is still Android at this point.
        var other = new SystemConfigInfo("TIME_ZONE = -5\nLOCAL_TEST = yes");
        Assert.Equal(-5, other.TIME_ZONE);
        Assert.Equal("", other.FORCE_INSTALL_URL); // Android without the key
        // Booleans accept True and false but not yes, and a non-numeric TIME_ZONE also throws
        // FormatException; both throw only when the property is read.
        Assert.Throws<FormatException>(() => other.IsLocalTest);
        Assert.Throws<FormatException>(() => new SystemConfigInfo("TIME_ZONE = eight").TIME_ZONE);
    }

    [Fact]
    public void ServerListInfo_KeepsKnownFavouritesAndFallsBackToLastServer()
    {
        // Builds a three-server list where every number arrives as a JSON string; my and last are
        // spliced in as raw JSON for myList and lastLogin.
        Func<string, string, ServerListInfo> make = (my, last) => new ServerListInfo(JsonMapper.ToObject(
            "{\"serverList\":[{\"serverId\":\"1\",\"serverName\":\"One\",\"ip\":\"127.0.0.1\",\"port\":\"18081\",\"status\":\"1\"}," +
            "{\"serverId\":\"2\",\"serverName\":\"Two\",\"ip\":\"127.0.0.1\",\"port\":\"18082\",\"status\":\"0\"}," +
            "{\"serverId\":\"3\",\"serverName\":\"Three\",\"ip\":\"127.0.0.1\",\"port\":\"18083\",\"status\":\"2\"}]," +
            "\"myList\":" + my + ",\"lastLogin\":" + last + "}"));
        ServerListInfo list = make("[3,99,1]", "2");
        Assert.Equal(3, list.ServerList.Count);
        // Favourite 99 names no server and is dropped; the rest keep the order of myList, not that
        // of serverList.
        Assert.Equal(new[] { 3, 1 }, list.MyServerList.ConvertAll(s => s.ServerID));
        // The port and status strings of the chosen last server are parsed to int.
        Assert.Equal(18082, list.LastServer.Port);
        Assert.Equal("Two", list.LastServer.ServerName);
        Assert.Equal(0, list.LastServer.Status);

        // An unknown or negative lastLogin falls back to server 3, the final entry of serverList.
        Assert.Equal(3, make("[]", "99").LastServer.ServerID);
        Assert.Equal(3, make("[]", "-1").LastServer.ServerID);

        // SaveLastServer through the proxy changes LastServer on the same ServerListInfo object it
        // wraps.
        var proxy = new ServerListInfoProxy { Data = list };
        proxy.SaveLastServer(1);
        Assert.Equal(1, list.LastServer.ServerID);
    }

    [Fact]
    public void ClockMgr_ShiftsByZoneComparesDaysAndRunsOnFrameTime()
    {
        var clock = new ClockMgr();
        // The default zone is UTC+8, so epoch zero reads as 08:00 on 1 January 1970.
        Assert.Equal(new DateTime(1970, 1, 1, 8, 0, 0), clock.GetDateTimeByUTC(0));
        long utc = 1700000000123L;
        // Converting to DateTime and back keeps the milliseconds.
        Assert.Equal(utc, clock.GetUtcMsByDateTime(clock.GetDateTimeByUTC(utc)));

        // 19000 × 86400000 ms falls on a UTC midnight, which is 08:00 at UTC+8, so day - 8 h is
        // local midnight and day + 16 h is the next one.
        long day = 19000L * 86400000; // a UTC midnight
        long h = 3600000;
        Assert.True(clock.IsSameDay(day - 8 * h, day + 15 * h + 59 * 60000)); // 08:00 .. 23:59 at UTC+8
        Assert.False(clock.IsSameDay(day + 15 * h, day + 16 * h));           // 16:00 UTC is midnight at UTC+8
        clock.SetTimeZone(0);
        Assert.Equal(new DateTime(1970, 1, 1), clock.GetDateTimeByUTC(0));
        // With zone 0 both instants fall on the same UTC day, while one millisecond before
        // midnight is a different day.
        Assert.True(clock.IsSameDay(day + 15 * h, day + 16 * h));
        Assert.False(clock.IsSameDay(day - 1, day));

        clock.SetTimeZone(8);
        // Sets the running clock to this UTC instant; from here it moves only by the frame time
        // that Update carries in.
        clock.ResetSysTimeByUTC(utc);
        Assert.Equal(clock.GetDateTimeByUTC(utc), clock.LocalTime);
        for (int i = 0; i < 10; i++)
        {
            // Each frame adds one second of game time, so ten frames give +10000 ms.
            Engine.Frame(1f);
            clock.Update();
        }
        Assert.Equal(utc + 10000, clock.LocalUTCMillis);
        Assert.Equal(clock.GetDateTimeByUTC(utc).AddSeconds(10), clock.LocalTime);
        // Sync is not yet wanted 10 s after the reset but is wanted after 11 s; a new reset clears
        // the flag.
        Assert.False(clock.NeedSync);
        Engine.Frame(1f);
        clock.Update();
        Assert.True(clock.NeedSync);
        clock.ResetSysTimeByUTC(utc);
        Assert.False(clock.NeedSync);
    }

    /// <summary>
    /// Pool item that counts its init and deinit calls and reports itself recyclable.
    /// </summary>
    class Item : IRecycleData
    {
        public int inits, deinits;
        public void AddRef() { }
        public void ReleaseRef() { }
        public void RecycleInit() { inits++; }
        public void RecycleDeInit() { deinits++; }
        public bool Recyclable { get { return true; } }
        public string GetName() { return "Item"; }
    }

    [Fact]
    public void RecycleDataMgr_ReusesReleasedObjects()
    {
        var mgr = new RecycleDataMgr();
        // AllocData calls RecycleInit on each object it hands out, whether new or reused.
        Item a = mgr.AllocData<Item>();
        Item b = mgr.AllocData<Item>();
        Assert.NotSame(a, b);
        Assert.Equal(1, a.inits);
        // DeallocData calls RecycleDeInit and keeps the object, so the next AllocData returns that
        // same instance; once the pool is empty a new object is made.
        mgr.DeallocData(a);
        Assert.Equal(1, a.deinits);
        Assert.Same(a, mgr.AllocData<Item>());
        Assert.Equal(2, a.inits);
        Item c = mgr.AllocData<Item>();
        Assert.NotSame(a, c);
        Assert.NotSame(b, c);
    }

    [Fact]
    public void CMath_FastMagnitudeStaysNearTheTrueLength()
    {
        // At length 10, checked every 15 degrees, the estimate stays within 6 % of the true value;
        // for (3, -4, 12), whose length is 13, it stays within about 5 %.
        for (int deg = 0; deg < 360; deg += 15)
        {
            double r = deg * Math.PI / 180;
            var v = new Vector2((float)Math.Cos(r) * 10, (float)Math.Sin(r) * 10);
            Assert.InRange(v.FastMagnitude(), 9.4f, 10.6f);
        }
        Assert.InRange(new Vector3(3, -4, 12).FastMagnitude(), 12.3f, 13.7f);
        // FastMagnitudeInPlan ignores y and the signs, measuring (-3, -4) in the x-z plane the
        // same as the 2D vector (3, 4).
        Assert.Equal(new Vector2(3, 4).FastMagnitude(), new Vector3(-3, 100, -4).FastMagnitudeInPlan());
    }
}
