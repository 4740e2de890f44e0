/*
 * Shows progress for work running on another thread and answers that work's callbacks. Most
 * callbacks wait until the window handle exists and then do their UI work through Invoke on the UI
 * thread. The bar gives each step 100 units: InitSteps sets the maximum to the number of steps
 * times 100, StartStep moves to the step's start, ProgressStep adds a percentage inside the step,
 * and FinishStep jumps to the next boundary. Cancel only raises a flag under a lock on the form,
 * which the worker reads through IsCanceled, and the form refuses to close until CloseDialog
 * allows it.
 */
namespace Quest.LogReader.SqlServer.UI.Dialogs
{
    using Quest.DatabaseReader.SqlServer.PL;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Drawing;
    using System.Threading;
    using System.Windows.Forms;

    public class ProgressDialog : Form, ICallbackHandler, IProgressHandler
    {
        private bool m_canceled;
        private bool m_allowClose;
        private int m_stepIndex;
        private IContainer components;
        private ProgressBar m_progress;
        private Button m_btnCancel;
        private Label m_lblStep;
        private Dictionary<string, bool> m_messages = new Dictionary<string, bool>();
        /// <summary>
        /// Starts at 1, so before InitSteps runs, StartStep accepts only step 0.
        /// </summary>
        private int m_stepCount = 1;

        public ProgressDialog()
        {
            this.InitializeComponent();
        }

        public void CloseDialog()
        {
            // Invoke needs a window handle, so a worker that calls in before the dialog is shown
            // sleeps in 100 ms slices until the handle exists.
            while (!base.IsHandleCreated)
            {
                Thread.Sleep(100);
            }
            base.Invoke(new MethodInvoker(() => {
                object lockObject = this;
                bool lockTaken = false;
                try
                {
                    Monitor.Enter(lockObject = this, ref lockTaken);
                    // Set before Close so that the FormClosing handler lets this close go through.
                    this.m_allowClose = true;
                    this.Close();
                }
                finally
                {
                    if (lockTaken)
                    {
                        Monitor.Exit(lockObject);
                    }
                }
            }));
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        public void FinishStep()
        {
            while (!base.IsHandleCreated)
            {
                Thread.Sleep(100);
            }
            base.Invoke(new MethodInvoker(() => {
                // Moves the bar to the end of the current step; for example, step 1 of 3 ends at
                // 200 of 300.
                this.m_progress.Value = (this.m_stepIndex * 100) + 100;
            }));
        }

        private void InitializeComponent()
        {
            this.m_progress = new ProgressBar();
            this.m_btnCancel = new Button();
            this.m_lblStep = new Label();
            base.SuspendLayout();
            this.m_progress.Location = new Point(12, 0x24);
            this.m_progress.Name = "m_progress";
            this.m_progress.Size = new Size(360, 0x10);
            this.m_progress.Step = 1;
            this.m_progress.TabIndex = 0;
            this.m_btnCancel.DialogResult = DialogResult.Cancel;
            this.m_btnCancel.Location = new Point(0x128, 0x38);
            this.m_btnCancel.Name = "m_btnCancel";
            this.m_btnCancel.Size = new Size(0x4e, 0x16);
            this.m_btnCancel.TabIndex = 1;
            this.m_btnCancel.Text = "Cancel";
            this.m_btnCancel.UseVisualStyleBackColor = true;
            this.m_btnCancel.Click += new EventHandler(this.m_btnCancel_Click);
            this.m_lblStep.AutoSize = true;
            this.m_lblStep.Location = new Point(12, 20);
            this.m_lblStep.Name = "m_lblStep";
            this.m_lblStep.Size = new Size(0x40, 13);
            this.m_lblStep.TabIndex = 2;
            this.m_lblStep.Text = "Progress ...";
            base.AutoScaleDimensions = new SizeF(96f, 96f);
            this.AutoScaleMode = AutoScaleMode.Dpi;
            this.CancelButton = this.m_btnCancel;
            base.ClientSize = new Size(0x180, 0x58);
            base.ControlBox = false;
            base.Controls.Add(this.m_progress);
            base.Controls.Add(this.m_lblStep);
            base.Controls.Add(this.m_btnCancel);
            base.Font = new Font("Tahoma", 8.25f, FontStyle.Regular, GraphicsUnit.Point, 0xcc);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            base.MaximizeBox = false;
            base.MinimizeBox = false;
            base.Name = "ProgressDialog";
            base.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Progress";
            base.FormClosing += new FormClosingEventHandler(this.ProgressDialog_FormClosing);
            base.ResumeLayout(false);
            base.PerformLayout();
        }

        private void m_btnCancel_Click(object sender, EventArgs e)
        {
            object lockObject = this;
            bool lockTaken = false;
            try
            {
                Monitor.Enter(lockObject = this, ref lockTaken);
                // Asks for confirmation once. After a yes, further clicks do nothing, and the
                // cancel cannot be undone.
                if (!this.m_canceled && MessageBoxAdv.QueryConfirm(this, Settings.GetString("Query_Cancel")))
                {
                    this.m_canceled = true;
                }
            }
            finally
            {
                if (lockTaken)
                {
                    Monitor.Exit(lockObject);
                }
            }
        }

        public void ProgressStep(int percent)
        {
            // Values above 100 are capped so a step never spills into the next one. For example,
            // step 2 at 40 percent gives 240.
            if (percent > 100)
            {
                percent = 100;
            }
            while (!base.IsHandleCreated)
            {
                Thread.Sleep(100);
            }
            base.Invoke(new MethodInvoker(() => {
                this.m_progress.Value = (this.m_stepIndex * 100) + percent;
            }));
        }

        public bool QueryContinue(string type, bool repeat, string message)
        {
            // When repeat is false, the first answer given for a type is reused for later
            // questions of that type without asking again.
            if (!repeat && this.m_messages.ContainsKey(type))
            {
                return this.m_messages[type];
            }
            bool result = false;
            while (!base.IsHandleCreated)
            {
                Thread.Sleep(100);
            }
            // The message box runs on the UI thread, and the lambda writes its answer into result
            // before Invoke returns.
            base.Invoke(new MethodInvoker(() => result = MessageBoxAdv.ShowQuery(this, message + Environment.NewLine + Settings.GetString("Query_Continue"))));
            if (!repeat)
            {
                this.m_messages.Add(type, result);
            }
            return result;
        }

        public bool QueryData()
        {
            return false;
        }

        public bool QueryPassword(object target, out string password)
        {
            // Declines every request and hands back an empty password.
            password = string.Empty;
            return false;
        }

        private void ProgressDialog_FormClosing(object sender, FormClosingEventArgs e)
        {
            // The Cancel button carries DialogResult.Cancel and is the form's CancelButton, so
            // clicking it or pressing Escape would close the dialog. This handler keeps the dialog
            // open until CloseDialog sets m_allowClose.
            e.Cancel = !this.m_allowClose;
        }

        public void ShowWarning(string message)
        {
            MethodInvoker method = null;
            // Unlike the other callbacks, this one does not wait for a handle. It shows the
            // message box directly when it is already on the UI thread.
            if (base.InvokeRequired)
            {
                if (method == null)
                {
                    method = delegate {
                        MessageBoxAdv.ShowWarning(this, message);
                    };
                }
                base.Invoke(method);
            }
            else
            {
                MessageBoxAdv.ShowWarning(this, message);
            }
        }

        public void StartStep(int stepIndex, string stepName)
        {
            // An index at or past the step count is ignored, and the label and bar stay unchanged.
            if (stepIndex < this.m_stepCount)
            {
                while (!base.IsHandleCreated)
                {
                    Thread.Sleep(100);
                }
                base.Invoke(new MethodInvoker(() => {
                    this.m_lblStep.Text = stepName + " ...";
                    this.m_stepIndex = stepIndex;
                    this.m_progress.Value = this.m_stepIndex * 100;
                }));
            }
        }

        public void InitSteps(string[] stepNames)
        {
            while (!base.IsHandleCreated)
            {
                Thread.Sleep(100);
            }
            base.Invoke(new MethodInvoker(() => {
                this.m_stepIndex = 0;
                this.m_stepCount = stepNames.Length;
                this.m_progress.Maximum = this.m_stepCount * 100;
            }));
        }

        public bool IsCanceled
        {
            get
            {
                bool canceled;
                bool lockTaken = false;
                try
                {
                    // The Cancel handler holds this lock while its confirmation box is open, so a
                    // worker reading the flag waits until the user answers.
                    Monitor.Enter(this, ref lockTaken);
                    canceled = this.m_canceled;
                }
                finally
                {
                    if (lockTaken)
                    {
                        Monitor.Exit(this);
                    }
                }
                return canceled;
            }
        }
    }
}
