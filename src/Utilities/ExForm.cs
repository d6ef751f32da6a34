using System;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;

using System.Drawing.Drawing2D;
using System.Text.RegularExpressions;

using Utilities;

namespace Utilities
{
	/// <summary>
	/// 待機メッセージフォーム
	/// </summary>
	public class ExForm : Form
	{
		/// <summary>
		/// 表示中のインスタンス
		/// </summary>
		public static Form Instance = null;
		
		private IContainer components;
		
		/// <summary>
		/// メッセージラベル
		/// </summary>
		public ExLabel label;
		
		/// <summary>
		/// 進捗バー
		/// </summary>
		public ProgressBar progressBar;
		
		/// <summary>
		/// 中止/閉じるボタン
		/// </summary>
		public Button button;
		
		/// <summary>
		/// 中止ボタン押下時のイベント
		/// </summary>
		public event EventHandler CancelEvent;
		
		/// <summary>
		/// クローズ抑止フラグ
		/// </summary>
		private bool cancelClose = true;
		
		/// <summary>
		/// コンストラクタ
		/// </summary>
		public ExForm()
		{
			InitializeComponent();
		}
		
		/// <summary>
		/// コンストラクタ
		/// </summary>
		/// <param name="text">表示メッセージ</param>
		public ExForm(string text) : this()
		{
			// Sets the window caption. The message itself goes through label.
			this.Text = text;
		}
		
		/// <summary>
		/// コンストラクタ
		/// </summary>
		/// <param name="onClick">中止ボタン押下時のイベント</param>
		public ExForm(EventHandler onClick) : this()
		{
			CancelEvent += onClick;
		}
		
		public ExForm(string text, EventHandler onClick) : this(text)
		{
			CancelEvent += onClick;
		}
		
		/// <summary>
		/// ロード時
		/// </summary>
		private void ExForm_Load(object sender, EventArgs e)
		{
			//自身をインスタンスとして登録
			Instance = this;
			
			//ラベル色を変更する
			this.label.ForeColor = Color.Black;
			
			//ボタンの表示を戻す
			this.button.Text = "中止";
			
			//親フォームを基準に表示位置を決定する
			CenterToParent();
		}
		
		/// <summary>
		/// クローズ時
		/// </summary>
		private void ExForm_FormClosing(object sender, FormClosingEventArgs e)
		{
			// Closing is cancelled unless this class's Close has cleared cancelClose first, so other
			// callers of Form.Close cannot dismiss the dialog.
			e.Cancel = cancelClose;
		}
		
		/// <summary>
		/// クローズ後
		/// </summary>
		private void ExForm_FormClosed(object sender, FormClosedEventArgs e)
		{
			//インスタンスへの参照を削除する
			Instance = null;
		}
		
		/// <summary>
		/// Exceptionを表示する
		/// </summary>
		/// <param name="ex">Exception</param>
		public void SetError(Exception ex)
		{
			SetError(ex.Message);
		}
		
		/// <summary>
		/// エラーメッセージを表示する
		/// </summary>
		/// <param name="error">エラーメッセージ</param>
		public void SetError(string error)
		{
			//進捗バーを停止する
			this.progressBar.Style = ProgressBarStyle.Blocks;
			// With Blocks style, a value of 100 shows a full bar in place of the marquee.
			this.progressBar.Value = 100;
			
			//ボタンを押せるようにする
			this.button.Enabled = true;
			
			//ボタンの表示を変更する
			this.button.Text = "閉じる";
			
			//ラベルを変更する
			this.label.ForeColor = Color.Red;
			// Removes every single-quoted segment and the spaces after it. For example, "Could not
			// find file 'a.txt'." becomes "Could not find file .".
			this.label.Text = "【Error】 " + Regex.Replace(error, @"(?<pre>.*?)(?<msg>'.+?'\s*)?(?<post>.*?)", "${pre}${post}");
		}
		
		/// <summary>
		/// フォームを閉じる
		/// </summary>
		public void Close()
		{
			//ボタンを押せるようにする
			this.button.Enabled = true;
			
			//フォームサイズをもとに戻す
			this.Size = this.MinimumSize = this.MaximumSize = new Size(320, 140);
			
			//クローズ中断を解除する
			cancelClose = false;
			
			// This Close hides Form.Close rather than overriding it. A call through a Form
			// reference such as Instance therefore still gets cancelled.
			base.Close();
		}
		
		/// <summary>
		/// キャンセル押下時
		/// </summary>
		/// <param name="sender">object</param>
		/// <param name="e">EventArgs</param>
		private void button_Click(object sender, EventArgs e)
		{
			//ボタン名が"閉じる"の場合はクローズする
			if (this.button.Text.Equals("閉じる"))
			{
				// The button text doubles as state. Only SetError sets "閉じる", and Load resets it
				// to "中止".
				Close();
			}
			else
			{
				//ボタンを押せないようにする
				this.button.Enabled = false;
				
				// The button stays disabled, so cancel fires once until SetError or Close enables
				// it again.
				OnCancelEvent(e);
			}
		}
		
		/// <summary>
		/// 取消イベント
		/// </summary>
		/// <param name="e">イベントオブジェクト</param>
		protected virtual void OnCancelEvent(EventArgs e)
		{
			// With no handler subscribed, cancelling only disables the button.
			if (CancelEvent != null)
			{
				CancelEvent(this, e);
			}
		}
		
		/// <summary>
		/// サイズ変更時
		/// </summary>
		void ExForm_SizeChanged(object sender, EventArgs e)
		{
			//ボタンを常に中央に配置する
			this.button.Left = (this.Width - this.button.Width) / 2;
		}
		
		/// <summary>
		/// キーダウン押下
		/// </summary>
		/// <param name="sender">object</param>
		/// <param name="e">KeyEventArgs</param>
		private void ExForm_KeyDown(object sender, KeyEventArgs e)
		{
			//ボタン名が"閉じる"の場合
			if (this.button.Text.Equals("閉じる"))
			{
				//Enter押下 or Esc押下の場合はクローズする
				if (e.KeyCode == Keys.Return || e.KeyCode == Keys.Escape)
				{
					Close();
				}
			}
			else
			{
				//Enter押下の場合
				if (e.KeyCode == Keys.Return)
				{
					//ボタンを押せないようにする
					this.button.Enabled = false;
					
					// Enter acts like the cancel button and passes the KeyEventArgs on as the
					// event data.
					OnCancelEvent(e);
				}
			}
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
			this.label = new ExLabel();
			this.progressBar = new ProgressBar();
			this.button = new Button();
			this.SuspendLayout();
			
			//
			//label
			//
			this.label.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			this.label.Location = new Point(12, 13);
			this.label.Name = "label";
			this.label.Size = new Size(280, 12);
			this.label.TabIndex = 0;
			
			//
			//progressBar
			//
			this.progressBar.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			this.progressBar.Location = new Point(12, 35);
			this.progressBar.Name = "progressBar";
			this.progressBar.Size = new Size(280, 23);
			this.progressBar.Style = ProgressBarStyle.Marquee;
			this.progressBar.TabIndex = 10;
			
			//
			//button
			//
			this.button.Location = new Point(115, 69);
			this.button.Name = "button";
			this.button.Size = new Size(75, 23);
			this.button.TabIndex = 2;
			this.button.Text = "中止";
			this.button.UseVisualStyleBackColor = true;
			this.button.Click += new EventHandler(this.button_Click);
			this.button.KeyDown += new KeyEventHandler(this.ExForm_KeyDown);
			
			//
			//ExForm
			//
			this.AutoScaleDimensions = new SizeF(6.0f, 12.0f);
			this.AutoScaleMode = AutoScaleMode.Font;
			this.ClientSize = new Size(304, 102);
			this.ControlBox = false;
			this.Controls.Add(this.button);
			this.Controls.Add(this.progressBar);
			this.Controls.Add(this.label);
			this.MaximizeBox = false;
			this.MaximumSize = new Size(320, 140);
			this.MinimizeBox = false;
			this.MinimumSize = new Size(320, 140);
			this.Name = "ExForm";
			this.ShowInTaskbar = false;
			this.SizeGripStyle = SizeGripStyle.Hide;
			this.Text = "Vectorダウンロード数グラフ化アプリ";
			this.Load += new EventHandler(this.ExForm_Load);
			this.SizeChanged += new EventHandler(this.ExForm_SizeChanged);
			this.FormClosed += new FormClosedEventHandler(this.ExForm_FormClosed);
			this.FormClosing += new FormClosingEventHandler(this.ExForm_FormClosing);
			this.KeyDown += new KeyEventHandler(this.ExForm_KeyDown);
			
			this.ResumeLayout(false);
		}
	}
}
