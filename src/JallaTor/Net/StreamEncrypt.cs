/*
 * Encrypts and decrypts byte arrays with DES, using the library's default CBC mode and PKCS7
 * padding. Both methods share the same static key and IV, so DESDeCode reverses DESEnCode's
 * output, and any decryption error reaches the caller.
 */
using System.Linq;
using System.Text;
using System.IO;
using System.Security.Cryptography;
namespace JallaTor.Net
{
    public class StreamEncrypt
    {
        static byte[] key = Encoding.UTF8.GetBytes("KEY_0000");   //加密钥匙，必须是8位的字符串
        /// <summary>
        /// DES needs an 8-byte IV, so this string's UTF-8 form must be exactly 8 bytes.
        /// </summary>
        static byte[] iv = Encoding.UTF8.GetBytes("IV_00000");

        /// <summary>
        /// 将pToEncrypt字节数组进行DES加密
        /// </summary>
        /// <param name="pToEncrypt"></param>
        /// <returns></returns>
        public static byte[]  DESEnCode(byte[] pToEncrypt)
        {
            DESCryptoServiceProvider des = new DESCryptoServiceProvider();
            byte[] inputByteArray = pToEncrypt;
            // The shared key and IV make this encryptor match the decryptor built in DESDeCode.
            des.Key = key;
            des.IV = iv;
            MemoryStream mstream = new MemoryStream();
            CryptoStream cstream = new CryptoStream(mstream, des.CreateEncryptor(), CryptoStreamMode.Write);
            cstream.Write(inputByteArray, 0, inputByteArray.Length);
            // This writes the padded last block, so output rounds up to a multiple of 8: 10 input
            // bytes give 16.
            cstream.FlushFinalBlock();        //清空缓冲
            return mstream.ToArray();
        }




        /// <summary>
        /// des解密byte[]
        /// </summary>
        public static byte[] DESDeCode(byte[] encryptedString)
        {
            DESCryptoServiceProvider des = new DESCryptoServiceProvider();
            //从流中得到解密后的bytes，因为之前是使用MemoryStream来存储的加密bytes，所以这里还是一样
            using (MemoryStream mStream = new MemoryStream())
            {
                byte[] tmp = encryptedString;
                try
                {
                    //写入加密的bytes进行解密
                    using (CryptoStream cStream = new CryptoStream(mStream, des.CreateDecryptor(key, iv), CryptoStreamMode.Write))
                    {
                        cStream.Write(tmp, 0, tmp.Length);
                        // Padding is checked and stripped here, so a wrong key or damaged input
                        // throws at this call.
                        cStream.FlushFinalBlock();
                    }
                    // ToArray still works after the CryptoStream has closed mStream.
                    return mStream.ToArray();
                }
                catch
                {
                    throw;
                }
            }
        }
    }
}
