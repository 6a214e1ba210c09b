/*
 * Shows a message, and a progress bar when the job reports progress, while a Job runs, and then
 * navigates according to the result. The job starts once, on the first Loaded event. It runs
 * either asynchronously on a new thread, with its Executed event passed back to the dispatcher, or
 * synchronously on the dispatcher after a 200 ms delay. OnDone then advances on success, applies
 * the cancel strategy on cancellation, or shows the exception text. SetViewNavigator must be
 * called before the job finishes, because without a navigator OnDone does nothing.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using ValnoRa.Base.Jobs;
using ValnoRa.Base.SL.SilverlightApp.Navigation;

namespace ValnoRa.DiLand.SL.SilverlightApp.Navigation.Views
{
    public partial class ExecuteJobView : UserControl
    {
        /// <summary>
        /// The initial true value matters only for the parameterless constructor, because the full
        /// constructor overwrites it.
        /// </summary>
        private readonly Boolean activateNextViewOnJobExecuted = true;
        private readonly Boolean ignoreExceptions;
        private readonly Job job;
        private ExecuteJobViewCancelJobStrategy cancelJobStrategy;
        private Boolean loaded;
        private Boolean runAsync;

        private ViewNavigator<OrderViewState> viewNavigator;

        /// <summary>
        /// Builds only the XAML. It sets no job and attaches no Loaded handler, so nothing runs
        /// from this constructor alone.
        /// </summary>
        public ExecuteJobView()
        {
            InitializeComponent();
        }

        #region Constructors (1)

        public ExecuteJobView(string message, Job job, Boolean activateNextViewOnJobExecuted, Boolean ignoreExceptions, Boolean runAsync)
            : this()
        {
            this.runAsync = runAsync;
            this.Loaded += WhenLoaded;

            this.job = job;
            // The job subscribes to progress only when it supports progress; otherwise the bar
            // stays collapsed.
            if (job.ProgressSupported)
            {
                this.JobProgressBar.Visibility = Visibility.Visible;
                job.ProgressChanged += WhenJobProgressChanged;
            }
            else
                this.JobProgressBar.Visibility = Visibility.Collapsed;

            this.activateNextViewOnJobExecuted = activateNextViewOnJobExecuted;
            this.ignoreExceptions = ignoreExceptions;

            this.MessageTextBlock.Text = message;
        }

        #endregion Constructors

        #region Properties (2)

        public ExecuteJobViewCancelJobStrategy CancelJobStrategy
        {
            get
            {
                return cancelJobStrategy;
            }
            set
            {
                cancelJobStrategy = value;
                // NotSupported hides the cancel button, and every other strategy shows it.
                this.CancelButton.Visibility = cancelJobStrategy == ExecuteJobViewCancelJobStrategy.NotSupported
                                                   ? Visibility.Collapsed
                                                   : Visibility.Visible;
            }
        }

        public Action OnAfterCancel { get; set; }
        public Action<Job> OnCancel { get; set; }

        #endregion Properties

        public void SetViewNavigator(ViewNavigator<OrderViewState> viewNavigator)
        {
            this.viewNavigator = viewNavigator;
        }

        #region Methods (2)

        // Private Methods (2) 

        private void CancelJob()
        {
            // Passes the job to the OnCancel delegate when one is set; stopping the job is left to
            // that delegate.
            if (this.OnCancel != null)
                this.OnCancel(this.job);
        }

        private void OnDone(JobExecution je)
        {
            var vn = this.viewNavigator;
            if (vn != null)
            {
                // On cancellation, OnAfterCancel runs first. After that, only the Continue
                // strategy advances to the next view; NotSupported and CancelOperation stay on
                // this view.
                if (je.Cancelled)
                {
                    if (this.OnAfterCancel != null)
                        this.OnAfterCancel();

                    switch (this.CancelJobStrategy)
                    {
                        case ExecuteJobViewCancelJobStrategy.NotSupported:
                            break;

                        case ExecuteJobViewCancelJobStrategy.CancelOperation:
                            break;

                        case ExecuteJobViewCancelJobStrategy.Continue:
                            vn.ActivateNextView();
                            break;
                    }
                }
                else if (je.Succedeed || ignoreExceptions)
                {
                    if (this.activateNextViewOnJobExecuted)
                        vn.ActivateNextView();
                }
                else if(je.ThrownException != null )
                    MessageBox.Show(je.ThrownException.ToString());
            }
        }

        #endregion Methods

        #region -- EventHandlers --

        private void WhenJobExecuted(object sender, JobExecutedEventArgs e)
        {
            // OnDone shows message boxes and drives navigation, so it is queued on this view's
            // dispatcher instead of running on the thread that raised Executed.
            base.Dispatcher.InvokeAsync(() => this.OnDone(e.JobExecution));
        }

        private void WhenJobProgressChanged(object sender, System.ComponentModel.ProgressChangedEventArgs e)
        {
            this.JobProgressBar.Value = e.ProgressPercentage;
        }

        private void WhenLoaded(object sender, RoutedEventArgs e)
        {
            // Loaded can be raised more than once for the same control, and this flag makes the
            // job start only the first time.
            if (this.loaded) return;

            this.loaded = true;

            if (this.runAsync)
            {
                // The handler is attached before the job starts, so a job that finishes quickly
                // still reaches OnDone.
                this.job.Executed += WhenJobExecuted;
                this.job.ExecuteAsync(JobAsyncExecutionStrategy.NewThread);
            }
            else
            {
                Task.Factory.StartNew(
                    () =>
                    {
                        // The pool thread waits 200 ms and then queues the work on the dispatcher.
                        // Execute runs there synchronously and blocks that thread until it
                        // returns, and then OnDone is called directly.
                        Thread.Sleep(200);
                        base.Dispatcher.InvokeAsync(() =>
                        {
                            var je = this.job.Execute();
                            OnDone(je);
                        });
                    });
            }
        }

        #endregion
    }
}
