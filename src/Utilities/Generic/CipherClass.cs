/*
 * Encrypts and decrypts short strings with AES so they can be stored as Base64 text. The key and
 * IV are both hashed from the same fixed string when the class loads, so every call and every run
 * uses identical values. Text produced by EncryptString can therefore be read back by
 * DecryptString with no stored key.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace Utilities.Generic
{
	/// <summary>
	/// 設定ファイルに保存するパスワードを暗号化/復号化するオブジェクト（AES、Base64文字列）
	/// </summary>
	public static class CipherClass
	{
		/// <summary>
		/// このプログラム固有の鍵と初期化ベクトル
		/// </summary>
		private static readonly byte[] key = SHA256.Create().ComputeHash(Encoding.UTF8.GetBytes("Vectorダウンロード数グラフ化アプリ"));
		/// <summary>
		/// MD5 yields 16 bytes, the AES block size that an IV must have; the SHA-256 hash above
		/// yields a 32-byte key.
		/// </summary>
		private static readonly byte[] iv = MD5.Create().ComputeHash(Encoding.UTF8.GetBytes("Vectorダウンロード数グラフ化アプリ"));

		/// <summary>
		/// 文字列を暗号化する
		/// </summary>
		/// <param name="text">平文</param>
		/// <returns>暗号文（Base64）、空文字列は空文字列</returns>
		public static string EncryptString(string text)
		{
			if (string.IsNullOrEmpty(text)) return string.Empty;

			using (Aes aes = Aes.Create())
			using (ICryptoTransform encryptor = aes.CreateEncryptor(key, iv))
			{
				byte[] bytes = Encoding.UTF8.GetBytes(text);
				return Convert.ToBase64String(encryptor.TransformFinalBlock(bytes, 0, bytes.Length));
			}
		}

		/// <summary>
		/// 文字列を復号化する
		/// </summary>
		/// <param name="text">暗号文（Base64）</param>
		/// <returns>平文、空文字列は空文字列</returns>
		public static string DecryptString(string text)
		{
			if (string.IsNullOrEmpty(text)) return string.Empty;

			using (Aes aes = Aes.Create())
			using (ICryptoTransform decryptor = aes.CreateDecryptor(key, iv))
			{
				byte[] bytes = Convert.FromBase64String(text);
				// Invalid Base64 throws FormatException here. Bytes that were not produced with
				// this key and IV normally fail the padding check with CryptographicException.
				return Encoding.UTF8.GetString(decryptor.TransformFinalBlock(bytes, 0, bytes.Length));
			}
		}
	}
}
