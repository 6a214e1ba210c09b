/*
 * Shows a prompt to insert or remove a removable medium and, once a background check confirms the
 * requested state, stores the medium's directory and media group in the order state and moves to
 * the next view. Checks are TestConfirmJob instances queued on one JobProcessor from three
 * triggers: Confirm, a half-second auto-detect timer, and the main window's device arrival event.
 * Each job reports back through WhenTestConfirmJobExecuted. A shared ManualResetEvent lets the
 * view signal running jobs that a device arrived, and the confirmed flag, checked under a lock,
 * lets only the first successful result navigate. The processor starts in the Loaded handler, and
 * the timer and queue are stopped on cancel, unload or confirmation.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using ValnoRa.Base;
using ValnoRa.Base.ComponentModel;
using ValnoRa.Base.IO;
using ValnoRa.Base.Jobs;
using ValnoRa.Base.Logging;
using ValnoRa.Base.WindowsApp.Navigation;
using ValnoRa.DiLand.OrderCreation.Helpers;
using ValnoRa.DiLand.OrderCreation.MediaLoading;
using ValnoRa.DiLand.OrderCreation.Navigation.PhotoSources;
using ValnoRa.DiLand.WindowsApp;
using ValnoRa.DiLand.WindowsApp.Windows;
using Helper = ValnoRa.DiLand.OrderCreation.Helpers.Helper;

namespace ValnoRa.DiLand.OrderCreation.Navigation.Views
{
	public partial class RemovableMediaView : IConfirmable, ICancellable
	{
		#region [ Fields ]
		
		private readonly RemovableMediaBehaviour behaviour;
		/// <summary>
		/// Serializes result handling so the confirmed check, the state updates and navigation
		/// happen as one step.
		/// </summary>
		private readonly object continueSyncObject = new object();
		/// <summary>
		/// Shared with every queued job: set on device arrival, waited on by insert jobs, and reset
		/// whenever a check fails.
		/// </summary>
		private readonly ManualResetEvent deviceArrivalEvent = new ManualResetEvent(false);
		private readonly RemovableMediaAction removableMediaAction;
		private readonly JobProcessor testProcessor = new JobProcessor();

		private DispatcherTimer autoDetectTimer;
		/// <summary>
		/// Volatile because it is read by ExecuteTestConfirm and the timer tick as well as set in
		/// the result handler.
		/// </summary>
		private volatile bool confirmed;
		private MainWindow mainWindow;

		#endregion

		#region [ Constructors ]

		public RemovableMediaView()
		{
			this.InitializeComponent();

			this.Loaded += WhenLoaded;
			this.Unloaded += WhenUnloaded;
		}

		/// <summary>
		/// Both dependencies are null when the parameterless constructor is used alone, and most
		/// handlers dereference behaviour.
		/// </summary>
		public RemovableMediaView(RemovableMediaBehaviour behaviour, RemovableMediaAction removableMediaAction) : this()
		{
			this.behaviour = behaviour;
			this.removableMediaAction = removableMediaAction;
		}

		#endregion

		#region [ ICancellable Members ]

		/// <summary>
		/// Always allows cancellation, after stopping the timer and the queued checks.
		/// </summary>
		public bool Cancel()
		{
			this.StopCheckOperations();
			return true;
		}

		#endregion

		#region [ IConfirmable Members ]

		public bool Confirm()
		{
			// Outside the IXVONO print tool family, confirming a removal proceeds without checking.
			// Otherwise the check runs asynchronously, and navigation happens from the job result,
			// so this returns false.
			if (!DiLandApp.Core.SystemSettings.IsIxvonoPrintToolFamilyProduct && this.removableMediaAction == RemovableMediaAction.Removal)
			{
				return true;
			}

			this.ExecuteTestConfirm(true);

			return false;
		}

		#endregion

		#region [ Private Methods ]

		/// <summary>
		/// Does nothing unless the behaviour supports opening and closing. The start and stop flags
		/// let callers show the wait indicator before the tray call and hide it afterwards, even if
		/// the call throws.
		/// </summary>
		private void ChangeDisc(bool open, bool start, bool stop)
		{
			if (this.behaviour.SupportsOpenClose)
			{
				if (start)
				{
					this.FindAncestor<IOrderView>().DisplayWait();

					// Pumps pending messages so the wait indicator can render before the tray call
					// runs on this thread.
					this.DoEvents();
				}

				try
				{
					if (open)
					{
						this.behaviour.Open();
						var viewNavigator = this.GetViewNavigator<OrderViewState>();
						// Records that the disc was opened here so the order flow knows to close
						// it at the end.
						viewNavigator.ViewState.SafeCloseDiscAtEnd = true;
					}
					else
					{
						this.behaviour.Close();
					}
				}
				finally
				{
					if (stop)
					{
						this.FindAncestor<IOrderView>().HideWait();

						this.DoEvents();
					}
				}
			}
		}

		private void CloseDisc(bool start, bool stop)
		{
			this.ChangeDisc(false, start, stop);
		}

		private void DoEvents()
		{
			System.Windows.Forms.Application.DoEvents();
		}

		/// <summary>
		/// Queues one availability check. showError is true for user-driven triggers (Confirm,
		/// device arrival), which also stop the timeout and show the wait indicator; timer checks
		/// pass false and fail silently.
		/// </summary>
		[SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "localizzare eccezioni DLL di terze parti")]
		private void ExecuteTestConfirm(bool showError)
		{
			if (this.confirmed)
			{
				return;
			}

			// Stays 0 when there is no navigator, which makes the job skip the free-space test.
			var requiredFreeSpaceInMb = 0d;
			var viewNavigator = this.GetViewNavigator<OrderViewState>();
			if (viewNavigator != null)
			{
				requiredFreeSpaceInMb = viewNavigator.ViewState.RemovableMediaDirectoryRequiredSpaceInMb;
			}
			if (showError)
			{
				this.FindAncestor<IOrderView>().StopTimeout();
				this.FindAncestor<IOrderView>().DisplayWait();
			}

			var job = new TestConfirmJob(this.removableMediaAction, this.behaviour, requiredFreeSpaceInMb, showError, this.deviceArrivalEvent);
			job.Executed += this.WhenTestConfirmJobExecuted;
			this.testProcessor.Enqueue(job);
		}

		private void OpenDisc(bool start, bool stop)
		{
			this.ChangeDisc(true, start, stop);
		}

		private void StopCheckOperations()
		{
			if (this.autoDetectTimer != null)
			{
				this.autoDetectTimer.Stop();
			}

			// Asks the processor to clear its pending operations so no further queued check
			// produces a result.
			this.testProcessor.ClearPendingOperations();
		}

		#endregion

		#region [ Event Handlers ]

		private void WhenAutoDetectTimerTick(object sender, EventArgs e)
		{
			var viewNavigator = this.GetViewNavigator<OrderViewState>();
			// Stops polling once the view has lost its navigator or a check has already succeeded.
			if (viewNavigator == null || this.confirmed)
			{
				this.StopCheckOperations();
				return;
			}

			this.ExecuteTestConfirm(false);
		}

		/// <summary>
		/// Arrival only matters when waiting for an insert. It wakes any job blocked on the event
		/// and starts a visible check.
		/// </summary>
		private void WhenDeviceArrival(object sender, EventArgs e)
		{
			if (this.removableMediaAction == RemovableMediaAction.Insert)
			{
				this.deviceArrivalEvent.Set();
				this.ExecuteTestConfirm(true);
			}
		}

		[SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "localizzare eccezioni DLL di terze parti")]
		private void WhenLoaded(object sender, RoutedEventArgs e)
		{
			this.mainWindow = this.FindAncestor<MainWindow>();
			if (this.mainWindow != null)
			{
				this.mainWindow.DeviceArrival += this.WhenDeviceArrival;
			}
			var viewNavigator = this.GetViewNavigator<OrderViewState>();
			if (viewNavigator == null)
			{
				return;
			}

			// Cleared while this view is shown and set again only after a confirmed insert.
			viewNavigator.ViewState.CheckMediaGroupIsConnectedOrDefault = false;
			System.Windows.Media.Imaging.BitmapSource deviceImage = null;
			System.Windows.Media.Imaging.BitmapSource deviceOverlayImage = null;
			if (this.removableMediaAction == RemovableMediaAction.Insert)
			{
				MessageContainer.Text = viewNavigator.ViewState.LocManager.GetString("S_InsertYourDevice");
				if (DiLandApp.Core.Settings.CardReaderModel != CardReaderModel.VirtualXK)
				{
					deviceImage = this.behaviour.GetImage();
					deviceOverlayImage = this.behaviour.GetInsertionOverlayImage();
				}
			}
			else
			{
				MessageContainer.Text = viewNavigator.ViewState.LocManager.GetString("S_RemoveYourDevice");
				if (DiLandApp.Core.Settings.CardReaderModel != CardReaderModel.VirtualXK)
				{
					deviceImage = this.behaviour.GetImage();
					deviceOverlayImage = this.behaviour.GetRemotionOverlayImage();
				}
			}

			var tryMediaIndicator = this.behaviour as SpecialMemoryCardRemovableMediaBehaviour;
			// Special memory card behaviours in a portrait layout replace the device images and
			// text with a card image and an in/out indicator. The indicator's bottom margin is
			// PositionFromBottom percent of the view height, so 25 on a 1920-pixel-high view gives
			// 480.
			if (tryMediaIndicator != null
				&& this.ActualHeight > this.ActualWidth)
			{
				deviceImage = null;
				deviceOverlayImage = null;
				MessageContainer.Text = string.Empty;
				MediaIndicationDeviceImage.Source = GetImageHelper.GetImage("Cards/" + tryMediaIndicator.Name + ".png");

				double height = tryMediaIndicator.PositionFromBottom;
				height = (this.ActualHeight * height) / 100;
				MediaIndicatorPanel.Margin = new Thickness(10, 0, 10, height);
				
				MediaIndicatorPanel.Visibility = Visibility.Visible;
				if (this.removableMediaAction == RemovableMediaAction.Insert)
				{
					MediaIndicatorImage.Source = GetImageHelper.GetImage("Lanrenex/MediaIndicationIn.png");
				}
				else
				{
					MediaIndicatorImage.Source = GetImageHelper.GetImage("Lanrenex/MediaIndicationOut.png");
				}
			}

			if (deviceImage != null)
			{
				DeviceImage.Source = deviceImage;
				DeviceImage.MaxHeight = deviceImage.Height;
				DeviceImage.MaxWidth = deviceImage.Width;
				DeviceImage.Visibility = Visibility.Visible;
			}
			else
			{
				DeviceImage.Visibility = Visibility.Collapsed;
			}

			if (deviceOverlayImage != null)
			{
				DeviceOverlayImage.Source = deviceOverlayImage;
				DeviceOverlayImage.MaxHeight = deviceOverlayImage.Height;
				DeviceOverlayImage.MaxWidth = deviceOverlayImage.Width;
				DeviceOverlayImage.Visibility = Visibility.Visible;
			}
			else
			{
				DeviceOverlayImage.Visibility = Visibility.Collapsed;
			}

			if (this.behaviour.SupportsOpenClose)
			{
				// The tray is opened automatically for every removal, but for an insert only with
				// the two listed disc reader models.
				var isModelSupported = (new[] { DiscReaderModel.DiMAGE_E30, DiscReaderModel.Generic_BarebonesV1 }).Contains(DiLandApp.Core.Settings.DiscReaderModel);
				if (this.removableMediaAction == RemovableMediaAction.Removal
					|| isModelSupported)
				{
					// Deferred through the dispatcher so the tray opens after this handler
					// returns, with the wait indicator shown and hidden around it.
					Dispatcher.BeginInvoke(new Action(() => this.OpenDisc(true, true)));
				}
			}

			if (this.behaviour.SupportsAutoDetect)
			{
				this.autoDetectTimer = new DispatcherTimer();
				this.autoDetectTimer.Tick += this.WhenAutoDetectTimerTick;
				// Each tick queues a silent check every half second until confirmation or stop.
				this.autoDetectTimer.Interval = TimeSpan.FromSeconds(0.5);
				this.autoDetectTimer.Start();
			}

			// Started last, after every trigger is wired, so checks can be processed.
			this.testProcessor.Start();
		}

		/*
		 *   CUORE DELLA LOGICA
		 */
		[SuppressMessage("Microsoft.Usage", "CA2202:Do not dispose objects multiple times", Justification = "serve per accedere alla cartella in sicurezza")]
		private void WhenTestConfirmJobExecuted(object sender, JobExecutedEventArgs e)
		{
			// The lock and the confirmed flag ensure a result that arrives after success is
			// ignored.
			lock (this.continueSyncObject)
			{
				if (this.confirmed)
				{
					return;
				}
				var viewNavigator = this.GetViewNavigator<OrderViewState>();
				if (viewNavigator == null)
				{
					return;
				}
				var result = e.JobExecution.Result as TestConfirmJobResult;
				// A non-null message means the check failed. The arrival signal is cleared so the
				// next job waits for a new arrival, and the message is shown only for user-driven
				// checks; silent failures just let polling continue.
				if (result.Message != null)
				{
					this.deviceArrivalEvent.Reset();
					if (result.ShowError)
					{
						this.FindAncestor<IOrderView>().HideWait();
						ViewUtils.DisplayMessage(this, result.Message);
						this.FindAncestor<IOrderView>().StartTimeout();
					}
					return;
				}
				// On a successful insert the medium's directory becomes the order source. A 3D
				// product takes priority over a Doc2Print product, and the Doc2Print group never
				// tries to present all items.
				if (this.removableMediaAction == RemovableMediaAction.Insert)
				{
					var drariNooryMediaGroupAcceptor = Helper.GetDrariNooryMediaGroupAcceptor(true);
					var directory = result.Directory;

					if (directory != null)
					{
						viewNavigator.ViewState.RemovableMediaDirectory = directory;
						if (viewNavigator.ViewState.Product3d != null)
						{
							viewNavigator.ViewState.MediaGroup = new Product3dDirectoryMediaGroup(viewNavigator.ViewState.Order, directory.FullName, Helper.GetProduct3dDirectoryMediaGroupAcceptor(), null)
							{
								TryToPresentAllItems = this.behaviour.TryToPresentAllItems,
							};
						}
						else if (viewNavigator.ViewState.Doc2PrintProduct != null)
						{
							viewNavigator.ViewState.MediaGroup = new Doc2PrintDirectoryMediaGroup(viewNavigator.ViewState.Order, directory.FullName, Helper.GetDoc2PrintProductDirectoryMediaGroupAcceptor(), null)
							{
								TryToPresentAllItems = false,
							};
						}
						else
						{
							viewNavigator.ViewState.MediaGroup = new DrariNooryMediaGroup(viewNavigator.ViewState.Order, directory.FullName, drariNooryMediaGroupAcceptor, null)
							{
								TryToPresentAllItems = this.behaviour.TryToPresentAllItems,
								CopyLocalBeforeBetterThumb = behaviour.CopyLocalBeforeBetterThumb,
							};
						}
						// Device backup is requested only when both the system settings and the
						// behaviour support it.
						if (DiLandApp.Core.SystemSettings.SupportsDeviceBackupOnDisc)
						{
							if (this.behaviour.SupportsDeviceBackupOnDisc)
							{
								viewNavigator.ViewState.DoDeviceBackup = true;
							}
						}
					}
				}

				// Set before navigating so any later result or tick stops at the confirmed check.
				this.confirmed = true;
				this.StopCheckOperations();

				viewNavigator.ViewState.CheckMediaGroupIsConnectedOrDefault = this.removableMediaAction == RemovableMediaAction.Insert;

				viewNavigator.ActivateNextView();
			}
		}

		[SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "localizzare eccezioni DLL di terze parti")]
		private void WhenUnloaded(object sender, RoutedEventArgs e)
		{
			if (this.mainWindow != null)
			{
				this.mainWindow.DeviceArrival -= this.WhenDeviceArrival;
			}
			this.StopCheckOperations();
		}

		#endregion
	}

	/// <summary>
	/// Background check that decides whether the medium is in the requested state. Its Result
	/// carries a message key on failure or null on success, plus the directory found and whether to
	/// show the error.
	/// </summary>
	internal class TestConfirmJob : Job
	{
		#region [ Fields ]

		private readonly RemovableMediaAction removableMediaAction;
		private readonly RemovableMediaBehaviour behaviour;
		private readonly double requiredFreeSpaceInMb;
		private readonly bool showError;
		private readonly ManualResetEvent deviceArrivalEvent;

		#endregion

		public TestConfirmJob(RemovableMediaAction removableMediaAction, RemovableMediaBehaviour behaviour, double requiredFreeSpaceInMb, bool showError, ManualResetEvent deviceArrivalEvent)
		{
			this.removableMediaAction = removableMediaAction;
			this.behaviour = behaviour;
			this.requiredFreeSpaceInMb = requiredFreeSpaceInMb;
			this.showError = showError;
			this.deviceArrivalEvent = deviceArrivalEvent;
		}

		protected override void OnExecute()
		{
			string message = null;
			// Drives with a tray are closed first. For an insert the job waits up to 30 seconds
			// for the arrival signal and then 8 more seconds for the medium to settle, before up
			// to 200 immediate availability probes.
			if (this.behaviour.SupportsOpenClose)
			{
				this.Logger.Info("SupportsOpenClose");
				this.behaviour.Close();
				if (removableMediaAction == RemovableMediaAction.Insert
					&& this.deviceArrivalEvent.WaitOne(TimeSpan.FromSeconds(30)))
				{
					System.Threading.Thread.Sleep(TimeSpan.FromSeconds(8));
				}
				for (var i = 0; i < 200; i++)
				{
					Logger.Info("Check IsAvailable");
					if (this.behaviour.IsAvailable())
					{
						Logger.Info("IsAvailable");
						break;
					}
					else
					{
						Logger.Info("IsAvailable == false");
					}
				}
			}

			// Slow-detecting media get a short stability test, 2 consecutive successes within 25
			// probes 200 ms apart. Only if it passes does a longer one follow, 16 consecutive
			// successes within 50 probes. Its outcome is ignored; it only delays the directory
			// lookup.
			if (removableMediaAction == RemovableMediaAction.Insert
				&& this.behaviour.IsSlowToDetect
				&& this.DetectSourceAvailability(200, 25, 1))
			{
				this.DetectSourceAvailability(200, 50, 15);
			}

			var directory = this.behaviour.GetDirectory();
			if (directory != null)
			{
				Logger.Info("Directory", LogParams.Add("FullName", directory.FullName).And("Exists", directory.Exists));
			}

			// Insert succeeds when the directory exists and, if a required size is set, its root
			// has at least that many megabytes free; removal succeeds when the directory is
			// missing or null. Failing cases reopen the tray where supported.
			var directoryExists = directory != null && directory.Exists;
			if (this.removableMediaAction == RemovableMediaAction.Insert)
			{
				if (directoryExists)
				{
					if (this.requiredFreeSpaceInMb > 0)
					{
						var deviceFreeSpaceInMB = IOUtils.GetDiskFreeSpace(directory.Root, FileSystemLengthUnit.MegaBytes);
						if (this.requiredFreeSpaceInMb > deviceFreeSpaceInMB)
						{
							message = "S_InsufficientFreeSpaceOnTheDevice";
						}
					}
				}
				else
				{
					if (this.behaviour.SupportsOpenClose)
					{
						this.behaviour.Open();
					}
					message = "S_TheDeviceIsNotReady";
				}
			}
			else
			{
				if (directoryExists)
				{
					if (this.behaviour.SupportsOpenClose)
					{
						this.behaviour.Open();
					}
					message = "S_TheDeviceIsAlreadyReady";
				}
			}

			// The message values are keys of the same form the view passes to LocManager.
			this.Result = new TestConfirmJobResult
			{
				Message = message,
				ShowError = this.showError,
				Directory = directory,
			};
		}

		/// <summary>
		/// Probes up to max times, sleeping interval milliseconds after each probe that does not
		/// return. Any failure resets the run of successes. It returns true as soon as more than
		/// min consecutive probes succeed; with min 1, two successes in a row return true after one
		/// sleep. Otherwise it returns whether the last probe succeeded.
		/// </summary>
		private bool DetectSourceAvailability(int interval, int max, int min)
		{
			var totalOk = 0;
			for (var i = 0; i < max; i++)
			{
				this.CheckStatus(true);

				if (this.behaviour.IsAvailable())
				{
					totalOk++;
					if (totalOk > min)
					{
						return true;
					}
				}
				else
				{
					totalOk = 0;
				}
				Thread.Sleep(interval);
			}

			return totalOk > 0;
		}
	}

	/// <summary>
	/// A null Message means the requested insert or removal was confirmed.
	/// </summary>
	internal class TestConfirmJobResult : JobResult
	{
		/// <summary>
		/// Set even on failure, and null when the behaviour returned no directory.
		/// </summary>
		public DirectoryInfoEx Directory { get; set; }

		public string Message { get; set; }

		public bool ShowError { get; set; }
	}
}
