/*
 * Checks the graph built for software SF1 from four records in two groups, together with a ranking
 * file. It covers the order, type, length and last value of each series, the tooltip shown for a
 * point, and whether hidden series and colours survive a restart through config.txt. The
 * constructor writes the ranking file before each test and Dispose deletes it.
 */
using System;
using System.Collections;
using System.IO;
using System.Linq;
using Utilities.GraphForm;
using Xunit;

namespace Vectorダウンロード数グラフ化アプリ.Tests
{
	/// <summary>
	/// グラフの系列、表示の切り替え、マウスの位置の点
	/// </summary>
	public class GraphTests : IDisposable
	{
		private readonly string ranking = Path.Combine(MainForm.GetPath("ranking"), "SF1.txt");

		public GraphTests()
		{
			// The arguments after the records pair each library number with its group: L1 goes in
			// G1 and L2 in G2.
			ViewTests.Prepare(new ArrayList { BuildTests.Rec("L1", "2026/12/01", 100), BuildTests.Rec("L2", "2026/12/02", 10), BuildTests.Rec("L1", "2026/12/03", 130), BuildTests.Rec("L2", "2026/12/04", 25) }, "L1", "G1", "L2", "G2");
			Directory.CreateDirectory(Path.GetDirectoryName(ranking));
			// 総数のない行は読み飛ばす
			File.WriteAllText(ranking, "2026/12/01,300,1000" + Environment.NewLine + "2026/12/02,200," + Environment.NewLine + "2026/12/04,100,1000" + Environment.NewLine);
		}

		public void Dispose()
		{
			File.Delete(ranking);
		}

		[Fact]
		public void SoftwareShowsTotalGroupsItemsAndRanking()
		{
			MainForm form = ViewTests.Start(false, false);
			ArrayList list = form.graphControl1.DataList;

			// Types 2, 3, 4 and 1 are the total, the groups, the items and the ranking. The total
			// has one point per record date, and each other series has two.
			Assert.Equal(new[] { 2, 3, 3, 4, 4, 1 }, list.Cast<DataClass>().Select(d => d.Type).ToArray());
			Assert.Equal(new[] { "Total", "Group [G1]", "Group [G2]", "L1", "L2", "Ranking" }, list.Cast<DataClass>().Select(d => d.CheckBox.Text).ToArray());
			Assert.Equal(new[] { 4, 2, 2, 2, 2, 2 }, list.Cast<DataClass>().Select(d => d.DataList.Count).ToArray());
			// The last total is 130+25=155, the latest count of each item.
			Assert.Equal(new[] { 155, 130, 25, 130, 25, 900 }, list.Cast<DataClass>().Select(d => d.GetValue(d.DataList.Count - 1)).ToArray());
			Assert.Equal(6, list.Cast<DataClass>().Select(d => d.CheckBox.ForeColor).Distinct().Count());

			// 最新の合計の点にマウスを乗せると、系列の見出しと点の文字列
			DataClass total = (DataClass)list[0];
			string text = form.graphControl1.GetToolTipText(form.graphControl1.GetPoint(total, 3));
			Assert.StartsWith("Total: 155", text);
			Assert.Contains("<ライブラリ作品番号:L2>", text);
			// Ranking point 1 is the file's third line, because the second line has no total and
			// is skipped.
			Assert.Contains("100/1,000", form.graphControl1.GetToolTipText(form.graphControl1.GetPoint((DataClass)list[5], 1)));

			// 全部隠すと何も描かず、点もない
			foreach (DataClass data in list) data.CheckBox.Checked = false;
			form.graphControl1.Refresh();
			// Once every series is hidden and redrawn, the point has no tooltip, because points
			// exist only for drawn series.
			Assert.Null(form.graphControl1.GetToolTipText(form.graphControl1.GetPoint(total, 3)));
			form.Close();
		}

		[Fact]
		public void HiddenSeriesAndColoursStayAfterRestart()
		{
			MainForm form = ViewTests.Start(false, false);
			int[] colors = form.graphControl1.DataList.Cast<DataClass>().Select(d => d.CheckBox.ForeColor.ToArgb()).ToArray();
			form.Close();

			form = ViewTests.Start(false, false);
			Assert.Equal(colors, form.graphControl1.DataList.Cast<DataClass>().Select(d => d.CheckBox.ForeColor.ToArgb()).ToArray());
			((DataClass)form.graphControl1.DataList[2]).CheckBox.Checked = false;
			form.Close();

			Assert.False(ConfigClass.ReadConfig(MainForm.GetPath("config.txt")).GetConfigData("SF1 Group [G2]").Visible);
			form = ViewTests.Start(false, false);
			Assert.Equal(new[] { true, true, false, true, true, true }, form.graphControl1.DataList.Cast<DataClass>().Select(d => d.CheckBox.Checked).ToArray());
			form.Close();
		}
	}
}
