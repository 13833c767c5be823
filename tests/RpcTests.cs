// RPC: RPCMgr as a script uses it, against stubs/GameServer (and a raw listener to read the wire),
// with the App hooks a script engine would set.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using JallaTor.Application;
using JallaTor.Net;
using UnityEngine;
using Xunit;

public class RpcTests : IDisposable
{
    // MT19937 seeded with 1 (std::mt19937(1)), as ints: the codes RPCMgr stamps after InitRandSeed(1).
    static readonly int[] s_codes = { 1791095845, -12091157, -1201197172, -289663928, 491263 };

    /// <summary>
    /// Collects each opcode and packet that reaches OnInvokeCommand, in arrival order.
    /// </summary>
    readonly App m_app;
    readonly List<KeyValuePair<short, Packet>> m_received = new List<KeyValuePair<short, Packet>>();
    /// <summary>
    /// Records the test thread, so the thread the connect callback runs on can be compared with it.
    /// </summary>
    readonly int m_mainThread = Thread.CurrentThread.ManagedThreadId;
    /// <summary>
    /// The last object handed to either register hook, because both hooks assign this one field.
    /// </summary>
    object m_registered;
    int m_connected, m_disconnected, m_callbackThread;
    /// <summary>
    /// The GameServer process, if one was started; Dispose kills it.
    /// </summary>
    Process m_server;

    public RpcTests()
    {
        TestHarness.ResetStartup();
        m_app = TestHarness.NewApp(true);
        // The base App's Start runs SelfInit as far as InitPersistentBasePath, which throws for a missing
        // override: App.Instance, its services, StreamSock encryption and App.Update are then live, without
        // the startup flow.
        Engine.Frame();
        Assert.Contains("must be override", Engine.LastException.Message);
        Engine.LastException = null;
        Assert.Same(m_app, App.Instance);
        m_app.OnInvokeCommand = (op, pack) => m_received.Add(new KeyValuePair<short, Packet>(op, pack));
        m_app.OnRegistOnConnectedCallback = m_app.OnRegistOnDisConnectedCallback = lua => m_registered = lua;
        m_app.OnCallOnConnectedCallback = () => { m_connected++; m_callbackThread = Thread.CurrentThread.ManagedThreadId; };
        m_app.OnCallOnDisConnectedCallback = () => m_disconnected++;
        // Seeding with 1 makes each stamped code follow s_codes in order.
        RPCMgr.Get().InitRandSeed(1);
    }

    public void Dispose()
    {
        // The connection is closed before the server is killed.
        RPCMgr.Get().CloseServer();
        TestHarness.Kill(m_server);
        TestHarness.ResetStartup();
    }

    [Fact]
    public void CallServer_ThroughGameServer_ComesBackToOnInvokeCommand()
    {
        RPCMgr rpc = RPCMgr.Get();
        object script = new object();
        rpc.RegistOnConnectedCallback(script);
        Assert.Same(script, m_registered);
        rpc.CallServer(100, 1);   // not connected yet: dropped without spending a code
        m_server = TestHarness.StartGameServer(out int port);
        rpc.ConnectServer("127.0.0.1", port);
        Assert.True(Engine.RunUntil(() => m_connected > 0, 5000));
        Assert.Equal(m_mainThread, m_callbackThread);   // raised on the socket's thread, called from App.Update
        Assert.Equal(1, m_connected);

        var skill = new BattleSkillWrap { heroId = 12, battleTime = 1.5, totalDamage = 987.25, skillIds = new[] { 3, 4 }, skillTimes = new[] { 100, 200 } };
        // Because the call before connecting used no code, these five calls take s_codes[0]
        // through s_codes[4] in order.
        rpc.CallServer(101, 7, -3);
        rpc.CallServer(102, "héllo", "");
        rpc.CallServer(103, new object[] { new[] { 1, 2, 3 }, new[] { "a", "bc" } });
        rpc.CallServer(104, skill);
        Packet gm = new Packet();
        gm.PutShort(105);
        // This placeholder code is overwritten when the packet is sent, so the loop below finds
        // s_codes[4] in its place.
        gm.PutInt(0);
        gm.PutString("/gm level 9");
        rpc.CallServer(gm);   // the ready-made packet gets a fresh code at offset 2
        Assert.True(Engine.RunUntil(() => m_received.Count == 5, 5000));

        for (int i = 0; i < 5; i++)
        {
            Assert.Equal(101 + i, m_received[i].Key);
            // The opcode has already been read, so the first int read from each received packet is
            // its code.
            Assert.Equal(s_codes[i], m_received[i].Value.GetInt());
        }
        Packet p = m_received[0].Value;
        Assert.Equal(new[] { 7, -3 }, new[] { Unpack<int>(p), Unpack<int>(p) });
        Assert.True(p.End());
        p = m_received[1].Value;
        Assert.Equal(new[] { "héllo", "" }, new[] { Unpack<string>(p), Unpack<string>(p) });
        Assert.True(p.End());
        p = m_received[2].Value;
        Assert.Equal(new[] { 1, 2, 3 }, Unpack<int[]>(p));
        Assert.Equal(new[] { "a", "bc" }, Unpack<string[]>(p));
        Assert.True(p.End());
        p = m_received[3].Value;
        BattleSkillWrap back = Unpack<BattleSkillWrap>(p);
        Assert.True(p.End());
        Assert.Equal(new object[] { 12, 1.5, 987.25 }, new object[] { back.heroId, back.battleTime, back.totalDamage });
        Assert.Equal(skill.skillIds, back.skillIds);
        Assert.Equal(skill.skillTimes, back.skillTimes);
        Assert.Equal("/gm level 9", m_received[4].Value.GetString());
        Assert.Null(Engine.LastException);
    }

    [Fact]
    public void Frames_OnTheWire_HaveLengthGzipFlagOverTenBytesAndDes()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        try
        {
            // A raw listener takes the place of the game server so the bytes the client writes can
            // be inspected.
            Task<Socket> accept = listener.AcceptSocketAsync();
            RPCMgr.Get().ConnectServer("127.0.0.1", ((IPEndPoint)listener.LocalEndpoint).Port);
            Assert.True(accept.Wait(5000));
            Socket peer = accept.Result;
            Assert.True(Engine.RunUntil(() => RPCMgr.Get().Connected, 5000));
            RPCMgr.Get().CallServer(201);                     // 6 bytes: opcode and code only
            RPCMgr.Get().CallServer(202, "over ten bytes");   // 22 bytes
            var wire = new List<byte>();
            List<KeyValuePair<byte, byte[]>> frames = null;
            Assert.True(Engine.RunUntil(() =>
            {
                while (peer.Available > 0)
                {
                    byte[] buf = new byte[peer.Available];
                    wire.AddRange(buf.Take(peer.Receive(buf)));
                }
                // Reads everything available and reparses the wire until two whole frames are
                // present.
                return (frames = Frames(wire)).Count == 2;
            }, 5000));

            // The 6-byte packet goes out uncompressed (flag 0, DES only). The 22-byte packet is
            // over ten bytes, so it is gzipped before DES (flag 1).
            Assert.Equal(0, frames[0].Key);
            Assert.Equal(Bytes(201, s_codes[0]), Des(frames[0].Value));
            Assert.Equal(1, frames[1].Key);
            Assert.Equal(Bytes(202, s_codes[1], "over ten bytes"), Gunzip(Des(frames[1].Value)));

            // Back to the client: the first frame with the first 3 bytes of the second in one write, then the
            // rest; each packet is dispatched once it is whole.
            byte[] all = wire.ToArray();
            // The first body is 6 bytes padded by DES to 8, so split is 8 + 5 + 3 = 16.
            int split = frames[0].Value.Length + 5 + 3;
            peer.Send(all, 0, split, SocketFlags.None);
            Assert.True(Engine.RunUntil(() => m_received.Count == 1, 5000));
            Engine.RunFrames(5);
            // The three bytes of the incomplete second frame are held back across frames rather
            // than being dispatched.
            Assert.Single(m_received);
            peer.Send(all, split, all.Length - split, SocketFlags.None);
            Assert.True(Engine.RunUntil(() => m_received.Count == 2, 5000));
            // The frames the client sent come back to it as packets 201 and 202, in that order.
            Assert.Equal(new short[] { 201, 202 }, m_received.Select(r => r.Key));
            Assert.Equal(s_codes[1], m_received[1].Value.GetInt());
            Assert.Equal("over ten bytes", m_received[1].Value.GetString());
            peer.Close();
        }
        finally
        {
            listener.Stop();
        }
        Assert.Null(Engine.LastException);
    }

    [Fact]
    public void CallLocal_WithoutServer_ReachesOnInvokeCommandAtTheArguments()
    {
        RPCMgr rpc = RPCMgr.Get();
        rpc.CallLocal(301, 5, "x", new[] { 8, 9 });
        Assert.False(rpc.Connected);
        KeyValuePair<short, Packet> got = Assert.Single(m_received);
        Assert.Equal(301, got.Key);
        Assert.Equal(0, BitConverter.ToInt32(got.Value.Buffer, 2));   // code 0, already read past
        // Arguments follow the code in the order they were passed.
        Assert.Equal(5, Unpack<int>(got.Value));
        Assert.Equal("x", Unpack<string>(got.Value));
        Assert.Equal(new[] { 8, 9 }, Unpack<int[]>(got.Value));
        Assert.True(got.Value.End());

        // A handler that throws is logged, not passed to the caller.
        m_app.OnInvokeCommand = (op, pack) => { throw new InvalidOperationException("handler"); };
        rpc.CallLocal(302);
        // The thrown exception is caught and logged, and does not surface as an engine exception.
        Assert.Null(Engine.LastException);
    }

    [Fact]
    public void Disconnects_RefusedAndServerClose_ReachOnDisConnected_AndAThrowingHandlerSkipsOnePacket()
    {
        RPCMgr rpc = RPCMgr.Get();
        object script = new object();
        // Registering null and then script shows that the last registration reaches the hook.
        rpc.RegistOnConnectedCallback(null);
        rpc.RegistOnDisConnectedCallback(script);
        Assert.Same(script, m_registered);

        // Nothing listens on the free port, so the refused connection raises the disconnect
        // callback once and never the connect callback.
        rpc.ConnectServer("127.0.0.1", TestHarness.FreePort());
        Assert.True(Engine.RunUntil(() => m_disconnected == 1, 5000));
        Assert.Equal(0, m_connected);
        Assert.False(rpc.Connected);

        m_server = TestHarness.StartGameServer(out int port);
        rpc.ConnectServer("127.0.0.1", port);
        Assert.True(Engine.RunUntil(() => m_connected == 1, 5000));
        m_app.OnInvokeCommand = (op, pack) =>
        {
            if (op == 401)
                throw new InvalidOperationException("handler");
            m_received.Add(new KeyValuePair<short, Packet>(op, pack));
        };
        // Packet 401's handler throws, yet packet 402 still arrives, so one failing handler skips
        // only its own packet.
        rpc.CallServer(401);
        rpc.CallServer(402, 1);
        Assert.True(Engine.RunUntil(() => m_received.Count == 1, 5000));
        Assert.Equal(402, m_received[0].Key);

        // Killing the server closes the connection, which raises a second disconnect.
        m_server.Kill();
        Assert.True(Engine.RunUntil(() => m_disconnected == 2, 5000));
        Assert.False(rpc.Connected);
        rpc.CallServer(403, 1);   // dropped
        Engine.RunFrames(3);
        Assert.Single(m_received);
        Assert.Equal(1, m_connected);
        Assert.Null(Engine.LastException);
    }

    static T Unpack<T>(Packet p)
    {
        // Reads one value of type T from the packet's current position.
        return (T)PackUtil.Unpack(typeof(T), p);
    }

    // Whole frames on the wire: int32 length (5-byte head included), gzip flag byte, body.
    static List<KeyValuePair<byte, byte[]>> Frames(List<byte> wire)
    {
        var frames = new List<KeyValuePair<byte, byte[]>>();
        byte[] w = wire.ToArray();
        // The loop needs 4 bytes for the length and the whole frame before reading it, and stops
        // at the first incomplete frame. A length of 13, for example, gives an 8-byte body
        // starting at at + 5.
        for (int at = 0, len; at + 4 <= w.Length && at + (len = BitConverter.ToInt32(w, at)) <= w.Length; at += len)
            frames.Add(new KeyValuePair<byte, byte[]>(w[at + 4], w.Skip(at + 5).Take(len - 5).ToArray()));
        return frames;
    }

    // opcode, code and an optional string with its short byte count, little-endian.
    static byte[] Bytes(short opcode, int code, string str = null)
    {
        var ms = new MemoryStream();
        var w = new BinaryWriter(ms);
        // BinaryWriter writes little-endian. The string is prefixed with its UTF-8 byte count as a
        // short, because the raw bytes are written without BinaryWriter's own length prefix.
        w.Write(opcode);
        w.Write(code);
        if (str != null)
        {
            w.Write((short)Encoding.UTF8.GetByteCount(str));
            w.Write(Encoding.UTF8.GetBytes(str));
        }
        return ms.ToArray();
    }

    // The game server's DES (CBC, PKCS7) with StreamEncrypt's key and IV.
    static byte[] Des(byte[] data)
    {
        using (DES des = DES.Create())
        using (ICryptoTransform t = des.CreateDecryptor(Encoding.UTF8.GetBytes("KEY_0000"), Encoding.UTF8.GetBytes("IV_00000")))
            return t.TransformFinalBlock(data, 0, data.Length);
    }

    /// <summary>
    /// Decompresses a whole gzip body into a byte array.
    /// </summary>
    static byte[] Gunzip(byte[] data)
    {
        var ms = new MemoryStream();
        using (var gz = new GZipStream(new MemoryStream(data), CompressionMode.Decompress))
            gz.CopyTo(ms);
        return ms.ToArray();
    }
}
