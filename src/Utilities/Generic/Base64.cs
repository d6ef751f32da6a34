using System;
using System.Text;

namespace Utilities.Generic
{
	/// <summary>
	/// Base64文字列をデコードするオブジェクト
	/// </summary>
	public static class Base64
	{
		/// <summary>
		/// Base64文字列をデコードする
		/// </summary>
		/// <param name="base64String">Base64文字列</param>
		/// <param name="encoding">エンコード文字列</param>
		/// <returns>デコードされた文字列オブジェクト</returns>
		public static string Decode(string base64String, string encoding)
        {
            // Malformed input throws FormatException. The encoding argument is a name for
            // Encoding.GetEncoding, which throws ArgumentException if the name is unknown.
            byte[] bytes = Convert.FromBase64String(base64String);
            return Encoding.GetEncoding(encoding).GetString(bytes);
        }
	}
}
