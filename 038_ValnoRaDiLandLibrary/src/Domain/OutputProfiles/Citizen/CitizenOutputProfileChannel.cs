/*
 * Represents a Citizen printer channel that is stored with XPO in its parent's table, and ties one
 * media size to the printers registered on the owning CitizenOutputProfile. It decides which
 * printers may print, how many prints remain, which DPI and pixel size to use, and which
 * ready-to-print choices to offer. Printer selection is a chain of filters:
 * GetAllAvailablePrintersForThisChannel narrows the registered printers by paper media type,
 * FixedPrinter, media size and panorama rules. GetPrintersFilteredByCheaperDeviceID keeps the
 * first printer's model group, and GetDefaultPrinters or GetPrintersToUse pick from that group.
 * The only mutable instance state is the paper-type cache, which is read and written under the
 * inherited Locker.
 */
using ValnoRa.Base;
using static ValnoRa.Base.Lang;
using ValnoRa.ZenmeNix.Flexy;
using ValnoRa.DiLand.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace ValnoRa.DiLand.Library.Domain.OutputProfiles.Citizen
{
/// <summary>
/// Several members cast OutputProfile to CitizenOutputProfile directly, so this channel must belong
/// to a CitizenOutputProfile or those members throw InvalidCastException.
/// </summary>
[DevExpress.Xpo.MapInheritance(DevExpress.Xpo.MapInheritanceType.ParentTable)]
    public class CitizenOutputProfileChannel : OutputProfileChannel
    {
        /// <summary>
        /// Holds the paper types from the first GetPaperTypes call. It is only assigned there,
        /// under Locker, and callers always get a copy, so they cannot change the cached list.
        /// </summary>
        private List<PaperType> cachedPaperTypes;

        private readonly CitizenApi CitizenApi = new CitizenApi();

        /// <summary>
        /// Read from the owning profile on each access. It drives
        /// SupportsGetReadyToPrintOutputProfileChannels and HasToCheckRemainingPrints.
        /// </summary>
        public bool CanChangePrinterManually
        {
            get { return ((CitizenOutputProfile)this.OutputProfile).CanChangePrinterManually; }
        }

        /// <summary>
        /// When true, jobs may be spread over the whole model group. GetRemainingPrints then sums
        /// capacity instead of taking the maximum, and GetDefaultPrinters returns every printer in
        /// the group.
        /// </summary>
        public bool CanSplitBetweenPrinters
        {
            get { return ((CitizenOutputProfile)this.OutputProfile).CanSplitBetweenPrinters; }
        }

        [DomainField("S_Config_IxvonoOutputProfile_IxvonoResolution", DomainFieldType.IxvonoChannelResolution)]
        [Exportable]
        public int CitizenResolution
        {
            get { return GetPropertyValue<int>("CitizenResolution"); }
            set
            {
                // Writing the resolution also sets DpiX and DpiY to the same value, so 300 gives
                // 300 x 300. GetDpiX and GetDpiY can still override this through GetDpiBase.
                SetPropertyValue("CitizenResolution", value);
                int newValue = value;
                this.DpiX = newValue;
                this.DpiY = newValue;
            }
        }

        /// <summary>
        /// Kept in the custom property bag rather than a mapped column. It reads as 0 when never
        /// set.
        /// </summary>
        [DevExpress.Xpo.NonPersistent]
        [ValnoRa.DiLand.Library.Domain.Exportable]
        public int Columns
        {
            get { return GetCustomPropertyValue("Columns", 0); }
            set { SetCustomPropertyValue("Columns", value); }
        }

        /// <summary>
        /// A printer serial number. When it resolves to a printer, selection is limited to that
        /// printer alone, and when that printer cannot handle MediaSize no printer is offered at
        /// all.
        /// </summary>
        [DomainField("S_Config_OutputProfileChannels_Ixvono_FixedPrinter", DomainFieldType.CitizenPrinter)]
        [DevExpress.Xpo.NonPersistent]
        public string FixedPrinter
        {
            get { return GetCustomPropertyValue<string>("FixedPrinter", null); }
            set { SetCustomPropertyValue("FixedPrinter", value); }
        }

        /// <summary>
        /// True for the 2x4, 2x4P5 and 2x6 media sizes, or when Is2Inch matches on the channel
        /// name, so the decision rests on either the media enum or the name.
        /// </summary>
        public bool HasToApply2InchCut
        {
            get
            {
                CitizenMediaSize[] hasToApplyRebateTo = new[] {
                    CitizenMediaSize.VALNORA_CSP_2x4,
                    CitizenMediaSize.VALNORA_CSP_2x4P5
                };

                if (hasToApplyRebateTo.Contains(this.MediaSize))
                {
                    return true;
                }

                if (this.Is2Inch)
                {
                    return true;
                }

                if (this.MediaSize == CitizenMediaSize.VALNORA_CSP_2x6)
                {
                    return true;
                }

                return false;
            }
        }

        /// <summary>
        /// A 2x6 channel counts as 2 per hot-folder quantity unit, and every other media size
        /// counts as 1.
        /// </summary>
        public override int HotFolderQuantityMultiple
        {
            get
            {
                if (this.MediaSize == CitizenMediaSize.VALNORA_CSP_2x6)
                {
                    return 2;
                }

                return 1;
            }
        }

        /// <summary>
        /// Matches on Name without regard to case: the whole name equal to "5x10" or "5x11", or any
        /// name containing "_2in". For example, "Strip_2IN" gives true. Name must not be null,
        /// because ToLowerInvariant is called on it.
        /// </summary>
        public bool Is2Inch
        {
            get
            {
                string[] is2InchMediaSize = new[] {
                    "5x10",
                    "5x11"
                };

                if (is2InchMediaSize.Contains(this.Name.ToLowerInvariant()))
                {
                    return true;
                }

                if (this.Name.ToLowerInvariant().Contains("_2IN".ToLowerInvariant()))
                {
                    return true;
                }

                return false;
            }
        }

        /// <summary>
        /// Panorama mode comes only from the channel name containing "panorama" in any case. It
        /// changes DPI, printer filtering and partial-matte support.
        /// </summary>
        public override bool IsPanorama
        {
            get { return this.Name.ToLowerInvariant().Contains("panorama".ToLowerInvariant()); }
        }

        [Exportable]
        public CitizenMediaSize MediaSize
        {
            get { return GetPropertyValue<CitizenMediaSize>("MediaSize"); }
            set { SetPropertyValue("MediaSize", value); }
        }

        [DevExpress.Xpo.NonPersistent]
        [ValnoRa.DiLand.Library.Domain.Exportable]
        public int NumberOfPanoramaDiv
        {
            get { return GetCustomPropertyValue("NumberOfPanoramaDiv", 0); }
            set { SetCustomPropertyValue("NumberOfPanoramaDiv", value); }
        }

        /// <summary>
        /// Asks the first default printer, chosen for one print, how many images fit on a page for
        /// MediaSize. The switch is used only when no printer is found, for example CSP_8x4 gives 3
        /// per sheet. Computing this can query printer state and the print queue through
        /// GetDefaultPrinters.
        /// </summary>
        public override int PrintsPerSheet
        {
            get
            {
                CitizenPrinter printer = this.GetDefaultPrinters(1).FirstOrDefault();
                if (printer != null)
                {
                    return printer.GetImagesPerPageByMediaSize(this.MediaSize);
                }

                switch (this.MediaSize)
                {
                    case CitizenMediaSize.CSP_6x8:
                    case CitizenMediaSize.CSP_8x5:
                    case CitizenMediaSize.CSP_8x6:
                        return 2;
                    case CitizenMediaSize.CSP_8x4:
                        return 3;
                    default:
                        return 1;
                }
            }
        }

        /// <summary>
        /// Stored in the custom property bag and reads as false when unset.
        /// </summary>
        [DevExpress.Xpo.NonPersistent]
        [Exportable]
        [DomainField("S_Config_OutputProfileChannels_Ixvono_RotateImagesWithFrame", DomainFieldType.Boolean)]
        public bool RotateImagesWithFrame
        {
            get { return GetCustomPropertyValue<bool>("RotateImagesWithFrame", false); }
            set { SetCustomPropertyValue("RotateImagesWithFrame", value); }
        }

        [DevExpress.Xpo.NonPersistent]
        [ValnoRa.DiLand.Library.Domain.Exportable]
        public int Rows
        {
            get { return GetCustomPropertyValue("Rows", 0); }
            set { SetCustomPropertyValue("Rows", value); }
        }

        public override bool SupportsGetReadyToPrintOutputProfileChannels
        {
            // Se la stampante non può essere cambiata manualmente non ha senso richiedere il ready to print
            get { return this.CanChangePrinterManually; }
        }

        /// <summary>
        /// Panorama and duplex channels exclude partial matte. The result decides whether GetFields
        /// and GetPrintToolFields append the partial-matte image pair.
        /// </summary>
        public override bool SupportsPartialMatte
        {
            get
            {
                if (this.IsPanorama)
                {
                    return false;
                }

                if (this.IsDuplex)
                {
                    return false;
                }

                return true;
            }
        }

        [DevExpress.Xpo.NonPersistent]
        [ValnoRa.DiLand.Library.Domain.Exportable]
        public bool UseExactMeasures
        {
            get { return GetCustomPropertyValue<bool>("UseExactMeasures", false); }
            set { SetCustomPropertyValue("UseExactMeasures", value); }
        }

        /// <summary>
        /// Constructor that XPO uses when it loads a stored channel. Properties come from the
        /// session.
        /// </summary>
        public CitizenOutputProfileChannel(DevExpress.Xpo.Session session)
            : base(session)
        {
        }

        /// <summary>
        /// Builds a fixed-size channel. Min and max are set to the same value on each axis and
        /// IsVariable is false. For example, 152 x 102 mm gives MinHeightInMm = MaxHeightInMm = 152
        /// and MinWidthInMm = MaxWidthInMm = 102.
        /// </summary>
        public CitizenOutputProfileChannel(DevExpress.Xpo.Session session, CitizenMediaSize mediaSize, double heightInMm, double widthInMm, int numberOfPanoramaDiv = 0)
            : base(session)
        {
            this.MediaSize = mediaSize;
            this.IsVariable = false;
            this.MinHeightInMm = heightInMm;
            this.MaxHeightInMm = heightInMm;
            this.MinWidthInMm = widthInMm;
            this.MaxWidthInMm = widthInMm;

            this.NumberOfPanoramaDiv = numberOfPanoramaDiv;
        }

        /// <summary>
        /// Uses the minimum size as the target, which for a fixed channel built by the sized
        /// constructor equals the maximum. SizeUtils then fits the source size to it.
        /// </summary>
        public override Size ConvertToChannelSize(Size sourceSize)
        {
            Size channelSize = new Size(this.MinWidth, this.MinHeight);

            return SizeUtils.GetAdjustedSize(channelSize, sourceSize);
        }

        /// <summary>
        /// Offers every available printer across all models, because limitOnFirstModel is false.
        /// None is flagged as default, unlike GetReadyToPrintOutputProfileChannels.
        /// </summary>
        public override IEnumerable<ReadyToPrintOutputProfileChannel> GetAllReadyToPrintOutputProfileChannels(int noOfRequiredPrints, PaperType paperType)
        {
            List<ReadyToPrintOutputProfileChannel> allReadyToPrintOutputProfileChannels = new List<ReadyToPrintOutputProfileChannel>();

            foreach (CitizenPrinter printer in this.GetAllAvailablePrintersForThisChannel(limitOnFirstModel: false))
            {
                bool isDefault = false;
                allReadyToPrintOutputProfileChannels.Add(new ReadyToPrintOutputProfileChannel(LocManager.GetString("S_ReadyToPrintOutputProfileChannelsLine", this.Name, printer.ReadableDeviceName, printer.SerialNumber, printer.GetRemainingPrintsPerMediaSize(this.MediaSize)), this, printer.ReadableDeviceName, printer.SerialNumber, isDefault));
            }

            return allReadyToPrintOutputProfileChannels;
        }

        /// <summary>
        /// Starts from MaxWidth and MaxHeight, treated as millimetres, and replaces them with the
        /// printer's own size for MediaSize when a printer resolves from the parameter. Millimetres
        /// become pixels by dividing by 25.4 and scaling by GetDpiX, so 152.4 mm at 300 DPI gives
        /// 1800 px.
        /// </summary>
        public Size GetChannelSize(string parameter)
        {
            Size channelSize = new Size(this.MaxWidth, this.MaxHeight);
            CitizenPrinter printerToUse = this.GetPrintersToUse(parameter, 0).FirstOrDefault();
            if (printerToUse != null)
            {
                channelSize = printerToUse.GetChannelSize(this.MediaSize);
            }

            return new Size((channelSize.Width / 25.4) * this.GetDpiX(), (channelSize.Height / 25.4) * this.GetDpiX());
        }

        /// <summary>
        /// Uses the order line's channel parameter, a serial list, or the default printers when
        /// that parameter is empty. It returns null when no printer can be found.
        /// </summary>
        public CitizenDeviceIDs? GetCitizenDeviceIDToUse(OrderLine orderLine)
        {
            CitizenPrinter printerToUse = this.GetPrintersToUse(orderLine.OutputProfileChannelParameter, 0).FirstOrDefault();
            if (printerToUse != null)
            {
                return printerToUse.DeviceID;
            }

            return null;
        }

        /// <summary>
        /// This channel type never gives a per-line colour profile.
        /// </summary>
        public override string GetColorProfile(OrderLine orderLine)
        {
            return null;
        }

        /// <summary>
        /// The Citizen-specific DPI from GetDpiBase wins. The base implementation, which may
        /// reflect CitizenResolution, applies only when GetDpiBase returns null.
        /// </summary>
        public override int GetDpiX()
        {
            int? dpi = this.GetDpiBase();
            if (dpi != null)
            {
                return dpi.Value;
            }

            return base.GetDpiX();
        }

        public override int GetDpiY()
        {
            int? dpi = this.GetDpiBase();
            if (dpi != null)
            {
                return dpi.Value;
            }

            return base.GetDpiY();
        }

        /// <summary>
        /// Returns the comma-separated editable field list. The partial-matte image pair is
        /// appended only when SupportsPartialMatte is true, so panorama and duplex channels never
        /// expose it.
        /// </summary>
        public override string GetFields()
        {
            string partialMatte = this.SupportsPartialMatte ? ",PartialMatteHorizontalImage+PartialMatteVerticalImage" : string.Empty;

            string fields = "Name,CitizenResolution+JpegQuality,FixedPrinter,DefaultHorizontalFrame+DefaultVerticalFrame,RotateImagesWithFrame" + partialMatte;

            return fields;
        }
        
        /// <summary>
        /// Fixed pixel sizes for panorama prints by media size, and Size.Empty for unsupported
        /// sizes. The 6x8 figure matches 300 DPI, the value GetDpiBase forces for panorama: 206.22
        /// mm / 25.4 × 300 ≈ 2436.
        /// </summary>
        public Size GetPanoramaSize()
        {
            switch (this.MediaSize)
            {
                case CitizenMediaSize.CSP_6x8:
                case CitizenMediaSize.CSP_8x6:
                    // 206.22mm x 156.12mm
                    return new Size(2436, 1844);
                case CitizenMediaSize.CSP_8x10:
                    // 257.081mm x 209.856mm
                    return new Size(3036, 2448);
                case CitizenMediaSize.CSP_8x12:
                    // 308.11mm x 209.856mm
                    return new Size(3636, 2448);
                default:
                    return Size.Empty;
            }
        }

        /// <summary>
        /// Glossy and Matte are always included, and FineMatte and Luster are added only if the
        /// first available printer supports them. The printer lookup runs outside the lock, so two
        /// callers can both compute the list, and the last one stores it. A result computed while
        /// no printer was available is also cached.
        /// </summary>
        public override ICollection<PaperType> GetPaperTypes()
        {
            lock (this.Locker)
            {
                if (this.cachedPaperTypes != null)
                {
                    return this.cachedPaperTypes.ToList();
                }
            }

            var paperTypes = new List<PaperType>();
            paperTypes.Add(PaperType.Glossy);
            paperTypes.Add(PaperType.Matte);

            var printers = this.GetAllAvailablePrintersForThisChannel();
            if (printers != null)
            {
                var firstPrinter = printers.FirstOrDefault();

                if (firstPrinter != null)
                {
                    if (firstPrinter.SupportsFineMatte)
                    {
                        paperTypes.Add(PaperType.FineMatte);
                    }

                    if (firstPrinter.SupportsLuster)
                    {
                        paperTypes.Add(PaperType.Luster);
                    }
                }
            }

            lock (this.Locker)
            {
                this.cachedPaperTypes = paperTypes.ToList();
            }

            return paperTypes;
        }

        /// <summary>
        /// A value of zero or less becomes Int32.MinValue, so the remaining-prints test accepts
        /// every printer. The list keeps only printers with the same DeviceID and
        /// InstalledMediaSize as the first available printer, then sorts them by RemainingPrints in
        /// ascending order. If no printer is available, the result is an empty list.
        /// </summary>
        public ICollection<CitizenPrinter> GetPrintersFilteredByCheaperDeviceID(int noOfRequiredPrints)
        {
            if (noOfRequiredPrints <= 0)
            {
                noOfRequiredPrints = Int32.MinValue;
            }

            var printers = this.GetAllAvailablePrintersForThisChannel();
            if (printers.Count > 0)
            {
                CitizenPrinter firstPrinter = printers.FirstOrDefault();
                if (firstPrinter != null)
                {
                    return printers.Where(p => p.DeviceID == firstPrinter.DeviceID && p.InstalledMediaSize == firstPrinter.InstalledMediaSize && p.GetRemainingPrintsPerMediaSize(this.MediaSize) >= noOfRequiredPrints).OrderBy(x => x.RemainingPrints).ToList();
                }
            }

            return new List<CitizenPrinter>();
        }

        /// <summary>
        /// A non-empty parameter is read as comma-separated serial numbers, with exact duplicates
        /// removed and unresolvable serials skipped, so "S1,S1,BAD" yields at most one printer.
        /// Only an empty or null parameter falls back to GetDefaultPrinters, which is the only
        /// place noOfRequiredPrints and split are used.
        /// </summary>
        public ICollection<CitizenPrinter> GetPrintersToUse(string outputProfileChannelParameter, int noOfRequiredPrints, bool? split = null)
        {
            List<CitizenPrinter> printersToUse = new List<CitizenPrinter>();

            string printersSerials = outputProfileChannelParameter;
            if (!String.IsNullOrEmpty(printersSerials))
            {
                foreach (string printerToUse in printersSerials.Split(',').Distinct())
                {
                    CitizenPrinter cp = CitizenHelper.GetPrinterBySerialNumber(printerToUse);
                    if (cp != null)
                    {
                        printersToUse.Add(cp);
                    }
                }
            }
            else
            {
                printersToUse.AddRange(this.GetDefaultPrinters(noOfRequiredPrints, split));
            }

            return printersToUse;
        }

        /// <summary>
        /// The A5 and A4 family of media sizes reports "A4 media", and every other size has no
        /// default description.
        /// </summary>
        public override string GetPrintToolDefaultDescription()
        {
            var nonSquaredMediaSize = new[] {
                CitizenMediaSize.CSP_A5,
                CitizenMediaSize.CSP_A5x2,
                CitizenMediaSize.CSP_A4x5,
                CitizenMediaSize.CSP_A4x6,
                CitizenMediaSize.CSP_A4x8,
                CitizenMediaSize.CSP_A4x10,
                CitizenMediaSize.CSP_A4
            };

            if (nonSquaredMediaSize.Contains(this.MediaSize))
            {
                return "A4 media";
            }

            return null;
        }

        /// <summary>
        /// Same structure as GetFields, but without the resolution, JPEG quality and fixed-printer
        /// fields.
        /// </summary>
        public override string GetPrintToolFields()
        {
            string partialMatte = this.SupportsPartialMatte ? ",PartialMatteHorizontalImage+PartialMatteVerticalImage" : string.Empty;

            return "Name,DefaultHorizontalFrame+DefaultVerticalFrame,RotateImagesWithFrame" + partialMatte;
        }

        /// <summary>
        /// Returns nothing unless at least one default printer exists for the required count. In
        /// that case it lists every available printer across models and flags as default those
        /// whose serial matches a default printer, ignoring case.
        /// </summary>
        public override IEnumerable<ReadyToPrintOutputProfileChannel> GetReadyToPrintOutputProfileChannels(int noOfRequiredPrints, PaperType paperType)
        {
            List<ReadyToPrintOutputProfileChannel> readyToPrintOutputProfileChannels = new List<ReadyToPrintOutputProfileChannel>();

            ICollection<CitizenPrinter> defaultPrinters = this.GetDefaultPrinters(noOfRequiredPrints);

            if (defaultPrinters != null && defaultPrinters.Count > 0)
            {
                foreach (CitizenPrinter printer in this.GetAllAvailablePrintersForThisChannel(false))
                {
                    bool isDefault = defaultPrinters.Any(x => x.SerialNumber.Equals(printer.SerialNumber, StringComparison.OrdinalIgnoreCase));
                    readyToPrintOutputProfileChannels.Add(new ReadyToPrintOutputProfileChannel(LocManager.GetString("S_ReadyToPrintOutputProfileChannelsLine", this.Name, printer.ReadableDeviceName, printer.SerialNumber, printer.GetRemainingPrintsPerMediaSize(this.MediaSize)), this, printer.ReadableDeviceName, printer.SerialNumber, isDefault));
                }
            }

            return readyToPrintOutputProfileChannels;
        }

        /// <summary>
        /// Measures capacity within the first model group only. For example, printers with 100 and
        /// 40 remaining give 140 when splitting is allowed and 100 otherwise, because one printer
        /// must take the whole job. An empty group gives 0.
        /// </summary>
        public override int GetRemainingPrints(int noOfRequiredPrints)
        {
            ICollection<CitizenPrinter> printers = this.GetPrintersFilteredByCheaperDeviceID(0);
            if (printers.Count > 0)
            {
                if (this.CanSplitBetweenPrinters)
                {
                    return printers.Sum(x => x.GetRemainingPrintsPerMediaSize(this.MediaSize));
                }
                else
                {
                    return printers.Max(x => x.GetRemainingPrintsPerMediaSize(this.MediaSize));
                }
            }

            return 0;
        }

        /// <summary>
        /// Remaining prints are checked only when the operator cannot pick another printer.
        /// </summary>
        public override bool HasToCheckRemainingPrints()
        {
            return !this.CanChangePrinterManually;
        }

        /// <summary>
        /// With VerifyRemainingPrints, a printer must have capacity left. Otherwise it is enough
        /// that the model group contains any printer.
        /// </summary>
        public override bool IsAvailable()
        {
            if (this.OutputProfile.VerifyRemainingPrints)
            {
                return this.GetRemainingPrints(0) > 0;
            }
            else
            {
                ICollection<CitizenPrinter> printers = this.GetPrintersFilteredByCheaperDeviceID(0);

                return printers.Count > 0;
            }
        }

        /// <summary>
        /// Uses CitizenHelper.GetPrintersByMediaSize instead of the available-printers variant, and
        /// never checks remaining prints. Visibility therefore depends on at least one compatible
        /// registered printer existing.
        /// </summary>
        public override bool IsVisibleInProductSelection()
        {
            ICollection<CitizenPrinter> printers = this.GetAllPrintersForThisChannel(true);    // robustezza questo deve prese tutte le stampanti compatibili con channel
            if (printers.Count > 0)
            {
                CitizenPrinter firstPrinter = printers.FirstOrDefault();
                if (firstPrinter != null)
                {
                    printers = printers.Where(p => p.DeviceID == firstPrinter.DeviceID && p.InstalledMediaSize == firstPrinter.InstalledMediaSize
  ).ToList();
                }
            }

            return printers.Count > 0;
        }

        /// <summary>
        /// Writes one line with the name, media size and the serials of available printers, for
        /// example "Name =&gt; CSP_6x8: S1, S2".
        /// </summary>
        public override void Log(ValnoRa.Base.Logging.Logger logger)
        {
            ICollection<CitizenPrinter> printers = this.GetAllAvailablePrintersForThisChannel();

            logger.Info(this.Name + " => " + this.MediaSize.ToString() + ": " + string.Join(", ", printers.Select(x => x.SerialNumber)));
        }

        /// <summary>
        /// The filters run in a fixed order: registered printers, then the channel's paper media
        /// type, then a resolvable FixedPrinter replacing the list, then CitizenHelper's media-size
        /// and availability filter. With FixedPrinter set, the result is that printer only if it
        /// survived the filter, and otherwise an empty list, including when the serial does not
        /// resolve. For panorama, the list keeps printers that support panorama for MediaSize.
        /// </summary>
        private ICollection<CitizenPrinter> GetAllAvailablePrintersForThisChannel(bool limitOnFirstModel = true)
        {
            var citizenOutputProfile = (CitizenOutputProfile)this.OutputProfile;

            var citizenPrinters = citizenOutputProfile.GetRegisteredPrinters();
            citizenPrinters = citizenPrinters.Where(x => x.GetSupportedPaperMediaType() == this.PaperMediaType).ToList();

            if (!string.IsNullOrEmpty(this.FixedPrinter))
            {
                var printer = CitizenHelper.GetPrinterBySerialNumber(FixedPrinter);
                if (printer != null)
                {
                    citizenPrinters.Clear();
                    citizenPrinters.Add(printer);
                }
            }

            var availablePrinters = CitizenHelper.GetAvailablePrintersByMediaSize(citizenPrinters, this.MediaSize, CitizenPrinterType.All, this.IsPanorama, limitOnFirstModel);
            if (!string.IsNullOrEmpty(this.FixedPrinter))
            {
                var printerToUse = CitizenHelper.GetPrinterBySerialNumber(FixedPrinter);
                if (printerToUse != null)
                {
                    // Se la stampante non supporta il mediaSize desiderato lascio l'implementazioni standard che ritorna una stampante a caso
                    if (availablePrinters.Any(x => x.SerialNumber.Equals(printerToUse.SerialNumber, StringComparison.OrdinalIgnoreCase)))
                    {
                        return new List<CitizenPrinter>() { printerToUse };
                    }
                }

                return new List<CitizenPrinter>();
            }
            else if (this.IsPanorama)
            {
                availablePrinters = availablePrinters.Where(x => x.SupportsPanoramaForMediaSize(this.MediaSize)).ToList();

                var firstPrinter = availablePrinters.FirstOrDefault();
                if (firstPrinter != null)
                {
                    // Only panorama printers of the same DeviceID as the first candidate count. An
                    // empty profile list or no match leaves the candidates unrestricted.
                    var printersForPanorama = this.GetPrintersForPanorama().Where(x => x.DeviceID == firstPrinter.DeviceID).ToList();

                    if (printersForPanorama.Count > 0) // questo if c'è perche printersForPanorama potrebbe venir tornato vuoto
                    {
                        availablePrinters = availablePrinters.Where(x => printersForPanorama.Select(y => y.SerialNumber).Contains(x.SerialNumber)).ToList();
                    }
                }
            }

            return availablePrinters;
        }

        /// <summary>
        /// Identical to GetAllAvailablePrintersForThisChannel except that it calls
        /// CitizenHelper.GetPrintersByMediaSize, which IsVisibleInProductSelection relies on.
        /// Changes to one filter chain usually need the same change in the other.
        /// </summary>
        private ICollection<CitizenPrinter> GetAllPrintersForThisChannel(bool limitOnFirstModel = true)
        {
            var citizenOutputProfile = (CitizenOutputProfile)this.OutputProfile;

            var citizenPrinters = citizenOutputProfile.GetRegisteredPrinters();
            citizenPrinters = citizenPrinters.Where(x => x.GetSupportedPaperMediaType() == this.PaperMediaType).ToList();

            if (!string.IsNullOrEmpty(this.FixedPrinter))
            {
                var printer = CitizenHelper.GetPrinterBySerialNumber(FixedPrinter);
                if (printer != null)
                {
                    citizenPrinters.Clear();
                    citizenPrinters.Add(printer);
                }
            }

            var availablePrinters = CitizenHelper.GetPrintersByMediaSize(citizenPrinters, this.MediaSize, CitizenPrinterType.All, this.IsPanorama, limitOnFirstModel);
            if (!string.IsNullOrEmpty(this.FixedPrinter))
            {
                var printerToUse = CitizenHelper.GetPrinterBySerialNumber(FixedPrinter);
                if (printerToUse != null)
                {
                    // Se la stampante non supporta il mediaSize desiderato lascio l'implementazioni standard che ritorna una stampante a caso
                    if (availablePrinters.Any(x => x.SerialNumber.Equals(printerToUse.SerialNumber, StringComparison.OrdinalIgnoreCase)))
                    {
                        return new List<CitizenPrinter>() { printerToUse };
                    }
                }

                return new List<CitizenPrinter>();
            }
            else if (this.IsPanorama)
            {
                availablePrinters = availablePrinters.Where(x => x.SupportsPanoramaForMediaSize(this.MediaSize)).ToList();

                var firstPrinter = availablePrinters.FirstOrDefault();
                if (firstPrinter != null)
                {
                    var printersForPanorama = this.GetPrintersForPanorama().Where(x => x.DeviceID == firstPrinter.DeviceID).ToList();

                    if (printersForPanorama.Count > 0) // questo if c'è perche printersForPanorama potrebbe venir tornato vuoto
                    {
                        availablePrinters = availablePrinters.Where(x => printersForPanorama.Select(y => y.SerialNumber).Contains(x.SerialNumber)).ToList();
                    }
                }
            }

            return availablePrinters;
        }

        /// <summary>
        /// An explicit split argument overrides the profile setting. When splitting, the whole
        /// model group is returned in its ascending remaining-prints order.
        /// </summary>
        private ICollection<CitizenPrinter> GetDefaultPrinters(int noOfRequiredPrints, bool? split = null)
        {
            bool doSplit = split ?? this.CanSplitBetweenPrinters;

            if (doSplit)
            {
                ICollection<CitizenPrinter> printers = this.GetPrintersFilteredByCheaperDeviceID(0);
                return printers;
            }
            else
            {
                ICollection<CitizenPrinter> printers = this.GetPrintersFilteredByCheaperDeviceID(0);

                // Printers that can cover the job come first and the rest follow in their original
                // order. For example, with A:5, B:50 and C:200 and 20 required, the order is B, C,
                // A, and GetFirstFreePrinter then takes the first one not currently printing.
                var printersToUse = printers.Where(x => x.RemainingPrints > noOfRequiredPrints).ToList();
                printersToUse.AddRange(printers.Except(printersToUse));

                var firstFreePrinter = this.GetFirstFreePrinter(printersToUse);
                if (firstFreePrinter != null)
                {
                    return new List<CitizenPrinter>() { firstFreePrinter };
                }
                else
                {
                    ICollection<CitizenPrinter> printersNoPieces = this.GetAllAvailablePrintersForThisChannel();
                    if (printersNoPieces.Count > 0)
                    {
                        // Ritorna la prima con un remaining print a 0 a caso
                        return printersNoPieces.Take(1).ToList();
                    }
                }

                // Reached only when both the model group and the available printers are empty.
                return new List<CitizenPrinter>();
            }
        }

        /// <summary>
        /// Panorama and ID photo card channels are fixed at 300 DPI. High-density-speed profiles
        /// get 600 DPI when every default printer supports print speed, and since All is true on an
        /// empty collection, having no printers also gives 600. A null result lets the base DPI
        /// apply.
        /// </summary>
        private int? GetDpiBase()
        {
            CitizenOutputProfile cop = this.OutputProfile as CitizenOutputProfile;

            if (this.IsPanorama)
            {
                return 300; //sempre 300...
            }

            if (this.IsIDPhotoCard)
            {
                return 300;
            }

            if (cop.HighDensitySpeed)
            {
                ICollection<CitizenPrinter> printers = this.GetDefaultPrinters(1);
                if (printers.All(x => x.SupportsPrintSpeed))
                {
                    return 600;
                }
            }

            return null;
        }

        /// <summary>
        /// Serials currently in the print queue are intersected with the candidates, keeping the
        /// queue's order. The first candidate not in that set is returned, so caller order decides
        /// priority. If every candidate is busy, the one matching the first busy serial is
        /// returned. With nothing busy, or an empty queue, the first candidate is returned, and it
        /// is null only for an empty input.
        /// </summary>
        private CitizenPrinter GetFirstFreePrinter(IEnumerable<CitizenPrinter> printers)
        {
            // Filtro tutte le stampanti in stampa
            List<string> serialNumbers = PrinterQueueDocument.GetInPrintingSerialNumbers(int.MaxValue).Intersect(printers.Select(x => x.SerialNumber)).ToList();
            if (serialNumbers.Count > 0)
            {
                // ritorno la prima stampante libera
                foreach (CitizenPrinter printer in printers)
                {
                    if (!serialNumbers.Contains(printer.SerialNumber))
                    {
                        return printer;
                    }
                }

                return printers.FirstOrDefault(x => x.SerialNumber.Equals(serialNumbers.First(), StringComparison.OrdinalIgnoreCase));
            }

            // Se non ne ho trovato uno libero ritorno il primo in assoluto
            return printers.FirstOrDefault();
        }

        /// <summary>
        /// Reads the profile's semicolon-separated serial list, lower-cases it before lookup and
        /// skips serials that do not resolve. For example, "AB1;CD2" looks up "ab1" and "cd2", and
        /// an empty setting gives an empty list.
        /// </summary>
        private List<CitizenPrinter> GetPrintersForPanorama()
        {
            List<CitizenPrinter> printersForPanorama = new List<CitizenPrinter>();

            CitizenOutputProfile cp = (CitizenOutputProfile)this.OutputProfile;
            if (String.IsNullOrEmpty(cp.PrintersForPanorama))
            {
                return printersForPanorama;
            }

            string[] printers = cp.PrintersForPanorama.ToLowerInvariant().Split(';');
            foreach (string serialNumber in printers)
            {
                CitizenPrinter printer = CitizenHelper.GetPrinterBySerialNumber(serialNumber);
                if (printer != null)
                {
                    printersForPanorama.Add(printer);
                } 
            }

            return printersForPanorama;
        }
    }
}
