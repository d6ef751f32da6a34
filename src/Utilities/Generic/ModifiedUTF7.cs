/*
 * Converts IMAP mailbox names between .NET strings and modified UTF-7. Printable ASCII passes
 * through unchanged and '&' becomes "&-". Every other run of characters becomes its UTF-16BE bytes
 * in Base64, with ',' in place of '/' and no padding, wrapped in '&' and '-'.
 */
using System;
using System.Text;

namespace Utilities.Generic
{
	/// <summary>
	/// IMAPのメールボックス名（修正UTF-7、RFC 3501 5.1.3）を変換するオブジェクト
	/// </summary>
	public static class ModifiedUTF7
	{
		/// <summary>
		/// 修正UTF-7の文字列を復号化する："&amp;...-" はUTF-16BEの修正Base64、"&amp;-" は "&amp;"
		/// </summary>
		public static string FromModifiedUTF7String(string text)
		{
			StringBuilder sb = new StringBuilder();
			int i = 0;
			while (i < text.Length)
			{
				int start = text.IndexOf('&', i);
				// When no '&' is left, or an '&' has no later '-', the rest of the text is copied
				// as it stands and the loop ends.
				int end = start == -1 ? -1 : text.IndexOf('-', start);
				if (end == -1)
				{
					sb.Append(text.Substring(i));
					break;
				}

				sb.Append(text, i, start - i);
				string b64 = text.Substring(start + 1, end - start - 1).Replace(',', '/');
				if (b64.Length == 0)
				{
					sb.Append('&');
				}
				else
				{
					// Restores the '=' padding that the encoder trims: "AOk" has length 3, and
					// (3+3)/4*4 = 4 gives "AOk=", which decodes to the bytes 00 E9, the character
					// é.
					b64 = b64.PadRight((b64.Length + 3) / 4 * 4, '=');
					sb.Append(Encoding.BigEndianUnicode.GetString(Convert.FromBase64String(b64)));
				}
				i = end + 1;
			}
			return sb.ToString();
		}

		/// <summary>
		/// 文字列を修正UTF-7に符号化する
		/// </summary>
		public static string ToModifiedUTF7String(string text)
		{
			StringBuilder sb = new StringBuilder();
			int i = 0;
			while (i < text.Length)
			{
				char c = text[i];
				if (c == '&')
				{
					sb.Append("&-");
					i++;
				}
				else if (c >= 0x20 && c <= 0x7e)
				{
					sb.Append(c);
					i++;
				}
				else
				{
					// 印字可能なASCII以外が続く範囲をまとめて符号化する
					int start = i;
					while (i < text.Length && (text[i] < 0x20 || text[i] > 0x7e)) i++;
					// Example: "é" gives the bytes 00 E9 and the Base64 "AOk=", which is appended
					// as "&AOk-".
					string b64 = Convert.ToBase64String(Encoding.BigEndianUnicode.GetBytes(text.Substring(start, i - start)));
					sb.Append('&').Append(b64.TrimEnd('=').Replace('/', ',')).Append('-');
				}
			}
			return sb.ToString();
		}
	}
}
