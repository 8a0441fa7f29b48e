/*
 * AES encryption and decryption of byte arrays, all done by doCrypto. doCrypto turns the text key
 * into a 16-byte AES key via its MD5 hash and runs one ECB transform with the caller's padding.
 * DecryptThenDecompressData decrypts without padding and passes the result to GZipUtil.Decompress.
 */
using System.Security.Cryptography;
using System.Text;

namespace Rebar.Util
{
	/// <summary>
	/// Utility class for encrypting data.
	/// </summary>
	public class EncryptionUtil
	{
		/// <summary>
		/// With PaddingMode.None the ciphertext length must be a whole number of 16-byte blocks,
		/// and no padding bytes are stripped before decompression.
		/// </summary>
		public static byte[] DecryptThenDecompressData (byte[] data, string encryptionKey)
		{
			byte[] decryptedData = DecryptData(data, encryptionKey, PaddingMode.None);
			if (decryptedData != null) {
				return GZipUtil.Decompress(decryptedData);
			} else {
				return null;
			}
		}

		public  static byte[] DecryptData (byte[] data, string encryptionKey, PaddingMode paddingMode)
		{
			return doCrypto(false, data, encryptionKey, paddingMode);
		}
		
		public static byte[] EncryptData (byte[] data, string encryptionKey, PaddingMode paddingMode)
		{
			return doCrypto(true, data, encryptionKey, paddingMode);
		}

		private static byte[] doCrypto (bool encrypt, byte[] data, string encryptionKey, PaddingMode paddingMode)
		{
			// Null data or a null key gives null rather than an exception.
			if (data == null || encryptionKey == null) {
				return null;
			}

			byte[] key;
			using (MD5 md5 = MD5.Create()) {
				key = md5.ComputeHash(Encoding.UTF8.GetBytes(encryptionKey));
			}
			using (AesManaged aes = new AesManaged()) {
				aes.Mode = CipherMode.ECB;
				aes.Padding = paddingMode;
				aes.Key = key;
				if (encrypt) {
					return aes.CreateEncryptor().TransformFinalBlock(data, 0, data.Length);
				} else {
					return aes.CreateDecryptor().TransformFinalBlock(data, 0, data.Length);
				}
			}
		}
	}
}
