/*
 * Decides which settings fields are visible from the current property values and system settings,
 * checks order prices against card payment limits, copies values stored in the database into these
 * properties, and handles reload and kiosk-mode reset. IsFieldVisible maps a field name to a flag,
 * and any name it does not list is visible. LoadDatabaseSettings reads the Settings record for the
 * current Session, then reads the LanleDor app lists and the first IXVONO output profile when they
 * exist. Reload sets suspendFieldsChanged around base.Reload, so OnFieldsChanged raises nothing
 * while values load. After loading, Reload adjusts WiFiMode and OrderConfirmationMode.
 */
using System;
using System.Linq;
using System.Reflection;
using DevExpress.Xpo;
using ValnoRa.Base;
using ValnoRa.Base.Configuration;
using ValnoRa.Base.Logging;
using ValnoRa.Base.Utils;
using ValnoRa.DiLand.Library;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.DiLand.Library.Domain.OutputProfiles.Ixvono;
using System.ComponentModel;

namespace ValnoRa.DiLand.WindowsApp{
	public partial class AppSettings : FileSettingsBase, IValidable, IDomainFieldsController, ISessionProvider, INotifyPropertyChanged, IFieldsChanged{
		/// <summary>
		/// The receipt mode is worked out from ReceiptPrinter and ReceiptWindowsPrinterType before
		/// any field is checked, so this call runs for every field name, including names that never
		/// use the mode.
		/// </summary>
		public bool IsFieldVisible(string field){
			var mode = DiLandApp.Core.GetReceiptWindowsPrinterTypeToUse( ReceiptPrinter, ReceiptWindowsPrinterType );
			// HasContent keeps StartsWith from running on a null or empty name. Every name
			// starting with CustomSkin is visible only when Skin ends in Light or Dark: a Skin of
			// BlueDark shows these fields, and a Skin of Blue hides them.
			if( field.HasContent() && field.StartsWith( "CustomSkin" ) ){
				return Skin.HasContent() && ( Skin.EndsWith( "Light" ) || Skin.EndsWith( "Dark" ) );
			}
			// Names are matched exactly and case-sensitively. A null name, or a name not listed
			// below, skips every case and reaches the final return true.
			switch( field ){
				case "IxvonoPhotoPrintsWifiEnabled":
					return DiLandApp.Core.FileExistsInBaseDirectory( "PhotoPrints.txt" );
				case "IssuesOnPrintingPrintersBehaviorCustomMessage":
					return true;
				case "ANTSPassword":
				case "ANTSUserName":
					// Each ANTS credential group is shown only while its own service is selected,
					// so at most one group is visible at a time.
					return ANTSService == ANTSService.Easyephoto;
				case "ANTSv2Password":
				case "ANTSv2UserName":
					return ANTSService == ANTSService.Easyephotov2;
				case "ANTSFNPStationCode":
				case "ANTSFNPToken":
					return ANTSService == ANTSService.FNP;
				case "ANTSFNPv2_UserName":
				case "ANTSFNPv2_Password":
				case "ANTSFNPv2_StationCode":
					return ANTSService == ANTSService.FNPv2;
				case "HasToPingAndUploadStats":
					return DiLandApp.Core.SystemSettings.IsIxvonoPrintToolFamilyProduct;
				case "PrintOrderEnvelopeForSelvaLorOrders":
					return !DiLandApp.Core.SystemSettings.IsIxvonoPrintToolFamilyProduct;
				case "Skin":
					// The skin selector is shown only when the skins directory has at least one
					// subdirectory.
					return DiLandApp.Core.FileSystemEntries.SkinsDirectory.GetDirectories( "*" ).Count > 0;
				case "CurrentCulture":
					return DiLandApp.Core.SystemSettings.ForceToThisCulture.IsNullOrEmpty();
				case "CanAddMoreProductsInPhotoSelection":
					// This is never shown on Qualanex. Elsewhere it is shown only when the
					// selection mode is SubcategoriesProductsAndPrints.
					return !DiLandApp.Core.SystemSettings.IsQualanex ? PrintProductSelectionMode==PrintProductSelectionMode.SubcategoriesProductsAndPrints : false;
				case "ReceiptMarginInMm":
				case "ReceiptMaxWidthInMm":
				case "ReceiptAdditionalBottomMarginInMm":
					// These apply only to a Windows receipt printer whose resolved type is GdiPlus.
					return ReceiptPrinterType==ReceiptPrinterType.WindowsPrinter ? mode==ReceiptWindowsPrinterType.GdiPlus : false;
				case "ReceiptServerName":
					return ReceiptPrinterType==ReceiptPrinterType.Server;
				case "ReceiptSerialPortName":
				case "ReceiptSerialPortBaudRate":
					return ReceiptPrinterType==ReceiptPrinterType.SerialPort;
				case "ReceiptNetworkPrinterHost":
				case "ReceiptNetworkPrinterPort":
					return ReceiptPrinterType==ReceiptPrinterType.NetworkPrinter;
				case "ReceiptRtfMargin":
					// The RTF margin uses the same test as the GdiPlus margins, but needs the Rtf
					// mode instead.
					return ReceiptPrinterType==ReceiptPrinterType.WindowsPrinter ? mode==ReceiptWindowsPrinterType.Rtf : false;
				case "WiFiMode":
					// On systems older than Vista the WiFi mode selector is hidden, and Reload
					// forces WiFiMode to Normal to match.
					return CommonUtils.IsWindowsVistaOrLater;
				case "WiFiName":
				case "WiFiPassword":
					return WiFiMode==WiFiMode.Normal;
				case "AdHocWiFiName":
				case "AdHocWiFiPassword":
					return WiFiMode==WiFiMode.AdHoc;
				case "MachineGroup":
					// A mandatory machine group hides this field. Otherwise IXVONO print-tool
					// products always show it, and other products show it only while no system
					// machine group is set.
					return DiLandApp.Core.SystemSettings.MandatoryMachineGroup.HasContent() ? false : ( DiLandApp.Core.SystemSettings.IsIxvonoPrintToolFamilyProduct ? true : DiLandApp.Core.SystemSettings.MachineGroup.IsNullOrEmpty() );
				case "ProcessConfirmationPassword":
					return OrderConfirmationMode==OrderConfirmationMode.Password;
				case "ProcessConfirmationByOperatorPassword":
					// The operator password is used by the ByOperator, ByBarcode and ByCreditCard
					// modes, and Password mode has its own field.
					return OrderConfirmationMode==OrderConfirmationMode.ByOperator || OrderConfirmationMode==OrderConfirmationMode.ByBarcode || OrderConfirmationMode==OrderConfirmationMode.ByCreditCard;
				case "PrintUnlockOrderReceipt":
					return OrderConfirmationMode==OrderConfirmationMode.Password;
				case "UnlockOrderReceiptPrinter":
					return OrderConfirmationMode==OrderConfirmationMode.Password || OrderConfirmationMode==OrderConfirmationMode.ByBarcode || OrderConfirmationMode==OrderConfirmationMode.SLServer;
				case "UnlockOrderReceiptFooter":
					return OrderConfirmationMode==OrderConfirmationMode.Password || OrderConfirmationMode==OrderConfirmationMode.ByBarcode || OrderConfirmationMode==OrderConfirmationMode.SLServer;
				case "ProcessConfirmationTimeoutInMinutes":
					return OrderConfirmationMode==OrderConfirmationMode.Password || OrderConfirmationMode==OrderConfirmationMode.Keypress;
				case "RequiresProcessConfirmationOnBurnOperations":
				case "RequiresProcessConfirmationOnLocalPrinters":
				case "PrintReceiptOnProcessConfirmation":
				case "RequiresProcessConfirmationOnPriceOrAbove":
					// These confirmation options, like the timeout, are shown only in the Password
					// and Keypress modes.
					return OrderConfirmationMode==OrderConfirmationMode.Password || OrderConfirmationMode==OrderConfirmationMode.Keypress;
				case "ProcessConfirmationCustomText":
					// Custom text applies to five modes: Password, Keypress, ByOperator, ByBarcode
					// and SLServer.
					return OrderConfirmationMode==OrderConfirmationMode.Password || OrderConfirmationMode==OrderConfirmationMode.Keypress || OrderConfirmationMode==OrderConfirmationMode.ByOperator || OrderConfirmationMode==OrderConfirmationMode.ByBarcode || OrderConfirmationMode==OrderConfirmationMode.SLServer;
				case "StandardModePartialMattePaperType":
					return KioskMode==KioskMode.Standard;
				case "EventModeSimplifiedPhotoSources":
				case "EventModeAllowAllMedia":
				case "EventModeInputFolder":
				case "EventModeProduct":
				case "EventModeProductPaperType":
				case "EventModeUseDefaultFrames":
				case "EventModePhotoQuantity":
				case "EventModeAllowEditPhotos":
				case "EventModeDisplayEventPhotosOnSlideshow":
				case "EventModePartialMattePaperType":
				case "EventModeMinQuantityPerProduct":
				case "EventModeMaxQuantityPerProduct":
				case "EventModeDisplayIdleView":
					return KioskMode==KioskMode.Event;
				case "SendAndPrintModeMaxNumberOfPhotos":
				case "SendAndPrintModeProduct":
				case "SendAndPrintModeQuantity":
				case "SendAndPrintModeProductPaperType":
				case "SendAndPrintModePartialMattePaperType":
				case "SendAndPrintModePhotoSource":
				case "SendAndPrintModeApplyCrop":
					return KioskMode==KioskMode.SendAndPrint;
				case "SupportsOrderWithMoreThanOneOutputProfile":
					return DiLandApp.Core.SystemSettings.SupportsOrderWithMoreThanOneOutputProfile;
				case "SupportsOrderWithMoreThanOneProduct":
					return DiLandApp.Core.SystemSettings.SupportsOrderWithMoreThanOneProduct;
				case "SumUpEnabled":
				case "SumUpClientId":
				case "SumUpClientSecret":
				case "SumUpUsername":
				case "SumUpPassword":
				case "SumUpPaymentErrorMessage":
				case "SumUpVatRate":
				case "SumUpOrderMinPrice":
				case "SumUpOrderMaxPrice":
					// All SumUp fields, including the enable switch, follow the single
					// SumUpParametersVisible flag.
					return SumUpParametersVisible;
				case "StripeEnabled":
				case "StripePrivateKey":
				case "StripePublicKey":
				case "StripeOrderMinPrice":
				case "StripeOrderMaxPrice":
				case "StripeAdditionalPaymentMethods":
				case "StripeCurrency":
				case "StripeQREnabled":
				case "StripePayWithCash":
				case "StripePayWithCashPassword":
				case "StripeTerminalEnabled":
				case "StripeTerminalReaderId":
				case "StripeTerminalPaymentErrorMessage":
					// The Stripe fields use the SumUp visibility flag too, but only when the
					// Stripe feature is on. Without that feature they are always hidden.
					return DiLandApp.Core.Features.Stripe ? SumUpParametersVisible : false;
				case "SupportsLocalPayment":
					return SupportsLocalPaymentVisible;
				case "SLServerUnlockModeSupportsCreditCard":
					// The credit-card option of the SLServer unlock mode appears only while
					// SLServer is the confirmation mode.
					return OrderConfirmationMode==OrderConfirmationMode.SLServer ? true : false;
				case "MuseumModeSimplifiedPhotoSources":
				case "MuseumModeUserIdDirectory":
				case "MuseumModeExportOrderDirectory":
				case "MuseumModeUserIdPrefix":
				case "MuseumModeUserIdNumberOfZeros":
					return KioskMode==KioskMode.Museum;
			}
			// Any field with no rule above is visible.
			return true;
		}

		/// <summary>
		/// When Stripe is one of the card payment types, only the Stripe limits apply. Otherwise
		/// the SumUp limits decide, even if SumUp is not configured.
		/// </summary>
		public bool IsInCreditCardPriceRange(decimal price){
			var cardTypes=GetCreditCardPaymentTypes();
			return cardTypes.Contains(CreditCardPaymentType.Stripe)?IsInStripePriceRange(price):IsInSumUpPriceRange(price);
		}
		public bool IsInStripePriceRange(decimal price){
			// The minimum is clamped to at least 0, and a maximum of 0 means there is no upper
			// limit. With min 2 and max 50, a price of 1.99 fails and 50 passes. With min -5 and
			// max 0, every price from 0 up passes.
			return price>=Math.Max(0,StripeOrderMinPrice)&&(StripeOrderMaxPrice==0||price<=StripeOrderMaxPrice);
		}
		public bool IsInSumUpPriceRange(decimal price){
			// The minimum is never below 1, so 0.50 fails even when SumUpOrderMinPrice is 0. A
			// maximum of 0 again removes the upper limit.
			return price>=Math.Max(1,SumUpOrderMinPrice)&&(SumUpOrderMaxPrice==0||price<=SumUpOrderMaxPrice);
		}
		/// <summary>
		/// Copies each stored value over the current property, so any unsaved edit to these
		/// properties is replaced. The Settings record is read through the current Session.
		/// </summary>
		public void LoadDatabaseSettings(){
			var sett=Settings.GetSettings(Session);
			NumberOfMinutsBeforeOrdersAutoUpload=sett.NumberOfMinutsBeforeOrdersAutoUpload;
			NumberOfDaysBeforeOrdersElimination=sett.NumberOfDaysBeforeOrdersElimination;
			NumberOfDaysBeforeSolnovexOrdersElimination=sett.NumberOfDaysBeforeSolnovexOrdersElimination;
			NumberOfDaysBeforePhotoAcquisitionsElimination=sett.NumberOfDaysBeforePhotoAcquisitionsElimination;
			BurnRemovableDevicesProductPrice=sett.BurnRemovableDevicesProductPrice;
			BurnSelectedPhotosProductPrice=sett.BurnSelectedPhotosProductPrice;
			ArchiveToUsbSelectedPhotosProductPrice=sett.ArchiveToUsbSelectedPhotosProductPrice;
			LastOrderEnvelopeNumber=sett.LastOrderEnvelopeNumber;
			ProductPriceVisualizationMode=sett.ProductPriceVisualizationMode;
			EventPhotoTinyWidthInPixel=sett.EventPhotoTinyWidthInPixel;
			EventPhotoTinyHeightInPixel=sett.EventPhotoTinyHeightInPixel;
			BackupDestinationDirectory=sett.BackupDestinationDirectory;
			ExternalRepositoryDirectory=sett.ExternalRepositoryDirectory;
			BackupDayTime=sett.BackupDayTime;
			BackupOnStartup=sett.BackupOnStartup;
			BackupIntervalInHours=sett.BackupIntervalInHours;
			RequiresManualConfirmationBeforeOrderTransfer=sett.RequiresManualConfirmationBeforeOrderTransfer;
			ArchiveOnUsbEnabled=sett.ArchiveOnUsbEnabled;
			ArchiveOnUsbPrice=sett.ArchiveOnUsbPrice;
			ArchivePassportPhotosOnUsbEnabled=sett.ArchivePassportPhotosOnUsbEnabled;
			ArchivePassportPhotosOnUsbPrice=sett.ArchivePassportPhotosOnUsbPrice;
			SendPassportPhotosViaEmailEnabled=sett.SendPassportPhotosViaEmailEnabled;
			SendPassportPhotosViaEmailPrice=sett.SendPassportPhotosViaEmailPrice;
			SendBioPassportPhotosViaEmailEnabled=sett.SendBioPassportPhotosViaEmailEnabled;
			ShopName=sett.ShopName;
			ShopAddressLine1=sett.ShopAddressLine1;
			ShopAddressLine2=sett.ShopAddressLine2;
			ShopPhone=sett.ShopPhone;
			ShopEmail=sett.ShopEmail;
			ShopLogo=sett.ShopLogo;
			SendBioPassportPhotosViaEmailPrice=sett.SendBioPassportPhotosViaEmailPrice;
			ANTSEnabled=sett.ANTSEnabled;
			ANTSPrice=sett.ANTSPrice;
			ANTSService=sett.ANTSService;
			ANTSUserName=sett.ANTSUserName;
			ANTSPassword=sett.ANTSPassword;
			ANTSv2UserName=sett.ANTSv2_UserName;
			ANTSv2Password=sett.ANTSv2_Password;
			ANTSFNPStationCode=sett.ANTSFNPStationCode;
			ANTSFNPToken=sett.ANTSFNPToken;
			ANTSFNPv2_UserName=sett.ANTSFNPv2_UserName;
			ANTSFNPv2_Password=sett.ANTSFNPv2_Password;
			ANTSFNPv2_StationCode=sett.ANTSFNPv2_StationCode;
			UKePassportEnabled=sett.UKePassportEnabled;
			// When the stored template has no value, UKePassportReport.xaml is passed to OrDefault
			// as the fallback.
			UKePassportTemplate=sett.UKePassportTemplate.OrDefault("UKePassportReport.xaml");
			UKePassportPrice=sett.UKePassportPrice;
			// The license code, and the SumUp password further down, are read from the Protected
			// properties of the record and not from plain ones.
			UKePassportLicenseCode=sett.UKePassportLicenseCodeProtected;
			ArchiveBioPassportPhotosOnUsbEnabled=sett.ArchiveBioPassportPhotosOnUsbEnabled;
			ArchiveBioPassportPhotosOnUsbPrice=sett.ArchiveBioPassportPhotosOnUsbPrice;
			ArchiveOnDiscEnabled=sett.ArchiveOnDiscEnabled;
			ArchiveOnDiscPrice=sett.ArchiveOnDiscPrice;
			EanTemplate=sett.EanTemplate;
			DefaultEanCode=sett.DefaultEanCode;
			InTouchKioskCode=sett.InTouchKioskCode;
			DefaultExternalEventsDirectory=sett.DefaultExternalEventsDirectory;
			ComputerId=sett.ComputerId;
			// TicketProduct is dereferenced with no check, so the Settings record must have a
			// ticket product.
			TicketChannel=sett.TicketProduct.DefaultOutputProfileChannel;
			VatRate=sett.VatRate;
			SelvaLorAccountCode=sett.SelvaLorAccountCode;
			SelvaLorAccountPassword=sett.SelvaLorAccountPassword;
			SelvaLorAccountLogo=sett.SelvaLorAccountLogo;
			AdvertisingEnabled=sett.AdvertisingEnabled;
			AdvertisingFile=sett.AdvertisingFile;
			AdvertisingMaxSizeInMm=sett.AdvertisingMaxSizeInMm;
			AdvertisingMinNoOfPhotos=sett.AdvertisingMinNoOfPhotos;
			PassportPhotosDefault=sett.PassportPhotosDefault;
			SumUpClientId=sett.SumUpClientId;
			SumUpClientSecret=sett.SumUpClientSecret;
			SumUpUsername=sett.SumUpUsername;
			SumUpPassword=sett.SumUpPasswordProtected;
			// The smartphone apps and the network connection type are loaded only when LanleDor is
			// supported. Otherwise these properties keep their current values.
			if( DiLandApp.Core.SystemSettings.SupportsLanleDor ){
				var lanleDor=DiLandApp.Core.LanleDor;
				var iosApps=lanleDor.GetSmartphonesApplicationsList( "Apple" );
				var androidApps=lanleDor.GetSmartphonesApplicationsList( "Android" );
				// The selected app is preferred, and if none is selected the first entry is used.
				// First() throws on an empty list, so each platform list must have at least one
				// entry.
				var iosApp=iosApps.FirstOrDefault(x=>x.IsSelected)??iosApps.First();
				var androidApp=androidApps.FirstOrDefault(x=>x.IsSelected)??androidApps.First();
				LanleDorAppleApp=iosApp.Name;
				LanleDorAndroidApp=androidApp.Name;
				KisNetworkConnectionType=lanleDor.GetNetworkConnectionType();
			}
			// Only the first IXVONO output profile supplies the separator-page setting. Without one,
			// the current value is kept.
			var ixvonoOutputProfile=DomainHelper.GetOutputProfiles( Session ).OfType<IxvonoOutputProfile>().FirstOrDefault();
			if( ixvonoOutputProfile!=null ){
				BatchPrintingPrintOrderSeparatorPages=ixvonoOutputProfile.PrintOrderSeparatorPages;
			}
		}
		/// <summary>
		/// While Reload has suspendFieldsChanged set, this returns at once. Otherwise it raises
		/// FieldsChanged through DelegateUtils.Invoke, passing this object and EventArgs.Empty.
		/// </summary>
		public void OnFieldsChanged(){
			if( suspendFieldsChanged ) return;
			DelegateUtils.Invoke( FieldsChanged, new object[]{ this, EventArgs.Empty } );
		}
		/// <summary>
		/// Raises PropertyChanged once for each public property that can be both read and written.
		/// Read-only and write-only properties are skipped.
		/// </summary>
		public void OnPropertyChangedAll() {
			foreach( var property in GetType().GetProperties() ) {
				if( !property.CanRead || !property.CanWrite ) continue;
				OnPropertyChanged( property.Name );
			}
		}
		/// <summary>
		/// suspendFieldsChanged is set before base.Reload, so loading raises no FieldsChanged. The
		/// finally block clears it even if the load throws. Nothing is raised at the end, so
		/// callers that need a refresh must request one.
		/// </summary>
		public override void Reload(){
			try{
				suspendFieldsChanged=true;
				base.Reload();
				// The WiFi mode selector is hidden before Vista, so any loaded mode other than
				// Normal is replaced here.
				if (!CommonUtils.IsWindowsVistaOrLater){
					WiFiMode=WiFiMode.Normal;
				}
				// A stored confirmation password wins over the loaded mode: OrderConfirmationMode
				// becomes Password whenever the password is not empty.
				if( !string.IsNullOrEmpty( ProcessConfirmationPassword ) ){
					OrderConfirmationMode=OrderConfirmationMode.Password;
				}
			} finally{
				suspendFieldsChanged=false;
			}
		}
		/// <summary>
		/// This restores Standard mode and the default options of every kiosk mode. The IxvonoQuickLab
		/// overrides at the end must stay after the general defaults, or they would be overwritten.
		/// </summary>
		public void ResetKioskMode(){
			KioskMode=KioskMode.Standard;
			EventModePartialMattePaperType=PartialMattePaperType.Disabled;
			EventModeDisplayEventPhotosOnSlideshow=false;
			EventModePhotoQuantity=1;
			EventModeAllowEditPhotos=false;
			EventModeProductPaperType=ProductPaperType.Glossy;
			EventModeUseDefaultFrames=true;
			// The simplified photo sources and product of event mode are cleared, not given
			// defaults, so a product must be chosen again after a reset.
			EventModeSimplifiedPhotoSources=string.Empty;
			EventModeProduct=string.Empty;
			StandardModePartialMattePaperType=PartialMattePaperType.Disabled;
			SendAndPrintModePartialMattePaperType=PartialMattePaperType.Disabled;
			SendAndPrintModePhotoSource=SendAndPrintModePhotoSource.WiFiWithoutApp;
			SendAndPrintModeProduct=string.Empty;
			SendAndPrintModeProductPaperType=ProductPaperType.Glossy;
			SendAndPrintModeQuantity=1;
			SendAndPrintModeApplyCrop=true;
			SendAndPrintModeMaxNumberOfPhotos=0;
			// The museum sources default to two semicolon-separated entries, while the other modes
			// clear their source lists.
			MuseumModeSimplifiedPhotoSources="MuseumModeQRCode;MuseumModeUserId";
			MuseumModeUserIdDirectory=string.Empty;
			MuseumModeExportOrderDirectory=string.Empty;
			MuseumModeUserIdPrefix="5";
			MuseumModeUserIdNumberOfZeros=8;
			// Every photo source and editing feature is turned back on, except
			// IxvonoPhotoPrintsWifiEnabled, which is reset to off.
			MemoryCardEnabled=true;
			UsbDeviceEnabled=true;
			WiaDeviceEnabled=true;
			AndroidDeviceEnabled=true;
			WindowsPhoneDeviceEnabled=true;
			IxvonoPhotoPrintsWifiEnabled=false;
			SocialNetworksEnabled=true;
			SimplifiedPhotoSources=string.Empty;
			SupportsEffects=true;
			SupportsFineRotation=true;
			SupportsTexts=true;
			SupportsAutoCorrections=true;
			SupportsAutoCorrectionsForAll=true;
			SupportsManualCorrections=true;
			SupportsRedEyes=true;
			// Both correction modes start as Disabled. The IxvonoQuickLab branch below then
			// changes only the red-eye mode.
			AutoCorrectionMode=AutoRedEyeCorrectionMode.Disabled;
			AutoRedEyeCorrectionMode=AutoRedEyeCorrectionMode.Disabled;
			// IxvonoQuickLab units get red-eye correction without preview and have social networks
			// turned off.
			if(DiLandApp.Core.SystemSettings.IsIxvonoQuickLab){
				AutoRedEyeCorrectionMode=AutoRedEyeCorrectionMode.EnabledWithoutPreview;
				SocialNetworksEnabled=false;
			}
		}
	}
}
