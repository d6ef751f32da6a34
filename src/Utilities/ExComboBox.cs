using System;
using System.ComponentModel;
using System.Drawing.Text;
using System.Runtime.CompilerServices;
using System.Windows.Forms;

namespace Utilities
{
	/// <summary>
	/// スクロールを抑止できるコンボボックス
	/// </summary>
	public class ExComboBox : ComboBox
	{
		/// <summary>
		/// スクロール通知
		/// </summary>
		private const int WM_MOUSEWHEEL = 522;
		
		/// <summary>
		/// 常にスクロールを抑止しているかどうか
		/// </summary>
		private bool _AlwaysScrollDisabled = false;
		
		/// <summary>
		/// カーソルが乗っているかどうか
		/// </summary>
		private bool _OnCursorFlag = false;
		
		/// <summary>
		/// ドロップダウンしているかどうか
		/// </summary>
		private bool _DropDownFlag = false;
		
		private IContainer components;
		
		/// <summary>
		/// マウスカーソルが乗っていない場合、コンボボックスのスクロールを抑止して、フォームをスクロールさせる
		/// </summary>
		public bool NotOnCursorDisabled
		{
			get
			{
				return _NotOnCursorDisabled;
			}
			set
			{
				_NotOnCursorDisabled = value;
			}
		}
		
		/// <summary>
		/// 常にコンボボックスのスクロールを抑止する
		/// </summary>
		public bool AlwaysScrollDisabled
		{
			get
			{
				return _AlwaysScrollDisabled;
			}
			set
			{
				_AlwaysScrollDisabled = value;
			}
		}
		
		/// <summary>
		/// マウスカーソルが乗っていない場合、コンボボックスのスクロールを抑止して、フォームをスクロールさせる
		/// </summary>
		private bool _NotOnCursorDisabled = true;
		
		/// <summary>
		/// 動作用のタイマー
		/// </summary>
		private Timer _Timer = new Timer();
		
		/// <summary>
		/// コンストラクタ
		/// </summary>
		public ExComboBox()
		{
			InitializeComponent();
			
			//動作用のタイマーを設定する
			_Timer.Interval = 5;
			_Timer.Tick += new EventHandler(this._Timer_Tick);
		}
		
		/// <summary>
		/// 動作用のタイマーのタイマー
		/// </summary>
		private void _Timer_Tick(object sender, EventArgs e)
		{
			_Timer.Enabled = false;
		}

		/// <summary>
		/// マウスカーソルが乗った時
		/// </summary>
		protected override void OnMouseMove(MouseEventArgs e)
		{
			_OnCursorFlag = true;
			
			base.OnMouseMove(e);
		}
		
		/// <summary>
		/// マウスカーソルが外れた時
		/// </summary>
		protected override void OnMouseLeave(EventArgs e)
		{
			_OnCursorFlag = false;
			
			base.OnMouseLeave(e);
		}
		
		/// <summary>
		/// ドロップダウンした時
		/// </summary>
		protected override void OnDropDown(EventArgs e)
		{
			_DropDownFlag = true;
			
			base.OnDropDown(e);
		}
		
		/// <summary>
		/// ドロップダウンが解除された時
		/// </summary>
		protected override void OnDropDownClosed(EventArgs e)
		{
			// Clearing the cursor flag means that, once the list closes, the wheel is ignored
			// until the mouse moves over the box again.
			_OnCursorFlag = false;
			_DropDownFlag = false;
			
			base.OnDropDownClosed(e);
		}
		
		/// <summary>
		/// メッセージ受信時
		/// </summary>
		protected override void WndProc(ref Message m)
		{
			//スクロールイベントではない
			if (m.Msg != WM_MOUSEWHEEL)
			{
				base.WndProc(ref m);
				return;
			}
			
			//タイマーが動作中/常に抑止している場合はイベントを削る
			if (_Timer.Enabled || _AlwaysScrollDisabled) return;
			
			//ドロップダウンしている場合は通常どおりスクロールする
			if (_DropDownFlag)
			{
				base.WndProc(ref m);
				return;
			}
			
			//マウスカーソルが乗っていない場合、スクロールを抑止して、フォームをスクロールさせる
			if (_OnCursorFlag || !_NotOnCursorDisabled)
			{
				//5 milliseconds 後まで何もしない
				_Timer.Enabled = true;
				
				//下位ワードはキー情報
				long loWord = (long)m.WParam & 0xFFFF;
				
				//上位ワードはスクロール情報（符号付き。64 ビットでは WParam の上位がゼロで来る）
				long hiWord = (short)((long)m.WParam >> 16);
				// Any positive or negative delta is clamped to one notch of 120, so a delta of 360
				// moves one item, not three.
				if (hiWord > 0) {
					hiWord = 120 << 16;
				} else if (hiWord < 0) {
					hiWord = -(120 << 16);
				}
				m.WParam = (IntPtr)(loWord | hiWord);
				
				base.WndProc(ref m);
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
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		[System.Diagnostics.DebuggerStepThrough()]
		[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
		private void InitializeComponent()
		{
			//
			//ExComboBox
			//
			this.SuspendLayout();
			this.ResumeLayout(false);

		}
	}
}
