/*
 * Parses the header part of a mail reply into a header dictionary, a decoded subject and a date,
 * and keeps mail-account profiles in one text file. A MailClass is built from a header reply: its
 * constructor runs a header regex, merges repeated keys and passes the Date and Subject values to
 * SetDateTime and SetSubject, while the body arrives later through a SetBody method. ProfileClass
 * writes each profile as fixed-order "Key: value" lines, then UID lines and a blank line, and its
 * text constructor reads that layout back by position. ReadProfiles and WriteProfiles join these
 * blocks after a comment block in a Shift-JIS file.
 */
namespace Utilities.Mail
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Globalization;
    using System.IO;
    using System.Text;
    using System.Text.RegularExpressions;
    using System.Windows.Forms;
    using Utilities.Generic;
    using Utilities.Mail.Receive;

    public class MailClass : IComparable
    {
        #region Static Fields

        /// <summary>
        /// Each match is one header. The key is the run of non-space characters before a colon, and
        /// each repeat of whitespace, value text and CRLF adds one value capture, so folded
        /// continuation lines that start with a space or tab become more captures of the same
        /// header.
        /// </summary>
        private static Regex headerRegex = new Regex("(?<key>\\S+):(\\s(?<value>.*)\\r\\n)*.*?");

        private static Regex encodedWordRegex = new Regex(@".*?(?<value>=\?(.*?\?[B|Q]\?.*?)?\?=).*?");

        /// <summary>
        /// Expects the date text, a space, a four-digit offset such as +0900, a space and a
        /// three-letter zone in parentheses; the value and diff groups leave the zone comment out
        /// so the rest can be parsed.
        /// </summary>
        private static Regex dateRegex = new Regex("\\s*(?<value>.+)\\s(?<diff>[+-]\\d{4})\\s(\\((?<loc>[a-zA-Z]{3})\\))\\s*");

        #endregion

        #region Fields

        public string Body = string.Empty;

        /// <summary>
        /// MinValue means no date has been parsed yet; SetDateTime uses it to decide whether to try
        /// its next way of parsing.
        /// </summary>
        public DateTime Date = DateTime.MinValue;

        /// <summary>
        /// Set by the caller, for instance to the filter result in the IMAP fetch, where a negative
        /// value means the mail is not kept; CompareTo uses it to order mails with equal dates.
        /// </summary>
        public int Flag = -1;

        /// <summary>
        /// Uses the default case-sensitive comparer, so the From, To, Cc and Bcc lookups only find
        /// keys spelled exactly that way. A repeated header holds all its values joined by
        /// Environment.NewLine.
        /// </summary>
        public Dictionary<string, string> Headder = new Dictionary<string, string>();

        public ProfileClass Profile;

        public string Subject = string.Empty;

        public string UID = string.Empty;

        #endregion

        #region Constructors and Destructors

        public MailClass(ProfileClass profile, string uid, string text)
            : this(text)
        {
            this.Profile = profile;
            this.UID = uid;
        }

        public MailClass(string text)
        {
            // Only the part before the first blank line is header, so the body is cut off before
            // the header regex runs; the last header line keeps its line break.
            int index = text.IndexOf("\r\n\r\n");
            if (index != -1)
            {
                text = text.Substring(0, index + 2);
            }

            foreach (Match match in headerRegex.Matches(text))
            {
                string key = match.Groups["key"].Value;
                string value = string.Empty;
                // Captures are joined with no separator, so "Subject: ab\r\n cd\r\n" gives "abcd",
                // because the regex's \s takes the folding space.
                foreach (Capture capture in match.Groups["value"].Captures)
                {
                    value += capture.Value;
                }

                if (this.Headder.ContainsKey(key))
                {
                    this.Headder[key] = this.Headder[key] + Environment.NewLine + value;
                }
                else
                {
                    this.Headder.Add(key, value);
                }

                if (key.Equals("Date", StringComparison.CurrentCultureIgnoreCase))
                {
                    this.SetDateTime(value);
                }

                // SetSubject gets only the current value, so with repeated Subject headers Subject
                // comes from the last one while Headder keeps them all.
                if (key.Equals("Subject", StringComparison.CurrentCultureIgnoreCase))
                {
                    this.SetSubject(value);
                }
            }
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// This and the next three properties return an empty string when the header is absent, and
        /// several lines when it appeared more than once.
        /// </summary>
        public string From
        {
            get
            {
                if (!this.Headder.ContainsKey("From"))
                {
                    return string.Empty;
                }

                return this.Headder["From"];
            }
        }

        public string To
        {
            get
            {
                if (!this.Headder.ContainsKey("To"))
                {
                    return string.Empty;
                }

                return this.Headder["To"];
            }
        }

        public string Cc
        {
            get
            {
                if (!this.Headder.ContainsKey("Cc"))
                {
                    return string.Empty;
                }

                return this.Headder["Cc"];
            }
        }

        public string Bcc
        {
            get
            {
                if (!this.Headder.ContainsKey("Bcc"))
                {
                    return string.Empty;
                }

                return this.Headder["Bcc"];
            }
        }

        #endregion

        #region Public Methods and Operators

        public override string ToString()
        {
            return string.Format("{0} ({1:yyy/MM/dd HH:mm})", this.Subject, this.Date);
        }

        #endregion

        #region Implemented Interfaces

        #region IComparable

        /// <summary>
        /// Orders by Date, oldest first, then by Flag, so for equal dates Flag 2 against Flag 0
        /// gives 2 and sorts later. An object whose exact type is not MailClass, a derived type
        /// included, compares as -1; a null argument throws at GetType.
        /// </summary>
        public int CompareTo(object obj)
        {
            if (!obj.GetType().Equals(typeof(MailClass)))
            {
                return -1;
            }

            MailClass mail = (MailClass)obj;
            int result = DateTime.Compare(this.Date, mail.Date);
            if (result == 0)
            {
                result = this.Flag - mail.Flag;
            }

            return result;
        }

        #endregion

        #endregion

        #region Methods

        /// <summary>
        /// Splits the text into CRLF lines, drops the first line and the last three, and keeps the
        /// whole text when there are four lines or fewer. For a reply that ends in CRLF, the last
        /// piece is the empty string after it, so a six-piece split keeps pieces 1 and 2.
        /// </summary>
        public string SetBody1(string text)
        {
            string[] array = text.Split(new string[] { "\r\n" }, StringSplitOptions.None);
            this.Body = array.Length > 4 ? string.Join("\r\n", array, 1, array.Length - 4) : text;
            return this.Body;
        }

        public string SetBody2(string text)
        {
            int index = text.IndexOf("\r\n\r\n");
            // Takes everything after the first blank line and strips any trailing run of CR, LF
            // and '.' characters; with no blank line the whole text is kept.
            this.Body = index != -1 ? text.Substring(index + 4).TrimEnd('\r', '\n', '.') : text;
            return this.Body;
        }

        /// <summary>
        /// The first character chooses the delimiters. A reply that starts with "*" has its body
        /// between the first CRLF and the last ")", so "* 1 FETCH (BODY[TEXT]
        /// {7}\r\nHello\r\n)\r\nTAGN OK done\r\n" gives "Hello\r\n". Any other text runs from after
        /// the first blank line up to the last ".".
        /// </summary>
        public string SetBody(string text)
        {
            string header = text.StartsWith("*") ? "\r\n" : "\r\n\r\n";
            string footer = text.StartsWith("*") ? ")" : ".";
            int index1 = text.IndexOf(header);
            int index2 = text.LastIndexOf(footer);
            int length = index2 - (index1 + header.Length);
            // If a delimiter is missing, or the footer comes before the body start, an index or
            // the length is negative and the whole text becomes the body.
            this.Body = index1 >= 0 && index2 >= 0 && length >= 0 ? text.Substring(index1 + header.Length, length) : text;
            return this.Body;
        }

        public string SetSubject(string text)
        {
            foreach (Match match in encodedWordRegex.Matches(text))
            {
                string subject = match.Groups["value"].Value;
                string newsubject = this.GetSubject(subject);
                text = text.Replace(subject, newsubject);
            }

            return this.Subject = text;
        }

        /// <summary>
        /// "=?charset?B?data?=" splits on "?" into five parts: "=", the charset, the encoding
        /// letter, the data and "=". Only this five-part shape with B or Q, in either case, is
        /// decoded. Other shapes, and any exception from the decoders, return the input unchanged.
        /// </summary>
        public string GetSubject(string text)
        {
            try
            {
                string[] values = text.Split(new string[] { "?" }, StringSplitOptions.None);
                if (values.Length == 5)
                {
                    if (values[2].Equals("B", StringComparison.CurrentCultureIgnoreCase))
                    {
                        return Base64.Decode(values[3], values[1]);
                    }
                    else if (values[2].Equals("Q", StringComparison.CurrentCultureIgnoreCase))
                    {
                        return QuotedPrintable.Decode(values[3], values[1]);
                    }
                }

                return text;
            }
            catch
            {
            }

            return text;
        }

        /// <summary>
        /// Tries three parses in turn, each only while Date is still MinValue: the regex form
        /// without the zone comment, then the exact invariant-culture formats with the parentheses
        /// removed, then a plain TryParse. If all three fail, Date stays MinValue.
        /// </summary>
        public DateTime SetDateTime(string text)
        {
            Match match = dateRegex.Match(text);
            if (match.Success)
            {
                // TryParse writes MinValue when it fails, which is how the checks below see that
                // this step did not work.
                DateTime.TryParse(string.Format("{0} {1}", match.Groups["value"].Value, match.Groups["diff"].Value), out this.Date);
            }

            if (this.Date.Equals(DateTime.MinValue))
            {
                string s = text.Replace("(", string.Empty).Replace(")", string.Empty);
                string[] formats = new[] { "ddd, d MMM yyyy HH':'mm':'ss zzz", "d MMM yyyy HH':'mm':'ss zzz", "r" };
                DateTimeFormatInfo provider = DateTimeFormatInfo.InvariantInfo;
                DateTimeStyles style = DateTimeStyles.AssumeLocal;
                DateTime.TryParseExact(s, formats, provider, style, out this.Date);
            }

            if (this.Date.Equals(DateTime.MinValue))
            {
                DateTime.TryParse(text, out this.Date);
            }

            return this.Date;
        }

        #endregion
    }

    public class ProfileClass
    {
        #region Static Fields

        public static BackgroundWorker Worker = new BackgroundWorker();

        private static string prof_file = "profile.txt";

        #endregion

        #region Fields

        /// <summary>
        /// UIDs of mails already fetched. GetText writes them one per line after Timeout, and the
        /// IMAP fetch skips any UID found here.
        /// </summary>
        public ArrayList UIDL = new ArrayList();

        /// <summary>
        /// GetText does not write this list, so a profile read back from the file starts with no
        /// exclusions.
        /// </summary>
        public ExcludeList Excludes = new ExcludeList();

        public ArrayList MailBoxes = new ArrayList();

        public string Protocol = "POP3";

        public string Server = string.Empty;

        public int Port = 995;

        public bool SSL = true;

        public string User = string.Empty;

        public string Password = string.Empty;

        public int Timeout = 30;

        #endregion

        #region Constructors and Destructors

        public ProfileClass()
        {
            this.MailBoxes.Add(new MailBox());
        }

        /// <summary>
        /// Reads the block by position, so GetText's order must be kept: the first eight entries
        /// are values after a colon and every later one is a UID. Empty lines are dropped first.
        /// Fewer than eight entries throws an IndexOutOfRangeException, which ReadProfiles catches,
        /// dropping that block.
        /// </summary>
        public ProfileClass(string text)
        {
            string[] array = text.Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
            this.Protocol = this.GetText(array[0]);
            this.Server = this.GetText(array[1]);
            int.TryParse(this.GetText(array[2]), out this.Port);
            bool.TryParse(this.GetText(array[3]), out this.SSL);
            this.User = this.GetText(array[4]);
            this.Password = CipherClass.DecryptString(this.GetText(array[5]));
            this.MailBoxes = MailBox.GetMailBoxesFromText(this.GetText(array[6]));
            int.TryParse(this.GetText(array[7]), out this.Timeout);
            if (this.Timeout == 0)
            {
                this.Timeout = 30;
            }

            for (int i = 8; i < array.Length; i++)
            {
                string uid = array[i];
                this.UIDL.Add(uid);
            }
        }

        #endregion

        #region Public Methods and Operators

        /// <summary>
        /// Returns an empty list when the file is missing. Blocks are split on blank lines, and the
        /// first one, the comment block that WriteProfiles writes, is skipped. A block that fails
        /// to parse is dropped on its own; a failure to read the file is stored in Program.Error
        /// and gives an empty list.
        /// </summary>
        public static ArrayList ReadProfiles(string file)
        {
            ArrayList list = new ArrayList();
            if (!File.Exists(file))
            {
                return list;
            }

            try
            {
                Encoding encoding = Encoding.GetEncoding("Shift-JIS");
                string[] texts = ExFile.ReadAllText(file, encoding).Split(new[] { Environment.NewLine + Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
                for (int i = 1; i < texts.Length; i++)
                {
                    try
                    {
                        list.Add(new ProfileClass(texts[i]));
                    }
                    catch
                    {
                        continue;
                    }
                }
            }
            catch (Exception ex)
            {
                Vectorダウンロード数グラフ化アプリ.Program.Error = ex;
            }

            return list;
        }

        public static int WriteProfiles(string file, ArrayList list)
        {
            try
            {
                string text = "# このファイルは「Vectorダウンロード数グラフ化アプリ」によって作成されました。メール受信の設定情報が記載されています。編集・削除しないでください。" + Environment.NewLine
                + "#" + Environment.NewLine;

                text += Environment.NewLine;
                foreach (ProfileClass profile in list)
                {
                    text += profile.GetText();
                }

                Encoding encoding = Encoding.GetEncoding("Shift-JIS");
                ExFile.WriteAllText(file, text, encoding);
                return list.Count;
            }
            catch (Exception ex)
            {
                Vectorダウンロード数グラフ化アプリ.Program.Error = ex;
                return -1;
            }
        }

        public void Clear()
        {
            this.UIDL.Clear();
            this.Excludes.Clear();
            foreach (MailBox mailbox in this.MailBoxes)
            {
                mailbox.Clear();
            }
        }

        /// <summary>
        /// Returns the trimmed text after the first colon, so "Server: host:1" gives "host:1". A
        /// line with no colon comes back whole and trimmed, because IndexOf returns -1.
        /// </summary>
        public string GetText(string text)
        {
            int index = text.IndexOf(':') + 1;
            return text.Substring(index).Trim();
        }

        public string GetText()
        {
            string text = "Protocol: " + this.Protocol + Environment.NewLine;
            text += "Server: " + this.Server + Environment.NewLine;
            text += "Port: " + this.Port + Environment.NewLine;
            text += "SSL: " + this.SSL + Environment.NewLine;
            text += "User: " + this.User + Environment.NewLine;
            text += "Password: " + CipherClass.EncryptString(this.Password) + Environment.NewLine;
            text += "MailBox: " + MailBox.GetTexts(this.MailBoxes) + Environment.NewLine;
            text += "Timeout: " + this.Timeout + Environment.NewLine;
            foreach (string uid in this.UIDL)
            {
                text += uid + Environment.NewLine;
            }

            return text + Environment.NewLine;
        }

        /// <summary>
        /// Unlike Clear, keeps which mailboxes are targets but forgets fetched UIDs, exclusions and
        /// search dates, so the next IMAP fetch searches from the earliest date and treats every
        /// mail as new.
        /// </summary>
        public void Reset()
        {
            this.UIDL.Clear();
            this.Excludes.Clear();
            foreach (MailBox mailbox in this.MailBoxes)
            {
                mailbox.Date = DateTime.MinValue;
            }
        }

        public override string ToString()
        {
            return string.Format("{0} ({1})", this.User, this.Server);
        }

        /// <summary>
        /// Two profiles match when their servers are equal and one user name is a prefix of the
        /// other, so "abc" matches "abcd". An ExcludeList is matched the same way on its Server and
        /// User. A null argument throws at GetType.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj.GetType().Equals(typeof(ProfileClass)))
            {
                ProfileClass profile = (ProfileClass)obj;
                return this.Server.Equals(profile.Server) && (this.User.StartsWith(profile.User) || profile.User.StartsWith(this.User));
            }

            if (obj.GetType().Equals(typeof(ExcludeList)))
            {
                ExcludeList list = (ExcludeList)obj;
                return this.Server.Equals(list.Server) && (this.User.StartsWith(list.User) || list.User.StartsWith(this.User));
            }

            return base.Equals(obj);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        #endregion

        #region Methods

        /// <summary>
        /// A null argument reads the file into e.Result. Any other argument must be an ArrayList of
        /// profiles, which is written, and e.Result is left unset.
        /// </summary>
        public static void Worker_DoWork(object sender, DoWorkEventArgs e)
        {
            string file = Path.Combine(Application.StartupPath, prof_file);
            if (e.Argument == null)
            {
                ArrayList profiles = ReadProfiles(file);
                e.Result = profiles;
            }
            else
            {
                ArrayList profiles = (ArrayList)e.Argument;
                WriteProfiles(file, profiles);
            }
        }

        #endregion
    }
}
