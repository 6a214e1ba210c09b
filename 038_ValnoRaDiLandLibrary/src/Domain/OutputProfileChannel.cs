/*
 * Persists one output channel of an output profile as a DevExpress XPO object: its page, print,
 * min/max sizes, bleed, tolerances, DPI, JPEG quality, partial-matte images and default frames.
 * The persisted lengths are kept in MeasureUtils' "Px" unit, and the non-persistent mm and inch
 * properties convert to and from them on every read and write. The Min/Max width and height
 * setters call each other to keep minimum and maximum equal while the channel is not variable. DPI
 * and JPEG quality values of zero or less are resolved from the owning OutputProfile by GetDpiX,
 * GetDpiY and GetJpegQuality. The many virtual members return base defaults for subclasses to
 * override, and the channel can generate its default products and list the products that can be
 * created at its size.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using ValnoRa.Base.IO;
using ValnoRa.Base.Utils;
using ValnoRa.DiLand.Library.Domain.Products;
using ValnoRa.Base.Logging;
using ValnoRa.Base;
using DevExpress.Xpo;
using ValnoRa.DiLand.Interfaces;

namespace ValnoRa.DiLand.Library.Domain
{
    /// <summary>
    /// Persistent channel whose lengths are stored as doubles and exposed through converting mm,
    /// inch and pixel views; the Min/Max setters, the IsVariable setter and validation together
    /// enforce that a non-variable channel has one fixed size while a variable one has a range.
    /// </summary>
    [DomainObject("S_Config_OutputProfileChannels_SingularName", "Name,MinHeightInInches,MaxHeightInInches,MinWidthInInches,MaxWidthInInches,MinHeightInMm,MaxHeightInMm,MinWidthInMm,MaxWidthInMm", "Name")]
    public class OutputProfileChannel : DomainObject
    {
        /// <summary>
        /// XPO constructor: the object is bound to the given session, and XPO calls
        /// AfterConstruction only for newly created objects, not for loaded ones.
        /// </summary>
        public OutputProfileChannel(Session session) : base(session) { }

        /// <summary>
        /// Guards the values a channel caches for itself (the paper types of the printer channels).
        /// </summary>
        protected readonly object Locker = new object();

        /// <summary>
        /// Bleed margins are stored in the MeasureUtils "Px" unit; the matching InMm property is
        /// the only form shown with a DomainField, so editors work in millimetres while the stored
        /// value stays in Px.
        /// </summary>
        [Exportable]
        public double BleedBottom
        {
            get { return GetPropertyValue<double>("BleedBottom"); }
            set { SetPropertyValue("BleedBottom", value); }
        }

        /// <summary>
        /// Non-persistent view: each read converts the stored BleedBottom and each write converts
        /// back, so nothing is cached and rounding comes only from MeasureUtils.
        /// </summary>
        [DomainField("S_Config_OutputProfileChannels_BleedBottomInMm", DomainFieldType.Double)]
        [NonPersistent]
        public double BleedBottomInMm
        {
            get { return MeasureUtils.ConvertPxToMm(this.BleedBottom); }
            set { this.BleedBottom = MeasureUtils.ConvertMmToPx(value); }
        }

        [Exportable]
        public double BleedLeft
        {
            get { return GetPropertyValue<double>("BleedLeft"); }
            set { SetPropertyValue("BleedLeft", value); }
        }

        [DomainField("S_Config_OutputProfileChannels_BleedLeftInMm", DomainFieldType.Double)]
        [NonPersistent]
        public double BleedLeftInMm
        {
            get { return MeasureUtils.ConvertPxToMm(this.BleedLeft); }
            set { this.BleedLeft = MeasureUtils.ConvertMmToPx(value); }
        }

        [Exportable]
        public double BleedRight
        {
            get { return GetPropertyValue<double>("BleedRight"); }
            set { SetPropertyValue("BleedRight", value); }
        }

        [DomainField("S_Config_OutputProfileChannels_BleedRightInMm", DomainFieldType.Double)]
        [NonPersistent]
        public double BleedRightInMm
        {
            get { return MeasureUtils.ConvertPxToMm(this.BleedRight); }
            set { this.BleedRight = MeasureUtils.ConvertMmToPx(value); }
        }

        [Exportable]
        public double BleedTop
        {
            get { return GetPropertyValue<double>("BleedTop"); }
            set { SetPropertyValue("BleedTop", value); }
        }

        [DomainField("S_Config_OutputProfileChannels_BleedTopInMm", DomainFieldType.Double)]
        [NonPersistent]
        public double BleedTopInMm
        {
            get { return MeasureUtils.ConvertPxToMm(this.BleedTop); }
            set { this.BleedTop = MeasureUtils.ConvertMmToPx(value); }
        }

        /// <summary>
        /// Persisted flag with no logic of its own here; how it is read is up to the callers.
        /// </summary>
        public bool CanSwitchToAnotherChannel
        {
            get { return GetPropertyValue<bool>("CanSwitchToAnotherChannel"); }
            set { SetPropertyValue("CanSwitchToAnotherChannel", value); }
        }

        public bool CanSwitchToThisChannel
        {
            get { return GetPropertyValue<bool>("CanSwitchToThisChannel"); }
            set { SetPropertyValue("CanSwitchToThisChannel", value); }
        }

        /// <summary>
        /// Trims surrounding whitespace from Name; Name must be set, since Trim is called on it
        /// directly.
        /// </summary>
        public virtual string CreableProductName
        {
            get { return this.Name.Trim(); }
        }

        [Exportable]
        public double CreaseOffsetAdjustment
        {
            get { return GetPropertyValue<double>("CreaseOffsetAdjustment"); }
            set { SetPropertyValue("CreaseOffsetAdjustment", value); }
        }

        /// <summary>
        /// The default frame used for landscape and square images by GetDefaultFrameByOrientation.
        /// </summary>
        [Exportable, ValnoRa.DiLand.Library.Domain.DomainField("S_Config_OutputProfileChannels_HotFolderHorizontalFrameImage", DomainFieldType.Frame)]
        public StandardProductFrame DefaultHorizontalFrame
        {
            get { return GetPropertyValue<StandardProductFrame>("DefaultHorizontalFrame"); }
            set { SetPropertyValue("DefaultHorizontalFrame", value); }
        }

        /// <summary>
        /// Exported as a file placed in the "Frames" folder rather than as a plain value.
        /// </summary>
        [DomainField("S_Config_OutputProfileChannels_HotFolderHorizontalFrameImage", DomainFieldType.FrameImage)]
        [Exportable(FileInFolder = "Frames")]
        public string DefaultHorizontalFrameImage
        {
            get { return GetPropertyValue<string>("DefaultHorizontalFrameImage"); }
            set
            {
                SetPropertyValue("DefaultHorizontalFrameImage", value);
                bool flag = IsLoading;
            }
        }

        [Exportable, ValnoRa.DiLand.Library.Domain.DomainField("S_Config_OutputProfileChannels_HotFolderVerticalFrameImage", DomainFieldType.Frame)]
        public StandardProductFrame DefaultVerticalFrame
        {
            get { return GetPropertyValue<StandardProductFrame>("DefaultVerticalFrame"); }
            set { SetPropertyValue("DefaultVerticalFrame", value); }
        }

        [DomainField("S_Config_OutputProfileChannels_HotFolderVerticalFrameImage", DomainFieldType.FrameImage)]
        [Exportable(FileInFolder = "Frames")]
        public string DefaultVerticalFrameImage
        {
            get { return GetPropertyValue<string>("DefaultVerticalFrameImage"); }
            set
            {
                SetPropertyValue("DefaultVerticalFrameImage", value);
                bool flag = IsLoading;
            }
        }

        /// <summary>
        /// Zero means "use the profile's DPI": AfterConstruction sets it to 0 and GetDpiX falls
        /// back to OutputProfile.DpiX for any value of zero or less.
        /// </summary>
        [DomainField("Dpi X", DomainFieldType.Integer, Mandatory = true)]
        [Exportable]
        public int DpiX
        {
            get { return GetPropertyValue<int>("DpiX"); }
            set { SetPropertyValue("DpiX", value); }
        }

        [DomainField("Dpi Y", DomainFieldType.Integer, Mandatory = true)]
        [Exportable]
        public int DpiY
        {
            get { return GetPropertyValue<int>("DpiY"); }
            set { SetPropertyValue("DpiY", value); }
        }

        /// <summary>
        /// Reads only the minimum height, but a write fixes both the minimum and the maximum to the
        /// same value and raises HeightInMm's change notice. For a non-variable channel the second
        /// write is already a no-op, because setting MinHeight has pulled MaxHeight along.
        /// </summary>
        [DomainField("S_Config_OutputProfileChannels_HeightInMm", DomainFieldType.Double)]
        [NonPersistent]
        public double HeightInMm
        {
            get { return this.MinHeightInMm; }
            set
            {
                this.MinHeightInMm = value;
                this.MaxHeightInMm = value;
                OnPropertyChanged("HeightInMm");
            }
        }

        /// <summary>
        /// Base channel sends quantities in steps of one; subclasses can override to require
        /// multiples.
        /// </summary>
        public virtual int HotFolderQuantityMultiple
        {
            get
            {
                return 1;
            }
        }

        /// <summary>
        /// Stored as a custom property rather than a column; GenerateDefaultProduct resolves it as
        /// a file name under the install data directory and sets it as the product icon.
        /// </summary>
        [Exportable]
        [NonPersistent]
        public string InstallDataIcon
        {
            get { return GetCustomPropertyValue<string>("InstallDataIcon", null); }
            set { SetCustomPropertyValue("InstallDataIcon", value); }
        }

        /// <summary>
        /// Also a custom property; GenerateDefaultProduct uses it as the product image file under
        /// the install data directory.
        /// </summary>
        [Exportable]
        [NonPersistent]
        public string InstallDataImage
        {
            get { return GetCustomPropertyValue<string>("InstallDataImage", null); }
            set { SetCustomPropertyValue("InstallDataImage", value); }
        }

        /// <summary>
        /// True when the lower-cased Name is exactly one of the two listed names or contains
        /// "_2in". For example, "10x15_2IN" becomes "10x15_2in" and matches, while "5X10" becomes
        /// "5x10" and matches the list.
        /// </summary>
        public bool Is2Inch
        {
            get
            {
                string[] twoInchNames = new string[]
                {
                    "5x10",
                    "5x11"
                };
                // The marker is lower-cased too, so the test ignores case on both sides; Name must
                // not be null here.
                return twoInchNames.Contains(this.Name.ToLowerInvariant()) || this.Name.ToLowerInvariant().Contains("_2IN".ToLowerInvariant());
            }
        }

        public virtual bool IsAvailableInPhotoBookPlusD
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Case-insensitive suffix test, so "13x18 DUPLEX" counts as duplex. CanCreateProductByType
        /// uses this to block passport photos and collages.
        /// </summary>
        public virtual bool IsDuplex
        {
            get { return this.Name.EndsWith("Duplex", StringComparison.OrdinalIgnoreCase); }
        }

        public virtual bool IsEffectiveVariable
        {
            get { return this.IsVariable; }
        }

        /// <summary>
        /// Unlike IsDuplex this test is case-sensitive and matches anywhere in Name.
        /// </summary>
        public virtual bool IsIDPhotoCard
        {
            get { return Name.Contains("IDPhotoCard"); }
        }

        /// <summary>
        /// Delegates to the owning profile; any exception, including a NullReferenceException when
        /// OutputProfile is null, is swallowed and reported as false, so the channel is then
        /// treated as not local. CanCreateProductByType uses this to decide whether canvas products
        /// are offered.
        /// </summary>
        public virtual bool IsLocalPrinter
        {
            get
            {
                try
                {
                    return OutputProfile.IsLocalPrinter;
                }
                catch
                {
                    return false;
                }
            }
        }

        public virtual bool IsPanorama
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Only the three perforated media types count; any other PaperMediaType value gives false.
        /// </summary>
        public bool IsPaperMediaTypePerforated
        {
            get { return new PaperMediaType[] { PaperMediaType.Perfo1, PaperMediaType.Perfo2, PaperMediaType.Perfo3 }.Contains(this.PaperMediaType); }
        }

        [DomainField("S_Config_OutputProfileChannels_IsPartialMatteEnabled", DomainFieldType.YesNo)]
        public YesNo IsPartialMatteEnabled
        {
            get { return GetPropertyValue<YesNo>("IsPartialMatteEnabled"); }
            set { SetPropertyValue("IsPartialMatteEnabled", value); }
        }

        /// <summary>
        /// A channel whose longer side is at most 210 mm counts as small: 150x210 gives 210 and is
        /// small, 210x297 gives 297 and is not. This gates passport photos, photo cards and posters
        /// in CanCreateProductByType.
        /// </summary>
        [Exportable]
        public bool IsSmallSize
        {
            get { return this.LongerSideInMm <= 210; }
        }

        /// <summary>
        /// Switching a channel from variable to fixed collapses its range onto the minimum size;
        /// the reverse switch keeps the current values.
        /// </summary>
        [Exportable]
        [DomainField("S_Config_OutputProfileChannels_IsVariable", DomainFieldType.Boolean)]
        public bool IsVariable
        {
            get { return GetPropertyValue<bool>("IsVariable"); }
            set
            {
                // The Max values are written before IsVariable is stored, while IsVariable still
                // reads true, so the Max setters do not run their own Min/Max sync. During loading
                // nothing is touched, so persisted values come back exactly as saved.
                if (!IsLoading && IsVariable && !value) // da VARIABILE a NON VARIABILE
                {
                    this.MaxWidth = this.MinWidth;
                    this.MaxHeight = this.MinHeight;
                }
                SetPropertyValue("IsVariable", value);
                // Raised after every set, including during loading, so presentation-dependent
                // views refresh whenever the flag changes.
                OnPresentationChanged();
            }
        }

        /// <summary>
        /// Zero means "use the profile's quality": GetJpegQuality falls back to
        /// OutputProfile.JpegQuality, and validation accepts 0 or a value from 50 to 100.
        /// </summary>
        [Exportable]
        [DomainField("S_Config_OutputProfiles_JpegQuality", DomainFieldType.Integer, Mandatory = true)]
        public int JpegQuality
        {
            get { return GetPropertyValue<int>("JpegQuality"); }
            set { SetPropertyValue("JpegQuality", value); }
        }

        /// <summary>
        /// Uses the minimum sizes only, so for a variable channel it reflects the smallest allowed
        /// format. For 102x152 mm the result is 152.
        /// </summary>
        public double LongerSideInMm
        {
            get { return Math.Max(this.MinWidthInMm, this.MinHeightInMm); }
        }

        /// <summary>
        /// For a fixed (non-variable) channel, setting the maximum also sets the minimum. Example:
        /// with MinHeight 300, setting MaxHeight to 500 stores 500, then sets MinHeight to 500;
        /// that setter sees MaxHeight already equals 500 and stops, so the mutual calls end after
        /// one round trip.
        /// </summary>
        [Exportable]
        public double MaxHeight
        {
            get { return GetPropertyValue<double>("MaxHeight"); }
            set
            {
                SetPropertyValue("MaxHeight", value);
                // Skipped while loading so XPO can restore Min and Max independently without each
                // one overwriting the other.
                if (!IsVariable && !IsLoading && MinHeight != value)
                {
                    MinHeight = value;
                }

                // The mm and inch views are computed from MaxHeight, so bindings on them are told
                // to refresh here.
                OnPropertyChanged("MaxHeightInMm");
                OnPropertyChanged("MaxHeightInInches");
            }
        }

        /// <summary>
        /// Inch view of MaxHeight; writing it goes through the MaxHeight setter, so the
        /// non-variable Min/Max sync and its change notices apply.
        /// </summary>
        [NonPersistent, DomainField("S_Config_OutputProfileChannels_MaxHeightInInches", DomainFieldType.Double)]
        public double MaxHeightInInches
        {
            get { return MeasureUtils.ConvertPxToInches(this.MaxHeight); }
            set { this.MaxHeight = MeasureUtils.ConvertInchesToPx(value); }
        }

        /// <summary>
        /// Millimetre view of MaxHeight; writes also pass through the MaxHeight setter and its sync
        /// logic.
        /// </summary>
        [NonPersistent, DomainField("S_Config_OutputProfileChannels_MaxHeightInMm", DomainFieldType.Double)]
        public double MaxHeightInMm
        {
            get { return MeasureUtils.ConvertPxToMm(this.MaxHeight); }
            set { this.MaxHeight = MeasureUtils.ConvertMmToPx(value); }
        }

        /// <summary>
        /// Pixel size at the effective vertical DPI, which is the channel's own DpiY or, when that
        /// is zero or less, the profile's.
        /// </summary>
        public double MaxHeightInPixels
        {
            get { return MeasureUtils.ConvertPxToPixel(this.MaxHeight, GetDpiY()); }
        }

        /// <summary>
        /// Mirrors MaxHeight for the width: on a fixed channel, setting the maximum drags the
        /// minimum to the same value, and the inner MinWidth setter stops the chain because
        /// MaxWidth already matches.
        /// </summary>
        [Exportable]
        public double MaxWidth
        {
            get { return GetPropertyValue<double>("MaxWidth"); }
            set
            {
                SetPropertyValue("MaxWidth", value);
                // Not applied while loading, so independently persisted Min/Max widths are
                // restored unchanged.
                if (!IsVariable && !IsLoading && MinWidth != value)
                {
                    MinWidth = value;
                }

                OnPropertyChanged("MaxWidthInMm");
                OnPropertyChanged("MaxWidthInInches");
            }
        }

        /// <summary>
        /// Inch view of MaxWidth; writes go through the MaxWidth setter and its sync logic.
        /// </summary>
        [DomainField("S_Config_OutputProfileChannels_MaxWidthInInches", DomainFieldType.Double)]
        [NonPersistent]
        public double MaxWidthInInches
        {
            get { return MeasureUtils.ConvertPxToInches(this.MaxWidth); }
            set { this.MaxWidth = MeasureUtils.ConvertInchesToPx(value); }
        }

        [NonPersistent, DomainField("S_Config_OutputProfileChannels_MaxWidthInMm", DomainFieldType.Double)]
        public double MaxWidthInMm
        {
            get { return MeasureUtils.ConvertPxToMm(this.MaxWidth); }
            set { this.MaxWidth = MeasureUtils.ConvertMmToPx(value); }
        }

        /// <summary>
        /// Uses the horizontal DPI (GetDpiX) because this is a width.
        /// </summary>
        public double MaxWidthInPixels
        {
            get { return MeasureUtils.ConvertPxToPixel(this.MaxWidth, GetDpiX()); }
        }

        /// <summary>
        /// Counterpart of MaxHeight: on a fixed, already loaded channel, a new minimum is copied to
        /// the maximum so both stay equal.
        /// </summary>
        [Exportable]
        public double MinHeight
        {
            get { return GetPropertyValue<double>("MinHeight"); }
            set
            {
                SetPropertyValue("MinHeight", value);
                // The inequality test ends the mutual recursion with MaxHeight: the second setter
                // finds the values already equal and returns.
                if (!IsVariable && !IsLoading && MaxHeight != value)
                {
                    MaxHeight = value;
                }

                OnPropertyChanged("MinHeightInMm");
                OnPropertyChanged("MinHeightInInches");
            }
        }

        [DomainField("S_Config_OutputProfileChannels_MinHeightInInches", DomainFieldType.Double)]
        [NonPersistent]
        public double MinHeightInInches
        {
            get { return MeasureUtils.ConvertPxToInches(this.MinHeight); }
            set { this.MinHeight = MeasureUtils.ConvertInchesToPx(value); }
        }

        [NonPersistent, DomainField("S_Config_OutputProfileChannels_MinHeightInMm", DomainFieldType.Double)]
        public double MinHeightInMm
        {
            get { return MeasureUtils.ConvertPxToMm(this.MinHeight); }
            set { this.MinHeight = MeasureUtils.ConvertMmToPx(value); }
        }

        /// <summary>
        /// Pixel size at the effective vertical DPI; GetDpiY dereferences OutputProfile when the
        /// channel's own DpiY is zero or less.
        /// </summary>
        public double MinHeightInPixels
        {
            get { return MeasureUtils.ConvertPxToPixel(this.MinHeight, GetDpiY()); }
        }

        /// <summary>
        /// Counterpart of MaxWidth: on a fixed, already loaded channel, a new minimum width is
        /// copied to MaxWidth.
        /// </summary>
        [Exportable]
        public double MinWidth
        {
            get { return GetPropertyValue<double>("MinWidth"); }
            set
            {
                SetPropertyValue("MinWidth", value);
                if (!IsVariable && !IsLoading && MaxWidth != value)
                {
                    MaxWidth = value;
                }

                OnPropertyChanged("MinWidthInMm");
                OnPropertyChanged("MinWidthInInches");
            }
        }

        [DomainField("S_Config_OutputProfileChannels_MinWidthInInches", DomainFieldType.Double)]
        [NonPersistent]
        public double MinWidthInInches
        {
            get { return MeasureUtils.ConvertPxToInches(this.MinWidth); }
            set { this.MinWidth = MeasureUtils.ConvertInchesToPx(value); }
        }

        /// <summary>
        /// Millimetre view of MinWidth; WidthInMm and LongerSideInMm read through it.
        /// </summary>
        [DomainField("S_Config_OutputProfileChannels_MinWidthInMm", DomainFieldType.Double)]
        [NonPersistent]
        public double MinWidthInMm
        {
            get { return MeasureUtils.ConvertPxToMm(this.MinWidth); }
            set { this.MinWidth = MeasureUtils.ConvertMmToPx(value); }
        }

        public double MinWidthInPixels
        {
            get { return MeasureUtils.ConvertPxToPixel(this.MinWidth, GetDpiX()); }
        }

        /// <summary>
        /// Besides identifying the channel, Name drives IsDuplex, Is2Inch, IsIDPhotoCard and the
        /// centimetre/inch display names computed in OnLoaded.
        /// </summary>
        [Exportable(Comparable = true)]
        [DomainField("S_Config_OutputProfileChannels_Name", DomainFieldType.String, Mandatory = true)]
        public string Name
        {
            get { return GetPropertyValue<string>("Name"); }
            set { SetPropertyValue("Name", value); }
        }

        /// <summary>
        /// Set only in OnLoaded, from Name as it was loaded; assigning Name later does not
        /// recompute it.
        /// </summary>
        [NonPersistent]
        public string NameInCentimeters { get; private set; }

        /// <summary>
        /// Chooses between the two precomputed names according to the global
        /// DomainHelper.ShowNameInInches switch, so every channel follows the same unit setting.
        /// </summary>
        [NonPersistent]
        public string NameInCentimetersOrInches
        {
            get
            {
                return DomainHelper.ShowNameInInches ? NameInInches : NameInCentimeters;
            }
        }

        [NonPersistent]
        public string NameInInches { get; private set; }

        /// <summary>
        /// XPO association collection; GetCollection returns the related order lines and XPO keeps
        /// the other side of the link in step.
        /// </summary>
        [Association]
        public XPCollection<OrderLine> OrderLinesThatUseThisOutputProfileChannel
        {
            get { return GetCollection<OrderLine>("OrderLinesThatUseThisOutputProfileChannel"); }
        }

        /// <summary>
        /// Owning profile. Many members dereference it without a null check (CanEnlarge, CanReduce,
        /// GetEan, GetDisplaySourceNameOrOutputProfile and the DPI/quality fallbacks), so they need
        /// it to be set.
        /// </summary>
        [Association]
        public OutputProfile OutputProfile
        {
            get { return GetPropertyValue<OutputProfile>("OutputProfile"); }
            set { SetPropertyValue("OutputProfile", value); }
        }

        /// <summary>
        /// Null-safe: a channel without a profile exports an empty string as its profile name.
        /// </summary>
        [Exportable(Comparable = true)]
        public string OutputProfileName
        {
            get
            {
                if (OutputProfile != null)
                {
                    return OutputProfile.Name;
                }
                return string.Empty;
            }
        }

        /// <summary>
        /// Page size of the channel, stored in Px; the setter raises change notices for the mm and
        /// inch views because they have no stored value of their own.
        /// </summary>
        [Exportable]
        public double PageHeight
        {
            get { return GetPropertyValue<double>("PageHeight"); }
            set
            {
                SetPropertyValue("PageHeight", value);
                OnPropertyChanged("PageHeightInMm");
                OnPropertyChanged("PageHeightInInches");
            }
        }

        /// <summary>
        /// Inch view of PageHeight; writing it goes through the PageHeight setter and its notices.
        /// </summary>
        [NonPersistent, DomainField("Page Height (inches)", DomainFieldType.Double)]
        public double PageHeightInInches
        {
            get { return MeasureUtils.ConvertPxToInches(this.PageHeight); }
            set { this.PageHeight = MeasureUtils.ConvertInchesToPx(value); }
        }

        [NonPersistent, DomainField("Page Height (mm)", DomainFieldType.Double)]
        public double PageHeightInMm
        {
            get { return MeasureUtils.ConvertPxToMm(this.PageHeight); }
            set { this.PageHeight = MeasureUtils.ConvertMmToPx(value); }
        }

        /// <summary>
        /// Converted at the effective vertical DPI from GetDpiY.
        /// </summary>
        public double PageHeightInPixels
        {
            get { return MeasureUtils.ConvertPxToPixel(this.PageHeight, GetDpiY()); }
        }

        /// <summary>
        /// Page width stored in Px; like PageHeight, its setter refreshes the derived mm and inch
        /// views.
        /// </summary>
        [Exportable]
        public double PageWidth
        {
            get { return GetPropertyValue<double>("PageWidth"); }
            set
            {
                SetPropertyValue("PageWidth", value);
                OnPropertyChanged("PageWidthInMm");
                OnPropertyChanged("PageWidthInInches");
            }
        }

        [DomainField("Page Width (inches)", DomainFieldType.Double)]
        [NonPersistent]
        public double PageWidthInInches
        {
            get { return MeasureUtils.ConvertPxToInches(this.PageWidth); }
            set { this.PageWidth = MeasureUtils.ConvertInchesToPx(value); }
        }

        [DomainField("Page Width (mm)", DomainFieldType.Double)]
        [NonPersistent]
        public double PageWidthInMm
        {
            get { return MeasureUtils.ConvertPxToMm(this.PageWidth); }
            set { this.PageWidth = MeasureUtils.ConvertMmToPx(value); }
        }

        /// <summary>
        /// Converted at the effective horizontal DPI from GetDpiX.
        /// </summary>
        public double PageWidthInPixels
        {
            get { return MeasureUtils.ConvertPxToPixel(this.PageWidth, this.GetDpiX()); }
        }

        /// <summary>
        /// Drives IsPaperMediaTypePerforated.
        /// </summary>
        [Exportable]
        public PaperMediaType PaperMediaType
        {
            get { return GetPropertyValue<PaperMediaType>("PaperMediaType"); }
            set { SetPropertyValue("PaperMediaType", value); }
        }

        /// <summary>
        /// Exported as a file placed in the "Resources" folder; GetPartialMatteFileByOrientation
        /// chooses between this and the vertical image.
        /// </summary>
        [DomainField("S_Config_OutputProfileChannels_PartialMatteHorizontalImage", DomainFieldType.PartialMatteImage)]
        [Exportable(FileInFolder = "Resources")]
        public string PartialMatteHorizontalImage
        {
            get { return GetPropertyValue<string>("PartialMatteHorizontalImage"); }
            set { SetPropertyValue("PartialMatteHorizontalImage", value); }
        }

        [DomainField("S_Config_OutputProfileChannels_PartialMatteVerticalImage", DomainFieldType.PartialMatteImage)]
        [Exportable(FileInFolder = "Resources")]
        public string PartialMatteVerticalImage
        {
            get { return GetPropertyValue<string>("PartialMatteVerticalImage"); }
            set { SetPropertyValue("PartialMatteVerticalImage", value); }
        }

        [Association]
        public XPCollection<SolnovexProduct> SolnovexProductsThatUseThisOutputProfileChannel
        {
            get
            {
                return GetCollection<SolnovexProduct>("SolnovexProductsThatUseThisOutputProfileChannel");
            }
        }

        /// <summary>
        /// Base channel prints one image per sheet; subclasses can override.
        /// </summary>
        public virtual int PrintsPerSheet
        {
            get
            {
                return 1;
            }
        }

        public virtual bool PrintsWithWhiteBordersOnAnotherChannel
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Print offset stored in Px; the setter refreshes the derived mm view only.
        /// </summary>
        [Exportable]
        public double PrintX
        {
            get { return GetPropertyValue<double>("PrintX"); }
            set
            {
                SetPropertyValue("PrintX", value);
                OnPropertyChanged("PrintXInMm");
            }
        }

        [NonPersistent, DomainField("Print X (mm)", DomainFieldType.Double)]
        public double PrintXInMm
        {
            get { return MeasureUtils.ConvertPxToMm(this.PrintX); }
            set { this.PrintX = MeasureUtils.ConvertMmToPx(value); }
        }

        /// <summary>
        /// Converted at the effective horizontal DPI, since X is a horizontal offset.
        /// </summary>
        public double PrintXInPixels
        {
            get { return MeasureUtils.ConvertPxToPixel(this.PrintX, GetDpiX()); }
        }

        /// <summary>
        /// Vertical print offset stored in Px; the setter refreshes the derived mm view.
        /// </summary>
        [Exportable]
        public double PrintY
        {
            get { return GetPropertyValue<double>("PrintY"); }
            set
            {
                SetPropertyValue("PrintY", value);
                OnPropertyChanged("PrintYInMm");
            }
        }

        [NonPersistent, DomainField("Print Y (mm)", DomainFieldType.Double)]
        public double PrintYInMm
        {
            get { return MeasureUtils.ConvertPxToMm(this.PrintY); }
            set { this.PrintY = MeasureUtils.ConvertMmToPx(value); }
        }

        /// <summary>
        /// Converted at the effective vertical DPI, since Y is a vertical offset.
        /// </summary>
        public double PrintYInPixels
        {
            get { return MeasureUtils.ConvertPxToPixel(this.PrintY, GetDpiY()); }
        }

        /// <summary>
        /// Base channels price locally; subclasses can report another source.
        /// </summary>
        public virtual ProductPriceSource ProductPriceSource
        {
            get { return ProductPriceSource.Local; }
        }

        /// <summary>
        /// The three named Product associations are distinct relations; GenerateDefaultProduct
        /// counts the "DefaultOutputProfileChannel" one to decide whether defaults already exist.
        /// </summary>
        [Association("AdditionalPrintOutputProfileChannel")]
        public XPCollection<Product> ProductsWhereThisIsTheAdditionalPrintOutputProfileChannel
        {
            get { return GetCollection<Product>("ProductsWhereThisIsTheAdditionalPrintOutputProfileChannel"); }
        }

        [Association("AutoOutputProfileChannel")]
        public XPCollection<Product> ProductsWhereThisIsTheAutoOutputProfileChannel
        {
            get { return GetCollection<Product>("ProductsWhereThisIsTheAutoOutputProfileChannel"); }
        }

        [Association("DefaultOutputProfileChannel")]
        public XPCollection<Product> ProductsWhereThisIsTheDefaultOutputProfileChannel
        {
            get { return GetCollection<Product>("ProductsWhereThisIsTheDefaultOutputProfileChannel"); }
        }

        /// <summary>
        /// Persisted identifier with no logic of its own here.
        /// </summary>
        [Exportable]
        public string RetailerServerProductReplicationId
        {
            get { return GetPropertyValue<string>("RetailerServerProductReplicationId"); }
            set { SetPropertyValue("RetailerServerProductReplicationId", value); }
        }

        public SpecialPresentationCategory SpecialPresentationCategory
        {
            get { return GetPropertyValue<SpecialPresentationCategory>("SpecialPresentationCategory"); }
            set { SetPropertyValue("SpecialPresentationCategory", value); }
        }

        public virtual bool SupportedByAlviVik
        {
            get { return true; }
        }

        /// <summary>
        /// Persisted text column limited to 300 characters by the Size attribute; it is not parsed
        /// anywhere here.
        /// </summary>
        [Exportable]
        [Size(300)]
        public string SupportedPaperTypesAsString
        {
            get { return GetPropertyValue<string>("SupportedPaperTypesAsString"); }
            set { SetPropertyValue("SupportedPaperTypesAsString", value); }
        }

        /// <summary>
        /// Capability flags and hooks below return the base channel's defaults; subclasses override
        /// the ones that differ.
        /// </summary>
        public virtual bool SupportsAutoMinQuantityAndIncrement
        {
            get
            {
                return false;
            }
        }

        public virtual bool SupportsColorCorrections
        {
            get
            {
                return true;
            }
        }

        public virtual bool SupportsGetReadyToPrintOutputProfileChannels
        {
            get { return false; }
        }

        public virtual bool SupportsManualCorrections
        {
            get
            {
                return true;
            }
        }

        public virtual bool SupportsPartialMatte
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Tolerance margins follow the same scheme as the bleed: stored in Px, edited through the
        /// InMm wrappers.
        /// </summary>
        [Exportable]
        public double ToleranceBottom
        {
            get { return GetPropertyValue<double>("ToleranceBottom"); }
            set { SetPropertyValue("ToleranceBottom", value); }
        }

        [NonPersistent, DomainField("S_Config_OutputProfileChannels_ToleranceBottomInMm", DomainFieldType.Double)]
        public double ToleranceBottomInMm
        {
            get { return MeasureUtils.ConvertPxToMm(this.ToleranceBottom); }
            set { this.ToleranceBottom = MeasureUtils.ConvertMmToPx(value); }
        }

        [Exportable]
        public double ToleranceLeft
        {
            get { return GetPropertyValue<double>("ToleranceLeft"); }
            set { SetPropertyValue("ToleranceLeft", value); }
        }

        [NonPersistent, DomainField("S_Config_OutputProfileChannels_ToleranceLeftInMm", DomainFieldType.Double)]
        public double ToleranceLeftInMm
        {
            get { return MeasureUtils.ConvertPxToMm(this.ToleranceLeft); }
            set { this.ToleranceLeft = MeasureUtils.ConvertMmToPx(value); }
        }

        [Exportable]
        public double ToleranceRight
        {
            get { return GetPropertyValue<double>("ToleranceRight"); }
            set { SetPropertyValue("ToleranceRight", value); }
        }

        [NonPersistent, DomainField("S_Config_OutputProfileChannels_ToleranceRightInMm", DomainFieldType.Double)]
        public double ToleranceRightInMm
        {
            get { return MeasureUtils.ConvertPxToMm(this.ToleranceRight); }
            set { this.ToleranceRight = MeasureUtils.ConvertMmToPx(value); }
        }

        [Exportable]
        public double ToleranceTop
        {
            get { return GetPropertyValue<double>("ToleranceTop"); }
            set { SetPropertyValue("ToleranceTop", value); }
        }

        [NonPersistent, DomainField("S_Config_OutputProfileChannels_ToleranceTopInMm", DomainFieldType.Double)]
        public double ToleranceTopInMm
        {
            get { return MeasureUtils.ConvertPxToMm(this.ToleranceTop); }
            set { this.ToleranceTop = MeasureUtils.ConvertMmToPx(value); }
        }

        /// <summary>
        /// Like HeightInMm: reads the minimum and writes both ends. For a fixed channel the first
        /// write already syncs MaxWidth, so the second leaves it unchanged.
        /// </summary>
        [DomainField("S_Config_OutputProfileChannels_WidthInMm", DomainFieldType.Double)]
        [NonPersistent]
        public double WidthInMm
        {
            get { return this.MinWidthInMm; }
            set
            {
                this.MinWidthInMm = value;
                this.MaxWidthInMm = value;
            }
        }

        /// <summary>
        /// DPI and JPEG quality start at 0, which the Get* methods treat as "inherit from the
        /// output profile" and validation accepts.
        /// </summary>
        public override void AfterConstruction()
        {
            base.AfterConstruction();
            this.DpiX = 0;
            this.DpiY = 0;
            this.JpegQuality = 0;
        }

        public virtual bool CanChangeFitOrFill()
        {
            return true;
        }

        /// <summary>
        /// Delegates to the profile, so OutputProfile must be set.
        /// </summary>
        public virtual bool CanEnlarge()
        {
            return this.OutputProfile.CanEnlarge();
        }

        public virtual bool CanGenerateProductFromThisChannel()
        {
            return true;
        }

        public virtual bool CanPrint(OrderLine orderLine)
        {
            return true;
        }

        public virtual bool CanPrintWithThisPaperWidth(int paperWidthInMm)
        {
            return false;
        }

        public virtual bool CanReduce()
        {
            return this.OutputProfile.CanReduce();
        }

        /// <summary>
        /// Base channels keep the source size unchanged; subclasses can map it to their own size.
        /// </summary>
        public virtual Size ConvertToChannelSize(Size sourceSize)
        {
            return sourceSize;
        }

        /// <summary>
        /// Creates the default product(s) for this channel, links each to the channel, copies
        /// presentation data and icon/image files, and adds a presentation link to the default
        /// category. With onlyIfMissing true it does nothing once any product already uses this
        /// channel as its default.
        /// </summary>
        public void GenerateDefaultProduct(bool onlyIfMissing)
        {
            DirectoryInfoEx installDir = DiLandRepository.Current.InstallDataDirectory;
            Session session = this.Session;
            // With onlyIfMissing false, new products are created even when defaults already exist,
            // so repeated calls add more products.
            if (this.ProductsWhereThisIsTheDefaultOutputProfileChannel.Count == 0 || !onlyIfMissing)
            {
                foreach (Product product in this.GenerateDefaultProducts(session))
                {
                    // A product that arrives without a name takes the channel's name.
                    if (string.IsNullOrEmpty(product.Name))
                    {
                        product.Name = this.Name;
                    }
                    product.DefaultOutputProfileChannel = this;
                    product.SpecialPresentationCategory = this.SpecialPresentationCategory;
                    if (!string.IsNullOrEmpty(InstallDataIcon))
                    {
                        // Relative file names from the channel are resolved against the install
                        // data directory before the files are read.
                        product.SetIconByFile(installDir.GetChildFile(InstallDataIcon));
                    }
                    if (!string.IsNullOrEmpty(InstallDataImage))
                    {
                        product.SetImageByFile(installDir.GetChildFile(InstallDataImage));
                    }
                    // Settings are looked up per product in the same session, and the configured
                    // default presentation category is passed to the product to pick its own
                    // category.
                    Settings settings = Settings.GetSettings(session);
                    PresentationCategory category = product.GetDefaultCategory(settings.DefaultProductPresentationCategory);
                    product.CreatePresentationLink(category);
                }
            }
        }

        /// <summary>
        /// Base version returns the same entries as GetReadyToPrintOutputProfileChannels;
        /// subclasses can widen it.
        /// </summary>
        public virtual IEnumerable<ReadyToPrintOutputProfileChannel> GetAllReadyToPrintOutputProfileChannels(int noOfRequiredPrints, PaperType paperType)
        {
            return this.GetReadyToPrintOutputProfileChannels(noOfRequiredPrints, paperType);
        }

        /// <summary>
        /// Base version returns the channel's own paper types; subclasses can add more.
        /// </summary>
        public virtual ICollection<PaperType> GetAllSupportedPaperTypes()
        {
            return GetPaperTypes();
        }

        public virtual string GetColorProfile(OrderLine orderLine)
        {
            return null;
        }

        /// <summary>
        /// Lazily lists the products that can be built on this channel, grouped by code ranges: 100
        /// prints, 200 passport photos, 300 calendars, 400 collage posters, 500 photo cards, 600
        /// photo books, 700 photo grids, 800 canvas. Each entry carries a factory that builds the
        /// product in a given session. A group appears only when CanCreateProductByType allows it
        /// and, except for prints, when productTypes holds the product type.
        /// </summary>
        public virtual IEnumerable<CreableProduct> GetCreableProducts(ICollection<Type> productTypes)
        {
            // Sizes are normalised to landscape, longer side first; for a 102x152 mm channel
            // pageWidth is 152 and pageHeight 102. As an iterator, this runs only when enumeration
            // begins.
            double pageWidth = Math.Max(this.WidthInMm, this.HeightInMm);
            double pageHeight = Math.Min(this.WidthInMm, this.HeightInMm);
            // Within a group the code is usually post-incremented so entries get consecutive
            // codes; groups that reset it start from a fixed base.
            int code = 100;
            if (this.CanCreateProductByType("Print"))
            {
                // Plain print with no name suffix; it does not depend on productTypes.
                yield return
                    new CreableProduct(code++, string.Empty, (Session s) =>
                        new PrintProduct(s));
                // The bordered print (5 mm margin on each side) is offered only for fixed sizes.
                if (!this.IsVariable)
                {
                    yield return
                        new CreableProduct(code++, "Print with W/B", (Session s) =>
                            new PrintProduct(s) { MarginBottomInMm = 5, MarginTopInMm = 5, MarginLeftInMm = 5, MarginRightInMm = 5 });
                }
            }
            // All passport photo entries share code 200, since the code is never incremented in
            // this group.
            if (this.CanCreateProductByType("PassportPhoto"))
            {
                code = 200;
                // The layouts are 2x2, the same 2x2 with a portrait added, and 2x4, all
                // horizontal.
                if (productTypes.Contains(typeof(PassportPhotoProduct)))
                {
                    yield return
                        new CreableProduct(code, "Passport Photos (45x35 x 4)",
                            (Session s) =>
                                new PassportPhotoProduct(s)
                                {
                                    Rows = 2,
                                    Columns = 2,
                                    Orientation = ProductOrientation.Horizontally
                                });
                    yield return
                        new CreableProduct(code, "Passport Photos (45x35 x 4 + 1)",
                            (Session s) =>
                                new PassportPhotoProduct(s)
                                {
                                    Rows = 2,
                                    Columns = 2,
                                    IncludesPortrait = true,
                                    Orientation = ProductOrientation.Horizontally
                                });
                    yield return
                        new CreableProduct(code, "Passport Photos (45x35 x 8)",
                            (Session s) =>
                                new PassportPhotoProduct(s)
                                {
                                    Rows = 2,
                                    Columns = 4,
                                    Orientation = ProductOrientation.Horizontally
                                });
                }
                if (productTypes.Contains(typeof(InternationalPassportPhotoProduct)))
                {
                    yield return
                        new CreableProduct(code, "All Countries",
                            (Session s) =>
                                new InternationalPassportPhotoProduct(s)
                                {
                                    Rows = 2,
                                    Columns = 2,
                                    Orientation = ProductOrientation.Horizontally,
                                    IncludesPortrait = false
                                });
                }
            }
            // Calendars: five months-per-page values times two orientations give ten entries,
            // coded 300 to 309.
            if (this.CanCreateProductByType("Calendar") && productTypes.Contains(typeof(DalvoVikCalendarProduct)))
            {
                code = 300;
                // Since C# 5 each foreach iteration has its own variable, so each lambda below
                // keeps its own monthsPerPage and orientation.
                foreach (int monthsPerPage in new int[] { 1, 2, 4, 6, 12 })
                {
                    // Only the twelve-months-on-one-page layout goes without a cover.
                    bool includeCover = monthsPerPage < 12;
                    foreach (ProductOrientation productOrientation in
                        new ProductOrientation[] { ProductOrientation.Horizontally, ProductOrientation.Vertically })
                    {
                        string name = "Calendar";
                        if (monthsPerPage < 12)
                        {
                            // Page count is 12 / monthsPerPage plus one for the cover: 1 month per
                            // page gives 13, 2 gives 7, 4 gives 4, 6 gives 3. The single-page
                            // calendar (12) gets no count, e.g. "Calendar V".
                            name += " " + (12 / monthsPerPage + (includeCover ? 1 : 0)) + " pages";
                        }
                        name += " " + (productOrientation == ProductOrientation.Horizontally ? "H" : "V");
                        yield return
                            new CreableProduct(code++, name,
                                (Session s) =>
                                    new DalvoVikCalendarProduct(s)
                                    {
                                        MonthsPerPage = monthsPerPage,
                                        IncludeCover = includeCover,
                                        Orientation = productOrientation
                                    });
                    }
                }
            }
            // Collage posters in both orientations, coded 400 and 401; not offered for duplex
            // channels.
            if (this.CanCreateProductByType("Collage") && productTypes.Contains(typeof(CollagePosterProduct)))
            {
                code = 400;
                yield return
                    new CreableProduct(code++, "Collage H", (Session s) =>
                        new CollagePosterProduct(s) { Orientation = ProductOrientation.Horizontally });
                yield return
                    new CreableProduct(code++, "Collage V", (Session s) =>
                        new CollagePosterProduct(s) { Orientation = ProductOrientation.Vertically });
            }
            // Reset outside the checks: photo cards start at 500, and if the single-sided card is
            // skipped the double-sided one takes 500.
            code = 500;
            if (this.CanCreateProductByType("SingleSidePhotoCard") && productTypes.Contains(typeof(SingleSidePhotoCardProduct)))
            {
                yield return
                    new CreableProduct(code++, "Photo Card", (Session s) =>
                        new SingleSidePhotoCardProduct(s) { Orientation = ProductOrientation.Horizontally });
            }
            if (this.CanCreateProductByType("DoubleSidePhotoCard") && productTypes.Contains(typeof(DoubleSidePhotoCardProduct)))
            {
                yield return
                    new CreableProduct(code++, "Photo Card F/R", (Session s) =>
                        new DoubleSidePhotoCardProduct(s) { Orientation = ProductOrientation.Horizontally });
            }
            // Photo books use the normalised page sizes as internal page dimensions, with single
            // cover and internal pages.
            if (this.CanCreateProductByType("PhotoBook") && productTypes.Contains(typeof(QuickBookProduct)))
            {
                code = 600;
                // Channels whose sides differ by more than 10 mm get separate landscape and
                // portrait books; for 152x102 the difference is 50 and both are listed, while
                // 200x200 gives one "PhotoBook".
                if (Math.Abs(pageWidth - pageHeight) > 10)
                {
                    yield return
                        new CreableProduct(code++, "PhotoBook H", (Session s) =>
                            new QuickBookProduct(s) { IsCoverPageDouble = false, IsInternalPageDouble = false, InternalPageWidthInMm = pageWidth, InternalPageHeightInMm = pageHeight });
                    yield return
                        new CreableProduct(code++, "PhotoBook V", (Session s) =>
                            new QuickBookProduct(s) { IsCoverPageDouble = false, IsInternalPageDouble = false, InternalPageWidthInMm = pageHeight, InternalPageHeightInMm = pageWidth });
                }
                else
                {
                    yield return
                        new CreableProduct(code++, "PhotoBook", (Session s) =>
                            new QuickBookProduct(s) { IsCoverPageDouble = false, IsInternalPageDouble = false, InternalPageWidthInMm = pageWidth, InternalPageHeightInMm = pageHeight });
                }
            }
            // Photo grids use CollageProduct with cells of roughly 45 mm; they share the "Collage"
            // gate with collage posters but need the CollageProduct type.
            if (this.CanCreateProductByType("Collage") && productTypes.Contains(typeof(CollageProduct)))
            {
                code = 700;
                // Convert.ToInt32 rounds to the nearest integer, with halves going to the even
                // value. For 152x102 mm: 102/45 = 2.27 gives 2 rows and 152/45 = 3.38 gives 3
                // columns, so "Photo Grid 2 x 3 H" and the swapped "Photo Grid 3 x 2 V".
                int rows = Convert.ToInt32(pageHeight / 45d);
                int columns = Convert.ToInt32(pageWidth / 45d);
                yield return
                    new CreableProduct(code++, "Photo Grid " + rows + " x " + columns + " H", (Session s) =>
                        new CollageProduct(s) { Orientation = ProductOrientation.Horizontally, Rows = rows, Columns = columns });
                yield return
                    new CreableProduct(code++, "Photo Grid " + columns + " x " + rows + " V", (Session s) =>
                        new CollageProduct(s) { Orientation = ProductOrientation.Vertically, Rows = columns, Columns = rows });
            }
            // Canvas with a 20 mm border in simple design mode; refused on local printers by
            // CanCreateProductByType.
            if (this.CanCreateProductByType("Canvas") && productTypes.Contains(typeof(CanvasProduct)))
            {
                code = 800;
                yield return
                    new CreableProduct(code++, "Canvas", (Session s) =>
                        new CanvasProduct(s) { BorderSizeInMm = 20, DesignMode = ProductDesignMode.Simple });
            }
            yield break;
        }

        public virtual double GetCreaseOffsetAdjustment()
        {
            return this.CreaseOffsetAdjustment;
        }

        public virtual string GetCustomFields()
        {
            return string.Empty;
        }

        public virtual string GetDefaultColorProfileName(OrderLine orderLine)
        {
            return null;
        }

        /// <summary>
        /// Landscape or square images get the horizontal frame when set; portrait or square images
        /// get the vertical one. A square image with no horizontal frame falls through to the
        /// vertical frame, but a landscape image with no horizontal frame gets null, because the
        /// second test needs width &lt;= height.
        /// </summary>
        public StandardProductFrame GetDefaultFrameByOrientation(int width, int height)
        {
            if (width >= height && this.DefaultHorizontalFrame != null)
            {
                return this.DefaultHorizontalFrame;
            }
            if (width <= height && this.DefaultVerticalFrame != null)
            {
                return this.DefaultVerticalFrame;
            }
            return null;
        }

        public virtual string GetDiLandCanExistInTheSameOrderEnvelopeCode()
        {
            return string.Empty;
        }

        public virtual string GetDisplaySourceName(bool forEndUser)
        {
            return string.Empty;
        }

        /// <summary>
        /// Uses the subclass's display source name when it has content, otherwise the profile's
        /// name; the base GetDisplaySourceName returns empty, so base channels always show the
        /// profile name, and OutputProfile must then be set.
        /// </summary>
        public string GetDisplaySourceNameOrOutputProfile(bool forEndUser)
        {
            string displaySourceName = this.GetDisplaySourceName(forEndUser);
            if (displaySourceName.HasContent())
            {
                return displaySourceName;
            }
            return this.OutputProfile.Name;
        }

        /// <summary>
        /// The channel's own DPI wins when positive; 0 (the value set by AfterConstruction) or a
        /// negative value falls back to the profile, e.g. DpiX 0 with profile DpiX 300 gives 300.
        /// </summary>
        public virtual int GetDpiX()
        {
            if (this.DpiX <= 0)
            {
                return this.OutputProfile.DpiX;
            }
            return this.DpiX;
        }

        public virtual int GetDpiY()
        {
            if (this.DpiY <= 0)
            {
                return this.OutputProfile.DpiY;
            }
            return this.DpiY;
        }

        public virtual string GetEan()
        {
            return this.OutputProfile.Ean;
        }

        public virtual decimal GetExpressShippingFee()
        {
            return new decimal(0);
        }

        /// <summary>
        /// Field names in comma-separated groups, with '+' joining names within a group; subclass
        /// fields from GetCustomFields follow the last comma, which is empty in the base class.
        /// </summary>
        public override string GetFields()
        {
            return "Name+IsVariable,DpiX+DpiY+JpegQuality,MinHeightInInches+MaxHeightInInches+MinWidthInInches+MaxWidthInInches,MinHeightInMm+MaxHeightInMm+MinWidthInMm+MaxWidthInMm," + this.GetCustomFields();
        }

        /// <summary>
        /// Same fallback as the DPI getters: a quality of zero or less means the profile's quality
        /// is used.
        /// </summary>
        public virtual int GetJpegQuality()
        {
            if (this.JpegQuality <= 0)
            {
                return this.OutputProfile.JpegQuality;
            }
            return this.JpegQuality;
        }

        public virtual string GetOrderFields()
        {
            return null;
        }

        public virtual string GetOutputProfileFixFeeCode()
        {
            return null;
        }

        /// <summary>
        /// Base channels support glossy paper only; GetAllSupportedPaperTypes returns this list
        /// unless overridden.
        /// </summary>
        public virtual ICollection<PaperType> GetPaperTypes()
        {
            return new PaperType[]
            {
                PaperType.Glossy
            };
        }

        /// <summary>
        /// Returns the first non-empty partial-matte image path, preferring the image that matches
        /// the orientation.
        /// </summary>
        public string GetPartialMatteFileByOrientation(int width, int height)
        {
            List<string> candidates = new List<string>();
            // Landscape images try the horizontal image first; portrait and square images start
            // with the vertical one. The list is [H, V, H] or [V, H], so either image serves as a
            // fallback, and null comes back when both are empty.
            if (width > height)
            {
                candidates.Add(this.PartialMatteHorizontalImage);
            }
            candidates.Add(this.PartialMatteVerticalImage);
            candidates.Add(this.PartialMatteHorizontalImage);
            return candidates.FirstOrDefault((string x) => x.HasContent());
        }

        public virtual decimal GetPercentageDiscount()
        {
            return new decimal(0);
        }

        public virtual string GetPrintToolDefaultDescription()
        {
            return null;
        }

        /// <summary>
        /// Compares aspect ratios regardless of orientation, using the channel's minimum size. A
        /// 100x150 channel has 0.667; a 200x300 size also gives 0.667 and a difference of 0, while
        /// a 100x100 size gives 1.0 and a difference of 0.333.
        /// </summary>
        public double GetRatioDiff(Size size)
        {
            double channelShortSide = Math.Min(this.MinHeight, this.MinWidth);
            double channelLongSide = Math.Max(this.MinHeight, this.MinWidth);
            double sizeShortSide = Math.Min(size.Height, size.Width);
            double sizeLongSide = Math.Max(size.Height, size.Width);
            // Double division does not throw: if both channel minimums are 0 the ratio is NaN, and
            // so is the result.
            double channelRatio = channelShortSide / channelLongSide;
            double sizeRatio = sizeShortSide / sizeLongSide;
            return Math.Abs(channelRatio - sizeRatio);
        }

        /// <summary>
        /// Base channels offer themselves as the single ready-to-print entry whatever the count or
        /// paper type requested.
        /// </summary>
        public virtual IEnumerable<ReadyToPrintOutputProfileChannel> GetReadyToPrintOutputProfileChannels(int noOfRequiredPrints, PaperType paperType)
        {
            yield return
                    new ReadyToPrintOutputProfileChannel(this.Name, this, string.Empty, null, true);
            yield break;
        }

        /// <summary>
        /// With HasToCheckRemainingPrints false in the base class, this unlimited count means
        /// remaining prints never constrain base channels.
        /// </summary>
        public virtual int GetRemainingPrints(int noOfRequiredPrints)
        {
            return int.MaxValue;
        }

        /// <summary>
        /// Base channels reserve no safe padding on the page, whatever its pixel size.
        /// </summary>
        public virtual Thickness GetSafePagePaddingInPixel(int pixelWidth, int pixelHeight)
        {
            return new Thickness(0.0);
        }

        public virtual bool HasToApplyModifications(OrderLineImage image)
        {
            return false;
        }

        public virtual bool HasToCheckRemainingPrints()
        {
            return false;
        }

        public virtual bool IsAvailable()
        {
            return true;
        }

        /// <summary>
        /// Compares the maximum sizes; a square channel counts as not vertical.
        /// </summary>
        public bool IsVertical()
        {
            return this.MaxHeight > this.MaxWidth;
        }

        /// <summary>
        /// Base visibility follows availability; subclasses can hide channels that are available.
        /// </summary>
        public virtual bool IsVisibleInProductSelection()
        {
            return this.IsAvailable();
        }

        public virtual void Log(Logger logger)
        {
        }

        /// <summary>
        /// Reports when exactly one of DpiX and DpiY is set: 300/0 adds the message, 0/0 (both
        /// inherited) and 300/600 do not.
        /// </summary>
        public virtual void VerifyAndAddErrors(ICollection<string> errors)
        {
            int[] dpis = new int[] { this.DpiX, this.DpiY };
            // Negative values count as set here; AddValidationErrors rejects those separately.
            if (dpis.Any(x => x == 0) && dpis.Any(x => x != 0))
            {
                errors.Add(this.Name + ": DpiX e DpiY vanno inseriti entrambi");
            }
        }

        /// <summary>
        /// Adds localisation keys rather than texts: a missing name, missing or invalid sizes,
        /// inconsistent DPI and out-of-range JPEG quality.
        /// </summary>
        protected override void AddValidationErrors(Action<string> add)
        {
            base.AddValidationErrors(add);
            if (string.IsNullOrEmpty(this.Name))
            {
                add("S_Config_OrderableObjects_Errors_NameIsMandatory");
            }
            // Height needs both Min and Max above zero, but width only needs one of them positive.
            // The min-over-max check runs only when the sizes pass, so a channel with zero sizes
            // reports just the measures error.
            if (MinHeight <= 0 || MaxHeight <= 0 || (MinWidth <= 0 && MaxWidth <= 0))
            {
                add("S_Config_OutputProfileChannels_Errors_Measures");
            }
            else
                if (MinHeight > MaxHeight || MinWidth > MaxWidth)
                {
                    add("S_Config_OutputProfileChannels_Errors_MinAndMaxMeasures");
                }
            // Rejects negative DPI and a DPI pair where exactly one value is zero: 300/0 fails,
            // while 0/0 and 300/600 pass.
            if (DpiX < 0 || DpiY < 0 || (DpiX != DpiY && (DpiX == 0 || DpiY == 0)))
            {
                add("S_Config_OutputProfileChannels_Errors_Dpi");
            }
            // Zero is allowed as "inherit from profile"; other values must lie in 50 to 100
            // inclusive, so 40 and 101 fail.
            if (JpegQuality != 0 && (JpegQuality < 50 || JpegQuality > 100))
            {
                add("S_Config_OutputProfiles_Errors_JpegQuality");
            }
        }

        /// <summary>
        /// Decides per product family whether this channel's size and type can host it;
        /// GetCreableProducts asks this for each group before listing it.
        /// </summary>
        protected virtual bool CanCreateProductByType(string type)
        {
            // Variable-size channels host only plain prints; every other family is refused here.
            if (IsVariable)
            {
                if (type != "Print")
                {
                    return false;
                }
            }
            // Type names not listed in the switch fall through to true.
            switch (type)
            {
                case "Print":
                    return true;
                // Passport photos need a small, single-sided channel.
                case "PassportPhoto":
                    {
                        if (IsSmallSize)
                        {
                            return !IsDuplex;
                        }
                        return false;
                    }
                // Photo cards need only a small channel, duplex or not.
                case "SingleSidePhotoCard":
                case "DoubleSidePhotoCard":
                    {
                        return IsSmallSize;
                    }
                case "Collage":
                    {
                        return !IsDuplex;
                    }
                case "Poster":
                    {
                        return !IsSmallSize;
                    }
                case "PhotoBook":
                    {
                        return true;
                    }
                case "Canvas":
                    {
                        return !IsLocalPrinter;
                    }
            }
            return true;
        }

        /// <summary>
        /// Base channels generate a single print product; subclasses can yield other or more
        /// products for GenerateDefaultProduct to set up.
        /// </summary>
        protected virtual IEnumerable<Product> GenerateDefaultProducts(Session session)
        {
            yield return new PrintProduct(session);
            yield break;
        }

        /// <summary>
        /// Builds the paper-type list from two flags, glossy first; the result is never empty.
        /// </summary>
        protected ICollection<PaperType> GetPaperTypesByCond(bool glossy, bool matte)
        {
            List<PaperType> paperTypes = new List<PaperType>();
            if (glossy)
            {
                paperTypes.Add(PaperType.Glossy);
            }
            if (matte)
            {
                paperTypes.Add(PaperType.Matte);
            }
            // With neither flag set, Glossy is returned as the fallback.
            if (paperTypes.Count != 0)
            {
                return paperTypes;
            }
            return new PaperType[]
            {
                PaperType.Glossy
            };
        }

        /// <summary>
        /// Called once the object is loaded from storage; it fills both display names from the
        /// loaded Name through DomainHelper, once in centimetres and once in inches.
        /// </summary>
        protected override void OnLoaded()
        {
            base.OnLoaded();
            this.NameInCentimeters = DomainHelper.GetNameInCentimetersOrInches(this.Name, false);
            this.NameInInches = DomainHelper.GetNameInCentimetersOrInches(this.Name, true);
        }
    }
}
