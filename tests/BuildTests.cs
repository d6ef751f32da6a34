/*
 * Exercises the program's building blocks through the calls that use them: grouping download
 * records into running totals, saving profiles with an enciphered password, parsing and saving
 * IMAP mailbox names, Quoted-Printable round trips, the shipped mail filter, and the config file.
 * The last test drives the main window through ViewTests and checks that the splitter position and
 * a checkbox survive a restart. Rec and Mail are shared helpers that GraphTests and the other test
 * classes also call.
 */
using System;
using System.Collections;
using System.IO;
using System.Text;
using System.Windows.Forms;
using Utilities.Generic;
using Utilities.Mail;
using Utilities.Mail.Receive;
using Xunit;

namespace Vectorダウンロード数グラフ化アプリ.Tests
{
	/// <summary>
	/// グループ、暗号化、メールボックス名、QuotedPrintable、フィルタ、設定、ウィンドウの保存を、それを使うコードから確かめる
	/// </summary>
	public class BuildTests
	{
		/// <summary>
		/// Builds a RecordClass from one tab-separated line in which only the id, the date (used
		/// twice) and the download count vary, so every record belongs to software SF1.
		/// </summary>
		internal static RecordClass Rec(string id1, string date, int dl)
		{
			return new RecordClass(string.Join("\t", "作者", "A123", date, date, id1, "SF1", "", dl.ToString(), "2", "ソフト" + id1, "f.zip", "概要", "http://example/SF1.html"));
		}

		[Fact]
		public void GroupListKeepsEachGroupInDateOrderWithRunningTotal()
		{
			// A001 と A003 はグループ X、A002 はグループ Y
			ArrayList records = new ArrayList { Rec("A001", "2026/12/01", 100), Rec("A003", "2026/12/02", 5), Rec("A002", "2026/12/02", 10), Rec("A001", "2026/12/03", 130), Rec("A002", "2026/12/03", 25), Rec("A003", "2026/12/04", 8) };
			ConfigClass config = new ConfigClass();
			config.SetGroupData("A001", "X");
			config.SetGroupData("A002", "Y");
			config.SetGroupData("A003", "X");

			// Calls the grouping steps in order: the group lists first, then each group's item
			// lists, and the totals last, once every RecordC has its RecordListD.
			RecordB rb = new RecordB((RecordClass)records[0]);
			rb.RecordListC = rb.GetRecordListC(records, config);
			foreach (RecordC rc in rb.RecordListC) rc.RecordListD = rc.GetRecordListD(records);
			rb.SetTotalDownlod();

			ArrayList lists = rb.GetListArray();
			Assert.Equal(2, lists.Count);
			// Each point in group X is the sum of the latest count of every item seen so far: 100,
			// then 100+5=105, then A001 rises to 130 so 130+5=135, then A003 rises to 8 so
			// 130+8=138.
			Assert.Equal(new[] { 100, 105, 135, 138 }, Totals((ArrayList)lists[0], "X"));
			Assert.Equal(new[] { 10, 25 }, Totals((ArrayList)lists[1], "Y"));
			// The overall download is the latest count of each item: 130+25+8=163.
			Assert.Equal(163, rb.Download);
		}

		/// <summary>
		/// Checks that every entry belongs to the expected group and that dates never go backwards,
		/// then returns the running totals in list order.
		/// </summary>
		private static int[] Totals(ArrayList list, string group)
		{
			int[] totals = new int[list.Count];
			for (int i = 0; i < list.Count; i++)
			{
				RecordD rd = (RecordD)list[i];
				Assert.Equal(group, rd.Group);
				if (i > 0) Assert.True(((RecordD)list[i - 1]).DateTime2 <= rd.DateTime2);
				totals[i] = rd.Total1;
			}
			return totals;
		}

		[Fact]
		public void ProfilePasswordIsEncipheredAndReadBack()
		{
			ProfileClass profile = new ProfileClass { Server = "127.0.0.1", User = "user", Password = "パス word&1" };
			string text = profile.GetText();
			// The saved text must not contain the password as typed, yet reading it back must
			// restore the password exactly, including the space, the ampersand and the non-ASCII
			// characters.
			Assert.DoesNotContain("パス word&1", text);
			Assert.Equal("パス word&1", new ProfileClass(text).Password);

			profile.Password = string.Empty;
			// An empty password is written as a bare key followed by a newline and reads back as
			// empty, not null.
			Assert.Contains("Password: " + Environment.NewLine, profile.GetText());
			Assert.Equal(string.Empty, new ProfileClass(profile.GetText()).Password);
		}

		[Fact]
		public void MailBoxNamesAreModifiedUTF7()
		{
			string reply = "* LIST (\\HasNoChildren) \".\" \"&ZeVnLIqe-\"\r\n" +
				"* LIST (\\HasNoChildren \\Sent) \".\" \"R&-D &MKIwpA-\"\r\n" +
				"* LIST (\\HasNoChildren) \".\" \"INBOX\"\r\n" +
				"TAGN OK List completed (0.001 + 0.000 secs).\r\n";
			// The tagged OK line that ends the reply must not become a mailbox; the \Sent flag on
			// the second entry is what makes it special.
			ArrayList boxes = MailBox.GetMailBoxesFromList(reply);
			MailBox box1 = (MailBox)boxes[0], box2 = (MailBox)boxes[1];
			Assert.Equal("日本語", box1.Name);
			Assert.Equal("&ZeVnLIqe-", box1.EncodedName);
			Assert.Equal("R&D アイ", box2.Name);
			Assert.True(box2.IsSpecial);

			// Only the second box is marked as a target, and the test expects it to come back
			// first from the saved text, with the same decoded and encoded names.
			box2.IsTarget = true;
			MailBox read = (MailBox)MailBox.GetMailBoxesFromText(MailBox.GetTexts(boxes))[0];
			Assert.Equal("R&D アイ", read.Name);
			Assert.Equal("R&-D &MKIwpA-", read.EncodedName);
		}

		internal static MailClass Mail(string from, string subject)
		{
			// The subject is encoded as an RFC 2047 B word in ISO-2022-JP, and the message has
			// headers only, with no body.
			string encoded = "=?ISO-2022-JP?B?" + Convert.ToBase64String(Encoding.GetEncoding("ISO-2022-JP").GetBytes(subject)) + "?=";
			return new MailClass("From: " + from + "\r\nSubject: " + encoded + "\r\nDate: Tue, 1 Dec 2026 10:00:00 +0900\r\n\r\n");
		}

		[Fact]
		public void QuotedPrintableBodyBreaksLongLinesSoftlyAtASpace()
		{
			// 74 文字目の後に空白が来る
			string text = new string('a', 74) + " b=c" + new string('d', 80);
			// The line reaches the length limit just where a space falls, and the '=' must be
			// escaped. The 80 d's force one more break, so decoding must rejoin the soft breaks
			// into the same text.
			Assert.Equal(text, QuotedPrintable.Decode(QuotedPrintable.Encode(text, "ISO-2022-JP"), "ISO-2022-JP"));
		}

		[Fact]
		public void ShippedFilterGivesTheFlagOfTheFirstMatchingRule()
		{
			// Reads filter.txt from the application folder. The shipped rules give flags 1 to 3 by
			// subject, but only for the Vector sender; an unmatched sender or subject gives
			// IGNORE.
			ArrayList filters = FilterClass.ReadFilters(Path.Combine(Application.StartupPath, "filter.txt"));
			Assert.Equal(3, filters.Count);
			string site = "Vector <info@vector.co.jp>";
			Assert.Equal(1, FilterClass.GetFlag(filters, Mail(site, "ダウンロード数リクエスト 26-12-01")));
			Assert.Equal(2, FilterClass.GetFlag(filters, Mail(site, "月末ダウンロード数")));
			Assert.Equal(3, FilterClass.GetFlag(filters, Mail(site, "公開ソフトのお知らせ")));
			Assert.Equal((int)FilterClass.FlagStatus.IGNORE, FilterClass.GetFlag(filters, Mail("someone <a@example.com>", "月末ダウンロード数")));
			Assert.Equal((int)FilterClass.FlagStatus.IGNORE, FilterClass.GetFlag(filters, Mail(site, "その他")));
		}

		[Fact]
		public void ConfigIsWrittenAndReadBack()
		{
			string file = Path.Combine(Path.GetTempPath(), "config_test.txt");
			ConfigClass config = new ConfigClass();
			config.SetGroupData("A001", "グループ1");
			ConfigData data = config.GetConfigData("SF1 Total");
			data.Visible = false;
			// One group entry and one changed series setting were added, and WriteConfig is
			// expected to report 2 for them.
			Assert.Equal(2, ConfigClass.WriteConfig(file, config));

			ConfigClass read = ConfigClass.ReadConfig(file);
			Assert.Equal("グループ1", read.GetGroupData("A001"));
			// An unknown id reads back as an empty group, and a series key that was never saved
			// reads back as visible.
			Assert.Equal(string.Empty, read.GetGroupData("A002"));
			Assert.False(read.GetConfigData("SF1 Total").Visible);
			Assert.Equal(data.Color.ToArgb(), read.GetConfigData("SF1 Total").Color.ToArgb());
			Assert.True(read.GetConfigData("SF1 Group [X]").Visible);
			// The temp file is removed only when every assertion has passed.
			File.Delete(file);
		}

		[Fact]
		public void WindowKeepsSplitterAndCheckBoxAcrossRestart()
		{
			ViewTests.Prepare(null);
			MainForm form = ViewTests.Start(false, false);
			// The window is expected to open with the splitter at 200, so the new distance is 260.
			int distance = form.splitContainer1.SplitterDistance + 60;
			Assert.Equal(200, form.splitContainer1.SplitterDistance);
			bool save = !form.ch_save.Checked;
			form.splitContainer1.SplitterDistance = distance;
			form.ch_save.Checked = save;
			form.Close();

			// Reload re-reads the settings that Close saved, so the second window starts from the
			// stored values rather than from memory.
			Properties.Settings.Default.Reload();
			MainForm form2 = new MainForm();
			form2.Show();
			// Mono の SplitContainer は比率から距離を戻すので、1ピクセル切り捨てることがある
			Assert.InRange(form2.splitContainer1.SplitterDistance, distance - 1, distance);
			Assert.Equal(save, form2.ch_save.Checked);
			Assert.Equal("Vectorダウンロード数グラフ化アプリ", form2.Text);
			form2.Close();
		}
	}
}
