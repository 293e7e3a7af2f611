// Stand-in for the tools library's ProgressBox: a modal progress dialog that runs a work delegate on a BackgroundWorker.
using System.ComponentModel;
using System.Windows.Forms;

namespace TwinCAT.Scope2.Tools
{
    public class ProgressBox : Form
    {
        public delegate bool WorkDelegate(BackgroundWorker worker, DoWorkEventArgs e);

        private readonly ProgressBar bar = new ProgressBar { Dock = DockStyle.Top };
        private readonly BackgroundWorker worker = new BackgroundWorker { WorkerReportsProgress = true, WorkerSupportsCancellation = true };

        private ProgressBox(string caption, int maximum, WorkDelegate work)
        {
            Text = caption;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new System.Drawing.Size(300, 60);
            bar.Maximum = maximum;
            Button cancel = new Button { Text = "Cancel", Dock = DockStyle.Bottom };
            cancel.Click += (s, e) => worker.CancelAsync();
            Controls.Add(bar);
            Controls.Add(cancel);
            worker.DoWork += (s, e) => e.Result = work(worker, e);
            worker.ProgressChanged += (s, e) => bar.Value = System.Math.Max(bar.Minimum, System.Math.Min(bar.Maximum, e.ProgressPercentage));
            worker.RunWorkerCompleted += (s, e) =>
            {
                bool ok = e.Error == null && !e.Cancelled && e.Result is bool done && done;
                DialogResult = ok ? DialogResult.OK : DialogResult.Cancel;
            };
            Shown += (s, e) => worker.RunWorkerAsync();
        }

        /// <summary>Runs the work while the dialog shows; OK when it returned true and was neither cancelled nor failed.</summary>
        public static DialogResult Show(IWin32Window owner, string caption, int maximum, WorkDelegate work)
        {
            using (ProgressBox box = new ProgressBox(caption, maximum, work))
            {
                Form ownerForm = (owner as Control)?.FindForm();
                return ownerForm != null ? box.ShowDialog(ownerForm) : box.ShowDialog();
            }
        }
    }
}
