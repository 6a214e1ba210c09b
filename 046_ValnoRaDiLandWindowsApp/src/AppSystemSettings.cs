/*
 * Exposes read-only system settings loaded from a stream: product-key and password values, URLs,
 * menu ids, output-profile switches and capability flags, most with a DefaultValue fallback. Many
 * Is* properties are not stored but derived from the license. Some do a substring search in
 * LicenseApplicationId. Others compare, exactly or by substring, the result of
 * GetLicenseOrApplicationId, which prefers a non-empty ApplicationId. Further properties combine
 * these derived flags, and a few read the OS version, the entry assembly path or the
 * application-wide settings. Derived properties are recomputed on every read, so they always
 * follow the current stored values.
 */
using System;
using System.Linq;
using System.IO;
using System.Reflection;
using System.ComponentModel;
using ValnoRa.Base.Configuration;

namespace ValnoRa.DiLand.WindowsApp
{
	public class AppSystemSettings : ReadOnlyPropsSettingsBase
	{
		/// <summary>
		/// Unlike the other settings classes, this one is built from a stream instead of a file
		/// path.
		/// </summary>
		public AppSystemSettings(Stream stream) : base(stream) {}

		[DefaultValue("00")]
		public string ActivationProductKey { get; set; }
		
		public string AdditionalFilePackUrl { get; set; }

		[DefaultValue(false)]
		public bool AddNonDigitalOperationsInProductCategories { get; set; }

		[DefaultValue(false)]
		public bool AlwaysDeleteAllOrders { get; set; }

		[DefaultValue(false)]
		public bool AlwaysDisplayOrderPrintingView { get; set; }
		
		[DefaultValue(false)]
		public bool AlwaysDisplayTermsAndAgreement { get; set; }

		[DefaultValue("")]
		public string ANTSFNPv2SoftwareKey { get; set; }

		/// <summary>
		/// No declared default. When it is null or empty, GetLicenseOrApplicationId falls back to
		/// LicenseApplicationId.
		/// </summary>
		public string ApplicationId { get; set; }

        public string ApplicationMajorVersion { get; set; }

        public string ApplicationName { get; set; }

		[DefaultValue(false)]
		public bool AutoCreateFullRestoreDataDirectory { get; set; }

		/// <summary>
		/// Not configurable: it follows the "QualanexBS" license token.
		/// </summary>
		public bool AutoEnqueueExportDataForLocalClients { get { return IsQualanexBS; } }

		[DefaultValue(true)]
		public bool CanChangeOrderInOrderSummary { get; set; }

		[DefaultValue(true)]
		public bool CanChooseProductByFrame { get; set; }
		
		[DefaultValue(true)]
		public bool CanCreateDiLandOutputProfiles { get; set; }
		
		[DefaultValue(true)]
		public bool CanCreateIxvonoOutputProfile { get; set; }

		[DefaultValue(false)]
		public bool CanCreateIxrevexOutputProfile { get; set; }

		[DefaultValue(true)]
		public bool CanCreateGadgets { get; set; }
		
		[DefaultValue(false)]
		public bool CanCreateKisPrinterOutputProfile { get; set; }
		
		[DefaultValue(true)]
		public bool CanCreateMinilabOutputProfiles { get; set; }

		[DefaultValue(true)]
		public bool CanCreateNewOutputProfiles { get; set; }

		[DefaultValue(true)]
		public bool CanCreateWindowsPrinterOutputProfile { get; set; }

		[DefaultValue(true)]
		public bool CanEditFlexyCompositions { get; set; }
		
		[DefaultValue(false)]
		public bool CanImportFromDalvoVik1 { get; set; }

		[DefaultValue(true)]
		public bool CanSetUpOutputProfiles { get; set; }

		public string CheckForUpdatesCustomUrl { get; set; }

		[DefaultValue("CL")]
		public string SelvaLorButtonText { get; set; }

		[DefaultValue("DiLandKioskConfigurationMenu")]
		public string ConfigurationMenuId { get; set; }

		[DefaultValue("")]
		public string ConfigurationProductLibrary { get; set; }

		[DefaultValue("")]
		public string ConfigurationsToDownloadAndImport { get; set; }

		[DefaultValue("")]
		public string ConfigurationToPublish { get; set; }

		[DefaultValue("")]
		public string ConfigurationUserName { get; set; }

		public string DatabaseSignature { get; set; }

		public string DefaultConfigurationFileToImport { get; set; }

		public Decimal DefaultVatRate { get; set; }

		[DefaultValue(DemoType.Creative)]
		public DemoType DemoType { get; set; }

		[DefaultValue("DiLandKioskDiagnosticsMenu")]
		public string DiagnosticsMenuId { get; set; }

		/// <summary>
		/// Not configurable: follows the "SLServer" license token.
		/// </summary>
		public bool DisplayOrderPrintingViewWithCountdownOnly { get { return IsSLServer; } }
		
		[DefaultValue(false)]
		public bool DisplayPassportPhotoFaceMeasuresAverage { get; set; }

		[DefaultValue(true)]
		public bool DisplayPreviewCompositionView { get; set; }

		[DefaultValue(false)]
		public bool DisplaySemaphoreOnIdleView { get; set; }

		[DefaultValue(false)]
		public bool DisplayUpdatesExpirationDateWarning { get; set; }

		[DefaultValue(false)]
		public bool DownloadUpdatesExpirationDate { get; set; }

		[DefaultValue(true)]
		public bool EditCompositionPhotosBeforePreview { get; set; }

		[DefaultValue("")]
		public string ExportDataPassword { get; set; }
		
		[DefaultValue("")]
		public string FixedKeyboardLayout { get; set; }

		[DefaultValue(false)]
		public bool ForceHideEndUserInformation { get; set; }
		
		[DefaultValue("")]
		public string ForceToThisCulture { get; set; }

		[DefaultValue("")]
		public string FtpServerDigitalSignageFtpSettingsFile { get; set; }

		[DefaultValue("DiLandSafeKey")]
		public string HardwareKeyVolumeName { get; set; }

		[DefaultValue("HOME")]
		public string HomeConfigurationName { get; set; }

		public string ImplementationDateChanges { get; set; }

		[DefaultValue(false)]
		public bool ImportDataOverwritesExistingConfiguration { get; set; }

		[DefaultValue(ImportLanrenexZeroConfigurationStrategy.Never)]
		public ImportLanrenexZeroConfigurationStrategy ImportLanrenexZeroConfigurationStrategy { get; set; }

		[DefaultValue(InitialFlexyEditPageMode.Default)]
		public InitialFlexyEditPageMode InitialFlexyEditPageMode { get; set; }

		/// <summary>
		/// Substring match on the license id only. ApplicationId is not consulted here, unlike the
		/// exact-match checks such as IsIxvonoIAM.
		/// </summary>
		public bool IsDAlbum { get { return LicenseApplicationId.Contains("DAlbum"); } }
		
		/// <summary>
		/// Exact, ordinal and case-sensitive comparison, so an id with any extra suffix or
		/// different casing does not match. If both ids are null, GetLicenseOrApplicationId returns
		/// null and this getter throws NullReferenceException.
		/// </summary>
		public bool IsIxvonoIAM
		{
			get { return GetLicenseOrApplicationId().Equals("ValnoRa.DiLand.Kiosk.IxvonoIAM.2"); }
		}

		[DefaultValue(false)]
		public bool IsIxvonoPrintToolFamilyProduct { get; set; }
		
		[DefaultValue(false)]
		public bool IsIxvonoQuickLab { get; set; }

		/// <summary>
		/// SLPro is not the only exclusion: DSLab, AlviVik and SLServer licenses also turn this off.
		/// </summary>
		public bool IsIxvonoQuickLabButNotSLPro { get { return IsIxvonoQuickLab && !IsSLPro && !IsDSLab && !IsAlviVik && !IsSLServer; } }

		/// <summary>
		/// Substring test: any license id containing "DSLab" anywhere counts. The getter needs
		/// LicenseApplicationId set, since Contains on a null string throws.
		/// </summary>
		public bool IsDSLab { get { return LicenseApplicationId.Contains("DSLab"); } }

		[DefaultValue(false)]
		public bool IsDSTL { get; set; }

		[DefaultValue(false)]
		public bool IsDSTmini { get; set; }

		/// <summary>
		/// Windows 7 reports version 6.1, so a DSTmini on 6.2 or 6.0 gives false, as does any
		/// machine where IsDSTmini is false.
		/// </summary>
		public bool IsDSTminiOnWindows7
		{
			get
			{
				if (!IsDSTmini) return false;
				var version = Environment.OSVersion.Version;
				return version.Major == 6 && version.Minor == 1;
			}
		}

		/// <summary>
		/// Uses GetLicenseOrApplicationId, so a set ApplicationId is compared instead of the
		/// license id. IsPrintToolOrBramerenLab further down is a separate stored flag and is not
		/// derived from this.
		/// </summary>
		public bool IsBramerenLab { get { return GetLicenseOrApplicationId().Equals("BramerenLab.2"); } }

		/// <summary>
		/// Substring rather than exact match, checked against ApplicationId when that is set.
		/// </summary>
		public bool IsBrinera { get { return GetLicenseOrApplicationId().Contains("Brinera"); } }

		public bool IsFL { get { return GetLicenseOrApplicationId().Equals("ValnoRa.DiLand.Studio.FL.2"); } }

		[DefaultValue(false)]
		public bool IsFotomagiche { get; set; }
		
		[DefaultValue(false)]
		public bool IsHomeClient { get; set; }

		[DefaultValue(false)]
		public bool IsDradaRixClient { get; set; }

		/// <summary>
		/// Substring test on the license id only, so ApplicationId has no effect here.
		/// </summary>
		public bool IsGalvorio { get { return LicenseApplicationId.Contains("Galvorio"); } }

		/// <summary>
		/// True when the license id contains either token.
		/// </summary>
		public bool IsGalvorioOrWelsalio { get { return IsGalvorio || IsWelsalio; } }

		public bool IsAlviVik { get { return LicenseApplicationId.Contains("AlviVik"); } }
		
		/// <summary>
		/// Stored flag. IsKisCube and IsKisSpeedLab depend on SupportsLanleDor and the OS version,
		/// not on this value.
		/// </summary>
		[DefaultValue(false)]
		public bool IsKis { get; set; }

		/// <summary>
		/// KIS is split by OS major version: 6 and above is Cube, and exactly 5 is SpeedLab. Below
		/// 5 neither is true, and without SupportsLanleDor both are false.
		/// </summary>
		public bool IsKisCube { get { return SupportsLanleDor && Environment.OSVersion.Version.Major >= 6; } }

		public bool IsKisSpeedLab { get { return SupportsLanleDor && (Environment.OSVersion.Version.Major == 5); } }

		/// <summary>
		/// Like the other license-token checks, this matches the token anywhere in the license id.
		/// </summary>
		public bool IsNoritsu { get { return LicenseApplicationId.Contains("Noritsu"); } }

		[DefaultValue(false)]
		public bool IsLanrenex { get; set; }
		
		[DefaultValue(false)]
		public bool IsPhotoBookPlusD { get; set; }

		/// <summary>
		/// Tests the update URL, not a license id. RemoteVersionFileUrl has no declared default,
		/// and a null value makes Contains throw.
		/// </summary>
		public bool IsCalmeLioGDO { get { return RemoteVersionFileUrl.Contains("CalmeLioGDO"); } }
		
		[DefaultValue(false)]
		public bool IsPrintTool { get; set; }
		
		[DefaultValue(false)]
		public bool IsPrintToolOrBramerenLab { get; set; }

		/// <summary>
		/// Exact match on the license-or-application id, with the same null behaviour as
		/// IsIxvonoIAM.
		/// </summary>
		public bool IsQW { get { return GetLicenseOrApplicationId().Equals("ValnoRa.DiLand.Kiosk.QW.2"); } }

		[DefaultValue(false)]
		public bool IsRikorda { get; set; }
		
		public bool IsWelsalio { get { return LicenseApplicationId.Contains("Welsalio"); } }
		
		[DefaultValue(false)]
		public bool IsQualanex { get; set; }
		
		/// <summary>
		/// Derived from the license, while IsQualanex and IsQualanexTE below are stored
		/// independently. A license id containing "QualanexBS" also drives
		/// AutoEnqueueExportDataForLocalClients.
		/// </summary>
		public bool IsQualanexBS { get { return LicenseApplicationId.Contains("QualanexBS"); } }
		
		[DefaultValue(false)]
		public bool IsQualanexTE { get; set; }

		public bool IsSLPro { get { return LicenseApplicationId.Contains("SLPro"); } }
		
		/// <summary>
		/// True when the license id contains either "SLPro" or "DSLab".
		/// </summary>
		public bool IsSLProOrDSLab { get { return IsSLPro || IsDSLab; } }

		/// <summary>
		/// Also drives DisplayOrderPrintingViewWithCountdownOnly. It blocks
		/// ProductCategoriesAutoRegeneration and IsIxvonoQuickLabButNotSLPro.
		/// </summary>
		public bool IsSLServer { get { return LicenseApplicationId.Contains("SLServer"); } }

		public bool IsSotelec { get { return LicenseApplicationId.Contains("Sotelec"); } }

		/// <summary>
		/// Lower-casing makes the test case-insensitive, so a code base ending in
		/// "DiLand.Studio.EXE" matches. Any file name ending in "studio.exe" also matches.
		/// </summary>
		public bool IsStudio
		{
			get
			{
				var path = Assembly.GetEntryAssembly().CodeBase;
				return path.ToLowerInvariant().Contains("studio.exe");
			}
		}

		[DefaultValue(false)]
		public bool IsVeryHomeClient { get; set; }
		
		/// <summary>
		/// Short token: any license id containing these four letters, even inside a longer word,
		/// gives true.
		/// </summary>
		public bool IsWind { get { return LicenseApplicationId.Contains("Wind"); } }
		
		/// <summary>
		/// No declared default. Most Is* getters search this string, so they need it set before
		/// they are read.
		/// </summary>
		public string LicenseApplicationId { get; set; }

		[DefaultValue("")]
		public string MachineGroup { get; set; }

		[DefaultValue("")]
		public string MandatoryMachineGroup { get; set; }

		[DefaultValue("")]
		public string MasterPassword { get; set; }

		/// <summary>
		/// Declared default of int.MaxValue, so the printer count is effectively unlimited unless
		/// the settings lower it.
		/// </summary>
		[DefaultValue(int.MaxValue)]
		public int MaxAllowedIXVONOPrinters { get; set; }

		[DefaultValue(false)]
		public bool LanrenexAutomaticallySelectAllPhotos { get; set; }

		[DefaultValue("lanrenex_colori.png")]
		public string LanrenexShopLogo { get; set; }

		[DefaultValue("https://sm.example")]
		public string OnlineFileTransferBaseUrl { get; set; }

		[DefaultValue("<operator-login-password>")]
		public string OperatorLoginSafePassword { get; set; }

		[DefaultValue(false)]
		public bool PassportPhotosWithDedicatedScreen { get; set; }
		
		[DefaultValue(PhotoSourcesToDisplay.All)]
		public PhotoSourcesToDisplay PhotoSourcesToDisplay { get; set; }

		public bool ProductCategoriesAutoRegeneration
		{
			get
			{
				// SLPro, DSLab and SLServer never auto-regenerate, whatever
				// IsIxvonoPrintToolFamilyProduct says. Order among these checks does not matter.
				if (IsSLPro) return false;
				if (IsDSLab) return false;
				if (IsSLServer) return false;
				return IsIxvonoPrintToolFamilyProduct;
			}
		}

		[DefaultValue("")]
		public string ProtectedCommands { get; set; }
		
		[DefaultValue("")]
		public string ProtectedTypes { get; set; }

		[DefaultValue("https://server.example/files/DiLand/ReleaseNotes/Standard.xlsx")]
		public string ReleaseNotesUrl { get; set; }

		[DefaultValue("https://stats.example/DiLandStatsWeb/WebServices/RemoteService.asmx")]
		public string RemoteServiceUrl { get; set; }

		public string RemoteVersionFileUrl { get; set; }

		public string RenewalEmail { get; set; }

		[DefaultValue(false)]
		public bool RequiresIxvonoSerialNumber { get; set; }

		[DefaultValue(false)]
		public bool RequiresSerialNumber { get; set; }

		[DefaultValue(false)]
		public bool RunAsWindowsShell { get; set; }

		[DefaultValue("")]
		public string SecondaryPassword { get; set; }

		[DefaultValue("")]
		public string SettingsForTheOperator { get; set; }

		/// <summary>
		/// The exact inverse of IsIxvonoPrintToolFamilyProduct.
		/// </summary>
		public bool ShowCenteredButtons
		{
			get
			{
				if (IsIxvonoPrintToolFamilyProduct) return false;
				return true;
			}
		}
		
		/// <summary>
		/// Not configurable: follows the "AlviVik" license token.
		/// </summary>
		public bool ShowCircularProgressBars { get { return IsAlviVik; } }

		[DefaultValue(false)]
		public bool ShowDiLandOutputProfile { get; set; }

		[DefaultValue(true)]
		public bool ShowExecuteJobImages { get; set; }
		
		[DefaultValue(false)]
		public bool ShowExtracolorOutputProfile { get; set; }

		[DefaultValue(true)]
		public bool ShowFolderOutputProfile { get; set; }
		
		[DefaultValue(false)]
		public bool ShowFotoevolutionOutputProfile { get; set; }

		[DefaultValue(false)]
		public bool ShowFotoServiceOutputProfile { get; set; }

		[DefaultValue(false)]
		public bool ShowHPDesignJetOutputProfile { get; set; }

		[DefaultValue(false)]
		public bool ShowLabocolorOutputProfile { get; set; }

		[DefaultValue(false)]
		public bool ShowDalvoVikOutputProfile { get; set; }

		[DefaultValue(false)]
		public bool ShowLanrenexMaticLogo { get; set; }

		[DefaultValue(false)]
		public bool ShowPhotorecOutputProfile { get; set; }

		[DefaultValue(false)]
		public bool ShowCalmeLioOutputProfile { get; set; }

		[DefaultValue(false)]
		public bool ShowPMILabOutputProfile { get; set; }

		[DefaultValue(false)]
		public bool ShowServicePhotoOutputProfile { get; set; }

		[DefaultValue(false)]
		public bool ShowLannelixOutputProfile { get; set; }
		
		[DefaultValue(false)]
		public bool ShowSureLabOutputProfile { get; set; }
		
		[DefaultValue(false)]
		public bool ShowUnicolorOutputProfile { get; set; }
		
		[DefaultValue(false)]
		public bool ShowVelatecOutputProfile { get; set; }

		[DefaultValue(false)]
		public bool ShowWiFiPhotoSourceInMainPhotoSourceScreen { get; set; }

		[DefaultValue("")]
		public string Skin { get; set; }

		[DefaultValue("")]
		public string SkinBase { get; set; }

		[DefaultValue("Splash.png")]
		public string SplashScreen { get; set; }

		[DefaultValue(false)]
		public bool StatsWithPrices { get; set; }

		[DefaultValue("")]
		public string StudioConfigurationMenuId { get; set; }

		[DefaultValue("")]
		public string SupportedMediaBoards { get; set; }

		[DefaultValue(true)]
		public bool SupportsAnimations { get; set; }
		
		[DefaultValue(true)]
		public bool SupportsBio { get; set; }

		[DefaultValue(false)]
		public bool SupportsBiosUpdate { get; set; }
		
		[DefaultValue(false)]
		public bool SupportsDatabaseAutoRestore { get; set; }
		
		[DefaultValue(false)]
		public bool SupportsDeviceBackupOnDisc { get; set; }

		[DefaultValue(false)]
		public bool SupportsDisability { get; set; }

		/// <summary>
		/// Private setter: other classes cannot assign this property directly.
		/// </summary>
		[DefaultValue(false)]
		public bool SupportsEpsonAndFujiPrinters { get; private set; }

		[DefaultValue(true)]
		public bool SupportsEventsPhotos { get; set; }

		[DefaultValue(false)]
		public bool SupportsFilters { get; set; }
		
		[DefaultValue(false)]
		public bool SupportsImportServerDigitalSignage { get; set; }

		/// <summary>
		/// Gates both IsKisCube and IsKisSpeedLab; when this is false, both are false whatever the
		/// OS version.
		/// </summary>
		[DefaultValue(false)]
		public bool SupportsLanleDor { get; set; }
		
		[DefaultValue(false)]
		public bool SupportsLanrenexAddProduct { get; set; }

		[DefaultValue(true)]
		public bool SupportsLanrenexChangePhotos { get; set; }
		
		[DefaultValue(true)]
		public bool SupportsLanrenexEditPhotos { get; set; }
		
		[DefaultValue(true)]
		public bool SupportsLanrenexEditPhotosAutoAndRedEye { get; set; }
		
		[DefaultValue(false)]
		public bool SupportsLanrenexLicense { get; set; }
		
		/// <summary>
		/// Private setter, like SupportsEpsonAndFujiPrinters.
		/// </summary>
		[DefaultValue(false)]
		public bool SupportsOnlyEpsonAndFujiPrinters { get; private set; }

		[DefaultValue(true)]
		public bool SupportsOrderWithMoreThanOneOutputProfile { get; set; }
		
		[DefaultValue(true)]
		public bool SupportsOrderWithMoreThanOneProduct { get; set; }
		
		[DefaultValue(true)]
		public bool SupportsPassportPhotos { get; set; }

		/// <summary>
		/// Reads IsIxvonoPrintToolFamilyProduct from DiLandApp.Core.SystemSettings, the
		/// application-wide instance. The result is true unless that instance marks a PrintTool
		/// family product.
		/// </summary>
		public bool SupportsPricesPerImage
		{
			get
			{
				if (DiLandApp.Core.SystemSettings.IsIxvonoPrintToolFamilyProduct) return false;
				return true;
			}
		}

		[DefaultValue(false)]
		public bool SupportsProduct3d { get; set; }

		[DefaultValue(false)]
		public bool SupportsSelectActivationMode { get; set; }

		[DefaultValue(true)]
		public bool SupportsSepia { get; set; }

		[DefaultValue(true)]
		public bool SupportsServerRemotingServices { get; set; }

		[DefaultValue(false)]
		public bool SupportsTexts { get; set; }

		[DefaultValue("")]
		public string TeamViewer8FileName { get; set; }

		[DefaultValue("TeamViewerQS.exe")]
		public string TeamViewerFileName { get; set; }

		[DefaultValue("")]
		public string TermsAndAgreementCompanyName { get; set; }
		
		public string UnknownPasswordCodePrefix { get; set; }
		
		[DefaultValue(false)]
		public bool UpdateFirmwareOfIxvonoPrintersOnStartup { get; set; }

		/// <summary>
		/// Kept as text with an empty default, not as a DateTime.
		/// </summary>
		[DefaultValue("")]
		public string UpdatesExpirationDate { get; set; }

		[DefaultValue(false)]
		public bool UsedByOperator { get; set; }

		[DefaultValue(false)]
		public bool UseIAMDefaultValues { get; set; }
		
		[DefaultValue(false)]
		public bool UseMacAddressesForComputerCode { get; set; }

		/// <summary>
		/// A Rikorda-limited core always gets the fixed Rikorda menu id, whatever
		/// ConfigurationMenuId holds.
		/// </summary>
		public string GetConfigurationMenuId()
		{
			if (DiLandApp.Core.IsRikordaLimited) return "RikordaConfigurationMenu";
			return ConfigurationMenuId;
		}

		/// <summary>
		/// A non-empty ApplicationId wins. With ApplicationId empty and a license id of "X", the
		/// result is "X". With ApplicationId set to the QW id, the license id is ignored. If both
		/// are null, the result is null.
		/// </summary>
		public string GetLicenseOrApplicationId()
		{
			if (string.IsNullOrEmpty(ApplicationId))
				return LicenseApplicationId;
			return ApplicationId;
		}
	}
}
