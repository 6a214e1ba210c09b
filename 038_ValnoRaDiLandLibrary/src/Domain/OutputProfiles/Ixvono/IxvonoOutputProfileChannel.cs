/*
 * Models one XPO-persisted Ixvono print channel, which is a media size on an IxvonoOutputProfile,
 * and decides which registered printers can serve it. Most printer lookups go through
 * GetAllAvailablePrintersForThisChannel, which narrows the profile's registered printers by paper
 * media type, fixed-printer setting, 2-inch-cut limits, media size, profile printer model and
 * panorama list, with fallbacks when nothing is left. GetPrintersFilteredByCheaperDeviceID and
 * GetDefaultPrinters build on that list to choose the printers for a job. Their result drives DPI,
 * prints per sheet, remaining prints, availability and the ready-to-print listings. On the main
 * path the paper-type list is cached under Locker.
 */
using DevExpress.Xpo;
using ValnoRa.Base;
using static ValnoRa.Base.Lang;
using ValnoRa.Base.Logging;
using ValnoRa.Base.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace ValnoRa.DiLand.Library.Domain.OutputProfiles.Ixvono {
    /// <summary>
    /// ParentTable inheritance stores this channel's persistent fields in the parent
    /// OutputProfileChannel table rather than in a table of its own.
    /// </summary>
    [MapInheritance(MapInheritanceType.ParentTable)]
    public class IxvonoOutputProfileChannel : OutputProfileChannel {

        /// <summary>
        /// Holds the paper types worked out on the main path of GetPaperTypes. It stays null until
        /// the first full computation, and it is read and written only inside lock (Locker).
        /// </summary>
        private List<PaperType> cachedPaperTypes;

        private readonly CspStatApi ixvonoApi = new CspStatApi();

        public IxvonoOutputProfileChannel(Session session) : base(session) { }

        /// <summary>
        /// Builds a fixed-size channel: min and max are set to the same height and width, and
        /// IsVariable is false. For example, 152 by 102 mm gives MinHeightInMm = MaxHeightInMm =
        /// 152 and MinWidthInMm = MaxWidthInMm = 102.
        /// </summary>
        public IxvonoOutputProfileChannel(Session session, IxvonoMediaSize mediaSize, double heightInMm, double widthInMm, int numberOfPanoramaDiv = 0) : base(session) {
            MediaSize = mediaSize;
            IsVariable = false;
            MinHeightInMm = heightInMm;
            MaxHeightInMm = heightInMm;
            MinWidthInMm = widthInMm;
            MaxWidthInMm = widthInMm;
            NumberOfPanoramaDiv = numberOfPanoramaDiv;
        }
        /// <summary>
        /// Informa se é uma impressora que pode ser alterada sua configuração manualmente no Printol
        /// Está condição é informada pela CSP
        /// </summary>
        public bool CanChangePrinterManually {
            get {
                // Casts the owning profile to IxvonoOutputProfile, so the channel must belong to
                // that profile type or the cast throws InvalidCastException.
                return ((IxvonoOutputProfile)OutputProfile).CanChangePrinterManually;
            }
        }

        public bool CanSplitBetweenPrinters {
            get {
                // Read by GetDefaultPrinters and GetRemainingPrints to choose between spreading a
                // job over several printers and using a single one.
                return ((IxvonoOutputProfile)OutputProfile).CanSplitBetweenPrinters;
            }
        }
        /// <summary>
        /// [NonPersistent] keeps this value out of an XPO column. It is kept through the
        /// custom-property accessors instead, like the other NonPersistent properties here.
        /// </summary>
        [NonPersistent]
        [Exportable]
        public int Columns {
            get {
                return GetCustomPropertyValue<int>("Columns");
            }
            set {
                SetCustomPropertyValue<int>("Columns", value);
            }
        }

        [Exportable]
        public int CreaseNumOfCreaseLine {
            get {
                return GetPropertyValue<int>("CreaseNumOfCreaseLine");
            }
            set {
                SetPropertyValue<int>("CreaseNumOfCreaseLine", value);
            }
        }

        [Exportable]
        public int CreaseNumOfPerPos {
            get {
                return GetPropertyValue<int>("CreaseNumOfPerPos");
            }
            set {
                SetPropertyValue<int>("CreaseNumOfPerPos", value);
            }
        }

        [Exportable]
        public int CreasePitchOfPerPos {
            get {
                return GetPropertyValue<int>("CreasePitchOfPerPos");
            }
            set {
                SetPropertyValue<int>("CreasePitchOfPerPos", value);
            }
        }

        [Exportable]
        public String CreasePosOfCreaseLine {
            get {
                return GetPropertyValue<String>("CreasePosOfCreaseLine");
            }
            set {
                SetPropertyValue<String>("CreasePosOfCreaseLine", value);
            }
        }

        /// <summary>
        /// Parses the semicolon-separated CreasePosOfCreaseLine into integers. For example,
        /// "10;20;;35" gives [10, 20, 35], because empty entries are dropped. A null or empty
        /// string gives an empty array, and a non-numeric entry makes int.Parse throw
        /// FormatException.
        /// </summary>
        public int[] CreasePosOfCreaseLineArray {
            get {
                if (StringUtils.IsNullOrEmpty(CreasePosOfCreaseLine)) {
                    return new int[0];
                }
                string[] creasePosOfCreaseLineArray = CreasePosOfCreaseLine.Split(new[] { ";" }, StringSplitOptions.RemoveEmptyEntries);
                return Array.ConvertAll(creasePosOfCreaseLineArray, x => int.Parse(x));
            }
        }

        [Exportable]
        public int CreasePrintAdditionalOffset {
            get {
                return GetPropertyValue<int>("CreasePrintAdditionalOffset");
            }
            set {
                SetPropertyValue<int>("CreasePrintAdditionalOffset", value);
            }
        }

        /// <summary>
        /// Resolution are in DPI.
        /// </summary>
        [Exportable]
        [DomainField("S_Config_IxvonoOutputProfile_IxvonoResolution", DomainFieldType.IxvonoChannelResolution)]
        public int IxvonoResolution {
            // Besides storing the resolution, the setter copies it into DpiX and DpiY. GetDpiX and
            // GetDpiY can still return another value when GetDpiBase forces 300 or 600.
            get {
                return GetPropertyValue<int>("IxvonoResolution");
            }
            set {
                SetPropertyValue<int>("IxvonoResolution", value);
                int val = value;
                DpiX = val;
                DpiY = val;
            }
        }

        /// <summary>
        /// Holds semicolon-separated printer serial numbers. When any of them resolve,
        /// GetFixedPrintersByConfiguration uses them to replace the profile's registered printers
        /// in both printer-list methods.
        /// </summary>
        [DomainField("S_Config_OutputProfileChannels_Ixvono_FixedPrinter", DomainFieldType.IxvonoPrinters)]
        [NonPersistent]
        public string FixedPrinter {
            get {
                return GetCustomPropertyValue<string>("FixedPrinter");
            }
            set {
                SetCustomPropertyValue<string>("FixedPrinter", value);
            }
        }

        public bool HasToApply2InchCut {
            get {
                // The 2x4 and 2x4P5 sizes return true here in spite of the array's name.
                IxvonoMediaSize[] noCutMediaSizes = {
                    IxvonoMediaSize.VALNORA_CSP_2x4,
                    IxvonoMediaSize.VALNORA_CSP_2x4P5
                };
                if (noCutMediaSizes.Contains(MediaSize)) {
                    return true;
                }
                // The cut applies to those two sizes, to VALNORA_CSP_2x6, and whenever the base
                // class reports Is2Inch. When it is true, printer lists drop tower-controller
                // printers and DP_QW410.
                return Is2Inch || MediaSize == IxvonoMediaSize.VALNORA_CSP_2x6;
            }
        }

        public override int HotFolderQuantityMultiple {
            get {
                // VALNORA_CSP_2x6 is the only size that forces hot-folder quantities in multiples
                // of 2. Every other size uses 1.
                if (MediaSize == IxvonoMediaSize.VALNORA_CSP_2x6) {
                    return 2;
                }
                return 1;
            }
        }

        public override bool IsAvailableInPhotoBookPlusD {
            get {
                // Only these nine media sizes make the channel eligible for PhotoBookPlusD. Every
                // other size returns false.
                var supportedMediaSizes = new[] {
                    IxvonoMediaSize.VALNORA_CSP_4x4_ON_8x4,
                    IxvonoMediaSize.VALNORA_CSP_6x4_ON_8x4,
                    IxvonoMediaSize.CSP_8x4,
                    IxvonoMediaSize.CSP_8x5,
                    IxvonoMediaSize.CSP_6x8,
                    IxvonoMediaSize.CSP_8x6,
                    IxvonoMediaSize.CSP_8x8,
                    IxvonoMediaSize.CSP_8x10,
                    IxvonoMediaSize.CSP_8x12,
                };
                return supportedMediaSizes.Contains(MediaSize);
            }
        }

        public override bool IsDuplex {
            get {
                // Duplex is detected from the channel Name alone, case-insensitively. For example,
                // "20x30 Duplex" and "20x30 duplex" both match.
                return Name.ToLowerInvariant().Contains("duplex".ToLowerInvariant());
            }
        }

        public override bool IsIDPhotoCard {
            get {
                return MediaSize == IxvonoMediaSize.VALNORA_PCCR80;
            }
        }

        public override bool IsPanorama {
            get {
                // Panorama is detected from the Name alone, case-insensitively. It then affects
                // DPI, partial matte, availability, visibility and which printers are chosen.
                return Name.ToLowerInvariant().Contains("panorama".ToLowerInvariant());
            }
        }

        /// <summary>
        /// Media Size in IXVONO format.
        /// Example4x6 is CSP_4x6 or 4x6 (It's not important here, but it's important on PositionCSP).
        /// </summary>
        [Exportable]
        public IxvonoMediaSize MediaSize {
            get {
                return GetPropertyValue<IxvonoMediaSize>("MediaSize");
            }
            set {
                SetPropertyValue<IxvonoMediaSize>("MediaSize", value);
            }
        }

        [NonPersistent]
        [Exportable]
        public int NumberOfPanoramaDiv {
            get {
                return GetCustomPropertyValue<int>("NumberOfPanoramaDiv");
            }
            set {
                SetCustomPropertyValue<int>("NumberOfPanoramaDiv", value);
            }
        }

        public override int PrintsPerSheet {
            get {
                // When a default printer exists, its own images-per-page figure for this media
                // size wins. The switch below is used only when no printer can be chosen.
                IxvonoPrinter printer = GetDefaultPrinters(1).FirstOrDefault();
                if (printer != null) {
                    return printer.GetImagesPerPageByMediaSize(MediaSize);
                }
                // Fallback counts per sheet: 2 for 6x8, 8x6, 8x5 and the two 8x6/8x5 composites,
                // and 3 for 8x4 and its three composites. For example, VALNORA_CSP_4x4_ON_8x4
                // gives 3, and an unlisted size gives 1.
                switch (MediaSize) {
                case IxvonoMediaSize.CSP_6x8:
                case IxvonoMediaSize.CSP_8x6:
                case IxvonoMediaSize.CSP_8x5:
                    return 2;
                case IxvonoMediaSize.CSP_8x4:
                case IxvonoMediaSize.VALNORA_CSP_4x4_ON_8x4:
                case IxvonoMediaSize.VALNORA_CSP_6x4_ON_8x4:
                case IxvonoMediaSize.VALNORA_CSP_3_9x4x2_ON_8x4:
                    return 3;
                case IxvonoMediaSize.VALNORA_CSP_3_9x6x2_ON_8x6:
                case IxvonoMediaSize.VALNORA_CSP_5x7_ON_8x5:
                    return 2;
                default:
                    return 1;
                }
            }
        }

        [NonPersistent]
        [DomainField("S_Config_OutputProfileChannels_Ixvono_RotateImagesWithFrame", DomainFieldType.Boolean)]
        [Exportable]
        public bool RotateImagesWithFrame {
            get {
                return GetCustomPropertyValue<bool>("RotateImagesWithFrame");
            }
            set {
                SetCustomPropertyValue<bool>("RotateImagesWithFrame", value);
            }
        }

        [NonPersistent]
        [Exportable]
        public int Rows {
            get {
                return GetCustomPropertyValue<int>("Rows");
            }
            set {
                SetCustomPropertyValue<int>("Rows", value);
            }
        }

        [Exportable]
        public int Slitter {
            get {
                return GetPropertyValue<int>("Slitter");
            }
            set {
                SetPropertyValue<int>("Slitter", value);
            }
        }

        public override bool SupportedByAlviVik {
            get {
                var supportedNames = new[] { "10x15" };
                // The match is exact and case-sensitive, so only a Name of exactly "10x15" counts.
                return supportedNames.Contains(Name);
            }
        }

        public override bool SupportsAutoMinQuantityAndIncrement {
            get {
                // Only the first default printer matters. When there is none, or its DeviceID is
                // not CXW, DS80DUP_DEF or DP_DS820DX, the result is false.
                IxvonoPrinter firstPrinter = GetDefaultPrinters(1).FirstOrDefault();
                if (firstPrinter != null) {
                    var deviceIDsForChanging = new[] { IxvonoDeviceIDs.CXW, IxvonoDeviceIDs.DS80DUP_DEF, IxvonoDeviceIDs.DP_DS820DX };
                    if (deviceIDsForChanging.Contains(firstPrinter.DeviceID)) {
                        // PrintsPerSheet calls GetDefaultPrinters again, so the printer it uses
                        // may differ from firstPrinter when the random fallback in
                        // GetDefaultPrinters is reached.
                        return PrintsPerSheet > 1;
                    }
                }
                return false;
            }
        }

        public override bool SupportsGetReadyToPrintOutputProfileChannels {
            get {
                return CanChangePrinterManually;
            }
        }

        public override bool SupportsPartialMatte {
            get {
                // Panorama and duplex channels exclude partial matte. This result also decides
                // whether GetFields and GetPrintToolFields add the partial-matte fields.
                if (IsPanorama) {
                    return false;
                }
                if (IsDuplex) {
                    return false;
                }
                return true;
            }
        }

        [NonPersistent]
        [Exportable]
        public bool UseExactMeasures {
            get {
                return GetCustomPropertyValue<bool>("UseExactMeasures");
            }
            set {
                SetCustomPropertyValue<bool>("UseExactMeasures", value);
            }
        }

        public override Size ConvertToChannelSize(Size sourceSize) {
            // Uses the channel's minimum width and height as the target and lets
            // SizeUtils.GetAdjustedSize fit sourceSize against it.
            Size channelSize = new Size(MinWidth, MinHeight);
            return SizeUtils.GetAdjustedSize(channelSize, sourceSize);
        }

        public override IEnumerable<ReadyToPrintOutputProfileChannel> GetAllReadyToPrintOutputProfileChannels(int noOfRequiredPrints, PaperType paperType) {
            List<ReadyToPrintOutputProfileChannel> output = new List<ReadyToPrintOutputProfileChannel>();
            // Lists every available printer across all models (limitOnFirstModel false) with no
            // suggestion marking. The argument values do not filter this list.
            foreach (var printer in GetAllAvailablePrintersForThisChannel(limitOnFirstModel: false)) {
                bool isSuggested = false;
                output.Add(new ReadyToPrintOutputProfileChannel(
                    LocManager.GetString("S_ReadyToPrintOutputProfileChannelsLine", Name /*0*/, printer.ReadableDeviceName /*1*/, printer.SerialNumber /*2*/, printer.GetRemainingPrintsPerMediaSize(MediaSize) /*3*/),
                    this,
                    printer.ReadableDeviceName,
                    printer.SerialNumber,
                    isSuggested
                ));
            }
            return output;
        }

        public Size GetChannelSize(string parameter) {
            // The fallback is MaxWidth and MaxHeight, and the return line converts it as if it
            // were in millimetres. A printer chosen from the parameter, or the default printers
            // when the parameter is empty, overrides it with its own size for this media.
            Size channelSizeInMm = new Size(MaxWidth, MaxHeight);
            IxvonoPrinter printer = GetPrintersToUse(parameter, 0).FirstOrDefault();
            if (printer != null) {
                channelSizeInMm = printer.GetChannelSize(MediaSize);
            }
            // Converts millimetres to pixels through inches (1 in = 25.4 mm). For example, 152.4
            // mm at 300 dpi gives 152.4 / 25.4 * 300 = 1800 px.
            return new Size(channelSizeInMm.Width / 25.4 * GetDpiX(), channelSizeInMm.Height / 25.4 * GetDpiX());
        }

        public override string GetColorProfile(OrderLine orderLine) {
            return null;
        }

        /// <summary>
        /// Informa ajuste em mm
        /// </summary>
        /// <returns></returns>
        public override double GetCreaseOffsetAdjustment() {
            // Returns an adjustment in mm. It is 5 for the 8x8, 8x12 and 8x6-on-8x8 LF sizes, and
            // 0 for 8x10_75_LF and for every other size.
            switch (MediaSize) {
            case IxvonoMediaSize.VALNORA_CSP_8x10_75_LF:
                return 0;
            case IxvonoMediaSize.VALNORA_CSP_8x8_LF:
            case IxvonoMediaSize.VALNORA_CSP_8x12_LF:
            case IxvonoMediaSize.VALNORA_CSP_8x6_ON_8x8_LF:
                return 5;
            default:
                return 0;
            }
        }

        public IxvonoDeviceIDs? GetIxvonoDeviceIDToUse(OrderLine orderLine) {
            // Uses the first printer after GetPrintersToUse sorts by ShortIdentifier and then
            // SerialNumber. The result is null when the order line's parameter and the defaults
            // give no printer.
            IxvonoPrinter printer = GetPrintersToUse(orderLine.OutputProfileChannelParameter, 0).FirstOrDefault();
            if (printer != null) {
                return printer.DeviceID;
            }
            return null;
        }

        public override int GetDpiX() {
            // A forced DPI from GetDpiBase, such as 300 for panorama, takes precedence. When it is
            // null, the base class value is used. GetDpiY follows the same rule.
            int? dpiBase = GetDpiBase();
            if (dpiBase != null) {
                return dpiBase.Value;
            }
            return base.GetDpiX();
        }

        public override int GetDpiY() {
            int? dpiBase = GetDpiBase();
            if (dpiBase != null) {
                return dpiBase.Value;
            }
            return base.GetDpiY();
        }

        public override string GetFields() {
            // Appends the partial-matte field pair only when SupportsPartialMatte is true, so
            // panorama and duplex channels never expose those fields.
            var fields = SupportsPartialMatte ? ",PartialMatteHorizontalImage+PartialMatteVerticalImage" : string.Empty;
            return "Name,IxvonoResolution+JpegQuality,FixedPrinter,DefaultHorizontalFrame+DefaultVerticalFrame,RotateImagesWithFrame" + fields;
        }

        public Size GetPanoramaSize() {
            // Returns fixed pixel sizes for 6x8/8x6, 8x10 and 8x12 only. Every other media size
            // gives Size.Empty, which callers can use to tell that no panorama size is defined.
            switch (MediaSize) {
            case IxvonoMediaSize.CSP_6x8:
            case IxvonoMediaSize.CSP_8x6:
                return new Size(2436, 1844);
            case IxvonoMediaSize.CSP_8x10:
                return new Size(3036, 2448);
            case IxvonoMediaSize.CSP_8x12:
                return new Size(3636, 2448);
            default:
                return Size.Empty;
            }
        }

        public override ICollection<PaperType> GetPaperTypes() {
            // The cached list is copied with ToList, so callers can change what they get back
            // without touching the cache.
            lock (Locker) {
                if (cachedPaperTypes != null) {
                    return cachedPaperTypes.ToList();
                }
            }
            List<PaperType> paperTypes = new List<PaperType>();
            // This early return and the next two skip the cache, so ID-photo, AlviVik-only and
            // SuperMatte channels rebuild their short list on every call.
            if (IsIDPhotoCard) {
                paperTypes.Add(PaperType.Undefined);
                return paperTypes;
            }
            if (IxvonoHelper.RequiresOnlyAlviVikPrinters) {
                paperTypes.Add(PaperType.Glossy);
                paperTypes.Add(PaperType.Matte);
                return paperTypes;
            }
            // A SuperMatte channel offers Glossy only.
            if (PaperMediaType == PaperMediaType.SuperMatte) {
                paperTypes.Add(PaperType.Glossy);
                return paperTypes;
            }

            // Glossy and Matte are always offered on the main path. FineMatte and Luster are added
            // only when their domain feature flag is on and the first available printer of the
            // first model supports them.
            paperTypes.Add(PaperType.Glossy);
            paperTypes.Add(PaperType.Matte);
            var printers = GetAllAvailablePrintersForThisChannel(limitOnFirstModel: true);
            if (printers != null) {
                var firstPrinter = printers.FirstOrDefault();
                if (firstPrinter != null) {
                    if (DomainFeatures.IxvonoFineMatte && firstPrinter.SupportsFineMatte) {
                        paperTypes.Add(PaperType.FineMatte);
                    }
                    if (DomainFeatures.IxvonoLuster && firstPrinter.SupportsLuster) {
                        paperTypes.Add(PaperType.Luster);
                    }
                }
            }

            // Brameren labs always offer FineMatte and Luster, even when the feature flags or the
            // first printer would not; the Contains checks prevent duplicates.
            if (IxvonoHelper.IsBramerenLab) {
                if (!paperTypes.Contains(PaperType.FineMatte)) {
                    paperTypes.Add(PaperType.FineMatte);
                }
                if (!paperTypes.Contains(PaperType.Luster)) {
                    paperTypes.Add(PaperType.Luster);
                }
            }

            // cache
            lock (Locker) {
                // The cached copy is filled in only after the main path finishes. Two threads may
                // both compute the list, but the last one to write simply overwrites with the same
                // content.
                cachedPaperTypes = paperTypes.ToList();
            }
            return paperTypes;
        }

        /// <summary>
        /// Filtra as impressoras de acordo com a mais barata. Não é necessário filtrar MediaSize, pois todas as 
        /// impressoras passadas por essa função já são pelo MediaSize.
        /// </summary>
        /// <param name="noOfRequiredPrints"></param>
        /// <returns></returns>
        public ICollection<IxvonoPrinter> GetPrintersFilteredByCheaperDeviceID(int noOfRequiredPrints) {
            // Any count of zero or less becomes int.MinValue, so the remaining-prints test below
            // accepts every printer. For example, 0 keeps a printer with 0 prints left, while 50
            // drops one with 40 left.
            if (noOfRequiredPrints <= 0) {
                noOfRequiredPrints = int.MinValue;
            }
            var availablePrinters = GetAllAvailablePrintersForThisChannel(limitOnFirstModel: true);
            if (availablePrinters.Count > 0) {
                IxvonoPrinter firstPrinter = availablePrinters.FirstOrDefault();
                if (firstPrinter != null) {
                    // Keeps printers with the same DeviceID and InstalledMediaSize as the first
                    // available printer, then orders them by RemainingPrints ascending. For
                    // example, printers with 300, 80 and 150 left come back in the order 80, 150,
                    // 300.
                    return availablePrinters
                        .Where(p => p.DeviceID == firstPrinter.DeviceID && p.InstalledMediaSize == firstPrinter.InstalledMediaSize && p.GetRemainingPrintsPerMediaSize(MediaSize) >= noOfRequiredPrints)
                        .OrderBy(x => x.RemainingPrints).ToList();
                }
            }
            return new List<IxvonoPrinter>();
        }

        /// <summary>
        /// The parameter is a comma-separated list of serial numbers. Duplicates are removed and
        /// unknown serials are skipped. An empty parameter falls back to GetDefaultPrinters with
        /// the given count and split flag.
        /// </summary>
        public ICollection<IxvonoPrinter> GetPrintersToUse(string outputProfileChannelParameter, int noOfRequiredPrints, bool? split = null) {
            List<IxvonoPrinter> printers = new List<IxvonoPrinter>();
            var val = outputProfileChannelParameter;
            if (!String.IsNullOrEmpty(val)) {
                foreach (string serialNumber in val.Split(',').Distinct()) {
                    var printer = IxvonoHelper.GetPrinterBySerialNumber(serialNumber);
                    if (printer != null) {
                        printers.Add(printer);
                    }
                }
            } else {
                printers.AddRange(GetDefaultPrinters(noOfRequiredPrints, split));
            }
            printers = printers.OrderBy(x => x.ShortIdentifier).ThenBy(x => x.SerialNumber).ToList(); // We need sort because Linq might return randomly.
            return printers;
        }

        public override string GetPrintToolDefaultDescription() {
            // The seven A-size media sizes listed below give the "A4 media" description. Every
            // other size returns null.
            var mediaSizesForA4OrLetter = new IxvonoMediaSize[]
                {
                    IxvonoMediaSize.CSP_A5,
                    IxvonoMediaSize.CSP_A5x2,
                    IxvonoMediaSize.CSP_A4x5,
                    IxvonoMediaSize.CSP_A4x6,
                    IxvonoMediaSize.CSP_A4x8,
                    IxvonoMediaSize.CSP_A4x10,
                    IxvonoMediaSize.CSP_A4,
                };
            if (mediaSizesForA4OrLetter.Contains(MediaSize)) {
                return "A4 media";
            }
            return null;
        }

        public override string GetPrintToolFields() {
            var fields = SupportsPartialMatte ? ",PartialMatteHorizontalImage+PartialMatteVerticalImage" : string.Empty;
            return "Name,DefaultHorizontalFrame+DefaultVerticalFrame,RotateImagesWithFrame" + fields;
        }

        public override IEnumerable<ReadyToPrintOutputProfileChannel> GetReadyToPrintOutputProfileChannels(int noOfRequiredPrints, PaperType paperType) {
            List<ReadyToPrintOutputProfileChannel> output = new List<ReadyToPrintOutputProfileChannel>();
            // The whole listing depends on having at least one default printer. Without one the
            // result is empty, even if other printers are available.
            var suggestedPrinters = GetDefaultPrinters(noOfRequiredPrints);
            if (suggestedPrinters != null && suggestedPrinters.Count > 0) {
                var readyPrinters = GetAllAvailablePrintersForThisChannel(limitOnFirstModel: false);
                foreach (var printer in readyPrinters) {
                    // A printer is marked suggested when its serial matches a default printer's
                    // serial, ignoring case.
                    bool isSuggested = suggestedPrinters.Any(x => x.SerialNumber.Equals(printer.SerialNumber, StringComparison.OrdinalIgnoreCase));
                    output.Add(new ReadyToPrintOutputProfileChannel(
                        LocManager.GetString("S_ReadyToPrintOutputProfileChannelsLine", Name /*0*/, printer.ReadableDeviceName /*1*/, printer.SerialNumber /*2*/, printer.GetRemainingPrintsPerMediaSize(MediaSize) /*3*/),
                        this,
                        printer.ReadableDeviceName,
                        printer.SerialNumber,
                        isSuggested
                    ));
                }
            }
            return output;
        }

        public override int GetRemainingPrints(int noOfRequiredPrints) {
            // Looks only at printers of the first available model and media with no minimum count.
            // With splitting, the result is the total across printers; without it, the largest
            // single printer. For example, printers with 100 and 40 prints left give 140 or 100.
            var selectedPrinters = GetPrintersFilteredByCheaperDeviceID(noOfRequiredPrints: 0);
            if (selectedPrinters.Count > 0) {
                if (CanSplitBetweenPrinters) {
                    return selectedPrinters.Sum(x => x.GetRemainingPrintsPerMediaSize(MediaSize));
                } else {
                    return selectedPrinters.Max(x => x.GetRemainingPrintsPerMediaSize(MediaSize));
                }
            }
            return 0;
        }

        public override bool HasToCheckRemainingPrints() {
            // Remaining prints are checked only when the CSP does not allow manual printer
            // changes.
            return !CanChangePrinterManually;
        }

        public override bool IsAvailable() {
            // Panorama channels are hidden unless the IxvonoPanorama feature is on, both here and
            // in IsVisibleInProductSelection.
            if (IsPanorama && !DomainFeatures.IxvonoPanorama) {
                return false;
            }

            if (this.OutputProfile.VerifyRemainingPrints) {
                // With verification on, the channel is available only if GetRemainingPrints
                // reports at least one print left. Otherwise one matching printer of the first
                // model is enough.
                return GetRemainingPrints(0) > 0;
            } else {
                var selectedPrinters = GetPrintersFilteredByCheaperDeviceID(noOfRequiredPrints: 0);
                return selectedPrinters.Count > 0;
            }
        }

        public bool IsChannelPossible() {
            // Non-duplex channels are always possible. Duplex channels must match one of these
            // exact names, and the match is case-sensitive.
            if (IsDuplex) {
                var possibleNames = new[] {
                    "9.9x10 Duplex",
                    "9.9x15 Duplex",
                    "9.9x20 Duplex",

                    "10x20 Duplex",
                    "13x18 Duplex",
                    "13x20 Duplex",

                    "15x20 Duplex",

                    "20x20 Duplex",
                    "20x25 Duplex",
                    "20x30 Duplex",
                };
                return possibleNames.Contains(Name);
            }
            return true;
        }

        public override bool IsVisibleInProductSelection() {
            if (IsPanorama && !DomainFeatures.IxvonoPanorama) {
                return false;
            }

            // Uses GetAllPrintersForThisChannel, which takes the helper's GetPrintersByMediaSize
            // instead of GetAvailablePrintersByMediaSize and applies no 2-inch-cut filter. The
            // tower-controller check below takes the place of that filter.
            var printersForChannel = GetAllPrintersForThisChannel(limitOnFirstModel: true);
            if (printersForChannel.Count > 0) {
                IxvonoPrinter firstPrinter = printersForChannel.FirstOrDefault();
                if (firstPrinter != null) {
                    // A channel needing the 2-inch cut is hidden when the first printer is behind
                    // a tower controller.
                    if (firstPrinter.IsFromTowerController && HasToApply2InchCut) {
                        return false;
                    }
                    if (firstPrinter.DeviceID == IxvonoDeviceIDs.VALNORA_FARGO) {
                        // For VALNORA_FARGO, visibility depends only on the first printer having
                        // prints left.
                        return firstPrinter.RemainingPrints > 0;
                    }
                    // Otherwise the channel is visible only if the first printer's model with the
                    // same installed media is still present after filtering.
                    printersForChannel = printersForChannel
                        .Where(p => p.DeviceID == firstPrinter.DeviceID && p.InstalledMediaSize == firstPrinter.InstalledMediaSize).ToList();
                }
            }
            return printersForChannel.Count > 0;
        }

        public override void Log(Logger logger) {
            var printers = GetAllAvailablePrintersForThisChannel(limitOnFirstModel: true);
            // Writes the channel name, media size and the serials of the first-model available
            // printers, so an empty list shows as nothing after the colon.
            logger.Info(Name + " => " + MediaSize + ": " + string.Join(", ", printers.Select(x => x.SerialNumber)));
        }

        /// <summary>
        /// The main printer-selection pipeline. It calls GetAllPrintersForThisChannel only as a
        /// fallback, and GetDefaultPrinters, GetPaperTypes, Log and the listing methods all depend
        /// on it.
        /// </summary>
        private ICollection<IxvonoPrinter> GetAllAvailablePrintersForThisChannel(bool limitOnFirstModel = true) {
            ICollection<IxvonoPrinter> printers;
            IxvonoOutputProfile outputProfile = (IxvonoOutputProfile)OutputProfile;
            List<IxvonoPrinter> registeredPrinters = outputProfile.GetRegisteredPrinters(true);
            // Keeps only printers whose supported paper media type equals this channel's, so a
            // SuperMatte channel sees only SuperMatte printers.
            registeredPrinters = registeredPrinters.Where(x => x.GetSupportedPaperMediaType() == PaperMediaType).ToList();
            var fixedPrinters = GetFixedPrintersByConfiguration();
            // Configured fixed printers replace the list completely, after the media-type filter,
            // so they are not filtered by paper media type.
            if (fixedPrinters.Count > 0) {
                registeredPrinters.Clear();
                registeredPrinters.AddRange(fixedPrinters);
            }
            // Channels needing the 2-inch cut exclude tower-controller printers and DP_QW410
            // before media-size matching.
            if (HasToApply2InchCut) {
                registeredPrinters = registeredPrinters
                    .Where(x => !x.IsFromTowerController)
                    .Where(x => x.DeviceID != IxvonoDeviceIDs.DP_QW410).ToList();
            }
            // Duplex channels ask the helper for duplex printers and all others for single-side
            // printers. limitOnFirstModel is passed through so the helper can keep a single model.
            printers = IxvonoHelper.GetAvailablePrintersByMediaSize(registeredPrinters, MediaSize, IsDuplex ? IxvonoPrinterType.Duplex : IxvonoPrinterType.SingleSide, IsPanorama, limitOnFirstModel);
            // DILAND (the unset default) and DS80DUP_DEF both mean no single model is enforced; any other profile
            // printer restricts the list to that device ID.
            if (outputProfile.Printer != IxvonoDeviceIDs.DILAND && outputProfile.Printer != IxvonoDeviceIDs.DS80DUP_DEF) {
                printers = printers.Where(x => x.DeviceID == outputProfile.Printer).ToList();
            }
            if (IsPanorama) {
                // Panorama keeps printers that support panorama for this media size. When the
                // profile's PrintersForPanorama lists any printers of the first printer's model,
                // only those serials remain.
                printers = printers.Where(x => x.SupportsPanoramaForMediaSize(MediaSize)).ToList();
                IxvonoPrinter firstPrinter = printers.FirstOrDefault();
                if (firstPrinter != null) {
                    var printersForPanorama = GetPrintersForPanorama().Where(x => x.DeviceID == firstPrinter.DeviceID).ToList();
                    if (printersForPanorama.Count > 0) {
                        printers = printers
                            .Where(x => printersForPanorama.Select(y => y.SerialNumber).Contains(x.SerialNumber)).ToList();
                    }
                }
            }
            // When nothing is left, the first fallback is the non-availability-based list from
            // GetAllPrintersForThisChannel.
            if (printers.Count == 0) {
                printers = GetAllPrintersForThisChannel(limitOnFirstModel);
            }
            if (printers.Count == 0) {
                // The last fallback tries the helper's alternative media sizes in order and stops
                // at the first size with printers. This pass uses registeredPrinters as filtered
                // above and does not reapply the profile Printer or panorama filters.
                foreach (var sizes in IxvonoHelper.GetAlternativeMediaSizesFor(this.MediaSize)) {
                    printers = IxvonoHelper.GetAvailablePrintersByMediaSize(registeredPrinters, sizes, IsDuplex ? IxvonoPrinterType.Duplex : IxvonoPrinterType.SingleSide, IsPanorama, limitOnFirstModel);
                    if (printers.Count > 0) {
                        break;
                    }
                }
            }
            return printers;
        }

        /// <summary>
        /// Follows the same filtering order as GetAllAvailablePrintersForThisChannel, but without
        /// the 2-inch-cut exclusion. It uses GetPrintersByMediaSize and falls back only to
        /// alternative media sizes.
        /// </summary>
        private ICollection<IxvonoPrinter> GetAllPrintersForThisChannel(bool limitOnFirstModel = true) {
            ICollection<IxvonoPrinter> printers;
            IxvonoOutputProfile outputProfile = (IxvonoOutputProfile)OutputProfile;
            List<IxvonoPrinter> registeredPrinters = outputProfile.GetRegisteredPrinters(true);
            registeredPrinters = registeredPrinters.Where(x => x.GetSupportedPaperMediaType() == PaperMediaType).ToList();
            var fixedPrinters = GetFixedPrintersByConfiguration();
            if (fixedPrinters.Count > 0) {
                registeredPrinters.Clear();
                registeredPrinters.AddRange(fixedPrinters);
            }
            printers = IxvonoHelper.GetPrintersByMediaSize(registeredPrinters, MediaSize, IsDuplex ? IxvonoPrinterType.Duplex : IxvonoPrinterType.SingleSide, IsPanorama, limitOnFirstModel);
            if (outputProfile.Printer != IxvonoDeviceIDs.DILAND && outputProfile.Printer != IxvonoDeviceIDs.DS80DUP_DEF) {
                printers = printers.Where(x => x.DeviceID == outputProfile.Printer).ToList();
            }
            if (IsPanorama) {
                printers = printers.Where(x => x.SupportsPanoramaForMediaSize(MediaSize)).ToList();
                IxvonoPrinter firstPrinter = printers.FirstOrDefault();
                if (firstPrinter != null) {
                    var printersForPanorama = GetPrintersForPanorama().Where(x => x.DeviceID == firstPrinter.DeviceID).ToList();
                    if (printersForPanorama.Count > 0) {
                        printers = printers
                            .Where(x => printersForPanorama.Select(y => y.SerialNumber).Contains(x.SerialNumber)).ToList();
                    }
                }
            }
            if (printers.Count == 0) {
                foreach (var sizes in IxvonoHelper.GetAlternativeMediaSizesFor(this.MediaSize)) {
                    printers = IxvonoHelper.GetPrintersByMediaSize(registeredPrinters, sizes, IsDuplex ? IxvonoPrinterType.Duplex : IxvonoPrinterType.SingleSide, IsPanorama, limitOnFirstModel);
                    if (printers.Count > 0) {
                        break;
                    }
                }
            }
            return printers;
        }

        /// <summary>
        /// Retorna lista de máquinas pré-definidas como default para imprimir, de acordo com o ChannelProfile
        /// </summary>
        /// <returns></returns>
        private ICollection<IxvonoPrinter> GetDefaultPrinters(int noOfRequiredPrints, bool? split = null) {
            // When split is null, the profile's CanSplitBetweenPrinters decides.
            bool shouldSplit = split.GetValueOrDefault(CanSplitBetweenPrinters);
            if (shouldSplit) {
                // With splitting, all first-model printers are returned, ordered by fewest
                // remaining prints. noOfRequiredPrints is not passed on here.
                return GetPrintersFilteredByCheaperDeviceID(noOfRequiredPrints: 0);
            } else {
                var printers = GetPrintersFilteredByCheaperDeviceID(noOfRequiredPrints: 0);
                // Without splitting, one printer is chosen by GetFirstFreePrinter from the
                // first-model list, using the required count.
                IxvonoPrinter lastPrinter = GetFirstFreePrinter(noOfRequiredPrints, printers);
                if (lastPrinter != null) {
                    return new List<IxvonoPrinter> { lastPrinter };
                } else {
                    // When the first-model list is empty, a random available printer is taken,
                    // because ordering by Guid.NewGuid shuffles the list. Repeated calls can
                    // therefore return different printers.
                    var printer = GetAllAvailablePrintersForThisChannel().OrderBy(x => Guid.NewGuid()).ToList();
                    if (printer.Count > 0) {
                        return printer.Take(1).ToList();
                    }
                }
            }
            return new List<IxvonoPrinter>();
        }

        private int? GetDpiBase() {
            var ixvonoOutputProfile = OutputProfile as IxvonoOutputProfile;
            // Panorama and ID-photo-card channels are forced to 300 dpi, and these checks come
            // before the high-density check.
            if (IsPanorama) {
                return 300;
            }
            if (IsIDPhotoCard) {
                return 300;
            }
            if (ixvonoOutputProfile.HighDensitySpeed) {
                var printers = GetDefaultPrinters(1);
                // Forces 600 dpi only when every default printer supports print speed. All is true
                // on an empty list, so no default printer also gives 600.
                if (printers.All(x => x.SupportsPrintSpeed)) {
                    return 600;
                }
            }
            return null;
        }

        /// <summary>
        /// Utilizado para divir entre DS80DUP_PDEF / DS80DUP_NDEF
        /// </summary>
        /// <param name="noOfRequiredPrints"></param>
        /// <param name="printers"></param>
        /// <returns></returns>
        private IxvonoPrinter GetFirstFreePrinter(int noOfRequiredPrints, IEnumerable<IxvonoPrinter> printers) {
            // Orders by GetUsedOn, then by serial as a tiebreaker. This sets which printer counts
            // as first at each step below.
            var orderedPrinters = printers.OrderBy(x => x.GetUsedOn()).ThenBy(x => x.SerialNumber).ToList();
            var printersWithRequiredRemainingPrints = orderedPrinters.Where(x => x.RemainingPrints >= noOfRequiredPrints).ToList();
            var inPrintingPrinterObj = PrinterQueueDocument.GetInPrintingSerialNumbers(int.MaxValue);
            // Keeps the serials of these printers that the printer queue reports as currently
            // printing.
            var inPrintingSerialNumbers = inPrintingPrinterObj.Intersect(printers.Select(x => x.SerialNumber)).ToList();
            if (inPrintingSerialNumbers.Count > 0) {
                // When any of them is busy, the first printer with enough prints that is not
                // printing wins. For example, with A busy and B idle and both having enough
                // prints, B is returned.
                foreach (var printer in printersWithRequiredRemainingPrints) { // Check first with required remaining prints
                    if (!inPrintingSerialNumbers.Contains(printer.SerialNumber)) {
                        return printer;
                    }
                }
            }
            // Otherwise the first printer with enough prints is used. If none has enough, the
            // first printer in usage order is used, and null is returned only for an empty input.
            if (printersWithRequiredRemainingPrints.Count > 0) {
                return printersWithRequiredRemainingPrints.FirstOrDefault();
            }
            return orderedPrinters.FirstOrDefault();
        }

        private ICollection<IxvonoPrinter> GetFixedPrintersByConfiguration() {
            List<IxvonoPrinter> printers = new List<IxvonoPrinter>();
            var val = FixedPrinter;
            if (!String.IsNullOrEmpty(val)) {
                // Uses ';' as the separator, unlike the comma-separated parameter in
                // GetPrintersToUse. Duplicates are not removed, and serials that do not resolve
                // are skipped.
                foreach (string serialNumber in val.Split(';')) {
                    var printer = IxvonoHelper.GetPrinterBySerialNumber(serialNumber);
                    if (printer != null) {
                        printers.Add(printer);
                    }
                }
            }
            return printers;
        }

        /// <summary>
        /// No modo panorama é necessário que as impressoras installedMedia sejam compatíveis
        /// com o primeiro deviceID para evitar impressoras com papeis diferentes.
        /// </summary>
        /// <returns></returns>
        private List<IxvonoPrinter> GetPrintersForPanorama() {
            List<IxvonoPrinter> printers = new List<IxvonoPrinter>();
            IxvonoOutputProfile outputProfile = (IxvonoOutputProfile)OutputProfile;
            if (String.IsNullOrEmpty(outputProfile.PrintersForPanorama)) {
                return printers;
            }
            // Serial numbers are lowercased before lookup. A null or empty PrintersForPanorama
            // returns an empty list, and the panorama filters then leave the printer list
            // unchanged.
            var serialNumbers = outputProfile.PrintersForPanorama.ToLowerInvariant().Split(';');
            foreach (string serialNumber in serialNumbers) {
                var printer = IxvonoHelper.GetPrinterBySerialNumber(serialNumber);
                if (printer != null) {
                    printers.Add(printer);
                }
            }
            return printers;
        }
    }
}
