/*
 * Encrypts and decrypts byte buffers with DES, keyed by the first eight characters of a string and
 * using the shared Keys array as the IV. Any failure yields null instead of an exception.
 */
using System.Security.Cryptography;
using System.Text;
using System.IO;

namespace JallaTor.Common
{
	public class UFEncrypt
	{
		private static byte[] Keys = { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };
		
		public static byte[] EncryptDES(byte[] encryptBuffer, string encryptKey)
		{
			try 
			{
				// Keys shorter than eight characters make Substring throw, and non-ASCII
				// characters can yield more than eight UTF-8 bytes, which DES rejects; both cases
				// end in null.
				byte[] k = Encoding.UTF8.GetBytes(encryptKey.Substring(0, 8));
				byte[] IV = Keys;
				DESCryptoServiceProvider desProvider = new DESCryptoServiceProvider();
				MemoryStream ms = new MemoryStream();
				CryptoStream cs = new CryptoStream(ms, desProvider.CreateEncryptor(k, IV), CryptoStreamMode.Write);
				cs.Write(encryptBuffer, 0, encryptBuffer.Length);
				// Default CBC mode with PKCS7 padding rounds the output up to whole 8-byte blocks:
				// 13 bytes become 16, and 16 become 24.
				cs.FlushFinalBlock();
				ms.Position = 0;
				byte[] result = new byte[ms.Length];
				ms.Read(result, 0, (int)ms.Length);
				return result;
			}
			catch
			{
				return null; 
			}
		}
		
		public static byte[] DecryptDES(byte[] decryptBuffer, string decryptKey)
		{
			try
			{
				byte[] k = Encoding.UTF8.GetBytes(decryptKey.Substring(0, 8));
				byte[] IV = Keys;
				DESCryptoServiceProvider desProvider = new DESCryptoServiceProvider();
				MemoryStream ms = new MemoryStream();
				CryptoStream cs = new CryptoStream(ms, desProvider.CreateDecryptor(k, IV), CryptoStreamMode.Write);
				cs.Write(decryptBuffer, 0, decryptBuffer.Length);
				cs.FlushFinalBlock();
				ms.Position = 0;
				byte[] result = new byte[ms.Length];
				ms.Read(result, 0, (int)ms.Length);
				return result;
			}
			catch
			{
				return null; 
			}
		}
	}
}
