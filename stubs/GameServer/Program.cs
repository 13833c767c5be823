// Stand-in game server: a TCP echo on 127.0.0.1 that speaks the client's framing (JallaTor.Net.StreamSock).
// Usage: mono GameServer.exe <port> [--plain]   (port 0 picks a free one; the first line printed names it)
// Frame, both ways: int32 length of the whole frame, its 5-byte head included (BitConverter, so
// little-endian here), one byte gzip flag (1 when the packet's data is over 10 bytes), then the
// data gzipped if flagged and then DES-encrypted (CBC, PKCS7, StreamEncrypt's key and IV) unless --plain
// (the client encrypts once App sets StreamSock._usingEncrypt). Every packet received goes back unchanged.
using System;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;

namespace GameServer
{
    static class Program
    {
        const int MaxFrame = 1048576;
        static readonly byte[] s_key = Encoding.UTF8.GetBytes("KEY_0000");
        static readonly byte[] s_iv = Encoding.UTF8.GetBytes("IV_00000");
        static bool s_encrypt = true;

        static int Main(string[] args)
        {
            int port;
            if (args.Length < 1 || !int.TryParse(args[0], out port))
            {
                Console.Error.WriteLine("usage: GameServer <port> [--plain]");
                return 2;
            }
            s_encrypt = Array.IndexOf(args, "--plain") < 0;
            var listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Console.WriteLine("GameServer listening on 127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port + (s_encrypt ? "" : " (plain)"));
            Console.Out.Flush();
            while (true)
            {
                TcpClient client = listener.AcceptTcpClient();
                new Thread(() => Serve(client)) { IsBackground = true }.Start();
            }
        }

        static void Serve(TcpClient client)
        {
            string who = client.Client.RemoteEndPoint.ToString();
            Console.WriteLine("connected " + who);
            try
            {
                using (client)
                {
                    NetworkStream stream = client.GetStream();
                    byte[] head = new byte[5];
                    while (ReadFull(stream, head, 4))
                    {
                        int len = BitConverter.ToInt32(head, 0);
                        if (len < 5 || len > MaxFrame)
                        {
                            Console.WriteLine("bad frame length " + len + " from " + who);
                            break;
                        }
                        byte[] frame = new byte[len - 4];
                        if (!ReadFull(stream, frame, frame.Length))
                            break;
                        byte[] data = new byte[frame.Length - 1];
                        Array.Copy(frame, 1, data, 0, data.Length);
                        if (s_encrypt)
                            data = Des(data, false);
                        if (frame[0] != 0)
                            data = GZip(data, false);
                        Console.WriteLine("packet opcode=" + (data.Length >= 2 ? BitConverter.ToInt16(data, 0).ToString() : "?") + " size=" + data.Length + " from " + who);
                        byte[] reply = Frame(data);
                        stream.Write(reply, 0, reply.Length);
                    }
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("error from " + who + ": " + e.Message);
            }
            Console.WriteLine("closed " + who);
        }

        static byte[] Frame(byte[] data)
        {
            bool gzip = data.Length > 10;
            if (gzip)
                data = GZip(data, true);
            if (s_encrypt)
                data = Des(data, true);
            byte[] frame = new byte[data.Length + 5];
            Array.Copy(BitConverter.GetBytes(frame.Length), frame, 4);
            frame[4] = (byte)(gzip ? 1 : 0);
            Array.Copy(data, 0, frame, 5, data.Length);
            return frame;
        }

        static bool ReadFull(Stream stream, byte[] buf, int count)
        {
            for (int got = 0, n; got < count; got += n)
            {
                n = stream.Read(buf, got, count - got);
                if (n <= 0)
                    return false;
            }
            return true;
        }

        static byte[] Des(byte[] data, bool encrypt)
        {
            using (DES des = DES.Create())
            using (ICryptoTransform t = encrypt ? des.CreateEncryptor(s_key, s_iv) : des.CreateDecryptor(s_key, s_iv))
                return t.TransformFinalBlock(data, 0, data.Length);
        }

        static byte[] GZip(byte[] data, bool compress)
        {
            var outMs = new MemoryStream();
            if (compress)
            {
                using (var gz = new GZipStream(outMs, CompressionMode.Compress))
                    gz.Write(data, 0, data.Length);
            }
            else
            {
                using (var gz = new GZipStream(new MemoryStream(data), CompressionMode.Decompress))
                    gz.CopyTo(outMs);
            }
            return outMs.ToArray();
        }
    }
}
