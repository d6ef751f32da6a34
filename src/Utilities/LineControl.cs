/*
 * A transparent control that draws LineNumber evenly spaced parallel lines in ForeColor with the
 * chosen DashStyle, either across or down depending on Orientation. The lines split the height, or
 * the width, into LineNumber+1 equal gaps and span the other axis between the margins.
 * ResizeRedraw repaints the control on every resize, so the spacing follows its size.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using System.Drawing.Drawing2D;

namespace Utilities
{
	public class LineControl : UserControl
	{
		/// <summary>
		/// 線の数
		/// </summary>
		private int number = 1;
		/// <summary>
		/// Count of lines drawn; zero or a negative value draws none, because OnPaint loops while i
		/// &lt; number.
		/// </summary>
		public int LineNumber {
			get {
				return number;
			}
			set {
				number = value;
			}
		}
		
		/// <summary>
		/// 線のスタイル
		/// </summary>
		private DashStyle style;
		public DashStyle DashStyle {
			get {
				return style;
			}
			set {
				style = value;
			}
		}
		
		/// <summary>
		/// 線の向き
		/// </summary>
		private Orientation orientation;
		/// <summary>
		/// Only Horizontal draws lines across; any other value takes the vertical branch.
		/// </summary>
		public System.Windows.Forms.Orientation Orientation {
			get {
				return orientation;
			}
			set {
				orientation = value;
			}
		}
		
		private IContainer components;
		
		
		public LineControl()
		{
			//コントロールのスタイルを設定
			this.SetStyle( ControlStyles.UserPaint, true );
			this.SetStyle( ControlStyles.ResizeRedraw, true );
			// This style must be set before BackColor is made Transparent, since WinForms rejects
			// a transparent back colour without it.
			this.SetStyle( ControlStyles.SupportsTransparentBackColor, true );
			this.SetStyle( ControlStyles.AllPaintingInWmPaint, true);
			this.SetStyle( ControlStyles.OptimizedDoubleBuffer, true );
			
			//背景色を設定
			this.BackColor = Color.Transparent;
			
			InitializeComponent();
		}
		
		/// <summary>
		/// 描画イベントのイベント通知
		/// </summary>
		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e) ;
			
			using (Pen p = new Pen(this.ForeColor))
			{
				//線のスタイルを設定
				p.DashStyle = this.style;
				
				// Float division keeps the spacing exact: with Height 20 and three lines, d is 5
				// and the lines fall at y = 5, 10 and 15; with Height 10 and two lines, d is about
				// 3.33.
				if (this.orientation == Orientation.Horizontal) {
					//線の向きが横の場合
					float d = (float)this.Height / (this.number + 1);
					for (int i = 0; i < this.number; i++) {
						float x1 = this.Margin.Left;
						float x2 = this.Width - this.Margin.Right;
						float y = d * (i + 1);
						
						e.Graphics.DrawLine(p, x1, y, x2, y);
					}
				} else {
					//線の向きが縦の場合
					float d = (float)this.Width / (this.number + 1);
					for (int i = 0; i < this.number; i++) {
						float x = d * (i + 1);
						float y1 = this.Margin.Top;
						float y2 = this.Height - this.Margin.Bottom;
						
						e.Graphics.DrawLine(p, x, y1, x, y2);
					}
				}
			}
		}

		/// <summary>
		/// 再描画イベントのイベント通知
		/// </summary>
		protected override void OnPaintBackground(PaintEventArgs e)
		{
			base.OnPaintBackground(e);
		}
		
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
			this.SuspendLayout();
			
			//
			//LineControl
			//
			this.AutoScaleDimensions = new SizeF(6.0f, 12.0f);
			this.AutoScaleMode = AutoScaleMode.Font;
			this.Name = "LineControl";
			this.Size = new Size(150, 10);
			
			this.ResumeLayout(false);
		}
	}
}
