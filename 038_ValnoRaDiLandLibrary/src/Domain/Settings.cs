/*
 * Holds the application-wide configuration as one XPO persistent record keyed by SystemId 1, which
 * GetSettings loads from a Session or builds in memory when no such row exists. Most properties
 * are thin wrappers over XPO's GetPropertyValue and SetPropertyValue. Credential properties pass
 * through Encrypt and Decrypt, and several non-persistent properties read and write named
 * attributes inside encrypted XML blobs stored in ANTSv2_Data, ANTSFNPv2_Data and ProtectedData.
 * CreateSystemObjects fills missing references to default categories, products, price list, event,
 * sequences and output profile, and its order matters because some factories read properties
 * assigned earlier. Upgrade applies one-time changes keyed on SettingsVersion, OnSaving clamps
 * negative periods, and ReadFromXElement and WriteToXElement exchange scalar properties as XML
 * attributes.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq; 
using System;
using System.Reflection;
using System.Xml.Linq;
using DevExpress.Xpo;
using ValnoRa.Base;
using ValnoRa.Base.Utils;
using ValnoRa.DiLand.Library.Domain.OutputProfiles.Auto; 
using ValnoRa.DiLand.Library.Domain.Products;
using ValnoRa.DiLand.Library.Jobs;
using ValnoRa.Base.IO; 

namespace ValnoRa.DiLand.Library.Domain
{
	/// <summary>
	/// XPO optimistic locking is switched off for this class, so no lock field is added to the
	/// table and updates are not checked against a stored version before being written.
	/// </summary>
	[OptimisticLocking(false)]
	public class Settings : XPBaseObject
	{
		#region CONSTRUCTOR
		/// <summary>
		/// XPO constructor: the object belongs to the given Session. XPO then calls
		/// AfterConstruction only for instances created in code, so the defaults set there never
		/// overwrite values loaded from the database.
		/// </summary>
		public Settings( Session session ) : base( session )
		{
		}
		#endregion

		#region PROPERTIES
        public const int LastPrepareAllFramesVersion = 4;
        public const int LastPrepareAllIDPhotoCardGraphicsVersion = 7;
        public const int LastSchemaVersion = 20250319;
        /// <summary>
        /// Target value for SettingsVersion. Upgrade runs its adjustments only while the stored
        /// version is lower, then writes this value back, so raising this constant makes Upgrade
        /// run its block once more on every existing record.
        /// </summary>
        public const int LastSettingsVersion = 20210101;
        /// <summary>
        /// Also applied by Upgrade to IxvonoPrintToolFamilyProduct settings, so new and upgraded
        /// records share this default.
        /// </summary>
        private const int DefaultNumberOfDaysBeforeOrdersElimination = 10;
		/// <summary>
		/// Applied only by AfterConstruction, so new records start with 15 minutes; Upgrade does
		/// not touch this period, and existing records keep whatever they store.
		/// </summary>
		private const int DefaultNumberOfMinutsBeforeOrdersAutoUpload = 15;

		/// <summary>
		/// Exportable marks the property for WriteToXElement, which exports only properties
		/// carrying it; ReadFromXElement imports any writable scalar property whether or not it
		/// carries the attribute.
		/// </summary>
		[Exportable]
		public bool AdvertisingEnabled
		{
			get { return GetPropertyValue<bool>( "AdvertisingEnabled" ); }
			set { SetPropertyValue<bool>( "AdvertisingEnabled", value ); }
		}

		/// <summary>
		/// With FileInFolder set, WriteToXElement treats the stored value as a file name inside
		/// that child folder of the repository directory and queues the file for copying next to
		/// the exported attribute; for example a value of ad.png queues the Resources/ad.png file.
		/// </summary>
		[Exportable(FileInFolder = "Resources")]
		public string AdvertisingFile
		{
			get { return GetPropertyValue<string>( "AdvertisingFile" ); }
			set { SetPropertyValue<string>( "AdvertisingFile", value ); }
		}

		[Exportable]
		public int AdvertisingMaxSizeInMm
		{
			get { return GetPropertyValue<int>( "AdvertisingMaxSizeInMm" ); }
			set { SetPropertyValue<int>( "AdvertisingMaxSizeInMm", value ); }
		}

		[Exportable]
		public int AdvertisingMinNoOfPhotos
		{
			get { return GetPropertyValue<int>( "AdvertisingMinNoOfPhotos" ); }
			set { SetPropertyValue<int>( "AdvertisingMinNoOfPhotos", value ); }
		}

		public bool ANTSEnabled
		{
            get { return GetPropertyValue<bool>("ANTSEnabled"); }
			set { SetPropertyValue<bool>("ANTSEnabled", value); }
		}

		/// <summary>
		/// Kept only in encrypted form: the setter runs the value through Encrypt and the getter
		/// through Decrypt, and both map null or empty to an empty string, so reading never yields
		/// null. The other ANTS, SumUp and UKePassport credential properties that call Encrypt and
		/// Decrypt follow the same rule.
		/// </summary>
		public string ANTSFNPAgreementCode
		{
            get { return Decrypt(GetPropertyValue<string>("ANTSFNPAgreementCode")); }
			set { SetPropertyValue<string>("ANTSFNPAgreementCode", Encrypt(value)); }
		}

		public string ANTSFNPLicenseCode
		{
            get { return Decrypt(GetPropertyValue<string>("ANTSFNPLicenseCode")); }
			set { SetPropertyValue<string>("ANTSFNPLicenseCode", Encrypt(value)); }
		}

		public string ANTSFNPStationCode
		{
            get { return Decrypt(GetPropertyValue<string>("ANTSFNPStationCode")); }
			set { SetPropertyValue<string>("ANTSFNPStationCode", Encrypt(value)); }
		}

		public string ANTSFNPStationCodeOfLastCreateStation
		{
            get { return Decrypt(GetPropertyValue<string>("ANTSFNPStationCodeOfLastCreateStation")); }
			set { SetPropertyValue<string>("ANTSFNPStationCodeOfLastCreateStation", Encrypt(value)); }
		}

		public string ANTSFNPToken
		{
            get { return Decrypt(GetPropertyValue<string>("ANTSFNPToken")); }
			set { SetPropertyValue<string>("ANTSFNPToken", Encrypt(value)); }
		}

		/// <summary>
		/// Not a column: the value lives as the ANTSFNPv2_Agreement attribute of the encrypted XML
		/// held in ANTSFNPv2_Data, so every assignment decrypts, edits and re-encrypts that whole
		/// blob. The other ANTSFNPv2_ properties share the same blob and behave the same way.
		/// </summary>
		[NonPersistent]
		public string ANTSFNPv2_Agreement
		{
			get { return GetANTSFNPv2_DataPropertyValue("ANTSFNPv2_Agreement"); }
			set { SetANTSFNPv2_DataPropertyValue("ANTSFNPv2_Agreement", value); }
		}

		[NonPersistent]
		public string ANTSFNPv2_ApiToken
		{
			get { return GetANTSFNPv2_DataPropertyValue("ANTSFNPv2_ApiToken"); }
			set { SetANTSFNPv2_DataPropertyValue("ANTSFNPv2_ApiToken", value); }
		}

		/// <summary>
		/// Encrypted XML blob behind every non-persistent ANTSFNPv2_ property; size -1 leaves the
		/// column length unbounded, the same as SizeAttribute.Unlimited. Assigning it directly
		/// replaces all the values those properties expose at once.
		/// </summary>
		[Size(-1)]
		public string ANTSFNPv2_Data
		{
			get { return GetPropertyValue<string>("ANTSFNPv2_Data"); }
			set { SetPropertyValue<string>("ANTSFNPv2_Data", value); }
		}

		[NonPersistent]
		public string ANTSFNPv2_OldCredentials
		{
			get { return GetANTSFNPv2_DataPropertyValue("ANTSFNPv2_OldCredentials"); }
			set { SetANTSFNPv2_DataPropertyValue("ANTSFNPv2_OldCredentials", value); }
		}

		[NonPersistent]
		public string ANTSFNPv2_PairingKey
		{
			get { return GetANTSFNPv2_DataPropertyValue("ANTSFNPv2_PairingKey"); }
			set { SetANTSFNPv2_DataPropertyValue("ANTSFNPv2_PairingKey", value); }
		}

		[NonPersistent]
		public string ANTSFNPv2_Password
		{
			get { return GetANTSFNPv2_DataPropertyValue("ANTSFNPv2_Password"); }
			set { SetANTSFNPv2_DataPropertyValue("ANTSFNPv2_Password", value); }
		}

		[NonPersistent]
		public string ANTSFNPv2_StationCode
		{
			get { return GetANTSFNPv2_DataPropertyValue("ANTSFNPv2_StationCode"); }
			set { SetANTSFNPv2_DataPropertyValue("ANTSFNPv2_StationCode", value); }
		}

		[NonPersistent]
		public string ANTSFNPv2_UserName
		{
			get { return GetANTSFNPv2_DataPropertyValue("ANTSFNPv2_UserName"); }
			set { SetANTSFNPv2_DataPropertyValue("ANTSFNPv2_UserName", value); }
		}

		public string ANTSPassword
		{
            get { return Decrypt(GetPropertyValue<string>("ANTSPassword")); }
			set { SetPropertyValue<string>("ANTSPassword", Encrypt(value)); }
		}

		public decimal ANTSPrice
		{
			get { return GetPropertyValue<decimal>("ANTSPrice"); }
			set { SetPropertyValue<decimal>("ANTSPrice", value); }
		}

		public int ANTSRemainingPhotosNumber
		{
			get { return GetPropertyValue<int>("ANTSRemainingPhotosNumber"); }
			set { SetPropertyValue<int>("ANTSRemainingPhotosNumber", value); }
		}

		/// <summary>
		/// New records start at ANTSService.Undefined, which AfterConstruction assigns explicitly.
		/// </summary>
		public ANTSService ANTSService
		{
			get { return GetPropertyValue<ANTSService>("ANTSService"); }
			set { SetPropertyValue<ANTSService>("ANTSService", value); }
		}

		public string ANTSUserName
		{
            get { return Decrypt(GetPropertyValue<string>("ANTSUserName")); }
			set { SetPropertyValue<string>("ANTSUserName", Encrypt(value)); }
		}

		/// <summary>
		/// Encrypted XML blob backing ANTSv2_Password and ANTSv2_UserName; each of those reads or
		/// writes one attribute inside it through the ANTSv2 helper methods.
		/// </summary>
		[Size(SizeAttribute.Unlimited)]
		public string ANTSv2_Data
		{
			get { return GetPropertyValue<string>("ANTSv2_Data"); }
			set { SetPropertyValue<string>("ANTSv2_Data", value); }
		}

		/// <summary>
		/// Stored as an attribute of the ANTSv2_Data blob; assigning null removes the attribute
		/// from the blob, because XElement.SetAttributeValue deletes an attribute when given null.
		/// </summary>
		[NonPersistent]
		public string ANTSv2_Password
		{
			get { return GetANTSv2_DataPropertyValue("ANTSv2_Password"); }
			set { SetANTSv2_DataPropertyValue("ANTSv2_Password", value); }
		}

		[NonPersistent]
		public string ANTSv2_UserName
		{
			get { return GetANTSv2_DataPropertyValue("ANTSv2_UserName"); }
			set { SetANTSv2_DataPropertyValue("ANTSv2_UserName", value); }
		}
		
		[Size(SizeAttribute.Unlimited)]
		public string AppliedPatches
		{
            get { return GetPropertyValue<string>("AppliedPatches"); }
            set { SetPropertyValue<string>("AppliedPatches", value); }
		}

		public bool ApplyCropOnIndexPrintOfEventPhotos
		{
			get { return GetPropertyValue<bool>("ApplyCropOnIndexPrintOfEventPhotos"); }
			set { SetPropertyValue<bool>("ApplyCropOnIndexPrintOfEventPhotos", value); }
		}

		public bool ArchiveBioPassportPhotosOnUsbEnabled
		{
			get { return GetPropertyValue<bool>("ArchiveBioPassportPhotosOnUsbEnabled"); }
			set { SetPropertyValue<bool>("ArchiveBioPassportPhotosOnUsbEnabled", value); }
		}

		public decimal ArchiveBioPassportPhotosOnUsbPrice
		{
			get { return GetPropertyValue<decimal>("ArchiveBioPassportPhotosOnUsbPrice"); }
			set { SetPropertyValue<decimal>("ArchiveBioPassportPhotosOnUsbPrice", value); }
		}

		public bool ArchiveOnDiscEnabled
		{
			get { return GetPropertyValue<bool>("ArchiveOnDiscEnabled"); }
			set { SetPropertyValue<bool>("ArchiveOnDiscEnabled", value); }
		}

		public decimal ArchiveOnDiscPrice
		{
			get { return GetPropertyValue<decimal>("ArchiveOnDiscPrice"); }
			set { SetPropertyValue<decimal>("ArchiveOnDiscPrice", value); }
		}

		public bool ArchiveOnUsbEnabled
		{
			get { return GetPropertyValue<bool>("ArchiveOnUsbEnabled"); }
			set { SetPropertyValue<bool>("ArchiveOnUsbEnabled", value); }
		}

		public decimal ArchiveOnUsbPrice
		{
			get { return GetPropertyValue<decimal>("ArchiveOnUsbPrice"); }
			set { SetPropertyValue<decimal>("ArchiveOnUsbPrice", value); }
		}

		public bool ArchivePassportPhotosOnUsbEnabled
		{
			get { return GetPropertyValue<bool>("ArchivePassportPhotosOnUsbEnabled"); }
			set { SetPropertyValue<bool>("ArchivePassportPhotosOnUsbEnabled", value); }
		}

		public decimal ArchivePassportPhotosOnUsbPrice
		{
			get { return GetPropertyValue<decimal>("ArchivePassportPhotosOnUsbPrice"); }
			set { SetPropertyValue<decimal>("ArchivePassportPhotosOnUsbPrice", value); }
		}

		public decimal ArchiveToUsbSelectedPhotosProductPrice
		{
			get { return GetPropertyValue<decimal>("ArchiveToUsbSelectedPhotosProductPrice"); }
			set { SetPropertyValue<decimal>("ArchiveToUsbSelectedPhotosProductPrice", value); }
		}

		/// <summary>
		/// CreateSystemObjects assigns a new AutoOutputProfile in this Session when this reference
		/// is null.
		/// </summary>
		public OutputProfile AutoOutputProfile
		{
			get { return GetPropertyValue<OutputProfile>("AutoOutputProfile"); }
			set { SetPropertyValue<OutputProfile>("AutoOutputProfile", value); }
		}

		public string BackupDayTime
		{
			get { return GetPropertyValue<string>("BackupDayTime"); }
			set { SetPropertyValue<string>("BackupDayTime", value); }
		}

		public string BackupDestinationDirectory
		{
			get { return GetPropertyValue<string>("BackupDestinationDirectory"); }
			set { SetPropertyValue<string>("BackupDestinationDirectory", value); }
		}

		public int BackupIntervalInHours
		{
			get { return GetPropertyValue<int>("BackupIntervalInHours"); }
			set { SetPropertyValue<int>("BackupIntervalInHours", value); }
		}

		public bool BackupOnStartup
		{
			get { return GetPropertyValue<bool>("BackupOnStartup"); }
			set { SetPropertyValue<bool>("BackupOnStartup", value); }
		}

		public decimal BurnRemovableDevicesProductPrice
		{
			get { return GetPropertyValue<decimal>("BurnRemovableDevicesProductPrice"); }
			set { SetPropertyValue<decimal>("BurnRemovableDevicesProductPrice", value); }
		}

		public decimal BurnSelectedPhotosProductPrice
		{
			get { return GetPropertyValue<decimal>("BurnSelectedPhotosProductPrice"); }
			set { SetPropertyValue<decimal>("BurnSelectedPhotosProductPrice", value); }
		}

		public string SelvaLorAccountCode
		{
			get { return GetPropertyValue<string>("SelvaLorAccountCode"); }
			set { SetPropertyValue<string>("SelvaLorAccountCode", value); }
		}

		public string SelvaLorAccountLogo
		{
			get { return GetPropertyValue<string>("SelvaLorAccountLogo"); }
			set { SetPropertyValue<string>("SelvaLorAccountLogo", value); }
		}

		public string SelvaLorAccountPassword
		{
			get { return GetPropertyValue<string>("SelvaLorAccountPassword"); }
			set { SetPropertyValue<string>("SelvaLorAccountPassword", value); }
		}

		public string ComputerId
		{
			get { return GetPropertyValue<string>("ComputerId"); }
			set { SetPropertyValue<string>("ComputerId", value); }
		}

		/// <summary>
		/// Mapped to the database column CurrentEvent2 rather than a column named after the
		/// property. CreateSystemObjects creates a default event under EventPresentationCategory
		/// when this is null.
		/// </summary>
		[Persistent("CurrentEvent2")]
		public Event CurrentEvent
		{
			get { return GetPropertyValue<Event>("CurrentEvent"); }
			set { SetPropertyValue<Event>("CurrentEvent", value); }
		}

		public string DatabaseSignature
		{
			get { return GetPropertyValue<string>("DatabaseSignature"); }
			set { SetPropertyValue<string>("DatabaseSignature", value); }
		}

		public PresentationCategory DefaultBackgroundPresentationCategory
		{
			get { return GetPropertyValue<PresentationCategory>("DefaultBackgroundPresentationCategory"); }
			set { SetPropertyValue<PresentationCategory>("DefaultBackgroundPresentationCategory", value); }
		}

		public PresentationCategory DefaultCoverBackgroundPresentationCategory
		{
			get { return GetPropertyValue<PresentationCategory>("DefaultCoverBackgroundPresentationCategory"); }
			set { SetPropertyValue<PresentationCategory>("DefaultCoverBackgroundPresentationCategory", value); }
		}

		public DigitalSignageSequence DefaultDigitalSignageSequence
		{
			get { return GetPropertyValue<DigitalSignageSequence>("DefaultDigitalSignageSequence"); }
			set { SetPropertyValue<DigitalSignageSequence>("DefaultDigitalSignageSequence", value); }
		}

		[Exportable]
		public string DefaultEanCode
		{
			get { return GetPropertyValue<string>("DefaultEanCode"); }
			set { SetPropertyValue<string>("DefaultEanCode", value); }
		}

		/// <summary>
		/// The Size attribute limits the column to 1000 characters, so longer paths cannot be
		/// stored.
		/// </summary>
		[Size(1000)]
		public string DefaultExternalEventsDirectory
		{
            get { return GetPropertyValue<string>("DefaultExternalEventsDirectory"); }
            set { SetPropertyValue<string>("DefaultExternalEventsDirectory", value); }
		}

		public PresentationCategory DefaultHomeShippingMethodPresentationCategory
		{
			get { return GetPropertyValue<PresentationCategory>("DefaultHomeShippingMethodPresentationCategory"); }
			set { SetPropertyValue<PresentationCategory>("DefaultHomeShippingMethodPresentationCategory", value); }
		}

		public PresentationCategory DefaultIDPhotoCardFramesPresentationCategory
		{
			get { return GetPropertyValue<PresentationCategory>("DefaultIDPhotoCardFramesPresentationCategory"); }
			set { SetPropertyValue<PresentationCategory>("DefaultIDPhotoCardFramesPresentationCategory", value); }
		}
		
		public PresentationCategory DefaultIDPhotoCardGraphicsPresentationCategory
		{
            get { return GetPropertyValue<PresentationCategory>("DefaultIDPhotoCardGraphicsPresentationCategory"); }
            set { SetPropertyValue<PresentationCategory>("DefaultIDPhotoCardGraphicsPresentationCategory", value); }
		}

		public PresentationCategory DefaultKioskServiceTypePresentationCategory
		{
            get { return GetPropertyValue<PresentationCategory>("DefaultKioskServiceTypePresentationCategory"); }
            set { SetPropertyValue<PresentationCategory>("DefaultKioskServiceTypePresentationCategory", value); }
		}

		public PriceList DefaultPriceList
		{
			get { return GetPropertyValue<PriceList>("DefaultPriceList"); }
			set { SetPropertyValue<PriceList>("DefaultPriceList", value); }
		}

		public Product DefaultPrintProduct
		{
			get { return null; }
		}

		public PresentationCategory DefaultProductFramePresentationCategory
		{
			get { return GetPropertyValue<PresentationCategory>("DefaultProductFramePresentationCategory"); }
			set { SetPropertyValue<PresentationCategory>("DefaultProductFramePresentationCategory", value); }
		}

		public PresentationCategory DefaultProductPresentationCategory
		{
			get { return GetPropertyValue<PresentationCategory>("DefaultProductPresentationCategory"); }
			set { SetPropertyValue<PresentationCategory>("DefaultProductPresentationCategory", value); }
		}

		[Size(SizeAttribute.Unlimited)]
		public string DefaultProductPresentationCategoryTemplate
		{
            get { return GetPropertyValue<string>("DefaultProductPresentationCategoryTemplate"); }
            set { SetPropertyValue<string>("DefaultProductPresentationCategoryTemplate", value); }
		}

		public PresentationCategory DefaultQuickBookThemePresentationCategory
		{
			get { return GetPropertyValue<PresentationCategory>("DefaultQuickBookThemePresentationCategory"); }
			set { SetPropertyValue<PresentationCategory>("DefaultQuickBookThemePresentationCategory", value); }
		}

		public EventPhotoSearchSchema DefaultSlideshowPhotoSearchSchema
		{
			get { return GetPropertyValue<EventPhotoSearchSchema>("DefaultSlideshowPhotoSearchSchema"); }
			set { SetPropertyValue<EventPhotoSearchSchema>("DefaultSlideshowPhotoSearchSchema", value); }
		}

		[Exportable]
		public string EanTemplate
		{
			get { return GetPropertyValue<string>("EanTemplate"); }
			set { SetPropertyValue<string>("EanTemplate", value); }
		}

		public string EasyPrintGadgetFileHash
		{
			get { return GetPropertyValue<string>("EasyPrintGadgetFileHash"); }
			set { SetPropertyValue<string>("EasyPrintGadgetFileHash", value); }
		}

		/// <summary>
		/// Filled by CreateSystemObjects with a system product named Index when null.
		/// </summary>
		public EventContactSheetProduct EventContactSheetProduct
		{
			get { return GetPropertyValue<EventContactSheetProduct>("EventContactSheetProduct"); }
			set { SetPropertyValue<EventContactSheetProduct>("EventContactSheetProduct", value); }
		}

		/// <summary>
		/// Filled by CreateSystemObjects with a system ContactSheetPhotoProduct named Index when
		/// null; it shares that name with EventContactSheetProduct.
		/// </summary>
		public ContactSheetPhotoProduct EventCalmeLiondexPrintProduct
		{
			get { return GetPropertyValue<ContactSheetPhotoProduct>("EventCalmeLiondexPrintProduct"); }
			set { SetPropertyValue<ContactSheetPhotoProduct>("EventCalmeLiondexPrintProduct", value); }
		}

		public int EventPhotoTinyHeightInPixel
		{
            get { return GetPropertyValue<int>("EventPhotoTinyHeightInPixel"); }
            set { SetPropertyValue<int>("EventPhotoTinyHeightInPixel", value); }
		}

		public int EventPhotoTinyWidthInPixel
		{
			get { return GetPropertyValue<int>( "EventPhotoTinyWidthInPixel" ); }
			set { SetPropertyValue<int>( "EventPhotoTinyWidthInPixel", value ); }
		}

		public PresentationCategory EventPresentationCategory
		{
			get { return GetPropertyValue<PresentationCategory>("EventPresentationCategory"); }
			set { SetPropertyValue<PresentationCategory>("EventPresentationCategory", value); }
		}

		[Size(1000)]
		public string ExternalRepositoryDirectory
		{
			get { return GetPropertyValue<string>("ExternalRepositoryDirectory"); }
			set { SetPropertyValue<string>("ExternalRepositoryDirectory", value); }
		}

		public PrintProduct GeneralPrintProduct
		{
			get { return GetPropertyValue<PrintProduct>("GeneralPrintProduct"); }
			set { SetPropertyValue<PrintProduct>("GeneralPrintProduct", value); }
		}

		public bool HasToPrepareBackgrounds
		{
			get { return GetPropertyValue<bool>("HasToPrepareBackgrounds"); }
			set { SetPropertyValue<bool>("HasToPrepareBackgrounds", value); }
		}

		public bool HasToPrepareFrames
		{
			get { return GetPropertyValue<bool>("HasToPrepareFrames"); }
			set { SetPropertyValue<bool>("HasToPrepareFrames", value); }
		}

		/// <summary>
		/// Multiplied by IndexPrintRows in GetNoOfIndexPrints to get the number of photos per index
		/// page, so both must be nonzero before that method is called.
		/// </summary>
		[Exportable]
		public int IndexPrintColumns
		{
			get { return GetPropertyValue<int>("IndexPrintColumns"); }
			set { SetPropertyValue<int>("IndexPrintColumns", value); }
		}

		[Exportable]
		public bool IndexPrintEnabled
		{
			get { return GetPropertyValue<bool>("IndexPrintEnabled"); }
			set { SetPropertyValue<bool>("IndexPrintEnabled", value); }
		}

		[Exportable]
		public decimal IndexPrintFixFee
		{
			get { return GetPropertyValue<decimal>("IndexPrintFixFee"); }
			set { SetPropertyValue<decimal>("IndexPrintFixFee", value); }
		}

		[Exportable]
		public string IndexPrintHeader
		{
			get { return GetPropertyValue<string>("IndexPrintHeader"); }
			set { SetPropertyValue<string>("IndexPrintHeader", value); }
		}

		[Exportable]
		public IndexPrintImageLabel IndexPrintImageLabel
		{
			get { return GetPropertyValue<IndexPrintImageLabel>("IndexPrintImageLabel"); }
			set { SetPropertyValue<IndexPrintImageLabel>("IndexPrintImageLabel", value); }
		}

		/// <summary>
		/// Exported as a file name under the Resources folder; WriteToXElement queues the matching
		/// file when the value is not empty.
		/// </summary>
		[Exportable(FileInFolder = "Resources")]
		public string IndexPrintLogo
		{
			get { return GetPropertyValue<string>("IndexPrintLogo"); }
			set { SetPropertyValue<string>("IndexPrintLogo", value); }
		}

		[Exportable]
		public int IndexPrintMaxSizeInMm
		{
			get { return GetPropertyValue<int>("IndexPrintMaxSizeInMm"); }
			set { SetPropertyValue<int>("IndexPrintMaxSizeInMm", value); }
		}

		[Exportable]
		public int IndexPrintMinNoOfPhotos
		{
			get { return GetPropertyValue<int>("IndexPrintMinNoOfPhotos"); }
			set { SetPropertyValue<int>("IndexPrintMinNoOfPhotos", value); }
		}

		[Exportable]
		public IndexPrintMode IndexPrintMode
		{
			get { return GetPropertyValue<IndexPrintMode>("IndexPrintMode"); }
			set { SetPropertyValue<IndexPrintMode>("IndexPrintMode", value); }
		}

		public PrintProduct IndexPrintProduct
		{
			get { return GetPropertyValue<PrintProduct>("IndexPrintProduct"); }
			set { SetPropertyValue<PrintProduct>("IndexPrintProduct", value); }
		}

		[Exportable]
		public string IndexPrintProductDefaultOutputProfileChannel
		{
			get { return GetPropertyValue<string>("IndexPrintProductDefaultOutputProfileChannel"); }
			set { SetPropertyValue<string>("IndexPrintProductDefaultOutputProfileChannel", value); }
		}

		[Exportable]
		public int IndexPrintRows
		{
			get { return GetPropertyValue<int>("IndexPrintRows"); }
			set { SetPropertyValue<int>("IndexPrintRows", value); }
		}

		[Exportable]
		public decimal IndexPrintUnitPrice
		{
			get { return GetPropertyValue<decimal>("IndexPrintUnitPrice"); }
			set { SetPropertyValue<decimal>("IndexPrintUnitPrice", value); }
		}

		public string InTouchKioskCode
		{
			get { return GetPropertyValue<string>("InTouchKioskCode"); }
			set { SetPropertyValue<string>("InTouchKioskCode", value); }
		}

		public bool IsIndexPrintOfEventPhotosEnabled
		{
			get { return GetPropertyValue<bool>("IsIndexPrintOfEventPhotosEnabled"); }
			set { SetPropertyValue<bool>("IsIndexPrintOfEventPhotosEnabled", value); }
		}

		/// <summary>
		/// Counter values kept in the settings row. Nothing in this class increments them, so any
		/// change made through these setters is stored only when the owning Session saves the
		/// record.
		/// </summary>
		public int LastOrderDailyNumber
		{
			get { return GetPropertyValue<int>("LastOrderDailyNumber"); }
			set { SetPropertyValue<int>("LastOrderDailyNumber", value); }
		}

		public int LastOrderDay
		{
			get { return GetPropertyValue<int>("LastOrderDay"); }
			set { SetPropertyValue<int>("LastOrderDay", value); }
		}

		public int LastOrderEnvelopeNumber
		{
			get { return GetPropertyValue<int>("LastOrderEnvelopeNumber"); }
			set { SetPropertyValue<int>("LastOrderEnvelopeNumber", value); }
		}

		public int LastOrderLineQueuePriority
		{
			get { return GetPropertyValue<int>("LastOrderLineQueuePriority"); }
			set { SetPropertyValue<int>("LastOrderLineQueuePriority", value); }
		}

		public int LastOrderNumber
		{
			get { return GetPropertyValue<int>("LastOrderNumber"); }
			set { SetPropertyValue<int>("LastOrderNumber", value); }
		}

		public int LastPrinterQueueDocumentPriority
		{
			get { return GetPropertyValue<int>("LastPrinterQueueDocumentPriority"); }
			set { SetPropertyValue<int>("LastPrinterQueueDocumentPriority", value); }
		}

		public long LastUniqueProgressive
		{
			get { return GetPropertyValue<long>("LastUniqueProgressive"); }
			set { SetPropertyValue<long>("LastUniqueProgressive", value); }
		}

		public DigitalSignageSequence MuseumModeDefaultDigitalSignageSequence
		{
			get { return GetPropertyValue<DigitalSignageSequence>("MuseumModeDefaultDigitalSignageSequence"); }
			set { SetPropertyValue<DigitalSignageSequence>("MuseumModeDefaultDigitalSignageSequence", value); }
		}

		public PresentationCategory MuseumModeDefaultPresentationCategory
		{
            get { return GetPropertyValue<PresentationCategory>("MuseumModeDefaultPresentationCategory"); }
            set { SetPropertyValue<PresentationCategory>("MuseumModeDefaultPresentationCategory", value); }
		}

		/// <summary>
		/// New records default to DefaultNumberOfDaysBeforeOrdersElimination; Upgrade may set it to
		/// 1 or back to that default, and OnSaving raises a negative value to 0.
		/// </summary>
		public int NumberOfDaysBeforeOrdersElimination
		{
			get { return GetPropertyValue<int>("NumberOfDaysBeforeOrdersElimination"); }
			set { SetPropertyValue<int>("NumberOfDaysBeforeOrdersElimination", value); }
		}

		/// <summary>
		/// Starts at 0 for new records, and OnSaving raises any negative value to 0.
		/// </summary>
		public int NumberOfDaysBeforePhotoAcquisitionsElimination
		{
            get { return GetPropertyValue<int>("NumberOfDaysBeforePhotoAcquisitionsElimination"); }
            set { SetPropertyValue<int>("NumberOfDaysBeforePhotoAcquisitionsElimination", value); }
		}

		/// <summary>
		/// Starts at 14 in AfterConstruction, the same value the product-family branch of Upgrade
		/// assigns.
		/// </summary>
		public int NumberOfDaysBeforeSolnovexOrdersElimination
		{
			get { return GetPropertyValue<int>("NumberOfDaysBeforeSolnovexOrdersElimination"); }
			set { SetPropertyValue<int>("NumberOfDaysBeforeSolnovexOrdersElimination", value); }
		}

		/// <summary>
		/// Starts at DefaultNumberOfMinutsBeforeOrdersAutoUpload for new records; a negative value
		/// is raised to 0 on save.
		/// </summary>
		public int NumberOfMinutsBeforeOrdersAutoUpload
		{
            get { return GetPropertyValue<int>("NumberOfMinutsBeforeOrdersAutoUpload"); }
            set { SetPropertyValue<int>("NumberOfMinutsBeforeOrdersAutoUpload", value); }
		}

		public LanrenexZeroConfigurationStatus LanrenexZeroConfigurationStatus
		{
			get { return GetPropertyValue<LanrenexZeroConfigurationStatus>("LanrenexZeroConfigurationStatus"); }
			set { SetPropertyValue<LanrenexZeroConfigurationStatus>("LanrenexZeroConfigurationStatus", value); }
		}

		[Size(SizeAttribute.Unlimited)]
		public string PassportPhotosDefault
		{
			get { return GetPropertyValue<string>("PassportPhotosDefault"); }
			set { SetPropertyValue<string>("PassportPhotosDefault", value); }
		}

		public bool PassportPhotosDefaultModified
		{
            get { return GetPropertyValue<bool>("PassportPhotosDefaultModified"); }
            set { SetPropertyValue<bool>("PassportPhotosDefaultModified", value); }
		}

		public PresentationCategory Perfo1FramesPresentationCategory
		{
			get { return GetPropertyValue<PresentationCategory>("Perfo1FramesPresentationCategory"); }
			set { SetPropertyValue<PresentationCategory>("Perfo1FramesPresentationCategory", value); }
		}

		public PresentationCategory Perfo1QuickBookThemePresentationCategory
		{
            get { return GetPropertyValue<PresentationCategory>("Perfo1QuickBookThemePresentationCategory"); }
            set { SetPropertyValue<PresentationCategory>("Perfo1QuickBookThemePresentationCategory", value); }
		}

		public PresentationCategory Perfo2FramesPresentationCategory
		{
			get { return GetPropertyValue<PresentationCategory>("Perfo2FramesPresentationCategory"); }
			set { SetPropertyValue<PresentationCategory>("Perfo2FramesPresentationCategory", value); }
		}

		public PresentationCategory Perfo2QuickBookThemePresentationCategory
		{
            get { return GetPropertyValue<PresentationCategory>("Perfo2QuickBookThemePresentationCategory"); }
            set { SetPropertyValue<PresentationCategory>("Perfo2QuickBookThemePresentationCategory", value); }
		}

		public PresentationCategory Perfo3FramesPresentationCategory
		{
			get { return GetPropertyValue<PresentationCategory>("Perfo3FramesPresentationCategory"); }
			set { SetPropertyValue<PresentationCategory>("Perfo3FramesPresentationCategory", value); }
		}

		public PresentationCategory Perfo3QuickBookThemePresentationCategory
		{
            get { return GetPropertyValue<PresentationCategory>("Perfo3QuickBookThemePresentationCategory"); }
            set { SetPropertyValue<PresentationCategory>("Perfo3QuickBookThemePresentationCategory", value); }
		}

		public int PrepareAllFramesVersion
		{
			get { return GetPropertyValue<int>("PrepareAllFramesVersion"); }
			set { SetPropertyValue<int>("PrepareAllFramesVersion", value); }
		}

		public int PrepareAllIDPhotoCardGraphicsVersion
		{
			get { return GetPropertyValue<int>("PrepareAllIDPhotoCardGraphicsVersion"); }
			set { SetPropertyValue<int>("PrepareAllIDPhotoCardGraphicsVersion", value); }
		}

		public PresentationCategory PrintWithFrameFramesPresentationCategory
		{
			get { return GetPropertyValue<PresentationCategory>("PrintWithFrameFramesPresentationCategory"); }
			set { SetPropertyValue<PresentationCategory>("PrintWithFrameFramesPresentationCategory", value); }
		}

		public ProductPriceVisualizationMode ProductPriceVisualizationMode
		{
			get { return GetPropertyValue<ProductPriceVisualizationMode>("ProductPriceVisualizationMode"); }
			set { SetPropertyValue<ProductPriceVisualizationMode>("ProductPriceVisualizationMode", value); }
		}

		/// <summary>
		/// Encrypted XML blob read by GetProtectedData and written by SetProtectedData; the
		/// SumUpPasswordProtected and UKePassportLicenseCodeProtected properties keep their values
		/// as attributes named SumUpPassword and UKePassportLicenseCode inside it.
		/// </summary>
		[Size(SizeAttribute.Unlimited)]
		public string ProtectedData
		{
			get { return GetPropertyValue<string>("ProtectedData"); }
			set { SetPropertyValue<string>("ProtectedData", value); }
		}

		public bool RequiresManualConfirmationBeforeOrderTransfer
		{
            get { return GetPropertyValue<bool>("RequiresManualConfirmationBeforeOrderTransfer"); }
            set { SetPropertyValue<bool>("RequiresManualConfirmationBeforeOrderTransfer", value); }
		}

		public PresentationCategory RetroPrintThemePresentationCategory
		{
			get { return GetPropertyValue<PresentationCategory>("RetroPrintThemePresentationCategory"); }
			set { SetPropertyValue<PresentationCategory>("RetroPrintThemePresentationCategory", value); }
		}

		public int SchemaVersion
		{
			get { return GetPropertyValue<int>("SchemaVersion"); }
			set { SetPropertyValue<int>("SchemaVersion", value); }
		}

		public bool SendBioPassportPhotosViaEmailEnabled
		{
			get { return GetPropertyValue<bool>("SendBioPassportPhotosViaEmailEnabled"); }
			set { SetPropertyValue<bool>("SendBioPassportPhotosViaEmailEnabled", value); }
		}

		public decimal SendBioPassportPhotosViaEmailPrice
		{
			get { return GetPropertyValue<decimal>("SendBioPassportPhotosViaEmailPrice"); }
			set { SetPropertyValue<decimal>("SendBioPassportPhotosViaEmailPrice", value); }
		}

		public bool SendPassportPhotosViaEmailEnabled
		{
			get { return GetPropertyValue<bool>("SendPassportPhotosViaEmailEnabled"); }
			set { SetPropertyValue<bool>("SendPassportPhotosViaEmailEnabled", value); }
		}

		public decimal SendPassportPhotosViaEmailPrice
		{
			get { return GetPropertyValue<decimal>("SendPassportPhotosViaEmailPrice"); }
			set { SetPropertyValue<decimal>("SendPassportPhotosViaEmailPrice", value); }
		}

		public DigitalSignageSequence ServerDigitalSignageSequence
		{
			get { return GetPropertyValue<DigitalSignageSequence>("ServerDigitalSignageSequence"); }
			set { SetPropertyValue<DigitalSignageSequence>("ServerDigitalSignageSequence", value); }
		}

		/// <summary>
		/// Compared with LastSettingsVersion by Upgrade. AfterConstruction does not set it, so a
		/// new record holds 0 and its first Upgrade call runs every version-gated step, including
		/// the older passport-product step.
		/// </summary>
		public int SettingsVersion
		{
			get { return GetPropertyValue<int>("SettingsVersion"); }
			set { SetPropertyValue<int>("SettingsVersion", value); }
		}

		public string ShopAddressLine1
		{
			get { return GetPropertyValue<string>("ShopAddressLine1"); }
			set { SetPropertyValue<string>("ShopAddressLine1", value); }
		}

		public string ShopAddressLine2
		{
			get { return GetPropertyValue<string>("ShopAddressLine2"); }
			set { SetPropertyValue<string>("ShopAddressLine2", value); }
		}

		public string ShopEmail
		{
			get { return GetPropertyValue<string>("ShopEmail"); }
			set { SetPropertyValue<string>("ShopEmail", value); }
		}

		[Exportable(FileInFolder = "Resources")]
		public string ShopLogo
		{
            get { return GetPropertyValue<string>("ShopLogo"); }
            set { SetPropertyValue<string>("ShopLogo", value); }
		}

		public string ShopName
		{
			get { return GetPropertyValue<string>("ShopName"); }
			set { SetPropertyValue<string>("ShopName", value); }
		}

		public string ShopPhone
		{
			get { return GetPropertyValue<string>("ShopPhone"); }
			set { SetPropertyValue<string>("ShopPhone", value); }
		}

		public PresentationCategory SingleSidePhotoCardThemePresentationCategory
		{
			get { return GetPropertyValue<PresentationCategory>("SingleSidePhotoCardThemePresentationCategory"); }
			set { SetPropertyValue<PresentationCategory>("SingleSidePhotoCardThemePresentationCategory", value); }
		}

		public string SumUpClientId
		{
            get { return Decrypt(GetPropertyValue<string>("SumUpClientId")); }
			set { SetPropertyValue<string>("SumUpClientId", Encrypt(value)); }
		}

		public string SumUpClientSecret
		{
            get { return Decrypt(GetPropertyValue<string>("SumUpClientSecret")); }
			set { SetPropertyValue<string>("SumUpClientSecret", Encrypt(value)); }
		}

		public string SumUpPassword
		{
            get { return Decrypt(GetPropertyValue<string>("SumUpPassword")); }
			set { SetPropertyValue<string>("SumUpPassword", Encrypt(value)); }
		}

		/// <summary>
		/// Prefers the SumUpPassword entry stored in ProtectedData; while ProtectedData is empty,
		/// the getter returns the older encrypted SumUpPassword column instead. If decrypting or
		/// parsing ProtectedData fails, the getter returns an empty string.
		/// </summary>
		[NonPersistent]
		public string SumUpPasswordProtected
		{
			// The decrypted column value is passed as defaultValue, which is what makes the column
			// the fallback while ProtectedData holds nothing.
			get { return GetProtectedData("SumUpPassword", SumUpPassword); }
			set 
			{
				SetProtectedData("SumUpPassword", value);
				// Runs after SetProtectedData so the value is kept in one place; Encrypt turns the
				// empty string into an empty column value, and from then on the getter no longer
				// has a column value to fall back on.
				SumUpPassword = string.Empty;
			}
		}

		public string SumUpUsername
		{
            get { return Decrypt(GetPropertyValue<string>("SumUpUsername")); }
			set { SetPropertyValue<string>("SumUpUsername", Encrypt(value)); }
		}

		public PresentationCategory SystemBackgroundPresentationCategory
		{
            get { return GetPropertyValue<PresentationCategory>("SystemBackgroundPresentationCategory"); }
            set { SetPropertyValue<PresentationCategory>("SystemBackgroundPresentationCategory", value); }
		}
		/// <summary>
		/// Primary key that XPO does not generate (Key(false)); GetSettings looks up and assigns
		/// the value 1, so the configuration lives in a single row with that key.
		/// </summary>
		[Key( false )]
		public int SystemId
		{
			get { return GetPropertyValue<int>("SystemId"); }
			set { SetPropertyValue<int>("SystemId", value); }
		}

		public Product TicketProduct
		{
			get { return GetPropertyValue<Product>("TicketProduct"); }
			set { SetPropertyValue<Product>("TicketProduct", value); }
		}

		public bool UKePassportEnabled
		{
			get { return GetPropertyValue<bool>("UKePassportEnabled"); }
			set { SetPropertyValue<bool>("UKePassportEnabled", value); }
		}

		public string UKePassportLicenseCode
		{
			get { return Decrypt(GetPropertyValue<string>("UKePassportLicenseCode")); }
			set { SetPropertyValue<string>("UKePassportLicenseCode", Encrypt(value)); }
		}

		/// <summary>
		/// Same scheme as SumUpPasswordProtected, applied to the UKePassportLicenseCode entry in
		/// ProtectedData and to the older UKePassportLicenseCode column.
		/// </summary>
		[NonPersistent]
		public string UKePassportLicenseCodeProtected
		{
			// Falls back to the decrypted UKePassportLicenseCode column while ProtectedData is
			// empty.
			get { return GetProtectedData("UKePassportLicenseCode", UKePassportLicenseCode); }
			set
			{
				SetProtectedData("UKePassportLicenseCode", value);
				// Blanks the older column after the protected copy is stored, so the value is no
				// longer kept in two places.
				UKePassportLicenseCode = string.Empty;
			}
		}

		public decimal UKePassportPrice
		{
			get { return GetPropertyValue<decimal>("UKePassportPrice"); }
			set { SetPropertyValue<decimal>("UKePassportPrice", value); }
		}

		public string UKePassportTemplate
		{
			get { return GetPropertyValue<string>("UKePassportTemplate"); }
			set { SetPropertyValue<string>("UKePassportTemplate", value); }
		}

		public PresentationCategory UncategorizedFrameFramesPresentationCategory
		{
            get { return GetPropertyValue<PresentationCategory>("UncategorizedFrameFramesPresentationCategory"); }
            set { SetPropertyValue<PresentationCategory>("UncategorizedFrameFramesPresentationCategory", value); }
		}

        public bool UsePreparedFileInIndexPrintOfEventPhotos
		{
			get { return GetPropertyValue<bool>("UsePreparedFileInIndexPrintOfEventPhotos"); }
			set { SetPropertyValue<bool>("UsePreparedFileInIndexPrintOfEventPhotos", value); }
		}
		
		public decimal VatRate
		{
			get { return GetPropertyValue<decimal>("VatRate"); }
			set { SetPropertyValue<decimal>("VatRate", value); }
		}
		#endregion

		#region PUBLIC METHODS
		/// <summary>
		/// Returns the settings row with key 1 from the session, or a new in-memory instance with
		/// SystemId 1 when none exists, in which case AfterConstruction has already applied the
		/// defaults. Each session yields its own instance, so edits must be saved through the
		/// session that produced the object.
		/// </summary>
		public static Settings GetSettings( Session session = null )
		{
			if( session == null )
			{
				// Parameterless Session uses XPO's default data layer; the caller receives this
				// session only through the returned object's Session property and must commit
				// through it to save changes.
				session = new Session();
			}

			// GetObjectByKey returns null when no row has key 1, which selects the creation branch
			// below.
			Settings settings = session.GetObjectByKey<Settings>( 1 );
            
			// The new object is not saved here; until its session commits, a later call with
			// another session still finds no row and builds another instance.
			return settings != null ? settings : new Settings( session ) { SystemId = 1 };
		}
		#endregion

		#region INHERITED METHODS
		/// <summary>
		/// Seeds a new record: ANTSService becomes Undefined, order cleanup gets the default day
		/// count, the other-orders cleanup gets 14 days, auto-upload gets the default minutes and
		/// photo acquisition cleanup gets 0. Loaded records never pass through here.
		/// </summary>
		public override void AfterConstruction()
		{
			base.AfterConstruction();
			ANTSService = ANTSService.Undefined;
			NumberOfDaysBeforeOrdersElimination = DefaultNumberOfDaysBeforeOrdersElimination;
			NumberOfDaysBeforeSolnovexOrdersElimination = 14;
			NumberOfMinutsBeforeOrdersAutoUpload = DefaultNumberOfMinutsBeforeOrdersAutoUpload;
			NumberOfDaysBeforePhotoAcquisitionsElimination = 0;
		}

		/// <summary>
		/// Fills each reference that is still null by calling its factory and keeps every existing
		/// one, so calling it again creates only what is missing. Order matters:
		/// EventPresentationCategory must be set before CurrentEvent, the three Perfo quick-book
		/// categories before their graphics subcategories are requested, and
		/// SystemBackgroundPresentationCategory before its initialization. New objects live in this
		/// Session and are stored only when it commits.
		/// </summary>
		public void CreateSystemObjects()
		{
			DefaultPriceList = CreateOrGetSystemObject( DefaultPriceList, CreateDefaultPriceList );
			DefaultProductPresentationCategory = CreateOrGetSystemObject( DefaultProductPresentationCategory, CreateDefaultProductPresentationCategory );
			MuseumModeDefaultPresentationCategory = CreateOrGetSystemObject( MuseumModeDefaultPresentationCategory, () => CreatePresentationCategory() );
			EventPresentationCategory = CreateOrGetSystemObject( EventPresentationCategory, CreateEventPresentationCategory );
			// Needs EventPresentationCategory from the previous step, because CreateCurrentEvent
			// reads its next child position and adds the new event to its children.
			CurrentEvent = CreateOrGetSystemObject( CurrentEvent, CreateCurrentEvent );
			DefaultDigitalSignageSequence = CreateOrGetSystemObject(DefaultDigitalSignageSequence, () => new DigitalSignageSequence(Session));
			ServerDigitalSignageSequence = CreateOrGetSystemObject(ServerDigitalSignageSequence, () => new DigitalSignageSequence(Session));
			MuseumModeDefaultDigitalSignageSequence = CreateOrGetSystemObject(MuseumModeDefaultDigitalSignageSequence, () => new DigitalSignageSequence(Session));
			// The factory here asks EventPhotoSearchSchema for its default slideshow schema in
			// this Session instead of building a new object inline.
			DefaultSlideshowPhotoSearchSchema = CreateOrGetSystemObject( DefaultSlideshowPhotoSearchSchema, () => EventPhotoSearchSchema.GetDefaultSlideshowSchema( Session ) );
			EventCalmeLiondexPrintProduct = CreateOrGetSystemObject( EventCalmeLiondexPrintProduct, () => CreateEventPhotosIndexPrintProduct() );
			EventContactSheetProduct = CreateOrGetSystemObject( EventContactSheetProduct, () => CreateEventContactSheetProduct() );
			GeneralPrintProduct = CreateOrGetSystemObject( GeneralPrintProduct, () => CreateGeneralPrintProduct() );
			IndexPrintProduct = CreateOrGetSystemObject( IndexPrintProduct, () => CreateIndexPrintProduct() );
			TicketProduct = CreateOrGetSystemObject( TicketProduct, () => CreateTicketProduct() );
			DefaultQuickBookThemePresentationCategory = CreateOrGetSystemObject( DefaultQuickBookThemePresentationCategory, () => CreatePresentationCategory() );
			Perfo1QuickBookThemePresentationCategory = CreateOrGetSystemObject( Perfo1QuickBookThemePresentationCategory, () => CreatePresentationCategory() );
			Perfo2QuickBookThemePresentationCategory = CreateOrGetSystemObject( Perfo2QuickBookThemePresentationCategory, () => CreatePresentationCategory() );
			Perfo3QuickBookThemePresentationCategory = CreateOrGetSystemObject( Perfo3QuickBookThemePresentationCategory, () => CreatePresentationCategory() );
			DefaultBackgroundPresentationCategory = CreateOrGetSystemObject( DefaultBackgroundPresentationCategory, () => CreatePresentationCategory() );
			SystemBackgroundPresentationCategory = CreateOrGetSystemObject( SystemBackgroundPresentationCategory, () => CreatePresentationCategory() );
			DefaultCoverBackgroundPresentationCategory = CreateOrGetSystemObject( DefaultCoverBackgroundPresentationCategory, () => CreatePresentationCategory() );
			DefaultKioskServiceTypePresentationCategory = CreateOrGetSystemObject( DefaultKioskServiceTypePresentationCategory, () => CreatePresentationCategory() );
			DefaultProductFramePresentationCategory = CreateOrGetSystemObject( DefaultProductFramePresentationCategory, () => CreatePresentationCategory() );
			PrintWithFrameFramesPresentationCategory = CreateOrGetSystemObject( PrintWithFrameFramesPresentationCategory, () => CreatePresentationCategory() );
			UncategorizedFrameFramesPresentationCategory = CreateOrGetSystemObject( UncategorizedFrameFramesPresentationCategory, () => CreatePresentationCategory() );
			AutoOutputProfile = CreateOrGetSystemObject(AutoOutputProfile, () => new AutoOutputProfile(Session));
			DefaultHomeShippingMethodPresentationCategory = CreateOrGetSystemObject( DefaultHomeShippingMethodPresentationCategory, () => CreatePresentationCategory() );
			DefaultIDPhotoCardGraphicsPresentationCategory = CreateOrGetSystemObject( DefaultIDPhotoCardGraphicsPresentationCategory, () => CreatePresentationCategory() );
			DefaultIDPhotoCardFramesPresentationCategory = CreateOrGetSystemObject( DefaultIDPhotoCardFramesPresentationCategory, () => CreatePresentationCategory() );
			// Relies on the three Perfo quick-book categories assigned above being non-null; these
			// calls run on every invocation, whether or not the categories were just created.
			Perfo1QuickBookThemePresentationCategory.GetOrCreateIDPhotoCardGraphicsCategory();
			Perfo2QuickBookThemePresentationCategory.GetOrCreateIDPhotoCardGraphicsCategory();
			Perfo3QuickBookThemePresentationCategory.GetOrCreateIDPhotoCardGraphicsCategory();
			Perfo1FramesPresentationCategory = CreateOrGetSystemObject( Perfo1FramesPresentationCategory, () => CreatePresentationCategory() );
			Perfo2FramesPresentationCategory = CreateOrGetSystemObject( Perfo2FramesPresentationCategory, () => CreatePresentationCategory() );
			Perfo3FramesPresentationCategory = CreateOrGetSystemObject( Perfo3FramesPresentationCategory, () => CreatePresentationCategory() );
			SingleSidePhotoCardThemePresentationCategory = CreateOrGetSystemObject( SingleSidePhotoCardThemePresentationCategory, () => CreatePresentationCategory() );
			RetroPrintThemePresentationCategory = CreateOrGetSystemObject(RetroPrintThemePresentationCategory, () => CreatePresentationCategory());
			// Must come after SystemBackgroundPresentationCategory is assigned above, since the
			// initializer dereferences that category directly.
			InitializeSystemBackgroundPresentationCategory();
		}

		/// <summary>
		/// Number of index pages needed for a photo count, rounded up, with capacity IndexPrintRows
		/// times IndexPrintColumns. Example: 4 rows and 5 columns give 20 per page; 45 photos gives
		/// 45/20 = 2 with remainder 5, so 3 pages; 40 photos gives exactly 2; 0 photos gives 0. A
		/// zero row or column count makes the integer division throw DivideByZeroException.
		/// </summary>
		public int GetNoOfIndexPrints( int photos )
		{
			int indexprintSinglePageCapacity = IndexPrintRows*IndexPrintColumns;
			var result = photos/indexprintSinglePageCapacity;
			
			// Leftover photos need one more, partly filled page. With a negative count the
			// remainder is zero or negative, so no page is added and the truncated quotient is
			// returned.
			if( photos%indexprintSinglePageCapacity > 0 )
			{
				result++;
			}

			return result;
		}

		/// <summary>
		/// Maps a perforated paper type to its quick-book theme category; any other media type
		/// returns null, so callers must handle a null result.
		/// </summary>
		public PresentationCategory GetPerforatedQuickBookThemePresentationCategory(PaperMediaType paperMediaType)
		{
			switch (paperMediaType)
			{
				case PaperMediaType.Perfo1:
					return Perfo1QuickBookThemePresentationCategory;

				case PaperMediaType.Perfo2:
					return Perfo2QuickBookThemePresentationCategory;

				case PaperMediaType.Perfo3:
					return Perfo3QuickBookThemePresentationCategory;

				default:
					return null;
			}
		}

		/// <summary>
		/// Each attribute whose name matches a public property with getter and setter, of type
		/// string or any value type, is parsed from invariant text and assigned through the setter,
		/// so credentials get encrypted and blob-backed properties update their blob. Matching is
		/// exact and case-sensitive; unknown attributes and reference-typed properties are skipped.
		/// Any matching property is written, not only Exportable ones, so attributes named SystemId
		/// or SettingsVersion are applied too. A value that fails to parse throws, leaving earlier
		/// attributes already assigned.
		/// </summary>
		public void ReadFromXElement( XElement element )
		{
			Type type = GetType();

			// itero sull'elemento xml popolando le varie proprietà
			foreach( XAttribute attribute in element.Attributes() )
			{
				// GetProperty with only a name searches public properties; a miss returns null and
				// the attribute is ignored.
				PropertyInfo property = type.GetProperty( attribute.Name.ToString() );

				if( property != null && property.CanRead && property.CanWrite)
				{
					// Enums, numbers, decimals and bools qualify as value types; Event,
					// PresentationCategory and product references do not.
					if( property.PropertyType == typeof(string) || property.PropertyType.IsValueType )
					{
						TypeConverter converter = TypeDescriptor.GetConverter( property.PropertyType );
						// Parsing uses the invariant culture, so a decimal arrives as 12.5
						// whatever the machine locale; this mirrors ConvertToInvariantString in
						// WriteToXElement, which is what lets exported values round-trip.
						property.SetValue( this, converter.ConvertFromInvariantString( attribute.Value ), null );
					}
				}
			}
		}

		/// <summary>
		/// Runs the one-time adjustments only while the stored SettingsVersion is below
		/// LastSettingsVersion, then stamps the current version so later calls do nothing. The
		/// AlviVik branch takes precedence over the IxvonoPrintToolFamilyProduct branch when both
		/// options are set.
		/// </summary>
		public void Upgrade(SettingsUpgradeOptions options)
		{
			if (SettingsVersion < LastSettingsVersion)
			{
				// Chooses between the two product-specific default sets; when neither option is
				// set, only the older version step and the version stamp run.
				if (options.IsAlviVik)
				{
					NumberOfDaysBeforeOrdersElimination = 1;
					ArchivePassportPhotosOnUsbEnabled = false;
					ArchiveBioPassportPhotosOnUsbEnabled = false;
				}
                else if (options.IsIxvonoPrintToolFamilyProduct)
                {
                    NumberOfDaysBeforeOrdersElimination = DefaultNumberOfDaysBeforeOrdersElimination;
                    NumberOfDaysBeforeSolnovexOrdersElimination = 14;
                }
				// Nested check on an older stored version: only records below 190809 also get
				// validation reports switched on for passport photo products.
				if (SettingsVersion < 190809)
				{
					// Loads every Product in this Session and filters by type in memory; the flags
					// are changed on the loaded objects and reach the database only when the
					// Session commits.
					XPCollection<Product> products = new XPCollection<Product>(Session);
					foreach (var p in products.OfType<PassportPhotoProduct>())
					{
						p.DisplayValidationReport = true;
					}

					foreach (var p in products.OfType<InternationalPassportPhotoProduct>())
					{
						p.DisplayValidationReport = true;
					}
				}

				// Written last, so an exception in the steps above leaves the version unchanged
				// and the whole block runs again on the next call.
				SettingsVersion = LastSettingsVersion;
			}
		}

		/// <summary>
		/// Writes each readable and writable property marked Exportable, of type string or a value
		/// type, as an attribute named after the property in invariant text, overwriting any
		/// existing attribute of that name. Reference-typed properties are skipped even when
		/// marked. When the attribute names a FileInFolder, a non-empty value is taken as a file
		/// name in that folder of the current repository and added to filesToCopy; for example
		/// ShopLogo set to logo.png adds the Resources/logo.png file.
		/// </summary>
		public void WriteToXElement(XElement element, ICollection<ExportDataJobFileInfo> filesToCopy)
		{
			Type type = GetType();

			// itero sulle varie proprietà scrivendo gli attributi corrispondenti
			foreach (PropertyInfo property in type.GetProperties())
			{
				if (property.CanRead && property.CanWrite)
				{
					// Inherited attributes are included because the inherit flag is true, and only
					// the first ExportableAttribute found is used.
					ExportableAttribute exportableAtt = property.GetCustomAttributes(typeof(ExportableAttribute), true).FirstOrDefault() as ExportableAttribute;
					if (exportableAtt != null )
					{
						if (property.PropertyType == typeof(string) || property.PropertyType.IsValueType)
						{
							TypeConverter converter = TypeDescriptor.GetConverter(property.PropertyType);
							var value = converter.ConvertToInvariantString(property.GetValue(this, null));
							element.SetAttributeValue(property.Name, value);

							// Both checks are needed: only FileInFolder properties carry files,
							// and an empty value names no file, so nothing is queued for an unset
							// logo or advertising image.
							if (!string.IsNullOrEmpty(exportableAtt.FileInFolder) && !string.IsNullOrEmpty(value))
							{
								// Resolved against DiLandRepository.Current, so a current
								// repository must be set whenever a FileInFolder property has a
								// value during export.
								var file = DiLandRepository.Current.Directory.GetChildDirectory(exportableAtt.FileInFolder).GetChildFile(value);
								var info = new ExportDataJobFileInfo(file.FullName);
								filesToCopy.Add(info);
							}
						}
					}
				}
			}
		}
		#endregion

		#region PROTECTED METHODS
		/// <summary>
		/// Clamps the cleanup and upload periods to zero before each save, so a negative value
		/// entered anywhere is never persisted. NumberOfDaysBeforeSolnovexOrdersElimination is not
		/// clamped here.
		/// </summary>
		protected override void OnSaving()
		{
			// Base processing runs first; the clamps below change properties on the object being
			// saved, so the corrected values are the ones written.
			base.OnSaving();

			if( NumberOfDaysBeforeOrdersElimination < 0 )
			{
				NumberOfDaysBeforeOrdersElimination = 0;
			}

			if( NumberOfDaysBeforePhotoAcquisitionsElimination < 0 )
			{
				NumberOfDaysBeforePhotoAcquisitionsElimination = 0;
			}
			
			if( NumberOfMinutsBeforeOrdersAutoUpload < 0 )
			{
				NumberOfMinutsBeforeOrdersAutoUpload = 0;
			}
		}
		#endregion

		#region PRIVATE METHODS
		/// <summary>
		/// Creates the default event named Evento at the next free child position of
		/// EventPresentationCategory and adds it to that category's children; both steps need
		/// EventPresentationCategory to be non-null.
		/// </summary>
		private Event CreateCurrentEvent()
		{
            Event @event = new Event(Session)
            {
                Name = "Evento",
				Position = EventPresentationCategory.GetNextChildPosition()
            };
            EventPresentationCategory.Children.Add( @event );
			
			return @event;
		}

		private PriceList CreateDefaultPriceList()
		{
			return new PriceList( Session ) { Name = "Default" };
		}

		private PresentationCategory CreateDefaultProductPresentationCategory()
		{
			return new PresentationCategory( Session );
		}

		/// <summary>
		/// Builds the contact-sheet system product named Index with empty header and footer texts;
		/// IsSystem marks it as a system product.
		/// </summary>
		private EventContactSheetProduct CreateEventContactSheetProduct()
		{
			EventContactSheetProduct product = new EventContactSheetProduct( Session )
			{
				Name = "Index",
				HeaderText = string.Empty,
				FooterText = string.Empty,
				IsSystem = true
			};

			return product;
		}

		/// <summary>
		/// Builds the event photo index product with the same name, empty texts and system flag as
		/// the contact-sheet product above, but as a ContactSheetPhotoProduct.
		/// </summary>
		private ContactSheetPhotoProduct CreateEventPhotosIndexPrintProduct()
		{
			ContactSheetPhotoProduct product = new ContactSheetPhotoProduct( Session )
			{
				Name = "Index",
				HeaderText = string.Empty,
				FooterText = string.Empty,
				IsSystem = true
			};

			return product;
		}

		private PresentationCategory CreateEventPresentationCategory()
		{
			return new PresentationCategory( Session );
		}

		/// <summary>
		/// System print product named _Print_ used to fill GeneralPrintProduct.
		/// </summary>
		private PrintProduct CreateGeneralPrintProduct()
		{
			PrintProduct product = new PrintProduct( Session )
			{
				Name = "_Print_",
				IsSystem = true
			};

			return product;
		}

		/// <summary>
		/// System print product named S_Texts_IndexPrint used to fill IndexPrintProduct.
		/// </summary>
		private PrintProduct CreateIndexPrintProduct()
		{
			PrintProduct product = new PrintProduct( Session )
			{
				Name = "S_Texts_IndexPrint",
				IsSystem = true
			};

			return product;
		}

		private PriceList CreateInternetPriceList()
		{
			return new PriceList( Session ) { Name = "Internet" };
		}

		/// <summary>
		/// Returns currentValue when it is set, otherwise the factory's result; the factory runs
		/// only for null, so an existing object is never replaced. The result is not checked, so a
		/// factory that returned null would leave the property null.
		/// </summary>
		private T CreateOrGetSystemObject< T >( T currentValue, Func< T > createSystemObject ) where T : DomainObject
		{
			T systemObject = currentValue;
			
			if( currentValue == null )
			{
				systemObject = createSystemObject();
			}

			return systemObject;
		}

		private PresentationCategory CreatePresentationCategory()
		{
			return new PresentationCategory( Session );
		}

		/// <summary>
		/// Declared to return Product but builds a PrintProduct named _Ticket_ flagged as a system
		/// product.
		/// </summary>
		private Product CreateTicketProduct()
		{
			PrintProduct product = new PrintProduct( Session )
			{
				Name = "_Ticket_",
				IsSystem = true
			};

			return product;
		}

		/// <summary>
		/// Null or empty input yields an empty string without calling StringUtils.Decrypt, which is
		/// why every encrypted getter returns an empty string rather than null for an unset value.
		/// </summary>
		private string Decrypt( string str )
		{
			if( StringUtils.IsNullOrEmpty( str ) )
			{
				return string.Empty;
			}

			return StringUtils.Decrypt( str );
		}

		/// <summary>
		/// Null or empty input is stored as an empty string instead of being encrypted, so clearing
		/// a credential leaves an empty column.
		/// </summary>
		private string Encrypt( string str )
		{
			if( StringUtils.IsNullOrEmpty( str ) )
			{
				return string.Empty;
			}

			return StringUtils.Encrypt( str );
		}

		/// <summary>
		/// Three outcomes: an empty blob returns null, a blob without the named attribute returns
		/// an empty string, and any failure while decrypting or parsing is caught and also returns
		/// an empty string.
		/// </summary>
		private string GetANTSFNPv2_DataPropertyValue(string name)
		{
			try
			{
				if (StringUtils.IsNullOrEmpty(ANTSFNPv2_Data))
				{
					return null;
				}

				string data = Decrypt(ANTSFNPv2_Data);
				XElement element = XElement.Parse(data);
				return XLinqUtils.GetAttributeValueOrDefault(element, name, string.Empty);
			}
			catch
			{
				return string.Empty;
			}
		}

		/// <summary>
		/// Same three outcomes as the ANTSFNPv2 reader, applied to ANTSv2_Data: null for an empty
		/// blob, empty string for a missing attribute or for any failure.
		/// </summary>
		private string GetANTSv2_DataPropertyValue(string name)
		{
			try
			{
				if (StringUtils.IsNullOrEmpty(ANTSv2_Data))
				{
					return null;
				}

				string data = Decrypt(ANTSv2_Data);
				XElement element = XElement.Parse(data);
				return XLinqUtils.GetAttributeValueOrDefault(element, name, string.Empty);
			}
			catch
			{
				return string.Empty;
			}
		}

		/// <summary>
		/// Returns defaultValue while ProtectedData is empty; otherwise returns the named attribute
		/// from the decrypted XML, falling back to StringUtils.OrDefault(defaultValue, "") when the
		/// attribute is absent. Any exception during decryption or parsing returns an empty string
		/// instead of defaultValue.
		/// </summary>
		private string GetProtectedData(string name, string defaultValue = null)
		{
			try
			{
				string protectedData = ProtectedData;

				if (StringUtils.IsNullOrEmpty(protectedData))
				{
					return defaultValue;
				}

				string data = Decrypt(protectedData);
				XElement element = XElement.Parse(data);
				return XLinqUtils.GetAttributeValueOrDefault(element, name, StringUtils.OrDefault(defaultValue, ""));
			}
			catch
			{
				return string.Empty;
			}
		}
		
		/// <summary>
		/// When the system background category does not pass IsValidPresentationCategory, nine
		/// color backgrounds are appended to it, each with its own text color. It only adds
		/// children, never removes any, and does nothing for a category that already passes the
		/// check.
		/// </summary>
		private void InitializeSystemBackgroundPresentationCategory()
		{
			PresentationCategory category = SystemBackgroundPresentationCategory;

			if( category.IsValidPresentationCategory() == false )
			{
				category.AddChild( new ProductColorBackground( category.Session ) { Color = "#999999", TextColor = "White" } );
				category.AddChild( new ProductColorBackground( category.Session ) { Color = "#000000", TextColor = "White" } );
				category.AddChild( new ProductColorBackground( category.Session ) { Color = "#3a446e", TextColor = "White" } );
				category.AddChild( new ProductColorBackground( category.Session ) { Color = "#ffffff", TextColor = "#999999" } );
				category.AddChild( new ProductColorBackground( category.Session ) { Color = "#aec04e", TextColor = "White" } );
				category.AddChild( new ProductColorBackground( category.Session ) { Color = "#ccbba2", TextColor = "White" } );
				category.AddChild( new ProductColorBackground( category.Session ) { Color = "#e8418b", TextColor = "White" } );
				category.AddChild( new ProductColorBackground( category.Session ) { Color = "#1ba9c5", TextColor = "White" } );
				category.AddChild( new ProductColorBackground( category.Session ) { Color = "#d82836", TextColor = "White" } );
			}
		}

		/// <summary>
		/// Read-modify-write of the blob: the current content is decrypted and parsed, one
		/// attribute is set, and the whole XML is encrypted back. If the blob is empty or cannot be
		/// decrypted or parsed, the failure is caught and a fresh Data element is used, so the
		/// rewritten blob keeps only the attribute just set.
		/// </summary>
		private void SetANTSFNPv2_DataPropertyValue(string name, string value)
		{
			XElement element = new XElement("Data");

			try
			{
				if (StringUtils.HasContent(ANTSFNPv2_Data))
				{
					string data = Decrypt(ANTSFNPv2_Data);
					element = XElement.Parse(data);
				}
			}
			catch
			{
			}

			// Setting ANTSFNPv2_UserName to abc on an empty blob yields <Data
			// ANTSFNPv2_UserName="abc" /> before encryption; a null value removes the attribute
			// instead.
			element.SetAttributeValue(name, value);
			ANTSFNPv2_Data = Encrypt(element.ToString());
		}

		/// <summary>
		/// Same read-modify-write as the ANTSFNPv2 writer, applied to ANTSv2_Data, including
		/// starting from an empty Data element when the stored blob cannot be read.
		/// </summary>
		private void SetANTSv2_DataPropertyValue(string name, string value)
		{
			XElement element = new XElement("Data");

			try
			{
				if (StringUtils.HasContent(ANTSv2_Data))
				{
					string data = Decrypt(ANTSv2_Data);
					element = XElement.Parse(data);
				}
			}
			catch
			{
			}

			element.SetAttributeValue(name, value);
			ANTSv2_Data = Encrypt(element.ToString());
		}

		/// <summary>
		/// Same pattern on ProtectedData; the Protected setters call it before blanking their older
		/// columns, so a blob that cannot be read is replaced by one holding only the new entry.
		/// </summary>
		private void SetProtectedData(string name, string value)
		{
			XElement element = new XElement("Data");

			try
			{
				string protectedData = ProtectedData;

				if (StringUtils.HasContent(protectedData))
				{
					string data = Decrypt(protectedData);
					element = XElement.Parse(data);
				}
			}
			catch
			{
			}

			element.SetAttributeValue(name, value);
			ProtectedData = Encrypt(element.ToString());
		}
		#endregion
	}
}
