/*
 * Builds a startup sequence of view steps by passing each one, in the order given, to the add
 * callback. The sequence covers license agreements, optional first-run setup, activation by
 * sticker, hardware key or printer, downloads and imports, cache and configuration updates, and
 * ends with the main view. Conditions such as first execution, client type, key files and
 * auto-import support are read once while the list is built, so they decide which steps exist.
 * Output profiles are listed in short-lived sessions, and each non-null job they return is wrapped
 * in an ExecuteArgJobViewStep.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DevExpress.Xpo;
using ValnoRa.Base;
using ValnoRa.Base.Components;
using ValnoRa.Base.Jobs;
using ValnoRa.Base.Utils;
using ValnoRa.Base.WindowsApp.Navigation;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.DiLand.Library.Jobs;
using ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps;
using ValnoRa.DiLand.WindowsApp;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewTasks
{
	/// <summary>
	/// Derived tasks inherit the full sequence below and can insert first-run steps only through
	/// GetFirstExecutionViewSteps.
	/// </summary>
	public abstract class ApplicationViewTask : OrderViewTask
	{
		#region Public Methods

		/// <summary>
		/// Each call to add appends one new step instance, so a step that appears several times
		/// here, such as the activation check or the restart, is a separate step at each point.
		/// </summary>
		public override void AddViewSteps(Action<ViewStep<OrderViewState>> add)
		{
			
			add(new StartingApplicationViewStep());
			add(new SoftwareUsageTermsAndAgreementViewStep());
			add(new SoftwarePrivacyPolicyAgreementViewStep());
			// Read at build time: on a first run, language selection comes first, then any
			// subclass steps, then the configuration is saved and imported, display settings are
			// opened and a restart step follows.
			if(DiLandApp.Core.LocalSettings.IsFirstExecution)
			{
				add(new SelectDefaultLanguageViewStep());
				foreach(var step in this.GetFirstExecutionViewSteps())
					add(step);
				add(new SaveFirstExecutionConfigurationViewStep());
				add(new AutoImportLanrenexZeroConfigurationViewStep());
				add(new ManualImportLanrenexZeroConfigurationViewStep());
				add(new SwitchToDisplaySettingsViewStep());
				add(new RestartAfterConfigurationViewStep());
			}

			add(new VerifyIfFixWmiIssueShouldBeExecutedViewStep());
			add(new VerifyIfTheSystemMustBeRestartedViewStep());

			var performBiosUpdateViewStep = new PerformBiosUpdateViewStep(false);
			add(performBiosUpdateViewStep);

			#region SelvaLor
			// Very home clients enter an account code and log in, and account and customer
			// information is read both before and after the login step.
			if(DiLandApp.Core.SystemSettings.IsVeryHomeClient)
			{
				add(new InsertSelvaLorAccountCodeViewStep());
				add(new ReadAccountAndCustomerInformationViewStep());
				add(new LoginSelvaLorCustomerViewStep());
				add(new ReadAccountAndCustomerInformationViewStep());
			}
			#endregion

			add(new BackupOrRestoreLicenseSettingsViewStep());
			add(new BackupAndRestoreHardwareKeysViewStep());
			// This activation check recurs after each activation route (sticker auto-activation,
			// demo or activation mode choice, hardware key, printer), so every route is followed
			// by its own verification step.
			add(new VerifyAndInitializeApplicationActivationViewStep());
			//Ativacion automatica
			add(new TryActivationStickerAutoActivationViewStep());
			#region Hardware Activation

			add(new VerifyAndInitializeApplicationActivationViewStep());
			add(new DisplayInvalidActivationMessageViewStep());
			add(new ChooseDemoOrApplicationActivationModeViewStep());

			add(new VerifyAndInitializeApplicationActivationViewStep());

			// Chosen once here: if the hardware keys directory holds at least one file, for
			// example one key file giving a count of 1, the key connection step is added; with
			// zero files the user selects an activation mode instead.
			if(DiLandApp.Core.FileSystemEntries.HardwareKeysDirectory.CountFiles(false, "*.*") > 0)
			{
				add(new ConnectHardwareKeyViewStep(true));
			}
			else
			{
				add(new SelectActivationModeViewStep());
			}
			add(new VerifyAndInitializeApplicationActivationViewStep());

			#endregion

			#region Printer Activation

			add(new VerifyThatLicensedPrinterIsConnectedViewStep());
			add(new SerialNumberViewStep());
			add(new ConnectPrinterToLicenseViewStep(false));
			add(new VerifyAndInitializeApplicationActivationViewStep());
			add(new SelectActivationModeViewStep());
			add(new VerifyAndInitializeApplicationActivationViewStep());

			#endregion

			add(new AutoActivateBioLicenseViewStep());

			add(new RestartAfterConfigurationViewStep());
			add(new DisplayBioLicenseWarningViewStep());
			add(new UpdatesExpirationDateWarningViewStep(TimeSpan.FromSeconds(10)));
			add(new IxvonoPrinterQueueDocumentsToPrintViewStep());
			add(new WakeUpOrderProcessorViewStep());
			add(new VerifyBramerenLabPrintersConnectedViewStep());
			// Per-profile download-update jobs come before the configuration downloads and the
			// pending data import.
			this.AddGetDownloadUpdatesFromServerJobs(add);
			this.AddDownloadAndImportConfigurationJobs(add);

			//Passo para importar os dados pendentes exportados pelos lojistas
			add(new ImportPendingDataViewStep());

			#region Auto Import KisData

			// Read once and reused for the auto-import steps before the product updates and for
			// the application data imports after them.
			var supportsAutoImportData = DiLandRepository.Current.GetReadOnlyConnectionSettings().SupportsAutoImportData;

			if(supportsAutoImportData)
			{
				add(new PrepareAutoImportDataViewStep());
				add(new AutoImportDataViewStep());
			}

			#endregion

			#region GetUpdatesFromServerJobs

			add(new UpdateEasyPrintProductsViewStep());

			// The session lives only while the profiles are listed; only the returned jobs are
			// kept inside steps, and a profile returning null adds nothing.
			using(var session = new Session())
			{
				//Update Platforms

				foreach(OutputProfile platform in DomainHelper.GetOutputProfiles(session))
				{
					var job = platform.GetUpdateProductsJob(false);
					if(job != null)
					{
						add(new ExecuteArgJobViewStep(null, job, true));
					}
				}

			}

			this.AddDownloadFtpServerDigitalSignageJobs(add);

			add(new ExecuteUpdateProductsViewStep());

			#endregion

			#region Import Application Data

			if(supportsAutoImportData)
			{
				add(new AutoImportProductDataViewStep());
				add(new AutoImportQuickBookThemesViewStep());
				add(new AutoImportPrintWithFrameFramesViewStep());
				add(new AutoImportIDPhotoCardFramesViewStep());
				add(new AutoImportIDPhotoCardGraphicsViewStep());
				add(new AutoImportSingleSidePhotoCardThemesViewStep());
				using(var unitOfWork = new UnitOfWork())
				{
					var settings = Settings.GetSettings(unitOfWork);
					// Keys are child directory names; for example "Perfo2" pairs the Perfo2
					// subdirectory with the category Oid from the Perfo2 theme presentation
					// setting, giving three import steps in all.
					var quickBookThemePresentationCategories = new Dictionary<string, int>
					{
						{ "Perfo1", settings.Perfo1QuickBookThemePresentationCategory.GetOrCreateIDPhotoCardGraphicsCategory().Oid },
						{ "Perfo2", settings.Perfo2QuickBookThemePresentationCategory.GetOrCreateIDPhotoCardGraphicsCategory().Oid },
						{ "Perfo3", settings.Perfo3QuickBookThemePresentationCategory.GetOrCreateIDPhotoCardGraphicsCategory().Oid }
					};
					foreach(var entry in quickBookThemePresentationCategories)
					{
						add(new AutoImportPerforatedIDPhotoCardGraphicsViewStep(DiLandApp.Core.FileSystemEntries.AutoImportPerforatedIDPhotoCardGraphicsDirectory.GetChildDirectory(entry.Key), entry.Value));
					}
				}
				// Uses the same three subdirectory names, here paired directly with the Oid of
				// each frames presentation category.
				using(var unitOfWork = new UnitOfWork())
				{
					var settings = Settings.GetSettings(unitOfWork);
					var quickBookThemePresentationCategories = new Dictionary<string, int>
					{
						{ "Perfo1", settings.Perfo1FramesPresentationCategory.Oid },
						{ "Perfo2", settings.Perfo2FramesPresentationCategory.Oid },
						{ "Perfo3", settings.Perfo3FramesPresentationCategory.Oid }
					};
					foreach(var entry in quickBookThemePresentationCategories)
					{
						add(new AutoImportPerforatedFramesViewStep(DiLandApp.Core.FileSystemEntries.AutoImportPerforatedFramesDirectory.GetChildDirectory(entry.Key), entry.Value));
					}
				}

			}

			#endregion

			add(new UpdateSettingsDefaultValuesViewStep());

			add(new PrepareProductFramesViewStep());
			add(new PrepareProductBackgroundsViewStep());
			// Two cache steps, one for the gallery directory and one for the repository textures
			// directory, each given a full path.
			add(new PrepareCacheOfPhotosViewStep(DiLandApp.Core.FileSystemEntries.GalleryDirectory.FullName));
			add(new PrepareCacheOfPhotosViewStep(DiLandRepository.Current.TexturesDirectory.FullName));
			#region Settings
			add(new UpdatePrintToolConfigurationViewStep());
			add(new UpdateBramerenLabConfigurationViewStep());
			add(new UpdateAlviVikConfigurationViewStep());
			add(new UpdateIxvonoQuickLabConfigurationViewStep());
			add(new UpdateDSTLConfigurationViewStep());
			add(new UpdateConfigurationsViewStep());
			
			// Firmware steps are added only when this system setting is on, and they end with
			// their own restart step.
			if(DiLandApp.Core.SystemSettings.UpdateFirmwareOfIxvonoPrintersOnStartup)
			{
				add(new VerifyUpdateFirmwareOfIxvonoPrintersViewStep());
				add(new AskForUpdateFirmwareOfIxvonoPrintersViewStep());
				add(new UpdateFirmwareOfIxvonoPrintersViewStep());
				add(new RestartAfterConfigurationViewStep());
			}

			add(new ExportDataForLocalClientsViewStep());
			#endregion

			// Price update jobs come after the settings updates and before the auto export and any
			// required-parameter steps.
			AddUpdatePricesJobs(add);
			add(new AutoExportKisDataViewStep());
			this.AddOutputProfilesRequiredParameters(add);

			#region SelvaLor
			if(DiLandApp.Core.SystemSettings.IsVeryHomeClient)
			{
				add(new RestartAfterHomeConfigurationViewStep());
				add(new TransferHomeOrdersViewStep());
			}
			#endregion

			// Always the last step added, after every conditional branch.
			add(new DiLandMainViewStep());
		}

		/// <summary>
		/// Base hook returning no steps, so a first run goes from language selection straight to
		/// saving the configuration unless a subclass overrides it.
		/// </summary>
		protected virtual IEnumerable<OrderViewStep> GetFirstExecutionViewSteps()
		{
			return new List<OrderViewStep>();
		}

		#endregion Public Methods 

		#region Private Methods

		/// <summary>
		/// Adds one job step per distinct code from the comma-separated setting, but only when an
		/// internet connection is found; the remote configuration step depends only on its code
		/// having content.
		/// </summary>
		private void AddDownloadAndImportConfigurationJobs(Action<ViewStep<OrderViewState>> add)
		{
			var configurations = new List<string>();
			if(!(string.IsNullOrEmpty(DiLandApp.Core.SystemSettings.ConfigurationsToDownloadAndImport)))
			{
				configurations.AddRange(DiLandApp.Core.SystemSettings.ConfigurationsToDownloadAndImport.Split(','));
			}
			// The connection check runs only when at least one code exists; for example "A,B,A"
			// yields jobs for A and B.
			if(configurations.Count > 0 && NetUtils.CheckForInternetConnection())
			{
				foreach(var configuration in configurations.Distinct())
				{
					var job = new DownloadAndImportConfigurationJob(null, DiLandApp.Core.FileSystemEntries.FilesByHashDirectory, configuration);
					add(new ExecuteArgJobViewStep(null, job, true));
				}
			}

			var remoteConfigurationCode = DiLandApp.Core.Settings.RemoteConfigurationCode;
			if(remoteConfigurationCode.HasContent())
			{
				add(new ExecuteArgJobViewStep(null, new DownloadRemoteConfigurationJob(remoteConfigurationCode, null), true));
			}
		}

		private void AddDownloadFtpServerDigitalSignageJobs(Action<ViewStep<OrderViewState>> add)
		{
			var job = DiLandApp.Core.GetDownloadFtpServerDigitalSignageJob();
			// A null job from the core means no digital signage step is added.
			if(job != null)add(new ExecuteArgJobViewStep(null, job, true));
		}

		/// <summary>
		/// Each output profile may supply a download-updates job; a null result means that profile
		/// adds nothing.
		/// </summary>
		private void AddGetDownloadUpdatesFromServerJobs(Action<ViewStep<OrderViewState>> add)
		{
			using(var session = new Session())
			{
				//Update Platforms
				foreach(OutputProfile outputProfile in DomainHelper.GetOutputProfiles(session))
				{
					var job = outputProfile.GetDownloadUpdatesFromServerJob();
					if(job != null)
					{
						add(new ExecuteArgJobViewStep(null, job, true));
					}
				}
			}
		}

		/// <summary>
		/// Adds a parameter step, keyed by the profile Oid, only for profiles still missing
		/// required initial fields.
		/// </summary>
		private void AddOutputProfilesRequiredParameters(Action<ViewStep<OrderViewState>> add)
		{
			using(var session = new Session())
			{
				//Update Platforms
				foreach(OutputProfile outputProfile in DomainHelper.GetOutputProfiles(session))
				{
					if(outputProfile.HasMissingInitialConfigurableAndRequiredFields())
						add(new OutputProfileRequiredParametersViewStep(outputProfile.Oid));
				}
			}
		}

		/// <summary>
		/// Follows the same per-profile pattern as the download jobs, using each profile's
		/// update-prices job.
		/// </summary>
		private void AddUpdatePricesJobs(Action<ViewStep<OrderViewState>> add)
		{
			using(var session = new Session())
			{
				//Update Prices for outputprofile
				foreach(OutputProfile platform in DomainHelper.GetOutputProfiles(session))
				{
					var job = platform.GetUpdatePricesJob();
					if(job != null)
					{
						add(new ExecuteArgJobViewStep(null, job, true));
					}
				}
			}
		}

		#endregion Private Methods
	}
}
