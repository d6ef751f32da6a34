/*
 * Lets the user edit a list of mail account profiles in a modal dialog. The constructor fills the
 * list box with copies of the caller's profiles, ShowProfile loads the selected copy into the
 * fields, and Field_Changed writes every field back into that copy. The loading flag keeps those
 * two methods from triggering each other. Connection tests and mailbox listing run on a
 * ReceiveMail worker through RunWorker. Only OK replaces the caller's list, so Cancel leaves it
 * untouched.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Utilities.Mail.Receive;

namespace Utilities.Mail
{
	/// <summary>
	/// メール設定フォーム：アカウントの追加・削除・編集、接続テスト、メールボックスの取得
	/// </summary>
	public class ProfileForm : Form
	{
		#region コントロール

		private IContainer components;

		public ListBox listBox1;
		public Button button_add;
		public Button button_remove;
		public ExComboBox comboBox_protocol;
		public TextBox textBox_server;
		public NumericUpDown numericUpDown_port;
		public CheckBox checkBox_ssl;
		public TextBox textBox_user;
		public TextBox textBox_password;
		public NumericUpDown numericUpDown_timeout;
		public CheckedListBox checkedListBox_mailbox;
		public LineControl lineControl1;
		public Button button_test;
		public Button button_mailbox;
		public Button button_reset;
		public Button button_ok;
		public Button button_cancel;

		#endregion

		/// <summary>
		/// 呼び出し元の設定一覧（OK の時だけ書き換える）
		/// </summary>
		private ArrayList profiles;

		/// <summary>
		/// 表示した設定を入力欄に読み込んでいる間は、入力欄のイベントを無視する
		/// </summary>
		private bool loading = false;

		public ProfileForm(ArrayList profiles)
		{
			InitializeComponent();

			//キャンセルで元に戻せるよう、写しを編集する
			this.profiles = profiles;
			foreach (ProfileClass profile in profiles)
			{
				// Each copy is rebuilt from the profile's text form, and Excludes is then assigned
				// to the copy separately.
				ProfileClass copy = new ProfileClass(profile.GetText());
				copy.Excludes = profile.Excludes;
				this.listBox1.Items.Add(copy);
			}
			// Selecting the first entry raises SelectedIndexChanged, which shows that entry. With
			// an empty list, ShowProfile is called directly so the fields start out disabled.
			if (this.listBox1.Items.Count != 0)
				this.listBox1.SelectedIndex = 0;
			else
				ShowProfile();
		}

		private ProfileClass Profile
		{
			get { return this.listBox1.SelectedItem as ProfileClass; }
		}

		#region 表示

		/// <summary>
		/// 選んだ設定を入力欄に表示する
		/// </summary>
		private void ShowProfile()
		{
			ProfileClass profile = Profile;
			// While loading is set, filling the fields below raises Field_Changed, which returns
			// at once instead of writing half-loaded values back.
			this.loading = true;
			foreach (Control control in new Control[] { comboBox_protocol, textBox_server, numericUpDown_port, checkBox_ssl, textBox_user, textBox_password, numericUpDown_timeout, button_remove, button_test, button_reset })
				control.Enabled = profile != null;
			if (profile != null)
			{
				// Any protocol that begins with "POP3", in any case, selects POP3 (index 0);
				// everything else selects IMAP (index 1).
				this.comboBox_protocol.SelectedIndex = profile.Protocol.StartsWith("POP3", StringComparison.CurrentCultureIgnoreCase) ? 0 : 1;
				this.textBox_server.Text = profile.Server;
				// Values are clamped into each control's range (port up to 65535, timeout 1 to
				// 600), because NumericUpDown.Value throws ArgumentOutOfRangeException outside
				// Minimum and Maximum.
				this.numericUpDown_port.Value = Math.Min(profile.Port, (int)this.numericUpDown_port.Maximum);
				this.checkBox_ssl.Checked = profile.SSL;
				this.textBox_user.Text = profile.User;
				this.textBox_password.Text = profile.Password;
				this.numericUpDown_timeout.Value = Math.Min(Math.Max(profile.Timeout, 1), (int)this.numericUpDown_timeout.Maximum);
			}
			ShowMailBoxes();
			this.loading = false;
		}

		/// <summary>
		/// IMAP のメールボックスを表示する（チェックは受信対象）
		/// </summary>
		private void ShowMailBoxes()
		{
			// The mailbox list applies only to IMAP. For anything else it is emptied and disabled
			// together with the fetch button.
			bool imap = Profile != null && this.comboBox_protocol.SelectedIndex == 1;
			this.checkedListBox_mailbox.Items.Clear();
			this.checkedListBox_mailbox.Enabled = this.button_mailbox.Enabled = imap;
			if (!imap) return;

			foreach (MailBox mailbox in Profile.MailBoxes)
				this.checkedListBox_mailbox.Items.Add(mailbox, mailbox.IsTarget);
		}

		#endregion

		#region イベント

		private void listBox1_SelectedIndexChanged(object sender, EventArgs e)
		{
			if (!this.loading) ShowProfile();
		}

		private void button_add_Click(object sender, EventArgs e)
		{
			this.listBox1.SelectedIndex = this.listBox1.Items.Add(new ProfileClass());
		}

		private void button_remove_Click(object sender, EventArgs e)
		{
			int index = this.listBox1.SelectedIndex;
			this.listBox1.Items.RemoveAt(index);
			// Keeps the same position, or falls back to the new last entry: removing index 2 of 3
			// selects 1, and removing the only entry gives -1 with no selection. ShowProfile is
			// then called directly so the fields match even when no selection event fires.
			this.listBox1.SelectedIndex = Math.Min(index, this.listBox1.Items.Count - 1);
			ShowProfile();
		}

		/// <summary>
		/// 入力欄を変更した時：選んだ設定に反映する
		/// </summary>
		private void Field_Changed(object sender, EventArgs e)
		{
			ProfileClass profile = Profile;
			if (this.loading || profile == null) return;

			//"POP3(Expanded)" などの調査結果は、別のプロトコルを選ぶまで残す
			string protocol = (string)this.comboBox_protocol.SelectedItem;
			// Keeps a detailed name such as "POP3(Expanded)" while POP3 stays selected; choosing
			// IMAP replaces it with "IMAP".
			if (!profile.Protocol.StartsWith(protocol)) profile.Protocol = protocol;
			profile.Server = this.textBox_server.Text.Trim();
			profile.Port = (int)this.numericUpDown_port.Value;
			profile.SSL = this.checkBox_ssl.Checked;
			profile.User = this.textBox_user.Text.Trim();
			profile.Password = this.textBox_password.Text;
			profile.Timeout = (int)this.numericUpDown_timeout.Value;

			//一覧の表示（ユーザー (サーバー)）を更新する
			int index = this.listBox1.SelectedIndex;
			this.loading = true;
			// Reassigning the same object makes the list box redraw the entry with its new text.
			// The loading flag suppresses the ShowProfile call that this would otherwise trigger.
			this.listBox1.Items[index] = profile;
			this.listBox1.SelectedIndex = index;
			this.loading = false;

			if (sender == this.comboBox_protocol) ShowMailBoxes();
		}

		/// <summary>
		/// ItemCheck fires before the checked state changes, so the new state is read from
		/// e.NewValue.
		/// </summary>
		private void checkedListBox_mailbox_ItemCheck(object sender, ItemCheckEventArgs e)
		{
			((MailBox)this.checkedListBox_mailbox.Items[e.Index]).IsTarget = e.NewValue == CheckState.Checked;
		}

		/// <summary>
		/// 接続テスト
		/// </summary>
		private void button_test_Click(object sender, EventArgs e)
		{
			ReceiveMail rm = ReceiveMail.GetMailClass(Profile, this);
			RunWorker(rm, rm.TestWorker, "接続テスト", delegate (ExForm form, object result)
			{
				form.label.Text = "OK";
				form.progressBar.Style = ProgressBarStyle.Blocks;
				form.progressBar.Value = 100;
				form.button.Text = "閉じる";
				form.button.Enabled = true;
			});
		}

		/// <summary>
		/// メールボックス取得：取得した一覧に置き換え、既にあったものの受信対象と日付は残す
		/// </summary>
		private void button_mailbox_Click(object sender, EventArgs e)
		{
			// The profile is captured here so the callback updates it even if another entry is
			// selected in the meantime.
			ProfileClass profile = Profile;
			ReceiveMail rm = ReceiveMail.GetMailClass(profile, this);
			RunWorker(rm, rm.MailBoxWorker, "メールボックス取得", delegate (ExForm form, object result)
			{
				ArrayList mailboxes = (ArrayList)result;
				foreach (MailBox mailbox in mailboxes)
				{
					// IndexOf matches by MailBox.Equals. Mailboxes that are new on the server keep
					// their defaults, and those the server no longer lists are dropped by the
					// replacement below.
					int index = profile.MailBoxes.IndexOf(mailbox);
					if (index == -1) continue;
					mailbox.IsTarget = ((MailBox)profile.MailBoxes[index]).IsTarget;
					mailbox.Date = ((MailBox)profile.MailBoxes[index]).Date;
				}
				profile.MailBoxes = mailboxes;
				ShowMailBoxes();
				form.Close();
			});
		}

		private void button_reset_Click(object sender, EventArgs e)
		{
			// The reset button is enabled only while a profile is selected, so Profile is not null
			// here.
			Profile.Reset();
		}

		/// <summary>
		/// OK：設定一覧を置き換えて profile.txt に書き込む
		/// </summary>
		private void button_ok_Click(object sender, EventArgs e)
		{
			// The caller's ArrayList is refilled in place, so MainForm's profiles list, which is
			// this same object, sees the edited profiles.
			this.profiles.Clear();
			foreach (ProfileClass profile in this.listBox1.Items) this.profiles.Add(profile);

			while (ProfileClass.Worker.IsBusy) Application.DoEvents();
			// BackgroundWorker.RunWorkerAsync throws while the worker is busy. The wait loop above
			// pumps messages because IsBusy clears only once the previous completion has been
			// processed on this thread. Passing the list, rather than null, makes the worker write
			// the profiles.
			ProfileClass.Worker.RunWorkerAsync(this.profiles);

			this.DialogResult = DialogResult.OK;
			this.Close();
		}

		#endregion

		/// <summary>
		/// 受信クラスの処理を ExForm で実行する：成功なら done、失敗ならエラーを表示する
		/// </summary>
		private void RunWorker(ReceiveMail rm, BackgroundWorker worker, string title, Action<ExForm, object> done)
		{
			// Cancelling the progress form asks the ReceiveMail to stop; the completion handler
			// below then closes the form.
			ExForm form = new ExForm(title, delegate { rm.WorkerCancelAsync(); });
			worker.ProgressChanged += delegate (object sender, ProgressChangedEventArgs e)
			{
				form.label.Text = (string)e.UserState;
			};
			worker.RunWorkerCompleted += delegate (object sender, RunWorkerCompletedEventArgs e)
			{
				// An exception thrown by the worker takes precedence over one stored in rm.Error,
				// and either is shown in the form. A cancel just closes the form, and only a clean
				// finish reaches done.
				Exception error = e.Error != null ? e.Error : rm.Error;
				if (error != null)
					form.SetError(error);
				else if (e.Cancelled)
					form.Close();
				else
					done(form, e.Result);
			};
			// The worker starts before ShowDialog, which blocks until one of the handlers closes
			// the form. The worker's events reach these handlers on the UI thread while the dialog
			// is running.
			worker.RunWorkerAsync();
			form.ShowDialog(this);
		}

		#region デザイナ

		/// <summary>
		/// オブジェクトが破棄される時
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}

			base.Dispose(disposing);
		}

		private void AddLabel(string text, int y)
		{
			Label label = new Label();
			label.AutoSize = true;
			label.Location = new Point(185, y + 3);
			label.Text = text;
			this.Controls.Add(label);
		}

		/// <summary>
		/// Initialize the component
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new Container();
			this.listBox1 = new ListBox();
			this.button_add = new Button();
			this.button_remove = new Button();
			this.comboBox_protocol = new ExComboBox();
			this.textBox_server = new TextBox();
			this.numericUpDown_port = new NumericUpDown();
			this.checkBox_ssl = new CheckBox();
			this.textBox_user = new TextBox();
			this.textBox_password = new TextBox();
			this.numericUpDown_timeout = new NumericUpDown();
			this.checkedListBox_mailbox = new CheckedListBox();
			this.lineControl1 = new LineControl();
			this.button_test = new Button();
			this.button_mailbox = new Button();
			this.button_reset = new Button();
			this.button_ok = new Button();
			this.button_cancel = new Button();
			((ISupportInitialize)this.numericUpDown_port).BeginInit();
			((ISupportInitialize)this.numericUpDown_timeout).BeginInit();
			this.SuspendLayout();

			//
			//listBox1 : アカウント、追加、削除
			//
			this.listBox1.Location = new Point(12, 12);
			this.listBox1.Size = new Size(160, 232);
			this.listBox1.SelectedIndexChanged += new EventHandler(this.listBox1_SelectedIndexChanged);
			this.button_add.Location = new Point(12, 252);
			this.button_add.Size = new Size(75, 23);
			this.button_add.Text = "追加";
			this.button_add.Click += new EventHandler(this.button_add_Click);
			this.button_remove.Location = new Point(97, 252);
			this.button_remove.Size = new Size(75, 23);
			this.button_remove.Text = "削除";
			this.button_remove.Click += new EventHandler(this.button_remove_Click);

			//
			//入力欄
			//
			AddLabel("プロトコル", 12);
			this.comboBox_protocol.DropDownStyle = ComboBoxStyle.DropDownList;
			this.comboBox_protocol.Items.AddRange(new object[] { "POP3", "IMAP" });
			this.comboBox_protocol.Location = new Point(290, 12);
			this.comboBox_protocol.Size = new Size(100, 20);
			this.comboBox_protocol.SelectedIndexChanged += new EventHandler(this.Field_Changed);
			AddLabel("サーバー", 39);
			this.textBox_server.Location = new Point(290, 39);
			this.textBox_server.Size = new Size(250, 19);
			this.textBox_server.TextChanged += new EventHandler(this.Field_Changed);
			AddLabel("ポート", 66);
			this.numericUpDown_port.Location = new Point(290, 66);
			this.numericUpDown_port.Maximum = 65535;
			this.numericUpDown_port.Size = new Size(80, 19);
			this.numericUpDown_port.ValueChanged += new EventHandler(this.Field_Changed);
			this.checkBox_ssl.AutoSize = true;
			this.checkBox_ssl.Location = new Point(385, 67);
			this.checkBox_ssl.Text = "SSL";
			this.checkBox_ssl.CheckedChanged += new EventHandler(this.Field_Changed);
			AddLabel("ユーザー", 93);
			this.textBox_user.Location = new Point(290, 93);
			this.textBox_user.Size = new Size(250, 19);
			this.textBox_user.TextChanged += new EventHandler(this.Field_Changed);
			AddLabel("パスワード", 120);
			this.textBox_password.Location = new Point(290, 120);
			this.textBox_password.PasswordChar = '*';
			this.textBox_password.Size = new Size(250, 19);
			this.textBox_password.TextChanged += new EventHandler(this.Field_Changed);
			AddLabel("タイムアウト(秒)", 147);
			this.numericUpDown_timeout.Location = new Point(290, 147);
			this.numericUpDown_timeout.Maximum = 600;
			this.numericUpDown_timeout.Minimum = 1;
			this.numericUpDown_timeout.Size = new Size(80, 19);
			this.numericUpDown_timeout.Value = 30;
			this.numericUpDown_timeout.ValueChanged += new EventHandler(this.Field_Changed);
			AddLabel("メールボックス", 174);
			this.checkedListBox_mailbox.CheckOnClick = true;
			this.checkedListBox_mailbox.Location = new Point(290, 174);
			this.checkedListBox_mailbox.Size = new Size(250, 70);
			this.checkedListBox_mailbox.ItemCheck += new ItemCheckEventHandler(this.checkedListBox_mailbox_ItemCheck);

			//
			//lineControl1 : 入力欄とボタンの区切り
			//
			this.lineControl1.ForeColor = SystemColors.ControlDark;
			this.lineControl1.Location = new Point(185, 248);
			this.lineControl1.Size = new Size(355, 10);

			//
			//ボタン
			//
			this.button_test.Location = new Point(185, 262);
			this.button_test.Size = new Size(110, 23);
			this.button_test.Text = "接続テスト";
			this.button_test.Click += new EventHandler(this.button_test_Click);
			this.button_mailbox.Location = new Point(305, 262);
			this.button_mailbox.Size = new Size(130, 23);
			this.button_mailbox.Text = "メールボックス取得";
			this.button_mailbox.Click += new EventHandler(this.button_mailbox_Click);
			this.button_reset.Location = new Point(445, 262);
			this.button_reset.Size = new Size(95, 23);
			this.button_reset.Text = "リセット";
			this.button_reset.Click += new EventHandler(this.button_reset_Click);
			this.button_ok.Location = new Point(380, 300);
			this.button_ok.Size = new Size(75, 23);
			this.button_ok.Text = "OK";
			this.button_ok.Click += new EventHandler(this.button_ok_Click);
			this.button_cancel.DialogResult = DialogResult.Cancel;
			this.button_cancel.Location = new Point(465, 300);
			this.button_cancel.Size = new Size(75, 23);
			this.button_cancel.Text = "キャンセル";

			//
			//ProfileForm
			//
			this.AcceptButton = this.button_ok;
			this.AutoScaleDimensions = new SizeF(6.0f, 12.0f);
			this.AutoScaleMode = AutoScaleMode.Font;
			this.CancelButton = this.button_cancel;
			this.ClientSize = new Size(552, 335);
			this.Controls.AddRange(new Control[] { this.listBox1, this.button_add, this.button_remove, this.comboBox_protocol, this.textBox_server, this.numericUpDown_port, this.checkBox_ssl, this.textBox_user, this.textBox_password, this.numericUpDown_timeout, this.checkedListBox_mailbox, this.lineControl1, this.button_test, this.button_mailbox, this.button_reset, this.button_ok, this.button_cancel });
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "ProfileForm";
			this.ShowInTaskbar = false;
			this.StartPosition = FormStartPosition.CenterParent;
			this.Text = "メール設定";
			((ISupportInitialize)this.numericUpDown_port).EndInit();
			((ISupportInitialize)this.numericUpDown_timeout).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		#endregion
	}
}
