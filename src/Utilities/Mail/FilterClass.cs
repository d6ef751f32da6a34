/*
 * Holds mail filter rules read from a tab-separated file and picks a flag for each mail. The first
 * rule whose From and Subject patterns both match decides the flag. IGNORE is returned when no
 * rule matches, including when the list is empty.
 */
using System;
using System.Collections;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;

namespace Utilities.Mail
{
	/// <summary>
	/// 受信するメールの振り分け規則：「フラグ、Fromの正規表現、Subjectの正規表現」（filter.txt のタブ区切りの1行）
	/// </summary>
	public class FilterClass
	{
		public enum FlagStatus
		{
			IGNORE = -1,
			NORMAL = 0,
		}

		public int Flag = (int)FlagStatus.IGNORE;
		public Regex From;
		public Regex Subject;

		public FilterClass(string text)
		{
			string[] ss = text.Split('\t');
			// A line with fewer than three tab fields, a flag that is not an integer, or an
			// invalid pattern throws here. ReadFilters catches that, keeps the rules read so far
			// and stores the exception in Program.Error.
			Flag = int.Parse(ss[0]);
			From = new Regex(ss[1]);
			Subject = new Regex(ss[2]);
		}

		/// <summary>
		/// 最初に一致した規則のフラグ、どれにも一致しなければ IGNORE
		/// </summary>
		public static int GetFlag(ArrayList list, MailClass mail)
		{
			foreach (FilterClass filter in list)
			{
				if (filter.From.IsMatch(mail.From) && filter.Subject.IsMatch(mail.Subject)) return filter.Flag;
			}
			return (int)FlagStatus.IGNORE;
		}

		/// <summary>
		/// "#" で始まる行と空行は読み飛ばす
		/// </summary>
		public static ArrayList ReadFilters(string file)
		{
			ArrayList list = new ArrayList();
			if (!File.Exists(file))
				return list;

			try
			{
				Encoding enc = Encoding.GetEncoding("Shift-JIS");
				foreach (string text in ExFile.ReadAllLines(file, enc))
				{
					// Comment lines must have '#' in the first column, because only the blank-line
					// check trims the text.
					if (string.IsNullOrEmpty(text.Trim()) || text.StartsWith("#"))
						continue;
					list.Add(new FilterClass(text));
				}
			}
			catch (Exception ex)
			{
				Vectorダウンロード数グラフ化アプリ.Program.Error = ex;
			}
			return list;
		}
	}
}
