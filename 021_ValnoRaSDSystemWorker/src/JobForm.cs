/*
 * Shows a progress dialog while a job runs. The constructor subscribes to the job's events and
 * then starts the job on a new thread. Progress events move the bar. The form refuses to close
 * until the job's Executed handler sets canCloseForm and calls Close. Cancel asks for confirmation
 * before calling Cancel on the job.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using ValnoRa.Base.Jobs;

namespace ValnoRa.SDSystem.Worker
{
    public class JobForm : Form
    {
        public JobForm()
        { 
            InitializeComponent();
        }

        public JobForm(Job job, bool canCancel)
            : this()
        {
            // Any close attempt is checked against canCloseForm, including the title-bar close
            // button.
            FormClosing += WhenFormClosing;

            this.job = job;
            btnCancel.Visible = canCancel;
            job.Executed += WhenJobExecuted;
            job.ProgressChanged += WhenJobProgressChanged;

            progressBar.Value = 0;
            // The job starts only after both handlers are attached, so no Executed or
            // ProgressChanged event can be missed.
            job.ExecuteAsync(JobAsyncExecutionStrategy.NewThread);
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            if (MessageBox.Show(this, "Cancel the operation?", "", MessageBoxButtons.OKCancel) == DialogResult.OK)
            {
                job.Cancel();
            }
        }

        private void WhenFormClosing(object sender, FormClosingEventArgs e)
        {
            // Until the job reports completion, every close request is rejected, so Cancel only
            // asks the job to stop and the window closes later when Executed arrives.
            e.Cancel = !canCloseForm;
        }

        private void WhenJobExecuted(object sender, JobExecutedEventArgs e)
        {
            var jobExecution = e.JobExecution;
            // The error box appears only when the run failed and an exception was recorded; a
            // failure without an exception closes silently.
            if (!jobExecution.Succedeed &&
                jobExecution.ThrownException != null)
            {
                MessageBox.Show(this,
                    jobExecution.ThrownException.ToString(), this.Text, MessageBoxButtons.OK, MessageBoxIcon.Stop);
            }

            // The flag must be set before Close, or WhenFormClosing would veto this close too.
            canCloseForm = true;
            Close();
        }

        private void WhenJobProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            progressBar.Minimum = 0;
            progressBar.Maximum = 100;
            // For example, a ProgressPercentage of 40 fills the bar to 40 of 100.
            progressBar.Value = e.ProgressPercentage;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }

            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.progressBar = new System.Windows.Forms.ProgressBar();
            this.btnCancel = new System.Windows.Forms.Button();
            this.label = new System.Windows.Forms.Label();
            this.SuspendLayout();

            progressBar.Location = new Point(26, 36);
            progressBar.Name = "progressBar";
            progressBar.Size = new Size(410, 30);
            progressBar.TabIndex = 0;

            btnCancel.Location = new Point(361, 72);
            btnCancel.Name = "btnCancel";
            btnCancel.Size = new Size(75, 23);
            btnCancel.TabIndex = 1;
            btnCancel.Text = "Cancel";
            btnCancel.UseVisualStyleBackColor = true;
            btnCancel.Click += btnCancel_Click;

            label.AutoSize = true;
            label.Location = new Point(23, 20);
            label.Name = "label";
            label.Size = new Size(70, 13);
            label.TabIndex = 2;
            label.Text = "Please wait...";

            AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            ClientSize = new System.Drawing.Size(459, 118);
            Controls.Add(this.label);
            Controls.Add(this.btnCancel);
            Controls.Add(this.progressBar);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "JobForm";
            Padding = new Padding(20);
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterScreen;
            Text = "Software download and installation";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private bool canCloseForm = false;
        private IContainer components;

        private Button btnCancel;
        private ProgressBar progressBar;
        private Label label;

        private readonly Job job;

    }
}
