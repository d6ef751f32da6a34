/*
 * Shared base for mail receivers. It holds the account profile, the owner form for dialogs, the
 * last error, and three BackgroundWorkers with progress reporting and cancellation turned on.
 * Subclasses attach their own DoWork handlers, and callers get the right subclass from
 * GetMailClass and stop work through WorkerCancelAsync. ShowMessage lets worker threads show
 * dialogs on the owner's UI thread.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace Utilities.Mail.Receive
{
    public abstract class ReceiveMail
    {
        public ProfileClass Profile;
        public Form Owner;
        public Exception Error;
        public bool ShowError;

        /// <summary>
        /// Read by the subclasses' read loops; the handlers reset it to false at the start of each
        /// run.
        /// </summary>
        protected bool WorkerCancellationPending;
        protected const int noop = 30;  //  30件ごとにNOOPコマンドを実行して接続状態を確認する
        
        public BackgroundWorker TestWorker = new BackgroundWorker();
        public BackgroundWorker MailBoxWorker = new BackgroundWorker();
        public BackgroundWorker MainWorker = new BackgroundWorker();
        public abstract void TestWorker_DoWork(object sender, DoWorkEventArgs e);
        public abstract void MainWorker_DoWork(object sender, DoWorkEventArgs e);

        public void WorkerCancelAsync()
        {
            // Only busy workers are asked to cancel. Handlers see the request through
            // CancellationPending between steps, so a command already under way still finishes.
            if (TestWorker.IsBusy) TestWorker.CancelAsync();
            if (MailBoxWorker.IsBusy) MailBoxWorker.CancelAsync();
            if (MainWorker.IsBusy) MainWorker.CancelAsync();
        }

        public int Timeout = 20000;
        /// <summary>
        /// Filter called for each mail; the POP3 scans fetch and return only mails given a flag of
        /// zero or more.
        /// </summary>
        public delegate int WorkerDelegate(MailClass mail);
        public delegate DialogResult MessageDelegate(Form form, string message, string title, MessageBoxButtons buttons, MessageBoxIcon icon);
        /// <summary>
        /// Dialog titles are padded to this many characters: 60 when the OS major version is 6 or
        /// later, otherwise 40.
        /// </summary>
        public static int MsgPad = Environment.OSVersion.Version.Major >= 6 ? 60 : 40;

        /// <summary>
        /// Every other constructor chains to this one, so the workers are always configured.
        /// </summary>
        public ReceiveMail()
        {
            TestWorker.WorkerReportsProgress = TestWorker.WorkerSupportsCancellation = true;
            MailBoxWorker.WorkerReportsProgress = MailBoxWorker.WorkerSupportsCancellation = true;
            MainWorker.WorkerReportsProgress = MainWorker.WorkerSupportsCancellation = true;
        }

        public ReceiveMail(Form form)
            : this()
        {
            Owner = form;
        }

        public ReceiveMail(ProfileClass profile)
            : this()
        {
            Profile = profile;
        }

        public ReceiveMail(ProfileClass profile, Form form)
            : this(form)
        {
            Profile = profile;
        }

        public static ReceiveMail GetMailClass(ProfileClass profile)
        {
            return GetMailClass(profile, null);
        }

        public static ReceiveMail GetMailClass(ProfileClass profile, Form form)
        {
            ReceiveMail rm;
            // Any protocol not starting with "POP3", ignoring case, gets IMAPClass, so
            // "POP3(Restricted)" and "POP3(Expanded)" still select POP3Class.
            if (!profile.Protocol.StartsWith("POP3", StringComparison.CurrentCultureIgnoreCase))
                rm = new IMAPClass();
            else
                rm = new POP3Class();

            // Assigned here because the parameterless constructors used above do not take them.
            rm.Profile = profile;
            rm.Owner = form;

            return rm;
        }

        public DialogResult ShowMessage(string message, string title)
        {
            // Defaults to an OK button and an error icon.
            return ShowMessage(Owner, message, title, MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        public DialogResult ShowMessage(string message, string title, MessageBoxButtons buttons, MessageBoxIcon icon)
        {
            return ShowMessage(Owner, message, title, buttons, icon);
        }

        public static DialogResult ShowMessage(Form form, string message, string title, MessageBoxButtons buttons, MessageBoxIcon icon)
        {
            // From a worker thread, Invoke runs this same method again on the form's UI thread and
            // returns its result. With a null form the box is shown without an owner.
            if (form != null && form.InvokeRequired)
                return (DialogResult)form.Invoke(new MessageDelegate(ShowMessage), form, message, title, buttons, icon);
            else
                return MessageBox.Show(form, message, title, buttons, icon);
        }
    }
}
