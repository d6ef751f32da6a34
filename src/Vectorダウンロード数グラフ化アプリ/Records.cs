/*
 * Turns flat RecordClass rows into a four-level hierarchy and computes download totals for
 * graphing, and also holds the program entry point. RecordA groups rows per user ID, RecordB per
 * ID2 under a user, RecordC per ID1 under an ID2, and RecordD wraps each single row. Each level's
 * GetRecordList method scans the same flat row list, matching and de-duplicating rows through the
 * Equals overrides. RecordB.SetTotalDownlod turns each RecordC's cumulative Download values into
 * increments and sums them into per-group (Total1) and overall (Total2) running totals on the
 * shared RecordD objects, which RecordB.Download and RecordA.GetTotal then read back. Program
 * allows one running copy per executable path and shows unhandled exceptions in message boxes.
 */
namespace Vectorダウンロード数グラフ化アプリ
{
    #region AbstRecord

    /// <summary>
    /// Common base for the four record levels: GetHeaderText gives tab-separated column names and
    /// GetTextLine one row in the same columns; only RecordD changes its layout when detail is set.
    /// </summary>
    public abstract class AbstRecord
    {
        public abstract string GetTextLine(bool detail);

        public abstract string GetHeaderText(bool detail);
    }

    #endregion

    #region RecordA

    /// <summary>
    /// One user, identified by ID, which is copied from the row's UserID; Download and Days stay
    /// zero until GetTotal fills them from RecordListB.
    /// </summary>
    public class RecordA : AbstRecord
    {
        public string User;
        public string ID;
        public int Download;
        public int Days;
        /// <summary>
        /// Downloads per day, falling back to the raw count when Days is zero: 120 downloads over
        /// 30 days gives 4, over 0 days gives 120.
        /// </summary>
        public double Rate => Days != 0 ? (double)Download / Days : Download;

        /// <summary>
        /// GetRecordListB returns a new list rather than filling this one; GetTotal reads only this
        /// field.
        /// </summary>
        public System.Collections.ArrayList RecordListB = new System.Collections.ArrayList();

        public RecordA(RecordClass record)
        {
            User = record.User;
            ID = record.UserID;
        }

        public override string ToString()
        {
            return string.Format("{0} ({1})", User, ID);
        }

        /// <summary>
        /// Equality crosses types: a RecordClass row matches when its UserID equals ID, another
        /// RecordA when the IDs match, and a string when it equals the "User (ID)" text from
        /// ToString. ArrayList.Contains calls each stored item's Equals, which is how the list
        /// builders skip rows already covered.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj.GetType().Equals(typeof(RecordClass)))
            {
                RecordClass r = (RecordClass)obj;
                return ID.Equals(r.UserID);
            }
            if (obj.GetType().Equals(typeof(RecordA)))
            {
                RecordA r = (RecordA)obj;
                return ID.Equals(r.ID);
            }
            if (obj.GetType().Equals(typeof(string)))
            {
                return ToString().Equals(obj.ToString());
            }
            return base.Equals(obj);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        /// <summary>
        /// Builds one RecordA per distinct UserID. Rows are walked from last to first, so each
        /// user's name comes from that user's last row, and users are ordered by where their latest
        /// row sits, scanning backwards.
        /// </summary>
        public static System.Collections.ArrayList GetRecordListA(System.Collections.ArrayList records)
        {
            System.Collections.ArrayList recordList = new System.Collections.ArrayList();

            for (int i = 0; i < records.Count; i++)
            {
                RecordClass record = (RecordClass)records[records.Count - i - 1];

                // recordList holds RecordA objects, and Contains asks each one to compare itself
                // with the RecordClass, which RecordA.Equals answers by UserID; a user already
                // present is skipped.
                if (!recordList.Contains(record))
                {
                    RecordA recordA = new RecordA(record);

                    recordList.Add(recordA);
                }
            }

            return recordList;
        }

        /// <summary>
        /// Builds one RecordB per distinct ID2 among the rows whose UserID matches this user,
        /// keeping the rows' input order.
        /// </summary>
        public System.Collections.ArrayList GetRecordListB(System.Collections.ArrayList records)
        {
            System.Collections.ArrayList recordList = new System.Collections.ArrayList();

            for (int i = 0; i < records.Count; i++)
            {
                RecordClass r = (RecordClass)records[i];

                // The first test matches the user, the second de-duplicates through RecordB.Equals
                // on ID2, and rows with an empty ID2 are dropped.
                if (this.Equals(r) && !recordList.Contains(r) && !string.IsNullOrEmpty(r.ID2))
                {
                    RecordB recordB = new RecordB(r);

                    recordList.Add(recordB);
                }
            }

            return recordList;
        }

        /// <summary>
        /// Sets Download to the sum of each RecordB's final overall total and Days to the longest
        /// span among them. Each RecordB in RecordListB must already hold a non-empty SortedList,
        /// because RecordB.Download and Days index its first and last entries.
        /// </summary>
        public void GetTotal()
        {
            Download = Days = 0;

            foreach (RecordB rb in RecordListB)
            {
                Download += rb.Download;

                // Days is a maximum, not a sum: spans of 10 and 40 days give 40.
                if (rb.Days > Days) Days = rb.Days;
            }
        }

        public override string GetTextLine(bool detail)
        {
            string text = string.Format("{0}\t{1}", this.ID, this.User);

            text += System.Environment.NewLine;

            return text;
        }

        public override string GetHeaderText(bool detail)
        {
            string text = "ID\tUser";

            text += System.Environment.NewLine;

            return text;
        }
    }

    #endregion

    #region RecordB

    /// <summary>
    /// One ID2 under a user. RecordListC holds its ID1 items, GroupList one merged GroupList per
    /// group name, and SortedList every RecordD of all groups in date order with overall running
    /// totals; SetTotalDownlod or _SetTotalDownlod fills the last two and the properties below read
    /// SortedList.
    /// </summary>
    public class RecordB : AbstRecord
    {
        #region Property

        public string ID1;
        public string ID2;
        public string Title;
        public string URL;

        /// <summary>
        /// The last SortedList entry carries the overall running total Total2, so this is the final
        /// cumulative download count; an empty SortedList throws here.
        /// </summary>
        public int Download => ((RecordD)SortedList[SortedList.Count - 1]).Total2;

        /// <summary>
        /// Whole days between the first and last SortedList dates; TimeSpan.Days drops the partial
        /// day, so 36 hours gives 1.
        /// </summary>
        public int Days
        {
            get
            {
                System.DateTime dt1 = ((RecordD)SortedList[0]).DateTime2;
                System.DateTime dt2 = ((RecordD)SortedList[SortedList.Count - 1]).DateTime2;

                return (dt2 - dt1).Days;
            }
        }

        public double Rate => Days != 0 ? (double)Download / Days : Download;

        /// <summary>
        /// Hover text from the first RecordD's row data plus the span from the first to the last
        /// date; an empty SortedList returns an empty string before any indexing runs.
        /// </summary>
        public string GetToolTipText()
        {
            if (SortedList.Count == 0) return string.Empty;

            RecordD r = (RecordD)SortedList[0];

            System.DateTime startDate = r.DateTime2;
            System.DateTime endDate = ((RecordD)SortedList[SortedList.Count - 1]).DateTime2;

            System.TimeSpan ts = endDate - startDate;

            string text = string.Format("<登録ソフト番号:{0}>\r\n", r.ID2);
            text += string.Format("・{0}\r\n", r.Title);
            text += string.Format("・{0} [{1}]\r\n", r.FileName, r.FlagText);
            text += string.Format("・{0}\r\n", r.Outline);
            text += string.Format("・{0}", startDate.ToString("yyyy/MM/dd (ddd)"));
            text += string.Format(" ～ {0}", endDate.ToString("yyyy/MM/dd (ddd)"));
            // TotalDays is fractional; the "#,0" format rounds it and adds group separators, so
            // 1234.6 becomes "1,235" in a culture that uses commas.
            text += string.Format("   [{0} days]", ts.TotalDays.ToString("#,0"));

            return text;
        }

        public System.Collections.ArrayList RecordListC = new System.Collections.ArrayList();
        public System.Collections.ArrayList GroupList = new System.Collections.ArrayList();
        public System.Collections.ArrayList SortedList = new System.Collections.ArrayList();

        #endregion

        public RecordB(RecordClass record)
        {
            ID1 = record.ID1;
            ID2 = record.ID2;

            Title = record.Title;
            URL = record.URL;
        }

        public object[] GetObjects()
        {
            object[] objects = new object[] {
                this,
                ID2,
                Title };

            return objects;
        }

        public override string ToString()
        {
            return string.Format("{0} ({1})", Title, ID2);
        }

        /// <summary>
        /// Rows and other RecordB items match by ID2, but a string is compared with ID1, not with
        /// the ToString text.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj.GetType().Equals(typeof(RecordClass)))
            {
                RecordClass r = (RecordClass)obj;
                return ID2.Equals(r.ID2);
            }
            if (obj.GetType().Equals(typeof(RecordB)))
            {
                RecordB r = (RecordB)obj;
                return ID2.Equals(r.ID2);
            }
            if (obj.GetType().Equals(typeof(string)))
            {
                return ID1.Equals(obj);
            }
            return base.Equals(obj);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        /// <summary>
        /// Computes download totals in three passes over the RecordD objects already held in each
        /// RecordC.RecordListD. Pass one turns each item's cumulative Download values into per-row
        /// increments, pass two sums them per group in sorted order into Total1 and Rate1, and pass
        /// three sums them across all groups into Total2 and Rate2. Pass one rewrites both totals
        /// from Download and both lists are cleared, so the method can run again on the same items.
        /// </summary>
        public void SetTotalDownlod()
        {
            System.Collections.ArrayList groupList = new System.Collections.ArrayList();

            // Group names are collected in first-seen order, which fixes the order of GroupList
            // and of the blocks appended to SortedList.
            foreach (RecordC rc in RecordListC)
            {
                if (!groupList.Contains(rc.Group)) groupList.Add(rc.Group);

                int subtotal = 0;

                foreach (RecordD rd in rc.RecordListD)
                {
                    // subtotal is the previous row's raw Download, not a running maximum. Example:
                    // 10, 25, 20, 30 gives increments 10, 15, 0 (clamped from -5), 10.
                    int dl = rd.Download - subtotal;

                    subtotal = rd.Download;

                    rd.Total1 = rd.Total2 = (dl > 0 ? dl : 0);
                }
            }

            // Lets the window process pending messages between the heavier passes so the interface
            // keeps responding during a long calculation.
            System.Windows.Forms.Application.DoEvents();

            SortedList.Clear();

            this.GroupList.Clear();

            // Each group's running total starts from zero; prev_date starts at DateTime.MaxValue,
            // so the first row's day gap is negative and its rate is left undivided.
            foreach (string groupName in groupList)
            {
                System.Collections.ArrayList groupedList = new System.Collections.ArrayList();

                GroupList gl = new GroupList(groupName);

                int subtotal = 0;
                double prev_rate = 0;
                System.DateTime prev_date = System.DateTime.MaxValue;

                // Every RecordC of this group adds its rows to one list for summing and is also
                // merged into the GroupList kept for display.
                foreach (RecordC rc in RecordListC)
                {
                    if (string.Equals(rc.Group, groupName))
                    {
                        groupedList.AddRange(rc.RecordListD);

                        gl.Add(rc);
                    }
                }

                // RecordD.CompareTo orders by date, then type order, then ID1, then ID2, so
                // increments are summed chronologically across all of the group's items.
                groupedList.Sort();

                System.Windows.Forms.Application.DoEvents();

                foreach (RecordD rd in groupedList)
                {
                    int total = rd.Total1 + subtotal;

                    rd.Total1 = total;

                    subtotal = total;

                    // prev_rate holds the previous running total, so Rate1 starts as this row's
                    // own increment and is then divided by the whole days since the previous row.
                    // Example: increments 10 on day 0 and 15 on day 3 give Total1 10 and 25 and
                    // Rate1 10 and 5. A row on the same day as its predecessor keeps the undivided
                    // increment.
                    rd.Rate1 = subtotal - prev_rate;

                    System.TimeSpan ts = rd.DateTime2 - prev_date;

                    if (ts.Days > 0) rd.Rate1 /= ts.Days;

                    prev_date = rd.DateTime2;
                    prev_rate = subtotal;
                }

                // groupedList and gl hold the same RecordD objects as the RecordC lists, so the
                // Total1 values just set are visible through GroupList and RecordListC as well.
                this.GroupList.Add(gl);

                SortedList.AddRange(groupedList);

                System.Windows.Forms.Application.DoEvents();
            }

            // Pass three sorts all groups' rows together and repeats the running sum over the
            // increments still held in Total2, which pass two left untouched, giving an overall
            // total independent of group.
            SortedList.Sort();

            int subtotal2 = 0;
            double prev_rate2 = 0;
            System.DateTime prev_date2 = System.DateTime.MaxValue;

            foreach (RecordD rd in SortedList)
            {
                int total = rd.Total2 + subtotal2;

                rd.Total2 = total;

                subtotal2 = total;

                rd.Rate2 = subtotal2 - prev_rate2;

                System.TimeSpan ts = rd.DateTime2 - prev_date2;

                if (ts.Days > 0) rd.Rate2 /= ts.Days;

                prev_date2 = rd.DateTime2;
                prev_rate2 = subtotal2;
            }
        }

        /// <summary>
        /// Computes the same three passes as SetTotalDownlod, but each group is summed item after
        /// item in each item's own row order without sorting, so Total1 and Rate1 follow that order
        /// instead of date order. SortedList is filled before pass one here, and the overall pass
        /// still sorts it.
        /// </summary>
        public void _SetTotalDownlod()
        {
            SortedList.Clear();

            foreach (RecordC r in RecordListC)
            {
                SortedList.AddRange(r.RecordListD);
            }

            System.Collections.ArrayList groupList = new System.Collections.ArrayList();

            foreach (RecordC r in RecordListC)
            {
                if (!groupList.Contains(r.Group)) groupList.Add(r.Group);

                int subtotal = 0;

                foreach (RecordD rd in r.RecordListD)
                {
                    int dl = rd.Download - subtotal;

                    subtotal = rd.Download;

                    rd.Total2 = rd.Total1 = dl > 0 ? dl : 0;
                }
            }

            this.GroupList.Clear();

            foreach (string groupName in groupList)
            {
                int subtotal = 0;
                double prev_rate = 0;
                System.DateTime prev_date = System.DateTime.MaxValue;

                GroupList gl = new GroupList(groupName);

                // Because rows are summed item by item, dates can go backwards where one item ends
                // and the next begins; the negative gap then leaves Rate1 undivided.
                foreach (RecordC r in RecordListC)
                {
                    if (r.Group.Equals(groupName))
                    {
                        foreach (RecordD rd in r.RecordListD)
                        {
                            int total = rd.Total1 + subtotal;

                            rd.Total1 = total;

                            subtotal = total;

                            rd.Rate1 = subtotal - prev_rate;

                            System.TimeSpan ts = rd.DateTime2 - prev_date;

                            if (ts.Days > 0) rd.Rate1 /= ts.Days;

                            prev_date = rd.DateTime2;
                            prev_rate = subtotal;
                        }

                        gl.Add(r);
                    }
                }

                this.GroupList.Add(gl);
            }

            SortedList.Sort();

            int subtotal2 = 0;
            double prev_rate2 = 0;
            System.DateTime prev_date2 = System.DateTime.MaxValue;

            foreach (RecordD rd in SortedList)
            {
                int total = rd.Total2 + subtotal2;

                rd.Total2 = total;

                subtotal2 = total;

                rd.Rate2 = subtotal2 - prev_rate2;

                System.TimeSpan ts = rd.DateTime2 - prev_date2;

                if (ts.Days > 0) rd.Rate2 /= ts.Days;

                prev_date2 = rd.DateTime2;
                prev_rate2 = subtotal2;
            }
        }

        /// <summary>
        /// Keeps only the last SortedList entry of each run of equal DateTime2 values. Increments
        /// are never negative, so after the totals are computed that entry has the highest Total2
        /// for that moment.
        /// </summary>
        public void RemoveRecord()
        {
            System.DateTime dt = System.DateTime.MaxValue;

            System.Collections.Generic.Stack<int> stack = new System.Collections.Generic.Stack<int>();

            for (int i = 0; i < SortedList.Count; i++)
            {
                RecordD r = (RecordD)SortedList[i];

                // When entry i repeats the previous date, the earlier entry i-1 is marked.
                // Example: dates A, A, A, B push 0 and 1, leaving the third A and B.
                if (r.DateTime2.Equals(dt)) stack.Push(i - 1);

                dt = r.DateTime2;
            }

            // Indices come off largest first, so each RemoveAt leaves the smaller indices still on
            // the stack pointing at the right entries.
            while (stack.Count != 0)
            {
                int index = stack.Pop();

                SortedList.RemoveAt(index);
            }
        }

        /// <summary>
        /// Builds one RecordC per distinct ID1 among the rows whose ID2 matches this item, taking
        /// each group name from config. When no item gets a non-empty group, every item is put in
        /// group "A" and that choice is written back to config.
        /// </summary>
        public System.Collections.ArrayList GetRecordListC(System.Collections.ArrayList records, ConfigClass config)
        {
            System.Collections.ArrayList recordList = new System.Collections.ArrayList();

            bool hasGroup = false;

            for (int i = 0; i < records.Count; i++)
            {
                RecordClass r = (RecordClass)records[i];

                // RecordC.Equals compares ID with the row's ID1, so Contains skips an ID1 that is
                // already in the list.
                if (this.Equals(r) && !recordList.Contains(r))
                {
                    RecordC recordC = new RecordC(r);

                    // The group comes from the config; hasGroup records whether at least one
                    // record got a non-empty group.
                    hasGroup |= !string.IsNullOrEmpty(recordC.Group = config.GetGroupData(recordC.ID));

                    recordList.Add(recordC);
                }
            }

            if (!hasGroup)
            {
                foreach (RecordC rc in recordList)
                {
                    rc.Group = "A";

                    config.SetGroupData(rc.ID, "A");
                }
            }

            return recordList;
        }

        /// <summary>
        /// Returns a list of lists holding the RecordD rows of the GroupList entries, split where
        /// the group name changes. A split happens only when the previous name is non-empty, so an
        /// empty-named group shares its list with the entry after it.
        /// </summary>
        public System.Collections.ArrayList GetListArray()
        {
            System.Collections.ArrayList groupList = new System.Collections.ArrayList();
            System.Collections.ArrayList rankList = new System.Collections.ArrayList();

            string prev_group = string.Empty;

            foreach (RecordC r in GroupList)
            {
                if (!string.IsNullOrEmpty(prev_group) && !r.Group.Equals(prev_group))
                {
                    groupList.Add(rankList);

                    rankList = new System.Collections.ArrayList();
                }

                rankList.AddRange(r.RecordListD);

                prev_group = r.Group;
            }

            if (rankList.Count != 0)
            {
                groupList.Add(rankList);
            }

            return groupList;
        }

        public override string GetTextLine(bool detail)
        {
            string text = string.Format("{0}\t{1}", this.ID2, this.Title);

            text += System.Environment.NewLine;

            return text;
        }

        public override string GetHeaderText(bool detail)
        {
            string text = "ID\tTitle";

            text += System.Environment.NewLine;

            return text;
        }
    }

    #endregion

    #region RecordC

    /// <summary>
    /// One ID1 item under an ID2. RecordS and RecordE are the start and end rows chosen by
    /// GetRecordListD, and RecordListD holds the item's rows. Group must be set before
    /// GetRecordListD runs, because each RecordD copies it when created.
    /// </summary>
    public class RecordC : AbstRecord, System.IComparable
    {
        #region Property

        public string ID;
        public string Title;
        public RecordD RecordS;
        public RecordD RecordE;
        public int Download;

        /// <summary>
        /// Whole days between the first and last rows of RecordListD in list order; an empty list
        /// throws here.
        /// </summary>
        public int Days
        {
            get
            {
                System.DateTime dt1 = ((RecordD)this.RecordListD[0]).DateTime2;
                System.DateTime dt2 = ((RecordD)this.RecordListD[this.RecordListD.Count - 1]).DateTime2;

                return (dt2 - dt1).Days;
            }
        }

        public double Rate => Days != 0 ? (double)Download / Days : Download;

        /// <summary>
        /// Hover text from the first row, with start and end dates taken from RecordS and RecordE,
        /// or " - " when either is unset.
        /// </summary>
        public string GetToolTipText()
        {
            if (RecordListD.Count == 0) return string.Empty;

            RecordD r = (RecordD)RecordListD[0];

            string text = string.Format("<ライブラリ作品番号:{0}>\r\n", r.ID1);
            text += string.Format("・{0}\r\n", r.Title);
            text += string.Format("・{0} [{1}]\r\n", r.FileName, r.FlagText);
            text += string.Format("・{0}\r\n", r.Outline);
            text += string.Format("・{0}", RecordS == null ? " - " : RecordS.DateTime2.ToString("yyyy/MM/dd (ddd)"));
            text += string.Format(" ～ {0}", RecordE == null ? " - " : RecordE.DateTime2.ToString("yyyy/MM/dd (ddd)"));
            text += string.Format("   [{0} days]", Days.ToString("#,0"));

            return text;
        }


        public string Group = string.Empty;
        public System.Collections.ArrayList RecordListD = new System.Collections.ArrayList();

        #endregion

        public RecordC(RecordClass record)
        {
            ID = record.ID1;
            Group = string.Empty;
            Title = record.Title;
            // This is the constructing row's count; GetRecordListD overwrites it with the last
            // matched row's Download.
            Download = record.Download;
        }

        /// <summary>
        /// Values for one grid row in a fixed column order with the object itself first; an unset
        /// start or end is passed as null rather than a date.
        /// </summary>
        public object[] GetObjects()
        {
            object st = RecordS == null ? null : (object)RecordS.DateTime2;
            object ed = RecordE == null ? null : (object)RecordE.DateTime2;

            object[] objects = new object[] {
                this,
                Group,
                ID,
                Title,
                st,
                ed,
                Download };

            return objects;
        }

        public override string ToString()
        {
            return string.Format("{0} ({1}) [{2}]", Title, ID, Group);
        }

        /// <summary>
        /// Orders items by the date of their first row; an item with no rows sorts after the other,
        /// and a non-RecordC argument or one with no rows sorts after this one.
        /// </summary>
        public int CompareTo(object obj)
        {
            RecordC r = obj as RecordC;

            if (RecordListD.Count == 0) return 1;

            if (r == null || r.RecordListD.Count == 0) return -1;

            return System.DateTime.Compare(
                ((RecordD)RecordListD[0]).DateTime2,
                ((RecordD)r.RecordListD[0]).DateTime2);
        }

        /// <summary>
        /// Rows match by ID1, other RecordC items and strings by ID; anything else falls back to
        /// reference equality.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj.GetType().Equals(typeof(RecordClass)))
            {
                RecordClass r = (RecordClass)obj;
                return ID.Equals(r.ID1);
            }
            if (obj.GetType().Equals(typeof(RecordC)))
            {
                RecordC r = (RecordC)obj;
                return ID.Equals(r.ID);
            }
            if (obj.GetType().Equals(typeof(string)))
            {
                return ID.Equals(obj.ToString());
            }
            return base.Equals(obj);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        /// <summary>
        /// Wraps each row whose ID1 matches into a RecordD carrying the current Group, in input
        /// order, while tracking the start row RecordS, the end row RecordE and the final Download.
        /// </summary>
        public System.Collections.ArrayList GetRecordListD(System.Collections.ArrayList records)
        {
            System.Collections.ArrayList recordList = new System.Collections.ArrayList();

            RecordClass prev_record = null;

            for (int i = 0; i < records.Count; i++)
            {
                RecordClass r = (RecordClass)records[i];

                if (this.Equals(r) && !recordList.Contains(r))
                {
                    // Every matched row shares this ID1, so any Type 1 row after the first match
                    // takes the previous matched row's Download. The change is written into the
                    // shared RecordClass: counts 40 then 55 (Type 1) leave the second row at 40.
                    if (prev_record != null && r.Type == 1 && r.ID1.Equals(prev_record.ID1))
                    {
                        r.Download = prev_record.Download;
                    }

                    RecordD recordD = new RecordD(r, Group);

                    // A Type 1 row sets RecordS when it is unset and otherwise clears RecordE; a
                    // Type 0 row always sets RecordE; rows of other types change neither.
                    if (this.RecordS == null && r.Type == 1)
                    {
                        this.RecordS = recordD;
                    }
                    else if (this.RecordS != null && r.Type == 1)
                    {
                        this.RecordE = null;
                    }
                    else if (r.Type == 0)
                    {
                        this.RecordE = recordD;
                    }

                    this.Download = r.Download;

                    recordList.Add(recordD);

                    prev_record = r;
                }
            }

            return recordList;
        }

        public override string GetTextLine(bool detail)
        {
            string text = string.Format("{0}\t{1}", this.Group, this.ID);
            text += string.Format("\t{0}", this.Title);
            text += string.Format("\t{0}", this.RecordS == null ? "-" : this.RecordS.DateTime2.ToString("d"));
            text += string.Format("\t{0}", this.RecordE == null ? "-" : this.RecordE.DateTime2.ToString("d"));
            text += string.Format("\t{0}", this.Download.ToString());

            text += System.Environment.NewLine;

            return text;
        }

        public override string GetHeaderText(bool detail)
        {
            string text = "Group\tID\tTitle\tStart\tEnd\tDownload";

            text += System.Environment.NewLine;

            return text;
        }
    }

    #endregion

    #region GroupList

    /// <summary>
    /// 一つのグループに属する項目の RecordListD をまとめ、RecordD の順（日付、種別、作品、ソフト）に並べたもの
    /// </summary>
    public class GroupList : RecordC
    {
        /// <summary>
        /// Builds an empty RecordC from a blank RecordClass and keeps only the group name; rows
        /// arrive later through Add.
        /// </summary>
        public GroupList(string group)
            : base(new RecordClass())
        {
            Group = group;
        }

        /// <summary>
        /// Appends the item's rows as the same RecordD objects and re-sorts the whole list with
        /// RecordD.CompareTo, so rows of several items interleave by date.
        /// </summary>
        public void Add(RecordC rc)
        {
            RecordListD.AddRange(rc.RecordListD);

            RecordListD.Sort();
        }
    }

    #endregion

    #region RecordD

    /// <summary>
    /// One raw row plus computed values: the data properties read through to the wrapped
    /// RecordClass, while Total1 and Rate1 (per group) and Total2 and Rate2 (overall) are written
    /// by RecordB's total methods.
    /// </summary>
    public class RecordD : AbstRecord, System.IComparable
    {
        #region Property

        private RecordClass _record;

        public int Total1;
        public int Total2;

        public double Rate1;
        public double Rate2;

        public System.DateTime DateTime1 => _record.DateTime1;
        public System.DateTime DateTime2 => _record.DateTime2;
        public string User => _record.User;
        public string UserID => _record.UserID;
        public string ID1 => _record.ID1;
        public string ID2 => _record.ID2;
        public string Flag => _record.Flag;
        /// <summary>
        /// A flag made only of spaces is shown as "-".
        /// </summary>
        public string FlagText => !string.IsNullOrEmpty(Flag.Trim()) ? Flag : "-";
        public string Title => _record.Title;
        public string FileName => _record.FileName;
        public string Outline => _record.Outline;
        public string URL => _record.URL;
        public int Type => _record.Type;
        public int Download => _record.Download;
        public string TypeText => _record.TypeText;

        public string GetToolTipText()
        {
            string text = string.Format("<ライブラリ作品番号:{0}>\r\n", ID1);
            text += string.Format("・{0}\r\n", Title);
            text += string.Format("・{0} [{1}]\r\n", FileName, FlagText);
            text += string.Format("・{0}\r\n", Outline);
            text += string.Format("・{0}", DateTime2.ToString("yyyy/MM/dd (ddd)"));

            return text;
        }

        public string Group = string.Empty;

        #endregion

        public RecordD(RecordClass record, string group)
        {
            _record = record;
            Group = group;
        }

        public object[] GetObjects()
        {
            object[] objects = new object[] {
                this,
                Group,
                ID1,
                DateTime2,
                TypeText,
                Title,
                Download,
                Total1,
                Total2,
                Rate1,
                Rate2 };

            return objects;
        }

        /// <summary>
        /// Arguments whose exact type is not RecordD, subclasses included, always report this
        /// object as smaller.
        /// </summary>
        public int CompareTo(object obj)
        {
            // 日付、種別、作品、ソフト

            if (!obj.GetType().Equals(typeof(RecordD))) return -1;

            RecordD r = (RecordD)obj;

            int compare = this.DateTime2.CompareTo(r.DateTime2);

            if (compare == 0)
            {
                // Date ties are broken by the position RecordClass.orders gives each Type, so Type
                // must be a valid index into that array.
                compare = RecordClass.orders[this.Type] - RecordClass.orders[r.Type];
            }
            if (compare == 0)
            {
                compare = this.ID1.CompareTo(r.ID1);
            }
            if (compare == 0)
            {
                compare = this.ID2.CompareTo(r.ID2);
            }

            return compare;
        }

        public override string GetTextLine(bool detail)
        {
            string text = string.Empty;

            // With detail set, user columns are added before and file and outline columns after.
            // The columns must stay in step with GetHeaderText(detail).
            if (detail) text += string.Format("{0}", UserID);
            if (detail) text += string.Format("\t{0}", User);
            if (detail) text += string.Format("\t");

            text += string.Format("{0}", Group);
            text += string.Format("\t{0}", ID1);
            text += string.Format("\t{0}", DateTime2.ToString("d"));
            text += string.Format("\t{0}", TypeText);
            text += string.Format("\t{0}", Title);

            if (detail) text += string.Format("\t{0}", FileName);
            if (detail) text += string.Format("\t{0}", Flag);

            // The Subtotal and Total columns are Total1 and Total2, and the Rate column shows only
            // Rate1; Rate2 is not written.
            text += string.Format("\t{0}", Download.ToString());
            text += string.Format("\t{0}", Total1.ToString());
            text += string.Format("\t{0}", Total2.ToString());
            text += string.Format("\t{0}", Rate1.ToString());

            if (detail) text += string.Format("\t{0}", Outline);
            if (detail) text += string.Format("\t{0}", URL);

            text += System.Environment.NewLine;

            return text;
        }

        /// <summary>
        /// Column names in the same order GetTextLine writes them; the detail layout adds user,
        /// file, flag, outline and URL columns.
        /// </summary>
        public override string GetHeaderText(bool detail)
        {
            string text = string.Empty;

            if (!detail)
            {
                text = "Group\tID\tDate\tType\tTitle\tDownload\tSubtotal\tTotal\tRate";
            }
            else
            {
                text = "UserID\tUser\tGroup\tID\tDate\tType\tTitle\tFile\tFlag\tDownload\tSubtotal\tTotal\tRate\tOutline\tURL";
            }

            text += System.Environment.NewLine;

            return text;
        }

        /// <summary>
        /// Sorts RecordD objects by group name first, placing null or non-RecordD values and rows
        /// without a group last, then by the same keys as CompareTo.
        /// </summary>
        public class GroupComparer : System.Collections.IComparer
        {
            public int Compare(object objA, object objB)
            {
                RecordD x = objA as RecordD;
                RecordD y = objB as RecordD;

                if (x == null && y == null) return 0;

                if (x == null) return 1;

                if (y == null) return -1;

                if (string.IsNullOrEmpty(x.Group) && !string.IsNullOrEmpty(y.Group)) return 1;

                if (!string.IsNullOrEmpty(x.Group) && string.IsNullOrEmpty(y.Group)) return -1;

                // string.Compare here is culture-sensitive; the empty-group cases are settled
                // above, so only two named groups or two empty ones reach it.
                int compare = string.Compare(x.Group, y.Group);

                if (compare == 0) compare = x.DateTime2.CompareTo(y.DateTime2);

                if (compare == 0) compare = RecordClass.orders[x.Type] - RecordClass.orders[y.Type];

                if (compare == 0) compare = x.ID1.CompareTo(y.ID1);

                if (compare == 0) compare = x.ID2.CompareTo(y.ID2);

                return compare;
            }
        }
    }

    #endregion

    #region Program

    /// <summary>
    /// Entry point plus the message boxes for unhandled exceptions.
    /// </summary>
    static class Program
    {
        [System.Runtime.InteropServices.DllImport("user32.dll")]
        private static extern bool SetForegroundWindow(System.IntPtr hWnd);

        /// <summary>
        /// Returns the ExForm instance when it is non-null, otherwise the main form, which is null
        /// until Main creates it.
        /// </summary>
        public static System.Windows.Forms.Form ActiveForm => Utilities.ExForm.Instance != null ? Utilities.ExForm.Instance : form;

        public static string Title => System.Diagnostics.Process.GetCurrentProcess().ProcessName;

        private static System.Windows.Forms.Form form = null;
        /// <summary>
        /// Length that Title is padded to with spaces in message box captions: 60 on Windows
        /// version 6 or later, 40 before.
        /// </summary>
        public static int MsgPad = System.Environment.OSVersion.Version.Major >= 6 ? 60 : 40;
        public static System.Exception Error = null;

        /// <summary>
        /// アプリケーションのメイン エントリ ポイントです。
        /// </summary>
        [System.STAThread]
        static void Main()
        {
            try
            {
                // A non-zero handle means another process with this executable path already shows
                // a window with this title, so this run only shows a message and brings that
                // window forward.
                System.IntPtr hWnd = GetWindowHandle("Vectorダウンロード数グラフ化アプリ");

                if (hWnd == System.IntPtr.Zero)
                {
                    System.Windows.Forms.Application.EnableVisualStyles();
                    System.Windows.Forms.Application.SetCompatibleTextRenderingDefault(false);

                    System.Windows.Forms.Application.ThreadException += new System.Threading.ThreadExceptionEventHandler(Application_ThreadException);
                    // With ThrowException, Windows Forms does not catch UI-thread exceptions
                    // itself; they propagate out of Application.Run to the catch in Main.
                    System.Windows.Forms.Application.SetUnhandledExceptionMode(System.Windows.Forms.UnhandledExceptionMode.ThrowException);
                    System.AppDomain.CurrentDomain.UnhandledException += new System.UnhandledExceptionEventHandler(CurrentDomain_UnhandledException);

                    form = new MainForm();
                    System.Windows.Forms.Application.Run(form);
                }
                else
                {
                    System.Windows.Forms.MessageBox.Show(
                        "同一フォルダ・同一ファイル名での複数起動はできません。\n\n" +
                        "複数起動する場合は、実行ファイルをコピーしてファイル名を変更して下さい。      \n",
                        Title.PadRight(MsgPad),
                        System.Windows.Forms.MessageBoxButtons.OK,
                        System.Windows.Forms.MessageBoxIcon.Asterisk);

                    // A failure to bring the window forward is ignored, since the message has
                    // already been shown.
                    try
                    {
                        // 既に起動している方を前面に
                        SetForegroundWindow(hWnd);
                    }
                    catch { }
                }
            }
            catch (System.Exception ex)
            {
                string title = Title.PadRight(MsgPad);

                System.Windows.Forms.MessageBox.Show(ex.Message, title, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Shows the exception message and then ends the process with exit code 1 even if showing
        /// the box fails; the cast expects the thrown object to be an Exception.
        /// </summary>
        private static void CurrentDomain_UnhandledException(object sender, System.UnhandledExceptionEventArgs e)
        {
            try
            {
                string title = Title.PadRight(MsgPad);

                System.Windows.Forms.MessageBox.Show(((System.Exception)e.ExceptionObject).Message, title, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
            }
            finally
            {
                System.Environment.Exit(1);
            }
        }

        private static void Application_ThreadException(object sender, System.Threading.ThreadExceptionEventArgs e)
        {
            try
            {

                string title = Title.PadRight(MsgPad);

                System.Windows.Forms.MessageBox.Show(e.Exception.Message, title, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
            }
            finally
            {
                // Closes all windows after the message, even if showing it failed.
                System.Windows.Forms.Application.Exit();
            }
        }

        /// <summary>
        /// Finds a process whose main window title contains the given text and whose executable
        /// path equals this one, and returns its window handle; Zero means none was found.
        /// </summary>
        private static System.IntPtr GetWindowHandle(string title)
        {
            try
            {
                //自分のプロセスファイルのパスを取得
                string thisFileName = System.Windows.Forms.Application.ExecutablePath;

                //すべてのプロセスの中から、タイトルが一致するのを捜す
                foreach (System.Diagnostics.Process p in System.Diagnostics.Process.GetProcesses())
                {
                    // A substring test, so a longer window title containing the text also matches;
                    // the path comparison below narrows it to the same executable.
                    if (p.MainWindowTitle.IndexOf(title) != -1)
                    {
                        //メインウィンドウのタイトルを含んでいれば
                        //実行ファイルのパスが一致するか調べる
                        string fileName = p.MainModule.FileName;
                        //一致すればプロセスのウィンドウハンドルを返す
                        if (System.String.Equals(thisFileName, fileName))
                        {
                            return p.MainWindowHandle;
                        }
                    }
                }
                return System.IntPtr.Zero;
            }
            catch
            {
                // Any exception during the scan, for example while reading another process's
                // MainModule, ends the search and reports Zero, which Main treats as no other
                // instance running.
                return System.IntPtr.Zero;
            }
        }
    }
    #endregion
}
