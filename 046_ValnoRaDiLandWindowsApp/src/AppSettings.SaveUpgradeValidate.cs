namespace ValnoRa.DiLand.WindowsApp
{
	using System;
	using System.Collections.Generic;
	using System.ComponentModel;
	using System.Linq;

	using Base;
	using Base.Configuration;
	using Base.IO;
	using Base.Utils;

	using DevExpress.Xpo;

	using Library.Domain;
	using Library.Domain.OutputProfiles.Ixvono;

	using Org.Mentalis.Files;

	public partial class AppSettings : FileSettingsBase, IValidable, IDomainFieldsController, ISessionProvider, INotifyPropertyChanged, IFieldsChanged
	{
		public void SaveDatabaseSettings()
		{
			// This method only assigns values to the session object; nothing here commits the
			// session.
			Settings s = Settings.GetSettings( this.Session );

			s.NumberOfMinutsBeforeOrdersAutoUpload = this.NumberOfMinutsBeforeOrdersAutoUpload;
			s.NumberOfDaysBeforeOrdersElimination = this.NumberOfDaysBeforeOrdersElimination;

			if ( DiLandApp.Core.SystemSettings.IsAlviVik )
			{
				// On AlviVik the retention stored here is never below one day, overwriting the
				// value from above; for example, 0 is stored as 1 while 7 stays 7.
				s.NumberOfDaysBeforeOrdersElimination = Math.Max( 1, this.NumberOfDaysBeforeOrdersElimination );
			}

			s.NumberOfDaysBeforeSolnovexOrdersElimination = this.NumberOfDaysBeforeSolnovexOrdersElimination;
			s.NumberOfDaysBeforePhotoAcquisitionsElimination = this.NumberOfDaysBeforePhotoAcquisitionsElimination;
			s.BurnRemovableDevicesProductPrice = this.BurnRemovableDevicesProductPrice;
			s.BurnSelectedPhotosProductPrice = this.BurnSelectedPhotosProductPrice;
			s.ArchiveToUsbSelectedPhotosProductPrice = this.ArchiveToUsbSelectedPhotosProductPrice;
			s.LastOrderEnvelopeNumber = this.LastOrderEnvelopeNumber;
			s.ProductPriceVisualizationMode = this.ProductPriceVisualizationMode;
			s.EventPhotoTinyWidthInPixel = this.EventPhotoTinyWidthInPixel;
			s.EventPhotoTinyHeightInPixel = this.EventPhotoTinyHeightInPixel;
			s.BackupDestinationDirectory = this.BackupDestinationDirectory;
			s.ExternalRepositoryDirectory = this.ExternalRepositoryDirectory;
			s.BackupDayTime = this.BackupDayTime;
			s.BackupOnStartup = this.BackupOnStartup;
			s.BackupIntervalInHours = this.BackupIntervalInHours;
			s.RequiresManualConfirmationBeforeOrderTransfer = this.RequiresManualConfirmationBeforeOrderTransfer;
			s.ArchiveOnUsbEnabled = this.ArchiveOnUsbEnabled;
			s.ArchiveOnUsbPrice = this.ArchiveOnUsbPrice;
			s.ArchivePassportPhotosOnUsbEnabled = this.ArchivePassportPhotosOnUsbEnabled;
			s.ArchivePassportPhotosOnUsbPrice = this.ArchivePassportPhotosOnUsbPrice;
			s.SendPassportPhotosViaEmailEnabled = this.SendPassportPhotosViaEmailEnabled;
			s.SendPassportPhotosViaEmailPrice = this.SendPassportPhotosViaEmailPrice;
			s.SendBioPassportPhotosViaEmailEnabled = this.SendBioPassportPhotosViaEmailEnabled;
			s.ShopName = this.ShopName;
			s.ShopAddressLine1 = this.ShopAddressLine1;
			s.ShopAddressLine2 = this.ShopAddressLine2;
			s.ShopPhone = this.ShopPhone;
			s.ShopEmail = this.ShopEmail;
			s.ShopLogo = this.ShopLogo;
			s.SendBioPassportPhotosViaEmailPrice = this.SendBioPassportPhotosViaEmailPrice;
			s.ANTSEnabled = this.ANTSEnabled;
			s.ANTSPrice = this.ANTSPrice;
			s.ANTSService = this.ANTSService;
			s.ANTSUserName = this.ANTSUserName;
			s.ANTSPassword = this.ANTSPassword;
			s.ANTSv2_UserName = this.ANTSv2UserName;
			s.ANTSv2_Password = this.ANTSv2Password;
			s.ANTSFNPStationCode = this.ANTSFNPStationCode;
			s.ANTSFNPToken = this.ANTSFNPToken;
			s.ANTSFNPv2_UserName = this.ANTSFNPv2_UserName;
			s.ANTSFNPv2_Password = this.ANTSFNPv2_Password;
			s.ANTSFNPv2_StationCode = this.ANTSFNPv2_StationCode;
			s.UKePassportEnabled = this.UKePassportEnabled;
			s.UKePassportTemplate = this.UKePassportTemplate;
			s.UKePassportPrice = this.UKePassportPrice;
			s.UKePassportLicenseCodeProtected = this.UKePassportLicenseCode;
			s.ArchiveBioPassportPhotosOnUsbEnabled = this.ArchiveBioPassportPhotosOnUsbEnabled;
			s.ArchiveBioPassportPhotosOnUsbPrice = this.ArchiveBioPassportPhotosOnUsbPrice;
			s.ArchiveOnDiscEnabled = this.ArchiveOnDiscEnabled;
			s.ArchiveOnDiscPrice = this.ArchiveOnDiscPrice;
			s.EanTemplate = this.EanTemplate;
			s.DefaultEanCode = this.DefaultEanCode;
			s.InTouchKioskCode = this.InTouchKioskCode;
			s.DefaultExternalEventsDirectory = this.DefaultExternalEventsDirectory;
			s.ComputerId = this.ComputerId;
			s.TicketProduct.DefaultOutputProfileChannel = this.TicketChannel;
			s.VatRate = this.VatRate;
			s.SelvaLorAccountCode = this.SelvaLorAccountCode;
			s.SelvaLorAccountPassword = this.SelvaLorAccountPassword;
			s.SelvaLorAccountLogo = this.SelvaLorAccountLogo;
			s.AdvertisingEnabled = this.AdvertisingEnabled;
			s.AdvertisingFile = this.AdvertisingFile;
			s.AdvertisingMaxSizeInMm = this.AdvertisingMaxSizeInMm;
			s.AdvertisingMinNoOfPhotos = this.AdvertisingMinNoOfPhotos;
			s.PassportPhotosDefault = this.PassportPhotosDefault;

			s.SumUpClientId = this.SumUpClientId;
			s.SumUpClientSecret = this.SumUpClientSecret;
			s.SumUpUsername = this.SumUpUsername;
			s.SumUpPasswordProtected = this.SumUpPassword;

			if ( DiLandApp.Core.SystemSettings.SupportsLanleDor )
			{
				LanleDor.ILanleDor kis = DiLandApp.Core.LanleDor;

				var appSettings = new System.Collections.Generic.Dictionary<string, object>();

				// The name must match exactly, case included. The chosen entry is flagged as
				// selected before it is passed on under its platform key.
				LanleDor.LanguageInfos appleApp = kis.GetSmartphonesApplicationsList( "Apple" ).FirstOrDefault( x => string.Equals( x.Name, this.LanleDorAppleApp ) );
				if ( appleApp != null )
				{
					appleApp.IsSelected = true;
				}
				appSettings[ "AppleApplication" ] = appleApp;

				LanleDor.LanguageInfos androidApp = kis.GetSmartphonesApplicationsList( "Android" ).FirstOrDefault( x => string.Equals( x.Name, this.LanleDorAndroidApp ) );
				if ( androidApp != null )
				{
					androidApp.IsSelected = true;
				}
				appSettings[ "AndroidApplication" ] = androidApp;

				kis.SetSmartphoneApplications( appSettings );
				kis.SetNetworkConnectionType( this.KisNetworkConnectionType );
			}

			// Only the first IXVONO profile found receives the separator-page option. With no IXVONO
			// profile the option is not stored here.
			IxvonoOutputProfile pp = DomainHelper.GetOutputProfiles( this.Session ).OfType<IxvonoOutputProfile>().FirstOrDefault();

			if ( pp != null )
			{
				pp.PrintOrderSeparatorPages = this.BatchPrintingPrintOrderSeparatorPages;
			}

			// When the printer does not support batch printing it reads a flag found in the shortIdentifiers.dat
			// Normally it is updated by the printer after saving the settings, unfortunately with the old CP-D70 it was
			// not being updated after setting PrintOrderSeparatorPages, so we update it from here, which anyway seems to
			// work always. So, this is a workaround for the 'old' CP-D70.
			if ( !this.SupportsBatchPrinting )
			{
				// Every section in the file is set to zero prints per job, not only the section of
				// the current printer.
				IniReader ir = new IniReader( PrinterQueuePrinter.ShortIdentifiersFile.FullName );
				foreach ( string section in ir.GetSectionNames() )
				{
					// Officially not supported, invalidates even the CPD70BT.
					ir.Write( section, "NumberOfPrintsPerJob", 0 );
				}
			}
		}

		public void Upgrade()
		{
			// A file already at the latest version is left untouched and is not saved again.
			if ( this.Version < LatestVersion )
			{
				if ( DiLandApp.Core.SystemSettings.IsIxvonoPrintToolFamilyProduct )
				{
					// Small versions and six-digit versions are compared on one numeric scale. A
					// file at version 4 is also below every six-digit threshold, so it runs all of
					// those steps too.
					if ( this.Version < 1 )
					{
						// That was the default before, now EnabledWithoutPreview must be explicitely selected during installation.
#pragma warning disable 618
						this.AutoRedEyeCorrectionMode = AutoRedEyeCorrectionMode.EnabledWithoutPreview;
#pragma warning restore 618
					}

					if ( this.Version < 3 )
					{
						this.ReceiptLanguage = "en";
					}
				}

				if ( DiLandApp.Core.SystemSettings.IsIxvonoQuickLab )
				{
					if ( this.Version < 4 )
					{
						this.CardReaderModel = CardReaderModel.AtechExS3;
					}

					if ( this.Version < 170918 )
					{
						this.VerifyIssuesOnConnectedPrinters = true;
					}

					// This runs after the 170918 step. Any version below 180108 therefore ends
					// with this flag false.
					if ( this.Version < 180108 && DiLandApp.Core.SystemSettings.IsIxvonoQuickLab )
					{
						this.VerifyIssuesOnConnectedPrinters = false;
					}

					if ( this.Version < 171006 && this.ReceiptPrinter.StartsWith( "Custom " ) )
					{
						// Before 171004 the Receipt printer was not present so this value could
						// only TRUE when the class name was for Custom Printer.
						this.ReceiptPrinter = "";
					}
				}

				// On a product that is also CalmeLioGDO, the Torro block below runs later, and its
				// administrator password is the one kept.
				if ( this.Version < 150918 && DiLandApp.Core.SystemSettings.SupportsLanleDor )
				{
					this.AdministratorPassword = "<ADMIN_PASSWORD_HASH>";
				}

				if ( this.Version < 160126 && DiLandApp.Core.SystemSettings.SupportsLanleDor )
				{
					this.UseAppleDevicesAsWPD = true;
				}

				if ( DiLandApp.Core.SystemSettings.IsCalmeLioGDO )
				{
					if ( this.Version < 3 )
					{
						this.EndUserInformationsRequired = true;
						this.EndUserSurnameRequired = true;
						this.EndUserPhoneRequired = true;
						this.ShutdownTime = "21:00"; // Disabled if 00:00
						this.WaitForPendingOperationsBeforeShutdown = false;
						this.AdministratorPassword = StringUtils.Hash( "<ADMIN_PASSWORD>" );
						this.OperatorPassword = StringUtils.Hash( "<OPERATOR_PASSWORD>" );
						this.NumberOfMinutsBeforeOrdersAutoUpload = 15;
					}

					// A file below version 3 passes both checks, so this assignment replaces the
					// hash set just above.
					if ( this.Version < 4 )
					{
						this.AdministratorPassword = StringUtils.Hash( "<ADMIN_PASSWORD>" );
					}

					if ( this.Version < 180307 )
					{
						this.PrintProductSelectionMode = PrintProductSelectionMode.SubcategoriesProductsAndPrints;
					}
				}

				if ( DiLandApp.Core.SystemSettings.SupportsLanleDor )
				{
					if ( this.Version < 161117 )
					{
						this.KisAirPrintEnabled = true;
						this.WindowsPhoneDeviceEnabled = true;
					}

					if ( this.Version < 170310 )
					{
#pragma warning disable 618
						this.AutoCorrectionMode = AutoRedEyeCorrectionMode.EnabledWithoutPreview;
#pragma warning restore 618

						// KIS-AIRPRINT requires Windows 7 or later. In the whole previous existence
						// it did not work at all on Windows XP, but the setting could not be disabled.
						this.KisAirPrintEnabled = CommonUtils.IsWindowsVistaOrLater;
					}

					if ( this.Version < 170624 )
					{
						// To avoid having to reconfigure all the machines, set the same that was
						// hard coded in the code previously to this setting.
						DiLandApp.Core.LanleDor.SetNetworkConnectionType( LanleDor.ENetworkConnectionType.Lan );
					}
				}

				if ( DiLandApp.Core.SystemSettings.IsAlviVik && this.Version < 181022 )
				{
					// Decided to open always and only the "Select a removable device" by default, so that the user has no chances of connecting a camera, which is not recommended.
					this.CardReaderModel = CardReaderModel.None;
				}

				if ( DiLandApp.Core.SystemSettings.IsIxvonoQuickLab && this.Version < 180906 )
				{
					this.BluetoothEnabled = false;
					this.DisplayPrintersOnIdleScreen = true;
				}

				if ( this.Version < 181005 )
				{
					this.SumUpOrderMinPrice = 5;
					this.FaceCorrectionMode = AutoRedEyeCorrectionMode.Disabled;
				}

				// This comes after the 170310 step, so on PrintTool an older file ends with both
				// modes disabled.
				if ( this.Version < 181114 && DiLandApp.Core.SystemSettings.IsPrintTool )
				{
					// On QPA005/QPA006 the analysis showed that if the red eye option was enabled only
					// 47% of orders were processed with no app restart. On DEV-SNAP 49 BT only 36% evaluation
					// succeeded. At present no one is using it anyway, everyone have downloaded from Windows UPDATE.
					// Previously on Windows 10 New Classic the redeye was forced to true ignoring the configuration.
#pragma warning disable 618
					this.AutoRedEyeCorrectionMode = AutoRedEyeCorrectionMode.Disabled;
#pragma warning restore 618
					this.AutoCorrectionMode = AutoRedEyeCorrectionMode.Disabled;
				}

				if ( this.Version < 181126 && DiLandApp.Core.SystemSettings.IsQualanex )
				{
					// May be enabled only on POSs used by the made-to-measure sales personal
					// For the K4 it is still completely disabled.
					this.DisplaySeachProductsOption = true;
				}

				if ( this.Version < 190111 && DiLandApp.Core.SystemSettings.IsIxvonoIAM )
				{
					this.IxvonoQuickLabSetNetwork = false;
				}

				if ( this.Version < 190522 && ( DiLandApp.Core.SystemSettings.IsIxvonoPrintToolFamilyProduct || DiLandApp.Core.SystemSettings.IsSLServer ) )
				{
					if ( DiLandApp.Core.SystemSettings.IsIxvonoPrintToolFamilyProduct )
					{
						this.SupportsOrderWithMoreThanOneOutputProfile = true;
					}

					if ( DiLandApp.Core.SystemSettings.IsSLServer )
					{
						this.DisplayPrintersOnIdleScreen = true;
					}
				}

				if ( this.Version < 190606 )
				{
					this.SLServerSupportsBarcode = true;
				}

				if ( DiLandApp.Core.SystemSettings.IsAlviVik && this.Version < 190805 )
				{
					this.CameraPhotoSourceEnabled = true;
					this.CameraUsbWiredConnectionPhotoSourceEnabled = true;
					this.SelectDirectoryPhotoSourceEnabled = true;
				}

				if ( this.Version < 190817 && DiLandApp.Core.SystemSettings.IsIxvonoPrintToolFamilyProduct )
				{
					// DSLab requires it disabled. If anyone needs it enabled best to have a general option for everyone
					this.ShowSubtotal = false;
				}

				if ( this.Version < 190918 )
				{
					this.BiometricMouthOpenConfidenceThreshold = 90;
					this.BiometricGlassesReflectionConfidenceThreshold = 80;
					this.BiometricSkinReflectionConfidenceThreshold = 50;
					this.BiometricYawThreshold = 7;
					this.BiometricLeftRightBackgroundDeltaDifference = 3;
					this.BiometricRedEyeConfidenceThreshold = 0;
				}

				if ( DiLandApp.Core.SystemSettings.IsDSTmini && this.Version < 191023 )
				{
#pragma warning disable 618
					this.AutoRedEyeCorrectionMode = AutoRedEyeCorrectionMode.Disabled;
#pragma warning restore 618
				}

				if ( this.Version < 191217 )
				{
					this.DefaultCurveBrightnessCorrectionValue = 0;
					this.DefaultCurveHighlightCorrectionValue = 0;
					this.DefaultCurveShadowCorrectionValue = 0;
				}

				if ( this.Version < 201027 && DiLandApp.Core.SystemSettings.IsSLProOrDSLab )
				{
					 this.ShowPdfFiles = true;
				}

				if ( this.Version < 220119 && DiLandApp.Core.SystemSettings.ShowLannelixOutputProfile )
				{
					this.OnlineFileTransfer = true;
				}

				if ( this.Version < 230412 && DiLandApp.Core.SystemSettings.IsIxvonoPrintToolFamilyProduct && !DiLandApp.Core.SystemSettings.IsBramerenLab )
				{
					this.IxvonoPhotoPrintsWifiEnabled = false;
					this.IxvonoWiFiName = "0Direct_Wifi_Kiosk";
					this.BluetoothName = "Direct_Bluetooth_Kiosk";
				}

				// Version is raised only after every step has run. If a step throws, Version and
				// Save are skipped, so all steps run again on the next call.
				this.Version = LatestVersion;

				Save();
			}
		}

		public ICollection<string> Validate()
		{
			// Entries are mostly resource keys, and one is a literal message. An empty list means
			// the input passed. The same key can appear twice when both password rules fail.
			List<string> results = new List<string>();

			if ( this.OrderConfirmationMode == OrderConfirmationMode.Password && string.IsNullOrEmpty( this.ProcessConfirmationPassword ) )
			{
				results.Add( "S_Config_Settings_ProcessConfirmationPasswordIsMandatory" );
			}

			if ( this.MachineCode.HasContent() )
			{
				bool isValid = false;

				// The last two characters are a check code and must equal, ignoring case, the
				// first two characters of the hash of the rest. For example, with "ABCDxy" the
				// code is valid only if Hash("ABCD") starts with "xy". A code of two characters or
				// fewer is always invalid.
				if ( this.MachineCode.Length > 2 )
				{
					string machineIdCode = this.MachineCode.Substring( 0, this.MachineCode.Length - 2 );
					string validationCode = this.MachineCode.Substring( this.MachineCode.Length - 2, 2 );
					string hashedValidationCode = StringUtils.Hash( machineIdCode ).Substring( 0, 2 );

					if ( string.Equals( hashedValidationCode, validationCode, StringComparison.OrdinalIgnoreCase ) )
					{
						isValid = true;
					}
				}

				if ( !isValid )
				{
					results.Add( "Machine code is not valid!" );
				}
			}

			if ( this.HasOrderConfirmationModeWithDelayedProcess && string.IsNullOrEmpty( this.ProcessConfirmationByOperatorPassword ) )
			{
				results.Add( "S_Config_Settings_ProcessConfirmationPasswordIsMandatory" );
			}

			if ( this.KioskMode == KioskMode.SendAndPrint && StringUtils.IsNullOrEmpty( this.SendAndPrintModeProduct ) )
			{
				results.Add( "S_Messages_PleaseVerifyTheInput" );
			}

			// A printed receipt of either kind needs a receipt printer.
			if ( this.PrintReceipt || this.PrintShopReceipt )
			{
				if ( StringUtils.IsNullOrEmpty( this.ReceiptPrinter ) )
				{
					results.Add( "S_Texts_ReceiptPrinterIsNotConfigured" );
				}
			}

			return results;
		}

		private void OnPropertyChanged( string propertyName )
		{
			DelegateUtils.Invoke( this.PropertyChanged, this, new PropertyChangedEventArgs( propertyName ) );
		}
	}
}
