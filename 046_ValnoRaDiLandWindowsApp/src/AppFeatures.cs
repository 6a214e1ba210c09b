/*
 * Declares the application's feature switches as bool properties, and AppFeaturesBase finds them
 * by reflection, so each public readable and writable bool is a switch keyed by its property name.
 * Initialize sets each switch from its Feature attribute checks and from the licence's enabled
 * list. The Props "Features" section then overrides any switch it names. Properties with only a
 * getter are skipped by that process and take their value from the running application's settings
 * instead.
 */
using ValnoRa.Base.Configuration;
using ValnoRa.Base.ComponentModel;

namespace ValnoRa.DiLand.WindowsApp
{
    /// <summary>
    /// Renaming a switch property changes the key that both the enabled-features list and the Props
    /// "Features" section must use to reach it.
    /// </summary>
    public class AppFeatures : AppFeaturesBase
    {
        /// <summary>
        /// The base constructor already applies Props overrides here, before Initialize runs, so
        /// until then every switch that Props does not name stays false.
        /// </summary>
        public AppFeatures(Props props)
			: base(props)
		{
		}

        /// <summary>
        /// Initialize turns a dated switch on only when the attribute's default holds and the
        /// updates expiration date reaches the first day of the month after the given month, unless
        /// the licence is Demo. For "2016-11", the expiration date must fall on or after the start
        /// of the following month.
        /// </summary>
        [Feature("2016-11")]
        public bool AirPrint { get; set; }

        [Feature("2016-11")]
        public bool CalendarStyles { get; set; }

        /// <summary>
        /// Undated: on only where the licence's features name it.
        /// </summary>
        public bool IDPhotoCardGraphicThemes { get; set; }

        [Feature("2017-03")]
        public bool CitizenCX2 { get; set; }

        [Feature("2016-11")]
        public bool SelvaLor { get; set; }

        [Feature("2016-11")]
        public bool DiLandKioskConnectV2 { get; set; }

        /// <summary>
        /// This property has only a getter, so neither Initialize nor Props can change it, and it
        /// is false exactly when the system settings mark a print-tool family product.
        /// </summary>
        public bool DisplayVatAmountOnOrderSummary
        {
            get { return DiLandApp.Core.SystemSettings.IsIxvonoPrintToolFamilyProduct ? false : true; }
        }

        [Feature("2016-11")]
        public bool IxvonoDS820 { get; set; }

        [Feature("2016-11")]
        public bool IxvonoFineMatte { get; set; }

        [Feature("2016-11")]
        public bool IxvonoLuster { get; set; }

        [Feature("2016-11")]
        public bool IxvonoPanorama { get; set; }

        [Feature("2016-11")]
        public bool Dropbox { get; set; }

        [Feature("2016-11")]
        public bool FaceMatic { get; set; }
        
        /// <summary>
        /// With no attribute, this switch is false after Initialize unless the enabled list names
        /// it or Props sets it.
        /// </summary>
        public bool FreeCrop { get; set; }

        [Feature("2017-02")]
        public bool GiftPosition { get; set; }

        [Feature("2016-11")]
        public bool GoogleDrive { get; set; }

        [Feature("2016-11")]
        public bool GooglePhotos { get; set; }

        [Feature("2016-11")]
        public bool InternationalPassportPhotos { get; set; }

        [Feature("2016-11")]
        public bool LoadPassportPhotoFromTemplate { get; set; }

        [Feature("2017-03")]
        public bool MitsubishiCPUSBXPM { get; set; }

        [Feature("2016-12")]
        public bool MitsubishiCPW5000DW { get; set; }

        [Feature("2016-11")]
        public bool PrinterColorCorrections { get; set; }

        /// <summary>
        /// CreativeDesign adds a third condition, the licence's CreativeDesign flag, which must
        /// also be true for the switch to go on.
        /// </summary>
        [Feature("2016-11", CreativeDesign = true)]
        public bool SupportsFilters { get; set; }

        /// <summary>
        /// This is also getter only: it follows Settings.IsPelrilor and is ignored by Initialize
        /// and Props.
        /// </summary>
        public bool SupportsOrderMonitoringFoldersForKiosk
        {
            get { return DiLandApp.Core.Settings.IsPelrilor ? true : false; }
        }

        /// <summary>
        /// Whatever the attribute checks give, the enabled list or Props can still turn this switch
        /// on.
        /// </summary>
        [Feature(false)]
        public bool SupportsWPS { get; set; }

        [Feature("2016-11")]
        public bool UpdateFirmwareOfIxvonoPrinters { get; set; }

        [Feature("2016-11")]
        public bool UseImagesAsBackgroundsInSelectQuickBookTheme { get; set; }

        // Switches without a Feature attribute: off unless the enabled list or Props turns them on.
        public bool ArchivePassportPhotosOnUsb { get; set; }

        public bool AutoGroupApplePhotosByDateIfNeeded { get; set; }

        public bool DalvoVikPsdCalendarProduct { get; set; }

        public bool EndOrderImage { get; set; }

        public bool IDPhotoCardPackagePrintProduct { get; set; }

        public bool MultiPageGiftProduct { get; set; }

        public bool MultiPagePosterProduct { get; set; }

        public bool PassportPhotoPackagePrintProduct { get; set; }

        public bool EpsonD1000 { get; set; }

        public bool EpsonD500 { get; set; }

        public bool EpsonD800 { get; set; }

        public bool FujiDE100 { get; set; }

        public bool FujiASK400 { get; set; }

        public bool MitsubishiCPUSBM1 { get; set; }

        public bool Citizen { get; set; }

        public bool SupportsAgfa { get; set; }

        public bool SupportsDLogicPrintrlabOutputProfile { get; set; }

        public bool FoldedBookProduct { get; set; }

        public bool IxvonoQW410 { get; set; }

        public bool LayoutCalculator { get; set; }

        public bool OnlineFileTransfer { get; set; }

        public bool PartialMatte { get; set; }

        public bool PassportPhotosWithDedicatedScreen { get; set; }

        public bool Stripe { get; set; }

        public bool SupportsAddDateStamp { get; set; }

        public bool QRPhotoSource { get; set; }

        public bool SendAndPrint { get; set; }

        public bool SupportsOrderConfirmationModeByCreditCard { get; set; }

        public bool SupportsAvifFormat { get; set; }

        public bool SupportsCY_DISUP { get; set; }

        public bool SupportsHeicFormat { get; set; }

        public bool SupportsPaperMediaTypes { get; set; }

        public bool SupportsPdfFormat { get; set; }

        public bool SupportsDoc2PrintProduct { get; set; }

        public bool SupportsPreloadPhotoSourceSession { get; set; }

        public bool SLThemes { get; set; }

        public bool WhatsApp { get; set; }

        public bool WiFiQRCode { get; set; }
    }
}
