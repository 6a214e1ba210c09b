/*
 * Defines the abstract persistent base for output profiles: an XPO-backed configuration object
 * that holds print settings (resolution, JPEG quality, default image corrections, envelope
 * numbering) and aggregates its channels, upload profiles and volumes. Subclasses answer the
 * abstract questions and override the capability flags and job factories, most of which return a
 * no-op, false or null here. FindBestChannel matches channels and remembers each hit in a static
 * cache shared by every instance. FindNearestChannelOrNull does tolerance-based matching, and
 * OnDeleting uses it to move products onto the automatic profile before the base deletion runs.
 * GetTransferibleOrders supplies the order ids that feed the burn, move and upload jobs, while
 * UploadReceiptsToDraveza pushes pending receipt folders through the FTP upload profiles.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using DevExpress.Xpo;
using ValnoRa.Base;
using ValnoRa.Base.Collections;
using ValnoRa.Base.Imaging;
using ValnoRa.Base.IO;
using ValnoRa.Base.Jobs;
using ValnoRa.Base.Logging;
using ValnoRa.Base.Utils;
using ValnoRa.DiLand.Library.Domain.OutputProfiles.Auto;
using ValnoRa.DiLand.Library.Domain.UploadProfiles;
using ValnoRa.DiLand.Library.Jobs;
using ValnoRa.DiLand.Library.Utils;
using Rebex.IO;
using Rebex.Net;

namespace ValnoRa.DiLand.Library.Domain
{
	/// <summary>
	/// Each persistent property reads and writes through GetPropertyValue and SetPropertyValue,
	/// passing its own property name as the key, so a renamed property needs its key string changed
	/// with it.
	/// </summary>
	[DomainObject("S_Config_OutputProfiles_SingularName", "Name", "Name")]
	public abstract class OutputProfile : DomainObject
	{
		/// <summary>
		/// Static and public, so one value is shared by every profile in the process.
		/// </summary>
		public static bool HasToExportDataForLocalClients = false;
		private readonly Lazy<DirectoryInfoEx> lazyDirectory;

		public abstract bool ApplyWhiteBorders();

		public abstract bool CanEnlarge();

		public abstract bool CanReduce();

		public abstract Type GetOutputProfileChannelType();

		/// <summary>
		/// IsLocalPrinter, SupportsPriority, GetDisplayPriority and OnDeleting all read this
		/// sequence. OnDeleting takes its first element, so a profile whose products get reassigned
		/// on delete must yield at least one type.
		/// </summary>
		public abstract IEnumerable<OutputProfileType> GetOutputProfileTypes();

		public abstract ProcessOrderEnvelopeJob GetProcessJob(object orderEnvelopeKey);

		/// <summary>
		/// Only sets up the lazy directories; nothing touches the repository or disk until
		/// Directory, LocalDirectory or RemoteDirectory is first read.
		/// </summary>
		public OutputProfile(Session session)
			: base(session)
		{
			// GlobalUniqueId is read when Directory is first accessed, not here, so the folder
			// name follows the id the object holds at that moment. Each profile gets its own child
			// of the repository's output profiles directory.
			lazyDirectory = new Lazy<DirectoryInfoEx>(() => DiLandRepository.Current.OutputProfilesDirectory.GetChildDirectory(GlobalUniqueId.ToString()));
			// Both subfolders hang off Directory, so reading LocalDirectory or RemoteDirectory
			// forces Directory to resolve first.
			lazyLocalDirectory = new Lazy<DirectoryInfoEx>(() => Directory.GetChildDirectory("LocalDir"));
			lazyRemoteDirectory = new Lazy<DirectoryInfoEx>(() => Directory.GetChildDirectory("RemoteDir"));
		}

		public virtual bool AlwaysDisplayOrderPrintingView { get { return false; } }

		[Exportable]
		[DomainField("S_Config_OutputProfiles_ApplyColorProfileFix", DomainFieldType.Boolean, ImplementationDate = "2021-10")]
		public bool ApplyColorProfileFix { get { return GetPropertyValue<bool>("ApplyColorProfileFix"); } set { SetPropertyValue("ApplyColorProfileFix", value); } }

		[Association]
		public XPCollection<OrderEnvelope> AssociatedOrderEnvelopes { get { return GetCollection<OrderEnvelope>("AssociatedOrderEnvelopes"); } }

		[Association]
		public XPCollection<PresentationCategory> AssociatedPresentationCategories { get { return GetCollection<PresentationCategory>("AssociatedPresentationCategories"); } }

		[Exportable]
		[DomainField("S_Config_OutputProfiles_AutoProcessOnImport", "S_Config_OutputProfiles_AutoProcessOnImport_Help", DomainFieldType.Boolean)]
		public bool AutoProcessOnImport { get { return GetPropertyValue<bool>("AutoProcessOnImport"); } set { SetPropertyValue("AutoProcessOnImport", value); } }

		[Exportable]
		[DomainField("S_Config_OutputProfiles_BackPrint1", "S_Config_OutputProfiles_BackPrint_Help", DomainFieldType.String)]
		public string BackPrint1 { get { return GetPropertyValue<string>("BackPrint1"); } set { SetPropertyValue("BackPrint1", value); } }

		[Exportable]
		[DomainField("S_Config_OutputProfiles_BackPrint2", "S_Config_OutputProfiles_BackPrint_Help", DomainFieldType.String)]
		public string BackPrint2 { get { return GetPropertyValue<string>("BackPrint2"); } set { SetPropertyValue("BackPrint2", value); } }

		public virtual bool CanBePublished { get { return false; } }

		public virtual bool CanManuallyCreateProducts { get { return true; } }

		public virtual bool CanModifyChannels { get { return true; } }

		public virtual bool CanSuspendProcessingOrderLines { get { return false; } }

		[Association, Aggregated]
		[Exportable(ImportStrategy = CollectionImportStrategy.Merge)]
		public XPCollection<OutputProfileChannel> Channels { get { return GetCollection<OutputProfileChannel>("Channels"); } }

		/// <summary>
		/// Profiles that transfer orders check composition errors before processing unless a
		/// subclass overrides this.
		/// </summary>
		public virtual bool CheckCompositionErrorsBeforeProcess { get { return SupportsOrderTransfer; } }

		[Exportable(FileInFolder = "ColorProfiles")]
		[DomainField("S_Config_OutputProfiles_ColorProfile", DomainFieldType.ColorProfile)]
		public string ColorProfile { get { return GetPropertyValue<string>("ColorProfile"); } set { SetPropertyValue("ColorProfile", value); } }

		/// <summary>
		/// A MaximumPrintsPerPhisicalOrder of zero, which AfterConstruction leaves in place, or any
		/// negative value means every page is composed before processing; a positive cap such as 50
		/// turns this off.
		/// </summary>
		public virtual bool ComposeAllPagesBeforeProcess { get { return MaximumPrintsPerPhisicalOrder <= 0; } }

		public virtual bool ConvertEverythingToJpeg { get { return true; } }

		[Exportable(Overwrite = false)]
		[DomainField("S_Config_OutputProfiles_DefaultAutoColor", DomainFieldType.Boolean)]
		public bool DefaultAutoColor { get { return GetPropertyValue<bool>("DefaultAutoColor"); } set { SetPropertyValue("DefaultAutoColor", value); } }

		[Exportable(Overwrite = false)]
		[DomainField("S_Config_OutputProfiles_DefaultAutoContrast", DomainFieldType.Boolean)]
		public bool DefaultAutoContrast { get { return GetPropertyValue<bool>("DefaultAutoContrast"); } set { SetPropertyValue("DefaultAutoContrast", value); } }

		[Exportable(Overwrite = false)]
		[DomainField("S_Config_OutputProfiles_DefaultAutoLevels", DomainFieldType.Boolean)]
		public bool DefaultAutoLevels { get { return GetPropertyValue<bool>("DefaultAutoLevels"); } set { SetPropertyValue("DefaultAutoLevels", value); } }

		[Exportable(Overwrite = false)]
		[DomainField("S_Config_OutputProfiles_DefaultBlue", DomainFieldType.Integer)]
		public int DefaultBlue { get { return GetPropertyValue<int>("DefaultBlue"); } set { SetPropertyValue("DefaultBlue", value); } }

		[Exportable(Overwrite = false)]
		[DomainField("S_Config_OutputProfiles_DefaultBrightness", DomainFieldType.Integer)]
		public int DefaultBrightness { get { return GetPropertyValue<int>("DefaultBrightness"); } set { SetPropertyValue("DefaultBrightness", value); } }

		[Exportable(Overwrite = false)]
		[DomainField("S_Config_OutputProfiles_DefaultContrast", DomainFieldType.Integer)]
		public int DefaultContrast { get { return GetPropertyValue<int>("DefaultContrast"); } set { SetPropertyValue("DefaultContrast", value); } }

		[Exportable(Overwrite = false)]
		[DomainField("S_Config_OutputProfiles_DefaultGamma", DomainFieldType.Integer)]
		public int DefaultGamma { get { return GetPropertyValue<int>("DefaultGamma"); } set { SetPropertyValue("DefaultGamma", value); } }

		[Exportable(Overwrite = false)]
		[DomainField("S_Config_OutputProfiles_DefaultGreen", DomainFieldType.Integer)]
		public int DefaultGreen { get { return GetPropertyValue<int>("DefaultGreen"); } set { SetPropertyValue("DefaultGreen", value); } }

		[Exportable(Overwrite = false)]
		[DomainField("S_Config_OutputProfiles_DefaultRed", DomainFieldType.Integer)]
		public int DefaultRed { get { return GetPropertyValue<int>("DefaultRed"); } set { SetPropertyValue("DefaultRed", value); } }

		[Exportable(Overwrite = false)]
		[DomainField("S_Config_OutputProfiles_DefaultSaturation", DomainFieldType.Integer)]
		public int DefaultSaturation { get { return GetPropertyValue<int>("DefaultSaturation"); } set { SetPropertyValue("DefaultSaturation", value); } }

		[Exportable(Overwrite = false)]
		[DomainField("S_Config_OutputProfiles_DefaultSharpen", DomainFieldType.Integer)]
		public int DefaultSharpen { get { return GetPropertyValue<int>("DefaultSharpen"); } set { SetPropertyValue("DefaultSharpen", value); } }

		[Exportable]
		public int DefaultValuesVersion { get { return GetPropertyValue<int>("DefaultValuesVersion"); } set { SetPropertyValue("DefaultValuesVersion", value); } }

		public DirectoryInfoEx Directory { get { return lazyDirectory.Value; } }

		[Exportable]
		[DomainField("Dpi X", DomainFieldType.Integer, Mandatory = true)]
		public int DpiX { get { return GetPropertyValue<int>("DpiX"); } set { SetPropertyValue("DpiX", value); } }

		[Exportable]
		[DomainField("Dpi Y", DomainFieldType.Integer, Mandatory = true)]
		public int DpiY { get { return GetPropertyValue<int>("DpiY"); } set { SetPropertyValue("DpiY", value); } }

		[Exportable(Overwrite = false)]
		[DomainField("S_Config_OutputProfiles_Ean", DomainFieldType.String)]
		public string Ean { get { return GetPropertyValue<string>("Ean"); } set { SetPropertyValue("Ean", value); } }

		public virtual bool HasToApplyDefaultImageCommandsOnPage { get { return true; } }


		/// <summary>
		/// Marked NonPersistent; the value lives in the object's custom property storage and reads
		/// as false when never set.
		/// </summary>
		[Exportable]
		[NonPersistent]
		[DomainField("S_Config_OutputProfiles_IncludeTextFileWithOrderDetails", DomainFieldType.Boolean,ImplementationDate="2018-11")]
		public bool IncludeTextFileWithOrderDetails { get { return this.GetCustomPropertyValue<bool>("IncludeTextFileWithOrderDetails",false); } set { this.SetCustomPropertyValue("IncludeTextFileWithOrderDetails", value); } }

		[Exportable]
		[DomainField("S_Config_OutputProfiles_InitialEnvelopeNumber", DomainFieldType.Integer)]
		public int InitialEnvelopeNumber { get { return GetPropertyValue<int>("InitialEnvelopeNumber"); } set { SetPropertyValue("InitialEnvelopeNumber", value); } }

		/// <summary>
		/// Evaluated on every access by calling GetOutputProfileTypes again.
		/// </summary>
		public bool IsLocalPrinter { get { return GetOutputProfileTypes().Contains(OutputProfileType.LocalPrinter); } }
		
		[Exportable]
		[DomainField("S_Config_OutputProfiles_JpegQuality", DomainFieldType.Integer, Mandatory = true)]
		public int JpegQuality { get { return GetPropertyValue<int>("JpegQuality"); } set { SetPropertyValue("JpegQuality", value); } }

		public virtual bool DravezaAlwaysPrintTicketOnChannel { get { return false; } }

		private readonly Lazy<DirectoryInfoEx> lazyLocalDirectory;
		
		public DirectoryInfoEx LocalDirectory { get { return lazyLocalDirectory.Value; } }

		[Exportable]
		[DomainField("S_Config_OutputProfiles_MaximumPrintsPerPhisicalOrder", "S_Config_OutputProfiles_MaximumPrintsPerPhisicalOrder_Help", DomainFieldType.Integer)]
		public int MaximumPrintsPerPhisicalOrder { get { return GetPropertyValue<int>("MaximumPrintsPerPhisicalOrder"); } set { SetPropertyValue("MaximumPrintsPerPhisicalOrder", value); } }

		[Exportable(Overwrite = false)]
		[DomainField("S_Config_OutputProfiles_MessageOnReceipt", DomainFieldType.LongString)]
		public string MessageOnReceipt { get { return GetPropertyValue<string>("MessageOnReceipt"); } set { SetPropertyValue("MessageOnReceipt", value); } }

		[Exportable(Overwrite = false)]
		[DomainField("S_Config_OutputProfiles_MessageOnScreenForOrderProcessed", DomainFieldType.LongString)]
		public string MessageOnScreenForOrderProcessed { get { return GetPropertyValue<string>("MessageOnScreenForOrderProcessed"); } set { SetPropertyValue("MessageOnScreenForOrderProcessed", value); } }

		[Exportable(Comparable = true)]
		[DomainField("S_Config_OutputProfiles_Name", DomainFieldType.String, Mandatory = true)]
		public string Name { get { return GetPropertyValue<string>("Name"); } set { SetPropertyValue("Name", value); } }

		public bool IsSystem { get { return GetPropertyValue<bool>("IsSystem"); } set { SetPropertyValue("IsSystem", value); } }

		[Exportable]
		[DomainField("S_Config_Settings_NumberOfDaysBeforeOrdersElimination", DomainFieldType.Integer, ImplementationDate = "2020-03")]
		public int NumberOfDaysBeforeOrdersElimination { get { return GetPropertyValue<int>("NumberOfDaysBeforeOrdersElimination"); } set { SetPropertyValue("NumberOfDaysBeforeOrdersElimination", value); } }

		public virtual bool PreserveMetadata { get { return true; } }

		public virtual bool PrintConfirmationBarcodeOnReceipt { get { return false; } }

		[Exportable]
		[Size(1000)]
		public string PrinterColorCorrectionFields { get { return GetPropertyValue<string>("PrinterColorCorrectionFields"); } set { SetPropertyValue("PrinterColorCorrectionFields", value); } }

		[Exportable]
		[DomainField("S_Config_OutputProfiles_PrintOrderSeparatorPages", DomainFieldType.Boolean)]
		public bool PrintOrderSeparatorPages { get { return GetPropertyValue<bool>("PrintOrderSeparatorPages"); } set { SetPropertyValue("PrintOrderSeparatorPages", value); } }

		[Exportable]
		[DomainField("S_Config_OutputProfiles_PrintOrderSeparatorPagesMinQuantity", DomainFieldType.Integer)]
		public int PrintOrderSeparatorPagesMinQuantity { get { return GetPropertyValue<int>("PrintOrderSeparatorPagesMinQuantity"); } set { SetPropertyValue("PrintOrderSeparatorPagesMinQuantity", value); } }

		[Exportable]
		public int Priority { get { return GetPropertyValue<int>("Priority"); } set { SetPropertyValue("Priority", value); } }

		public virtual bool ProcessAsPending { get { return false; } }

		[Exportable]
		[DomainField("S_Config_OutputProfiles_ProcessOnKiosk", "S_Config_OutputProfiles_ProcessOnKiosk_Help", DomainFieldType.Boolean)]
		public bool ProcessOnKiosk { get { return GetPropertyValue<bool>("ProcessOnKiosk"); } set { SetPropertyValue("ProcessOnKiosk", value); } }

		public virtual bool ProcessRemotely { get { return false; } }

		private readonly Lazy<DirectoryInfoEx> lazyRemoteDirectory;
		
		public DirectoryInfoEx RemoteDirectory { get { return lazyRemoteDirectory.Value; } }

		[Exportable]
		[DomainField("S_Config_OutputProfiles_RequiredDaysForExpectedDeliveryDate", DomainFieldType.Integer)]
		public int RequiredDaysForExpectedDeliveryDate { get { return GetPropertyValue<int>("RequiredDaysForExpectedDeliveryDate"); } set { SetPropertyValue("RequiredDaysForExpectedDeliveryDate", value); } }

		[DomainField("S_Config_OutputProfiles_RequiresManualConfirmationBeforeOrderProcess", DomainFieldType.Boolean)]
		public bool RequiresManualConfirmationBeforeOrderProcess { get { return GetPropertyValue<bool>("RequiresManualConfirmationBeforeOrderProcess"); } set { SetPropertyValue("RequiresManualConfirmationBeforeOrderProcess", value); } }

		[DomainField("S_Config_OutputProfiles_RequiresManualConfirmationBeforeOrderTransfer", DomainFieldType.Boolean)]
		public bool RequiresManualConfirmationBeforeOrderTransfer { get { return GetPropertyValue<bool>("RequiresManualConfirmationBeforeOrderTransfer"); } set { SetPropertyValue("RequiresManualConfirmationBeforeOrderTransfer", value); } }

		[Exportable]
		[DomainField("S_Config_OutputProfileChannels_SafetyStock", DomainFieldType.Integer)]
		public int SafetyStock { get { return GetPropertyValue<int>("SafetyStock"); } set { SetPropertyValue("SafetyStock", value); } }

		[Exportable(DomainObjectExportationMode = DomainObjectExportationMode.FullObject)]
		public PresentationCategory ShippingMethodPresentationCategory { get { return GetPropertyValue<PresentationCategory>("ShippingMethodPresentationCategory"); } set { SetPropertyValue("ShippingMethodPresentationCategory", value); } }

		public virtual bool Supports3dOrders { get { return false; } }

		public virtual bool SupportsChannelsGeneration { get { return true; } }

		public virtual bool SupportsCmyk { get { return true; } }

		public virtual bool SupportsDeviceBackupOnDisc { get { return false; } }

		public virtual bool SupportsEmailMarketing { get { return false; } }

		public virtual bool SupportsEnvelopeNumbersByOrderAffinity { get { return false; } }

		public virtual bool SupportsNotes { get { return false; } }

		public virtual bool SupportsOrderTransfer { get { return false; } }

		public virtual bool SupportsPrinterColorCorrections { get { return false; } }

		public virtual bool SupportsPrintingProgress { get { return false; } }

		/// <summary>
		/// Follows IsLocalPrinter unless a subclass overrides it.
		/// </summary>
		public virtual bool SupportsPriority { get { return IsLocalPrinter; } }

		public virtual bool SupportsPromotionalCodes { get { return false; } }

		public virtual bool SupportsShippingMethods { get { return false; } }

		/// <summary>
		/// Follows SupportsOrderTransfer, as CheckCompositionErrorsBeforeProcess does, so enabling
		/// transfer in a subclass enables both.
		/// </summary>
		public virtual bool SupportsUploadProfiles { get { return SupportsOrderTransfer; } }

		[Association]
		public XPCollection<TransferOrder> TransferOrders { get { return GetCollection<TransferOrder>("TransferOrders"); } }

		[Association, Aggregated]
        [Exportable(ImportStrategy = CollectionImportStrategy.Initialize)]
		public XPCollection<UploadProfile> UploadProfiles { get { return GetCollection<UploadProfile>("UploadProfiles"); } }

		public virtual bool UploadZippedDirectoryViaFtp { get { return false; } }

		public virtual bool UseEnvelopeNumberAsOrderNumber { get { return false; } }

		[Exportable]
		[DomainField("S_Config_OutputProfile_VerifyRemainingPrints", DomainFieldType.Boolean)]
		public bool VerifyRemainingPrints { get { return GetPropertyValue<bool>("VerifyRemainingPrints"); } set { SetPropertyValue("VerifyRemainingPrints", value); } }

		[Association, Aggregated]
		[Exportable(ImportStrategy = CollectionImportStrategy.Initialize)]
		public XPCollection<OutputProfileVolume> Volumes { get { return GetCollection<OutputProfileVolume>("Volumes"); } }

		public virtual void AddAdditionalPrintersToStats(XElement element) { }

		/// <summary>
		/// XPO calls this only for newly created objects, so loaded profiles keep their stored
		/// values. The defaults set here (254 dpi on both axes, JPEG quality 90) pass every check
		/// in AddValidationErrors except the mandatory Name.
		/// </summary>
		public override void AfterConstruction()
		{
			base.AfterConstruction();

			this.DpiX = 254;
			this.DpiY = 254;
			this.JpegQuality = 90;
			this.RequiresManualConfirmationBeforeOrderProcess = false;
			this.RequiresManualConfirmationBeforeOrderTransfer = false;
		}

        /// <summary>
        /// Deletion is allowed at this level; OnDeleting takes care of the products that default to
        /// this profile's channels.
        /// </summary>
        public override bool CanDelete()
        {
            return true;
        }

		public virtual bool CanExistInTheSameOrderEnvelope(OrderLine orderLine1, OrderLine orderLine2) { return false; }

		public virtual void CreateCacheOfPrinters() { }

		public virtual OutputProfileChannel CreateChannelByName(string name) { return null; }

		public virtual void DeleteCacheOfPrinters() { }

        /// <summary>
        /// Maps the order line's channel to a channel of this profile that matches it within 7 mm
        /// on each of the four size limits and exactly on the 2-inch, ID photo card, media type and
        /// duplex flags, and that offers the line's paper type. A hit is remembered by channel Oid
        /// under this profile's Oid. A null result is not cached, so a miss is searched again on
        /// the next call.
        /// </summary>
        public OutputProfileChannel FindBestChannel(OrderLine orderLineToPrint)
		{
			// The outer key is this profile's Oid, so different profiles share the static
			// dictionary without their entries clashing.
			if (!cacheOfBestChannels.ContainsKey(Oid)) cacheOfBestChannels[Oid] = new Dictionary<int, int>();
			var cacheDictionary = cacheOfBestChannels[Oid];
			
			var channel = orderLineToPrint.OutputProfileChannel;
			if (cacheDictionary.ContainsKey(channel.Oid))
			{
				// Only Oids are cached, so the channel object is loaded by key in the order line's
				// own session.
				return orderLineToPrint.Session.GetObjectByKey<OutputProfileChannel>(cacheDictionary[channel.Oid]);
			}

			// The case-insensitive compare yields zero for a channel whose name equals the
			// source's, so that channel is tried first. OrderBy is stable, so channels with equal
			// keys keep their collection order.
			var channels = new List<OutputProfileChannel>(this.Channels).OrderBy(x => Math.Abs(String.Compare(x.Name, channel.Name, true))).ToList();

			var paperType = orderLineToPrint.PaperType;
			foreach (var other in channels)
			{
				// Each bound must lie within 7 mm inclusive: a source minimum width of 100 mm
				// accepts 93 to 107 mm, so 106 passes and 108 fails.
				if (Math.Abs(other.MinWidthInMm - channel.MinWidthInMm) <= 7.0) {
				    if (Math.Abs(other.MaxWidthInMm - channel.MaxWidthInMm) <= 7.0) {
                        if (Math.Abs(other.MinHeightInMm - channel.MinHeightInMm) <= 7.0) {
                            if (Math.Abs(other.MaxHeightInMm - channel.MaxHeightInMm) <= 7.0) {
                                if (other.Is2Inch == channel.Is2Inch) {
                                    if (other.IsIDPhotoCard == channel.IsIDPhotoCard) {
                                        if (other.PaperMediaType == channel.PaperMediaType) {
                                            if (other.IsDuplex == channel.IsDuplex) {
                                                // The candidate must list the order line's paper
                                                // type; the source channel itself can be the result
                                                // when it passes every test.
                                                if (other.GetPaperTypes().Contains(paperType)) {
					                                    // Only successful matches are cached.
					                                    cacheDictionary[channel.Oid] = other.Oid;
					                                    return other;
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
			}

			return null;
		}

		/// <summary>
		/// Returns the first channel within diffInMm of source, trying the narrowest MinWidthInMm
		/// first, or null when none matches. For a fixed-size source, a channel whose minimum size
		/// is within tolerance of the source minimum size or of its inverted form wins. Otherwise,
		/// and for variable sources, all four min and max limits must be within tolerance.
		/// Comparisons are strict, so with diffInMm 8 a difference of exactly 8 mm fails.
		/// </summary>
		public OutputProfileChannel FindNearestChannelOrNull(OutputProfileChannel source, bool mustBeAvailable, double diffInMm)
		{
			// With mustBeAvailable false every channel qualifies; with true only those whose
			// IsAvailable returns true.
			var otherChannels = new List<OutputProfileChannel>(this.Channels.Where(x => x.IsAvailable() || !mustBeAvailable)).OrderBy(x => x.MinWidthInMm);
			foreach (var channel in otherChannels)
			{
				var size = new System.Windows.Size(source.MinWidthInMm, source.MinHeightInMm);
				var invertedSize = SizeUtils.GetInvertedSize(size);
				// Variable sources skip this size test and rely only on the range comparison
				// below.
				if (!source.IsVariable)
				{
					foreach (var s in new[] { size, invertedSize })
					{
						// Example with diffInMm 8: a source of 100 x 150 mm and a channel minimum
						// of 95 x 155 mm differ by 5 on each axis and match here.
						if (Math.Abs(channel.MinHeightInMm - s.Height) < diffInMm)
							if (Math.Abs(channel.MinWidthInMm - s.Width) < diffInMm)
								return channel;
					}
				}
				// Reached for variable sources, and for fixed sources whose size matched in
				// neither form.
				if (Math.Abs(channel.MinWidthInMm - source.MinWidthInMm) < diffInMm)
					if (Math.Abs(channel.MaxWidthInMm - source.MaxWidthInMm) < diffInMm)
						if (Math.Abs(channel.MinHeightInMm - source.MinHeightInMm) < diffInMm)
							if (Math.Abs(channel.MaxHeightInMm - source.MaxHeightInMm) < diffInMm)
								return channel;
			}

			return null;
		}

		public virtual void FixOrderLinesPriorities(ICollection<OrderLine> lines) { }

		public virtual void FixSomeParameters() { }

		/// <summary>
		/// Calls GenerateChannels with no file first so the channels exist, then asks every
		/// eligible channel to generate its default product. Returns true when at least one
		/// eligible channel had no default products before generation. GenerateDefaultProduct is
		/// still called on channels that already have them.
		/// </summary>
		public bool GenerateAllDefaultProducts()
		{
			var productsHaveBeenGenerated = false;

			GenerateChannels(null);

			foreach (var channel in this.Channels)
			{
				if (channel.CanGenerateProductFromThisChannel())
				{
					if (channel.ProductsWhereThisIsTheDefaultOutputProfileChannel.Count == 0)
					{
						productsHaveBeenGenerated = true;
					}

					channel.GenerateDefaultProduct(true);
				}
			}

			return productsHaveBeenGenerated;
		}

		/// <summary>
		/// Get-or-create by case-insensitive name. An existing channel is returned untouched and
		/// create is not called. Otherwise create receives this profile's session, and the new
		/// channel gets the exact name passed and is added to Channels.
		/// </summary>
		public OutputProfileChannel GenerateChannel(string name, Func<Session, OutputProfileChannel> create)
		{
			var channel = this.GetChannelByName(name);
			if (channel == null)
			{
				channel = create(Session);
				channel.Name = name;
				this.Channels.Add(channel);
			}

			return channel;
		}

		public virtual void GenerateChannels(FileInfoEx file) { }

		public virtual void GeneratePrinterColorCorrections() { }

		public virtual void GeneratePrinterColorCorrections(ICollection<string> fields) { }

		/// <summary>
		/// TimeSpan.Zero takes every transferible order created before now, without the grace
		/// period that GetUploadOrdersJobs can apply.
		/// </summary>
		public virtual Job GetBurnOrdersJob()
		{
			var ids = GetTransferibleOrders(TimeSpan.Zero).Select(x => x.Oid).Cast<object>().ToList();
			return new BurnTransferOrdersJob(ids);
		}

		public OutputProfileChannel GetChannelByName(string name)
		{
			// Case-insensitive exact match; if names repeat, the first in collection order wins,
			// and the result is null when none matches.
			return Channels.FirstOrDefault(x => x.Name.Equals(name, StringComparison.OrdinalIgnoreCase));
		}

		public virtual string GetColorProfile(OrderLine orderLine) { return ColorProfile; }

		public virtual string GetCustomFields() { return String.Empty; }

		/// <summary>
		/// Builds the commands in a fixed order: the three auto flags, each at strength 1.0, then
		/// brightness, contrast, saturation, red, green, blue, gamma and sharpen. A numeric default
		/// of zero adds no command, so a profile with DefaultBrightness 10 and everything else
		/// unset yields a single Brightness command of 10.
		/// </summary>
		public ICollection<ImageCommand> GetDefaultImageCommands()
		{
			var list = new List<ImageCommand>();
			if (DefaultAutoColor) list.Add(new ImageCommand(ImageEffect.AutoColor, 1.0));
			if (DefaultAutoContrast) list.Add(new ImageCommand(ImageEffect.AutoContrast, 1.0));
			if (DefaultAutoLevels) list.Add(new ImageCommand(ImageEffect.AutoLevels, 1.0));
			if (DefaultBrightness != 0) list.Add(new ImageCommand(ImageEffect.Brightness, DefaultBrightness));
			if (DefaultContrast != 0) list.Add(new ImageCommand(ImageEffect.Contrast, DefaultContrast));
			if (DefaultSaturation != 0) list.Add(new ImageCommand(ImageEffect.Saturation, DefaultSaturation));
			if (DefaultRed != 0) list.Add(new ImageCommand(ImageEffect.Red, DefaultRed));
			if (DefaultGreen != 0) list.Add(new ImageCommand(ImageEffect.Green, DefaultGreen));
			if (DefaultBlue != 0) list.Add(new ImageCommand(ImageEffect.Blue, DefaultBlue));
			if (DefaultGamma != 0) list.Add(new ImageCommand(ImageEffect.Gamma, DefaultGamma));
			if (DefaultSharpen != 0) list.Add(new ImageCommand(ImageEffect.Sharpen, DefaultSharpen));
			return list;
		}

		public virtual string GetDefaultImageCommandsFields()
		{
			// Commas separate groups of fields and plus signs join fields within a group.
			// GetFields uses the same layout, and HasMissingInitialConfigurableAndRequiredFields
			// splits on both separators.
			return "ColorProfile,DefaultAutoColor+DefaultAutoContrast+DefaultAutoLevels,DefaultBrightness+DefaultContrast+DefaultSaturation,DefaultRed+DefaultGreen+DefaultBlue,DefaultGamma+DefaultSharpen";
		}

		public virtual string GetDefaultProductLibrary() { return null; }

		public virtual Job GetDeviceBackupOnDiscJob(Order order) { throw new NotSupportedException(); }

		/// <summary>
		/// Ranks local printers 0, minilab profiles 1 and every other profile 2; the local printer
		/// check wins when a profile reports both types.
		/// </summary>
		public int GetDisplayPriority()
		{
			var types = GetOutputProfileTypes();
			if (IsLocalPrinter)
			{
				return 0;
			}
			else if (types.Contains(OutputProfileType.Minilab))
			{
				return 1;
			}

			return 2;
		}

		public virtual Job GetDownloadUpdatesFromServerJob() { return null; }

		/// <summary>
		/// Adds the progressive to InitialEnvelopeNumber and lets FormatEnvelopeNumber render the
		/// sum: an initial number of 1000 and progressive 5 give 1005, which the default override
		/// prints as 1005.
		/// </summary>
		public string GetEnvelopeNumber(int progressive)
		{
			var candidateNumber = InitialEnvelopeNumber + progressive;
			return FormatEnvelopeNumber(candidateNumber);
		}

		public virtual IEnumerable<string> GetErrorMessages() { return new List<string>(); }

		public virtual DateTime GetExpectedDeliveryDate(Order order, IList<OrderLineSummary> lines)
		{
			// A day count of zero or less means no expected date, returned as DateTime.MinValue.
			// With 3 days the result is midnight three days after today.
			if (RequiredDaysForExpectedDeliveryDate > 0)
			{
				return DateTime.Today.AddDays(RequiredDaysForExpectedDeliveryDate);
			}
			return DateTime.MinValue;
		}

		public override string GetFields()
		{
			// Combines the fixed groups with the subclass's custom fields and the studio fields.
			// Because GetStudioFields starts with a comma, the default empty custom fields give
			// Name+InitialEnvelopeNumber,DpiX+DpiY+JpegQuality,Ean,,AutoProcessOnImport*+ProcessOnKiosk,MessageOnScreenForOrderProcessed,MessageOnReceipt,ApplyColorProfileFix.
			return String.Format("{0},{1},{2},{3}{4},{5},{6},{7}", "Name+InitialEnvelopeNumber", "DpiX+DpiY+JpegQuality", "Ean", GetCustomFields(), GetStudioFields(), "MessageOnScreenForOrderProcessed", "MessageOnReceipt", "ApplyColorProfileFix");
		}

		public virtual string GetFileFilterForChannelsGeneration() { return null; }

		public virtual FillImageBehaviour GetFillImageBehaviour()
		{
			return FillImageBehaviour.Crop;
		}

		/// <summary>
		/// An eight-character name starting with a lowercase o loses that letter, so o1234567
		/// uploads as 1234567. Any other name has its extension replaced with .TMP, or .TMP added
		/// if it has none, so ORDER.ZIP and ORDER both become ORDER.TMP.
		/// </summary>
		public virtual string GetFtpTemporaryUploadingName(string name)
		{
			if (name.StartsWith("o") && name.Length == 8)
			{
				return name.Substring(1);
			}
			return Path.ChangeExtension(name, ".TMP");
		}

		public virtual string GetInitialConfigurableAndRequiredFields() { return null; }

		public virtual LocalSynchronizationJob GetLocalSynchronizationJob(bool fullSynchronization, bool throwsExceptions) { return null; }

		public virtual System.Windows.Media.Imaging.BitmapSource GetLogoImage() { return null; }

		public virtual System.Windows.FrameworkElement GetMonitorControl() { return null; }

		/// <summary>
		/// Selects orders the same way as GetBurnOrdersJob. The ids are captured now, so orders
		/// that become transferible later are not in this job.
		/// </summary>
		public virtual Job GetMoveOrdersJob(string destination)
		{
			var ids = GetTransferibleOrders(TimeSpan.Zero).Select(x => x.Oid).Cast<object>().ToList();
			return new MoveOrdersJob(destination, ids);
		}

		public virtual Job GetOrderTransfererJob() { return null; }

		public virtual Dictionary<string, Decimal> GetOutputProfileFixFees()
		{
			return new Dictionary<string, Decimal>();
		}

        public virtual int GetOutputProfileTypePriority()
        {
            return 1;
        }

		public virtual List<string> GetPrinterColorCorrectionFields()
		{
			return new List<string>();
		}

		public virtual PresentationCategory GetProductCategoryForRegenerateProductCategories(Product product, PresentationCategory root) { return null; }

        public virtual ICollection<Job> GetRemoteSynchronizationJobs() { return new List<Job>(); }

		public virtual Uri GetSourceColorContextUri()
		{
			// Builds a file URI from an absolute path to the sRGB profile file in the Windows
			// color directory.
			return new Uri(Path.Combine(Win32Utils.GetColorDirectory(), "sRGB Color Space Profile.icm"));
		}

		public ICollection<Type> GetSupportedUploadProfileTypes()
		{
			// Gathers the types that the AddSupportedUploadProfileType override passes to its
			// callback. The base override passes none, so the result is empty unless a subclass
			// adds some.
			return CollectionUtils.CreateFromAction<Type>(AddSupportedUploadProfileType);
		}

		public ICollection<TransferOrder> GetTransferibleOrders(TimeSpan safeDelay)
		{
			// Keeps only orders in the Transferible status whose age, measured against local
			// DateTime.Now, is strictly greater than safeDelay. With a 5 minute delay, an order
			// created 4 minutes ago is left for a later call. The result is a materialised list.
			return TransferOrders.Where(x => x.Status == TransferOrderStatus.Transferible && (DateTime.Now - x.CreatedOn) > safeDelay).ToList();
		}

		public virtual Job GetUpdateLocalProductsJob() { return null; }

        public virtual Job GetUpdatePricesJob() { return null; }

		public virtual Job GetUpdateProductsJob(bool forceRegeneration) { return null; }

		/// <summary>
		/// Ids are collected once, and the same list goes to every active upload profile in
		/// ascending Priority order, producing one job per profile. With no active profiles the
		/// result is empty.
		/// </summary>
		public virtual ICollection<Job> GetUploadOrdersJobs(TimeSpan safeDelay)
		{
			var jobs = new List<Job>();
            var ids = GetTransferibleOrders(safeDelay).Select(x => x.Oid).Cast<object>().ToList();
			foreach (var uploadProfile in GetUploadProfiles())
			{
				var job = uploadProfile.GetJob(ids);
				jobs.Add(job);
			}
			
			return jobs;
		}

		/// <summary>
		/// Reads each listed property by reflection and reports a missing field when its value is
		/// null or prints as empty. Value types always print something, such as 0 or False, so only
		/// reference-type fields like strings can count as missing. A null or empty field list
		/// means nothing is required.
		/// </summary>
		public virtual bool HasMissingInitialConfigurableAndRequiredFields()
		{
			var fields = GetInitialConfigurableAndRequiredFields();
			if (!String.IsNullOrEmpty(fields))
			{
				var type = this.GetType();
				// Splitting on both separators flattens the grouped field layout into plain
				// property names.
				foreach (var field in fields.Split(',', '+'))
				{
					var property = type.GetProperty(field);
					var value = property.GetValue(this, null);
					if (value == null || String.IsNullOrEmpty(value.ToString()))
					{
						return true;
					}
				}
			}
			return false;
		}

		public bool HasOrdersToTransfer(TimeSpan safeDelay)
		{
			// Builds the full list only to count it.
			return GetTransferibleOrders(safeDelay).Count > 0;
		}

		public virtual void InitializeSpecialPresentationCategory(PresentationCategory category) { }

		/// <summary>
		/// If the base comparison fails and the node has no Name attribute, the node still matches
		/// when its Sys_Type names this object's exact runtime type and the session holds exactly
		/// one profile of that type. With two profiles of the same type the count is 2 and this
		/// fallback never matches.
		/// </summary>
		public override bool IsSameObjectComparedToNode(XElement node)
		{
			var result = base.IsSameObjectComparedToNode(node);
            if (!result && node.Attribute("Name") == null)
			{
                // Sys_Type must be present once this branch is taken; its text is compared with
                // the runtime type's full name.
                var type = node.Attribute("Sys_Type").Value;
			    var outputProfileType = Type.GetType(type);
                if (type.Equals(this.GetType().FullName) && DomainHelper.GetOutputProfiles(Session).Where(x => outputProfileType.FullName.Equals(x.GetType().FullName)).Count() == 1)
				{
					result = true;
				}
			}
			return result;
		}

		public virtual bool IsValidPromotionalCode(string promotionalCode) { return false; }

		public virtual void Process3dOrder(Order order, Product3d product, Product3dMaterial material, Product3dColor color, string directory, string file) { }

		/// <summary>
		/// A day count of zero or less disables purging. With 30, the cutoff is midnight 30 days
		/// before today, and it is passed to DoPurgeOrders, which does nothing at this level.
		/// </summary>
		public void PurgeOrders()
		{
			if (NumberOfDaysBeforeOrdersElimination > 0)
			{
				var olderThan = DateTime.Today.Subtract(TimeSpan.FromDays(NumberOfDaysBeforeOrdersElimination));
				DoPurgeOrders(olderThan);
			}
		}

		public virtual void Refresh() { }

		public virtual IEnumerable<PrinterQueuePrinter> RefreshPrinterQueuePrinterRegistry(PrinterQueuePrinterRegistry registry) { return new List<PrinterQueuePrinter>(); }

		public virtual void SetTransferOrderMode(TransferOrder order, TransferOrderMode mode) { }

		public virtual bool SuspendProcessingOrderLine(OrderLine orderLine) { return false; }

		public virtual bool ThereAreIssuesOnConnectedPrinters() { return false; }

		public virtual bool ThereAreIssuesOnPritingPrinters() { return false; }

		public virtual bool ThereAreLocalUpdates() { return false; }

		public virtual bool ThereArePendingTrasferOrders() { return false; }

		public virtual bool ThereAreUploadProfiles() { return true; }

		public virtual void TransferOrderAgain(TransferOrder order) { }

		public virtual void UpdateOrderProductPrices(Order order, IList<OrderLineSummary> lines) { }
		
		public virtual bool UploadMarketingEndUserDetails(ICollection<MarketingEndUserDetails> items) { return false; }

		public virtual bool UploadReceipts() { return false; }

		public virtual void VerifyAndAddErrors(ICollection<string> errors)
		{
			// Delegates to every channel, and each appends its own messages to the shared list.
			foreach (var channel in Channels) channel.VerifyAndAddErrors(errors);
		}

		public virtual void VerifyConnectivity() { }

		public virtual void VerifyOrderPreProcessParameters(Order order) { }

		public virtual void VerifyRequiredPrints(List<OutputProfileRequiredPrintsItem> order) { }

		public virtual void WakeUpPrinters() { }

		/// <summary>
		/// Collects the objects tied to this profile: the transfer orders that DomainHelper offers
		/// for purging with a one-second delay and that belong to this profile, its associated
		/// envelopes, every order line whose channel belongs to this profile, and every product
		/// whose default channel belongs to it. It scans all orders and all products in the
		/// session, so its cost grows with the whole data set rather than with this profile.
		/// </summary>
		protected override void AddRelatedObjects(ICollection<DomainObject> objects)
		{
			foreach (var transferOrder in DomainHelper.GetTransferOrdersToPurge(Session, TimeSpan.FromSeconds(1.0)))
			{
				if (transferOrder.OutputProfile == this)
				{
					objects.Add(transferOrder);
				}
			}

			objects.AddRange(AssociatedOrderEnvelopes);

			foreach (var order in DomainHelper.GetOrders(Session))
			{
				// Lines without a channel are filtered out before OutputProfile is dereferenced.
				var lines = new List<OrderLine>(order.Lines.Where(x => x.OutputProfileChannel != null && x.OutputProfileChannel.OutputProfile == this));
				objects.AddRange(lines);
			}

			foreach (var product in DomainHelper.GetAllProducts(Session))
			{
				var defaultOutputProfileChannel = product.DefaultOutputProfileChannel;
				if (defaultOutputProfileChannel != null)
				{
					if (defaultOutputProfileChannel.OutputProfile == this)
					{
						objects.Add(product);
					}
				}
			}
		}

		protected virtual void AddSupportedUploadProfileType(Action<Type> add) { }

		/// <summary>
		/// Keeps the base errors first, then adds message keys: Name must be non-empty, both DPI
		/// values must be positive, and JpegQuality must lie between 50 and 100 inclusive, so 49
		/// and 101 fail while 50 and 100 pass.
		/// </summary>
		protected override void AddValidationErrors(Action<string> add)
		{
			base.AddValidationErrors(add);

			if (String.IsNullOrEmpty(Name))
			{
				add("S_Config_OrderableObjects_Errors_NameIsMandatory");
			}
			if (DpiX <= 0)
			{
				add("S_Config_OutputProfiles_Errors_DpiXIsMandatory");
			}
			if (DpiY <= 0)
			{
				add("S_Config_OutputProfiles_Errors_DpiYIsMandatory");
			}
			if (JpegQuality < 50 || JpegQuality > 100)
			{
				add("S_Config_OutputProfiles_Errors_JpegQuality");
			}
		}

		protected virtual void DoPurgeOrders(DateTime olderThan) { }

		protected virtual string FormatEnvelopeNumber(int candidateNumber)
		{
			return Convert.ToString(candidateNumber);
		}

		/// <summary>
		/// Left-pads the result of StringUtils.Right with zeros up to maxDigits, so 42 with four
		/// digits becomes 0042.
		/// </summary>
		protected string FormatEnvelopeNumberByMaxDigits(int candidateNumber, int maxDigits)
		{
			return StringUtils.Right(candidateNumber.ToString(), maxDigits).PadLeft(maxDigits, '0');
		}

		/// <summary>
		/// The leading comma separates these fields from whatever GetCustomFields returned when
		/// GetFields joins the two.
		/// </summary>
		protected string GetStudioFields() { return ",AutoProcessOnImport*+ProcessOnKiosk"; }

        protected ICollection<UploadProfile> GetUploadProfiles()
		{
			// Inactive profiles are excluded and the rest are ordered by ascending Priority. The
			// list is materialised, so callers iterate a fixed snapshot.
			return UploadProfiles.Where(x => x.IsActive).OrderBy(x => x.Priority).ToList();
		}

		/// <summary>
		/// Before the base deletion, moves each product that defaults to one of this profile's
		/// channels onto the automatic output profile from Settings. The product switches to Auto
		/// mode with this profile's first output type. It then gets the nearest automatic channel
		/// within 8 mm, of any availability, or a new automatic channel that copies the old
		/// channel's variability and size limits and is named after this profile and that channel.
		/// </summary>
		protected override void OnDeleting()
		{
			// Both loops walk snapshots because reassigning a product's default channel changes
			// the collections being iterated.
			foreach (var channel in Channels.ToList())
			{
				foreach (var product in channel.ProductsWhereThisIsTheDefaultOutputProfileChannel.ToList())
				{
					product.OutputProfileChannelMode = ProductOutputProfileChannelMode.Auto;
					// First throws when GetOutputProfileTypes yields nothing, so deleting a
					// profile that still has such products requires at least one type.
					product.OutputProfileType = GetOutputProfileTypes().First();
					var myChannel = product.DefaultOutputProfileChannel;
					var autoOutputProfile = Settings.GetSettings(Session).AutoOutputProfile;
					var autoChannel = autoOutputProfile.FindNearestChannelOrNull(myChannel, false, 8.0);
					if (autoChannel == null)
					{
						autoChannel = new AutoOutputProfileChannel(Session);
						// Example: a profile named Lab and a channel named 10x15 give Lab_10x15.
						autoChannel.Name = this.Name + "_" + myChannel.Name;
						autoChannel.IsVariable = myChannel.IsVariable;
						autoChannel.MinWidth = myChannel.MinWidth;
						autoChannel.MaxWidth = myChannel.MaxWidth;
						autoChannel.MinHeight = myChannel.MinHeight;
						autoChannel.MaxHeight = myChannel.MaxHeight;
						autoOutputProfile.Channels.Add(autoChannel);
					}
					product.AutoOutputProfileChannel = autoChannel;
					product.DefaultOutputProfileChannel = autoChannel;
				}
			}

			// Runs last, so by the time the base deletion proceeds no product points at this
			// profile's channels any more.
			base.OnDeleting();
		}

		/// <summary>
		/// Uploads each pending receipt folder named *.COM through the first FTP upload profile
		/// that connects. Each folder goes into a remote directory with a .TMP name, which is
		/// renamed to the real name once every non-system file is put; only then is the local
		/// folder deleted. Returns true when nothing is pending, or after any profile connects,
		/// even if single folders failed and were logged; those folders stay on disk for the next
		/// call. Returns false when no FTP profile connects or none exists.
		/// </summary>
		protected bool UploadReceiptsToDraveza()
		{
			var logger = LogManager.GetLogger("UploadReceiptsToDraveza");
			var pendingDirectories = DiLandRepository.Current.PendingReceiptsToUploadDirectory.GetDirectories("*.COM");
			if (pendingDirectories.Count == 0)
			{
				return true;
			}
			foreach (FtpUploadProfile uploadProfile in this.UploadProfiles.OfType<FtpUploadProfile>())
			{
				try
				{
					using (var ftp = uploadProfile.ConnectToFtp())
					{
						var rootDirectory = ftp.GetCurrentDirectory();
						foreach (var pendingDirectory in pendingDirectories)
						{
							try
							{
								// Each folder starts from the root captured at connection, so a
								// failure partway through inside a .TMP directory does not shift
								// where the next folder is uploaded.
								ftp.ChangeDirectory(rootDirectory);
								logger.Info(pendingDirectory.Name);
								var fileSystemItemCollection = ftp.GetList();
								// Files go under a .TMP name and are renamed afterwards, so the
								// final name appears on the server only after every file is put.
								string tmpName = pendingDirectory.GetNameWithChangedExtension(".TMP");
							    FtpUtils.RequireDirectory(ftp, fileSystemItemCollection, tmpName);
								ftp.ChangeDirectory(tmpName);
								foreach (var file in pendingDirectory.GetFiles("*"))
								{
									if (!file.IsSystem)
									{
										logger.Info(file.Name);
										ftp.PutFile(file.FullName, file.Name);
										logger.Info(file.Name + " DONE");
									}
								}
								ftp.ChangeDirectory("..");
								ftp.Rename(tmpName, pendingDirectory.Name);
								logger.Info(pendingDirectory.Name + " DONE");
								// Local deletion comes after the rename, so an error at any
								// earlier step leaves the folder on disk to be retried.
								pendingDirectory.SafeDelete();
								logger.Info(pendingDirectory.Name + " DELETED");
							}
							catch (Exception ex)
							{
								logger.Error(ex);
							}
						}
						// Returns inside the first profile whose connection succeeds; later
						// profiles are not tried.
						return true;
					}
				}
				catch (Exception ex)
				{
					// A failure to connect or list with this profile is logged, and the next FTP
					// profile is tried.
					LogManager.GetLogger(this).Error(ex);
				}
			}
			return false;
		}

		/// <summary>
		/// Shared by all instances and sessions: it maps a profile Oid to a map from source channel
		/// Oid to matched channel Oid. This class only ever adds entries, so a mapping lasts for
		/// the life of the process.
		/// </summary>
		private static Dictionary<int, Dictionary<int, int>> cacheOfBestChannels = new Dictionary<int, Dictionary<int, int>>();
	}
}
