/*
 * DES-encrypts and decrypts byte arrays with a key taken from the UTF-8 bytes of a string and a
 * fixed IV shared by both methods. Each method returns null instead of throwing on failure.
 */
using System.Text;
using System.Security.Cryptography;
using System.IO;

namespace UnityFramework.Resource
{
    class UFEncrypt
    {
        //Use DESCryptoServiceProvider
        //placeholder IV
        static byte[] Keys = { 0x01, 0x02, 0x03, 0x04, 0x05, 0x06, 0x07, 0x08 };

        /// <summary>
        /// DES needs an 8-byte key, so a key string whose UTF-8 form is not 8 bytes makes
        /// CreateEncryptor throw and the method return null. FlushFinalBlock adds padding, so 10
        /// input bytes come out as 16.
        /// </summary>
        public static byte[] EncryptDES(byte[] encryptBuffer, string encryptKey)
        {
            try
            {
                byte[] Key = Encoding.UTF8.GetBytes(encryptKey);
                byte[] IV = Keys;
                DESCryptoServiceProvider dp = new DESCryptoServiceProvider();
                MemoryStream ns = new MemoryStream();
                CryptoStream cs = new CryptoStream(ns, dp.CreateEncryptor(Key, IV), CryptoStreamMode.Write);
                cs.Write(encryptBuffer, 0, encryptBuffer.Length);
                cs.FlushFinalBlock();
                return ns.ToArray();
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// A wrong key or damaged data usually fails the padding check, giving null.
        /// </summary>
        public static byte[] DecryptDES(byte[] decryptBuffer, string decryptKey)
        {
            try
            {
                byte[] Key = Encoding.UTF8.GetBytes(decryptKey);
                byte[] IV = Keys;
                DESCryptoServiceProvider dp = new DESCryptoServiceProvider();
                MemoryStream ms = new MemoryStream();
                CryptoStream cs = new CryptoStream(ms, dp.CreateDecryptor(Key, IV), CryptoStreamMode.Write);
                cs.Write(decryptBuffer, 0, decryptBuffer.Length);
                cs.FlushFinalBlock();
                return ms.ToArray();
            }
            catch
            {
                return null;
            }
        }
    }
}
