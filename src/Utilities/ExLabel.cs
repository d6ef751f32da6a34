using System;
using System.Windows.Forms;

namespace Utilities
{
	/// <summary>
	/// 右に溢れた文字列を「...」で省略した文字列を表示するラベル
	/// </summary>
	public class ExLabel : Label
	{
		/// <summary>
		/// 表示文字列
		/// </summary>
		public new string Text
		{
			get
			{
				return this.text;
			}
			set
			{
				SetText(value);
			}
		}
		
		/// <summary>
		/// 強制的に自動的にサイズを変更しないフラグを立てる
		/// </summary>
		public new bool AutoSize
		{
			get
			{
				// Always reports false. The constructor forces base.AutoSize off so Width stays
				// fixed and truncation has a limit to measure against.
				return false;
			}
		}
		
		/// <summary>
		/// 表示文字列
		/// </summary>
		private string text = String.Empty;
		
		/// <summary>
		/// コンストラクタ
		/// </summary>
		public ExLabel()
		{
			//強制的に自動的にサイズを変更しないフラグを立てる
			base.AutoSize = false;
		}
		
		/// <summary>
		/// テキストを設定する
		/// </summary>
		/// <param name="text">表示文字列</param>
		public void SetText(string text)
		{
			this.text = text;
			
			// Drops one more character per pass and appends "...", until PreferredWidth fits or
			// one character remains. The stored text must not be null.
			SetText();
		}
		
		/// <summary>
		/// テキストを設定する
		/// </summary>
		public void SetText()
		{
			//表示文字列をいったん代入する
			base.Text = this.text;
			
			//省略を始める位置
			int j = this.text.Length - 1;
			
			//コントロールの範囲より溢れている場合
			while (j > 0 && this.PreferredWidth > this.Width)
			{
				//末尾を減らして表示文字列を再生成
				base.Text = this.text.Substring(0, j--) + "...";
			}
		}
		
		/// <summary>
		/// オブジェクトのサイズが変更されたら
		/// </summary>
		protected override void OnSizeChanged(EventArgs e)
		{
			// Recomputes from the full stored text, so widening the label brings characters back.
			SetText();
			
			base.OnSizeChanged(e);
		}
	}
}
