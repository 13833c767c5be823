/*
 * These tests check the packet encoding in PackUtil and the compress-then-encrypt framing of the
 * byte stream. CreatePacket writes a short opcode and an int code, then writes each argument in
 * order. Unpack reads the arguments back, one call per expected type, so the reads must follow the
 * order of the writes. Unsupported types make Pack and Unpack throw. GZip compression followed by
 * DES encoding must round-trip, both for a large payload and for an empty one.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Text;
using JallaTor.Net;
using Xunit;

public class NetTests
{
    /// <summary>
    /// Builds a damage record whose ids are derived from the id passed in, so Damage(20) gives
    /// attackId 20 and defenseId 21. It deliberately mixes a null array (defenseBuffIds) with an
    /// empty one (defenseBuffLevels) and includes negative doubles.
    /// </summary>
    static BattleDamageWrap Damage(int id)
    {
        return new BattleDamageWrap
        {
            attackId = id, defenseId = id + 1, attackAttrIds = new[] { 1, 2 }, attackValues = new[] { 1.5, -2.25 },
            defenseAttrIds = new[] { 3 }, defenseValues = new[] { 0.5 }, attackBuffIds = new[] { 7 }, attackBuffLevels = new[] { 2 },
            defenseBuffIds = null, defenseBuffLevels = new int[0], damage = 123.5, randNum = new[] { 9, 8, 7 }, skillId = 42, skillLevel = 3
        };
    }

    [Fact]
    public void CallServerPacket_RoundTripsValuesArraysAndBattleWraps()
    {
        var battle = new BattleDataWrap
        {
            skillData = new[] { new BattleSkillWrap { heroId = 5, skillIds = new[] { 1, 2 }, skillTimes = new[] { 3, 4 }, battleTime = 60.5, totalDamage = 999.25 } },
            battleData = new[] { Damage(10), Damage(20) }
        };
        var boss = new BossValidateWrap { data = new[] { new BossBattleDataWrap { heroId = 6, skillIds = new[] { 11 }, skillUseNums = null, liveTime = 1L << 40, loseHp = 77 } } };
        int[] big = Enumerable.Range(0, 300).ToArray(); // pushes the packet past its first 256 bytes
        // The arguments cover every scalar kind, a non-ASCII string, a null, an empty string, int
        // and string arrays, a nested battle wrap, an array of wraps and a boss wrap. This order
        // fixes the read order below.
        object[] args = { 7, 1L << 33, (short)-3, true, 2.5f, Math.PI, "名字 name", null, "", big, new[] { "a", "bc" }, battle, new[] { Damage(30) }, boss };

        // The packet is returned ready to read: its position is already back at 0.
        Packet sent = PackUtil.CreatePacket(12, 34567, args);
        Assert.Equal(0, sent.Position);
        // As StreamSock hands a received packet to the dispatcher: a copy of the valid bytes.
        var pck = new Packet(sent.GetData());
        // The head is read before any argument: first the opcode as a short, then the code as an
        // int.
        Assert.Equal(12, pck.GetShort());
        Assert.Equal(34567, pck.GetInt());
        Assert.Equal(7, PackUtil.Unpack(typeof(int), pck));
        Assert.Equal(1L << 33, PackUtil.Unpack(typeof(long), pck));
        Assert.Equal((short)-3, PackUtil.Unpack(typeof(short), pck));
        Assert.Equal(true, PackUtil.Unpack(typeof(bool), pck));
        Assert.Equal(2.5f, PackUtil.Unpack(typeof(float), pck));
        Assert.Equal(Math.PI, PackUtil.Unpack(typeof(double), pck));
        Assert.Equal("名字 name", PackUtil.Unpack(typeof(string), pck));
        // The null argument wrote nothing: the next read is the empty string that followed it.
        Assert.Equal("", PackUtil.Unpack(typeof(string), pck));
        Assert.Equal(big, (int[])PackUtil.Unpack(typeof(int[]), pck));
        Assert.Equal(new[] { "a", "bc" }, (string[])PackUtil.Unpack(typeof(string[]), pck));

        var b = (BattleDataWrap)PackUtil.Unpack(typeof(BattleDataWrap), pck);
        Assert.Equal(new[] { 3, 4 }, b.skillData[0].skillTimes);
        Assert.Equal(999.25, b.skillData[0].totalDamage);
        Assert.Equal(2, b.battleData.Length);
        BattleDamageWrap d = b.battleData[1];
        // The second damage record was built by Damage(20), so its two ids are 20 and 21.
        Assert.Equal(new object[] { 20, 21, 123.5, 42, 3 }, new object[] { d.attackId, d.defenseId, d.damage, d.skillId, d.skillLevel });
        Assert.Equal(new[] { 1.5, -2.25 }, d.attackValues);
        Assert.Equal(new[] { 9, 8, 7 }, d.randNum);
        Assert.Empty(d.defenseBuffIds); // a null array comes back empty

        var arr = (BattleDamageWrap[])PackUtil.Unpack(typeof(BattleDamageWrap[]), pck);
        Assert.Equal(30, arr.Single().attackId);
        var bo = (BossValidateWrap)PackUtil.Unpack(typeof(BossValidateWrap), pck);
        Assert.Equal(1L << 40, bo.data[0].liveTime);
        Assert.Equal(77, bo.data[0].loseHp);
        Assert.Empty(bo.data[0].skillUseNums);
        // End only returns true once every byte has been consumed, so there is no padding or extra
        // data after the boss wrap.
        Assert.True(pck.End());
    }

    [Fact]
    public void PackUtil_RejectsUnsupportedTypes()
    {
        var pck = new Packet();
        // Assert.Throws passes only when the thrown type is exactly System.Exception. A char is
        // rejected both as a lone argument and, on the next line, as a uint inside an object
        // array.
        Assert.Throws<Exception>(() => PackUtil.Pack(pck, 'c'));
        Assert.Throws<Exception>(() => PackUtil.Pack(pck, new object[] { 1u }));
        // An int is written and flipped so the packet has data to read; the throw then comes from
        // the requested type, not from an empty buffer.
        pck.PutInt(1);
        pck.Flip();
        Assert.Throws<Exception>(() => PackUtil.Unpack(typeof(uint), pck));
    }

    [Fact]
    public void StreamFraming_GZipThenDesRoundTrips()
    {
        // StreamGZip is looked up by name in the Packet assembly, and its public static byte[]
        // methods are invoked through reflection.
        Type gzip = typeof(Packet).Assembly.GetType("JallaTor.Net.StreamGZip");
        Func<string, byte[], byte[]> call = (m, data) => (byte[])gzip.GetMethod(m, BindingFlags.Public | BindingFlags.Static).Invoke(null, new object[] { data });
        // The 12-byte phrase repeated 5000 times gives 60000 bytes of repetitive text, so the
        // compressed size must fall below 6000.
        byte[] payload = Encoding.UTF8.GetBytes(string.Concat(Enumerable.Repeat("battle data ", 5000)));

        // The send order of StreamSock.OnSend, then the receive order of OnRecv.
        byte[] zipped = call("Compress", payload);
        Assert.True(zipped.Length < payload.Length / 10);
        byte[] wire = StreamEncrypt.DESEnCode(zipped);
        // DES works on 8-byte blocks, so the ciphertext length is a multiple of 8.
        Assert.Equal(0, wire.Length % 8);
        // The leading bytes must differ from the input, which shows the encoding really changed
        // the data.
        Assert.NotEqual(zipped, wire.Take(zipped.Length).ToArray());
        Assert.Equal(payload, call("DeCompress", StreamEncrypt.DESDeCode(wire)));
        // An empty payload also has to survive compression and decompression unchanged.
        Assert.Equal(new byte[0], call("DeCompress", call("Compress", new byte[0])));

        // A frame cut short cannot be decrypted.
        Assert.ThrowsAny<Exception>(() => StreamEncrypt.DESDeCode(wire.Take(wire.Length - 3).ToArray()));
    }
}
