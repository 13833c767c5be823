/*
 * Compresses and decompresses whole byte arrays in memory with SharpZipLib's GZip streams.
 * StreamSock uses it for payloads over 10 bytes on send, and for payloads flagged as compressed on
 * receive.
 */
using System.Linq;
using System.IO;
using System.Runtime;
using ICSharpCode.SharpZipLib;
using ICSharpCode.SharpZipLib.GZip;

namespace JallaTor.Net
{
    /// <summary>
    /// 网络数据GZip算法
    /// </summary>
    class StreamGZip
    {
        /// <summary>
        /// Every DeCompress call shares this buffer, so calls must not overlap across threads.
        /// </summary>
        static byte[] s_tmpBuffer = new byte[32768]; 
        //压缩字节数组 
        public static byte[] Compress(byte[] buffer)
        {
            byte[] Final = null;
            MemoryStream ms = new MemoryStream();
            GZipOutputStream GZipOut = new GZipOutputStream(ms);
            GZipOut.Write(buffer, 0, buffer.Length);
            // Closing writes the gzip trailer; ToArray still works on the closed MemoryStream.
            GZipOut.Close();
            //获取压缩结果
            Final = ms.ToArray();
            ms.Close();
            return Final;
        } 

        //解压字节数组 
        public static byte[] DeCompress(byte[] buffer)
        {
            byte[] Final = null;
            MemoryStream rems = new MemoryStream(buffer);

            GZipInputStream zipStream = new GZipInputStream(rems);
            int nRead = 0;
            MemoryStream dstrm = new MemoryStream();
            // Reads in chunks of up to 32 KB until Read returns 0, appending each chunk to the
            // output.
            while ((nRead = zipStream.Read(s_tmpBuffer, 0, s_tmpBuffer.Length)) != 0)
            {
                dstrm.Write(s_tmpBuffer, 0, nRead);
            }
            zipStream.Close();
            Final = dstrm.ToArray();
            dstrm.Close();
            return Final;
        } 
    } 
} 
