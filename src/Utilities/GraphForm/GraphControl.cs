/*
 * Draws the visible series as a line chart on a PictureBox, with one legend checkbox per series
 * above it. SetDataList takes the series and wires up their checkboxes. SetRange then caches the
 * shared date range and the left-axis maximum, taken from the checked, non-empty series. Both the
 * Paint handler and the tooltip lookup map points through GetPoint using those cached values.
 * Toggling a checkbox stores its state in the ConfigData, raises ConfigChanged, recomputes the
 * range and repaints.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;

namespace Utilities.GraphForm
{
	/// <summary>
	/// グラフ：上に系列の凡例（チェックボックス）、下に折れ線。
	/// 種別 2～4 は左の軸（0～最大値）、種別 1（ランキング、0～1000）は右の軸で描く
	/// </summary>
	public class GraphControl : UserControl
	{
		/// <summary>
		/// 表示する系列（DataClass）
		/// </summary>
		public ArrayList DataList = new ArrayList();

		/// <summary>
		/// 系列の表示を切り替えた時（設定を保存する）
		/// </summary>
		public event EventHandler ConfigChanged;

		private System.ComponentModel.IContainer components;
		private FlowLayoutPanel legend;
		private PictureBox canvas;
		private ToolTip toolTip;

		/// <summary>
		/// 描画範囲の余白
		/// </summary>
		private const int left = 50, right = 40, top = 10, bottom = 20;

		public GraphControl()
		{
			InitializeComponent();
		}

		/// <summary>
		/// 系列を渡す：凡例を作り直して再描画する
		/// </summary>
		public void SetDataList(ArrayList list)
		{
			// The previous series' checkboxes are disposed before the panel is cleared. The new
			// checkboxes are then added in list order, which becomes the legend order.
			foreach (Control control in this.legend.Controls) control.Dispose();
			this.legend.Controls.Clear();

			DataList = list;
			foreach (DataClass data in DataList)
			{
				data.CheckBox.Text = data.ToString();
				data.CheckBox.CheckedChanged += new EventHandler(CheckBox_CheckedChanged);
				this.legend.Controls.Add(data.CheckBox);
			}
			SetRange();
			this.canvas.Invalidate();
		}

		private void CheckBox_CheckedChanged(object sender, EventArgs e)
		{
			// Each checkbox's Tag must hold a ConfigData; any other value makes this cast throw
			// InvalidCastException.
			CheckBox box = (CheckBox)sender;
			((Vectorダウンロード数グラフ化アプリ.ConfigData)box.Tag).Visible = box.Checked;

			if (ConfigChanged != null) ConfigChanged(this, e);
			SetRange();
			this.canvas.Invalidate();
		}

		#region 座標

		/// <summary>
		/// 表示中の系列、日付の範囲、左の軸の最大値
		/// </summary>
		private ArrayList visible = new ArrayList();
		private DateTime minDate, maxDate;
		private int maxValue;

		/// <summary>
		/// 表示中の系列から、日付の範囲と左の軸の最大値を求める
		/// </summary>
		private void SetRange()
		{
			ArrayList list = new ArrayList();
			minDate = DateTime.MaxValue;
			maxDate = DateTime.MinValue;
			maxValue = 0;
			foreach (DataClass data in DataList)
			{
				if (!data.CheckBox.Checked || data.DataList.Count == 0) continue;
				list.Add(data);
				for (int i = 0; i < data.DataList.Count; i++)
				{
					DateTime date = data.GetDateTime(i);
					if (date < minDate) minDate = date;
					if (date > maxDate) maxDate = date;
					// Ranking series (type 1) are kept out of maxValue because they are drawn
					// against the fixed 0 to 1000 right axis.
					if (data.Type != 1) maxValue = Math.Max(maxValue, data.GetValue(i));
				}
			}
			// Guards the division in GetPoint: when there are no visible values, or all of them
			// are zero, the axis tops out at 1 instead of dividing by zero.
			if (maxValue == 0) maxValue = 1;
			if (list.Count == 0) minDate = maxDate = DateTime.Today;
			// A single date, or no visible series (both dates set to today), would give a zero
			// time span. Adding a day avoids that and puts such points at the left edge.
			if (maxDate <= minDate) maxDate = minDate.AddDays(1);
			visible = list;
		}

		/// <summary>
		/// 系列の index 番目の点の位置
		/// </summary>
		public Point GetPoint(DataClass data, int index)
		{
			Rectangle area = GetArea();
			// Example: a 390x230 canvas gives the area (50, 10, 300, 200). A point halfway through
			// the date range with half of maxValue lands at x = 50 + 150 = 200 and y = 210 - 100 =
			// 110. A ranking value of 250 gives y = 210 - 50 = 160.
			double x = (data.GetDateTime(index) - minDate).TotalSeconds / (maxDate - minDate).TotalSeconds;
			double y = (double)data.GetValue(index) / (data.Type == 1 ? 1000 : maxValue);
			return new Point(area.Left + (int)(x * area.Width), area.Bottom - (int)(y * area.Height));
		}

		private Rectangle GetArea()
		{
			// Math.Max keeps the width and height at least 1 when the canvas is smaller than its
			// margins.
			return new Rectangle(left, top, Math.Max(1, this.canvas.Width - left - right), Math.Max(1, this.canvas.Height - top - bottom));
		}

		/// <summary>
		/// マウスの位置にある点の文字列（見出しは系列の GetTitle()）、なければ null
		/// </summary>
		public string GetToolTipText(Point location)
		{
			foreach (DataClass data in visible)
			{
				for (int i = 0; i < data.DataList.Count; i++)
				{
					Point p = GetPoint(data, i);
					// A hit is any point within 4 pixels on both axes, a 9x9 box. Series are
					// searched in visible order and the first hit wins.
					if (Math.Abs(p.X - location.X) <= 4 && Math.Abs(p.Y - location.Y) <= 4)
						return data.GetTitle() + "\r\n\r\n" + data.GetPlotClass(i).Text;
				}
			}
			return null;
		}

		#endregion

		#region イベント

		private void canvas_Paint(object sender, PaintEventArgs e)
		{
			Graphics g = e.Graphics;
			ArrayList list = visible;
			Rectangle area = GetArea();
			bool ranking = false;

			foreach (DataClass data in list)
			{
				ranking |= data.Type == 1;
				Point[] points = new Point[data.DataList.Count];
				for (int i = 0; i < points.Length; i++) points[i] = GetPoint(data, i);

				using (Pen pen = new Pen(data.CheckBox.ForeColor))
				using (Brush brush = new SolidBrush(data.CheckBox.ForeColor))
				{
					// DrawLines needs at least two points, so a series with one point gets only
					// its 5x5 marker centred on that point.
					if (points.Length > 1) g.DrawLines(pen, points);
					foreach (Point p in points) g.FillRectangle(brush, p.X - 2, p.Y - 2, 5, 5);
				}
			}

			//軸と目盛り
			g.DrawLine(Pens.Gray, area.Left, area.Top, area.Left, area.Bottom);
			g.DrawLine(Pens.Gray, area.Left, area.Bottom, area.Right, area.Bottom);
			// The axes are always drawn; the value and date labels are drawn only when at least
			// one series is visible.
			if (list.Count == 0) return;

			StringFormat far = new StringFormat();
			far.Alignment = StringAlignment.Far;
			g.DrawString(maxValue.ToString("#,0"), this.Font, Brushes.Black, new RectangleF(0, area.Top, left - 2, 14), far);
			g.DrawString("0", this.Font, Brushes.Black, new RectangleF(0, area.Bottom - 12, left - 2, 14), far);
			g.DrawString(minDate.ToString("yyyy/MM/dd"), this.Font, Brushes.Black, area.Left, area.Bottom + 2);
			g.DrawString(maxDate.ToString("yyyy/MM/dd"), this.Font, Brushes.Black, new RectangleF(area.Left, area.Bottom + 2, area.Width, 14), far);
			if (ranking)
			{
				g.DrawLine(Pens.Gray, area.Right, area.Top, area.Right, area.Bottom);
				g.DrawString("1000", this.Font, Brushes.Black, area.Right + 2, area.Top);
				g.DrawString("0", this.Font, Brushes.Black, area.Right + 2, area.Bottom - 12);
			}
		}

		private void canvas_MouseMove(object sender, MouseEventArgs e)
		{
			string text = GetToolTipText(e.Location);
			// Show is called only when the text differs from the tooltip already set, so moving
			// the mouse within the same point does not re-show it.
			if (text == null)
				this.toolTip.Hide(this.canvas);
			else if (!text.Equals(this.toolTip.GetToolTip(this.canvas)))
				this.toolTip.Show(text, this.canvas, e.X + 12, e.Y + 12);
		}

		#endregion

		/// <summary>
		/// オブジェクトが破棄される時
		/// </summary>
		protected override void Dispose(Boolean disposing)
		{
			if (disposing && (components != null)) {
				components.Dispose();
			}

			base.Dispose(disposing);
		}

		/// <summary>
		/// Initialize the component
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.legend = new FlowLayoutPanel();
			this.canvas = new PictureBox();
			this.toolTip = new ToolTip(this.components);
			this.SuspendLayout();

			//
			//legend
			//
			this.legend.AutoSize = true;
			this.legend.Dock = DockStyle.Top;
			this.legend.Name = "legend";

			//
			//canvas
			//
			this.canvas.BackColor = Color.White;
			this.canvas.Dock = DockStyle.Fill;
			this.canvas.Name = "canvas";
			this.canvas.Paint += new PaintEventHandler(this.canvas_Paint);
			this.canvas.MouseMove += new MouseEventHandler(this.canvas_MouseMove);
			this.canvas.Resize += delegate { this.canvas.Invalidate(); };

			//
			//GraphControl
			//
			this.Controls.Add(this.canvas);
			this.Controls.Add(this.legend);
			this.Name = "GraphControl";
			this.Size = new Size(300, 200);

			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}
}
