/*
 * Read-only system settings loaded from a stream, most of them declaring a default value. Some
 * identity checks are derived rather than stored: IsDAlbum, IsNoritsu and IsWind search
 * LicenseApplicationId, IsCalmeLioGDO searches RemoteVersionFileUrl, and the two Kis checks
 * combine SupportsLanleDor with the Windows major version. The two Get methods choose between
 * alternatives. A Rikorda-limited core forces its own configuration menu, and an empty
 * ApplicationId falls back to the licence's id.
 */
using System;
using System.Printing;
using System.ComponentModel;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Management;
using System.IO;
using ValnoRa.Base;
using ValnoRa.Base.Configuration;
using ValnoRa.Base.ComponentModel;
using ValnoRa.DiLand.Library;
using ValnoRa.DiLand.WindowsApp.Management;
using ValnoRa.DiLand.WindowsApp.IXVONO;
using ValnoRa.DiLand.WindowsApp.Helpers;

namespace ValnoRa.DiLand.WindowsApp
{
	public class AppSystemSettings : ReadOnlyPropsSettingsBase
	{
	    /// <summary>
	    /// Unlike the path-based settings classes, this one takes a stream.
	    /// </summary>
	    public AppSystemSettings(Stream stream)
            : base(stream)
        {
        }

        /// <summary>
        /// The default is the two-character text "00", not a number.
        /// </summary>
        [DefaultValue("00")]
        public string ActivationProductKey { get; set; }

        [DefaultValue(false)]
        public bool AddNonDigitalOperationsInProductCategories { get; set; }

		[DefaultValue(false)]
		public bool AlwaysDeleteAllOrders { get; set; }

		[DefaultValue(false)]
		public bool AlwaysDisplayOrderPrintingView { get; set; }

		[DefaultValue(false)]
		public bool AlwaysDisplayTermsAndAgreement { get; set; }

		/// <summary>
		/// These three identity strings declare no default, and GetLicenseOrApplicationId treats a
		/// null or empty ApplicationId as unset.
		/// </summary>
		public string ApplicationId { get; set; }
		public string ApplicationMajorVersion { get; set; }
		public string ApplicationName { get; set; }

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
		public decimal DefaultVatRate { get; set; }

		/// <summary>
		/// The default is the Creative demo type. The licence's Demo flag, which bypasses feature
		/// date checks, is a separate value read from LicensedFeatures.
		/// </summary>
		[DefaultValue(DemoType.Creative)]
		public DemoType DemoType { get; set; }

		[DefaultValue("DiLandKioskDiagnosticsMenu")]
		public string DiagnosticsMenuId { get; set; }

		[DefaultValue(true)]
		public bool DisplayPreviewCompositionView { get; set; }

		[DefaultValue(true)]
		public bool EditCompositionPhotosBeforePreview { get; set; }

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

		[DefaultValue(false)]
		public bool ImportDataOverwritesExistingConfiguration { get; set; }

		[DefaultValue(ImportLanrenexZeroConfigurationStrategy.Never)]
		public ImportLanrenexZeroConfigurationStrategy ImportLanrenexZeroConfigurationStrategy { get; set; }

		[DefaultValue(InitialFlexyEditPageMode.Default)]
		public InitialFlexyEditPageMode InitialFlexyEditPageMode { get; set; }

		/// <summary>
		/// This is a case-sensitive substring match, so any licence id containing DAlbum counts.
		/// LicenseApplicationId has no declared default and must be set before this is read.
		/// </summary>
		public bool IsDAlbum
		{
			get { return LicenseApplicationId.Contains("DAlbum"); }
		}

		[DefaultValue(false)]
		public bool IsIxvonoPrintToolFamilyProduct { get; set; }

		[DefaultValue(false)]
		public bool IsIxvonoQuickLab { get; set; }

		[DefaultValue(false)]
		public bool IsDSTL { get; set; }

		[DefaultValue(false)]
		public bool IsDSTmini { get; set; }

		[DefaultValue(false)]
		public bool IsFotomagiche { get; set; }

		[DefaultValue(false)]
		public bool IsHomeClient { get; set; }

		[DefaultValue(false)]
		public bool IsKis { get; set; }

		/// <summary>
		/// Both Kis checks read the OS version at each access rather than from the settings data.
		/// </summary>
		public bool IsKisCube
		{
			get
			{
				// Major version 6 and later counts as Cube. Only 5 counts as SpeedLab, so at most
				// one of the two is true, and neither is true when SupportsLanleDor is false.
				return SupportsLanleDor && Environment.OSVersion.Version.Major >= 6;
			}
		}

		/// <summary>
		/// Environment.OSVersion reports major version 5 for the Windows 2000 and XP generation.
		/// </summary>
		public bool IsKisSpeedLab
		{
			get
			{
				return SupportsLanleDor && Environment.OSVersion.Version.Major == 5;
			}
		}

		/// <summary>
		/// This uses the same substring rule as IsDAlbum, on the text Noritsu.
		/// </summary>
		public bool IsNoritsu
		{
			get { return LicenseApplicationId.Contains("Noritsu"); }
		}

		[DefaultValue(false)]
		public bool IsLanrenex { get; set; }

		[DefaultValue(false)]
		public bool IsPhotoBookPlusD { get; set; }

		/// <summary>
		/// Unlike the other derived identity checks, this one reads the remote version file URL,
		/// which also has no declared default.
		/// </summary>
		public bool IsCalmeLioGDO
		{
			get { return RemoteVersionFileUrl.Contains("CalmeLioGDO"); }
		}

		[DefaultValue(false)]
		public bool IsPrintTool { get; set; }
		
		[DefaultValue(false)]
		public bool IsRikorda { get; set; }

		[DefaultValue(false)]
		public bool IsQualanex { get; set; }

		[DefaultValue(false)]
		public bool IsQualanexTE { get; set; }

		[DefaultValue(false)]
		public bool IsVeryHomeClient { get; set; }

		/// <summary>
		/// Because this is a substring match, an id containing Windows, or Wind anywhere, also
		/// qualifies.
		/// </summary>
		public bool IsWind
		{
			get { return LicenseApplicationId.Contains("Wind"); }
		}

		/// <summary>
		/// This is the source for IsDAlbum, IsNoritsu and IsWind, and the fallback for
		/// GetLicenseOrApplicationId.
		/// </summary>
		public string LicenseApplicationId { get; set; }

		[DefaultValue("")]
		public string MachineGroup { get; set; }

		[DefaultValue("")]
		public string MasterPassword { get; set; }

		/// <summary>
		/// int.MaxValue as the default leaves the IXVONO printer count effectively unbounded unless
		/// configuration lowers it.
		/// </summary>
		[DefaultValue(int.MaxValue)]
		public int MaxAllowedIXVONOPrinters { get; set; }

		[DefaultValue(false)]
		public bool LanrenexAutomaticallySelectAllPhotos { get; set; }

		[DefaultValue("lanrenex_colori.png")]
		public string LanrenexShopLogo { get; set; }

		[DefaultValue("<operator-login-password>")]
		public string OperatorLoginSafePassword { get; set; }

		[DefaultValue(PhotoSourcesToDisplay.All)]
		public PhotoSourcesToDisplay PhotoSourcesToDisplay { get; set; }

		[DefaultValue("")]
		public string ProtectedCommands { get; set; }

		[DefaultValue("")]
		public string ProtectedTypes { get; set; }

		[DefaultValue("http://statsserver.example/StatsWeb/WebServices/RemoteService.asmx")]
		public string RemoteServiceUrl { get; set; }
		public string RemoteVersionFileUrl { get; set; }

		[DefaultValue(false)]
		public bool RequiresIxvonoSerialNumber { get; set; }

		[DefaultValue(false)]
		public bool RequiresSerialNumber { get; set; }

		[DefaultValue("")]
		public string SecondaryPassword { get; set; }

		[DefaultValue("")]
		public string SettingsForTheOperator { get; set; }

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
		public bool SupportsBio { get; set; }

		[DefaultValue(false)]
		public bool SupportsDatabaseAutoRestore { get; set; }

		[DefaultValue(false)]
		public bool SupportsDeviceBackupOnDisc { get; set; }

		[DefaultValue(false)]
		public bool SupportsDisability { get; set; }

		/// <summary>
		/// The setter is private, so callers can read this value but only code inside this class
		/// can assign it directly.
		/// </summary>
		[DefaultValue(false)]
		public bool SupportsEpsonAndFujiPrinters { get; private set; }

		[DefaultValue(true)]
		public bool SupportsEventsPhotos { get; set; }

		/// <summary>
		/// This system setting is separate from the AppFeatures switch of the same name, which
		/// Initialize computes from its own attribute and licence checks.
		/// </summary>
		[DefaultValue(false)]
		public bool SupportsFilters { get; set; }

		/// <summary>
		/// While this is false, both IsKisCube and IsKisSpeedLab are false regardless of the
		/// Windows version.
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

		[DefaultValue(true)]
		public bool SupportsOrderWithMoreThanOneOutputProfile { get; set; }

		[DefaultValue(true)]
		public bool SupportsOrderWithMoreThanOneProduct { get; set; }

		[DefaultValue(true)]
		public bool SupportsPassportPhotos { get; set; }

		[DefaultValue(false)]
		public bool SupportsProduct3d { get; set; }

		[DefaultValue(false)]
		public bool SupportsSelectActivationMode { get; set; }

		[DefaultValue(true)]
		public bool SupportsSepia { get; set; }

		[DefaultValue(false)]
		public bool SupportsTexts { get; set; }

		[DefaultValue("")]
		public string TeamViewer8FileName { get; set; }

		[DefaultValue("TeamViewerQS_valnora.exe")]
		public string TeamViewerFileName { get; set; }

		[DefaultValue("")]
		public string TermsAndAgreementCompanyName { get; set; }
		public string UnknownPasswordCodePrefix { get; set; }

		[DefaultValue(false)]
		public bool UpdateFirmwareOfIxvonoPrintersOnStartup { get; set; }

		/// <summary>
		/// The date is kept as text here, while AppFeaturesBase works with a DateTime passed to its
		/// Initialize.
		/// </summary>
		[DefaultValue("")]
		public string UpdatesExpirationDate { get; set; }

		[DefaultValue(false)]
		public bool UsedByOperator { get; set; }


        /// <summary>
        /// Rikorda-limited mode overrides the configured menu id; otherwise this returns
        /// ConfigurationMenuId, whose default is DiLandKioskConfigurationMenu.
        /// </summary>
        public string GetConfigurationMenuId()
        {
            if (DiLandApp.Core.IsRikordaLimited)
            {
                return "RikordaConfigurationMenu";
            }
            return ConfigurationMenuId;
        }

        /// <summary>
        /// A null or empty ApplicationId falls back to LicenseApplicationId. With ApplicationId
        /// empty and LicenseApplicationId "DAlbum", this returns "DAlbum"; with ApplicationId
        /// "Standard", it returns "Standard" whatever the licence id is.
        /// </summary>
        public string GetLicenseOrApplicationId()
        {
            if (String.IsNullOrEmpty(ApplicationId))
            {
                return LicenseApplicationId;
            }
            return ApplicationId;
        }
    }
}
