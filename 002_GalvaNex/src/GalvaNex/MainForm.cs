/*
 * Hosts the window that drives database work: the constructor wires the Maintenance events, the
 * maintenance button starts an asynchronous run whose progress, version-upgrade question and
 * completion come back through those events, and the clear-server-ID button runs
 * ModifyDatabase.ClearServerIdAsync and reports its outcome from a continuation. The command panel
 * is disabled while either job runs and re-enabled when it ends. ReportFeedback and ClearFeedback
 * move onto the UI thread when called from another thread, and closing the form while maintenance
 * is busy asks the user to confirm.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;
using GalvaNex.Database;
using GalvaNex.Properties;
using FirebirdSql.Data.FirebirdClient;
using System.Globalization;
using System.Security.Principal;
using log4net;

namespace GalvaNex
{
    public partial class MainForm : Form
    {
        private static readonly ILog Log = LogManager.GetLogger("GalvaNex.MainForm");
        private Maintenance maintenance;

        public MainForm()
        {
            InitializeComponent();

            this.maintenance = new Maintenance();
            this.maintenance.MaintenanceProgress += new EventHandler<MaintenanceProgressEventArgs>(maintenance_MaintenanceProgress);
            this.maintenance.MaintenanceMinimumVersionUpgrade += new EventHandler<CancelEventArgs>(maintenance_MaintenanceMinimumVersionUpgrade);
            this.maintenance.MaintenanceCompleted += new EventHandler<MaintenanceEventArgs>(maintenance_MaintenanceCompleted);

            // The path box is prefilled only when the default database file exists; otherwise it
            // starts empty.
            this.textBoxDatabaseFilePath.Text = File.Exists(Program.DefaultDatabasePath) ? Program.DefaultDatabasePath : string.Empty;
        }

        private void HandleButtonStartMaintenanceClick(object sender, EventArgs e)
        {
            Log.Info("ControlEvent - Start maintenance");
            // Disabling the panel blocks a second start until MaintenanceCompleted re-enables it.
            this.panelCommands.Enabled = false;
            this.textBoxResult.Text = string.Empty;
            maintenance.StartMaintenanceAsync(textBoxDatabaseFilePath.Text);
        }

        private void maintenance_MaintenanceCompleted(object sender, MaintenanceEventArgs e)
        {
            this.panelCommands.Enabled = true;
            // A blank line separates the run's output from the final line, which is added only
            // when the run succeeded.
            this.ReportFeedback("");

            if (e.Succeeded)
            {                
                this.ReportFeedback(Resources.MaintenanceCompleted);
            }
        }

        private void maintenance_MaintenanceMinimumVersionUpgrade(object sender, CancelEventArgs e)
        {
            // Resource strings hold line breaks as a literal backslash followed by n, so they are
            // turned into real newlines before display.
            string message = Resources.MaintenanceVersionWarning.Replace("\\n", "\n");

            var dialogResult = MessageBox.Show(this, message, Resources.MaintenanceWarningCaption,
                MessageBoxButtons.YesNo, MessageBoxIcon.Warning);

            // Answering No sets Cancel so the raiser of the event sees the refusal; Yes leaves it
            // false.
            e.Cancel = dialogResult == System.Windows.Forms.DialogResult.No;
        }

        private void maintenance_MaintenanceProgress(object sender, MaintenanceProgressEventArgs e)
        {
            foreach (string message in e.Messages)
            {
                this.ReportFeedback(message);
            }
        }

        private void Form1_FormClosing(object sender, FormClosingEventArgs e)
        {
            Log.Info("ControlEvent - Closing");

            if (maintenance.IsBusy)
            {
                string warningMessage = Resources.MaintenanceProgressWarning.Replace("\\n", "\n");
                // The warning text is a format string whose placeholder receives the backup file
                // name; answering No keeps the form open.
                string message = string.Format(CultureInfo.InvariantCulture, warningMessage, maintenance.BackupFileName);

                var dialogResult = MessageBox.Show(this, message, Resources.MaintenanceWarningCaption,
                    MessageBoxButtons.YesNo, MessageBoxIcon.Warning);

                e.Cancel = dialogResult == System.Windows.Forms.DialogResult.No;
            }
        }

        private void buttonBrowseFile_Click(object sender, EventArgs e)
        {
            using (OpenFileDialog dialog = new OpenFileDialog())
            {
                dialog.FileName = this.textBoxDatabaseFilePath.Text;
                dialog.CheckFileExists = true;
                dialog.DefaultExt = "FDB";
                dialog.CheckPathExists = true;
                dialog.AutoUpgradeEnabled = false;
                dialog.Filter = Resources.FileDialogFilter;

                if (dialog.ShowDialog(this) == DialogResult.OK)
                {
                    this.textBoxDatabaseFilePath.Text = dialog.FileName;
                }
            }
        }

        private void HandleButtonLogFiles(object sender, EventArgs e)
        {
            Log.Info("ControlEvent - Log files");

            // The relative name "firebird.log" resolves against the current directory; a failed
            // copy is only logged and the data directory is opened anyway.
            string firebirdLogCopyPath = Path.Combine(Program.GalvaNexDataDirectory, "firebird.log");

            try
            {
                File.Copy("firebird.log", firebirdLogCopyPath, true);
            }
            catch (IOException ex)
            {
                Log.WarnFormat("Could not copy {0}: {1}", "firebird.log", ex);
            }

            // Starting a process on a directory path opens it in the shell's file browser.
            Process.Start(Program.GalvaNexDataDirectory);
        }

        private void ClearFeedback()
        {
            // From a worker thread the method re-invokes itself on the UI thread and returns, so
            // the text box is only touched by the thread that owns it.
            if (this.InvokeRequired)
            {
                this.Invoke(new Action(this.ClearFeedback));
                return;
            }

            this.textBoxResult.Text = "";
        }

        private void ReportFeedback(string message)
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new Action<string>(this.ReportFeedback), new object[] { message });
                return;
            }

            // Each message is appended with a newline, so the box accumulates output until it is
            // cleared.
            this.textBoxResult.Text += message + Environment.NewLine;
        }

        private void buttonClearServerId_Click(object sender, EventArgs e)
        {
            string fileName = textBoxDatabaseFilePath.Text;
            ClearFeedback();
            ReportFeedback(string.Format(CultureInfo.CurrentCulture, Resources.OpeningDatabase, fileName));

            var task = ModifyDatabase.ClearServerIdAsync(fileName);
            this.panelCommands.Enabled = false;

            // The continuation may run off the UI thread, so the panel is re-enabled through
            // Invoke and messages go through ReportFeedback's own marshalling.
            task.ContinueWith((tsk) =>
            {
                Invoke(new Action(() => { this.panelCommands.Enabled = true; }));
                if (tsk.IsFaulted)
                {
                    // Flatten unwraps nested AggregateExceptions so InnerException is the first
                    // underlying error, whose type picks the message: missing file, Firebird
                    // error, unsupported version or generic failure.
                    AggregateException ex = tsk.Exception.Flatten();

                    if (ex.InnerException is FileNotFoundException)
                    {
                        ReportFeedback(string.Format(CultureInfo.CurrentCulture, Resources.InvalidDatabasePath, fileName));
                        return;
                    }
                    else if (ex.InnerException is FbException)
                    {
                        ReportFeedback(string.Format(CultureInfo.CurrentCulture, Resources.DatabaseAccessFailed, ex.InnerException.Message));
                        return;
                    }
                    else if (ex.InnerException is NotSupportedException)
                    {
                        ReportFeedback(Resources.DatabaseVersionUnsupported);
                        return;
                    }
                    else
                    {
                        ReportFeedback(string.Format(CultureInfo.CurrentCulture, Resources.UnknownFailure, ex.InnerException.Message));
                        return;
                    }
                }
                // Reached only when the task did not fault.
                ReportFeedback(Resources.ServerIdIsRemoved);
            });
        }
    }
}
