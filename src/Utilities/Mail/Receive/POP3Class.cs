/*
 * Receives mail over POP3, on plain TCP or SSL, from inside the BackgroundWorker handlers owned by
 * the ReceiveMail base. Each handler opens a fresh connection, logs in, does its work and then
 * attempts QUIT; it keeps the first exception in Error and reports status text through
 * ReportProgress. The main handler first tries a scan that reads only headers with TOP before
 * deciding whether to fetch a message. If that scan fails early, the server is recorded as
 * restricted in Profile.Protocol and every new message is fetched with RETR instead. Every command
 * goes through GetResponse, which writes to the stream Connect set up and reads until the POP3
 * reply is complete.
 */
using System;
using System.Linq;
using System.Text;
using System.Net.Sockets;

namespace Utilities.Mail.Receive
{
    /// <summary>
    /// Reads and extends Profile.UIDL and Profile.Excludes, so messages seen or excluded on earlier
    /// runs are skipped.
    /// </summary>
    public class POP3Class : ReceiveMail
    {
        /// <summary>
        /// Three-state value stored in the protocol string: -1 when Profile.Protocol contains
        /// "(Restricted)", 1 when it contains "(Expanded)", and 0 otherwise. Restricted is checked
        /// first, so a string containing both reads as -1.
        /// </summary>
        public int IsExtended
        {
            get
            {
                if (Profile.Protocol.IndexOf("(Restricted)") != -1)
                    return -1;
                if (Profile.Protocol.IndexOf("(Expanded)") != -1)
                    return 1;
                return 0;
            }
            set
            {
                // The setter rebuilds the whole string, so any other text in Protocol is lost.
                // Values other than -1 and 1 leave plain "POP3".
                Profile.Protocol = "POP3";
                if (value == -1)
                    Profile.Protocol += "(Restricted)";
                else if (value == 1)
                    Profile.Protocol += "(Expanded)";
            }
        }

        /// <summary>
        /// After Connect only one of stream and sslStream is set, chosen by Profile.SSL.
        /// GetResponse uses the same flag to pick between them.
        /// </summary>
        private NetworkStream stream = null;
        private System.Net.Security.SslStream sslStream = null;
        /// <summary>
        /// Replies are decoded with this charset, while commands are always sent as ASCII.
        /// </summary>
        string cset = "ISO-2022-JP";
        /// <summary>
        /// Connect replaces this with a new client each time, and Logout closes it.
        /// </summary>
        TcpClient client = new TcpClient();

        public POP3Class()
            : base()
        {
            // The base constructor runs first, so the workers already exist and are configured
            // when these handlers are attached.
            TestWorker.DoWork += TestWorker_DoWork;
            MainWorker.DoWork += MainWorker_DoWork;
        }

        public override void TestWorker_DoWork(object sender, System.ComponentModel.DoWorkEventArgs e)
        {
            System.ComponentModel.BackgroundWorker worker = (System.ComponentModel.BackgroundWorker)sender;
            // Reset at the start of each run; the read loops in StreamWriteAndRead stop early
            // while this is true.
            WorkerCancellationPending = false;
            Error = null;
            string status;

            try
            {
                status = "サーバーに接続中…";
                worker.ReportProgress(-1, status);
                Connect();
                // Cancellation is checked only between steps, so a step already under way runs
                // until it completes or times out.
                if (worker.CancellationPending) goto Finally;

                status = "ログイン中…";
                worker.ReportProgress(-1, status);
                Login();
                if (worker.CancellationPending) goto Finally;

                status = "接続状態を確認中…";
                worker.ReportProgress(-1, status);
                GetResponse("NOOP");
                if (worker.CancellationPending) goto Finally;
            }
            catch (Exception ex)
            {
                Error = ex;
            }
        // Reached both at normal completion and by goto on cancellation. An exception from logout
        // is kept only when nothing failed earlier.
        Finally:
            try
            {
                status = "ログアウト中…";
                worker.ReportProgress(-1, status);
                Logout();
            }
            catch (Exception ex)
            {
                if (Error == null) Error = ex;
            }
            e.Cancel = worker.CancellationPending;
            // True means the connect, login and NOOP steps and the logout all completed without an
            // exception.
            e.Result = Error == null;
        }

        public override void MainWorker_DoWork(object sender, System.ComponentModel.DoWorkEventArgs e)
        {
            // Restricted servers go straight to the RETR scan. For 0 or 1 the TOP scan runs first.
            // Its e.Result stays null if anything fails before the result list is created
            // (connect, login or the TOP 1 0 probe), and that marks the server restricted, so
            // unless cancelled the RETR scan runs in the same call on a new connection. With
            // ShowError set, the failure that caused the fallback is shown first.
            if (IsExtended != -1)
            {
                MainWorker_DoWorkWithTop(sender, e);
                if (!e.Cancel)
                    IsExtended = (e.Result == null) ? -1 : 1;
            }

            if (IsExtended == -1 && !e.Cancel)
            {
                MainWorker_DoWorkWithRetr(sender, e);
            }
        }

        private void MainWorker_DoWorkWithTop(object sender, System.ComponentModel.DoWorkEventArgs e)
        {
            System.ComponentModel.BackgroundWorker worker = (System.ComponentModel.BackgroundWorker)sender;
            // e.Argument is the filter. It returns a flag for each header-only mail, and a
            // negative flag means the body is not fetched and the mail is not returned. A null
            // filter gives every mail FlagStatus.NORMAL.
            WorkerDelegate func = (WorkerDelegate)e.Argument;
            WorkerCancellationPending = false;
            Error = null;
            string status, req, res;
            // Remembers the user's answer across parse errors in this run. It is None before the
            // first error and Ignore after it, meaning ask each time. Once the user agrees to
            // repeat an answer it becomes that Yes or No, and no more dialogs are shown.
            System.Windows.Forms.DialogResult result = System.Windows.Forms.DialogResult.None;

            try
            {
                status = "サーバーに接続中…";
                worker.ReportProgress(-1, status);
                Connect();
                if (worker.CancellationPending) goto Finally;

                status = "ログイン中…";
                worker.ReportProgress(-1, status);
                Login();
                if (worker.CancellationPending) goto Finally;

                status = "拡張仕様を調査中…";
                worker.ReportProgress(-1, status);
                // Probe: any reply that does not start with "+" makes GetResponse throw. That
                // leaves e.Result null, and the caller then switches to RETR.
                Top();
                if (worker.CancellationPending) goto Finally;

                // Created only after the probe succeeds. MainWorker_DoWork and the final e.Cancel
                // both read whether it is still null.
                e.Result = new System.Collections.ArrayList();

                status = "UIDLを取得中…";
                worker.ReportProgress(-1, status);
                req = "UIDL";
                res = GetResponse(req);
                if (worker.CancellationPending) goto Finally;

                System.Collections.ArrayList UIDLs = GetUIDL(res);
                for (int i = 0; i < UIDLs.Count; i++)
                {
                    status = string.Format("「Inbox」を検索中… {0:#,0}/{1:#,0}", i + 1, UIDLs.Count);
                    // Example: item 45 of 200 reports 4500/200 = 22 percent.
                    int percent = (i + 1) * 100 / UIDLs.Count;
                    worker.ReportProgress(percent, status);

                    string UIDL = UIDLs[i].ToString();  //  UIDLはID番号
                    // UIDs already in Profile.UIDL or Profile.Excludes are skipped without sending
                    // any command.
                    if (!Profile.UIDL.Contains(UIDL) && !Profile.Excludes.Contains(UIDL))
                    {
                        try
                        {
                            // The message number sent is the position in the UIDL listing plus
                            // one, not the number printed on the UIDL line. TOP with 0 body lines
                            // returns headers only, so filtering does not download bodies.
                            req = string.Format("TOP {0} 0", i + 1);
                            res = GetResponse(req);
                            if (worker.CancellationPending) break;

                            MailClass mail = new MailClass(Profile, UIDL, res);
                            mail.Flag = (func != null) ? func(mail) : (int)FilterClass.FlagStatus.NORMAL;
                            if (mail.Flag >= 0)
                            {
                                req = string.Format("RETR {0}", i + 1);
                                res = GetResponse(req);
                                if (worker.CancellationPending) break;
                                mail.SetBody(res);
                                ((System.Collections.ArrayList)e.Result).Add(mail);
                            }
                            // The UID is recorded whatever the flag, so mail the filter rejected
                            // is not fetched again on later runs. An exception before this point
                            // leaves the UID unrecorded.
                            Profile.UIDL.Add(UIDL);
                        }
                        catch (Exception ex)
                        {
                            // Without an owner form no dialog can be shown, so the error goes to
                            // the outer catch and ends the whole scan.
                            if (Owner == null) throw ex;

                            System.Windows.Forms.DialogResult dr = System.Windows.Forms.DialogResult.None;
                            if (result == System.Windows.Forms.DialogResult.None || result == System.Windows.Forms.DialogResult.Ignore)
                            {
                                dr = ShowMessage("メール解析中にエラーが発生しました。\n該当のメールを除外リストに追加しますか？\n\n" +
                                    "\u3000・「はい」\u3000\u3000\u3000\t: 除外リストに追加し続行する\n" +
                                    "\u3000・「いいえ」\u3000\u3000\t: 除外リストに追加せずに続行する\n" +
                                    "\u3000・「キャンセル」\t: 処理を中止する\n", "メールの検索".PadRight(MsgPad), System.Windows.Forms.MessageBoxButtons.YesNoCancel, System.Windows.Forms.MessageBoxIcon.Warning);

                                // Cancel rethrows, so the outer catch records the error and the
                                // scan stops; mails already gathered stay in e.Result.
                                if (dr == System.Windows.Forms.DialogResult.Cancel) throw ex;
                                if (result == System.Windows.Forms.DialogResult.None)
                                    result = System.Windows.Forms.DialogResult.Ignore;
                                else if (ShowMessage("以降、同じ処理を繰り返しますか？\n", "メールの検索".PadRight(MsgPad), System.Windows.Forms.MessageBoxButtons.YesNo, System.Windows.Forms.MessageBoxIcon.Warning) == System.Windows.Forms.DialogResult.Yes)
                                    result = dr;
                            }
                            // Trace: at the first error the user answers Yes, so result becomes
                            // Ignore and this mail is excluded. At the second error the user
                            // answers No, then Yes to repeating, so result becomes No and nothing
                            // is excluded. Later errors show no dialogs and are not excluded.
                            if (result == System.Windows.Forms.DialogResult.Yes || dr == System.Windows.Forms.DialogResult.Yes)
                                Profile.Excludes.Add(new ExcludeClass(UIDL));
                        }
                    }
                    if (worker.CancellationPending) break;

                    // With noop at 30, i = 29, 59 and so on, so NOOP is sent after every 30th
                    // listed message, skipped ones included. Noop catches its own errors, so a
                    // failed NOOP never ends the scan.
                    if (i % noop == (noop - 1))
                        Noop();
                }
            }
            catch (Exception ex)
            {
                Error = ex;
            }
        Finally:
            try
            {
                status = "ログアウト中…";
                worker.ReportProgress(-1, status);
                Logout();
            }
            catch (Exception ex)
            {
                if (Error == null) Error = ex;
            }
            // Once the result list exists, cancellation is not reported as Cancel, so the mails
            // collected before the break are still delivered.
            e.Cancel = (worker.CancellationPending && e.Result == null);
            // Runs on the worker thread; ShowMessage passes the dialog to Owner's UI thread when
            // that is needed.
            if (ShowError && Error != null) ShowMessage(Error.Message, "メールの検索".PadRight(MsgPad));
        }

        /// <summary>
        /// Same scan as the TOP variant but without the probe. Each new message is downloaded in
        /// full with RETR, and that one reply is used both to build the MailClass for the filter
        /// and as its body.
        /// </summary>
        private void MainWorker_DoWorkWithRetr(object sender, System.ComponentModel.DoWorkEventArgs e)
        {
            System.ComponentModel.BackgroundWorker worker = (System.ComponentModel.BackgroundWorker)sender;
            WorkerDelegate func = (WorkerDelegate)e.Argument;
            WorkerCancellationPending = false;
            Error = null;
            string status, req, res;
            System.Windows.Forms.DialogResult result = System.Windows.Forms.DialogResult.None;

            try
            {
                status = "サーバーに接続中…";
                worker.ReportProgress(-1, status);
                Connect();
                if (worker.CancellationPending) goto Finally;

                status = "ログイン中…";
                worker.ReportProgress(-1, status);
                Login();
                if (worker.CancellationPending) goto Finally;

                e.Result = new System.Collections.ArrayList();

                status = "UIDLを取得中…";
                worker.ReportProgress(-1, status);
                req = "UIDL";
                res = GetResponse(req);
                if (worker.CancellationPending) goto Finally;

                System.Collections.ArrayList UIDLs = GetUIDL(res);
                for (int i = 0; i < UIDLs.Count; i++)
                {
                    status = string.Format("「Inbox」を検索中… {0:#,0}/{1:#,0}", i + 1, UIDLs.Count);
                    int percent = (i + 1) * 100 / UIDLs.Count;
                    worker.ReportProgress(percent, status);

                    string UIDL = UIDLs[i].ToString();  //  UIDLはID番号
                    if (!Profile.UIDL.Contains(UIDL) && !Profile.Excludes.Contains(UIDL))
                    {
                        try
                        {
                            req = string.Format("RETR {0}", i + 1);
                            res = GetResponse(req);
                            if (worker.CancellationPending) break;

                            MailClass mail = new MailClass(Profile, UIDL, res);
                            mail.Flag = (func != null) ? func(mail) : (int)FilterClass.FlagStatus.NORMAL;
                            if (mail.Flag >= 0)
                            {
                                mail.SetBody(res);
                                ((System.Collections.ArrayList)e.Result).Add(mail);
                            }
                            // As in the TOP scan, the UID is recorded even when the filter rejects
                            // the mail.
                            Profile.UIDL.Add(UIDL);
                        }
                        catch (Exception ex)
                        {
                            if (Owner == null) throw ex;

                            System.Windows.Forms.DialogResult dr = System.Windows.Forms.DialogResult.None;
                            if (result == System.Windows.Forms.DialogResult.None || result == System.Windows.Forms.DialogResult.Ignore)
                            {
                                dr = ShowMessage("メール解析中にエラーが発生しました。\n該当のメールを除外リストに追加しますか？\n\n" +
                                    "\u3000・「はい」\u3000\u3000\u3000\t: 除外リストに追加し続行する\n" +
                                    "\u3000・「いいえ」\u3000\u3000\t: 除外リストに追加せずに続行する\n" +
                                    "\u3000・「キャンセル」\t: 処理を中止する\n", "メールの検索".PadRight(MsgPad), System.Windows.Forms.MessageBoxButtons.YesNoCancel, System.Windows.Forms.MessageBoxIcon.Warning);

                                if (dr == System.Windows.Forms.DialogResult.Cancel) throw ex;
                                if (result == System.Windows.Forms.DialogResult.None)
                                    result = System.Windows.Forms.DialogResult.Ignore;
                                else if (ShowMessage("以降、同じ処理を繰り返しますか？\n", "メールの検索".PadRight(MsgPad), System.Windows.Forms.MessageBoxButtons.YesNo, System.Windows.Forms.MessageBoxIcon.Warning) == System.Windows.Forms.DialogResult.Yes)
                                    result = dr;
                            }
                            if (result == System.Windows.Forms.DialogResult.Yes || dr == System.Windows.Forms.DialogResult.Yes)
                                Profile.Excludes.Add(new ExcludeClass(UIDL));
                        }
                    }
                    if (worker.CancellationPending) break;

                    if (i % noop == (noop - 1))
                        Noop();
                }
            }
            catch (Exception ex)
            {
                Error = ex;
            }
        Finally:
            try
            {
                status = "ログアウト中…";
                worker.ReportProgress(-1, status);
                Logout();
            }
            catch (Exception ex)
            {
                if (Error == null) Error = ex;
            }
            e.Cancel = (worker.CancellationPending && e.Result == null);
            if (ShowError && Error != null) ShowMessage(Error.Message, "メールの検索".PadRight(MsgPad));
        }

        public string[] GetNumbers(string text)
        {
            // Splits on the listed markers, on spaces and on CRLF, dropping empty pieces. For "*
            // SEARCH 2 7\r\nTAGN OK SEARCH Completed\r\n" this yields "2" and "7".
            return text.Split(new string[] { "* SEARCH", " ", "TAGN OK SEARCH Completed", "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
        }

        public System.Collections.ArrayList GetUIDL(string text)
        {
            System.Collections.ArrayList al = new System.Collections.ArrayList();
            string[] ar = text.Split(new string[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);

            // Skips the first line (the status reply) and the last (the "." terminator), and keeps
            // the last whitespace-separated token of each line in between. Example: "+OK\r\n1
            // abc\r\n2 def\r\n.\r\n" gives "abc" and "def". A reply with fewer than three lines
            // gives an empty list.
            for (int i = 1; i < ar.Length - 1; i++)
            {
                string[] item = ar[i].Split();
                al.Add(item[item.Length - 1]);
            }

            return al;
        }

        private string Connect()
        {
            client = new TcpClient();
            // Profile.Timeout is in seconds and the TcpClient timeouts are in milliseconds, so 20
            // becomes 20000.
            client.ReceiveTimeout = Profile.Timeout * 1000;
            client.SendTimeout = Profile.Timeout * 1000;
            client.Connect(Profile.Server, Profile.Port);

            if (!Profile.SSL)
            {
                stream = client.GetStream();
                sslStream = null;
            }
            else
            {
                stream = null;
                sslStream = new System.Net.Security.SslStream(client.GetStream());
                // The server name is passed as the target host for certificate validation;
                // AuthenticateAsClient throws if the handshake fails.
                sslStream.AuthenticateAsClient(Profile.Server);
            }

            // An empty command sends nothing and only reads the server greeting, which must start
            // with "+".
            return GetResponse();
        }

        private string Login()
        {
            string req, res;

            req = string.Format("USER {0}", Profile.User);
            // Both replies must start with "+" or GetResponse throws; the two replies are joined
            // with a blank line.
            res = GetResponse(req) + "\r\n\r\n";
            req = string.Format("PASS {0}", Profile.Password);
            res += GetResponse(req);

            return res;
        }

        private string Noop()
        {
            string req = "NOOP";

            try
            {
                return GetResponse(req);
            }
            catch
            {
                return string.Empty;
            }
        }

        private string Top()
        {
            string req = "TOP 1 0";

            return GetResponse(req);
        }

        /// <summary>
        /// The connection is closed after QUIT, also when QUIT or an earlier step failed.
        /// </summary>
        private string Logout()
        {
            string req = "QUIT";

            try
            {
                return GetResponse(req);
            }
            finally
            {
                client.Close();
            }
        }

        private string GetResponse()
        {
            return GetResponse(string.Empty);
        }

        private string GetResponse(string cmd)
        {
            // Only a non-empty command gets the CRLF terminator; the empty command from
            // GetResponse() just reads.
            if (!string.IsNullOrEmpty(cmd)) cmd += "\r\n";

            string res = (!Profile.SSL) ? StreamWriteAndRead(stream, cmd, cset) : StreamWriteAndRead(sslStream, cmd, cset);
            // POP3 success replies start with "+OK" and error replies with "-ERR". A reply that
            // does not start with "+" is thrown with the reply text as its message, which is how
            // TOP and login failures reach the handlers' catch blocks.
            if (!res.StartsWith("+")) throw new Exception(res);
            return res;
        }

        private string StreamWriteAndRead(NetworkStream stm, string req, string cst)
        {
            //  stmにreqを送信し、レスポンスを文字列cstで取得
            if (req != "")
            {
                byte[] reqbytes = Encoding.ASCII.GetBytes(req);
                stm.Write(reqbytes, 0, reqbytes.Length);
                stm.Flush();
            }

            // Checked on the request with CRLF already appended. RETR and TOP replies span several
            // lines, and so does a bare "UIDL\r\n", but "UIDL n" with an argument gets a one-line
            // reply.
            bool multiLine = (req.ToUpper().StartsWith("RETR") || req.ToUpper().StartsWith("TOP") || req.ToUpper().StartsWith("UIDL\r\n"));
            string str = "";
            byte[] all = new byte[0];

            do
            {
                byte[] buf = new byte[1024 * 1024];
                // Each read takes at most 1 MB; the bytes read so far are decoded together, so a
                // shifted Japanese section split across reads decodes whole.
                int bufSize = stm.Read(buf, 0, buf.Length);
                // A read of zero bytes means the peer closed the connection, and it is thrown as a
                // read error.
                if (bufSize > 0)
                {
                    Array.Resize<byte>(ref buf, bufSize);
                    all = all.Concat(buf).ToArray();
                    str = Encoding.GetEncoding(cst).GetString(all);
                }
                else throw new Exception("Read Error.");

                // The end check runs only once no more bytes are waiting, so a reply whose
                // terminator arrives in a later packet keeps reading. An error reply to a
                // multi-line command is one line.
                if (!stm.DataAvailable) //  全て読み込んだかを判定
                    if ((multiLine && str.StartsWith("+") || str.EndsWith("\r\n")) &&
                        (!multiLine || !str.StartsWith("+") || str.EndsWith("\r\n.\r\n")))
                        break;
            } while (!WorkerCancellationPending);

            // If the loop stops on WorkerCancellationPending, the text read so far is returned
            // even if the reply is incomplete.
            return str;
        }

        /// <summary>
        /// Same protocol handling as the NetworkStream overload, but SslStream has no
        /// DataAvailable, so the end check runs after every read. A terminator split across reads
        /// still works because the whole text is checked again after the next read.
        /// </summary>
        private string StreamWriteAndRead(System.Net.Security.SslStream stm, string req, string cst)
        {
            //  stmにreqを送信し、レスポンスを文字列cstで取得
            if (req != "")
            {
                byte[] reqbytes = Encoding.ASCII.GetBytes(req);
                stm.Write(reqbytes, 0, reqbytes.Length);
                stm.Flush();
            }

            bool multiLine = (req.ToUpper().StartsWith("RETR") || req.ToUpper().StartsWith("TOP") || req.ToUpper().StartsWith("UIDL\r\n"));
            string str = "";
            byte[] all = new byte[0];

            do
            {
                byte[] buf = new byte[1024 * 1024];
                int bufSize = stm.Read(buf, 0, buf.Length);
                if (bufSize > 0)
                {
                    Array.Resize<byte>(ref buf, bufSize);
                    all = all.Concat(buf).ToArray();
                    str = Encoding.GetEncoding(cst).GetString(all);
                }
                else throw new Exception("Read Error.");

                // A single-line reply ends at CRLF. A multi-line reply starting with "+" ends only
                // at CRLF.CRLF, and one starting otherwise ends at its first CRLF.
                if ((multiLine && str.StartsWith("+") || str.EndsWith("\r\n")) &&
                    (!multiLine || !str.StartsWith("+") || str.EndsWith("\r\n.\r\n")))
                    break;
            } while (!WorkerCancellationPending);

            return str;
        }
    }
}
