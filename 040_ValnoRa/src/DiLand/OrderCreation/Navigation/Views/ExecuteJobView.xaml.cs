/*
 * Shows a message, an optional image and a progress indicator while a Job runs asynchronously,
 * then navigates according to how the job ended. The constructor picks the image and progress mode
 * from system settings and the job's progress support. The first Loaded event starts a two-second
 * timer when progress is not reported, gives the job a shared sync object, subscribes to Executed
 * and starts the job. WhenJobExecuted then handles cancellation, success (optionally showing a
 * final message) or failure (optionally offering a retry). Unloaded only stops the timer.
 */
namespace ValnoRa.DiLand.OrderCreation.Navigation.Views
{
	using System;
	using System.ComponentModel;
	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Media.Imaging;
    using System.Windows.Threading;
    using Base;
    using Base.Commanding;
    using Base.IO;
    using Base.Jobs;
    using Base.Logging;
    using Base.WindowsApp.Navigation;
    using Controls;
    using ValnoRa.DiLand.Library.Helpers;
    using ValnoRa.DiLand.WindowsApp;
    using Library;
    using Library.Components;
    using Navigation.ViewTasks;
    using WindowsApp;

    public partial class ExecuteJobView : UserControl
	{
        /// <summary>
        /// Static, so every job started by any instance of this view receives the same object as
        /// its SyncObject.
        /// </summary>
        private static readonly object executeJobSyncObject = new object();

        private readonly Func<string> getFinalMessage;

        private readonly bool ignoreExceptions;

        private readonly Job job;

        /// <summary>
        /// Used only when progress is not reported: it fires once after two seconds and reveals the
        /// pb indicator, unless progressBar is already visible.
        /// </summary>
        private readonly DispatcherTimer indiscriminateProgressBarTimer = new DispatcherTimer();

        private readonly bool progressSupported;

        private readonly CommandRegistry registry;

        private ExecuteJobViewCancelJobStrategy cancelJobStrategy;

        private bool loaded;

        /// <summary>
        /// The field initializer only matters for the parameterless constructor; the full
        /// constructor always overwrites it.
        /// </summary>
        private readonly bool activateNextViewOnJobExecuted = true;
        private ViewNavigator<OrderViewState> viewNavigator = null;
        
        /// <summary>
        /// This constructor alone never hooks Loaded and leaves job null, so a view built this way
        /// starts no job.
        /// </summary>
        public ExecuteJobView()
		{
			this.InitializeComponent();

            this.registry = new CommandRegistry(this);
            this.registry.Register("CancelJob", this.CancelJob);

            CanRetry = false;            
		}

        /// <summary>
        /// Chains to the parameterless constructor, so the CancelJob command is registered and
        /// CanRetry starts as false.
        /// </summary>
        public ExecuteJobView(string message, Job job, BitmapSource image, bool activateNextViewOnJobExecuted, bool ignoreExceptions, bool isIndeterminate = false, Func<string> getFinalMessage = null)
			: this()
		{
			this.Loaded += this.WhenLoaded;
            this.Unloaded += this.WhenUnloaded;

			this.job = job;
            this.getFinalMessage = getFinalMessage;

            // The image is hidden when none is passed or the setting disables it; otherwise it is
            // capped at the bitmap's own size so it is never scaled up.
            if (image == null || !DiLandApp.Core.SystemSettings.ShowExecuteJobImages)
            {
                this.JobImage.Visibility = Visibility.Collapsed;
            }
            else
            {
                this.JobImage.Source = image;
                this.JobImage.MaxHeight = image.Height;
                this.JobImage.MaxWidth = image.Width;                
            }

            this.progressSupported = job.ProgressSupported;
            // With circular progress bars enabled, both flags are forced off, so progressBar
            // collapses and the timer later shows pb instead.
            if (DiLandApp.Core.SystemSettings.ShowCircularProgressBars)
            {
                this.progressSupported = false;
                isIndeterminate = false;
            }

            this.pb.Visibility = Visibility.Collapsed;
            if (this.progressSupported)
            {
                this.progressBar.Visibility = Visibility.Visible;
                // Only reporting jobs drive the bar value; this subscription is never removed.
                job.ProgressChanged += this.WhenJobProgressChanged;
            }
            else
            {
                // An indeterminate bar stays visible, so the timer tick returns early and pb never
                // appears.
                if (isIndeterminate)
                {
                    this.progressBar.Visibility = Visibility.Visible;
                    this.progressBar.IsIndeterminate = true;
                }
                else
                {
                    this.progressBar.Visibility = Visibility.Collapsed;
                }                
            }

            this.activateNextViewOnJobExecuted = activateNextViewOnJobExecuted;
            this.ignoreExceptions = ignoreExceptions;
            
            this.MessageContainer.Text = message;
		}

        public ExecuteJobViewCancelJobStrategy CancelJobStrategy
        {
            get { return this.cancelJobStrategy; }
            set
            {
                this.cancelJobStrategy = value;
                // The XAML starts the button collapsed, so it only appears once this setter
                // receives a strategy other than NotSupported.
                this.CancelJobButton.Visibility = (this.cancelJobStrategy == ExecuteJobViewCancelJobStrategy.NotSupported ? Visibility.Collapsed : Visibility.Visible);
            }            
        }

        public bool CanRetry { get; set; }

        public Action OnAfterCancel { get; set; }

        public Action<Job> OnCancel { get; set; }

        public void SetViewNavigator(ViewNavigator<OrderViewState> viewNavigator)
        {
            this.viewNavigator = viewNavigator;
        }

        /// <summary>
        /// Only forwards the request to OnCancel; the view reacts later, when the job raises
        /// Executed with Cancelled set.
        /// </summary>
        private void CancelJob()
        {
            if (this.OnCancel != null)
            {
                this.OnCancel(this.job);
            }            
        }

        private void WhenIndiscriminateProgressBarTimerTick(object sender, EventArgs e)
        {
            this.indiscriminateProgressBarTimer.Stop();
            if (this.progressBar.Visibility == Visibility.Visible)
            {
                return;
            }

            this.pb.Visibility = Visibility.Visible;
            this.pb.Opacity = 1;

            // Invoking an empty delegate at Background priority waits until higher-priority
            // dispatcher work, such as layout and rendering, has been processed, so pb is drawn at
            // once.
            Application.Current.Dispatcher.Invoke(DispatcherPriority.Background, new Action(delegate { }));
        }

        private void WhenJobExecuted(object sender, JobExecutedEventArgs e)
        {
            // A navigator set through SetViewNavigator takes precedence over one looked up from
            // this control; with neither, the result is ignored.
            ViewNavigator<OrderViewState> viewNavigator = this.viewNavigator ?? NavigationUtils.GetViewNavigator<OrderViewState>(this);
            if (viewNavigator == null)
            {
                return;
            }
            // Cancellation is checked before success or failure. OnAfterCancel runs whatever the
            // strategy; with NotSupported or any other strategy the view stays where it is.
            if (e.JobExecution.Cancelled)
            {
                if (OnAfterCancel != null)
                    OnAfterCancel();
                if (CancelJobStrategy == ExecuteJobViewCancelJobStrategy.CancelOperation)
                {
                    viewNavigator.StartTask(new CancelOrderViewTask(CancelOrderReason.Cancelled));
                }
                if (CancelJobStrategy == ExecuteJobViewCancelJobStrategy.Continue)
                {
                    viewNavigator.ActivateNextView();
                }

                return;
            }
            
            // With ignoreExceptions a failed job follows the success path, and its exception is
            // kept in the view state for later views.
            if (e.JobExecution.Succedeed || this.ignoreExceptions)
            {
                viewNavigator.ViewState.LastJobThrownException = e.JobExecution.ThrownException;
                DiLandApp.Core.Logger.Info("Operazione completata", LogParams.Add("Job", this.job.GetType().ToString()));
                string message = null;
                if(getFinalMessage != null)
                {
                    message = getFinalMessage();
                }

                // The final message is computed only after the job has run; when it has content,
                // navigation waits until the user dismisses it.
                if (StringUtils.HasContent(message))
                {
                    this.ShowMessage(message, MessageBoxButton.OK, result =>
                                                                   {
                                                                       if (this.activateNextViewOnJobExecuted)
                                                                       {
                                                                           viewNavigator.ActivateNextView();
                                                                       }
                                                                   });
                }
                else
                {
                    if (this.activateNextViewOnJobExecuted)
                    {
                        viewNavigator.ActivateNextView();
                    }
                }
            }
            else
            {
                DiLandApp.Core.Logger.Error("L'operazione è stata completata con errori", e.JobExecution.ThrownException);
                // Without retry, any failure goes straight to the fatal error task.
                if (this.CanRetry)
                {
                    this.ShowMessage("S_Views_ExecuteJob_Retry", MessageBoxButton.YesNoCancel,
                                     result => 
                                         {
                                             // Yes reruns the same job; Executed is still
                                             // subscribed, so this handler runs again for the new
                                             // result. No moves on despite the error, and Cancel
                                             // or closing the box starts the fatal error task.
                                             switch ((MessageBoxResult)result)
                                             {
                                                 case MessageBoxResult.Yes:
                                                     this.job.ExecuteAsync();
                                                     break;

                                                 case MessageBoxResult.No:
                                                     viewNavigator.ActivateNextView();
                                                     break;                                                 

                                                 default:
                                                     viewNavigator.StartTask(new FatalErrorOrderViewTask());
                                                     break;
                                             }
                                         });
                }
                else
                {
                    viewNavigator.StartTask(new FatalErrorOrderViewTask());                    
                }
            }
        }

        private void WhenJobProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // The reported percentage is assigned directly, so the bar's range must match 0 to
            // 100.
            this.progressBar.Value = e.ProgressPercentage;
        }

        private void WhenLoaded(object sender, RoutedEventArgs e)
        {
            // Loaded can fire again when the control re-enters the visual tree; the flag keeps the
            // job from being started twice and handlers from being attached twice.
            if (!this.loaded)
            {
                if (!this.progressSupported)
                {
                    this.indiscriminateProgressBarTimer.Tick += this.WhenIndiscriminateProgressBarTimerTick;

                    this.indiscriminateProgressBarTimer.Interval = TimeSpan.FromSeconds(2);
                    this.indiscriminateProgressBarTimer.Start();
                }                
                
                this.loaded = true;

                // The sync object and the Executed handler are set before ExecuteAsync so the
                // completion cannot be missed.
                this.job.SyncObject = executeJobSyncObject;

                this.job.Executed += this.WhenJobExecuted;
                this.job.ExecuteAsync();                
            }
        }

        private void WhenUnloaded(object sender, RoutedEventArgs e)
        {
            // Only the timer is stopped; a running job continues, and its handlers stay attached
            // to this view.
            this.indiscriminateProgressBarTimer.Stop();
        }
	}
}
