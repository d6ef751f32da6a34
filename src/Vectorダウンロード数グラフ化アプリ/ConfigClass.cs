/*
 * Keeps per-work group names and per-series graph settings, and persists both in one Shift-JIS
 * text file. The file has three header lines, followed by "Group\tid\tname" and
 * "Graph\tkey\tvisible\tcolor" lines. Both tables are SortedLists, so the file is written in key
 * order. GetConfigData creates a setting on its first request, so every later call returns that
 * same object, whose changes WriteConfig saves.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Text;
using Utilities;

namespace Vectorダウンロード数グラフ化アプリ
{
	/// <summary>
	/// グラフの系列ごとの表示設定
	/// </summary>
	public class ConfigData
	{
		public string Key = string.Empty;
		public bool Visible = true;
		public Color Color;

		public ConfigData(string key)
		{
			Key = key;
			Color = ColorClass.GetColor();
		}

		/// <summary>
		/// "Graph\tキー\t表示\t色(ARGB)" の行から読み込む
		/// </summary>
		public ConfigData(string[] ss)
		{
			Key = ss[1];
			// When TryParse cannot read the value, Visible ends up false and the series starts out
			// hidden.
			bool.TryParse(ss[2], out Visible);
			Color = Color.FromArgb(int.Parse(ss[3]));
			ColorClass.SetColor(Color);
		}

		public string GetText()
		{
			// Round-trips with the string[] constructor: a visible series with Color.Blue writes
			// "Graph\tkey\tTrue\t-16776961".
			return "Graph\t" + Key + "\t" + Visible.ToString() + "\t" + Color.ToArgb().ToString();
		}
	}

	/// <summary>
	/// 設定ファイル（config.txt）：ライブラリ作品ごとのグループと、グラフの系列ごとの表示設定
	/// </summary>
	public class ConfigClass
	{
		/// <summary>
		/// ライブラリ作品番号 → グループ
		/// </summary>
		private SortedList groups = new SortedList();

		/// <summary>
		/// 系列のキー → ConfigData
		/// </summary>
		private SortedList datas = new SortedList();

		public string GetGroupData(string id)
		{
			return groups.ContainsKey(id) ? (string)groups[id] : string.Empty;
		}

		public void SetGroupData(string id, string group)
		{
			groups[id] = group;
		}

		public ConfigData GetConfigData(string key)
		{
			if (!datas.ContainsKey(key)) datas[key] = new ConfigData(key);

			return (ConfigData)datas[key];
		}

		public static ConfigClass ReadConfig(string file)
		{
			ConfigClass config = new ConfigClass();
			if (!File.Exists(file))
				return config;

			try
			{
				Encoding enc = Encoding.GetEncoding("Shift-JIS");
				string[] texts = ExFile.ReadAllLines(file, enc);
				// 先頭の2行は "#" のヘッダ、3行目の空行はどの形（Group、Graph）にも合わないので飛ばす
				for (int i = 2; i < texts.Length; i++)
				{
					string[] ss = texts[i].Split('\t');
					// Lines with any other field count or tag are skipped, and a later line with
					// the same key replaces an earlier one. A bad color number throws and ends the
					// read, keeping whatever was already loaded.
					if (ss.Length == 3 && ss[0] == "Group")
						config.groups[ss[1]] = ss[2];
					else if (ss.Length == 4 && ss[0] == "Graph")
						config.datas[ss[1]] = new ConfigData(ss);
				}
			}
			catch (Exception ex)
			{
				Program.Error = ex;
			}
			return config;
		}

		public static int WriteConfig(string file, ConfigClass config)
		{
			try
			{
				List<string> texts = new List<string>();
				texts.Add(@"# このファイルは「Vectorダウンロード数グラフ化アプリ」によって作成されました。グループとグラフの設定が記載されています。編集・削除しないでください。");
				texts.Add(@"#");
				texts.Add(string.Empty);

				foreach (DictionaryEntry entry in config.groups)
				{
					texts.Add("Group\t" + entry.Key + "\t" + entry.Value);
				}
				foreach (ConfigData data in config.datas.Values)
				{
					texts.Add(data.GetText());
				}
				Encoding enc = Encoding.GetEncoding("Shift-JIS");
				ExFile.WriteAllLines(file, texts.ToArray(), enc);
				// Counts only the data lines: 2 groups and 5 graph settings give 10 lines and a
				// result of 7. A result of -1 means the write failed, and Program.Error holds the
				// reason.
				return texts.Count - 3;
			}
			catch (Exception ex)
			{
				Program.Error = ex;
				return -1;
			}
		}
	}
}
