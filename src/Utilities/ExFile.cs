using System;
using System.Collections;
using System.IO;
using System.Text;

namespace Utilities
{
	/// <summary>
	/// ファイル操作管理クラス
	/// </summary>
	public class ExFile
	{
		/// <summary>
		/// 文字コードを指定してファイルの内容をすべて読み込む
		/// </summary>
		/// <param name="file">処理対象ファイル</param>
		/// <returns>ファイルの内容</returns>
		public static string ReadAllText(string file)
		{
			//既定をUTF-8に設定
			Encoding encoding = Encoding.UTF8;
			
			return ReadAllText(file, encoding);
		}
		
		/// <summary>
		/// 文字コードを指定してファイルの内容をすべて読み込む
		/// </summary>
		/// <param name="file">処理対象ファイル</param>
		/// <param name="encoding">文字コード</param>
		/// <returns>ファイルの内容</returns>
		public static string ReadAllText(string file, Encoding encoding)
		{
			//ファイルの内容が格納される
			string contents = String.Empty;

			// A missing file throws FileNotFoundException because of FileMode.Open. The write
			// methods create the file instead.
			try {
				//ファイルをロックする
				using (FileStream fs = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
				{
					// Locks the bytes present at open time until the stream is disposed.
					// FileShare.ReadWrite lets others open the file, but their access to that
					// range fails meanwhile.
					// Mono locks with a write lock, which a read-only stream cannot take, so the
					// read is left unlocked there.
					if (Type.GetType("Mono.Runtime") == null) fs.Lock(0, fs.Length);

					//ファイルをすべて読み取る
					using (TextReader tr = new StreamReader(fs, encoding))
					{
						// StreamReader still honours a byte order mark, so a BOM in the file takes
						// precedence over the encoding argument.
						contents = tr.ReadToEnd();
					}
				}
			} catch(Exception ex) {
				throw ex;
			}
			
			return contents;
		}
		
		/// <summary>
		/// 文字コードを指定してファイルの内容をすべて読み込む
		/// </summary>
		/// <param name="file">処理対象ファイル</param>
		/// <returns>ファイルの内容</returns>
		public static string[] ReadAllLines(string file)
		{
			//既定をUTF-8に設定
			Encoding encoding = Encoding.UTF8;
			
			return ReadAllLines(file, encoding);
		}
		
		/// <summary>
		/// 文字コードを指定してファイルの内容をすべて読み込む
		/// </summary>
		/// <param name="file">処理対象ファイル</param>
		/// <param name="encoding">文字コード</param>
		/// <returns>ファイルの内容</returns>
		public static string[] ReadAllLines(string file, Encoding encoding)
		{
			//ファイルの内容が格納される
			ArrayList contents = new ArrayList();

			try {
				//ファイルをロックする
				using (FileStream fs = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
				{
					if (Type.GetType("Mono.Runtime") == null) fs.Lock(0, fs.Length);

					//ファイルをすべて読み取る
					using (TextReader tr = new StreamReader(fs, encoding))
					{
						string line = String.Empty;
						// Lines end at CR, LF or CRLF, and a final line break adds no empty entry.
						// An empty file gives an empty array.
						while((line = tr.ReadLine()) != null)
						{
							contents.Add(line);
						}
					}
				}
			} catch(Exception ex) {
				throw ex;
			}
			
			return (string[])contents.ToArray(typeof(string));
		}
		
		/// <summary>
		/// 文字コードを指定してファイルの内容をすべて読み込む
		/// </summary>
		/// <param name="file">処理対象ファイル</param>
		/// <param name="encoding">文字コード</param>
		/// <returns>ファイルの内容</returns>
		public static string[] _ReadAllLines(string file, Encoding encoding)
		{
			//ファイルの内容が格納される
			string[] contents = new string[0];

			try {
				//ファイルをロックする
				using (FileStream fs = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
				{
					fs.Lock(0, fs.Length);

					//ファイルをすべて読み取る
					using (TextReader tr = new StreamReader(fs, encoding))
					{
						string line = String.Empty;
						int i = 0;
						while((line = tr.ReadLine()) != null)
						{
							// Builds the same array as ReadAllLines, growing it by one element per
							// line.
							Array.Resize(ref contents, i + 1);
							contents[i] = line;
							i++;
						}
					}
				}
			} catch(Exception ex) {
				throw ex;
			}
			
			return contents;
		}

		//////////////////////////////////////////////////////////////////////////////////////////////
		/// ファイル書き込み
		//////////////////////////////////////////////////////////////////////////////////////////////
		
		
		/// <summary>
		/// 文字コードを指定して指定した文字列をファイルに書き込む
		/// </summary>
		/// <param name="file">処理対象ファイル</param>
		/// <param name="contents">書き込む文字列</param>
		public static void WriteAllText(string file, string contents)
		{
			//既定をUTF-8に設定
			Encoding encoding = Encoding.UTF8;
			
			WriteAllText(file, contents, encoding);
		}
		
		/// <summary>
		/// 文字コードを指定して指定した文字列をファイルに書き込む
		/// </summary>
		/// <param name="file">処理対象ファイル</param>
		/// <param name="contents">書き込む文字列</param>
		/// <param name="encoding">文字コード</param>
		public static void WriteAllText(string file, string contents, Encoding encoding)
		{
			try {
				//提供された文字列をファイルに書き込む
				using (FileStream fs = new FileStream(file, FileMode.OpenOrCreate, FileAccess.Write, FileShare.ReadWrite))
				{
					// The lock covers the old length because it is taken before truncation.
					// SetLength(0) is needed because OpenOrCreate keeps existing bytes, so shorter
					// contents would otherwise leave the old tail behind.
					fs.Lock(0, fs.Length);
					fs.SetLength(0);
					
					//ファイルをすべて書き込む
					using (TextWriter tw = new StreamWriter(fs, encoding))
					{
						// The stream is at position zero, so Encoding.UTF8 writes a byte order
						// mark first.
						tw.Write(contents);
					}
				}
			} catch(Exception ex) {
				throw ex;
			}
		}
		
		/// <summary>
		/// 文字コードを指定して指定した文字列をファイルに書き込む
		/// </summary>
		/// <param name="file">処理対象ファイル</param>
		/// <param name="contents">書き込む文字列</param>
		public static void WriteAllLines(string file, string[] contents)
		{
			//既定をUTF-8に設定
			Encoding encoding = Encoding.UTF8;
			
			WriteAllLines(file, contents, encoding);
		}
		
		/// <summary>
		/// 文字コードを指定して指定した文字列をファイルに書き込む
		/// </summary>
		/// <param name="file">処理対象ファイル</param>
		/// <param name="contents">書き込む文字列</param>
		/// <param name="encoding">文字コード</param>
		public static void WriteAllLines(string file, string[] contents, Encoding encoding)
		{
			try {
				//提供された文字列をファイルに書き込む
				using (FileStream fs = new FileStream(file, FileMode.OpenOrCreate, FileAccess.Write, FileShare.ReadWrite))
				{
					fs.Lock(0, fs.Length);
					fs.SetLength(0);
					
					//ファイルをすべて書き込む
					using (TextWriter tw = new StreamWriter(fs, encoding))
					{
						foreach(string content in contents)
						{
							// WriteLine adds a line break after every element, the last one
							// included.
							tw.WriteLine(content);
						}
					}
				}
			} catch(Exception ex) {
				throw ex;
			}
		}
		
		/// <summary>
		/// 文字コードを指定して指定した文字列をファイルに書き込む
		/// </summary>
		/// <param name="file">処理対象ファイル</param>
		/// <param name="contents">書き込む文字列</param>
		public static void AppendAllText(string file, string contents)
		{
			//既定をUTF-8に設定
			Encoding encoding = Encoding.UTF8;
			
			AppendAllText(file, contents, encoding);
		}
		
		/// <summary>
		/// 文字コードを指定して指定した文字列をファイルに書き込む
		/// </summary>
		/// <param name="file">処理対象ファイル</param>
		/// <param name="contents">書き込む文字列</param>
		/// <param name="encoding">文字コード</param>
		public static void AppendAllText(string file, string contents, Encoding encoding)
		{
			try {
				//提供された文字列をファイルに書き込む
				using (FileStream fs = new FileStream(file, FileMode.OpenOrCreate, FileAccess.Write, FileShare.ReadWrite))
				{
					fs.Lock(0, fs.Length);
					// Writing starts at the old end, and the lock does not cover the appended
					// bytes.
					fs.Position = fs.Length;
					
					//ファイルをすべて書き込む
					using (TextWriter tw = new StreamWriter(fs, encoding))
					{
						// Past position zero no byte order mark is written. A new or empty file
						// still gets one from Encoding.UTF8.
						tw.Write(contents);
					}
				}
			} catch(Exception ex) {
				throw ex;
			}
		}
		
		/// <summary>
		/// 文字コードを指定して指定した文字列をファイルに書き込む
		/// </summary>
		/// <param name="file">処理対象ファイル</param>
		/// <param name="contents">書き込む文字列</param>
		public static void AppendAllLines(string file, string[] contents)
		{
			//既定をUTF-8に設定
			Encoding encoding = Encoding.UTF8;
			
			AppendAllLines(file, contents, encoding);
		}
		
		/// <summary>
		/// 文字コードを指定して指定した文字列をファイルに書き込む
		/// </summary>
		/// <param name="file">処理対象ファイル</param>
		/// <param name="contents">書き込む文字列</param>
		/// <param name="encoding">文字コード</param>
		public static void AppendAllLines(string file, string[] contents, Encoding encoding)
		{
			try {
				//提供された文字列をファイルに書き込む
				using (FileStream fs = new FileStream(file, FileMode.OpenOrCreate, FileAccess.Write, FileShare.ReadWrite))
				{
					fs.Lock(0, fs.Length);
					// Same positioning and byte order mark rules as AppendAllText, with a line
					// break after every element.
					fs.Position = fs.Length;
					
					//ファイルをすべて書き込む
					using (TextWriter tw = new StreamWriter(fs, encoding))
					{
						foreach(string content in contents)
						{
							tw.WriteLine(content);
						}
					}
				}
			} catch(Exception ex) {
				throw ex;
			}
		}
	}
}
