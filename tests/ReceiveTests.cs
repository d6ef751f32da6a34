/*
 * Tests receiving mail over POP3 and IMAP from a local server whose maildir root comes from
 * MAIL_DIR and whose ports come from POP3_PORT and IMAP_PORT. PutMail drops raw messages into a
 * maildir new/ folder, and Account builds a profile that points at that server. ReceiveTwice
 * drives MainForm through ViewTests.Prepare and ViewTests.Start, then checks the parsed records,
 * record.txt and the stored UIDL list, and runs a second update to prove nothing is added twice.
 * The other tests check that an empty POP3 box finishes quickly, and that IMAP keeps long Japanese
 * bodies intact and closes its socket.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Text;
using Utilities.Mail;
using Utilities.Mail.Receive;
using Xunit;

namespace Vectorダウンロード数グラフ化アプリ.Tests
{
	/// <summary>
	/// run.sh が起動した Dovecot から「更新」でメールを受信する
	/// </summary>
	public class ReceiveTests
	{
		/// <summary>
		/// Static, so the number keeps growing across every test in the process and no two maildir
		/// file names collide.
		/// </summary>
		private static int count = 0;

		/// <summary>
		/// メールを maildir の new/ に置く（本文は ISO-2022-JP、改行は CRLF、Subject はヘッダーの最後の行）
		/// </summary>
		internal static void PutMail(string user, string from, string subject, string date, string body)
		{
			Encoding jis = Encoding.GetEncoding("ISO-2022-JP");
			// The subject goes out as an RFC 2047 B-encoded ISO-2022-JP word, so the whole header
			// stays ASCII; the empty CRLF line ends it.
			string header = "From: " + from + "\r\nTo: author@example.com\r\nDate: " + date + "\r\nMIME-Version: 1.0\r\n" +
				"Content-Type: text/plain; charset=ISO-2022-JP\r\nContent-Transfer-Encoding: 7bit\r\nSubject: =?ISO-2022-JP?B?" + Convert.ToBase64String(jis.GetBytes(subject)) + "?=\r\n\r\n";
			// The ASCII header bytes come first, then the body with every LF turned into CRLF and
			// encoded as ISO-2022-JP.
			byte[] bytes = Encoding.ASCII.GetBytes(header).Concat(jis.GetBytes(body.Replace("\n", "\r\n"))).ToArray();
			// Arguments run left to right, so both use the same count before it increments; with
			// count 0 the name is "1796000000.M0.test".
			File.WriteAllBytes(Path.Combine(Environment.GetEnvironmentVariable("MAIL_DIR"), "mail", user, "new", string.Format("{0}.M{1}.test", 1796000000 + count, count++)), bytes);
		}

		internal static ProfileClass Account(string protocol, string user)
		{
			// int.Parse throws if the protocol's _PORT variable is unset; every account uses plain
			// TCP and a 10-second timeout.
			return new ProfileClass { Protocol = protocol, Server = "127.0.0.1", Port = int.Parse(Environment.GetEnvironmentVariable(protocol + "_PORT")), SSL = false, User = user, Password = "pass", Timeout = 10 };
		}

		private const string site = "Vector <info@vector.co.jp>";
		/// <summary>
		/// Every site mail body starts with this line, and the tests expect "A001234" as each
		/// record's UserID.
		/// </summary>
		private const string user = "山田太郎様（ライブラリ作者番号：A001234）\n\n";

		/// <summary>
		/// Three site notices of different kinds, plus one mail from another sender that must not
		/// yield a record.
		/// </summary>
		private static void PutSiteMails(string account)
		{
			PutMail(account, site, "ダウンロード数リクエスト (26-12-01)", "Tue, 1 Dec 2026 10:00:00 +0900", user +
				"----<ライブラリ作品番号:LIB001>----\n便利ツール Win版\nbentool.zip 123KB\n概要:便利なツールです\n通算ダウンロード数:1,234\nhttps://example.jp/soft/win/se123456.html\n\n以上\n");
			PutMail(account, site, "月末ダウンロード数のお知らせ", "Tue, 1 Dec 2026 11:00:00 +0900", user + "このリストは2026/11/30に作成しています。\n\n" +
				"----<ライブラリ作品番号:LIB001>---\n(新)便利ツール Win版\n  bentool.zip 123KB\n概要:便利なツールです\nダウンロード数 1,200\nhttps://example.jp/soft/win/se123456.html\n\n以上\n");
			PutMail(account, site, "公開ソフトの追加・削除のお知らせ", "Wed, 2 Dec 2026 09:00:00 +0900", user + "◆今回追加したソフト◆\n" +
				"-v-----<ライブラリ作品番号:LIB003>\n(新) 画像ビューア\n  imgview.zip 456KB\n  26/12/02 Windows\n 概要: 画像を見る\n 説明ページ: https://example.jp/soft/win/se654321.html\n----------\n");
			PutMail(account, "friend <friend@example.com>", "月末の集まり", "Wed, 2 Dec 2026 12:00:00 +0900", "来週どうですか\n");
		}

		/// <summary>
		/// uidl is how many UIDL entries the profile should hold after the first receive; it
		/// differs by protocol.
		/// </summary>
		private static void ReceiveTwice(string protocol, string account, int uidl)
		{
			PutSiteMails(account);
			ViewTests.Prepare(null);
			ProfileClass.WriteProfiles(MainForm.GetPath("profile.txt"), new ArrayList { Account(protocol, account) });
			MainForm form = ViewTests.Start(true, false);
			Assert.Null(ViewTests.ExFormText);

			// Records sort by date, and the month-end list takes 2026/11/30 from its body text
			// rather than its mail date, so it comes first.
			Assert.Equal(new[] { "[月末] <LIB001> (2026:11:30)", "[リクエスト] <LIB001> (2026:12:01)", "[公開(追加)] <LIB003> (2026:12:02)" }, form.records.Cast<RecordClass>().Select(r => r.ToString()).ToArray());
			// The addition notice carries no count, so its Download is 0.
			Assert.Equal(new[] { 1200, 1234, 0 }, form.records.Cast<RecordClass>().Select(r => r.Download).ToArray());
			Assert.Equal(new[] { "SE123456", "SE123456", "SE654321" }, form.records.Cast<RecordClass>().Select(r => r.ID2).ToArray());
			Assert.All(form.records.Cast<RecordClass>(), r => Assert.Equal("A001234", r.UserID));
			Assert.Equal(3, RecordClass.ReadRecords(MainForm.GetPath("record.txt")).Count);
			Assert.Equal("山田太郎 (A001234)", form.comboBox1.Text);
			Assert.Equal(uidl, ((ProfileClass)ProfileClass.ReadProfiles(MainForm.GetPath("profile.txt"))[0]).UIDL.Count);

			// 2度目の受信は何も加えない
			form.RunUpdate();
			// The update runs on ProfileClass.Worker, so the test pumps messages until it is idle
			// before counting.
			ViewTests.WaitFor(() => !ProfileClass.Worker.IsBusy);
			Assert.Equal(3, form.records.Count);
			Assert.Equal(3, RecordClass.ReadRecords(MainForm.GetPath("record.txt")).Count);
			form.Close();
		}

		[Fact]
		public void Pop3ReceiveAddsTheSiteMailsOnce()
		{
			ReceiveTwice("POP3", "pop", 4);
		}

		[Fact]
		public void ImapReceiveAddsTheSiteMailsOnce()
		{
			ReceiveTwice("IMAP", "imap", 3);
		}

		[Fact]
		public void Pop3ReceiveFromAnEmptyMailboxEndsWithoutWaitingForTheTimeout()
		{
			// 空のメールボックスは「TOP 1 0」に1行の -ERR を返す
			ViewTests.Prepare(null);
			ProfileClass account = Account("POP3", "acct");
			// The timeout is twice the 10-second limit below, so passing shows the client did not
			// wait for it.
			account.Timeout = 20;
			ProfileClass.WriteProfiles(MainForm.GetPath("profile.txt"), new ArrayList { account });
			Stopwatch watch = Stopwatch.StartNew();
			MainForm form = ViewTests.Start(true, false);
			Assert.InRange(watch.Elapsed.TotalSeconds, 0, 10);
			Assert.Null(ViewTests.ExFormText);
			// record.txt is still written when no mail arrives.
			Assert.True(File.Exists(MainForm.GetPath("record.txt")));
			form.Close();
		}

		[Fact]
		public void ImapKeepsJapaneseTextSplitAcrossReadsAndClosesTheConnection()
		{
			// 1 MiB を超える本文は何回かに分けて読まれ、その境目は漢字の並ぶ途中に来る
			string[] lines = Enumerable.Range(0, 1400).Select(i => i.ToString("D4") + new string('漢', 400)).ToArray();
			// acct/.Archive is the maildir subfolder the server exposes as the Archive mailbox.
			PutMail("acct/.Archive", site, "長い本文", "Thu, 3 Dec 2026 10:00:00 +0900", string.Join("\n", lines) + "\n");
			ProfileClass account = Account("IMAP", "acct");
			account.MailBoxes = MailBox.GetMailBoxesFromText("Archive(-)<2>;");

			ReceiveMail rm = ReceiveMail.GetMailClass(account);
			DoWorkEventArgs e = new DoWorkEventArgs(null);
			// DoWork is called directly on the test thread, so the received mails are in e.Result
			// as soon as it returns.
			rm.MainWorker_DoWork(rm.MainWorker, e);
			Assert.Null(rm.Error);
			MailClass mail = ((ArrayList)e.Result).Cast<MailClass>().Single();
			// Take skips whatever follows the last CRLF of the body.
			Assert.Equal(lines, mail.Body.Split(new[] { "\r\n" }, StringSplitOptions.None).Take(lines.Length).ToArray());

			int port = account.Port;
			// A connection in CloseWait would mean the server closed but the client never did;
			// WaitFor fails the test after 60 seconds.
			ViewTests.WaitFor(() => !IPGlobalProperties.GetIPGlobalProperties().GetActiveTcpConnections().Any(c => c.RemoteEndPoint.Port == port && c.State == TcpState.CloseWait));
		}
	}
}
