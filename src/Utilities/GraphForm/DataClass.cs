/*
 * Defines the series contract that the graph draws from. Each subclass exposes its points by index
 * into DataList, with GetDateTime(i) as the x value and GetValue(i) as the y value. Each series
 * also owns the CheckBox that serves as its legend entry and its visibility switch. PlotClass
 * holds the tooltip text for one point.
 */
using System;
using System.Collections;
using System.Windows.Forms;

namespace Utilities.GraphForm
{
    /// <summary>
    /// グラフの系列（DataClass1: ランキング、DataClass2: ダウンロード数）の基底クラス
    /// </summary>
    public abstract class DataClass
    {
        public CheckBox CheckBox = new CheckBox();      //  凡例・表示切替
        public int Type;                                //  1:Ranking 2:Total 3:Subtotal 4:Download
        public ArrayList DataList = new ArrayList();    //  データ

        public string TypeText                          //  種別名（RecordD.GetHeaderText の語）
        {
            get
            {
                switch (Type)
                {
                    case 1: return "Ranking";
                    case 2: return "Total";
                    case 3: return "Subtotal";
                    case 4: return "Download";
                    default: return string.Empty;
                }
            }
        }

        /// <summary>
        /// GraphControl calls these for every index from 0 to DataList.Count - 1, so each must
        /// accept that whole range.
        /// </summary>
        public abstract int GetValue(int index);            //  値を返す
        public abstract DateTime GetDateTime();             //  最新の日時を返す
        public abstract DateTime GetDateTime(int index);    //  指定の位置の日時を返す
        public abstract PlotClass GetPlotClass(int index);  //  指定の位置の点を返す
        public abstract string GetTitle();                  //  ツールチップの見出し
    }

    /// <summary>
    /// グラフの一点にマウスを乗せた時に表示する文字列（点の位置と値は系列の GetDateTime と GetValue）
    /// </summary>
    public class PlotClass
    {
        public string Text = string.Empty;

        public PlotClass() { }

        public PlotClass(RankingClass item)
        {
            // Both numbers get thousands separators: rank 12 of 1234 gives "12/1,234".
            Text = string.Format("{0:#,0}/{1:#,0}", item.Rank, item.Total);
        }

        public PlotClass(Vectorダウンロード数グラフ化アプリ.RecordD item, int type)
        {
            Text = item.GetToolTipText();
        }
    }
}
