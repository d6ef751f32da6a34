/*
 * Adapts two kinds of series to the DataClass base used by the graph form. DataClass1 wraps
 * RankingClass entries parsed from a comma-separated ranking file, and DataClass2 wraps RecordD
 * entries where Type picks which count is plotted. Each constructor binds the series' check box to
 * its ConfigData: visibility, color, and the config itself kept in Tag. Callers then read values,
 * dates, plot points and titles by index. Out-of-range dates map to MinValue below and MaxValue
 * above, and out-of-range plot points map to an empty PlotClass. Titles use the last entry, which
 * for DataClass1 is the newest because its list is sorted by date.
 */
using System;
using System.Drawing;
using System.Text;
using System.Collections;
using System.Windows.Forms;

namespace Utilities.GraphForm
{
    public class DataClass1 : DataClass
    {
        public DataClass1(ArrayList list, Vectorダウンロード数グラフ化アプリ.ConfigData config)
            : base()
        {
            CheckBox.Checked = config.Visible;              //  表示
            CheckBox.ForeColor = config.Color;              //  色
            CheckBox.Tag = config;                          //  設定データ格納先
            CheckBox.AutoSize = true;                       //  自動表示幅

            Type = 1;
            DataList = list;
            // Sorting uses RankingClass.CompareTo, so entries go oldest first and the last index
            // is the newest; GetDateTime() and GetTitle depend on that order.
            DataList.Sort();
        }

        public override int GetValue(int index)         //  値を返す
        {
            // No bounds check here: an index outside the list throws, unlike GetDateTime and
            // GetPlotClass.
            return ((RankingClass)DataList[index]).Value;
        }

        public override DateTime GetDateTime()          //  最新の日時を返す
        {
            // On an empty list the index is -1, so this returns DateTime.MinValue.
            int index = DataList.Count - 1;
            return GetDateTime(index);
        }

        public override DateTime GetDateTime(int index) //  指定の位置の日時を返す
        {
            // Returns sentinels instead of throwing: index -1 gives MinValue and index Count gives
            // MaxValue, so callers can probe one step past either end.
            if (index < 0) return DateTime.MinValue;
            if (index >= DataList.Count) return DateTime.MaxValue;
            return ((RankingClass)DataList[index]).Date;
        }

        public override PlotClass GetPlotClass(int index)
        {
            // Out-of-range indexes yield a default PlotClass rather than an exception.
            if (index < 0 || index >= DataList.Count)
                return new PlotClass();
            else
                return new PlotClass((RankingClass)DataList[index]);
        }

        public override string ToString()
        {
            return "Ranking";
        }

        public override string GetTitle()
        {
            if (DataList.Count == 0) return string.Empty;
            RankingClass item = (RankingClass)DataList[DataList.Count - 1];
            // Example: Rank 1234 of Total 56789 formats as "Ranking: 1,234/56,789", because the
            // #,0 pattern adds group separators.
            return string.Format("Ranking: {0:#,0}/{1:#,0}", item.Rank, item.Total);
        }
    }

    /// <summary>
    /// Type chooses the plotted field: 2 is Total2, 3 is Total1 and 4 is Download. Unlike
    /// DataClass1, the list is kept in the order given and is not sorted.
    /// </summary>
    public class DataClass2 : DataClass
    {
        public DataClass2(ArrayList list, int type, Vectorダウンロード数グラフ化アプリ.ConfigData config)
            : base()
        {
            CheckBox.Checked = config.Visible;                      //  表示
            CheckBox.ForeColor = config.Color;                      //  色
            CheckBox.Tag = config;                                  //  設定データ格納先
            CheckBox.AutoSize = true;                               //  自動表示幅

            Type = type;
            DataList = list;
        }

        public override int GetValue(int index)         //  値を返す
        {
            Vectorダウンロード数グラフ化アプリ.RecordD item = (Vectorダウンロード数グラフ化アプリ.RecordD)DataList[index];
            switch (Type)
            {
                case 2: return item.Total2;
                case 3: return item.Total1;
                case 4: return item.Download;
                // Any other Type plots as zero.
                default: return 0;
            }
        }

        public override DateTime GetDateTime()          //  最新の日時を返す
        {
            int index = DataList.Count - 1;
            return GetDateTime(index);
        }

        public override DateTime GetDateTime(int index) //  指定の位置の日時を返す
        {
            if (index < 0) return DateTime.MinValue;
            if (index >= DataList.Count) return DateTime.MaxValue;
            // The latest date is that of the last entry in list order, since this list is never
            // sorted.
            return ((Vectorダウンロード数グラフ化アプリ.RecordD)DataList[index]).DateTime2;  //  2番目の時間
        }

        public override PlotClass GetPlotClass(int index)
        {
            if (index < 0 || index >= DataList.Count)
                return new PlotClass();
            else
                return new PlotClass((Vectorダウンロード数グラフ化アプリ.RecordD)DataList[index], Type);
        }

        public override string ToString()
        {
            if (DataList.Count == 0) return string.Empty;
            // The label comes from the first entry. A Type 3 series shows "Group [name]", or
            // "Group [-]" when the group is null or empty, and Type 4 shows the first entry's ID1.
            Vectorダウンロード数グラフ化アプリ.RecordD item = (Vectorダウンロード数グラフ化アプリ.RecordD)DataList[0];

            switch (Type)
            {
                case 2: return "Total";
                case 3: return string.Format("Group [{0}]", string.IsNullOrEmpty(item.Group) ? "-" : item.Group);
                case 4: return item.ID1;
                default: return string.Empty;
            }
        }

        public override string GetTitle()
        {
            if (DataList.Count == 0) return string.Empty;
            Vectorダウンロード数グラフ化アプリ.RecordD item = (Vectorダウンロード数グラフ化アプリ.RecordD)DataList[DataList.Count - 1];

            switch (Type)
            {
                case 2: return string.Format("{0}: {1:#,0}", TypeText, item.Total2);                    //  合計
                case 3: return string.Format("{0}: {1:#,0}", TypeText, item.Total1);                    //  グループ
                // Type 4 puts the item title on its own line above the count. Counts get group
                // separators, so 12345 shows as 12,345.
                case 4: return string.Format("{0}\n{1}: {2:#,0}", item.Title, TypeText, item.Download); //  項目
                default: return string.Empty;
            }
        }
    }

    /// <summary>
    /// One ranking observation: a date, a rank and the total it is ranked out of.
    /// </summary>
    public class RankingClass : IComparable
    {
        public DateTime Date;       //  今日の日付（前日で散布図を表示）
        public int Total;           //  総数
        public int Rank;            //  順位

        public int Value            //  数値（大きいほど上位の意味を持たせる）
        {
            get
            {
                // Integer per-mille where a smaller rank gives a larger value. Total 200 and Rank
                // 10 give 190*1000/200 = 950, and Rank 1 gives 995. A Total of 0 divides by zero.
                return (Total - Rank) * 1000 / Total;
            }
        }

        public double Rate          //  ランキングの上から何%目か
        {
            get
            {
                // Fraction rather than per-mille, with one subtracted in the numerator. Total 200
                // and Rank 10 give 189/200 = 0.945, and Rank equal to Total gives a small negative
                // value.
                return (Total - Rank - 1) / (double)Total;
            }
        }

        /// <summary>
        /// Line format is "date,rank,total". Fields that fail to parse become 0 (MinValue for the
        /// date); a line with fewer than 3 fields throws.
        /// </summary>
        public RankingClass(string line)
        {
            string[] items = line.Split(',');
            DateTime.TryParse(items[0], out Date);
            int.TryParse(items[1], out Rank);
            int.TryParse(items[2], out Total);
        }

        public static ArrayList GetRankingList(string file)
        {
            ArrayList list = new ArrayList();

            try
            {
                // The file is decoded as Shift-JIS. If that encoding cannot be obtained, the
                // exception lands in the catch below and an empty list is returned.
                Encoding enc = Encoding.GetEncoding("Shift-JIS");
                string str = ExFile.ReadAllText(file, enc);

                // Empty entries are removed, so blank lines are skipped before parsing.
                string[] lines = str.Split(new string[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
                foreach (string line in lines)
                {
                    RankingClass rc = new RankingClass(line);
                    // Parse failures give 0, and such a line is left out (Value divides by Total).
                    if (rc.Rank != 0 && rc.Total != 0)
                        list.Add(rc);
                }
            }
            catch
            {
            }

            // Any exception ends parsing, for example a missing file or a line with fewer than
            // three fields. The lines already added are returned and the rest are dropped.
            return list;
        }

        //  IComparable
        public int CompareTo(object obj)
        {
            RankingClass item = obj as RankingClass;
            // Objects that are not a RankingClass compare as equal. Otherwise the order is
            // ascending by Date only, so entries with the same date end up in no set order after
            // ArrayList.Sort.
            if (item == null) return 0;
            return DateTime.Compare(Date, item.Date);
        }

        public override bool Equals(object obj)
        {
            // Equality and hashing stay reference-based, so CompareTo returning 0 does not make
            // two entries Equal.
            return base.Equals(obj);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        public override string ToString()
        {
            // Uses the general date/time pattern of the current culture.
            return Date.ToString("G");
        }
    }
}
