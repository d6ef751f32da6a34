/*
 * Converts between strings and quoted-printable text. Encoding turns the string into bytes with
 * the given Encoding and writes each byte either as itself or as '=' plus two uppercase hex digits
 * from hexChars. Decoding reverses this and turns the bytes back into a string with the same kind
 * of Encoding. The overloads that take an encoding name look it up with Encoding.GetEncoding and
 * use body rules; the Header variants escape more characters and decode '_' as a space.
 */
using System;
using System.IO;
using System.Text;

namespace Utilities.Generic
{
	/// <summary>
	/// QuotedPrintable文字列をエンコード/デコードするオブジェクト
	/// </summary>
	public static class QuotedPrintable
	{
		/// <summary>
		/// 文字列をQuotedPrintableでエンコードします。
		/// </summary>
		/// <param name="quoteString">エンコードする文字列</param>
		/// <param name="encoding">エンコード文字列</param>
		/// <returns>エンコードされた文字列</returns>
		public static string Encode(string quoteString ,string encoding)
		{
			// The encoding is looked up by name first, so an unknown name throws from
			// Encoding.GetEncoding before anything is encoded; body rules apply.
			return EncodeBody( quoteString , Encoding.GetEncoding(encoding));
		}

		public static string EncodeBody(string quoteString ,Encoding encoding)
		{
			if (encoding == null)
			{
				throw new ArgumentNullException("encoding");
			}
			return Encode(encoding.GetBytes(quoteString) , false);
		}
		
		/// <summary>
		/// Header rules: space, tab, '?' and '_' are escaped too, and no soft line breaks are
		/// added, so the result stays on one line.
		/// </summary>
		public static string EncodeHeader(string quoteString, Encoding encoding)
		{
			if (encoding == null)
			{
				throw new ArgumentNullException("encoding");
			}
			return Encode(encoding.GetBytes(quoteString), true);
		}

		private static string Encode(byte[] quoteBytes , bool quoteHeader)
		{
			if (quoteBytes == null) throw new ArgumentNullException("quoteBytes");
	                
			using( MemoryStream mem = new MemoryStream(quoteBytes.Length * 4) )
			{               
				// len counts output characters on the current line: 1 for a literal byte and 3 for
				// an escape.
				int len = 0;
		        
				foreach(byte c in quoteBytes)
				{
					// Body output gets soft line breaks once a line exceeds 73 characters; a space
					// or tab there is escaped before the break. Header output never breaks.
					if (!quoteHeader && 73 < len)
					{
						bool hold = false;
						if (c == (byte)'\t' || c == (byte)' ')
						{
							mem.WriteByte((byte)'=');
							mem.WriteByte(hexChars[(c & 0xF0) >> 4]);
							mem.WriteByte(hexChars[c & 0x0F]);
							hold = true;
						}
						mem.WriteByte((byte)'=');
		                
						mem.WriteByte((byte)'\r');
						mem.WriteByte((byte)'\n');
						len = 0;
						// The space or tab has already been written as an escape ahead of the
						// break, so the normal output below is skipped for this byte.
						if (hold) continue;
					}
		                
					bool quote = false;
					switch(c)
					{
						case (byte)' ':
						case (byte)'\t':
						case (byte)'?':
						case (byte)'_':
							quote = quoteHeader;
						break;
						case (byte)'=':
							quote = true;
						break;
						default:
							// Any other byte is escaped if it is a control character (below 0x21,
							// which includes CR and LF) or outside 7-bit ASCII; for example, byte
							// 0xC3 becomes "=C3".
							quote = c < 0x21 || 0x7F < c;
						break;
					}
		                
					if (quote)
					{
						mem.WriteByte((byte)'=');
						mem.WriteByte(hexChars[(c & 0xF0) >> 4]);
						mem.WriteByte(hexChars[c & 0x0F]);
						len += 3;
					}
					else
					{
						mem.WriteByte(c);
						len++;
					}
				}
				return System.Text.Encoding.ASCII.GetString(mem.ToArray());
			}
		}
        
		/// <summary>
		/// QuotedPrintableでエンコードされた文字列をデコードします。
		/// </summary>
		/// <param name="quotedString">QuotedPrintableでエンコードされた文字列</param>
		/// <param name="encoding">エンコード文字列</param>
		/// <returns>デコードされた文字列オブジェクト</returns>
		public static string Decode(string quotedString, string encoding)
		{
			return DecodeBody(quotedString, Encoding.GetEncoding(encoding));
		}

		public static string DecodeBody(string quotedString, Encoding encoding)
		{
			if (encoding == null)
			{
				throw new ArgumentNullException("encoding");
			}
			return encoding.GetString(Decode(quotedString, false));
		}
		
		public static string DecodeHeader(string quotedString, Encoding encoding)
		{
			if (encoding == null)
			{
				throw new ArgumentNullException("encoding");
			}
			return encoding.GetString(Decode(quotedString, true));
		}
		
		private static byte[] Decode(string quotedString, bool dequoteHeader)
		{
			if (quotedString == null)
			{
				throw new ArgumentNullException("quotedString");
			}
			using (MemoryStream mem = new MemoryStream(quotedString.Length))
			{
				// buffer collects one escape, with '=' at index 0 and the two characters after it;
				// index is how many are held, and 0 means plain text is being copied.
				byte[] buffer = new byte[3];
				int index = 0;
				foreach (char c in quotedString.ToCharArray())
				{
					byte by = (byte)c;
					if (index == 0)
					{
						if (by == (byte)'=')
						{
							buffer[index] = by;
							index++;
						}
						else if (dequoteHeader && by == (byte)'_')
						{
							mem.WriteByte((byte)' ');
						}
						else
						{
							mem.WriteByte(by);
						}
					}
					else
					{
						buffer[index++] = by;
					}
					if (index == 3)
					{
						// "=\r\n" is a soft line break and produces no output.
						if (buffer[1] == (byte)'\r' && buffer[2] == (byte)'\n')
						{
							index = 0;
						}
						else if (buffer[1] == (byte)'\r' || buffer[1] == (byte)'\n')
						{
							// A lone CR or LF after '=': if the next character is another '=',
							// buffer[0] already holds '=' and a new escape starts; otherwise the
							// break is dropped and the third character is written.
							if (buffer[2] == (byte)'=')
							{
								index = 1;
							}
							else
							{
								mem.WriteByte(buffer[2]);
								index = 0;
							}
						}
						else
						{
							byte b = 0;
							// Two hex digits, in either case, build the byte: "=3D" gives 3*16+13
							// = 61, which is the '=' character.
							for (int i = 1; i < 3; i++)
							{
								b = (byte)(b << 4);
								if ((byte)'0' <= buffer[i] && buffer[i] <= (byte)'9')
								{
									b = (byte)(b | (byte)(buffer[i] - (byte)'0'));
								}
								else if ((byte)'A' <= buffer[i] && buffer[i] <= (byte)'F')
								{
									b = (byte)(b | (byte)(buffer[i] - (byte)'A' + 10));
								}
								else if ((byte)'a' <= buffer[i] && buffer[i] <= (byte)'f')
								{
									b = (byte)(b | (byte)(buffer[i] - (byte)'a' + 10));
								}
								else
								{
									// Anything other than a hex digit after '=' makes the whole
									// decode fail.
									throw new FormatException("incorrect form");
								}
							}
							mem.WriteByte(b);
							index = 0;
						}
					}
				}

				return mem.ToArray();
			}
		}
        
		/// <summary>
		/// 16進数の文字列化に使うバイトの配列です。
		/// </summary>
		static readonly byte[] hexChars = {
			(byte)'0', (byte)'1', (byte)'2', (byte)'3',
			(byte)'4', (byte)'5', (byte)'6', (byte)'7',
			(byte)'8', (byte)'9', (byte)'A', (byte)'B',
			(byte)'C', (byte)'D', (byte)'E', (byte)'F'
		};
	}
}
