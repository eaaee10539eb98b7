using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using ICSharpCode.SharpZipLib.Checksums;

/// <summary>
/// The local bundle list's file format: AES with a key and IV made from the given strings, as
/// Base64; and the CRC-32 that checks a bundle's bytes.
/// </summary>
public class DeEncode {
	private static Aes Make(string key, string iv) {
		Aes aes = Aes.Create();
		aes.Key = SHA256.HashData(Encoding.UTF8.GetBytes(key));
		aes.IV = MD5.HashData(Encoding.UTF8.GetBytes(iv));
		return aes;
	}

	public static string EncryptString(string plain, string key, string iv) {
		using (Aes aes = Make(key, iv)) {
			byte[] data = Encoding.UTF8.GetBytes(plain);
			return Convert.ToBase64String(aes.CreateEncryptor().TransformFinalBlock(data, 0, data.Length));
		}
	}

	public static string Decrypt(string encoded, string key, string iv) {
		using (Aes aes = Make(key, iv)) {
			byte[] data = Convert.FromBase64String(encoded.Trim());
			return Encoding.UTF8.GetString(aes.CreateDecryptor().TransformFinalBlock(data, 0, data.Length));
		}
	}

	public static long GetCRC32Hash(byte[] bytes) {
		Crc32 crc = new Crc32();
		crc.Update(bytes);
		return crc.Value;
	}
}
