/*
 * Turns notification mails into download records and saves them in a tab-separated Shift-JIS text
 * file. GetRecords reads mail.Flag and picks one regex-based parser. Each parser stamps every
 * match with the user name and ID from GetUserInfo, the mail date in DateTime1 and a report date
 * in DateTime2. WriteRecords saves a list under a three-line header using GetText, and ReadRecords
 * skips that header and rebuilds each record through the string constructor. Records sort by
 * report date, then by the orders table, then by the two IDs, and read or write errors are stored
 * in Program.Error instead of thrown.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Collections;
using System.Text.RegularExpressions;
using System.IO;
using Utilities.Mail;
using Utilities;

namespace Vectorダウンロード数グラフ化アプリ
{
	/// <summary>
	/// CompareTo defines the sort order, while Equals and GetHashCode keep reference identity, so
	/// two records that compare as 0 are still unequal.
	/// </summary>
	public class RecordClass : IComparable
	{
		/// <summary>
		/// Names indexed by Type; the parsers create removals as 0, additions as 1, requests as 2
		/// and month-end records as 3.
		/// </summary>
		private static readonly string[] types =
		{
			"公開(削除)",
			"公開(追加)",
			"リクエスト",
			"月末",
		};

		/// <summary>
		/// Sort rank per Type for CompareTo: on the same report date type 0 comes first, then 1,
		/// then 3, then 2 (orders[3]=2 is less than orders[2]=3). Type must be 0–3 or the lookup
		/// throws.
		/// </summary>
		public static readonly int[] orders =
		{
			0, 1, 3, 2
		};

		/// <summary>
		/// DateTime1 is the mail's own date; DateTime2 is the report date and the primary sort key.
		/// </summary>
		public DateTime DateTime1, DateTime2;
		public string User, UserID, ID1, ID2, Flag, Title, FileName, Outline, URL;
		public int Download, Type;

		public string TypeText
		{
			get
			{
				// Out-of-range types show as an empty name instead of indexing past the array.
				return (Type >= 0 && Type <= 3) ? types[Type] : string.Empty;
			}
		}

		public RecordClass() { }

		/// <summary>
		/// Parsers use this to fix the record kind before filling the fields.
		/// </summary>
		public RecordClass(int type) { Type = type; }

		/// <summary>
		/// Parses one line written by GetText. A line without exactly 13 fields leaves every field
		/// at its default (null strings, zero numbers, Type 0). A field that fails to parse stays
		/// DateTime.MinValue or 0, and the other fields are still filled.
		/// </summary>
		public RecordClass(string text)
		{
			string[] ss = text.Split('\t');
			if (ss.Length != 13)
				return;

			User = ss[0];
			UserID = ss[1];
			DateTime.TryParse(ss[2], out DateTime1);
			DateTime.TryParse(ss[3], out DateTime2);
			ID1 = ss[4];
			ID2 = ss[5];
			Flag = ss[6];
			int.TryParse(ss[7], out Download);
			int.TryParse(ss[8], out Type);
			Title = ss[9];
			FileName = ss[10];
			Outline = ss[11];
			URL = ss[12];
		}

		public int CompareTo(object obj)
		{
			// Only an exact RecordClass is compared; any other type sorts as smaller. A null obj
			// throws from GetType.
			if (!(obj.GetType().Equals(typeof(RecordClass))))
				return -1;

			RecordClass rec = (RecordClass)obj;
			// Ties fall through to kind rank, then ID1, then ID2. For example, a removal and a
			// request on the same date give 0 - 3 = -3, so the removal comes first. ID1 and ID2
			// must be non-null once the earlier keys tie.
			int ret = DateTime2.CompareTo(rec.DateTime2);
			if (ret == 0) ret = orders[Type] - orders[rec.Type];
			if (ret == 0) ret = ID1.CompareTo(rec.ID1);
			if (ret == 0) ret = ID2.CompareTo(rec.ID2);
			return ret;
		}

		public override bool Equals(object obj)
		{
			return base.Equals(obj);
		}

		public override int GetHashCode()
		{
			return base.GetHashCode();
		}

		public override string ToString()
		{
			// Short label giving the kind name, ID1 and report date.
			return string.Format("[{0}] <{1}> ({2:yyyy:MM:dd})", TypeText, ID1, DateTime2);
		}

		/// <summary>
		/// Field order must match the constructor's indexes 0–12, and the round trip holds only
		/// while no field contains a tab or line break. DateTime2 is written date-only; DateTime1
		/// uses the current culture's default format.
		/// </summary>
		public string GetText()
		{
			String text = User + "\t" + UserID + "\t";
			text += DateTime1.ToString() + "\t" + DateTime2.ToString("yyyy/MM/dd") + "\t";
			text += ID1 + "\t" + ID2 + "\t" + Flag + "\t";
			text += Download.ToString() + "\t" + Type.ToString() + "\t";
			text += Title + "\t" + FileName + "\t" + Outline + "\t" + URL;
			return text;
		}

		/// <summary>
		/// A missing file gives an empty list. An exception stops reading, keeps the records read
		/// so far and stores the exception in Program.Error.
		/// </summary>
		public static ArrayList ReadRecords(string file)
		{
			ArrayList list = new ArrayList();
			if (!File.Exists(file))
				return list;

			try
			{
				Encoding enc = Encoding.GetEncoding("Shift-JIS");
				string[] texts = ExFile.ReadAllLines(file, enc);
				// Index 2 skips the two '#' header lines; the blank third header line is dropped
				// by the empty check.
				for (int i = 2; i < texts.Length; i++)
				{
					string text = texts[i];
					if (!string.IsNullOrEmpty(text))
					{
						RecordClass rec = new RecordClass(text);
						list.Add(rec);
					}
				}
			}
			catch (Exception ex)
			{
				Program.Error = ex;
			}
			return list;
		}

		/// <summary>
		/// Splits the whole text on Environment.NewLine with empty entries removed, so index 2 is
		/// already the first record line.
		/// </summary>
		public static ArrayList _ReadRecords(string file)
		{
			ArrayList list = new ArrayList();
			if (!File.Exists(file))
				return list;

			try
			{
				Encoding enc = Encoding.GetEncoding("Shift-JIS");
				string[] texts = ExFile.ReadAllText(file, enc).Split(new string[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
				for (int i = 2; i < texts.Length; i++)
				{
					RecordClass rec = new RecordClass(texts[i]);
					list.Add(rec);
				}
			}
			catch (Exception ex)
			{
				Program.Error = ex;
			}
			return list;
		}

		/// <summary>
		/// Returns the number of records written, or -1 with the exception in Program.Error. The
		/// header of a notice, '#' and an empty line is what ReadRecords skips.
		/// </summary>
		public static int WriteRecords(string file, ArrayList list)
		{
			try
			{
				List<string> texts = new List<string>();
				texts.Add(@"# このファイルは「Vectorダウンロード数グラフ化アプリ」によって作成されました。受信したメールの解析結果が記載されています。編集・削除しないでください。");
				texts.Add(@"#");
				texts.Add(string.Empty);

				// Each element is cast to RecordClass; any other item throws inside the try, so
				// the method returns -1.
				foreach (RecordClass rec in list)
				{
					texts.Add(rec.GetText());
				}
				Encoding enc = Encoding.GetEncoding("Shift-JIS");
				ExFile.WriteAllLines(file, texts.ToArray(), enc);
				return list.Count;
			}
			catch (Exception ex)
			{
				Program.Error = ex;
				return -1;
			}
		}

		/// <summary>
		/// Builds the same content as one string, with a newline after every record line.
		/// </summary>
		public static int _WriteRecords(string file, ArrayList list)
		{
			try
			{
				string text = @"# このファイルは「Vectorダウンロード数グラフ化アプリ」によって作成されました。受信したメールの解析結果が記載されています。編集・削除しないでください。" + Environment.NewLine;
				text += "#" + Environment.NewLine;
				text += Environment.NewLine;
				foreach (RecordClass rec in list)
				{
					text += rec.GetText() + Environment.NewLine;
				}
				Encoding enc = Encoding.GetEncoding("Shift-JIS");
				ExFile.WriteAllText(file, text, enc);
				return list.Count;
			}
			catch (Exception ex)
			{
				Program.Error = ex;
				return -1;
			}
		}

		/// <summary>
		/// Flag 1 gives requests, 2 gives month-end records and 3 gives additions and removals; any
		/// other value returns an empty list.
		/// </summary>
		public static ArrayList GetRecords(MailClass mail)
		{
			ArrayList list = new ArrayList();
			switch (mail.Flag)
			{
				case 1:
					list = GetRecords1(mail);
					break;
				case 2:
					list = GetRecords2(mail);
					break;
				case 3:
					list = GetRecords3(mail);
					break;
			}
			return list;
		}

		/// <summary>
		/// Without RegexOptions.Singleline, '.' stops at line ends, so the leading '.*' only eats
		/// the rest of the marker line and each group stays on one line. Lines must end in \r\n.
		/// id2 is the last URL path segment before the html suffix.
		/// </summary>
		private static Regex requestRegex = new Regex(
			@".*----<ライブラリ作品番号:(?<id1>.+?)>----\r\n" +
			@"(?<title>.+?)\r\n" +
			@"(?<file>.+?)\s.+?\r\n" +
			@"概要:(?<outline>.+?)\r\n" +
			@"通算ダウンロード数:(?<dl>.+?)\r\n" +
			@"(?<url>.+/(?<id2>.+?).html)\r\n" +
			@".*");

		/// <summary>
		/// Creates one type-2 record per block, dated by GetDateTime1 from the subject.
		/// </summary>
		public static ArrayList GetRecords1(MailClass mail)
		{
			ArrayList list = new ArrayList();
			string text = mail.Body;
			string[] userInfo = GetUserInfo(text);
			DateTime date = GetDateTime1(mail.Subject);

			Match match = requestRegex.Match(text);
			while (match.Success)
			{
				RecordClass rec = new RecordClass(2);
				rec.User = userInfo[0];
				rec.UserID = userInfo[1];
				rec.DateTime1 = mail.Date;
				rec.DateTime2 = date;
				rec.ID1 = match.Groups["id1"].Value;
				rec.ID2 = match.Groups["id2"].Value.ToUpper();
				// requestRegex defines no flag group, so Flag is always empty for these records.
				rec.Flag = match.Groups["flag"].Value;
				// Thousands separators are removed first, so "1,234" becomes 1234; an unparsable
				// count leaves 0.
				int.TryParse(match.Groups["dl"].Value.Replace(",", ""), out rec.Download);
				rec.Title = match.Groups["title"].Value.Trim();
				rec.FileName = match.Groups["file"].Value;
				rec.Outline = match.Groups["outline"].Value;
				rec.URL = match.Groups["url"].Value;
				list.Add(rec);
				match = match.NextMatch();
			}
			return list;
		}

		/// <summary>
		/// The marker line here ends in three dashes, and the title line starts with a
		/// one-character flag in parentheses.
		/// </summary>
		private static Regex monthEndRegex = new Regex(
			@".*----<ライブラリ作品番号:(?<id1>.+?)>---\r\n" +
			@"\((?<flag>.)\)(?<title>.+?)\r\n" +
			@"\s*(?<file>.+?)\s.+?\r\n" +
			@"概要:(?<outline>.+?)\r\n" +
			@"ダウンロード数\s(?<dl>.+?)\r\n" +
			@"(?<url>.+/(?<id2>.+?).html)\r\n" +
			@".*");

		public static ArrayList GetRecords2(MailClass mail)
		{
			ArrayList list = new ArrayList();
			string text = mail.Body;
			string[] userInfo = GetUserInfo(text);
			// The report date comes from the body's list-creation sentence; if it is missing or
			// unparsable, the date is DateTime.MinValue.
			DateTime date = GetDateTime2(text);

			Match match = monthEndRegex.Match(text);
			while (match.Success)
			{
				RecordClass rec = new RecordClass(3);
				rec.User = userInfo[0];
				rec.UserID = userInfo[1];
				rec.DateTime1 = mail.Date;
				rec.DateTime2 = date;
				rec.ID1 = match.Groups["id1"].Value;
				rec.ID2 = match.Groups["id2"].Value.ToUpper();
				rec.Flag = match.Groups["flag"].Value;
				int.TryParse(match.Groups["dl"].Value.Replace(",", ""), out rec.Download);
				rec.Title = match.Groups["title"].Value.Trim();
				rec.FileName = match.Groups["file"].Value;
				rec.Outline = match.Groups["outline"].Value;
				rec.URL = match.Groups["url"].Value;
				list.Add(rec);
				match = match.NextMatch();
			}
			return list;
		}

		/// <summary>
		/// The fifth line's nn/nn/nn date must be present but is not stored.
		/// </summary>
		private static Regex addedRegex = new Regex(
			@".*-v-----<ライブラリ作品番号:(?<id1>.+?)>\r\n" +
			@"\((?<flag>.)\)\s(?<title>.+?)\r\n" +
			@"\s*(?<file>.+?)\s.+?\r\n" +
			@"\s+(?<date>\d{2}/\d{2}/\d{2})\s.+?\r\n" +
			@"\s概要:\s(?<outline>.+?)\r\n" +
			@"\s説明ページ:\s(?<url>.+/(?<id2>.+?).html)\r\n" +
			@".*?");

		/// <summary>
		/// Any fourth line is skipped, and the download count follows the outline.
		/// </summary>
		private static Regex removedRegex = new Regex(
			@".*-v-----<ライブラリ作品番号:(?<id1>.+?)>\r\n" +
			@"\((?<flag>.)\)\s(?<title>.+?)\r\n" +
			@"\s*(?<file>.+?)\s.+?\r\n" +
			@".+?\r\n" +
			@"\s概要:\s(?<outline>.+?)\r\n" +
			@"\sダウンロード数:\s(?<dl>.+?)\r\n" +
			@".*?");

		/// <summary>
		/// Both patterns run over the whole body, so all additions come before all removals, and
		/// every record gets the mail's day via GetDateTime3. Counts are parsed without removing
		/// commas, so "1,234" leaves 0.
		/// </summary>
		public static ArrayList GetRecords3(MailClass mail)
		{
			ArrayList list = new ArrayList();
			string text = mail.Body;
			string[] userInfo = GetUserInfo(text);
			DateTime date = GetDateTime3(mail.Date);

			Match match = addedRegex.Match(text);
			while (match.Success)
			{
				RecordClass rec = new RecordClass(1);
				rec.User = userInfo[0];
				rec.UserID = userInfo[1];
				rec.DateTime1 = mail.Date;
				rec.DateTime2 = date;
				rec.ID1 = match.Groups["id1"].Value;
				rec.ID2 = match.Groups["id2"].Value.ToUpper();
				rec.Flag = match.Groups["flag"].Value;
				// addedRegex has no dl group, so Download is 0 for these records; removedRegex has
				// no url or id2 group, so URL and ID2 are empty for removals.
				int.TryParse(match.Groups["dl"].Value, out rec.Download);
				rec.Title = match.Groups["title"].Value.Trim();
				rec.FileName = match.Groups["file"].Value;
				rec.Outline = match.Groups["outline"].Value;
				rec.URL = match.Groups["url"].Value;
				list.Add(rec);
				match = match.NextMatch();
			}

			match = removedRegex.Match(text);
			while (match.Success)
			{
				RecordClass rec = new RecordClass(0);
				rec.User = userInfo[0];
				rec.UserID = userInfo[1];
				rec.DateTime1 = mail.Date;
				rec.DateTime2 = date;
				rec.ID1 = match.Groups["id1"].Value;
				rec.ID2 = match.Groups["id2"].Value.ToUpper();
				rec.Flag = match.Groups["flag"].Value;
				int.TryParse(match.Groups["dl"].Value, out rec.Download);
				rec.Title = match.Groups["title"].Value.Trim();
				rec.FileName = match.Groups["file"].Value;
				rec.Outline = match.Groups["outline"].Value;
				rec.URL = match.Groups["url"].Value;
				list.Add(rec);
				match = match.NextMatch();
			}
			return list;
		}

		/// <summary>
		/// Cuts out the first section after the added heading up to a dash line, and the first
		/// section after the removed heading up to the file-name note, then matches blocks only
		/// inside them. Its added pattern accepts any fourth line instead of requiring a date.
		/// </summary>
		public static ArrayList GetRecords3_(MailClass mail)
		{
			ArrayList list = new ArrayList();
			string text = mail.Body;
			string[] userInfo = GetUserInfo(text);
			DateTime date = GetDateTime3(mail.Date);

			Match match = Regex.Match(text, @"(?:.|\n)+?◆今回追加したソフト◆(?<add>(?:.|\n)+?)----------(?:.|\n)+?");
			if (match.Success)
			{
				Match match2 = Regex.Match(match.Groups["add"].Value, @".*-v-----<ライブラリ作品番号:(?<id1>.+?)>\r\n" +
					@"\((?<flag>.)\)\s(?<title>.+?)\r\n" +
					@"\s*(?<file>.+?)\s.+?\r\n" +
					@".+?\r\n" +
					@"\s概要:\s(?<outline>.+?)\r\n" +
					@"\s説明ページ:\s(?<url>.+/(?<id2>.+?).html)\r\n" +
					@".*?");
				while (match2.Success)
				{
					RecordClass rec = new RecordClass(1);
					rec.User = userInfo[0];
					rec.UserID = userInfo[1];
					rec.DateTime1 = mail.Date;
					rec.DateTime2 = date;
					rec.ID1 = match2.Groups["id1"].Value;
					rec.ID2 = match2.Groups["id2"].Value.ToUpper();
					rec.Flag = match2.Groups["flag"].Value;
					int.TryParse(match2.Groups["dl"].Value, out rec.Download);
					rec.Title = match2.Groups["title"].Value.Trim();
					rec.FileName = match2.Groups["file"].Value;
					rec.Outline = match2.Groups["outline"].Value;
					rec.URL = match2.Groups["url"].Value;
					list.Add(rec);
					match2 = match2.NextMatch();
				}
			}

			match = Regex.Match(text, @"(?:.|\n)+?◆今回削除したソフト◆(?<remove>(?:.|\n)+?)※リストのファイル名は(?:.|\n)+?");
			if (match.Success)
			{
				Match match2 = Regex.Match(match.Groups["remove"].Value, @".*-v-----<ライブラリ作品番号:(?<id1>.+?)>\r\n" +
					@"\((?<flag>.)\)\s(?<title>.+?)\r\n" +
					@"\s*(?<file>.+?)\s.+?\r\n" +
					@".+?\r\n" +
					@"\s概要:\s(?<outline>.+?)\r\n" +
					@"\sダウンロード数:\s(?<dl>.+?)\r\n" +
					@".*?");
				while (match2.Success)
				{
					RecordClass rec = new RecordClass(0);
					rec.User = userInfo[0];
					rec.UserID = userInfo[1];
					rec.DateTime1 = mail.Date;
					rec.DateTime2 = date;
					rec.ID1 = match2.Groups["id1"].Value;
					rec.ID2 = match2.Groups["id2"].Value.ToUpper();
					rec.Flag = match2.Groups["flag"].Value;
					int.TryParse(match2.Groups["dl"].Value, out rec.Download);
					rec.Title = match2.Groups["title"].Value.Trim();
					rec.FileName = match2.Groups["file"].Value;
					rec.Outline = match2.Groups["outline"].Value;
					rec.URL = match2.Groups["url"].Value;
					list.Add(rec);
					match2 = match2.NextMatch();
				}
			}

			return list;
		}

		/// <summary>
		/// The user is the text before 様 on its line. The id follows ライブラリ作者番号 and up to two spaces
		/// or colons, and ends at the first closing parenthesis of either width.
		/// </summary>
		private static Regex userRegex = new Regex(@"(?:.|\n)*?(?<user>.+?)様.*ライブラリ作者番号[\s:：]{0,2}(?<id>.+?)[\)）](?:.|\n)*?");
		/// <summary>
		/// The greedy '.*' makes this take the last nn-nn-nn token on the first line that has one.
		/// </summary>
		private static Regex subjectDateRegex = new Regex(@".*(?<date>\d{2}-\d{2}-\d{2}).*");
		private static Regex listDateRegex = new Regex(@"(?:.|\n)+?このリストは(?<date>.+?)に作成しています(?:.|\n)+?");

		/// <summary>
		/// With no match both entries are empty strings, since a failed group's Value is empty;
		/// callers index [0] and [1] without checks.
		/// </summary>
		public static string[] GetUserInfo(string text)
		{
			Match match = userRegex.Match(text);
			string user = match.Groups["user"].Value.Trim();
			string id = match.Groups["id"].Value.Trim();

			return new string[] { user, id };
		}

		/// <summary>
		/// A failed match or parse returns DateTime.MinValue; parsing follows the current culture.
		/// </summary>
		public static DateTime GetDateTime1(string text)
		{
			DateTime date;
			DateTime.TryParse(subjectDateRegex.Match(text).Groups["date"].Value, out date);
			return date;
		}

		public static DateTime GetDateTime2(string text)
		{
			DateTime date;
			DateTime.TryParse(listDateRegex.Match(text).Groups["date"].Value, out date);
			return date;
		}

		/// <summary>
		/// Drops the time of day, so 14:30 becomes 00:00 of the same day, and Kind becomes
		/// Unspecified.
		/// </summary>
		public static DateTime GetDateTime3(DateTime date)
		{
			return new DateTime(date.Year, date.Month, date.Day);
		}
	}
}
