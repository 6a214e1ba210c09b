/*
 * Defines a stored output profile that sends prints through a printer driver, which it looks up in
 * PrinterDriverRegistry from a stored assembly-qualified type name. Paper and finish options are
 * custom properties with per-option defaults. Formats, printers, error messages, cancellation and
 * required-print checks come from the driver, and some of these calls hold the driver's
 * SyncObject. Channels are built from the driver's formats, and connected printers are cached in a
 * list that Refresh fills under its own lock. Printers whose driver type name contains
 * "KisPrinter" also get FTP upload profiles and email-marketing uploads.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using DevExpress.Xpo;
using ValnoRa.Base;
using ValnoRa.Base.IO;
using ValnoRa.Base.Logging;
using ValnoRa.Base.Utils;
using ValnoRa.DiLand.Interfaces;
using ValnoRa.DiLand.Library.Domain.UploadProfiles;
using Rebex.Net;

namespace ValnoRa.DiLand.Library.Domain.OutputProfiles.PrinterDriver
{
	/// <summary>
	/// XPO stores this class in its parent's table, so its own persisted properties are extra
	/// columns there.
	/// </summary>
	[MapInheritance(MapInheritanceType.ParentTable)]
	public class PrinterDriverOutputProfile : OutputProfile
	{
		/// <summary>
		/// Guards only the printers field, apart from the driver's SyncObject; Refresh takes the
		/// two locks one after the other, never nested.
		/// </summary>
		readonly object printersSyncObject = new object();
		/// <summary>
		/// Stays null until the first Refresh; GetConnectedPrinters fills it on demand.
		/// </summary>
		List<ValnoRa.DiLand.Interfaces.PrinterDriverPrinter> printers;

		public PrinterDriverOutputProfile (Session session)
			: base(session)
		{
		}

		public PrinterDriverOutputProfile (Session session, string name, Type printerDriverType)
			: base(session)
		{
			Name = name;
			// The assembly-qualified name is what GetPrinterDriver resolves later, so it must be
			// set before GenerateChannels runs on the next line.
			PrinterDriverTypeFullName = printerDriverType.AssemblyQualifiedName;

			GenerateChannels(null);
		}

		public bool AcceptFit {
			// True only for the two white-border modes; the default mode, Disabled, gives false.
			get { return (FlexibleProductsMode == FlexibleProductsMode.SingleWhiteBorder) || (FlexibleProductsMode == FlexibleProductsMode.DoubleWhiteBorder); }
		}

		public override bool CanBePublished {
			get { return true; }
		}

		[Exportable]
		[DomainField("S_Config_OutputProfileChannels_CanSplitBetweenPrinters", DomainFieldType.Boolean)]
		public bool CanSplitBetweenPrinters {
			get { return GetPropertyValue<bool>("CanSplitBetweenPrinters"); }
			set { SetPropertyValue<bool>("CanSplitBetweenPrinters", value); }
		}

		public override bool ComposeAllPagesBeforeProcess {
			get { return false; }
		}

		[Exportable]
		[DomainField("S_Config_OutputProfile_DisableICMMethod", DomainFieldType.Boolean)]
		public bool DisableICMMethod {
			get { return GetPropertyValue<bool>("DisableICMMethod"); }
			set { SetPropertyValue<bool>("DisableICMMethod", value); }
		}

		[Exportable]
		[DomainField("S_Config_OutputProfiles_FlexibleProductsMode", DomainFieldType.FlexibleProductsMode)]
		[NonPersistent]
		public FlexibleProductsMode FlexibleProductsMode {
			// Non-persistent options like this one are read and written through the
			// custom-property store, and the second argument is the value returned when nothing
			// has been stored.
			get { return GetCustomPropertyValue<FlexibleProductsMode>("FlexibleProductsMode", FlexibleProductsMode.Disabled); }
			set { SetCustomPropertyValue<FlexibleProductsMode>("FlexibleProductsMode", value); }
		}

		public override bool HasToApplyDefaultImageCommandsOnPage {
			get { return false; }
		}

		[NonPersistent]
		[DomainField("Print finish", DomainFieldType.MitsubishiCPUSBXPMPrintFinish)]
		[Exportable]
		public MitsubishiCPUSBXPMPrintFinish MitsubishiCPUSBXPMPrintFinish {
			get { return GetCustomPropertyValue<MitsubishiCPUSBXPMPrintFinish>("MitsubishiCPUSBXPMPrintFinish", MitsubishiCPUSBXPMPrintFinish.Fine); }
			set { SetCustomPropertyValue<MitsubishiCPUSBXPMPrintFinish>("MitsubishiCPUSBXPMPrintFinish", value); }
		}

		[NonPersistent]
		[Exportable]
		[DomainField("S_Config_OutputProfiles_OutputProfileChannelVerification", DomainFieldType.OutputProfileChannelVerification)]
		public OutputProfileChannelVerification OutputProfileChannelVerification {
			get { return GetCustomPropertyValue<OutputProfileChannelVerification>("OutputProfileChannelVerification", OutputProfileChannelVerification.OnlyAvailableChannels); }
			set { SetCustomPropertyValue<OutputProfileChannelVerification>("OutputProfileChannelVerification", value); }
		}

		[Exportable]
		public string PrinterDriverTypeFullName {
			get { return GetPropertyValue<string>("PrinterDriverTypeFullName"); }
			set { SetPropertyValue<string>("PrinterDriverTypeFullName", value); }
		}

		[NonPersistent]
		[Exportable]
		[DomainField("S_Texts_ArtMatte", DomainFieldType.Boolean)]
		public bool SupportsArtMatte {
			get { return GetCustomPropertyValue<bool>("SupportsArtMatte", true); }
			set { SetCustomPropertyValue<bool>("SupportsArtMatte", value); }
		}

		[NonPersistent]
		[DomainField("S_Texts_CardStock", DomainFieldType.Boolean)]
		[Exportable]
		public bool SupportsCardStock {
			get { return GetCustomPropertyValue<bool>("SupportsCardStock", true); }
			set { SetCustomPropertyValue<bool>("SupportsCardStock", value); }
		}

		public override bool SupportsEmailMarketing {
			// Needs both a Kis driver and at least one upload profile of any kind, though the
			// upload itself uses only the FTP profiles.
			get { return IsKisPrinter && (UploadProfiles.Count > 0); }
		}

		[NonPersistent]
		[Exportable]
		[DomainField("S_Texts_FineArtMatte", DomainFieldType.Boolean)]
		public bool SupportsFineArtMatte {
			get { return GetCustomPropertyValue<bool>("SupportsFineArtMatte", true); }
			set { SetCustomPropertyValue<bool>("SupportsFineArtMatte", value); }
		}

		[NonPersistent]
		[Exportable]
		[DomainField("S_Texts_FineMatte", DomainFieldType.Boolean)]
		public bool SupportsFineMatte {
			get { return GetCustomPropertyValue<bool>("SupportsFineMatte", true); }
			set { SetCustomPropertyValue<bool>("SupportsFineMatte", value); }
		}

		[Exportable]
		[NonPersistent]
		[DomainField("S_Config_OutputProfileChannels_Folder_SupportsGlossy", DomainFieldType.Boolean)]
		public bool SupportsGlossy {
			get { return GetCustomPropertyValue<bool>("SupportsGlossy", true); }
			set { SetCustomPropertyValue<bool>("SupportsGlossy", value); }
		}

		[Exportable]
		[NonPersistent]
		[DomainField("S_Config_OutputProfileChannels_Folder_SupportsLuster", DomainFieldType.Boolean)]
		public bool SupportsLuster {
			get { return GetCustomPropertyValue<bool>("SupportsLuster", true); }
			set { SetCustomPropertyValue<bool>("SupportsLuster", value); }
		}

		[NonPersistent]
		[Exportable]
		[DomainField("S_Config_OutputProfileChannels_Folder_SupportsMatte", DomainFieldType.Boolean)]
		public bool SupportsMatte {
			get { return GetCustomPropertyValue<bool>("SupportsMatte", true); }
			set { SetCustomPropertyValue<bool>("SupportsMatte", value); }
		}
        
		[Exportable]
		[NonPersistent]
		[DomainField("S_Texts_Pearl", DomainFieldType.Boolean)]
		public bool SupportsPearl {
			get { return GetCustomPropertyValue<bool>("SupportsPearl", true); }
			set { SetCustomPropertyValue<bool>("SupportsPearl", value); }
		}

		public override bool SupportsPrinterColorCorrections {
			get { return true; }
		}

		public override bool SupportsPrintingProgress {
			get { return true; }
		}

		[NonPersistent]
		[Exportable]
		[DomainField("S_Texts_ProSGlossy", DomainFieldType.Boolean)]
		public bool SupportsProSGlossy {
			get { return GetCustomPropertyValue<bool>("SupportsProSGlossy", true); }
			set { SetCustomPropertyValue<bool>("SupportsProSGlossy", value); }
		}

		[NonPersistent]
		[Exportable]
		[DomainField("S_Texts_ProSLuster", DomainFieldType.Boolean)]
		public bool SupportsProSLuster {
			get { return GetCustomPropertyValue<bool>("SupportsProSLuster", true); }
			set { SetCustomPropertyValue<bool>("SupportsProSLuster", value); }
		}

		[Exportable]
		[NonPersistent]
		[DomainField("Silk", DomainFieldType.Boolean)]
		public bool SupportsSilk 
        {
			// Unlike the other paper options, which default to true, Silk defaults to false.
			get { return GetCustomPropertyValue<bool>("SupportsSilk", false); }
			set { SetCustomPropertyValue<bool>("SupportsSilk", value); }
		}

		public override bool SupportsUploadProfiles {
			get { return IsKisPrinter; }
		}

		[Exportable]
		[DomainField("S_Config_OutputProfiles_EpsonSureLab_HighQuality", DomainFieldType.Boolean)]
		public bool UseHighQuality {
			get { return GetPropertyValue<bool>("UseHighQuality"); }
			set { SetPropertyValue<bool>("UseHighQuality", value); }
		}

		private bool IsKisPrinter {
			get {
				// Resolves the driver again on every read, and only checks whether the runtime
				// type's full name contains "KisPrinter".
				ValnoRa.DiLand.Interfaces.PrinterDriver printerDriver = GetPrinterDriver();
				if (printerDriver.GetType().FullName.Contains("KisPrinter"))
					return true;
				return false;
			}
		}

		public override void AfterConstruction ()
		{
			base.AfterConstruction();

			// Defaults for a newly created object; loading an existing one through the session
			// constructor does not run them.
			DpiX = 300;
			DpiY = 300;
			CanSplitBetweenPrinters = true;
		}

		public void ApplyKisPrinterDefaultValues ()
		{
			DpiX = 300;
			DpiY = 300;
			JpegQuality = 100;
			foreach (var channel in Channels) {
				channel.DpiX = 0;
				channel.DpiY = 0;
				channel.JpegQuality = 0;
			}
			DefaultSharpen = 5;
		}
        
		public override bool ApplyWhiteBorders ()
		{
			return true;
		}

		public override bool CanEnlarge ()
		{
			return true;
		}

		public override bool CanExistInTheSameOrderEnvelope (OrderLine orderLine1, OrderLine orderLine2)
		{
			ValnoRa.DiLand.Interfaces.PrinterDriver printerDriver = GetPrinterDriver();
			// Both order lines are ignored, so the answer is the same for every pair and depends
			// only on the driver.
			return printerDriver.CanExistInTheSameOrderEnvelope;
		}

		public override bool CanReduce ()
		{
			return true;
		}

		public override void GenerateChannels (FileInfoEx file)
		{
			var printerDriver= GetPrinterDriver();
			ICollection<PrinterDriverFormat> formats;
			// The driver lock is held while formats are read and for the whole channel-generation
			// loop.
			lock (printerDriver.SyncObject) {
				formats = printerDriver.GetFormats();
				// If the driver reports no formats of its own, the formats of every printer it
				// reports are added to the collection instead.
				if (formats.Count == 0) {
					foreach (var printer in printerDriver.GetPrinters()) {
						formats.AddRange(printer.Formats);
					}
				}
				foreach (PrinterDriverFormat format in formats) {
					// Only formats flagged GenerateChannel get a channel, and the format's DPI is
					// copied onto the channel after it is created.
					if (format.GenerateChannel) {
						var channel = GenerateChannel(format.Name, s => new PrinterDriverOutputProfileChannel(s, format));
						channel.DpiX = format.DpiX;
						channel.DpiY = format.DpiY;
					}
				}
			}
		}
        
		public override void GeneratePrinterColorCorrections ()
		{
			// Color corrections are keyed by the profile's runtime type name, the printer Id and
			// the converted paper type.
			string outputProfileType = GetType().Name;
			var printerDriver = GetPrinterDriver();
			var colorCorrections = new XPCollection<PrinterColorCorrection>(Session);
			foreach (var connectedPrinter in printerDriver.GetPrinters()) {
				// Flattens the paper types of every format on the printer; Distinct then keeps one
				// entry per type, so two formats both offering the same paper create or fetch only
				// one correction.
				var printerPaperTypes = from x in connectedPrinter.GetFormats()
					from y in x.PaperTypes
					select y.PaperType.ConvertPrinterDriverPaperTypeToPaperType();
				foreach (var paperType in printerPaperTypes.Distinct()) {
					PrinterColorCorrection colorCorrection = PrinterColorCorrection.GetOrCreateBy(Session, outputProfileType, connectedPrinter.Id,
						paperType, false);
					colorCorrection.Model = connectedPrinter.Model;
				}
			}
		}

		public override string GetColorProfile (OrderLine orderLine)
		{
			// No color profile is given for any order line.
			return null;
		}

		public List<PrinterDriverPrinter> GetConnectedPrinters ()
		{
			// The C# lock is reentrant, so Refresh can take printersSyncObject again inside this
			// block without deadlocking. The shared list itself is returned, not a copy.
			lock (printersSyncObject) {
				if (printers == null)
					Refresh();
				return printers;
			}
		}

		public override string GetCustomFields ()
		{
			ValnoRa.DiLand.Interfaces.PrinterDriver printerDriver = GetPrinterDriver();
			// A fixed list of profile fields, followed by whatever field list the driver returns,
			// with a comma between the two.
			return "PrintOrderSeparatorPages+PrintOrderSeparatorPagesMinQuantity,CanSplitBetweenPrinters,OutputProfileChannelVerification,FlexibleProductsMode," + printerDriver.GetFields();
		}

		public override IEnumerable<string> GetErrorMessages ()
		{
			ValnoRa.DiLand.Interfaces.PrinterDriver printerDriver = GetPrinterDriver();
			return printerDriver.GetErrorMessages();
		}

		public override Type GetOutputProfileChannelType ()
		{
			return typeof(PrinterDriverOutputProfileChannel);
		}

		public override int GetOutputProfileTypePriority ()
		{
			return 0;
		}

		public override IEnumerable<OutputProfileType> GetOutputProfileTypes ()
		{
			yield return OutputProfileType.LocalPrinter;
		}

		public ValnoRa.DiLand.Interfaces.PrinterDriver GetPrinterDriver ()
		{
			Type printerDriverType = Type.GetType(PrinterDriverTypeFullName);
			return PrinterDriverRegistry.GetPrinterDriver(printerDriverType);
		}

		public override ProcessOrderEnvelopeJob GetProcessJob (object orderEnvelopeKey)
		{
			return new PrinterDriverProcessOrderEnvelopeJob(orderEnvelopeKey);
		}

		public override void Refresh ()
		{
			base.Refresh();

			// The driver's printers are read under its lock and copied into the cache afterwards
			// under the profile's own lock.
			var printerDriver = GetPrinterDriver();
			ICollection<ValnoRa.DiLand.Interfaces.PrinterDriverPrinter> fetchedPrinters = null;
			lock (printerDriver.SyncObject) {
				fetchedPrinters = printerDriver.GetPrinters();
			}

			lock (printersSyncObject) {
				// ToList gives the cache its own list, which replaces the old one rather than
				// changing it.
				printers = fetchedPrinters.ToList();
			}
		}

		public override IEnumerable<PrinterQueuePrinter> RefreshPrinterQueuePrinterRegistry (PrinterQueuePrinterRegistry registry)
		{
			ValnoRa.DiLand.Interfaces.PrinterDriver printerDriver = GetPrinterDriver();
			ICollection<ValnoRa.DiLand.Interfaces.PrinterDriverPrinter> allPrinters = null;

			lock (printerDriver.SyncObject) {
				// The printer collection is read under the driver lock, but it is iterated after
				// that lock is released.
				allPrinters = printerDriver.GetPrinters();
			}

			foreach (PrinterDriverPrinter connectedPrinter in allPrinters) {
				var connectedPrinter1 = connectedPrinter;
				// Because the method is an iterator and the yield sits inside this lock, the
				// registry stays locked until the caller asks for the next printer.
				lock (registry) {
					// Existing entries are matched by the same profile instance and the printer's
					// Label, not its Id.
					PrinterQueuePrinter printerQueuePrinter = registry.Items.FirstOrDefault(x =>
						this == x.OutputProfile && x.Label == connectedPrinter1.Label);
					if (printerQueuePrinter == null) {
						Lazy<byte[]> iconContent = printerDriver.GetIcon();
						// A new entry takes this profile's name, priority, DPI and print finish,
						// plus the driver's icon as a lazy value.
						printerQueuePrinter = new PrinterQueuePrinter(
							Name, this, connectedPrinter.Id, connectedPrinter.Name, null, this.Priority, null, iconContent, false, DpiX, DpiY, MitsubishiCPUSBXPMPrintFinish);
						printerQueuePrinter.IgnoreQuantityUnitsSize = printerDriver.IgnoreQuantityUnitsSize;

					} else {
						// An existing entry is brought up to date with the current printer, the
						// profile settings and the driver's file name patterns.
						printerQueuePrinter.Name = connectedPrinter.Name;
						printerQueuePrinter.Label = connectedPrinter.Label;
						printerQueuePrinter.DpiX = DpiX;
						printerQueuePrinter.DpiY = DpiY;
						printerQueuePrinter.Priority = Priority;
						printerQueuePrinter.MitsubishiCPUSBXPMPrintFinish = MitsubishiCPUSBXPMPrintFinish;
						printerQueuePrinter.IgnoreQuantityUnitsSize = printerDriver.IgnoreQuantityUnitsSize;
						printerQueuePrinter.FileNamePattern = printerDriver.FileNamePattern;
						printerQueuePrinter.FileNamePattern_TIFFUncompressed = printerDriver.FileNamePattern_TIFFUncompressed;
						printerQueuePrinter.FileNamePattern_JPEG = printerDriver.FileNamePattern_JPEG;
						printerQueuePrinter.FileNamePattern_TIFFLZW = printerDriver.FileNamePattern_TIFFLZW;
					}
					// Runs for both new and existing entries, so available sizes always follow the
					// printer's current format names.
					printerQueuePrinter.ResetSizes(connectedPrinter.GetFormatNames());
					printerQueuePrinter.PrinterDriverRemote = this.ProcessRemotely;
					yield return printerQueuePrinter;
				}
			}
		}

		public override bool SuspendProcessingOrderLine (OrderLine orderLine)
		{
			ValnoRa.DiLand.Interfaces.PrinterDriver printerDriver = GetPrinterDriver();
			lock (printerDriver.SyncObject) {
				// Loads every PrinterQueueDocument in the order line's session and filters them in
				// memory by reference to the order line.
				XPCollection<PrinterQueueDocument> printerQueueDocuments = new XPCollection<PrinterQueueDocument>(orderLine.Session);
				foreach (var printerQueueDocument in printerQueueDocuments)
				{
					if (printerQueueDocument.OrderLine == orderLine)
					{
						printerQueueDocument.Reload();
						// Each part of the order line that is not yet really printed is cancelled
						// in the driver by the string form of its GlobalUniqueId.
						foreach (var printerDocumentPart in orderLine.PrinterQueueDocuments)
						{
							if (!printerDocumentPart.IsReallyPrinted())
							{
								string globalUniqueId = printerDocumentPart.GlobalUniqueId.ToString();
								printerDriver.Cancel(globalUniqueId);
							}
						}
					}
				}
			}
			// Returns true whatever was found or cancelled.
			return true;
		}

		public override bool UploadMarketingEndUserDetails (ICollection<MarketingEndUserDetails> items)
		{
			// For a non-Kis driver this returns false without touching any upload profile.
			return IsKisPrinter && UploadMarketingEndUserDetailsToKisPrinter(items);
		}

		public override bool UploadReceipts ()
		{
			return UploadReceiptsToDraveza();
		}

		public override void VerifyRequiredPrints (List<OutputProfileRequiredPrintsItem> orderItems)
		{
			// Lines are merged by format, ignoring case, and every merged item uses the Vivid
			// paper type. For example, "10x15" with 3 prints and "10X15" with 2 become one item of
			// 5.
			var printerDriverOrderItems = new List<PrinterDriverRequiredPrintsItem>();
			foreach (var orderItem in orderItems) {
				var channel = (PrinterDriverOutputProfileChannel) orderItem.Channel;
				var jobItem = printerDriverOrderItems.FirstOrDefault(x => string.Equals(x.Format, channel.Format, StringComparison.OrdinalIgnoreCase));
				if (jobItem == null) {
					jobItem = new PrinterDriverRequiredPrintsItem(channel.Format, PrinterDriverPaperType.Vivid);
					printerDriverOrderItems.Add(jobItem);
				}
				jobItem.RequiredPrints += orderItem.RequiredPrints;
			}

			var printerDriver = GetPrinterDriver();
			lock (printerDriver.SyncObject) {
				// After this call, the second pass reads AvailablePrintsForThisLine from the
				// merged items.
				printerDriver.VerifyRequiredPrints(printerDriverOrderItems);
			}
			// Availability is handed out to lines in list order, each taking at most what it
			// needs. For example, with 4 available and lines needing 3 and 2, the first gets 3,
			// leaving 1, and the second gets 1.
			foreach (var orderItem in orderItems) {
				var channel = (PrinterDriverOutputProfileChannel) orderItem.Channel;
				var jobItem = printerDriverOrderItems.FirstOrDefault(x => string.Equals(x.Format, channel.Format, StringComparison.OrdinalIgnoreCase));
				if (jobItem != null) {
					orderItem.AvailablePrintsForThisLine = Math.Min(orderItem.RequiredPrints, jobItem.AvailablePrintsForThisLine);
					jobItem.AvailablePrintsForThisLine -= orderItem.AvailablePrintsForThisLine;
				}
			}
		}

		protected override void AddSupportedUploadProfileType (Action<Type> add)
		{
			base.AddSupportedUploadProfileType(add);

			// FTP is supported on top of whatever upload profile types the base class adds.
			add(typeof(FtpUploadProfile));
		}

		private bool UploadMarketingEndUserDetailsToKisPrinter (ICollection<MarketingEndUserDetails> items)
		{
			// Each email address is written once, even if several records share it.
			List<string> emails = items.Select(x => x.Email).Distinct().ToList();
			// FTP profiles are tried in order, and the first upload that succeeds returns true. A
			// failure is logged and the next profile is tried. If there are no FTP profiles, or
			// all of them fail, the result is false.
			foreach (var uploadProfile in UploadProfiles.OfType<FtpUploadProfile>()) {
				try {
					using (var client = uploadProfile.ConnectToFtp()) {
						// The XML root carries machine and version attributes, with one Email
						// child per distinct address.
						XElement root = new XElement("Emails");
						root.SetAttributeValue("Machine", DomainGlobal.KisMachineName.OrDefault(Environment.MachineName));
						root.SetAttributeValue("LanrenexVersion", new AssemblyInformation(Assembly.GetEntryAssembly()).InformationalVersion);
						foreach (string email in emails)
							root.Add(new XElement("Email", email));
						// A new GUID in each file name keeps uploads from overwriting each other
						// on the server.
						client.PutFile(root.ToStream(), "OStatus_" + Guid.NewGuid().ToString() + ".xml");
						return true;
					}
				} catch (Exception ex) {
					LogManager.GetLogger(this).Error(ex);
				}
			}

			return false;
		}
	}
}
