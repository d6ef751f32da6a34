/*
 * Main window that turns download-report mails into tables and a graph. On Load it reads
 * config.txt, filter.txt and record.txt, then reads the mail profiles on the shared
 * ProfileClass.Worker. That worker's completion runs RunUpdate, which receives mail into records,
 * runs Analyse to build an author, software, work and data tree, and saves that tree, each step
 * only if its checkbox is on. Selection cascades from the author combo box to the software grid,
 * and from there to the work grid, the data grid and the graph; the filling flag mutes
 * SelectionChanged while grids are refilled. Failures are parked in Program.Error and shown by
 * ShowError.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Text;
using System.Windows.Forms;
using Utilities;
using Utilities.GraphForm;
using Utilities.Mail;
using Utilities.Mail.Receive;
using Vectorダウンロード数グラフ化アプリ.Properties;

namespace Vectorダウンロード数グラフ化アプリ
{
	/// <summary>
	/// メインフォーム
	/// </summary>
	public class MainForm : Form
	{
		#region コントロール

		private IContainer components;

		public SplitContainer splitContainer1;
		public SplitContainer splitContainer2;
		public SplitContainer splitContainer3;
		public SplitContainer splitContainer4;

		public ExComboBox comboBox1;
		public Button button1;
		public Button button2;
		public CheckBox ch_mail;
		public CheckBox ch_analyse;
		public CheckBox ch_save;
		public CheckBox ch_peek;
		public ExLabel label1;

		public DataGridView dataGridView1;
		public DataGridView dataGridView2;
		public DataGridView dataGridView3;

		public GraphControl graphControl1;

		#endregion

		#region データ

		/// <summary>
		/// 受信したメールから作ったレコード（RecordClass、日付順）
		/// </summary>
		public ArrayList records = new ArrayList();

		/// <summary>
		/// 解析結果（RecordA）
		/// </summary>
		private ArrayList authors = new ArrayList();

		/// <summary>
		/// メールの設定（ProfileClass）
		/// </summary>
		public ArrayList profiles = new ArrayList();

		/// <summary>
		/// メールの振り分け規則（FilterClass）
		/// </summary>
		private ArrayList filters = new ArrayList();

		private ConfigClass config = new ConfigClass();

		/// <summary>
		/// 表を作り直している間は選択のイベントを無視する
		/// </summary>
		private bool filling = false;

		public static string GetPath(string file)
		{
			// Every data file is resolved beside the executable, not in the working directory.
			return Path.Combine(Application.StartupPath, file);
		}

		#endregion

		/// <summary>
		/// コンストラクタ
		/// </summary>
		public MainForm()
		{
			InitializeComponent();
		}

		#region イベント

		/// <summary>
		/// ロード時：前回のウィンドウの設定を戻す
		/// </summary>
		private void MainForm_Load(object sender, EventArgs e)
		{
			//旧バージョンの設定を引き継ぐ
			if (!Settings.Default.IsUpgrade)
			{
				// Upgrade runs only once, because setting IsUpgrade makes later starts skip it.
				Settings.Default.Upgrade();
				Settings.Default.IsUpgrade = true;
			}

			// (-1, -1) marks a location that was never saved, which leaves the default position.
			if (!Settings.Default.main_loc.Equals(new Point(-1, -1)))
			{
				this.Location = Settings.Default.main_loc;
			}
			this.Size = Settings.Default.main_size;
			this.WindowState = Settings.Default.main_win_state;

			// Distances are set from the outermost container inward, so each inner container
			// already has its size when its own distance is set.
			this.splitContainer4.SplitterDistance = Settings.Default.sp4_dist;
			this.splitContainer1.SplitterDistance = Settings.Default.sp1_dist;
			this.splitContainer3.SplitterDistance = Settings.Default.sp3_dist;
			this.splitContainer2.SplitterDistance = Settings.Default.sp2_dist;

			this.ch_mail.Checked = Settings.Default.ch_mail;
			this.ch_analyse.Checked = Settings.Default.ch_analyse;
			this.ch_save.Checked = Settings.Default.ch_save;
			this.ch_peek.Checked = Settings.Default.ch_peek;

			//設定・振り分け規則・レコードを読み込む
			this.config = ConfigClass.ReadConfig(GetPath("config.txt"));
			this.filters = FilterClass.ReadFilters(GetPath("filter.txt"));
			this.records = RecordClass.ReadRecords(GetPath("record.txt"));
			this.records.Sort();
			// ReadConfig and ReadFilters both write to the single Program.Error slot, so a later
			// failure replaces an earlier one before this one call shows it.
			ShowError();

			//メールの設定を読み込み、終わったら更新する
			ProfileClass.Worker.DoWork += ProfileClass.Worker_DoWork;
			ProfileClass.Worker.RunWorkerCompleted += ProfileWorker_RunWorkerCompleted;
			// A null argument asks for a read. The completion handler below then loads the
			// profiles and starts the first update.
			ProfileClass.Worker.RunWorkerAsync(null);
		}

		/// <summary>
		/// メールの設定の読み込み（書き込みの時は Result が null）が終わった時
		/// </summary>
		private void ProfileWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
		{
			if (e.Error != null)
			{
				Program.Error = e.Error;
			}
			else if (e.Result is ArrayList)
			{
				// Only a read returns an ArrayList. Writes started by Receive or by ProfileForm
				// produce no result and only reach ShowError.
				this.profiles = ExcludeClass.ReadExcludes(GetPath("exclude.txt"), (ArrayList)e.Result);
				ShowError();

				RunUpdate();
			}
			ShowError();
		}

		/// <summary>
		/// 更新ボタン押下時
		/// </summary>
		private void button1_Click(object sender, EventArgs e)
		{
			RunUpdate();
		}

		/// <summary>
		/// メール設定ボタン押下時
		/// </summary>
		private void button2_Click(object sender, EventArgs e)
		{
			// ProfileForm refills this.profiles in place on OK, so nothing needs to be copied back
			// here.
			using (ProfileForm form = new ProfileForm(this.profiles))
			{
				form.ShowDialog(this);
			}
		}

		/// <summary>
		/// 作者を選んだ時：ソフトの表と合計を表示する
		/// </summary>
		private void comboBox1_SelectedIndexChanged(object sender, EventArgs e)
		{
			RecordA ra = this.comboBox1.SelectedItem as RecordA;
			if (ra == null) return;

			// Example: Download 12345, Days 30 and Rate 411.5 are shown as "Download: 12,345
			// Days: 30   Rate: 411.50".
			this.label1.Text = string.Format("Download: {0:#,0}   Days: {1:#,0}   Rate: {2:#,0.00}", ra.Download, ra.Days, ra.Rate);

			// Adding rows raises SelectionChanged. The filling flag keeps those handlers from
			// acting on a half-built grid, and the direct call at the end shows whichever software
			// ends up selected; with none selected it returns without changes.
			this.filling = true;
			FillGrid(this.dataGridView1, ra.RecordListB);
			this.dataGridView2.Rows.Clear();
			this.dataGridView3.Rows.Clear();
			this.filling = false;

			dataGridView1_SelectionChanged(sender, e);
		}

		/// <summary>
		/// ソフトを選んだ時：作品の表、全体のデータ、グラフを表示する
		/// </summary>
		private void dataGridView1_SelectionChanged(object sender, EventArgs e)
		{
			RecordB rb = GetSelected(this.dataGridView1) as RecordB;
			if (this.filling || rb == null) return;

			this.filling = true;
			FillGrid(this.dataGridView2, rb.RecordListC);
			// With no work selected, the data grid shows the whole software's SortedList.
			this.dataGridView2.ClearSelection();
			FillGrid(this.dataGridView3, rb.SortedList);
			this.filling = false;

			this.graphControl1.SetDataList(GetGraphData(rb));
		}

		/// <summary>
		/// グラフの系列を作る：合計、グループごと、作品ごと、ランキング（ranking\ソフト番号.txt があれば）
		/// </summary>
		private ArrayList GetGraphData(RecordB rb)
		{
			ArrayList list = new ArrayList();
			// Series order is the total (type 2), one series per group (type 3), one per work
			// (type 4) and the ranking (type 1); this order is also the legend order.
			list.Add(new DataClass2(rb.SortedList, 2, GetConfigData(rb, "Total")));
			foreach (ArrayList group in rb.GetListArray())
			{
				string name = ((RecordD)group[0]).Group;
				// A group with an empty name is shown as "-", so its key is the software's ID2
				// followed by " Group [-]".
				list.Add(new DataClass2(group, 3, GetConfigData(rb, string.Format("Group [{0}]", string.IsNullOrEmpty(name) ? "-" : name))));
			}
			foreach (RecordC rc in rb.RecordListC)
			{
				list.Add(new DataClass2(rc.RecordListD, 4, GetConfigData(rb, rc.ID)));
			}
			string file = Path.Combine(GetPath("ranking"), rb.ID2 + ".txt");
			if (File.Exists(file))
			{
				list.Add(new DataClass1(RankingClass.GetRankingList(file), GetConfigData(rb, "Ranking")));
			}
			return list;
		}

		/// <summary>
		/// 系列の設定：キーはソフト番号と系列の名前（DataClass.ToString() と同じ）
		/// </summary>
		private ConfigData GetConfigData(RecordB rb, string name)
		{
			return this.config.GetConfigData(rb.ID2 + " " + name);
		}

		/// <summary>
		/// グラフの系列の表示を切り替えた時：設定を保存する
		/// </summary>
		private void graphControl1_ConfigChanged(object sender, EventArgs e)
		{
			// Every checkbox toggle rewrites the whole config file.
			ConfigClass.WriteConfig(GetPath("config.txt"), this.config);
			ShowError();
		}

		/// <summary>
		/// 作品を選んだ時：その作品のデータを表示する
		/// </summary>
		private void dataGridView2_SelectionChanged(object sender, EventArgs e)
		{
			RecordC rc = GetSelected(this.dataGridView2) as RecordC;
			if (this.filling || rc == null) return;

			this.filling = true;
			FillGrid(this.dataGridView3, rc.RecordListD);
			this.filling = false;
		}

		/// <summary>
		/// 作品のグループを編集した時：設定に保存して解析し直す
		/// </summary>
		private void dataGridView2_CellEndEdit(object sender, DataGridViewCellEventArgs e)
		{
			DataGridViewRow row = this.dataGridView2.Rows[e.RowIndex];
			RecordC rc = row.Cells[0].Value as RecordC;
			// Convert.ToString turns a null cell into an empty string, so clearing the cell stores
			// an empty group. An unchanged value returns without writing.
			string group = Convert.ToString(row.Cells["Group"].Value).Trim();
			if (rc == null || group.Equals(rc.Group)) return;

			this.config.SetGroupData(rc.ID, group);
			ConfigClass.WriteConfig(GetPath("config.txt"), this.config);
			ShowError();

			//編集の終了中に表を作り直さないよう、後で解析する
			this.BeginInvoke(new MethodInvoker(Analyse));
		}

		/// <summary>
		/// クローズ時：ウィンドウの設定を保存する
		/// </summary>
		private void MainForm_FormClosing(object sender, FormClosingEventArgs e)
		{
			// While the window is maximized or minimized, RestoreBounds is saved instead, so the
			// next start gets the normal-state size and position.
			Rectangle bounds = this.WindowState == FormWindowState.Normal ? this.Bounds : this.RestoreBounds;

			Settings.Default.main_loc = bounds.Location;
			Settings.Default.main_size = bounds.Size;
			Settings.Default.main_win_state = this.WindowState;

			Settings.Default.sp4_dist = this.splitContainer4.SplitterDistance;
			Settings.Default.sp1_dist = this.splitContainer1.SplitterDistance;
			Settings.Default.sp3_dist = this.splitContainer3.SplitterDistance;
			Settings.Default.sp2_dist = this.splitContainer2.SplitterDistance;

			Settings.Default.ch_mail = this.ch_mail.Checked;
			Settings.Default.ch_analyse = this.ch_analyse.Checked;
			Settings.Default.ch_save = this.ch_save.Checked;
			Settings.Default.ch_peek = this.ch_peek.Checked;

			Settings.Default.Save();

			//グラフの系列の色を残す
			ConfigClass.WriteConfig(GetPath("config.txt"), this.config);

			// The handlers attached in MainForm_Load are detached here because ProfileClass.Worker
			// is a static member and outlives this form.
			ProfileClass.Worker.DoWork -= ProfileClass.Worker_DoWork;
			ProfileClass.Worker.RunWorkerCompleted -= ProfileWorker_RunWorkerCompleted;
		}

		#endregion

		#region 処理

		/// <summary>
		/// 「更新」：メール受信、解析、保存の順に、チェックされたものを行う
		/// </summary>
		public void RunUpdate()
		{
			// Order matters: Analyse reads the records that Receive has just added, and
			// WriteAnalysis writes the authors from the last Analyse, which may be older if
			// analyse is unchecked.
			if (this.ch_mail.Checked) Receive();
			if (this.ch_analyse.Checked) Analyse();
			if (this.ch_save.Checked) WriteAnalysis(GetPath("analysis.txt"));
			ShowError();
		}

		/// <summary>
		/// 「メール受信」：設定ごとに順にメールを受信してレコードに加え、
		/// record.txt、profile.txt（UIDL など）、exclude.txt に書き戻す
		/// </summary>
		public void Receive()
		{
			foreach (ProfileClass profile in this.profiles)
			{
				ReceiveMail rm = ReceiveMail.GetMailClass(profile, this);
				if (rm is IMAPClass) ((IMAPClass)rm).Peek = this.ch_peek.Checked;

				// Each profile gets its own modal progress form. ShowDialog returns only when the
				// completion handler closes that form, so profiles are processed one after
				// another.
				ExForm form = new ExForm("メールの受信", delegate { rm.WorkerCancelAsync(); });
				rm.MainWorker.ProgressChanged += delegate (object sender, ProgressChangedEventArgs e)
				{
					form.label.Text = (string)e.UserState;
					// A negative percentage means progress is unknown and switches the bar to
					// marquee style.
					form.progressBar.Style = e.ProgressPercentage < 0 ? ProgressBarStyle.Marquee : ProgressBarStyle.Blocks;
					if (e.ProgressPercentage >= 0) form.progressBar.Value = e.ProgressPercentage;
				};
				rm.MainWorker.RunWorkerCompleted += delegate (object sender, RunWorkerCompletedEventArgs e)
				{
					//中止しても受信済みのメールは残す
					ArrayList mails = (e.Cancelled || e.Error != null) ? null : e.Result as ArrayList;
					if (mails != null)
					{
						mails.Sort();
						foreach (MailClass mail in mails) this.records.AddRange(RecordClass.GetRecords(mail));
					}

					if (e.Error != null || rm.Error != null)
						form.SetError(e.Error != null ? e.Error : rm.Error);
					else
						form.Close();
				};
				// The worker receives a delegate that returns, for each mail, the flag of the
				// first matching filter rule.
				rm.MainWorker.RunWorkerAsync(new ReceiveMail.WorkerDelegate(delegate (MailClass mail) { return FilterClass.GetFlag(this.filters, mail); }));
				form.ShowDialog(this);
			}

			// Records are appended profile by profile, so the whole list is sorted again before it
			// is written.
			this.records.Sort();
			RecordClass.WriteRecords(GetPath("record.txt"), this.records);
			while (ProfileClass.Worker.IsBusy) Application.DoEvents();
			// This is the same wait as in ProfileForm, since RunWorkerAsync throws while the
			// worker is busy. Passing the list writes the profiles as they stand after receiving.
			ProfileClass.Worker.RunWorkerAsync(this.profiles);
			ExcludeClass.WriteExcludes(GetPath("exclude.txt"), this.profiles);
			ShowError();
		}

		/// <summary>
		/// 「解析」：レコードから作者・ソフト・作品・データの木を作り、作者の一覧を作り直す
		/// </summary>
		public void Analyse()
		{
			RecordA prev_a = this.comboBox1.SelectedItem as RecordA;
			RecordB prev_b = GetSelected(this.dataGridView1) as RecordB;

			// Each level is built from the full record list. SetTotalDownlod and RemoveRecord run
			// only after all of rb's works have their data lists.
			this.authors = RecordA.GetRecordListA(this.records);
			foreach (RecordA ra in this.authors)
			{
				ra.RecordListB = ra.GetRecordListB(this.records);
				foreach (RecordB rb in ra.RecordListB)
				{
					rb.RecordListC = rb.GetRecordListC(this.records, this.config);
					foreach (RecordC rc in rb.RecordListC)
					{
						rc.RecordListD = rc.GetRecordListD(this.records);
					}
					rb.SetTotalDownlod();
					rb.RemoveRecord();
				}
				ra.GetTotal();
			}

			//前に選んでいた作者とソフトを選び直す
			this.comboBox1.Items.Clear();
			this.comboBox1.Items.AddRange(this.authors.ToArray());
			int index = 0;
			// Finds the previously chosen author by Equals; if there was none, or no match, the
			// first author is selected. Setting SelectedIndex raises
			// comboBox1_SelectedIndexChanged, which refills the grids and the graph.
			for (int i = 0; prev_a != null && i < this.authors.Count; i++)
			{
				if (this.authors[i].Equals(prev_a)) index = i;
			}
			if (this.authors.Count != 0)
			{
				this.comboBox1.SelectedIndex = index;
			}
			else
			{
				this.label1.Text = string.Empty;
				this.dataGridView1.Rows.Clear();
				this.dataGridView2.Rows.Clear();
				this.dataGridView3.Rows.Clear();
				this.graphControl1.SetDataList(new ArrayList());
			}

			foreach (DataGridViewRow row in this.dataGridView1.Rows)
			{
				// Column 0 holds the record but is hidden, and a hidden cell cannot become the
				// current cell, so column 1 of the matching row is used.
				if (prev_b != null && row.Cells[0].Value.Equals(prev_b)) this.dataGridView1.CurrentCell = row.Cells[1];
			}
		}

		/// <summary>
		/// 「保存」：作者・ソフト・作品・データの順に、見出しと全レコードを書き出す
		/// </summary>
		public int WriteAnalysis(string file)
		{
			try
			{
				StringBuilder text = new StringBuilder();
				text.AppendLine("# このファイルは「Vectorダウンロード数グラフ化アプリ」によって作成されました。解析結果が記載されています。");
				text.AppendLine("#");
				text.AppendLine();

				// Levels 0 to 3 are authors, software, works and data. Each non-empty level is
				// written as one block: a header from its first record, one line per record, then
				// a blank line.
				ArrayList[] levels = new ArrayList[] { this.authors, new ArrayList(), new ArrayList(), new ArrayList() };
				foreach (RecordA ra in this.authors)
				{
					levels[1].AddRange(ra.RecordListB);
					foreach (RecordB rb in ra.RecordListB)
					{
						levels[2].AddRange(rb.RecordListC);
						foreach (RecordC rc in rb.RecordListC) levels[3].AddRange(rc.RecordListD);
					}
				}

				foreach (ArrayList level in levels)
				{
					if (level.Count == 0) continue;
					text.Append(((AbstRecord)level[0]).GetHeaderText(true));
					foreach (AbstRecord record in level) text.Append(record.GetTextLine(true));
					text.AppendLine();
				}

				ExFile.WriteAllText(file, text.ToString(), Encoding.GetEncoding("Shift-JIS"));
				// Returns the number of data records: 2 software items with 3 works of 10 data
				// records each give 60. A result of -1 means the write failed.
				return levels[3].Count;
			}
			catch (Exception ex)
			{
				Program.Error = ex;
				return -1;
			}
		}

		/// <summary>
		/// Program.Error があれば表示して消す
		/// </summary>
		public void ShowError()
		{
			if (Program.Error == null) return;

			Exception ex = Program.Error;
			// The slot is cleared before the modal box is shown, so an error raised while the box
			// is open is kept for the next call.
			Program.Error = null;
			MessageBox.Show(this, ex.Message, Program.Title.PadRight(Program.MsgPad), MessageBoxButtons.OK, MessageBoxIcon.Error);
		}

		/// <summary>
		/// 表を作り直す：0列目にレコード、行のツールチップはレコードの GetToolTipText()
		/// </summary>
		private static void FillGrid(DataGridView grid, ArrayList list)
		{
			grid.Rows.Clear();
			foreach (object record in list)
			{
				object[] objects;
				string tip;
				// Items that are neither RecordB nor RecordC are cast to RecordD, so any other
				// type throws InvalidCastException. GetObjects must return values in the grid's
				// column order, with the record itself first.
				if (record is RecordB) { objects = ((RecordB)record).GetObjects(); tip = ((RecordB)record).GetToolTipText(); }
				else if (record is RecordC) { objects = ((RecordC)record).GetObjects(); tip = ((RecordC)record).GetToolTipText(); }
				else { objects = ((RecordD)record).GetObjects(); tip = ((RecordD)record).GetToolTipText(); }

				DataGridViewRow row = grid.Rows[grid.Rows.Add(objects)];
				// Every cell of the row gets the same tooltip text.
				foreach (DataGridViewCell cell in row.Cells) cell.ToolTipText = tip;
			}
			grid.AutoResizeColumns();
		}

		private static object GetSelected(DataGridView grid)
		{
			// MultiSelect is off and rows are selected whole, so at most one row is selected; its
			// hidden column 0 holds the record.
			return grid.SelectedRows.Count == 0 ? null : grid.SelectedRows[0].Cells[0].Value;
		}

		#endregion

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

		/// <summary>
		/// 表の列を作る（0列目はレコード本体で非表示）
		/// </summary>
		private static void AddColumns(DataGridView grid, params string[] headers)
		{
			// The hidden "Record" column at index 0 is what FillGrid fills and what GetSelected
			// and CellEndEdit read back as the row's object.
			DataGridViewTextBoxColumn record = new DataGridViewTextBoxColumn();
			record.Name = "Record";
			record.Visible = false;
			grid.Columns.Add(record);

			foreach (string header in headers)
			{
				DataGridViewTextBoxColumn column = new DataGridViewTextBoxColumn();
				column.Name = header;
				column.HeaderText = header;
				column.ReadOnly = true;
				// Sorting is disabled so rows stay in the order of the list they came from.
				column.SortMode = DataGridViewColumnSortMode.NotSortable;
				grid.Columns.Add(column);
			}
		}

		/// <summary>
		/// 表の共通の設定
		/// </summary>
		private static void SetGrid(DataGridView grid, string name)
		{
			grid.Name = name;
			grid.Dock = DockStyle.Fill;
			grid.AllowUserToAddRows = false;
			grid.AllowUserToDeleteRows = false;
			grid.RowHeadersVisible = false;
			grid.MultiSelect = false;
			grid.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
			// Columns size to their content; FillGrid also calls AutoResizeColumns after each
			// refill.
			grid.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.AllCells;
			grid.ShowCellToolTips = true;
		}

		/// <summary>
		/// Initialize the component
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new Container();
			this.splitContainer1 = new SplitContainer();
			this.splitContainer2 = new SplitContainer();
			this.splitContainer3 = new SplitContainer();
			this.splitContainer4 = new SplitContainer();
			this.comboBox1 = new ExComboBox();
			this.button1 = new Button();
			this.button2 = new Button();
			this.ch_mail = new CheckBox();
			this.ch_analyse = new CheckBox();
			this.ch_save = new CheckBox();
			this.ch_peek = new CheckBox();
			this.label1 = new ExLabel();
			this.dataGridView1 = new DataGridView();
			this.dataGridView2 = new DataGridView();
			this.dataGridView3 = new DataGridView();
			this.graphControl1 = new GraphControl();
			this.splitContainer4.Panel1.SuspendLayout();
			this.splitContainer4.Panel2.SuspendLayout();
			this.splitContainer4.SuspendLayout();
			this.splitContainer1.Panel1.SuspendLayout();
			this.splitContainer1.Panel2.SuspendLayout();
			this.splitContainer1.SuspendLayout();
			this.splitContainer3.Panel1.SuspendLayout();
			this.splitContainer3.Panel2.SuspendLayout();
			this.splitContainer3.SuspendLayout();
			this.splitContainer2.Panel1.SuspendLayout();
			this.splitContainer2.Panel2.SuspendLayout();
			this.splitContainer2.SuspendLayout();
			((ISupportInitialize)this.dataGridView1).BeginInit();
			((ISupportInitialize)this.dataGridView2).BeginInit();
			((ISupportInitialize)this.dataGridView3).BeginInit();
			this.SuspendLayout();

			//
			//comboBox1 : 作者
			//
			this.comboBox1.DropDownStyle = ComboBoxStyle.DropDownList;
			this.comboBox1.Location = new Point(3, 4);
			this.comboBox1.Name = "comboBox1";
			this.comboBox1.Size = new Size(200, 20);
			this.comboBox1.TabIndex = 0;

			//
			//button1 : 更新
			//
			this.button1.Location = new Point(209, 3);
			this.button1.Name = "button1";
			this.button1.Size = new Size(75, 22);
			this.button1.TabIndex = 1;
			this.button1.Text = "更新";
			this.button1.UseVisualStyleBackColor = true;

			//
			//button2 : メール設定
			//
			this.button2.Location = new Point(290, 3);
			this.button2.Name = "button2";
			this.button2.Size = new Size(85, 22);
			this.button2.TabIndex = 2;
			this.button2.Text = "メール設定";
			this.button2.UseVisualStyleBackColor = true;

			//
			//ch_mail / ch_analyse / ch_save / ch_peek
			//
			this.ch_mail.AutoSize = true;
			this.ch_mail.Location = new Point(385, 6);
			this.ch_mail.Name = "ch_mail";
			this.ch_mail.TabIndex = 3;
			this.ch_mail.Text = "メール受信";
			this.ch_analyse.AutoSize = true;
			this.ch_analyse.Location = new Point(475, 6);
			this.ch_analyse.Name = "ch_analyse";
			this.ch_analyse.TabIndex = 4;
			this.ch_analyse.Text = "解析";
			this.ch_save.AutoSize = true;
			this.ch_save.Location = new Point(530, 6);
			this.ch_save.Name = "ch_save";
			this.ch_save.TabIndex = 5;
			this.ch_save.Text = "保存";
			this.ch_peek.AutoSize = true;
			this.ch_peek.Location = new Point(585, 6);
			this.ch_peek.Name = "ch_peek";
			this.ch_peek.TabIndex = 6;
			this.ch_peek.Text = "既読にしない";

			//
			//label1 : 作者の合計
			//
			this.label1.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			this.label1.Location = new Point(690, 8);
			this.label1.Name = "label1";
			this.label1.Size = new Size(290, 12);
			this.label1.TabIndex = 7;

			//
			//dataGridView1 : ソフト (RecordB)
			//
			SetGrid(this.dataGridView1, "dataGridView1");
			AddColumns(this.dataGridView1, "ID", "Title");

			//
			//dataGridView2 : 作品 (RecordC)、Group列は編集できる
			//
			SetGrid(this.dataGridView2, "dataGridView2");
			AddColumns(this.dataGridView2, "Group", "ID", "Title", "Start", "End", "Download");
			this.dataGridView2.Columns["Group"].ReadOnly = false;

			//
			//dataGridView3 : データ (RecordD)
			//
			SetGrid(this.dataGridView3, "dataGridView3");
			AddColumns(this.dataGridView3, "Group", "ID", "Date", "Type", "Title", "Download", "Subtotal", "Total", "Rate", "Rate2");
			this.dataGridView2.Columns["Start"].DefaultCellStyle.Format = "d";
			this.dataGridView2.Columns["End"].DefaultCellStyle.Format = "d";
			this.dataGridView3.Columns["Date"].DefaultCellStyle.Format = "d";
			this.dataGridView3.Columns["Rate"].DefaultCellStyle.Format = "#,0.00";
			this.dataGridView3.Columns["Rate2"].DefaultCellStyle.Format = "#,0.00";
			this.comboBox1.SelectedIndexChanged += new EventHandler(this.comboBox1_SelectedIndexChanged);
			this.button1.Click += new EventHandler(this.button1_Click);
			this.button2.Click += new EventHandler(this.button2_Click);
			this.dataGridView1.SelectionChanged += new EventHandler(this.dataGridView1_SelectionChanged);
			this.dataGridView2.SelectionChanged += new EventHandler(this.dataGridView2_SelectionChanged);
			this.dataGridView2.CellEndEdit += new DataGridViewCellEventHandler(this.dataGridView2_CellEndEdit);

			//
			//graphControl1 : グラフ
			//
			this.graphControl1.Dock = DockStyle.Fill;
			this.graphControl1.Name = "graphControl1";
			this.graphControl1.ConfigChanged += new EventHandler(this.graphControl1_ConfigChanged);

			//
			//splitContainer2 : 左にデータ、右にグラフ
			//
			this.splitContainer2.Dock = DockStyle.Fill;
			this.splitContainer2.Name = "splitContainer2";
			this.splitContainer2.Orientation = Orientation.Vertical;
			this.splitContainer2.Panel1.Controls.Add(this.dataGridView3);
			this.splitContainer2.Panel2.Controls.Add(this.graphControl1);
			this.splitContainer2.TabIndex = 0;

			//
			//splitContainer3 : 上に作品、下に splitContainer2
			//
			this.splitContainer3.Dock = DockStyle.Fill;
			this.splitContainer3.Name = "splitContainer3";
			this.splitContainer3.Orientation = Orientation.Horizontal;
			this.splitContainer3.Panel1.Controls.Add(this.dataGridView2);
			this.splitContainer3.Panel2.Controls.Add(this.splitContainer2);
			this.splitContainer3.TabIndex = 0;

			//
			//splitContainer1 : 左にソフト、右に splitContainer3
			//
			this.splitContainer1.Dock = DockStyle.Fill;
			this.splitContainer1.Name = "splitContainer1";
			this.splitContainer1.Orientation = Orientation.Vertical;
			this.splitContainer1.Panel1.Controls.Add(this.dataGridView1);
			this.splitContainer1.Panel2.Controls.Add(this.splitContainer3);
			this.splitContainer1.TabIndex = 0;

			//
			//splitContainer4 : 上にツール行（固定）、下に splitContainer1
			//
			this.splitContainer4.Dock = DockStyle.Fill;
			this.splitContainer4.FixedPanel = FixedPanel.Panel1;
			this.splitContainer4.Name = "splitContainer4";
			this.splitContainer4.Orientation = Orientation.Horizontal;
			this.splitContainer4.Panel1.Controls.Add(this.comboBox1);
			this.splitContainer4.Panel1.Controls.Add(this.button1);
			this.splitContainer4.Panel1.Controls.Add(this.button2);
			this.splitContainer4.Panel1.Controls.Add(this.ch_mail);
			this.splitContainer4.Panel1.Controls.Add(this.ch_analyse);
			this.splitContainer4.Panel1.Controls.Add(this.ch_save);
			this.splitContainer4.Panel1.Controls.Add(this.ch_peek);
			this.splitContainer4.Panel1.Controls.Add(this.label1);
			this.splitContainer4.Panel2.Controls.Add(this.splitContainer1);
			this.splitContainer4.TabIndex = 0;

			//
			//MainForm
			//
			this.AutoScaleDimensions = new SizeF(6.0f, 12.0f);
			this.AutoScaleMode = AutoScaleMode.Font;
			this.ClientSize = new Size(984, 462);
			this.Controls.Add(this.splitContainer4);
			this.Name = "MainForm";
			this.Text = "Vectorダウンロード数グラフ化アプリ";
			this.Load += new EventHandler(this.MainForm_Load);
			this.FormClosing += new FormClosingEventHandler(this.MainForm_FormClosing);

			this.splitContainer4.Panel1.ResumeLayout(false);
			this.splitContainer4.Panel1.PerformLayout();
			this.splitContainer4.Panel2.ResumeLayout(false);
			this.splitContainer4.ResumeLayout(false);
			this.splitContainer1.Panel1.ResumeLayout(false);
			this.splitContainer1.Panel2.ResumeLayout(false);
			this.splitContainer1.ResumeLayout(false);
			this.splitContainer3.Panel1.ResumeLayout(false);
			this.splitContainer3.Panel2.ResumeLayout(false);
			this.splitContainer3.ResumeLayout(false);
			this.splitContainer2.Panel1.ResumeLayout(false);
			this.splitContainer2.Panel2.ResumeLayout(false);
			this.splitContainer2.ResumeLayout(false);
			((ISupportInitialize)this.dataGridView1).EndInit();
			((ISupportInitialize)this.dataGridView2).EndInit();
			((ISupportInitialize)this.dataGridView3).EndInit();
			this.ResumeLayout(false);
		}

		#endregion
	}
}
