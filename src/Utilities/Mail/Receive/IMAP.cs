/*
 * Speaks IMAP over a TcpClient, through an SslStream when the profile asks for SSL, to test a
 * login, list mailboxes and fetch new mails into MailClass objects. Each DoWork handler runs
 * Connect, Login and its own commands, then Logout in a separate try so the connection is closed
 * after errors too, keeping the first exception in Error. Every command goes through GetResponse,
 * which adds the fixed tag, sends in ISO-2022-JP and reads the reply. The fetch handler skips UIDs
 * found in Profile.UIDL or Profile.Excludes and adds new ones to UIDL. MailBox converts between
 * LIST replies, the profile-file text and the names sent to SELECT.
 */
namespace Utilities.Mail.Receive
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Globalization;
    using System.Linq;
    using System.Net.Security;
    using System.Net.Sockets;
    using System.Text;
    using System.Text.RegularExpressions;
    using System.Windows.Forms;
    using Utilities.Generic;

    public class IMAPClass : ReceiveMail
    {
        #region Fields

        /// <summary>
        /// Encodes commands and also decodes replies.
        /// </summary>
        private string cset = "ISO-2022-JP";

        private TcpClient client = new TcpClient();

        /// <summary>
        /// Connect sets only one of stream and sslStream, chosen by Profile.SSL, and GetResponse
        /// picks between them the same way.
        /// </summary>
        private NetworkStream stream;

        private SslStream sslStream;

        /// <summary>
        /// Every command uses this single tag. The end regex, GetNumbers and GetResponse's check
        /// all match the literal "TAGN", so changing the tag means changing them too.
        /// </summary>
        private string tagn = "TAGN ";

        /// <summary>
        /// Extra search keys placed before SINCE; "UNSEEN" gives SEARCH (UNSEEN SINCE "...").
        /// </summary>
        public string Command = string.Empty;

        /// <summary>
        /// Chooses BODY.PEEK[HEADER] over RFC822.HEADER for the header fetch; the body is always
        /// fetched with BODY.PEEK[TEXT].
        /// </summary>
        public bool Peek;

        /// <summary>
        /// Ends reading once the final line is the tagged OK line, whatever its words (Dovecot ends
        /// it "... completed (0.001 + 0.000 secs).").
        /// </summary>
        private Regex regex = new Regex(@".*\r\nTAGN\sOK\s.+\r$");

        #endregion

        #region Constructors and Destructors

        public IMAPClass()
        {
            this.TestWorker.DoWork += this.TestWorker_DoWork;
            this.MailBoxWorker.DoWork += this.MailBoxWorker_DoWork;
            this.MainWorker.DoWork += this.MainWorker_DoWork;
        }

        #endregion

        #region Properties

        /// <summary>
        /// An empty Command gives an empty prefix; otherwise it gives the trimmed keys plus one
        /// space, so " UNSEEN " becomes "UNSEEN ".
        /// </summary>
        private string command
        {
            get
            {
                return this.Command.Trim() + (string.IsNullOrEmpty(this.Command) ? "" : " ");
            }
        }

        #endregion

        #region Public Methods and Operators

        /// <summary>
        /// Checks a profile by connecting, logging in and sending NOOP, then sets e.Result to
        /// whether no error happened. Logout runs even after a failure, and an error there is kept
        /// only when nothing failed before.
        /// </summary>
        public override void TestWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            BackgroundWorker worker = (BackgroundWorker)sender;
            this.WorkerCancellationPending = false;
            this.Error = null;
            try
            {
                string msg = "サーバーに接続中…";
                worker.ReportProgress(-1, msg);
                this.Connect();
                if (!worker.CancellationPending)
                {
                    msg = "ログイン中…";
                    worker.ReportProgress(-1, msg);
                    this.Login();
                    if (!worker.CancellationPending)
                    {
                        msg = "接続状態を確認中…";
                        worker.ReportProgress(-1, msg);
                        this.GetResponse("NOOP");
                    }
                }
            }
            catch (Exception ex)
            {
                this.Error = ex;
            }

            try
            {
                string msg = "ログアウト中…";
                worker.ReportProgress(-1, msg);
                this.Logout();
            }
            catch (Exception ex)
            {
                if (this.Error == null)
                {
                    this.Error = ex;
                }
            }

            e.Cancel = worker.CancellationPending;
            e.Result = this.Error == null;
        }

        /// <summary>
        /// Fetches new mails from every target mailbox into e.Result. The argument is a filter
        /// delegate or null, and its return value becomes the mail's Flag. A negative Flag leaves
        /// the mail out and its UID unrecorded, so the mail is checked again on a later run.
        /// </summary>
        public override void MainWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            BackgroundWorker worker = (BackgroundWorker)sender;
            ReceiveMail.WorkerDelegate filter = (ReceiveMail.WorkerDelegate)e.Argument;
            this.WorkerCancellationPending = false;
            this.Error = null;
            DialogResult repeat = DialogResult.None;
            // Taken before any search and stored as each finished mailbox's Date, so mail that
            // arrives during the run still falls inside the next SINCE window.
            DateTime now = DateTime.Now;
            try
            {
                string msg = "サーバーに接続中…";
                worker.ReportProgress(-1, msg);
                this.Connect();
                if (!worker.CancellationPending)
                {
                    msg = "ログイン中…";
                    worker.ReportProgress(-1, msg);
                    this.Login();
                    if (!worker.CancellationPending)
                    {
                        // Created only after login, so e.Result stays null when connecting or
                        // logging in fails or is cancelled.
                        e.Result = new ArrayList();
                        foreach (MailBox mailbox in this.Profile.MailBoxes)
                        {
                            if (mailbox.IsTarget)
                            {
                                msg = string.Format("「{0}」を選択中…", mailbox);
                                worker.ReportProgress(-1, msg);
                                // Mailbox names go out quoted and in modified UTF-7 (EncodedName),
                                // not as the display Name.
                                string cmd = string.Format("SELECT {0}", Quote(mailbox.EncodedName));
                                string rsp = this.GetResponse(cmd);
                                if (worker.CancellationPending)
                                {
                                    break;
                                }

                                msg = string.Format("「{0}」を検索中…", mailbox);
                                worker.ReportProgress(-1, msg);
                                // SINCE compares dates only and GetDateString goes back one day,
                                // so successive runs overlap; UIDL keeps the overlap from being
                                // fetched twice.
                                string since = mailbox.GetDateString();
                                cmd = string.Format("SEARCH ({0}SINCE \"{1}\")", this.command, since);
                                rsp = this.GetResponse(cmd);
                                if (worker.CancellationPending)
                                {
                                    break;
                                }

                                // SEARCH returns sequence numbers, which hold only for this
                                // session, so each one is turned into a UID, and UIDL uses that
                                // UID to recognise mails across sessions.
                                string[] numbers = this.GetNumbers(rsp);
                                for (int i = 0; i < numbers.Length; i++)
                                {
                                    msg = string.Format("「{0}」を検索中… {1:#,0}/{2:#,0}", mailbox, i + 1, numbers.Length);
                                    int percent = (i + 1) * 100 / numbers.Length;
                                    worker.ReportProgress(percent, msg);
                                    cmd = string.Format("FETCH {0} UID", numbers[i]);
                                    rsp = this.GetResponse(cmd);
                                    string uid = this.GetUID(rsp);
                                    if (worker.CancellationPending)
                                    {
                                        break;
                                    }

                                    // Mails already fetched or excluded are skipped before any
                                    // header or body is read.
                                    if (!this.Profile.UIDL.Contains(uid) && !this.Profile.Excludes.Contains(uid))
                                    {
                                        try
                                        {
                                            if (this.Peek)
                                            {
                                                cmd = string.Format("FETCH {0} (BODY.PEEK[HEADER])", numbers[i]);
                                            }
                                            else
                                            {
                                                cmd = string.Format("FETCH {0} (RFC822.HEADER)", numbers[i]);
                                            }

                                            rsp = this.GetResponse(cmd);
                                            if (worker.CancellationPending)
                                            {
                                                break;
                                            }

                                            MailClass mail = new MailClass(this.Profile, uid, rsp);
                                            // A null filter keeps every mail with Flag 0. The
                                            // assignment happens before the test, so kept and
                                            // dropped mails both get their Flag.
                                            if ((mail.Flag = filter == null ? 0 : filter(mail)) >= 0)
                                            {
                                                cmd = string.Format("FETCH {0} (BODY.PEEK[TEXT])", numbers[i]);
                                                rsp = this.GetResponse(cmd);
                                                if (worker.CancellationPending)
                                                {
                                                    break;
                                                }

                                                mail.SetBody(rsp);
                                                // The UID is recorded only after the body has
                                                // arrived, so a failure in between leaves the mail
                                                // to be tried again unless it is excluded below.
                                                this.Profile.UIDL.Add(uid);
                                                ((ArrayList)e.Result).Add(mail);
                                            }
                                        }
                                        catch (Exception)
                                        {
                                            // Catches errors from the header fetch, the parse, the
                                            // filter and the body fetch. With no Owner, the error
                                            // is rethrown to the outer catch, which ends the run.
                                            // Otherwise a Yes/No/Cancel dialog asks about the
                                            // mail: Yes excludes it and continues, No continues,
                                            // and Cancel ends the run.
                                            if (this.Owner == null)
                                            {
                                                throw;
                                            }

                                            DialogResult result = DialogResult.None;
                                            // The first dialog moves repeat from None to Ignore.
                                            // From the second error on, a Yes/No question follows
                                            // that asks whether to reuse the answer. Answering No
                                            // and then Yes sets repeat to No, so later errors get
                                            // no dialog and, since result stays None, no
                                            // exclusion.
                                            if (repeat == DialogResult.None || repeat == DialogResult.Ignore)
                                            {
                                                result = this.ShowMessage("メール解析中にエラーが発生しました。\n該当のメールを除外リストに追加しますか？\n\n\u3000・「はい」\u3000\u3000\u3000\t: 除外リストに追加し続行する\n\u3000・「いいえ」\u3000\u3000\t: 除外リストに追加せずに続行する\n\u3000・「キャンセル」\t: 処理を中止する\n", "メールの検索".PadRight(MsgPad), MessageBoxButtons.YesNoCancel, MessageBoxIcon.Exclamation);
                                                if (result == DialogResult.Cancel)
                                                {
                                                    throw;
                                                }

                                                if (repeat == DialogResult.None)
                                                {
                                                    repeat = DialogResult.Ignore;
                                                }
                                                else if (this.ShowMessage("以降、同じ処理を繰り返しますか？\n", "メールの検索".PadRight(MsgPad), MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation) == DialogResult.Yes)
                                                {
                                                    repeat = result;
                                                }
                                            }

                                            if (repeat == DialogResult.Yes || result == DialogResult.Yes)
                                            {
                                                this.Profile.Excludes.Add(new ExcludeClass(uid));
                                            }
                                        }
                                    }

                                    if (worker.CancellationPending)
                                    {
                                        break;
                                    }

                                    // Sends NOOP after every noop-th message, for example after i
                                    // = 9, 19 and so on when noop is 10; Noop swallows its own
                                    // errors.
                                    if (i % noop == noop - 1)
                                    {
                                        this.Noop();
                                    }
                                }

                                if (worker.CancellationPending)
                                {
                                    break;
                                }

                                // A mailbox gets its new Date only when its loop ran to the end
                                // without cancellation or error, so an interrupted mailbox is
                                // searched from its old date next time.
                                mailbox.Date = now;
                            }

                            if (worker.CancellationPending)
                            {
                                break;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                this.Error = ex;
            }

            try
            {
                string msg = "ログアウト中…";
                worker.ReportProgress(-1, msg);
                this.Logout();
            }
            catch (Exception ex)
            {
                if (this.Error == null)
                {
                    this.Error = ex;
                }
            }

            // Cancel is set only while e.Result is null, so a run cancelled after login still
            // reports its partial list.
            e.Cancel = worker.CancellationPending && e.Result == null;
            if (this.ShowError && this.Error != null)
            {
                this.ShowMessage(this.Error.Message, "メールの検索".PadRight(MsgPad));
            }
        }

        /// <summary>
        /// Collects every whitespace-separated token that parses as an integer, but only when the
        /// reply contains the tagged OK: "* SEARCH 3 5 9\r\nTAGN OK done\r\n" gives 3, 5 and 9.
        /// </summary>
        public string[] GetNumbers(string text)
        {
            List<string> list = new List<string>();
            if (text.Contains("TAGN OK"))
            {
                int i;
                foreach (string s in text.Split())
                {
                    if (int.TryParse(s, out i))
                    {
                        list.Add(s);
                    }
                }
            }

            return list.ToArray();
        }

        /// <summary>
        /// "* 3 FETCH (UID 42)\r\nTAGN OK done\r\n" splits on "(UID " and ")" into "* 3 FETCH ",
        /// "42" and the rest, and the second piece is the UID. A reply with fewer than two pieces
        /// throws IndexOutOfRangeException.
        /// </summary>
        public string GetUID(string text)
        {
            string[] parts = text.Split(new string[] { "(UID ", ")" }, StringSplitOptions.RemoveEmptyEntries);
            string uid = parts[1];
            return uid;
        }

        /// <summary>
        /// Reads one UID per reply line and skips the final tagged line; "* 1 FETCH (UID 42)" gives
        /// "42" as its last non-empty piece.
        /// </summary>
        public ArrayList GetUIDL(string text)
        {
            ArrayList list = new ArrayList();
            string[] lines = text.Split(new string[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
            for (int i = 0; i < lines.Length - 1; i++)
            {
                string[] parts = lines[i].Split(new string[] { "(UID ", ")" }, StringSplitOptions.RemoveEmptyEntries);
                string uid = parts[parts.Length - 1];
                list.Add(uid);
            }

            return list;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Drops CR and LF, escapes backslashes before quotes so the backslashes added for quotes
        /// are not doubled, and wraps the result in quotes: a"b\c becomes "a\"b\\c". Null is sent
        /// as "".
        /// </summary>
        private static string Quote(string text)
        {
            string value = (text ?? string.Empty).Replace("\r", string.Empty).Replace("\n", string.Empty);
            return "\"" + value.Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"";
        }

        /// <summary>
        /// Lists all mailboxes with LIST "" "*" and turns the reply into MailBox objects in
        /// e.Result.
        /// </summary>
        private void MailBoxWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            BackgroundWorker worker = (BackgroundWorker)sender;
            this.WorkerCancellationPending = false;
            this.Error = null;
            try
            {
                string msg = "サーバーに接続中…";
                worker.ReportProgress(-1, msg);
                this.Connect();
                if (!worker.CancellationPending)
                {
                    msg = "ログイン中…";
                    worker.ReportProgress(-1, msg);
                    this.Login();
                    if (!worker.CancellationPending)
                    {
                        // Set before LIST, so a failing LIST still delivers an empty list and is
                        // not reported as cancelled, with the exception kept in Error.
                        e.Result = new ArrayList();
                        msg = "メールボックスを検索中…";
                        worker.ReportProgress(-1, msg);
                        string cmd = "LIST \"\" \"*\"";
                        string rsp = this.GetResponse(cmd);
                        e.Result = MailBox.GetMailBoxesFromList(rsp);
                    }
                }
            }
            catch (Exception ex)
            {
                this.Error = ex;
            }

            try
            {
                string msg = "ログアウト中…";
                worker.ReportProgress(-1, msg);
                this.Logout();
            }
            catch (Exception ex)
            {
                if (this.Error == null)
                {
                    this.Error = ex;
                }
            }

            e.Cancel = worker.CancellationPending && e.Result == null;
            if (this.ShowError && this.Error != null)
            {
                this.ShowMessage(this.Error.Message, "メールボックスの検索".PadRight(MsgPad));
            }
        }

        /// <summary>
        /// The socket timeouts are in milliseconds, so a Profile.Timeout of 30 gives 30000. With
        /// SSL, AuthenticateAsClient checks the server against Profile.Server. The greeting is read
        /// with an empty command, which sends nothing and reads once.
        /// </summary>
        private string Connect()
        {
            this.client = new TcpClient();
            this.client.ReceiveTimeout = this.Profile.Timeout * 1000;
            this.client.SendTimeout = this.Profile.Timeout * 1000;
            this.client.Connect(this.Profile.Server, this.Profile.Port);
            if (!this.Profile.SSL)
            {
                this.stream = this.client.GetStream();
                this.sslStream = null;
            }
            else
            {
                this.stream = null;
                this.sslStream = new SslStream(this.client.GetStream());
                this.sslStream.AuthenticateAsClient(this.Profile.Server);
            }

            string rsp = this.GetResponse();
            return rsp;
        }

        private string Login()
        {
            // Sends user and password as quoted strings, with quotes and backslashes escaped by
            // Quote.
            string cmd = string.Format("LOGIN {0} {1}", Quote(this.Profile.User), Quote(this.Profile.Password));
            string rsp = this.GetResponse(cmd);
            return rsp;
        }

        /// <summary>
        /// Errors are swallowed and give an empty string, so a failed keep-alive does not stop the
        /// fetch loop.
        /// </summary>
        private string Noop()
        {
            string cmd = "NOOP";
            try
            {
                string rsp = this.GetResponse(cmd);
                return rsp;
            }
            catch
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// The connection is closed after LOGOUT, also when LOGOUT or an earlier step failed.
        /// </summary>
        private string Logout()
        {
            string cmd = "LOGOUT";
            try
            {
                string rsp = this.GetResponse(cmd);
                return rsp;
            }
            finally
            {
                this.client.Close();
            }
        }

        private string GetResponse()
        {
            return this.GetResponse(string.Empty);
        }

        /// <summary>
        /// Adds the tag and CRLF to a non-empty command and reads the reply. Only the start of the
        /// reply is tested: anything not beginning with "*" or "TAGN OK" throws with the tag cut
        /// off, so "TAGN NO login failed" gives a message starting "NO login failed". Callers that
        /// need the tagged OK after untagged lines, such as GetNumbers, check for it themselves.
        /// </summary>
        private string GetResponse(string cmd)
        {
            if (!string.IsNullOrEmpty(cmd))
            {
                cmd = this.tagn + cmd + "\r\n";
            }

            string rsp;
            if (!this.Profile.SSL)
            {
                rsp = this.StreamWriteAndRead(this.stream, cmd, this.cset);
            }
            else
            {
                rsp = this.StreamWriteAndRead(this.sslStream, cmd, this.cset);
            }

            if (!Regex.Match(rsp, "^(\\*|TAGN OK)").Success)
            {
                throw new Exception(rsp.StartsWith(this.tagn) ? rsp.Substring(this.tagn.Length) : rsp);
            }

            return rsp;
        }

        /// <summary>
        /// Sends req if there is one, then reads until one of four things holds. Either there was
        /// no request, so one read takes the greeting, or the reply does not start with "*" and is
        /// tagged only, or the end regex finds the tagged OK line, or WorkerCancellationPending is
        /// set. A zero-byte read means the peer closed the connection and throws.
        /// </summary>
        private string StreamWriteAndRead(NetworkStream stm, string req, string cst)
        {
            if (req != "")
            {
                byte[] reqbyte = Encoding.GetEncoding(cst).GetBytes(req);
                stm.Write(reqbyte, 0, reqbyte.Length);
                stm.Flush();
            }

            string rsp = "";
            // Reads in chunks of up to 1 MiB and decodes all the bytes read so far together, so a
            // shifted Japanese section split across two reads decodes whole.
            byte[] resbyte = new byte[0];
            byte[] all = new byte[0];
            do
            {
                // Grows the buffer back to 1 MiB each round, because the previous round shrank it
                // to the bytes actually read before appending them.
                Array.Resize(ref resbyte, 1024 * 1024);
                int len = stm.Read(resbyte, 0, resbyte.Length);
                if (len > 0)
                {
                    Array.Resize(ref resbyte, len);
                    all = all.Concat(resbyte).ToArray();
                    rsp = Encoding.GetEncoding(cst).GetString(all);
                }
                else
                {
                    throw new Exception("Read Error.");
                }
            }
            while (req != "" && rsp.StartsWith("*") && !this.regex.Match(rsp).Success && !this.WorkerCancellationPending);

            return rsp;
        }

        private string StreamWriteAndRead(SslStream stm, string req, string cst)
        {
            if (req != "")
            {
                byte[] reqbyte = Encoding.GetEncoding(cst).GetBytes(req);
                stm.Write(reqbyte, 0, reqbyte.Length);
                stm.Flush();
            }

            string rsp = "";
            byte[] resbyte = new byte[0];
            byte[] all = new byte[0];
            do
            {
                Array.Resize(ref resbyte, 1024 * 1024);
                int len = stm.Read(resbyte, 0, resbyte.Length);
                if (len > 0)
                {
                    Array.Resize(ref resbyte, len);
                    all = all.Concat(resbyte).ToArray();
                    rsp = Encoding.GetEncoding(cst).GetString(all);
                }
                else
                {
                    throw new Exception("Read Error.");
                }
            }
            while (req != "" && rsp.StartsWith("*") && !this.regex.Match(rsp).Success && !this.WorkerCancellationPending);

            return rsp;
        }

        #endregion
    }

    /// <summary>
    /// An IMAP mailbox. Name is the display form and EncodedName is the modified UTF-7 form sent to
    /// the server.
    /// </summary>
    public class MailBox
    {
        #region Fields

        public string Name;
        public string EncodedName;

        /// <summary>
        /// Set from LIST when the flag list contains HasChildren; GetText stores it as bit 4.
        /// </summary>
        public bool HasChildren;

        /// <summary>
        /// Set from LIST when the flag list holds more than one word. ToString shows it as " (*)"
        /// and GetText stores it as bit 8.
        /// </summary>
        public bool IsSpecial;

        public bool IsTarget;

        /// <summary>
        /// Start time of the last finished search of this mailbox; MinValue means it has never been
        /// searched.
        /// </summary>
        public DateTime Date = DateTime.MinValue;
        #endregion

        #region Constructors and Destructors

        public MailBox()
        {
            this.Name = this.EncodedName = "Inbox";
            this.IsTarget = true;
            this.HasChildren = this.IsSpecial = false;
        }

        #endregion

        #region Public Methods and Operators

        public override string ToString()
        {
            string text = this.Name;
            if (this.IsSpecial)
            {
                text += " (*)";
            }

            return text;
        }

        public void Clear()
        {
            this.IsTarget = false;
            this.Date = DateTime.MinValue;
        }

        /// <summary>
        /// Compares Name only, ignoring case under the current culture, so EncodedName, flags and
        /// Date play no part. A null argument throws at GetType.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj.GetType().Equals(typeof(MailBox)))
            {
                MailBox box = (MailBox)obj;
                return this.Name.Equals(box.Name, StringComparison.CurrentCultureIgnoreCase);
            }

            return base.Equals(obj);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        /// <summary>
        /// An unsearched mailbox gets a SINCE date early enough to cover all mail. Otherwise the
        /// day before Date is written as dd-MMM-yyyy with English month names, so a Date on the 5th
        /// gives the 4th of the same month.
        /// </summary>
        public string GetDateString()
        {
            if (this.Date.Equals(DateTime.MinValue))
            {
                return "01-Jan-1900";
            }

            CultureInfo info = new CultureInfo("en-US");
            DateTime dt = this.Date.AddDays(-1);
            return dt.ToString("dd-MMM-yyyy", info);
        }

        /// <summary>
        /// Writes Name, then Date as yyMMdd or "-", then the flag bits, so a target with children
        /// that has never been searched becomes "Inbox(-)&lt;6&gt;"; GetMailBoxFromText reads this
        /// form back.
        /// </summary>
        public string GetText()
        {
            int bits = 0;
            if (this.IsTarget)
            {
                bits += 2;
            }

            if (this.HasChildren)
            {
                bits += 4;
            }

            if (this.IsSpecial)
            {
                bits += 8;
            }

            // Only the day is kept, so a Date read back from the file is midnight of that day.
            return this.Name + "(" + (this.Date.Equals(DateTime.MinValue) ? "-" : this.Date.ToString("yyMMdd")) + ")" + "<" + bits + ">";
        }

        #endregion

        #region Methods

        public static string GetTexts(ArrayList list)
        {
            string text = string.Empty;
            foreach (MailBox box in list)
            {
                if (box.IsTarget || !box.Date.Equals(DateTime.MinValue))
                {
                    text += box.GetText() + ";";
                }
            }

            return text;
        }

        public static ArrayList GetMailBoxesFromList(string text)
        {
            string[] array = text.Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
            ArrayList list = new ArrayList();
            // Skips the last line, the tagged OK.
            for (int i = 0; i < array.Length - 1; i++)
            {
                list.Add(GetMailBoxFromList(array[i]));
            }

            return list;
        }

        /// <summary>
        /// Splits a LIST line on "(", ")" and quotes with empties removed. * LIST (\HasNoChildren)
        /// "/" "INBOX" gives "* LIST ", "\HasNoChildren", " ", "/", " ", "INBOX", so the flags are
        /// the second piece and the name is the last. Every result starts as a non-target.
        /// </summary>
        public static MailBox GetMailBoxFromList(string text)
        {
            MailBox mailbox = new MailBox();
            string[] array = text.Split(new[] { "(", ")", "\"" }, StringSplitOptions.RemoveEmptyEntries);
            mailbox.IsTarget = false;
            mailbox.HasChildren = array[1].IndexOf("HasChildren") != -1;
            mailbox.IsSpecial = array[1].Split().Length > 1;
            string name = array[array.Length - 1].Trim(' ', '\r', '\n');
            // Name holds the decoded display form, while EncodedName keeps the server's form for
            // SELECT.
            mailbox.Name = ModifiedUTF7.FromModifiedUTF7String(name);
            mailbox.EncodedName = name;
            return mailbox;
        }

        /// <summary>
        /// Reverses GetText: "Inbox(-)&lt;6&gt;" splits on ( ) &lt; &gt; into "Inbox", "-" and "6".
        /// The "-" fails the exact parse and leaves Date at MinValue, and 6 sets IsTarget and
        /// HasChildren. EncodedName is rebuilt from Name, not read from the text, and a missing
        /// bits piece throws.
        /// </summary>
        public static MailBox GetMailBoxFromText(string text)
        {
            MailBox mailbox = new MailBox();
            string[] parts = text.Split(new[] { '(', ')', '<', '>' }, StringSplitOptions.RemoveEmptyEntries);
            mailbox.Name = parts[0];
            mailbox.EncodedName = ModifiedUTF7.ToModifiedUTF7String(parts[0]);
            CultureInfo info = new CultureInfo("ja-JP");
            DateTimeStyles style = DateTimeStyles.None;
            DateTime.TryParseExact(parts[1], "yyMMdd", info, style, out mailbox.Date);
            int bits = Convert.ToInt32(parts[2]);
            mailbox.IsTarget = (bits & 2) != 0;
            mailbox.HasChildren = (bits & 4) != 0;
            mailbox.IsSpecial = (bits & 8) != 0;
            return mailbox;
        }

        /// <summary>
        /// Splits the profile's MailBox value on ";" and parses each entry; an empty value gives an
        /// empty list.
        /// </summary>
        public static ArrayList GetMailBoxesFromText(string text)
        {
            string[] array = text.Split(new[] { ";" }, StringSplitOptions.RemoveEmptyEntries);
            ArrayList list = new ArrayList();
            for (int i = 0; i < array.Length; i++)
            {
                list.Add(GetMailBoxFromText(array[i]));
            }

            return list;
        }

        #endregion
    }
}
