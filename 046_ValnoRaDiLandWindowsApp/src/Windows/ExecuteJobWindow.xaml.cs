/*
 * Shows a modal WPF dialog that runs a Job on the thread pool once the dialog has loaded, tracks
 * its progress and offers cancellation. The static helpers find the owner's ancestor Window, show
 * the dialog and read back the JobExecution that the Executed handler stored. Window_Closing
 * blocks closing until canClose is set, either when the job finishes or after a confirmed cancel.
 * After closing, the Executed handler may report success or the thrown exception.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Threading;
using System.Windows;
using ValnoRa.Base;
using ValnoRa.Base.Jobs;
using static ValnoRa.Base.Lang;
using ValnoRa.Base.Utils;

namespace ValnoRa.DiLand.WindowsApp.Windows {
	/// <summary>
	/// Interaction logic for ExecuteJobWindow.xaml
	/// </summary>
	public partial class ExecuteJobWindow : Window {
		private readonly Job job;
		/// <summary>
		/// Window_Closing checks this flag. It stays false until the job has executed or a cancel
		/// was confirmed, so the user cannot dismiss the dialog while the job runs.
		/// </summary>
		private bool canClose;
		private bool displaySuccessMessage;
		private bool displayThrownException = true;

		public ExecuteJobWindow() {
			InitializeComponent();

			CancelButton.Content  = LocManager.GetString("S_Texts_Cancel");
			TaskTextBlock.Text    = LocManager.GetString("S_Texts_Wait");
			TaskTextBlock2.Text   = LocManager.GetString("S_Texts_Wait");
		}

		/// <summary>
		/// Subscribes to Executed before the window loads, because Window_Loaded starts the job. It
		/// hides the progress bar and Cancel button when the job lacks those features.
		/// </summary>
		public ExecuteJobWindow(Job job, bool displayThrownException = true, bool displaySuccessMessage = false)
			: this() {

			this.job = job;
			this.job.Executed += WhenJobExecuted;
			this.displayThrownException = displayThrownException;
			this.displaySuccessMessage = displaySuccessMessage;

			if (this.job.ProgressSupported) {
				this.job.ProgressChanged += WhenJobProgressChanged;
			} else {
				TaskProgressBar.Visibility = Visibility.Collapsed;
			}

			if (!job.CancellationSupported) {
				CancelButton.Visibility = Visibility.Collapsed;
			}
		}

		#region Public Properties

		public JobExecution JobExecution { get; private set; }

		#endregion Public Properties

		#region Public Methods

		public static void ExecuteJob(DependencyObject owner, Job job, bool displaySuccessMessage = false) {

			ExecuteJob<JobResult>(owner, job, displaySuccessMessage);
		}

		/// <summary>
		/// Returns the result only when the execution succeeded. A failed or cancelled run, or no
		/// recorded execution, yields null. A result of another type makes the cast throw.
		/// </summary>
		public static TJobResult ExecuteJob<TJobResult>(DependencyObject owner, Job job, bool displaySuccessMessage = false) where TJobResult : JobResult {

			Window window = WindowsUtils.FindAncestor<Window>(owner);
			ExecuteJobWindow wnd = new ExecuteJobWindow(job, true, displaySuccessMessage) { Owner = window };
			wnd.ShowDialog();
			if (wnd?.JobExecution != null && wnd.JobExecution.Succedeed) {
				return (TJobResult)wnd.JobExecution.Result;
			}

			return null;
		}

		public static JobExecution ExecuteJobAndGetJobExecution(DependencyObject owner, Job job) {

			Window window = WindowsUtils.FindAncestor<Window>(owner);

			ExecuteJobWindow wnd = new ExecuteJobWindow(job, true, false) { Owner = window };
			wnd.ShowDialog();

			return wnd.JobExecution;
		}

		public static JobExecution ExecuteJobEx(DependencyObject owner, Job job, bool displayThrownException = true) {

			Window window = WindowsUtils.FindAncestor<Window>(owner);

			ExecuteJobWindow wnd = new ExecuteJobWindow(job, displayThrownException, false) { Owner = window };
			wnd.ShowDialog();

			return wnd.JobExecution;
		}

		public static void ExecuteJobs(DependencyObject owner, ICollection<Job> jobs) {

			Window window = WindowsUtils.FindAncestor<Window>(owner);
			ExecuteJobWindow wnd;

			foreach (Job job in jobs) {

				wnd = new ExecuteJobWindow(job, true, false) { Owner = window };
				wnd.ShowDialog();

				// Stops at the first job that did not succeed, so the remaining jobs are never
				// shown.
				if (!wnd.JobExecution.Succedeed) {
					break;
				}
			}
		}

		#endregion Public Methods

		#region Private Methods

		private void AskForCancel() {
			if (job.CancellationSupported) {

				// The job is held while the confirmation is open, then either cancelled or
				// resumed.
				job.Suspend();

				if (DialogUtils.ShowConfirmation(this, LocManager.GetString("S_Messages_CancelOperation"))) {

					TaskTextBlock.Visibility = Visibility.Visible;
					TaskStackPanel.Visibility = Visibility.Hidden;

					// Cancel runs on a pool thread, leaving the UI thread free. canClose must be
					// set before Close is marshalled back, or Window_Closing would veto it.
					ThreadPool.QueueUserWorkItem(
						delegate {

							job.Cancel();

							this.canClose = true;
							this.Dispatcher.BeginInvoke(
								(Action)(() => Close())
							);
						}
					);

				} else {
					job.Resume();
				}
			}
		}

		#endregion Private Methods

		#region Events

		private void CancelButton_Click(object sender, RoutedEventArgs e) {
			AskForCancel();
		}

		private void WhenJobExecuted(object sender, JobExecutedEventArgs e) {

			// Stored before closing so callers reading JobExecution after ShowDialog returns see
			// the outcome.
			this.JobExecution = e.JobExecution;

			canClose = true;
			Close();

			// A cancelled execution shows nothing, whatever the display flags say.
			if (displayThrownException && !e.JobExecution.Cancelled) {
				if (e.JobExecution.Succedeed) {
					if (displaySuccessMessage) {
						DialogUtils.ShowMessage(this, LocManager.GetString("S_Messages_OperationCompleted"), MessageBoxButton.OK, MessageBoxImage.Asterisk);
					}
				} else {
					if (e.JobExecution.ThrownException != null) {

						Exception ex = e.JobExecution.ThrownException;

						// For these exception types, the message is used as a localization key and
						// shown as a plain error. Other exceptions get the full exception dialog.
						if (ex is ApplicationException || ex is IOException) {
							DialogUtils.ShowError(this, LocManager.GetString(ex.Message));
						} else {
							DialogUtils.ShowException(this, e.JobExecution.ThrownException);
						}
					}
				}
			}
		}

		private void WhenJobProgressChanged(object sender, ProgressChangedEventArgs e) {
			TaskProgressBar.Value = e.ProgressPercentage;
		}

		private void Window_Closing(object sender, CancelEventArgs e) {
			if (!canClose) {
				e.Cancel = true;
			}
		}

		private void Window_Loaded(object sender, RoutedEventArgs e) {
			// The job starts only once the dialog is loaded.
			job.ExecuteAsync(JobAsyncExecutionStrategy.ThreadPool);
		}

		#endregion Events
	}
}
