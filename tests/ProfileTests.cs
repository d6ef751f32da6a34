/*
 * Drives the mail account dialog over the main window's profile list. One test saves an account
 * and checks that Cancel leaves it unchanged, one checks that a reset clears the excluded mails
 * even after an update run, and one tests the connection and fetches mailboxes from a live IMAP
 * server on the port in IMAP_PORT. Each test starts from ViewTests.Prepare and waits for
 * ProfileClass.Worker before reading saved files.
 */
using System;
using System.Collections;
using System.Linq;
using System.Windows.Forms;
using Utilities.Mail;
using Xunit;

namespace Vectorダウンロード数グラフ化アプリ.Tests
{
	/// <summary>
	/// メール設定フォーム
	/// </summary>
	public class ProfileTests
	{
		/// <summary>
		/// Shows the dialog modelessly over the main form so the test can set its controls and
		/// click its buttons directly.
		/// </summary>
		private static ProfileForm Open(MainForm form)
		{
			ProfileForm dialog = new ProfileForm(form.profiles);
			dialog.Show(form);
			return dialog;
		}

		private static void Enter(ProfileForm dialog, string password)
		{
			// Index 1 selects IMAP, which the saved profile later reports as its protocol.
			dialog.comboBox_protocol.SelectedIndex = 1;
			dialog.textBox_server.Text = "127.0.0.1";
			// int.Parse throws if IMAP_PORT is not set, so these tests need the variable.
			dialog.numericUpDown_port.Value = int.Parse(Environment.GetEnvironmentVariable("IMAP_PORT"));
			dialog.checkBox_ssl.Checked = false;
			dialog.textBox_user.Text = "acct";
			dialog.textBox_password.Text = password;
		}

		[Fact]
		public void AccountEnteredInTheDialogIsSavedAndCancelChangesNothing()
		{
			ViewTests.Prepare(null);
			MainForm form = ViewTests.Start(false, false);
			ProfileForm dialog = Open(form);
			dialog.button_add.PerformClick();
			Enter(dialog, "p@ss ワード");
			// The list shows a new account as the user followed by the server in parentheses.
			Assert.Equal("acct (127.0.0.1)", dialog.listBox1.Items[0].ToString());
			dialog.button_ok.PerformClick();
			// Saving runs on a background worker, so the test waits before reopening the dialog or
			// restarting.
			ViewTests.WaitFor(() => !ProfileClass.Worker.IsBusy);

			dialog = Open(form);
			dialog.textBox_user.Text = "other";
			dialog.button_add.PerformClick();
			// The edit and the added entry are both discarded, so the form's profile list still
			// holds the saved account.
			dialog.button_cancel.PerformClick();
			Assert.Equal("acct", ((ProfileClass)form.profiles[0]).User);
			form.Close();

			form = ViewTests.Start(false, false);
			ProfileClass profile = (ProfileClass)form.profiles.Cast<ProfileClass>().Single();
			// After a restart the single account comes back with its protocol, user, password and
			// SSL setting intact.
			Assert.Equal(new object[] { "IMAP", "acct", "p@ss ワード", false }, new object[] { profile.Protocol, profile.User, profile.Password, profile.SSL });
			form.Close();
		}

		[Fact]
		public void ResetForgetsTheExcludedMailsForGood()
		{
			ViewTests.Prepare(null);
			ArrayList profiles = new ArrayList { ReceiveTests.Account("POP3", "acct") };
			((ProfileClass)profiles[0]).Excludes.Add(new ExcludeClass("uid-1"));
			ProfileClass.WriteProfiles(MainForm.GetPath("profile.txt"), profiles);
			ExcludeClass.WriteExcludes(MainForm.GetPath("exclude.txt"), profiles);
			MainForm form = ViewTests.Start(false, false);
			Assert.Equal(1, ((ProfileClass)form.profiles[0]).Excludes.Count);

			ProfileForm dialog = Open(form);
			dialog.button_reset.PerformClick();
			dialog.button_ok.PerformClick();
			form.ch_mail.Checked = true;
			// Runs a mail update after the reset, so the test also shows that receiving does not
			// bring the excluded entries back.
			form.RunUpdate();
			ViewTests.WaitFor(() => !ProfileClass.Worker.IsBusy);
			form.Close();

			ArrayList read = ExcludeClass.ReadExcludes(MainForm.GetPath("exclude.txt"), ProfileClass.ReadProfiles(MainForm.GetPath("profile.txt")));
			Assert.Equal(0, ((ProfileClass)read[0]).Excludes.Count);
		}

		[Fact]
		public void ConnectionTestAndMailBoxesAgainstDovecot()
		{
			ViewTests.Prepare(null);
			ProfileClass.WriteProfiles(MainForm.GetPath("profile.txt"), new ArrayList { ReceiveTests.Account("POP3", "acct") });
			MainForm form = ViewTests.Start(false, false);
			ProfileForm dialog = Open(form);
			// The saved POP3 account selects index 0, and the mailbox button starts disabled.
			Assert.Equal(0, dialog.comboBox_protocol.SelectedIndex);
			Assert.False(dialog.button_mailbox.Enabled);

			Enter(dialog, "wrong");
			dialog.button_test.PerformClick();
			// A wrong password must surface the server's failure text in the message form.
			Assert.Contains("AUTHENTICATIONFAILED", ViewTests.ExFormText);

			dialog.textBox_password.Text = "pass";
			dialog.button_test.PerformClick();
			Assert.Equal("OK", ViewTests.ExFormText);

			// 取得した一覧に置き換え、既にあった Inbox の受信対象は残す
			dialog.button_mailbox.PerformClick();
			string[] names = dialog.checkedListBox_mailbox.Items.Cast<object>().Select(o => o.ToString()).ToArray();
			// The names are sorted before comparison so the test does not depend on the order the
			// server lists them in.
			Assert.Equal(new[] { "Archive", "INBOX", "日本語" }, names.OrderBy(n => n, StringComparer.Ordinal).ToArray());
			Assert.Equal(new[] { "INBOX" }, dialog.checkedListBox_mailbox.CheckedItems.Cast<object>().Select(o => o.ToString()).ToArray());
			dialog.Close();
			form.Close();
		}
	}
}
