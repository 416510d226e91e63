using UnityEngine;
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

/// <summary>
/// Encrypts the save files (AES with a key derived in code and a fresh IV written before each
/// file's data) and hashes save strings.
/// </summary>
public class CryptoController : Singleton<CryptoController> {
	static readonly byte[] SAVE_KEY = SHA256.HashData(Encoding.UTF8.GetBytes("GHSaveFileKey"));

	public byte[] EncryptToBytes(string text) {
		using (Aes aes = Aes.Create()) {
			aes.Key = SAVE_KEY;
			aes.GenerateIV();
			using (MemoryStream stream = new MemoryStream()) {
				stream.Write(aes.IV, 0, aes.IV.Length);
				using (CryptoStream cryptoStream = new CryptoStream(stream, aes.CreateEncryptor(), CryptoStreamMode.Write)) {
					byte[] data = Encoding.UTF8.GetBytes(text);
					cryptoStream.Write(data, 0, data.Length);
				}
				return stream.ToArray();
			}
		}
	}

	/// <summary>
	/// Data that doesn't decrypt is logged and comes back as empty text.
	/// </summary>
	public string DecryptFromBytes(byte[] data) {
		try {
			using (Aes aes = Aes.Create()) {
				aes.Key = SAVE_KEY;
				byte[] iv = new byte[aes.BlockSize / 8];
				Array.Copy(data, iv, iv.Length);
				aes.IV = iv;
				byte[] plain = aes.CreateDecryptor().TransformFinalBlock(data, iv.Length, data.Length - iv.Length);
				return Encoding.UTF8.GetString(plain);
			}
		}
		catch (Exception e) {
			Debug.LogError("Save file decryption failed: " + e.Message);
			return string.Empty;
		}
	}

	/// <summary>
	/// The SHA-256 of the text's UTF-8 bytes as 64 lowercase hex digits.
	/// </summary>
	public static string HashSHA256(string text) {
		return GHEncryption.ToHex(SHA256.HashData(Encoding.UTF8.GetBytes(text ?? string.Empty)));
	}
}
