using System;
using System.Security.Cryptography;
using System.Text;

/// <summary>
/// Hashing and the light encryption of the downloaded data documents in gamedata/.
/// </summary>
public static class GHEncryption {
	static readonly byte[] SIMPLE_KEY = Encoding.UTF8.GetBytes("GHInfoDocKey");

	/// <summary>
	/// The MD5 of the text's UTF-8 bytes as 32 lowercase hex digits. Null hashes as empty text.
	/// </summary>
	public static string Md5Sum(string text) {
		using (MD5 md5 = MD5.Create()) {
			byte[] hash = md5.ComputeHash(Encoding.UTF8.GetBytes(text ?? string.Empty));
			return ToHex(hash);
		}
	}

	/// <summary>
	/// XORs the text's UTF-8 bytes with a fixed key and writes them as Base64.
	/// </summary>
	public static string SimpleEncrypt(string text) {
		return Convert.ToBase64String(Xor(Encoding.UTF8.GetBytes(text)));
	}

	/// <summary>
	/// The inverse of SimpleEncrypt.
	/// </summary>
	public static string SimpleDecrypt(string encryptedText) {
		return Encoding.UTF8.GetString(Xor(Convert.FromBase64String(encryptedText.Trim())));
	}

	static byte[] Xor(byte[] data) {
		byte[] result = new byte[data.Length];
		for (int i = 0; i < data.Length; ++i) {
			result[i] = (byte)(data[i] ^ SIMPLE_KEY[i % SIMPLE_KEY.Length]);
		}
		return result;
	}

	internal static string ToHex(byte[] bytes) {
		StringBuilder builder = new StringBuilder(bytes.Length * 2);
		foreach (byte b in bytes) {
			builder.Append(b.ToString("x2"));
		}
		return builder.ToString();
	}
}
