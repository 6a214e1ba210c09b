/*
 * Represents a stored print channel that belongs to a printer-driver output profile. It keeps a
 * format id with its size and resolution fields, and answers which of the driver's printers can
 * serve that format. Most members cast the owning OutputProfile to PrinterDriverOutputProfile,
 * fetch its driver and test printers by format id, by minimum and maximum width truncated to whole
 * millimetres, by paper type and by the profile's AcceptFit flag. Printer and format lists from
 * the driver are read under the driver's SyncObject lock. When the profile's verification mode is
 * AllSupportedChannels, formats and paper types that printers report as unavailable still count.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using DevExpress.Xpo;

using ValnoRa.DiLand.Interfaces;
using ValnoRa.Base.Utils;

namespace ValnoRa.DiLand.Library.Domain.OutputProfiles.PrinterDriver
{
    /// <summary>
    /// Mapped to its own table under the persistence layer's inheritance mapping, so the columns
    /// added here are kept apart from those of the base channel.
    /// </summary>
    [MapInheritance(MapInheritanceType.OwnTable)]
    public class PrinterDriverOutputProfileChannel : OutputProfileChannel
    {
        /// <summary>
        /// Used when the persistence layer builds an object from a stored row; fields keep their
        /// stored values, because AfterConstruction runs only for new objects.
        /// </summary>
        public PrinterDriverOutputProfileChannel(Session session)
            : base(session)
        {
        }

        /// <summary>
        /// Copies the size from a driver format. When minimum and maximum width are equal, the
        /// format is fixed: only WidthInMm is set and Min/Max keep their defaults. For example,
        /// 152–152 gives a fixed width of 152, while 102–305 keeps the range and marks the channel
        /// variable. Assigning Format also runs its setter, which refreshes from the driver only
        /// when an owning profile is present.
        /// </summary>
        public PrinterDriverOutputProfileChannel(Session session, PrinterDriverFormat format)
            : base(session)
        {
            this.Format = format.Id;
            this.HeightInMm = format.HeightInMm;
            if (format.MinWidthInMm == format.MaxWidthInMm)
            {
                this.IsVariable = false;
                this.WidthInMm = format.MinWidthInMm;
            }
            else
            {
                this.IsVariable = true;
                this.MinWidthInMm = format.MinWidthInMm;
                this.MaxWidthInMm = format.MaxWidthInMm;
            }
        }

        /// <summary>
        /// A value set on the driver wins over the profile's own setting; the profile's value is
        /// used only when the driver leaves it unset.
        /// </summary>
        public bool CanSplitBetweenPrinters
        {
            get
            {
                var outputProfile = (PrinterDriverOutputProfile)OutputProfile;
                var printerDriver = outputProfile.GetPrinterDriver();

                if (printerDriver.SplitBetweenPrinters.HasValue)
                {
                    return printerDriver.SplitBetweenPrinters.Value;
                }
                else
                {
                    return outputProfile.CanSplitBetweenPrinters;
                }
            }
        }

        /// <summary>
        /// Setting the id also pulls resolution and size from the matching driver format, so a
        /// changed id brings the rest of the channel in line with it.
        /// </summary>
        [DomainField("S_Config_OutputProfiles_Format", DomainFieldType.PrinterDriverFormat)]
        [Exportable]
        public string Format
        {
            get
            {
                return GetPropertyValue<string>("Format");
            }
            set
            {
                this.SetPropertyValue<string>("Format", value);

                // While the object is loading from storage, the refresh is skipped so that stored
                // values are not overwritten by live driver data.
                if (this.IsLoading == false)
                {
                    var outputProfile = (PrinterDriverOutputProfile)OutputProfile;

                    if (outputProfile != null)
                    {
                        var printerDriver = outputProfile.GetPrinterDriver();

                        // Formats are read under the same driver lock that the other members use
                        // for printer lists.
                        lock (printerDriver.SyncObject)
                        {
                            var formats = printerDriver.GetFormats();

                            // An id that matches no driver format leaves the DPI and size fields
                            // unchanged.
                            var format = formats.FirstOrDefault(x => x.Id.Equals(value, StringComparison.OrdinalIgnoreCase));

                            if (format != null)
                            {
                                this.DpiX = format.DpiX;
                                this.DpiY = format.DpiY;
                                // Unlike the constructor, this copies IsVariable straight from the
                                // format and sets Min/Max even for a fixed format.
                                this.IsVariable = format.IsVariable;
                                this.HeightInMm = format.HeightInMm;
                                this.MinWidthInMm = format.MinWidthInMm;
                                this.MaxWidthInMm = format.MaxWidthInMm;
                            }
                        }
                    }
                }

            }
        }

        /// <summary>
        /// Derived only from the channel name, case-insensitively: a name ending in "duplex" counts
        /// as duplex whatever the format is.
        /// </summary>
        public override bool IsDuplex
        {
            get
            {
                return this.Name.EndsWith("Duplex", StringComparison.OrdinalIgnoreCase);
            }
        }

        public override bool IsEffectiveVariable
        {
            get
            {
                // A range of 2 mm or less counts as fixed. For example, 100–102 gives a difference
                // of 2, which is not greater than 2, so the result is false; 100–103 gives true.
                return this.IsVariable && Math.Abs(this.MinWidthInMm - this.MaxWidthInMm) > 2;
            }
        }

        /// <summary>
        /// Stays true unless at least one connected printer returns a supported format whose id
        /// equals this channel's Format (case-insensitively) and which is available or allowed by
        /// AllSupportedChannels. A match under a different id, or no connected printer at all,
        /// yields true.
        /// </summary>
        public override bool PrintsWithWhiteBordersOnAnotherChannel
        {
            get
            {
                var outputProfile = (PrinterDriverOutputProfile)OutputProfile;
                var acceptFit = outputProfile.AcceptFit;
                var printers = outputProfile.GetConnectedPrinters();
                var printingConditionAllSupportedChannels = (outputProfile.OutputProfileChannelVerification == OutputProfileChannelVerification.AllSupportedChannels);
                foreach (var printer in printers)
                {
                    var supportedFormat = printer.FindSupportedFormat(this.Format, (int)this.MinWidthInMm, (int)this.MaxWidthInMm, acceptFit);

                    if ((supportedFormat != null) &&
                        (supportedFormat.IsAvailable || printingConditionAllSupportedChannels) &&
                        supportedFormat.Id.Equals(this.Format, StringComparison.OrdinalIgnoreCase))
                    {
                        return false;
                    }
                }
                return true;
            }
        }

        public override bool SupportsGetReadyToPrintOutputProfileChannels
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Kept as a custom property rather than its own column; it reads false when unset, but new
        /// channels start at true through AfterConstruction.
        /// </summary>
        [DomainField("S_Config_OutputProfileChannels_Folder_SupportsGlossy", DomainFieldType.Boolean)]
        [Exportable]
        [NonPersistent]
        public bool SupportsGlossy
        {
            get
            {
                return GetCustomPropertyValue<bool>("SupportsGlossy", false);
            }
            set
            {
                SetCustomPropertyValue("SupportsGlossy", value);
            }
        }

        [DomainField("S_Config_OutputProfileChannels_Folder_SupportsMatte", DomainFieldType.Boolean)]
        [Exportable]
        [NonPersistent]
        public bool SupportsMatte
        {
            get
            {
                return GetCustomPropertyValue<bool>("SupportsMatte", false);
            }
            set
            {
                SetCustomPropertyValue("SupportsMatte", value);
            }
        }

        [DomainField("S_Config_OutputProfileChannels_Folder_SupportsLuster", DomainFieldType.Boolean)]
        [Exportable]
        [NonPersistent]
        public bool SupportsLuster
        {
            get
            {
                return GetCustomPropertyValue<bool>("SupportsLuster", false);
            }
            set
            {
                SetCustomPropertyValue("SupportsLuster", value);
            }
        }

        /// <summary>
        /// True only when the profile's driver passes an exact-type check against one particular
        /// driver class; it also decides whether GetFields adds the partial-matte image fields.
        /// </summary>
        public override bool SupportsPartialMatte
        {
            get
            {
                var outputProfile = (PrinterDriverOutputProfile)OutputProfile;

                return CommonUtils.IsExactInstanceOf(outputProfile.GetPrinterDriver(), typeof(ValnoRa.DiLand.Library.PrinterDrivers.FujiASK400.FujiASK400PrinterDriver));
            }
        }

        /// <summary>
        /// New channels start with all three finishes enabled; each finish is still gated by the
        /// profile's flag in SupportsPaperTypeWithParent.
        /// </summary>
        public override void AfterConstruction()
        {
            base.AfterConstruction();
            this.SupportsGlossy = true;
            this.SupportsMatte = true;
            this.SupportsLuster = true;
        }

        /// <summary>
        /// Tests every printer the driver lists, not only the connected ones. Widths are truncated
        /// to int before matching, so 152.4 becomes 152.
        /// </summary>
        public override bool CanPrint(OrderLine orderLine)
        {
            var printerDrivePaperType = orderLine.PaperType.ConvertToPrinterDriverPaperType();
            var outputProfile = (PrinterDriverOutputProfile)OutputProfile;
            var printerDriver = outputProfile.GetPrinterDriver();

            lock (printerDriver.SyncObject)
            {
                var printers = printerDriver.GetPrinters();
                var suitedPrinters = printers.Where(x => x.Supports(this.Format, (int)this.MinWidthInMm, (int)this.MaxWidthInMm, printerDrivePaperType, outputProfile.AcceptFit)).ToList();

                return (suitedPrinters.Count > 0);
            }
        }

        public override string GetColorProfile(OrderLine orderLine)
        {
            return null;
        }

        public override string GetDefaultColorProfileName(OrderLine orderLine)
        {
            var outputProfile = (PrinterDriverOutputProfile)OutputProfile;
            var printerDriver = outputProfile.GetPrinterDriver();

            return printerDriver.GetDefaultColorProfileName();
        }

        /// <summary>
        /// Picks the printers the channel sends to by default. If splitting is allowed, it returns
        /// every printer that the shared filter keeps. Otherwise it returns at most one printer,
        /// and only when that filter kept some. First choice is an idle exact-fit printer that the
        /// filter also kept; next is any idle exact-fit printer; last is the first filtered
        /// printer. For example, with filtered [A,B], exact-fit [B,C] and B printing, the idle list
        /// is [C]; C is not in the filtered list, so [C] is returned.
        /// </summary>
        public List<PrinterDriverPrinter> GetDefaultPrinters(PaperType paperType)
        {
            var outputProfile = (PrinterDriverOutputProfile)OutputProfile;
            var printerDriver = outputProfile.GetPrinterDriver();

            lock (printerDriver.SyncObject)
            {
                var printers = printerDriver.GetPrinters();
                var printerDrivePaperType = paperType.ConvertToPrinterDriverPaperType();

                var suitedPrinters = ValnoRa.DiLand.Interfaces.PrinterDriver.FilterPrintersPerSupportedFormat(printers, this.Format, (int)this.MinWidthInMm, (int)this.MaxWidthInMm, printerDrivePaperType, outputProfile.AcceptFit);
                if (this.CanSplitBetweenPrinters)
                {
                    return suitedPrinters;
                }

                // Matching here ignores AcceptFit, so only printers that support the format
                // without fitting are checked for idleness.
                var allSuitedPrinters = printers.Where(x => x.Supports(this.Format, (int)this.MinWidthInMm, (int)this.MaxWidthInMm, printerDrivePaperType, false)).ToList();

                if (suitedPrinters.Count > 0)
                {
                    var printersOrderedInPrinting = new List<PrinterDriverPrinter>();

                    foreach (var printer in allSuitedPrinters)
                    {
                        var inPrintingSerialNumbers = PrinterQueueDocument.GetInPrintingSerialNumbers(int.MaxValue);

                        // A printer's Id is compared with the serial numbers of jobs in printing,
                        // so a printer with a job under way is passed over.
                        if (!inPrintingSerialNumbers.Contains(printer.Id))
                        {
                            printersOrderedInPrinting.Add(printer);
                        }
                    }

                    if (printersOrderedInPrinting.Count > 0)
                    {
                        foreach (var printer in printersOrderedInPrinting)
                        {
                            if (suitedPrinters.Contains(printer))
                            {
                                return new List<PrinterDriverPrinter> { printer };
                            }
                        }

                        return printersOrderedInPrinting.Take(1).ToList();
                    }

                    return suitedPrinters.Take(1).ToList();
                }

                // No printer passed the filter, so there is no default printer and the list is
                // empty.
                return new List<PrinterDriverPrinter>();
            }
        }

        /// <summary>
        /// Groups are separated by commas and the members of a group by '+'. The partial-matte
        /// image group is added only when SupportsPartialMatte holds.
        /// </summary>
        public override string GetFields()
        {
            var partialMatteImageFields = (this.SupportsPartialMatte ? ",PartialMatteHorizontalImage+PartialMatteVerticalImage" : string.Empty);
            return "Name+Format,DpiX+DpiY+JpegQuality,HeightInMm+MinWidthInMm+MaxWidthInMm,SupportsGlossy+SupportsMatte+SupportsLuster" + partialMatteImageFields;
        }

        /// <summary>
        /// Builds the paper types the channel offers. It gathers every paper type reported by the
        /// formats of the connected printers, keeps those that are available or allowed by
        /// AllSupportedChannels, and maps each one to a PaperType only when
        /// SupportsPaperTypeWithParent agrees.
        /// </summary>
        public override ICollection<PaperType> GetPaperTypes()
        {
            var paperTypes = new List<PaperType>();

            var outputProfile = (PrinterDriverOutputProfile)OutputProfile;
            var printingConditionAllSupportedChannels = (outputProfile.OutputProfileChannelVerification == OutputProfileChannelVerification.AllSupportedChannels);
            var supportedPaperTypes = new List<PrinterDriverSupportedPaperType>();
            var printerDriver = outputProfile.GetPrinterDriver();

            lock (printerDriver.SyncObject)
            {
                foreach (var format in GetPrinterDriverFormats())
                {
                    foreach (var supportedPaperType in format.PaperTypes.ToList())
                    {
                        supportedPaperTypes.Add(supportedPaperType);
                    }
                }
            }

            // With nothing reported, all eleven types are added as unavailable. They survive the
            // filter below only when the verification mode is AllSupportedChannels.
            if (supportedPaperTypes.Count == 0)
            {
                supportedPaperTypes.Add(new PrinterDriverSupportedPaperType(PrinterDriverPaperType.Glossy, false));
                supportedPaperTypes.Add(new PrinterDriverSupportedPaperType(PrinterDriverPaperType.Matte, false));
                supportedPaperTypes.Add(new PrinterDriverSupportedPaperType(PrinterDriverPaperType.Luster, false));
                supportedPaperTypes.Add(new PrinterDriverSupportedPaperType(PrinterDriverPaperType.Silk, false));
                supportedPaperTypes.Add(new PrinterDriverSupportedPaperType(PrinterDriverPaperType.FineArtMatte, false));
                supportedPaperTypes.Add(new PrinterDriverSupportedPaperType(PrinterDriverPaperType.FineMatte, false));
                supportedPaperTypes.Add(new PrinterDriverSupportedPaperType(PrinterDriverPaperType.ProSGlossy, false));
                supportedPaperTypes.Add(new PrinterDriverSupportedPaperType(PrinterDriverPaperType.ProSLuster, false));
                supportedPaperTypes.Add(new PrinterDriverSupportedPaperType(PrinterDriverPaperType.ArtMatte, false));
                supportedPaperTypes.Add(new PrinterDriverSupportedPaperType(PrinterDriverPaperType.Pearl, false));
                supportedPaperTypes.Add(new PrinterDriverSupportedPaperType(PrinterDriverPaperType.CardStock, false));
            }

            foreach (var supportedPaperType in supportedPaperTypes)
            {
                if (printingConditionAllSupportedChannels || supportedPaperType.IsAvailable)
                {
                    if ((supportedPaperType.PaperType == PrinterDriverPaperType.Glossy) && SupportsPaperTypeWithParent(PaperType.Glossy)) { paperTypes.Add(PaperType.Glossy); }
                    if ((supportedPaperType.PaperType == PrinterDriverPaperType.Matte) && SupportsPaperTypeWithParent(PaperType.Matte)) { paperTypes.Add(PaperType.Matte); }
                    if ((supportedPaperType.PaperType == PrinterDriverPaperType.Luster) && SupportsPaperTypeWithParent(PaperType.Luster)) { paperTypes.Add(PaperType.Luster); }
                    if ((supportedPaperType.PaperType == PrinterDriverPaperType.Silk) && SupportsPaperTypeWithParent(PaperType.Silk)) { paperTypes.Add(PaperType.Silk); }
                    if ((supportedPaperType.PaperType == PrinterDriverPaperType.FineArtMatte) && SupportsPaperTypeWithParent(PaperType.FineArtMatte)) { paperTypes.Add(PaperType.FineArtMatte); }
                    if ((supportedPaperType.PaperType == PrinterDriverPaperType.FineMatte) && SupportsPaperTypeWithParent(PaperType.FineMatte)) { paperTypes.Add(PaperType.FineMatte); }
                    if ((supportedPaperType.PaperType == PrinterDriverPaperType.ProSGlossy) && SupportsPaperTypeWithParent(PaperType.ProSGlossy)) { paperTypes.Add(PaperType.ProSGlossy); }
                    if ((supportedPaperType.PaperType == PrinterDriverPaperType.ProSLuster) && SupportsPaperTypeWithParent(PaperType.ProSLuster)) { paperTypes.Add(PaperType.ProSLuster); }
                    if ((supportedPaperType.PaperType == PrinterDriverPaperType.ArtMatte) && SupportsPaperTypeWithParent(PaperType.ArtMatte)) { paperTypes.Add(PaperType.ArtMatte); }
                    if ((supportedPaperType.PaperType == PrinterDriverPaperType.Pearl) && SupportsPaperTypeWithParent(PaperType.Pearl)) { paperTypes.Add(PaperType.Pearl); }
                    if ((supportedPaperType.PaperType == PrinterDriverPaperType.CardStock) && SupportsPaperTypeWithParent(PaperType.CardStock)) { paperTypes.Add(PaperType.CardStock); }
                }
            }

            // Guarantees a non-empty result: when nothing qualifies, callers get a single
            // Undefined entry.
            if (paperTypes.Count == 0)
            {
                paperTypes.Add(PaperType.Undefined);
            }

            // Several printers or formats can report the same type, so duplicates are collapsed.
            return paperTypes.Distinct().ToList();
        }

        /// <summary>
        /// Returns the format from the first connected printer that qualifies. Otherwise it returns
        /// a placeholder built from the channel's name and Format, marked unavailable with zero
        /// remaining, so callers never receive null.
        /// </summary>
        public PrinterDriverFormat GetPrinterDriverFormat()
        {
            var formats = GetPrinterDriverFormats();

            if (formats.Count > 0)
            {
                return formats.First();
            }

            return new PrinterDriverFormat
            {
                Name = this.Name,
                Id = this.Format,
                IsAvailable = false,
                RemainingQuantity = 0
            };
        }

        /// <summary>
        /// Adds one entry per connected printer, so the same format can appear once for each
        /// printer that supports it. That is what lets GetRemainingPrints sum quantities across
        /// printers.
        /// </summary>
        public List<PrinterDriverFormat> GetPrinterDriverFormats()
        {
            var formats = new List<PrinterDriverFormat>();

            var outputProfile = (PrinterDriverOutputProfile)OutputProfile;
            var printers = outputProfile.GetConnectedPrinters();
            var printingConditionAllSupportedChannels = (outputProfile.OutputProfileChannelVerification == OutputProfileChannelVerification.AllSupportedChannels);

            foreach (var printer in printers)
            {
                var acceptFit = outputProfile.AcceptFit;
                var supportedFormat = printer.FindSupportedFormat(this.Format, (int)this.MinWidthInMm, (int)this.MaxWidthInMm, acceptFit);
                if ((supportedFormat != null) &&
                    (supportedFormat.IsAvailable || printingConditionAllSupportedChannels))
                {
                    formats.Add(supportedFormat);
                }
            }

            return formats;
        }

        /// <summary>
        /// As an iterator, nothing runs until enumeration starts, and the driver lock stays held
        /// between yields until the caller finishes or disposes the enumerator.
        /// </summary>
        public override IEnumerable<ReadyToPrintOutputProfileChannel> GetReadyToPrintOutputProfileChannels(int noOfRequiredPrints, PaperType paperType)
        {
            var outputProfile = (PrinterDriverOutputProfile)OutputProfile;
            var printerDriver = outputProfile.GetPrinterDriver();

            lock (printerDriver.SyncObject)
            {
                var printers = printerDriver.GetPrinters();
                var printerDrivePaperType = paperType.ConvertToPrinterDriverPaperType();
                // GetDefaultPrinters takes the same lock again; C# locks are re-entrant on the
                // same thread, so this nested call does not block.
                var defaultPrinters = GetDefaultPrinters(paperType);
                var suitedPrinters = printers.Where(x => x.Supports(this.Format, (int)this.MinWidthInMm, (int)this.MaxWidthInMm, printerDrivePaperType, outputProfile.AcceptFit));

                foreach (var printer in suitedPrinters)
                {
                    // Marks the printers chosen by GetDefaultPrinters. When splitting is allowed,
                    // that is every printer the shared filter kept; otherwise it is at most one
                    // printer.
                    var isDefault = defaultPrinters.Contains(printer);
                    yield return new ReadyToPrintOutputProfileChannel(
                        printer.Model,
                        this,
                        printer.Model,
                        printer.Id,
                        isDefault);
                }
            }
        }

        /// <summary>
        /// A count reported by the driver for the format id takes precedence. Without one,
        /// per-printer quantities are summed when splitting is allowed; otherwise the first
        /// printer's quantity is used. For example, printers with 40 and 60 remaining give 100 when
        /// splitting and 40 when not. The placeholder format yields 0.
        /// </summary>
        public override int GetRemainingPrints(int noOfRequiredPrints)
        {
            var outputProfile = (PrinterDriverOutputProfile)OutputProfile;
            var printerDriver = outputProfile.GetPrinterDriver();
            var printerDriverFormat = GetPrinterDriverFormat();

            var result = printerDriver.GetRemainingPrints(printerDriverFormat.Id);
            if (result.HasValue)
            {
                return result.Value;
            }

            if (this.CanSplitBetweenPrinters)
            {
                return GetPrinterDriverFormats().Sum(x => x.RemainingQuantity);
            }

            return printerDriverFormat.RemainingQuantity;
        }

        /// <summary>
        /// Available when the first qualifying format is available. Otherwise, including when no
        /// printer matches and the placeholder is returned, it is available only when the
        /// verification mode is AllSupportedChannels.
        /// </summary>
        public override bool IsAvailable()
        {
            var format = GetPrinterDriverFormat();
            var outputProfile = (PrinterDriverOutputProfile)OutputProfile;
            var connectedPrinters = outputProfile.GetConnectedPrinters();
            var printingConditionAllSupportedChannels = (outputProfile.OutputProfileChannelVerification == OutputProfileChannelVerification.AllSupportedChannels);

            if (format.IsAvailable)
            {
                return true;
            }

            return printingConditionAllSupportedChannels;
        }

        /// <summary>
        /// Base errors come first; a null or empty Format then adds a resource-key error, because
        /// every printer lookup depends on the format id.
        /// </summary>
        protected override void AddValidationErrors(Action<string> add)
        {
            base.AddValidationErrors(add);

            if (String.IsNullOrEmpty(this.Format))
            {
                add("S_Config_OutputProfileChannels_Errors_FormatIsMandatory");
            }
        }

        /// <summary>
        /// Glossy, Matte and Luster need both the profile's flag and the channel's own flag. The
        /// other types depend only on the profile. Any other value, including Undefined, gives
        /// false.
        /// </summary>
        private bool SupportsPaperTypeWithParent(PaperType paperType)
        {
            var outputProfile = (PrinterDriverOutputProfile)OutputProfile;

            switch (paperType)
            {
                case PaperType.Glossy: return outputProfile.SupportsGlossy && this.SupportsGlossy;
                case PaperType.Matte: return outputProfile.SupportsMatte && this.SupportsMatte;
                case PaperType.Luster: return outputProfile.SupportsLuster && this.SupportsLuster;
                case PaperType.Silk: return outputProfile.SupportsSilk;
                case PaperType.FineArtMatte: return outputProfile.SupportsFineArtMatte;
                case PaperType.FineMatte: return outputProfile.SupportsFineMatte;
                case PaperType.ProSGlossy: return outputProfile.SupportsProSGlossy;
                case PaperType.ProSLuster: return outputProfile.SupportsProSLuster;
                case PaperType.ArtMatte: return outputProfile.SupportsArtMatte;
                case PaperType.Pearl: return outputProfile.SupportsPearl;
                case PaperType.CardStock: return outputProfile.SupportsCardStock;
                default: return false;
            }
        }
    }
}
