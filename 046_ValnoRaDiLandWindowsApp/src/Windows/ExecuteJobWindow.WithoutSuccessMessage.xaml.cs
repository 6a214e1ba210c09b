/*
 * Runs one Job in a modal window, starting it on a dedicated thread once the window loads and
 * closing when the job reports completion. Window_Closing refuses to close until canClose is set,
 * either by job completion or by a confirmed cancel. The static helpers create the window owned by
 * the caller's ancestor Window, block in ShowDialog, then read JobExecution.
 */
namespace ValnoRa.DiLand.WindowsApp.Windows
{
    using System;
    using System.ComponentModel;
    using System.Collections.Generic;
    using System.Threading;
    using System.Windows;
    using System.Windows.Threading;
    using ValnoRa.Base.Jobs;
    using ValnoRa.Base;
    using ValnoRa.Base.Lang;
    using ValnoRa.Base.Utils;

    /// <summary>
    /// Interaction logic for ExecuteJobWindow.xaml
    /// </summary>
    public partial class ExecuteJobWindow : Window
    {
        private readonly Job job;
        /// <summary>
        /// Set only when the job finishes or a cancel completes; until then closing is refused.
        /// </summary>
        private bool canClose = false;
        private bool displayThrownException = true;

        public ExecuteJobWindow()
        {
            this.InitializeComponent();

            this.CancelButton.Content = LocManager.GetString("S_Texts_Cancel");
            this.TaskTextBlock.Text = LocManager.GetString("S_Texts_Wait");
            this.TaskTextBlock2.Text = LocManager.GetString("S_Texts_Wait");
        }

        public ExecuteJobWindow(Job job, bool displayThrownException = true)
            : this()
        {
            this.job = job;
            // Subscribed in the constructor, before Window_Loaded starts the job, so the
            // completion event cannot be missed.
            this.job.Executed += WhenJobExecuted;

            this.displayThrownException = displayThrownException;

            if (this.job.ProgressSupported)
            {
                this.job.ProgressChanged += WhenJobProgressChanged;
            }
            else
            {
                this.TaskProgressBar.Visibility = Visibility.Collapsed;
            }

            if (!job.CancellationSupported)
            {
                this.CancelButton.Visibility = Visibility.Collapsed;
            }
        }

        public JobExecution JobExecution
        {
            get;
            private set;
        }

        public static void ExecuteJob(
            DependencyObject owner,
            Job job)
        {
            ExecuteJob<JobResult>(owner, job);
        }

        /// <summary>
        /// Returns the result cast to TJobResult when the job succeeded, null otherwise; a result
        /// of another type makes the cast throw.
        /// </summary>
        public static TJobResult ExecuteJob<TJobResult>(
            DependencyObject owner,
            Job job)
            where TJobResult : JobResult
        {
            var window = new ExecuteJobWindow(job)
            {
                Owner = owner.FindAncestor<Window>(),
            };

            window.ShowDialog();

            if (window.JobExecution.Succedeed)
            {
                return (TJobResult)window.JobExecution.Result;
            }
            else
            {
                return null;
            }
        }

        public static JobExecution ExecuteJobEx(
            DependencyObject owner,
            Job job,
            bool displayThrownException)
        {
            var window = new ExecuteJobWindow(job, displayThrownException)
            {
                Owner = owner.FindAncestor<Window>(),
            };

            window.ShowDialog();
            return window.JobExecution;            
        }

        public static void ExecuteJobs(
            DependencyObject owner,
            ICollection<Job> jobs)
        {
            // Runs jobs in collection order, each in its own dialog, and stops at the first that
            // does not succeed.
            foreach (var job in jobs)
            {
                var window = new ExecuteJobWindow(job, displayThrownException: true)
                {
                    Owner = owner.FindAncestor<Window>(),
                };

                window.ShowDialog();

                if (!window.JobExecution.Succedeed)
                    return;
            }
        }

        #region Metodi di supporto privati

        private void AskForCancel()
        {
            if (this.job.CancellationSupported)
            {
                // The job is suspended while the prompt is open and resumed if the user declines.
                this.job.Suspend();
                if (DialogUtils.ShowConfirmation(this, LocManager.GetString("S_Messages_CancelOperation")))
                {
                    this.TaskTextBlock.Visibility = Visibility.Visible;
                    this.TaskStackPanel.Visibility = Visibility.Hidden;

                    // Cancel runs on a pool thread so the UI stays responsive; closing is
                    // marshalled back to the UI thread.
                    ThreadPool.QueueUserWorkItem(
                        state =>
                        {
                            this.job.Cancel();
                            this.canClose = true;
                            Dispatcher.BeginInvoke(new Action(() =>
                            {
                                this.Close();
                            }));
                        });
                }
                else
                {
                    this.job.Resume();
                }
            }
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            AskForCancel();
        }

        private void WhenJobExecuted(object sender, JobExecutedEventArgs e)
        {
            this.JobExecution = e.JobExecution;
            this.canClose = true;
            // The window closes before any error dialog; no dialog is shown for cancelled or
            // successful runs or when no exception was recorded.
            this.Close();

            if (displayThrownException && !e.JobExecution.Cancelled && !e.JobExecution.Succedeed && e.JobExecution.ThrownException != null)
            {
                DialogUtils.ShowException(this, e.JobExecution.ThrownException);
            }
        }

        private void WhenJobProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            this.TaskProgressBar.Value = e.ProgressPercentage;
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // Blocks user closing, such as the title-bar button, while the job is still running.
            if (!this.canClose)
                e.Cancel = true;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Started on load so the window is already visible while the job runs.
            this.job.ExecuteAsync(JobAsyncExecutionStrategy.UseDedicatedThreadAlwaysCreateNew);
        }
        #endregion
    }
}
