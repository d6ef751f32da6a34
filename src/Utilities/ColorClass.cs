using System;
using System.Collections;
using System.Drawing;

namespace Utilities
{
	/// <summary>
	/// 生成色管理クラス
	/// </summary>
	public static class ColorClass
	{
		/// <summary>
		/// 生成色一覧
		/// </summary>
		internal static ArrayList list;
		
		/// <summary>
		/// 乱数生成器
		/// </summary>
		internal static Random rand;
		
		/// <summary>
		/// static初期化処理
		/// </summary>
		static ColorClass ()
		{
			//変数初期化
			list = new ArrayList();
			rand = new Random();
			
			//追加済みの色を予約する
			list.Add(Color.Black);
			// Black and White are listed up front so they count as already taken.
			list.Add(Color.White);
		}
		
		/// <summary>
		/// 生成色を取得する
		/// </summary>
		/// <returns>生成色</returns>
		public static Color GetColor()
		{
			//ランダムな色を生成する
			int r = rand.Next(255);
			int g = rand.Next(255);
			int b = rand.Next(255);
			Color c = Color.FromArgb(r, g, b);
			
			//色の輝度と彩度
			float brightness = c.GetBrightness();
			float saturation = c.GetSaturation();
			
			// Too dark (brightness under 0.1), too pale (over 0.8) or too vivid (saturation over
			// 0.8) colours are drawn again.
			if(brightness < 0.1 || brightness > 0.8 || saturation > 0.8)
			{
				return GetColor();
			}
			
			//色が重複していないか判断する
			if(list.Contains(c))
			{
				// A colour already handed out or registered through SetColor is drawn again, so
				// results stay distinct.
				return GetColor();
			}
			
			//生成色を追加
			list.Add(c);
			
			return c;
		}
		
		/// <summary>
		/// 生成色を登録する
		/// </summary>
		/// <param name="color">登録色</param>
		public static void SetColor(Color color)
		{
			if(!list.Contains(color)) list.Add(color);
		}
	}
}
