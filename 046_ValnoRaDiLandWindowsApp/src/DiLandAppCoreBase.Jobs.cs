/*
 * Registers the application's lifetime work with the base app core by overriding its hooks. These
 * are the components to dispose, the jobs to run on exit, the jobs run on a recurring schedule,
 * and the jobs run at startup, both asynchronous and ordinary. Each hook calls its base version
 * and hands jobs to the supplied callback or scheduler in listing order. Most of the work is split
 * on DiLandRepository.Current.IsServer. A server gets the order, output-profile, purge, upload and
 * backup jobs, while a non-server only tracks the synchronization key and clears its cached
 * orders. Product flags from SystemSettings add further jobs, as does the presence of an
 * AutomaticaSystems interface.
 */
using System;
using System.Linq;
using ValnoRa.DiLand.Library.AutomaticaSystems;
using ValnoRa.DiLand.Library.Jobs;
using wclBluetooth;
using ValnoRa.DiLand.WindowsApp.Jobs;
using System.Management;
using ValnoRa.Base.Services.Burning;
using wclWiFi;
using System.ServiceModel;
using ValnoRa.DiLand.Library.Domain.OutputProfiles.PrinterDriver;
using ValnoRa.DiLand.Library.Domain.OutputProfiles.Ixvono;
using System.Printing;
using BluetoothClient = wclBluetooth.wclBluetoothManager;
using ValnoRa.SDSystem.Library;
using ValnoRa.Base.Helpers;
using ValnoRa.Base.Jobs;
using ValnoRa.Base.IO;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.DiLand.WindowsApp.Helpers;

namespace ValnoRa.DiLand.WindowsApp
{
	public abstract partial class DiLandAppCoreBase : ValnoRa.Base.WindowsApp.AppCoreBase
	{
		#region Methods

		/// <summary>
		/// Registers the base entries first and then each component property in turn; the
		/// properties are passed as they stand, with no null check in this method.
		/// </summary>
		protected override void AddDisposableObjects(Action<IDisposable> add)
		{
			base.AddDisposableObjects(add);
			add(this.OrderProcessor);
			add(this.OrderComposer);
			add(this.Downloader);
			add(this.BarcodeScanner);
			add(this.EventPhotosFileCreator);
			add(this.WebServer);
			add(this.DownloadOrdersJobProcessor);
			add(this.BackupExecutor);
			add(this.PrinterQueue);
			add(this.OutputProfileVolumeFinder);
			add(this.PhotoLoader);
			add(this.OrderTransferer);
			add(this.OrderImporter);
			add(this.OrderUploader);
			add(this.OutputProfileLocalSynchronizer);
			add(this.OutputProfileRemoteSynchronizer);
			add(this.Updater);
			add(this.ShutdownController);
			add(this.RestartController);
			add(this.AppleRestartWorker);
			add(this.EmailPhotoSourceDownloader);
			add(this.EmailPhotoSourceUnlockEmailSender);
		}

		#region ExitJobs

		/// <summary>
		/// The first RelayJob, which suspends processing order lines, is added before the base exit
		/// jobs, so it is queued ahead of them; everything after base.AddExitJobs is queued behind
		/// the base's own jobs.
		/// </summary>
		protected override void AddExitJobs(Action<ValnoRa.Base.Jobs.Job> add)
		{
			add (new ValnoRa.Base.Jobs.RelayJob(ValnoRa.DiLand.Library.Domain.OrderLine.SuspendProcessingOrderLines));

			base.AddExitJobs(add);
			add (new ValnoRa.Base.Jobs.RelayJob(KillPrintOrderWebService));
			add (new ValnoRa.Base.Jobs.RelayJob(ValnoRa.Base.Utils.CommonUtils.CloseNeurotecProcess));

			add(new ValnoRa.Base.Jobs.RelayJob(
				() => {
					// The soft access point is only stopped when it was created and is still
					// active, so an exit without Wi-Fi sharing skips this step.
					if(this.wiFiSoftAP != null && this.wiFiSoftAP.Active)
					{
						this.wiFiSoftAP.Stop();
					}
				}));
			// Explorer is restarted on every exit, whether or not KillExplorer ran at startup
			// because the cursor was hidden.
			add(new ValnoRa.Base.Jobs.RelayJob(StartExplorer));
			add(new ValnoRa.Base.Jobs.RelayJob(
					() =>
					{
						PrinterDriverRegistry.CancelAll();
					}));
			add(new ValnoRa.Base.Jobs.RelayJob(
				() =>
				{
					if(this.LocalSettings != null)
					{
						this.LocalSettings.Save();
					}
				}));
			add(new ValnoRa.Base.Jobs.RelayJob(
				() =>
				{
					// Clearing the field after Close means that a second run of this job finds
					// null and does nothing.
					if(this.burner != null)
					{
						this.burner.Close();
						this.burner = null;
					}
				}));
			add(new ValnoRa.Base.Jobs.RelayJob(
				() =>
				{
					this.DiscUnlock();
				}));
			// The protect/unprotect job is only queued when Settings is loaded, and its mode comes
			// from ProtectInternalData at the time the exit jobs are built.
			if(this.Settings != null)
			{
				add(new ValnoRa.DiLand.Library.Jobs.ProtectOrUnprotectDataJob(this.Settings.ProtectInternalData));
			}
			add(new ValnoRa.Base.Jobs.RelayJob(
				() =>
				{
					// Sends the QUIT command to the helper with a null second argument.
					DiLandEasyPrintPlusHelper.SendCommand("QUIT", null);
				}));

			// For Ixvono print-tool products, prices are exported to
			// Data\LocalUserData\ExportPrices.txt under the application base directory, which is
			// the same folder where AddStartupJobs looks for ImportPrices.txt.
			if(SystemSettings.IsIxvonoPrintToolFamilyProduct)
			{
				var currentDir = AppDomain.CurrentDomain.BaseDirectory;
				var exportPricesFile = new FileInfoEx(System.IO.Path.Combine(currentDir, "Data", "LocalUserData", "ExportPrices.txt"));
				add(new ValnoRa.DiLand.Library.Jobs.ExportProductPricesJob(exportPricesFile));
			}
		}

		#endregion

		#region ScheduledJobs

		/// <summary>
		/// Builds the recurring jobs, with intervals that range from 1 second up to 90 minutes; the
		/// periodic wake-up calls nudge the long-lived workers registered in AddDisposableObjects.
		/// </summary>
		protected override void AddScheduledJobs(ValnoRa.Base.Jobs.JobScheduler scheduler)
		{
			// VeryHome clients skip the periodic order upload here and the order purge in
			// AddStartupJobs.
			var needsIndividualisation = !SystemSettings.IsVeryHomeClient;
			
			base.AddScheduledJobs(scheduler);
			if(DiLandRepository.Current.IsServer)
			{
				scheduler.ScheduleEvery(TimeSpan.FromSeconds(3), new ValnoRa.Base.Jobs.RelayJob(OrderImporter.WakeUp));
				scheduler.ScheduleEvery(TimeSpan.FromSeconds(4), new ValnoRa.Base.Jobs.RelayJob(RefreshFlashAir));
				scheduler.ScheduleEvery(TimeSpan.FromSeconds(5), new ValnoRa.Base.Jobs.RelayJob(RefreshPrinterQueuePrinterRegistry));
				scheduler.ScheduleEvery(TimeSpan.FromSeconds(5), new ValnoRa.Base.Jobs.RelayJob(OrderTransferer.WakeUp));
				// The local output-profile synchronizer is woken with false every 5 seconds and
				// with true every 3 minutes; the two schedules differ only in that argument.
				scheduler.ScheduleEvery(TimeSpan.FromSeconds(5), new ValnoRa.Base.Jobs.RelayJob(() => OutputProfileLocalSynchronizer.WakeUp(false)));
				scheduler.ScheduleEvery(TimeSpan.FromSeconds(5), new ValnoRa.Base.Jobs.RelayJob(VerifyIfThereAreLocalUpdates));
				scheduler.ScheduleEvery(TimeSpan.FromSeconds(5), new ValnoRa.Base.Jobs.RelayJob(OrderComposer.WakeUp));
				// The watch folder is polled every 2 seconds, which is more often than any other
				// server job except the 1-second slideshow check.
				scheduler.ScheduleEvery(TimeSpan.FromSeconds(2), new ValnoRa.Base.Jobs.RelayJob(ScanWatchFolder));
				scheduler.ScheduleEvery(TimeSpan.FromSeconds(10), new ValnoRa.Base.Jobs.RelayJob(Server.WakeUpOrderProcessor));
				scheduler.ScheduleEvery(TimeSpan.FromMinutes(1), new ValnoRa.Base.Jobs.RelayJob(DomainHelper.RefreshOutputProfiles));
				scheduler.ScheduleEvery(TimeSpan.FromMinutes(3), new ValnoRa.Base.Jobs.RelayJob(() => OutputProfileLocalSynchronizer.WakeUp(true)));
				if(needsIndividualisation)
				{
					scheduler.ScheduleEvery(TimeSpan.FromMinutes(5), new ValnoRa.Base.Jobs.RelayJob(OrderUploader.WakeUp));
				}
				scheduler.ScheduleEvery(TimeSpan.FromMinutes(1), new ValnoRa.Base.Jobs.RelayJob(EnqueueUpdateSolnovexOrderStatusesJob));
				scheduler.ScheduleEvery(TimeSpan.FromMinutes(5), new ValnoRa.Base.Jobs.RelayJob(EnqueueUpdateEventsCache));

				scheduler.ScheduleEvery(TimeSpan.FromMinutes(1), new ValnoRa.Base.Jobs.RelayJob(PingAndUploadStatsForPendingStatsToUpload));
				scheduler.ScheduleEvery(TimeSpan.FromMinutes(20), new ValnoRa.Base.Jobs.RelayJob(PingAndUploadStats));
				scheduler.ScheduleEvery(TimeSpan.FromMinutes(1), new ValnoRa.Base.Jobs.RelayJob(EnqueueDownloadSolnovexOrdersJob));
				scheduler.ScheduleEvery(TimeSpan.FromMinutes(30), new ValnoRa.Base.Jobs.RelayJob(OutputProfileRemoteSynchronizer.WakeUp));

				scheduler.ScheduleEvery(TimeSpan.FromHours(1), new ValnoRa.Base.Jobs.RelayJob(EnqueueUpdateExternalRepository));
				scheduler.ScheduleEvery(TimeSpan.FromMinutes(5), new ValnoRa.Base.Jobs.RelayJob(EnqueueDownloadOrdersJob));
				scheduler.ScheduleEvery(TimeSpan.FromHours(1), new ValnoRa.Base.Jobs.RelayJob(EnqueueUploadMarketingEndUserDetails));
				scheduler.ScheduleEvery(TimeSpan.FromMinutes(15), new ValnoRa.Base.Jobs.RelayJob(EnqueueUploadReceipts));

				// For QualanexBS, logs are also purged daily with an argument of 7, while the
				// startup purge below passes 15.
				if(SystemSettings.IsQualanexBS)
				{
					var _dbSettings = GetDatabaseSettings();
					// Orders are purged while running every hour, with a span argument of 5 hours.
					scheduler.ScheduleEvery(
						TimeSpan.FromHours(1),
						new PurgeOrdersWhileRunningJob(TimeSpan.FromHours(5))			
					);

					// QualanexBS also purges logs once a day with an argument of 7.
					scheduler.ScheduleEvery(
						TimeSpan.FromDays(1),
						new PurgeLogsJob(FileSystemEntries.LogsDirectory.FullName, 7));
				}
				scheduler.ScheduleEvery(
					TimeSpan.FromHours(1),
					new RelayJob(EnqueueAutoExportStats));

				// Backup scheduling is added only on the server, after all the other server jobs.
				AddBackupScheduledJobs(scheduler);
			}
			else
			{
				// A non-server checks the last synchronization key every 5 seconds; the key itself
				// is refreshed by UpdateLastSynchronizationKey in the startup jobs on every
				// machine.
				scheduler.ScheduleEvery(TimeSpan.FromSeconds(5), new ValnoRa.Base.Jobs.RelayJob(VerifyLastSynchronizationKey));
			}
			scheduler.ScheduleEvery(TimeSpan.FromSeconds(1), new ValnoRa.Base.Jobs.RelayJob(OnSlideshowUpdateNotified));
			// The WIA import job is scheduled only when a device name is configured; an empty or
			// null name leaves it out.
			if (!string.IsNullOrEmpty(Settings.WiaAcquisitionDeviceName ))
				scheduler.ScheduleEvery(TimeSpan.FromSeconds(5), new ValnoRa.Base.Jobs.RelayJob(EnqueueImportFilesFromWiaDevice));
			scheduler.ScheduleEvery(TimeSpan.FromSeconds(30), new ValnoRa.Base.Jobs.RelayJob(CheckActivation));
			if (SystemSettings.SupportsImportServerDigitalSignage)
			{
				// This interval is read once, when the schedule is built, from ReadOnlySettings in
				// seconds, so later changes to the setting do not alter the running schedule.
				scheduler.ScheduleEvery(
					TimeSpan.FromSeconds(ReadOnlySettings.ImportServerDigitalSignageEverySeconds),
					new RelayJob(EnqueueImportServerDigitalSignage)
					);
			}
			// As with digital signage, the configuration download interval is taken in seconds
			// from ReadOnlySettings when the schedule is built.
			scheduler.ScheduleEvery(
					TimeSpan.FromSeconds(ReadOnlySettings.DownloadAndImportConfigurationEverySeconds),
					new RelayJob(EnqueueDownloadAndImportConfiguration)
					);
			scheduler.ScheduleEvery(
					TimeSpan.FromMinutes(90),
					new RelayJob(EnqueueDownloadUpdate)
					);

			scheduler.ScheduleEvery(
					TimeSpan.FromSeconds(2),
					new RelayJob(
                    () =>
                    {
                        // The job fires every 2 seconds, but it only wakes the e-mail downloader
                        // while the WakeUpEmailPhotoSourceDownloader flag is true, so the flag
                        // controls whether downloads happen.
                        if (WakeUpEmailPhotoSourceDownloader)
                            EmailPhotoSourceDownloader.WakeUp();
                    })
					);

			// Both AutomaticaSystems jobs exist only when the interface was created: a watchdog
			// refresh every 10 seconds and a report of remaining prints every minute.
			if (AutomaticaSystemsInterface != null)
			{
				scheduler.ScheduleEvery(
					TimeSpan.FromSeconds(10),
					new RelayJob(
						() =>
						{
							AutomaticaSystemsInterface.RefreshWatchDog();
						})
					);

              scheduler.ScheduleEvery(
                        TimeSpan.FromMinutes(1),
                        new RelayJob(
                                () =>
                                    {
                                        // Printers of every IXVONO type are queried on each run,
                                        // so the reported array follows the current printer list.
                                        var ixvonoPrinters = IxvonoHelper.GetPrinters(IxvonoPrinterType.All);
                                        // The array has one entry per IXVONO printer, in the order
                                        // GetPrinters returns them.
                                        int[] remainingPrints = ixvonoPrinters.Select(x => x.RemainingPrints).ToArray();
                                        AutomaticaSystemsInterface.UpdateRemainingPrints(remainingPrints);
                                    })
                     );
			}

            // Ixvono QuickLab logs printer information every 10 seconds, and its startup jobs
            // purge that printer log.
            if (SystemSettings.IsIxvonoQuickLab)
            {
                scheduler.ScheduleEvery(
                        TimeSpan.FromSeconds(10),
                        new RelayJob(LogIxvonoPrintersInfoJob)
                     );
            }
		}
        
		#endregion ScheduledJobs

		#region AsynchronousStartupJobs

		/// <summary>
		/// Collects the jobs passed to the base for asynchronous startup; on the server this adds
		/// purges, database confirmation, order and profile refreshes and downloads, and every
		/// machine then gets update, printer-registry, stats, upload and activation jobs.
		/// </summary>
		protected override void AddStartupAsyncJobs(Action<ValnoRa.Base.Jobs.Job> add)
		{
			base.AddStartupAsyncJobs(add);
			if(DiLandRepository.Current.IsServer)
			{
                add(new RelayJob(StartTeleAdminClientGateway));
				add(new RelayJob(PurgeEmailPhotoSourceDownloadedEmails));
				add(new RelayJob(DiLandRepository.Current.ConfirmLastOpenedDatabase));
				add(new RelayJob(DiLandRepository.Current.PurgeDeletedObjects));
				// At startup, logs and backups are purged with an argument of 15, which is larger
				// than the daily QualanexBS log purge of 7.
				add(new PurgeLogsJob(FileSystemEntries.LogsDirectory.FullName, 15));
				add(new PurgeFilesJob(DiLandRepository.Current.BackupsDirectory.FullName, 15));
				add(new RelayJob(PurgeBurnsDirectory));
				add(new ValnoRa.Base.Jobs.RelayJob(OrderProcessor.WakeUp));
				add(new DeleteOrphanDirectoriesJob());
				add(new ValnoRa.Base.Jobs.RelayJob(
					() =>
					{
						OutputProfileLocalSynchronizer.WakeUp(true);
					}));
				add(new RelayJob(EnqueueUpdateExternalRepository));
				add(new PurgeDiLandStudioV1ImportedOrdersJob());
				add(new RelayJob(GetUpdateUrl));

				add(new ValnoRa.Base.Jobs.RelayJob(ValnoRa.DiLand.Library.Domain.DomainHelper.RefreshOutputProfiles));
				add(new ValnoRa.Base.Jobs.RelayJob(EnqueueDownloadOrdersJob));
				add(new ValnoRa.Base.Jobs.RelayJob(PurgeOutputProfileOrders));
				add(new ValnoRa.Base.Jobs.RelayJob(EnqueueLowPriorityStartupTasks));

				// BackupExecutor.WakeUp is called directly while the jobs are being collected, not
				// wrapped in a job, so a backup on startup is triggered at registration time
				// instead of with the asynchronous jobs.
				var dbSettings = GetDatabaseSettings();
				if(dbSettings.BackupOnStartup)
				{
					BackupExecutor.WakeUp();
				}

				add(new ValnoRa.Base.Jobs.RelayJob(EnqueueDownloadSolnovexOrdersJob));
			}
            // The jobs from here on are added for servers and non-servers alike.
            add(new ValnoRa.Base.Jobs.RelayJob(EnqueueDownloadUpdate));
			add(new ValnoRa.Base.Jobs.RelayJob(RefreshPrinterQueuePrinterRegistry));
			add(new ValnoRa.Base.Jobs.RelayJob(PingAndUploadStats));
			add(new ValnoRa.Base.Jobs.RelayJob(EnqueueUploadMarketingEndUserDetails));
			add(new ValnoRa.Base.Jobs.RelayJob(EnqueueUploadReceipts));
			add(new ValnoRa.Base.Jobs.RelayJob(EnqueueAutoExportStats));
			add(new ValnoRa.Base.Jobs.RelayJob(RemoteServiceRunScheduledTasks));
			add(new ValnoRa.Base.Jobs.RelayJob(DownloadInvalidActivations));
		}

		#endregion AsynchronousStartupJobs

		#region StartupJobs

		/// <summary>
		/// Collects the jobs passed to the base for ordinary startup: Explorer and proxy setup,
		/// server-side purges and initialisation or client cache clearing, then display,
		/// printer-queue, network and product-specific setup.
		/// </summary>
		protected override void AddStartupJobs(Action<ValnoRa.Base.Jobs.Job> add)

		{
			base.AddStartupJobs(add);
            // Explorer is only killed when the cursor is hidden; the exit jobs restart it
            // unconditionally.
            if (!this.Settings.ShowCursor)
            {
                add(new ValnoRa.Base.Jobs.RelayJob(KillExplorer));
            }
			var needsIndividualisation = !SystemSettings.IsVeryHomeClient;
			add(new ValnoRa.Base.Jobs.RelayJob(SetupProxy));
			var dbSettings = GetDatabaseSettings();

			if(DiLandRepository.Current.IsServer)
			{
				add(new ValnoRa.Base.Jobs.RelayJob(PurgeGeneratedBarcodes));
				add(new ValnoRa.Base.Jobs.RelayJob(DomainHelper.Purge));
				add(new ValnoRa.DiLand.Library.Jobs.UpdateInternationalPassportPhotoDocumentsJob(FileSystemEntries.PassportPhotosFile.FullName));
				// The database day counts become TimeSpans, so for example a setting of 30 gives a
				// span of 30 days, and both spans go to PurgeOrdersJob.
				var daysBeforeOrdersElimination = TimeSpan.FromDays(dbSettings.NumberOfDaysBeforeOrdersElimination);
				var daysBeforeSolnovexOrdersElimination =  TimeSpan.FromDays(dbSettings.NumberOfDaysBeforeSolnovexOrdersElimination);
				if(needsIndividualisation)
				{
					add(new ValnoRa.DiLand.Library.Jobs.PurgeOrdersJob(daysBeforeOrdersElimination,daysBeforeSolnovexOrdersElimination));
				}
				add(new ValnoRa.DiLand.Library.Jobs.PurgeStatsJob(TimeSpan.FromDays(10)));
				add(new ValnoRa.DiLand.Library.Jobs.PurgeOrderMonitoringFoldersJob());
				add(new ValnoRa.Base.Jobs.RelayJob(ValnoRa.DiLand.Library.Domain.DomainHelper.EnqueueProcessingOrderEnvelopes));
				add(new ValnoRa.DiLand.Library.Jobs.PurgeUnusedResourcesJob());
				// A value of zero or less disables the purge of event photo acquisitions; for
				// example, 0 queues no job, while 7 purges with a 7-day span.
				if(dbSettings.NumberOfDaysBeforePhotoAcquisitionsElimination > 0)
				{
					add(new ValnoRa.DiLand.Library.Jobs.PurgeEventPhotoAcquisitionsJob(TimeSpan.FromDays(dbSettings.NumberOfDaysBeforePhotoAcquisitionsElimination)));
				}
				add(new ValnoRa.DiLand.Library.Jobs.UpdateEventPhotosJob());
				add(new ValnoRa.Base.Jobs.RelayJob(ValnoRa.DiLand.Library.Domain.InTouchEvent.Purge));
				add(new ValnoRa.Base.Jobs.RelayJob(ValnoRa.DiLand.Library.Domain.OutputProfileFixFee.Initialize));
				// The flag is cleared and saved as soon as the job is queued, before
				// InitializeAfterRestore runs, so the restore initialisation is queued on a single
				// start only, even if that job later fails.
				if(LocalSettings.HasToInitializeAfterRestore)
				{
					add(new ValnoRa.Base.Jobs.RelayJob(InitializeAfterRestore));
					LocalSettings.HasToInitializeAfterRestore = false;
					LocalSettings.Save();
				}
			}
			else
			{
				add( new ValnoRa.Base.Jobs.RelayJob(
					()=>
					{
						// A non-server discards its cached Orders directory under the local
						// repository cache on every start.
						FileSystemEntries.LocalRepositoryCacheDirectory.GetChildDirectory("Orders").SafeDelete();
					}));
			}
			add(new ValnoRa.Base.Jobs.RelayJob(ValnoRa.DiLand.WindowsApp.Helpers.DisplayHelper.UpdateDisplays));
			add(new ValnoRa.Base.Jobs.RelayJob(ValnoRa.Base.Utils.Win32Utils.HideCriticalErrors));
			// The customer monitors are shown only when HasToShowCustomerMonitors allows it, and
			// the manager is reached through the lambda when the job runs.
			if(this.HasToShowCustomerMonitors())
			{
				add(new ValnoRa.Base.Jobs.RelayJob(()=>{this.CustomerMonitorManager.ShowCustomerMonitors();}));
			}
			if(this.Settings.CompactEventPhotoNumbersAfterPurge)
			{
				add(new ValnoRa.DiLand.Library.Jobs.CompactEventPhotoNumbersJob());
			}
			add(new ValnoRa.Base.Jobs.RelayJob(ValnoRa.DiLand.WindowsApp.Components.RemovableMediaDetector.Initialize));
            add(new RelayJob(DeleteWindowsXPAutoPlayHandlers));
            add(new RelayJob(UpdateIsWpdSupported));
            add(new RelayJob(UpdateIsBioLicensed));
            add(new RelayJob(DomainHelper.UpdateIxvonoPrinterQueueDocumentPages));
            add(new RelayJob(DomainHelper.UpdatePrinterDriverPrinterQueueDocumentPages));
            add(new RelayJob(PrinterQueueDocument.PurgeDocuments));
			add(new ValnoRa.Base.Jobs.RelayJob(LogSomeErrors));
			add(new ValnoRa.Base.Jobs.RelayJob(DeleteHPDesignJetLog));
			add(new ValnoRa.Base.Jobs.RelayJob(UpdateLastSynchronizationKey));
			add(new ValnoRa.Base.Jobs.RelayJob(Initialize));
			add(new ValnoRa.Base.Jobs.RelayJob(StopAirPrintService));
            add(new ValnoRa.Base.Jobs.RelayJob(SetNetwork));
			add(new ValnoRa.Base.Jobs.RelayJob(ValnoRa.DiLand.Library.Domain.DomainHelper.FixSomeParameters));
			// Qualanex products are added from the local importing-data directory, which is read
			// when the job runs.
			if(SystemSettings.IsQualanex)
			{
				add(new ValnoRa.Base.Jobs.RelayJob(()=>DomainHelper.AddQualanexProducts(this.FileSystemEntries.LocalImportingDataDirectory)));
			}

			// Prices are imported at startup only when ImportPrices.txt exists in the same
			// Data\LocalUserData folder that the exit job exports to; ImportDataJob receives true
			// and null alongside the file.
			if(SystemSettings.IsIxvonoPrintToolFamilyProduct)
			{
				var currentDir = AppDomain.CurrentDomain.BaseDirectory;
				var importPricesFile = new FileInfoEx(System.IO.Path.Combine(currentDir, "Data", "LocalUserData", "ImportPrices.txt"));
				if(importPricesFile.Exists)
				{
					add(new ValnoRa.DiLand.Library.Jobs.ImportDataJob(importPricesFile, true, null));
				}
			}		
			// The purge of the Ixvono printer log pairs with the 10-second scheduled logging job
			// for QuickLab.
			if(SystemSettings.IsIxvonoQuickLab)
			{
				add(new RelayJob(PurgeIxvonoPrintersLogJob));
			}
		}
		#endregion StartupJobs
		#endregion Methods
	}
}
