/*
 * Shared helpers and window tests for MainForm. Prepare clears the data files in the startup
 * folder, then writes record.txt and config.txt. Start resets the settings, closes leftover
 * windows, opens MainForm and pumps messages until its startup update ends; meanwhile a timer
 * records and closes any error ExForm. WaitFor pumps the message loop with a time limit, and
 * ReceiveTests uses these helpers too. The tests check the totals and rates shown, that an edited
 * group is saved and analysed again, and the layout of analysis.txt.
 */
using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using Xunit;

namespace Vectorダウンロード数グラフ化アプリ.Tests
{
	/// <summary>
	/// 起動時の読み込み、解析、グループの編集、analysis.txt
	/// </summary>
	public class ViewTests
	{
		/// <summary>
		/// 起動フォルダのデータを消し、record.txt と config.txt を置く
		/// </summary>
		internal static void Prepare(ArrayList records, params string[] groups)
		{
			// analysis.txt is deleted too, so the save test reads only what this run writes.
			foreach (string file in new[] { "record.txt", "config.txt", "profile.txt", "exclude.txt", "analysis.txt" })
				File.Delete(MainForm.GetPath(file));
			// With null records no record.txt exists, as the receive tests need.
			if (records != null) RecordClass.WriteRecords(MainForm.GetPath("record.txt"), records);

			ConfigClass config = new ConfigClass();
			// groups holds pairs of item ID and group name; an odd count throws
			// IndexOutOfRangeException.
			for (int i = 0; i < groups.Length; i += 2) config.SetGroupData(groups[i], groups[i + 1]);
			ConfigClass.WriteConfig(MainForm.GetPath("config.txt"), config);
		}

		/// <summary>
		/// ウィンドウを開き、起動時の「更新」が終わるまで待つ
		/// </summary>
		internal static string ExFormText;

		internal static MainForm Start(bool mail, bool save)
		{
			// Settings are reset so a flag set by an earlier test cannot leak; mail, analyse and
			// save choose what the startup update does.
			Properties.Settings.Default.Reset();
			Properties.Settings.Default.IsUpgrade = true;
			Properties.Settings.Default.ch_mail = mail;
			Properties.Settings.Default.ch_analyse = true;
			Properties.Settings.Default.ch_save = save;
			// 前のテストが失敗して開いたままのウィンドウを閉じる
			foreach (Form open in Application.OpenForms.Cast<Form>().ToArray()) open.Close();
			// 前のテストの profile.txt の書き込みが終わってから開く（テストの順は xunit が決める）
			WaitFor(() => !Utilities.Mail.ProfileClass.Worker.IsBusy);
			MainForm form = new MainForm();

			// 受信の誤りで ExForm が開いたままにならないよう、閉じて誤りを残す
			ExFormText = null;
			// A Windows Forms timer fires on the UI thread, so it only ticks while WaitFor is
			// pumping messages.
			Timer timer = new Timer { Interval = 200 };
			timer.Tick += delegate
			{
				Utilities.ExForm ex = Utilities.ExForm.Instance as Utilities.ExForm;
				// Only an ExForm whose button reads "閉じる" is closed; a null ExFormText after Start
				// means none appeared.
				if (ex != null && ex.button.Text == "閉じる") { ExFormText = ex.label.Text; ex.Close(); }
			};
			timer.Start();
			// The timer dies with the form, so it cannot close error windows that belong to later
			// tests.
			form.FormClosed += delegate { timer.Dispose(); };

			form.Show();
			// The startup update runs on ProfileClass.Worker, so Start returns only once that
			// worker is idle.
			WaitFor(() => !Utilities.Mail.ProfileClass.Worker.IsBusy);
			return form;
		}

		internal static void WaitFor(Func<bool> done)
		{
			// The limit is 60 seconds; the final Assert fails the test if the condition still does
			// not hold.
			DateTime end = DateTime.Now.AddSeconds(60);
			while (!done() && DateTime.Now < end)
			{
				// DoEvents lets the form handle its events and background-completion callbacks
				// while the loop waits.
				Application.DoEvents();
				System.Threading.Thread.Sleep(10);
			}
			Assert.True(done());
		}

		internal static object[] Column(DataGridView grid, string name)
		{
			return grid.Rows.Cast<DataGridViewRow>().Select(row => row.Cells[name].Value).ToArray();
		}

		private static ArrayList TwoItems()
		{
			// L1 goes from 100 to 130 and L2 from 10 to 25, on alternating dates from 12/01 to
			// 12/04.
			return new ArrayList { BuildTests.Rec("L1", "2026/12/01", 100), BuildTests.Rec("L2", "2026/12/02", 10), BuildTests.Rec("L1", "2026/12/03", 130), BuildTests.Rec("L2", "2026/12/04", 25) };
		}

		[Fact]
		public void StartAnalysesRecordsIntoTotalsSubtotalsAndRates()
		{
			ArrayList records = TwoItems();
			// A single record for a second author, with 7 downloads, is inserted first; the combo
			// box still lists "作者" before it.
			RecordClass other = new RecordClass(string.Join("\t", "別の作者", "B9", "2026/11/01", "2026/11/01", "M1", "SF9", "", "7", "2", "他", "g.zip", "概要", "http://example/SF9.html"));
			records.Insert(0, other);
			Prepare(records, "L1", "G1", "L2", "G2");
			MainForm form = Start(false, false);

			Assert.Equal(new object[] { "作者 (A123)", "別の作者 (B9)" }, form.comboBox1.Items.Cast<object>().Select(o => o.ToString()).ToArray());
			// The latest counts are 130 + 25 = 155, from 12/01 to 12/04 is 3 days, and 155 / 3 =
			// 51.67.
			Assert.Equal("Download: 155   Days: 3   Rate: 51.67", form.label1.Text);
			Assert.Equal(new object[] { "SF1" }, Column(form.dataGridView1, "ID"));
			Assert.Equal(new object[] { "G1", "G2" }, Column(form.dataGridView2, "Group"));
			Assert.Equal(new object[] { 130, 25 }, Column(form.dataGridView2, "Download"));
			// Subtotal is the running total of the row's group: G1 holds 100 then 130, G2 holds 10
			// then 25.
			Assert.Equal(new object[] { 100, 10, 130, 25 }, Column(form.dataGridView3, "Subtotal"));
			// Total sums the latest count of every item: 100, 100+10, 130+10, 130+25.
			Assert.Equal(new object[] { 100, 110, 140, 155 }, Column(form.dataGridView3, "Total"));
			// L1 gains 30 over 2 days for 15, and L2 gains 15 over 2 days for 7.5; each item's
			// first row shows its own count.
			Assert.Equal(new object[] { 100.0, 10.0, 15.0, 7.5 }, Column(form.dataGridView3, "Rate"));
			Assert.StartsWith("<ライブラリ作品番号:L1>", form.dataGridView3.Rows[0].Cells["Title"].ToolTipText);

			// 作品を選ぶとその作品のデータ、別の作者を選ぶとその作者の合計
			form.dataGridView2.CurrentCell = form.dataGridView2.Rows[1].Cells["ID"];
			Assert.Equal(new object[] { "L2", "L2" }, Column(form.dataGridView3, "ID"));
			// 下へのホイール（64 ビットの Windows では WParam の上位がゼロ）で次の作者
			form.comboBox1.NotOnCursorDisabled = false;
			// 0x020A is WM_MOUSEWHEEL; the high word 0xFF88 is -120, one notch down, and the upper
			// 32 bits stay zero.
			object[] wheel = { Message.Create(form.comboBox1.Handle, 0x020A, new IntPtr(0xFF880000L), IntPtr.Zero) };
			// WndProc is protected, so reflection feeds the message straight to the combo box.
			typeof(Control).GetMethod("WndProc", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form.comboBox1, wheel);
			Assert.Equal(1, form.comboBox1.SelectedIndex);
			form.comboBox1.SelectedIndex = 1;
			// The other author has one record, so Days is 0 and Rate equals its 7 downloads.
			Assert.Equal("Download: 7   Days: 0   Rate: 7.00", form.label1.Text);
			form.Close();
		}

		[Fact]
		public void EditedGroupIsStoredAndAnalysedAgain()
		{
			Prepare(TwoItems(), "L1", "G1", "L2", "G2");
			MainForm form = Start(false, false);

			DataGridViewCell cell = form.dataGridView2.Rows[1].Cells["Group"];
			form.dataGridView2.CurrentCell = cell;
			// BeginEdit returns false when the cell cannot be edited, so this fails early instead
			// of at the value check.
			Assert.True(form.dataGridView2.BeginEdit(true));
			form.dataGridView2.EditingControl.Text = "G1";
			form.dataGridView2.EndEdit();
			// The wait ends only when the cell shows G1 and the third grid is rebuilt with all
			// four rows.
			WaitFor(() => "G1".Equals(form.dataGridView2.Rows[1].Cells["Group"].Value) && form.dataGridView3.Rows.Count == 4);

			// With both items in G1, Subtotal now runs across both and matches the former Total.
			Assert.Equal(new object[] { 100, 110, 140, 155 }, Column(form.dataGridView3, "Subtotal"));
			Assert.Equal("G1", ConfigClass.ReadConfig(MainForm.GetPath("config.txt")).GetGroupData("L2"));
			form.Close();
		}

		[Fact]
		public void SaveWritesEveryLevelWithItsHeaderColumns()
		{
			Prepare(TwoItems(), "L1", "G1", "L2", "G2");
			MainForm form = Start(false, true);
			form.Close();

			// The file is Shift-JIS; the first three lines are skipped, and blank lines separate
			// the sections.
			string[] lines = File.ReadAllLines(MainForm.GetPath("analysis.txt"), Encoding.GetEncoding("Shift-JIS"));
			string[][] sections = string.Join("\n", lines.Skip(3)).Trim().Split(new[] { "\n\n" }, StringSplitOptions.RemoveEmptyEntries).Select(s => s.Split('\n')).ToArray();
			Assert.Equal(new[] { "ID\tUser", "ID\tTitle", "Group\tID\tTitle\tStart\tEnd\tDownload", "UserID\tUser\tGroup\tID\tDate\tType\tTitle\tFile\tFlag\tDownload\tSubtotal\tTotal\tRate\tOutline\tURL" }, sections.Select(s => s[0]).ToArray());
			Assert.Equal(new[] { 2, 2, 3, 5 }, sections.Select(s => s.Length).ToArray());
			foreach (string[] section in sections)
				Assert.All(section, line => Assert.Equal(section[0].Split('\t').Length, line.Split('\t').Length));
			Assert.Equal("A123\t作者", sections[0][1]);
			Assert.Equal("G2\tL2\tソフトL2\t-\t-\t25", sections[2][2]);
			// The L1 row dated 12/03 shows Download 130, Subtotal 130 in G1, Total 140 and Rate
			// 15, as in the grid.
			Assert.Equal("A123\t作者\tG1\tL1\t2026/12/03\tリクエスト\tソフトL1\tf.zip\t\t130\t130\t140\t15\t概要\thttp://example/SF1.html", sections[3][2]);
		}
	}
}
