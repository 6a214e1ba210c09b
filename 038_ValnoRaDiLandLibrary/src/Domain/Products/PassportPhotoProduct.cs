/*
 * Holds the configuration of a passport photo sheet product: a grid of identical photo cells, with
 * layout, face-size limits and biometric options. Nearly every setting is read and written through
 * GetCustomPropertyValue/SetCustomPropertyValue with a default, and lengths are kept in pixels
 * with millimetre views converted by MeasureUtils. AfterConstruction seeds a 2 x 2 grid of 35 x 45
 * mm cells. AddValidationErrors checks that the grid fits the default output channel, and
 * CreatePages hands the same pixel layout to PassportPhotoHelper. The static flags IsBioLicensed
 * and UseIAMDefaultValues are shared by every instance and change which fields are listed and
 * which defaults are applied.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using DevExpress.Xpo;
using ValnoRa.Base;
using ValnoRa.Base.Configuration;
using ValnoRa.Base.IO;
using ValnoRa.Base.Utils;
using ValnoRa.DiLand.Library.Helpers;
using ValnoRa.DiLand.Library.Jobs;

namespace ValnoRa.DiLand.Library.Domain.Products
{
    [CreableType("S_Config_Products_PassportPhotos_SingularName")]
    [MapInheritance(MapInheritanceType.ParentTable)]
    public class PassportPhotoProduct : PhotoProduct, IPassportPhotoProduct
    {
        /// <summary>
        /// Comma-separated property names of the face-size and background settings; the length
        /// entries name the millimetre views, not the pixel properties.
        /// </summary>
        public const string BiometricDataFields = "FaceType,FaceHeightInMm,MaxFaceHeightInMm,FaceWidthInMm,MaxFaceWidthInMm,EyesToBottomDistanceInMm,MaxEyesToBottomDistanceInMm,ExpectedPassportBackground";

        /// <summary>
        /// Shared by all instances. GetCustomFields uses it to decide whether the bio fields are
        /// listed, except on IxvonoQuickLab, where IsBioProduct decides instead.
        /// </summary>
        public static bool IsBioLicensed;

        public static string PassportPhotoIconName;

        /// <summary>
        /// Shared by all instances and read only in AfterConstruction, so changing it affects only
        /// products constructed afterwards.
        /// </summary>
        public static bool UseIAMDefaultValues;

        public PassportPhotoProduct(Session session) : base(session) { }

        /// <summary>
        /// When true, GetRangeOfAcceptedPhotos caps an order line at Rows * Columns photos; when
        /// false the upper bound is int.MaxValue. The value is also passed to
        /// PassportPhotoHelper.CreatePages.
        /// </summary>
        [DomainField("S_Config_Products_PassportPhotos_AllowsMultiplePhotosPerPage", DomainFieldType.Boolean, ImplementationDate = "2017-10")]
        [NonPersistent]
        [Exportable]
        public bool AllowsMultiplePhotosPerPage
        {
            get
            {
                return GetCustomPropertyValue("AllowsMultiplePhotosPerPage", false);
            }
            set
            {
                SetCustomPropertyValue("AllowsMultiplePhotosPerPage", value);
            }
        }

        /// <summary>
        /// Grid width in cells; it defaults to 0 until AfterConstruction sets 2.
        /// AddValidationErrors reports any value below 1.
        /// </summary>
        [DomainField("S_Config_Products_PassportPhotos_Columns", DomainFieldType.Integer)]
        [NonPersistent]
        [Exportable]
        public int Columns
        {
            get
            {
                return GetCustomPropertyValue("Columns", 0);
            }
            set
            {
                SetCustomPropertyValue("Columns", value);
            }
        }

        /// <summary>
        /// A 1 x 1 grid is treated as a single-photo product; every other grid, including 2 x 1, is
        /// built as a composition.
        /// </summary>
        public override ProductCreationMode CreationMode
        {
            get
            {
                if (ContainsOnePhoto)
                {
                    return ProductCreationMode.Photo;
                }
                else
                {
                    return ProductCreationMode.Composition;
                }
            }
        }

        [DomainField("S_Config_Products_PassportPhotos_DisplayValidationReport", DomainFieldType.Boolean)]
        [NonPersistent]
        [Exportable]
        public bool DisplayValidationReport
        {
            get
            {
                return GetCustomPropertyValue("DisplayValidationReport", false);
            }
            set
            {
                SetCustomPropertyValue("DisplayValidationReport", value);
            }
        }

        public override string IxvonoCategory
        {
            get { return string.Empty; }
        }

        /// <summary>
        /// Background colour kept as a string; null when never set.
        /// </summary>
        [DomainField("S_Config_Products_PassportPhotos_ExpectedPassportBackground", DomainFieldType.Color, Bio = true)]
        [NonPersistent]
        [Exportable]
        public string ExpectedPassportBackground
        {
            get
            {
                return GetCustomPropertyValue<string>("ExpectedPassportBackground", null);
            }
            set
            {
                SetCustomPropertyValue("ExpectedPassportBackground", value);
            }
        }

        /// <summary>
        /// Stored in pixels, like every length below that has a millimetre companion.
        /// </summary>
        [NonPersistent]
        [Exportable]
        public double EyesToBottomDistance
        {
            get
            {
                return GetCustomPropertyValue("EyesToBottomDistance", 0d);
            }
            set
            {
                SetCustomPropertyValue("EyesToBottomDistance", value);
            }
        }

        /// <summary>
        /// Nothing is stored under this key. Reading converts the stored pixel value to millimetres
        /// and writing converts back. Each millimetre property below works the same way over its
        /// pixel property.
        /// </summary>
        [DomainField("S_Config_Products_PassportPhotos_EyesToBottomDistanceInMm", DomainFieldType.Double)]
        [NonPersistent]
        public double EyesToBottomDistanceInMm
        {
            get
            {
                return MeasureUtils.ConvertPxToMm(EyesToBottomDistance);
            }
            set
            {
                EyesToBottomDistance = MeasureUtils.ConvertMmToPx(value);
            }
        }

        /// <summary>
        /// Face height in pixels. Validation accepts only 0 to Height, and CanChangeCropOrientation
        /// requires it to be 0.
        /// </summary>
        [NonPersistent]
        [Exportable]
        public double FaceHeight
        {
            get
            {
                return GetCustomPropertyValue("FaceHeight", 0d);
            }
            set
            {
                SetCustomPropertyValue("FaceHeight", value);
            }
        }

        [DomainField("S_Config_Products_PassportPhotos_FaceHeightInMm", DomainFieldType.Double)]
        [NonPersistent]
        public double FaceHeightInMm
        {
            get
            {
                return MeasureUtils.ConvertPxToMm(FaceHeight);
            }
            set
            {
                FaceHeight = MeasureUtils.ConvertMmToPx(value);
            }
        }

        /// <summary>
        /// Read only when building the biometric info for GetInsideCropElement.
        /// </summary>
        [NonPersistent]
        [Exportable]
        public double FacePositionFromTop
        {
            get
            {
                return GetCustomPropertyValue("FacePositionFromTop", 0d);
            }
            set
            {
                SetCustomPropertyValue("FacePositionFromTop", value);
            }
        }

        [DomainField("S_Config_Products_PassportPhotos_FacePositionFromTopInMm", DomainFieldType.Double)]
        [NonPersistent]
        public double FacePositionFromTopInMm
        {
            get
            {
                return MeasureUtils.ConvertPxToMm(FacePositionFromTop);
            }
            set
            {
                FacePositionFromTop = MeasureUtils.ConvertMmToPx(value);
            }
        }

        /// <summary>
        /// Defaults to Oval; AfterConstruction switches it to Lines when UseIAMDefaultValues is
        /// set. It chooses the overlay drawn by GetInsideCropElement.
        /// </summary>
        [DomainField("S_Config_Products_PassportPhotos_FaceType", DomainFieldType.PassportPhotoProductFaceType)]
        [NonPersistent]
        [Exportable]
        public PassportPhotoProductFaceType FaceType
        {
            get
            {
                return GetCustomPropertyValue("FaceType", PassportPhotoProductFaceType.Oval);
            }
            set
            {
                SetCustomPropertyValue("FaceType", value);
            }
        }

        [NonPersistent]
        [Exportable]
        public double FaceWidth
        {
            get
            {
                return GetCustomPropertyValue("FaceWidth", 0d);
            }
            set
            {
                SetCustomPropertyValue("FaceWidth", value);
            }
        }

        [DomainField("S_Config_Products_PassportPhotos_FaceWidthInMm", DomainFieldType.Double)]
        [NonPersistent]
        public double FaceWidthInMm
        {
            get
            {
                return MeasureUtils.ConvertPxToMm(FaceWidth);
            }
            set
            {
                FaceWidth = MeasureUtils.ConvertMmToPx(value);
            }
        }

        /// <summary>
        /// Cell height in pixels. It drives page layout, crop size, the USB archive size and the
        /// fit check. AutoSetupByCellSize divides by it, so it must be set first.
        /// </summary>
        [NonPersistent]
        [Exportable]
        public double Height
        {
            get
            {
                return GetCustomPropertyValue("Height", 0d);
            }
            set
            {
                SetCustomPropertyValue("Height", value);
            }
        }

        [DomainField("S_Config_Products_PassportPhotos_HeightInMm", DomainFieldType.Double)]
        [NonPersistent]
        public double HeightInMm
        {
            get
            {
                return MeasureUtils.ConvertPxToMm(Height);
            }
            set
            {
                Height = MeasureUtils.ConvertMmToPx(value);
            }
        }

        /// <summary>
        /// Gap between columns in pixels; the fit check counts it Columns - 1 times.
        /// </summary>
        [NonPersistent]
        [Exportable]
        public double HorizontalSpacingBetweenPhotos
        {
            get
            {
                return GetCustomPropertyValue("HorizontalSpacingBetweenPhotos", 0d);
            }
            set
            {
                SetCustomPropertyValue("HorizontalSpacingBetweenPhotos", value);
            }
        }

        [DomainField("S_Config_Products_PassportPhotos_HorizontalSpacingBetweenCalmeLionMm", DomainFieldType.Double)]
        [NonPersistent]
        public double HorizontalSpacingBetweenCalmeLionMm
        {
            get
            {
                return MeasureUtils.ConvertPxToMm(HorizontalSpacingBetweenPhotos);
            }
            set
            {
                HorizontalSpacingBetweenPhotos = MeasureUtils.ConvertMmToPx(value);
            }
        }

        /// <summary>
        /// When true, the fit check halves the usable width (horizontal) or height (vertical) of
        /// the channel before testing the grid.
        /// </summary>
        [DomainField("S_Config_Products_PassportPhotos_IncludesPortrait", "S_Config_Products_PassportPhotos_IncludesPortrait_Help", DomainFieldType.Boolean)]
        [NonPersistent]
        [Exportable]
        public bool IncludesPortrait
        {
            get
            {
                return GetCustomPropertyValue("IncludesPortrait", false);
            }
            set
            {
                SetCustomPropertyValue("IncludesPortrait", value);
            }
        }

        /// <summary>
        /// The ANTS composition action is offered only when both this and the ANTSEnabled setting
        /// are true.
        /// </summary>
        [DomainField("ANTS", DomainFieldType.Boolean)]
        [NonPersistent]
        [Exportable]
        public bool IsANTSSupported
        {
            get
            {
                return GetCustomPropertyValue("IsANTSSupported", false);
            }
            set
            {
                SetCustomPropertyValue("IsANTSSupported", value);
            }
        }

        /// <summary>
        /// SupportsBio returns this flag, and it selects the bio variants of the e-mail and USB
        /// switches in GetProductCompositionActions.
        /// </summary>
        [DomainField("S_Config_Products_PassportPhotos_IsBioEnabled", DomainFieldType.Boolean, Bio = true)]
        [NonPersistent]
        [Exportable]
        public bool IsBioEnabled
        {
            get
            {
                return GetCustomPropertyValue("IsBioEnabled", false);
            }
            set
            {
                SetCustomPropertyValue("IsBioEnabled", value);
            }
        }

        /// <summary>
        /// False in this class; derived classes can override it, which changes the field lists,
        /// icon and category.
        /// </summary>
        public virtual bool IsBioProduct
        {
            get { return false; }
        }

        /// <summary>
        /// Non-virtual read of IsBioProduct, so callers still get a derived class's override.
        /// </summary>
        public bool IsBioProductInterface
        {
            get { return IsBioProduct; }
        }

        /// <summary>
        /// The UK ePassport action needs both this and the UKePassportEnabled setting.
        /// </summary>
        [DomainField("S_Texts_UKePassport", DomainFieldType.Boolean)]
        [NonPersistent]
        [Exportable]
        public bool IsUKePassportSupported
        {
            get
            {
                return GetCustomPropertyValue("IsUKePassportSupported", false);
            }
            set
            {
                SetCustomPropertyValue("IsUKePassportSupported", value);
            }
        }

        [NonPersistent]
        [Exportable]
        public double MaxEyesToBottomDistance
        {
            get
            {
                return GetCustomPropertyValue("MaxEyesToBottomDistance", 0d);
            }
            set
            {
                SetCustomPropertyValue("MaxEyesToBottomDistance", value);
            }
        }

        [DomainField("S_Config_Products_PassportPhotos_MaxEyesToBottomDistanceInMm", DomainFieldType.Double)]
        [NonPersistent]
        public double MaxEyesToBottomDistanceInMm
        {
            get
            {
                return MeasureUtils.ConvertPxToMm(MaxEyesToBottomDistance);
            }
            set
            {
                MaxEyesToBottomDistance = MeasureUtils.ConvertMmToPx(value);
            }
        }

        /// <summary>
        /// Upper face-height limit in pixels. GetFaceRectToApply reads its millimetre view, and a
        /// nonzero value blocks crop orientation changes.
        /// </summary>
        [NonPersistent]
        [Exportable]
        public double MaxFaceHeight
        {
            get
            {
                return GetCustomPropertyValue("MaxFaceHeight", 0d);
            }
            set
            {
                SetCustomPropertyValue("MaxFaceHeight", value);
            }
        }

        [DomainField("S_Config_Products_PassportPhotos_MaxFaceHeightInMm", DomainFieldType.Double)]
        [NonPersistent]
        public double MaxFaceHeightInMm
        {
            get
            {
                return MeasureUtils.ConvertPxToMm(MaxFaceHeight);
            }
            set
            {
                MaxFaceHeight = MeasureUtils.ConvertMmToPx(value);
            }
        }

        [NonPersistent]
        [Exportable]
        public double MaxFaceWidth
        {
            get
            {
                return GetCustomPropertyValue("MaxFaceWidth", 0d);
            }
            set
            {
                SetCustomPropertyValue("MaxFaceWidth", value);
            }
        }

        [DomainField("S_Config_Products_PassportPhotos_MaxFaceWidthInMm", DomainFieldType.Double)]
        [NonPersistent]
        public double MaxFaceWidthInMm
        {
            get
            {
                return MeasureUtils.ConvertPxToMm(MaxFaceWidth);
            }
            set
            {
                MaxFaceWidth = MeasureUtils.ConvertMmToPx(value);
            }
        }

        [DomainField("S_Config_Products_PassportPhotos_NumberOfDifferentPhotosPerPage", DomainFieldType.Integer)]
        [NonPersistent]
        [Exportable]
        public int NumberOfDifferentPhotosPerPage
        {
            get
            {
                return GetCustomPropertyValue("NumberOfDifferentPhotosPerPage", 0);
            }
            set
            {
                SetCustomPropertyValue("NumberOfDifferentPhotosPerPage", value);
            }
        }

        /// <summary>
        /// Defaults to Horizontally. It affects page size, the 3:2 or 2:3 fit area, the logo size
        /// and the logo field header.
        /// </summary>
        [DomainField("S_Config_Products_Orientation", DomainFieldType.ProductOrientation)]
        [NonPersistent]
        [Exportable]
        public ProductOrientation Orientation
        {
            get
            {
                return GetCustomPropertyValue("Orientation", ProductOrientation.Horizontally);
            }
            set
            {
                SetCustomPropertyValue("Orientation", value);
                // While the object is loading, the value is stored but OnPresentationChanged is
                // not raised.
                if (IsLoading)
                {
                    return;
                }
                OnPresentationChanged();
            }
        }

        /// <summary>
        /// Unlike the other settings this is an ordinary persistent property. It holds a file name
        /// that CreatePages resolves against the repository images directory.
        /// </summary>
        [DomainField("S_Config_Products_PassportPhotos_PassportLogo", DomainFieldType.RepositoryImage, ImplementationDate = "2016-11", AlviVik = false)]
        [Exportable(FileInFolder = "Resources")]
        public string PassportLogo
        {
            get
            {
                return GetPropertyValue<string>("PassportLogo");
            }
            set
            {
                SetPropertyValue<string>("PassportLogo", value);
            }
        }

        /// <summary>
        /// Passed on to the page helper when pages are created.
        /// </summary>
        [NonPersistent]
        [Exportable]
        [DomainField("S_Config_Products_PassportPhotos_PrintCutHelpers", DomainFieldType.Boolean)]
        public bool PrintCutHelpers
        {
            get
            {
                return GetCustomPropertyValue("PrintCutHelpers", false);
            }
            set
            {
                SetCustomPropertyValue("PrintCutHelpers", value);
            }
        }

        /// <summary>
        /// When true, the fit check reserves an extra 5 mm of height on the sheet.
        /// </summary>
        [DomainField("S_Config_Products_PassportPhotos_PrintDetails", DomainFieldType.Boolean, ImplementationDate = "2016-11")]
        [NonPersistent]
        [Exportable]
        public bool PrintDetails
        {
            get
            {
                return GetCustomPropertyValue("PrintDetails", false);
            }
            set
            {
                SetCustomPropertyValue("PrintDetails", value);
            }
        }

        [DomainField("S_Config_Products_PassportPhotos_PrintValidationReport", DomainFieldType.Boolean)]
        [NonPersistent]
        [Exportable]
        public bool PrintValidationReport
        {
            get
            {
                return GetCustomPropertyValue("PrintValidationReport", false);
            }
            set
            {
                SetCustomPropertyValue("PrintValidationReport", value);
            }
        }

        /// <summary>
        /// Grid height in cells; it defaults to 0 until AfterConstruction sets 2. Validation
        /// reports any value below 1.
        /// </summary>
        [DomainField("S_Config_Products_PassportPhotos_Rows", DomainFieldType.Integer)]
        [NonPersistent]
        [Exportable]
        public int Rows
        {
            get
            {
                return GetCustomPropertyValue("Rows", 0);
            }
            set
            {
                SetCustomPropertyValue("Rows", value);
            }
        }

        public override bool ShowCopies
        {
            get { return true; }
        }

        /// <summary>
        /// Gap between rows in pixels. The fit check counts it Rows - 1 times, and its millimetre
        /// view carries the vertical-spacing label.
        /// </summary>
        [NonPersistent]
        [Exportable]
        public double SpacingBetweenPhotos
        {
            get
            {
                return GetCustomPropertyValue("SpacingBetweenPhotos", 0d);
            }
            set
            {
                SetCustomPropertyValue("SpacingBetweenPhotos", value);
            }
        }

        [DomainField("S_Config_Products_PassportPhotos_VerticalSpacingBetweenCalmeLionMm", DomainFieldType.Double)]
        [NonPersistent]
        public double SpacingBetweenCalmeLionMm
        {
            get
            {
                return MeasureUtils.ConvertPxToMm(SpacingBetweenPhotos);
            }
            set
            {
                SpacingBetweenPhotos = MeasureUtils.ConvertMmToPx(value);
            }
        }

        /// <summary>
        /// Bio support follows the per-product IsBioEnabled switch.
        /// </summary>
        public override bool SupportsBio
        {
            get { return IsBioEnabled; }
        }

        public override bool SupportsPartialMatte
        {
            get { return false; }
        }

        public override bool SupportsPassportPhotosBiometricData
        {
            get
            {
                return true;
            }
        }

        public override bool SupportsSortPages
        {
            get { return false; }
        }

        [NonPersistent]
        [Exportable]
        public double Width
        {
            get
            {
                return GetCustomPropertyValue("Width", 0d);
            }
            set
            {
                SetCustomPropertyValue("Width", value);
            }
        }

        [DomainField("S_Config_Products_PassportPhotos_WidthInMm", DomainFieldType.Double)]
        [NonPersistent]
        public double WidthInMm
        {
            get
            {
                return MeasureUtils.ConvertPxToMm(Width);
            }
            set
            {
                Width = MeasureUtils.ConvertMmToPx(value);
            }
        }

        /// <summary>
        /// True only for a 1 x 1 grid. It switches creation mode, crop-orientation rights, naming
        /// and default category.
        /// </summary>
        private bool ContainsOnePhoto
        {
            get
            {
                return Rows == 1 && Columns == 1;
            }
        }

        /// <summary>
        /// Order matters only in that the base runs first. The InMm setters then store 45 mm and 35
        /// mm as pixels. The IAM branch adds automatic face processing, cropping, details, cut
        /// marks and the Lines face type.
        /// </summary>
        public override void AfterConstruction()
        {
            base.AfterConstruction();
            Rows = 2;
            Columns = 2;
            HeightInMm = 45;
            WidthInMm = 35;
            DisplayValidationReport = true;
            if (UseIAMDefaultValues)
            {
                ApplyFaceMatic = true;
                ApplyCropByDefault = true;
                PrintDetails = true;
                PrintCutHelpers = true;
                FaceType = PassportPhotoProductFaceType.Lines;
            }
        }

        /// <summary>
        /// Starts horizontal in a 3:2 area adjusted from the channel maximum. If two cells stacked
        /// exceed that area's height, it switches to vertical and a 2:3 area. Rows and columns are
        /// then the truncated number of cells that fit. For a 1800 x 1200 area and 413 x 531 cells:
        /// 1062 is not above 1200, so the layout stays horizontal, with Rows = 2 and Columns = 4.
        /// Width and Height must be positive, because zero makes the divisions infinite before the
        /// int cast.
        /// </summary>
        public void AutoSetupByCellSize()
        {
            Orientation = ProductOrientation.Horizontally;
            System.Windows.Size adjustedSize = SizeUtils.GetAdjustedSize(new System.Windows.Size(DefaultOutputProfileChannel.MaxWidth, DefaultOutputProfileChannel.MaxHeight), new System.Windows.Size(3, 2));
            if (Height * 2 > adjustedSize.Height)
            {
                Orientation = ProductOrientation.Vertically;
                adjustedSize = SizeUtils.GetAdjustedSize(new System.Windows.Size(DefaultOutputProfileChannel.MaxWidth, DefaultOutputProfileChannel.MaxHeight), new System.Windows.Size(2, 3));
            }
            Rows = (int)Math.Truncate(adjustedSize.Height / Height);
            Columns = (int)Math.Truncate(adjustedSize.Width / Width);
        }

        /// <summary>
        /// Crop orientation may change only for a single photo with no face-height constraints.
        /// </summary>
        public override bool CanChangeCropOrientation()
        {
            return ContainsOnePhoto && FaceHeight == 0 && MaxFaceHeight == 0;
        }

        public override void CreatePages(OrderLine orderLine, int numberOfPages, IProductPageLayout fixedLayout, CompositionPreparationMode preparationMode)
        {
            string logoPath;
            // Null when no logo is set; otherwise the full path of the named file under the
            // repository images directory.
            logoPath = ((!StringUtils.HasContent(PassportLogo)) ? null : DiLandRepository.Current.ImagesDirectory.GetChildFile(PassportLogo).FullName);
            // All lengths are passed in pixels. The helper receives both spacings and the print
            // flags, along with the logo path.
            PassportPhotoHelper.CreatePages(orderLine, Rows, Columns, AllowsMultiplePhotosPerPage, Orientation, Width, Height, HorizontalSpacingBetweenPhotos, SpacingBetweenPhotos, PrintCutHelpers, IncludesPortrait, logoPath, PrintValidationReport, PrintDetails);
        }

        public override int GetArchiveOnUsbMaxSize(OrderLine orderLine)
        {
            // Takes 300 times the longer cell side in inches. If that side converts to 45 mm, 45 /
            // 25.4 ≈ 1.77 in and the result is about 531.
            return Convert.ToInt32(300.0 * Math.Max(MeasureUtils.ConvertPxToInches(Height), MeasureUtils.ConvertPxToInches(Width)));
        }

        public override string GetCustomFields()
        {
            bool flag = IsBioLicensed;
            // On IxvonoQuickLab the product's own IsBioProduct replaces the shared license flag.
            if (DomainGlobal.IsIxvonoQuickLab)
            {
                flag = IsBioProduct;
            }
            // The bio suffix starts with a comma so it can be appended directly to the base list.
            string text = (flag ? ",IsBioEnabled,DisplayValidationReport,PrintValidationReport,IsANTSSupported+IsUKePassportSupported" : string.Empty);
            return "Orientation+Rows+Columns,HeightInMm+WidthInMm,ApplyCropByDefault+HorizontalSpacingBetweenCalmeLionMm+SpacingBetweenCalmeLionMm,IncludesPortrait+PrintCutHelpers+PassportLogo,ApplyFaceMatic+PrintDetails,AllowsMultiplePhotosPerPage" + text;
        }

        public override System.Windows.Size GetDefaultCropSize(System.Windows.Size originalSize)
        {
            // Always the cell size in pixels, whatever the original image size is, so crops keep
            // the cell's aspect ratio.
            return new System.Windows.Size(Width, Height);
        }

        public override string GetExportPassportPhotosProductNameByOrderLine(OrderLine orderLine)
        {
            // The base name is computed first and returned unchanged for a single photo or a null
            // order line.
            string exportPassportPhotosProductNameByOrderLine = base.GetExportPassportPhotosProductNameByOrderLine(orderLine);
            if (ContainsOnePhoto)
            {
                return exportPassportPhotosProductNameByOrderLine;
            }
            if (orderLine == null)
            {
                return exportPassportPhotosProductNameByOrderLine;
            }
            // The casts truncate, so 34.99 mm becomes 34. With Name "ID" and a 35 x 45 mm cell the
            // result is "ID_35x45".
            int widthMm = (int)WidthInMm;
            int heightMm = (int)HeightInMm;
            return string.Format("{0}_{1}x{2}", Name, widthMm, heightMm);
        }

        public override System.Windows.Rect GetFaceRectToApply(double pixelWidth, double pixelHeight, System.Windows.Rect faceRect, Props passportPhotoParams)
        {
            // Millimetre print size that the helper uses to shape each candidate rectangle.
            System.Windows.Size printSize = new System.Windows.Size(WidthInMm, HeightInMm);
            
            List<Rect?> cropRects = new List<System.Windows.Rect?>();
            double[] source = new double[]
		    {
			    Math.Max(FaceHeightInMm, 0.0),
			    Math.Max(MaxFaceHeightInMm, 0.0)
		    };
            // Negative values are clamped to zero and zeros are dropped. With both at zero only
            // the outer rect of the face is tried. With 32 and 36 the average is 34; with only 36
            // set it is 36.
            if (!source.Any((double x) => x > 0.0))
            {
                // With no face height set, only the outer rectangle of the face is tried, and
                // Rect.Empty is returned if it falls outside the image.
                Rect? outerRect = SizeUtils.GetOuterRect(faceRect, printSize);
                return PassportPhotoHelper.IsCropOutOfBound(outerRect.Value, pixelWidth, pixelHeight) ? Rect.Empty : outerRect.Value;
            }
            double averageFaceHeight = 
                source.Where(
                                (double x) => 
                                    x > 0.0
                            ).Average();

            // Candidates are queued in a fixed priority: the average height, then
            // MaxFaceHeightInMm, each first with the helper's last argument false and then with
            // true. The plain outer rectangle comes last.
            Rect? cropRect = PassportPhotoHelper.GetCropRect(printSize, faceRect, 0.0, averageFaceHeight, false);
            cropRects.Add(cropRect);
            cropRect = PassportPhotoHelper.GetCropRect(printSize, faceRect, 0.0, MaxFaceHeightInMm, false);
            cropRects.Add(cropRect);
            cropRect = PassportPhotoHelper.GetCropRect(printSize, faceRect, 0.0, averageFaceHeight, true);
            cropRects.Add(cropRect);
            cropRect = PassportPhotoHelper.GetCropRect(printSize, faceRect, 0.0, MaxFaceHeightInMm, true);
            cropRects.Add(cropRect);

            cropRect = SizeUtils.GetOuterRect(faceRect, printSize);
            cropRects.Add(cropRect);

            // The first candidate that stays inside the pixel bounds wins; if none does, the
            // result is Rect.Empty.
            Rect? rect = cropRects.FirstOrDefault(
                    (Rect? x) => 
                        !PassportPhotoHelper.IsCropOutOfBound(x.Value, pixelWidth, pixelHeight)
                );
            if (rect.HasValue)
            {
                return rect.Value;
            }
            return Rect.Empty;
        }

        public override FrameworkElement GetInsideCropElement(System.Windows.Size parentElementSize, OutputProfileChannel channel)
        {
            // Copies the pixel measures, not the millimetre views, into the info passed to the
            // overlay helper.
            PassportPhotoBiometricInfo passportPhotoBiometricInfo = new PassportPhotoBiometricInfo();
            passportPhotoBiometricInfo.EyesToBottomDistance = EyesToBottomDistance;
            passportPhotoBiometricInfo.FaceHeight = FaceHeight;
            passportPhotoBiometricInfo.FacePositionFromTop = FacePositionFromTop;
            passportPhotoBiometricInfo.FaceWidth = FaceWidth;
            passportPhotoBiometricInfo.Height = Height;
            passportPhotoBiometricInfo.MaxEyesToBottomDistance = MaxEyesToBottomDistance;
            passportPhotoBiometricInfo.MaxFaceHeight = MaxFaceHeight;
            passportPhotoBiometricInfo.MaxFaceWidth = MaxFaceWidth;
            passportPhotoBiometricInfo.Width = Width;
            PassportPhotoBiometricInfo biometrics = passportPhotoBiometricInfo;
            return PassportPhotoHelper.GetInsideCropElement(parentElementSize, FaceType, biometrics);
        }

        public override System.Windows.Size GetPageSize(OrderLine orderLine, int pagePosition)
        {
            // Dereferences orderLine.Order, so orderLine must not be null.
            Order order = orderLine.Order;
            OutputProfileChannel defaultOutputProfileChannel = DefaultOutputProfileChannel;
            // ANTS and e-mail output always use landscape: the longer channel side becomes the
            // width, whatever Orientation says.
            if (order.ANTS || order.SendPassportPhotosViaEmail)
            {
                return new System.Windows.Size(Math.Max(defaultOutputProfileChannel.MaxWidth, defaultOutputProfileChannel.MaxHeight), Math.Min(defaultOutputProfileChannel.MaxWidth, defaultOutputProfileChannel.MaxHeight));
            }
            bool channelIsVertical = DefaultOutputProfileChannel.IsVertical();
            bool productIsVertical = Orientation == ProductOrientation.Vertically;
            // When the channel's orientation differs from the product's, the channel sides are
            // swapped. A horizontal product on a channel that IsVertical reports as vertical gets
            // MaxHeight x MaxWidth.
            if (channelIsVertical != productIsVertical)
            {
                return new System.Windows.Size(DefaultOutputProfileChannel.MaxHeight, DefaultOutputProfileChannel.MaxWidth);
            }
            return new System.Windows.Size(DefaultOutputProfileChannel.MaxWidth, DefaultOutputProfileChannel.MaxHeight);
        }

        public override string GetPrintToolFields()
        {
            // Unlike GetCustomFields, the bio suffix here depends only on IsBioProduct and ignores
            // the license flag.
            string bioFields = IsBioProduct ? ",IsBioEnabled,DisplayValidationReport,PrintValidationReport,IsANTSSupported+IsUKePassportSupported" : string.Empty;
            return "Name,DefaultOutputProfileChannel+Visible,ProductPaperTypes+Icon,ProductCode,BarcodeType+Ean,GS1DataMatrix240,Orientation+Rows+Columns,HeightInMm+WidthInMm,HorizontalSpacingBetweenCalmeLionMm+SpacingBetweenCalmeLionMm,IncludesPortrait+PrintCutHelpers,PrintDetails+PassportLogo" + bioFields;
        }

        /// <summary>
        /// Edit and change photo are always offered. Each delivery action appears only when it is
        /// enabled (for a bio product, its Bio switch), and ANTS and UK ePassport also need product support.
        /// </summary>
        public override System.Collections.Generic.IEnumerable<ProductCompositionAction> GetProductCompositionActions()
        {
            yield return new ProductCompositionAction("S_Views_EditViewPages_EditPhoto", "EditPhoto", "ModifyPage");
            yield return new ProductCompositionAction("S_Views_EditViewPages_ChangePhoto", "ChangePhoto", "ChangeVis");
            // Because this is an iterator, Settings is fetched only when enumeration goes past the
            // two fixed actions. Each further action is yielded with Highlight set.
            Settings settings = Settings.GetSettings(Session);
            if (SupportsBio ? settings.SendBioPassportPhotosViaEmailEnabled : settings.SendPassportPhotosViaEmailEnabled)
            {
                ProductCompositionAction productCompositionAction2 = new ProductCompositionAction("E-mail", "SendPassportPhotosViaEmail", "ModifyPage");
                productCompositionAction2.Highlight = true;
                yield return productCompositionAction2;
            }
            if (SupportsBio ? settings.ArchiveBioPassportPhotosOnUsbEnabled : settings.ArchivePassportPhotosOnUsbEnabled)
            {
                ProductCompositionAction productCompositionAction3 = new ProductCompositionAction("S_Views_EditViewPages_ArchivePassportPhotosOnUsb", "ArchivePassportPhotosOnUsb", "ModifyPage");
                productCompositionAction3.Highlight = true;
                yield return productCompositionAction3;
            }
            if (settings.ANTSEnabled && IsANTSSupported)
            {
                ProductCompositionAction productCompositionAction4 = new ProductCompositionAction("ANTS", "ANTS", "ModifyPage");
                productCompositionAction4.Highlight = true;
                yield return productCompositionAction4;
            }
            if (settings.UKePassportEnabled && IsUKePassportSupported)
            {
                ProductCompositionAction productCompositionAction5 = new ProductCompositionAction("S_Texts_UKePassport", "UKePassport", "ModifyPage");
                productCompositionAction5.Highlight = true;
                yield return productCompositionAction5;
            }
        }

        public override string GetProductNameByOrderLine(OrderLine orderLine)
        {
            // Null means no special name, both for a single photo and for a missing order line.
            if (ContainsOnePhoto)
            {
                return null;
            }
            if (orderLine == null)
            {
                return null;
            }
            // Millimetres are rounded here, not truncated as in
            // GetExportPassportPhotosProductNameByOrderLine.
            int widthMm = Convert.ToInt32(Math.Round(WidthInMm));
            int heightMm = Convert.ToInt32(Math.Round(HeightInMm));
            string nameInCentimetersOrInches = NameInCentimetersOrInches;
            // This is a plain substring test. A name such as "Passport 35x45" is returned as is,
            // and a name containing "135" also matches 35. Otherwise the result is "Name (35 mm x
            // 45 mm)".
            if (nameInCentimetersOrInches.Contains(widthMm.ToString()) || nameInCentimetersOrInches.Contains(heightMm.ToString()))
            {
                return NameInCentimetersOrInches;
            }
            return string.Format("{0} ({1} mm x {2} mm)", NameInCentimetersOrInches, widthMm, heightMm);
        }

        public override Range<int> GetRangeOfAcceptedPhotos(OrderLineContext context)
        {
            if (AllowsMultiplePhotosPerPage)
            {
                // A 2 x 2 grid accepts 1 to 4 photos.
                return new Range<int>(1, Rows * Columns);
            }
            return new Range<int>(1, int.MaxValue);
        }

        public override Range<int> GetRangeOfAvailablePagesPerOrderLine()
        {
            // An order line always has exactly one page.
            return new Range<int>(1, 1);
        }

        public override TemplatePage[] GetTemplatePages()
        {
            return new TemplatePage[]
			{
				new TemplatePage
				{
					LayoutGroupId = "*"
				}
			};
        }

        public override string GetTranslatedFieldHeader(string fieldName)
        {
            if (fieldName != null && fieldName == "PassportLogo")
            {
                // The logo field header depends on Orientation.
                return PassportPhotoHelper.GetPassportLogoFieldHeader(Orientation);
            }
            return base.GetTranslatedFieldHeader(fieldName);
        }

        protected override void AddValidationErrors(Action<string> add)
        {
            // Errors are reported as resource keys through the add callback, after the base
            // class's own errors. The Measures key can be added twice when both of the first two
            // measure checks fail.
            base.AddValidationErrors(add);
            if (Rows < 1 || Columns < 1)
            {
                add("S_Config_Products_PassportPhotos_Errors_ColumnsAndRows");
            }
            if (Height <= 0 || Width <= 0)
            {
                add("S_Config_Products_PassportPhotos_Errors_Measures");
            }
            if (FaceHeight < 0 || FaceHeight > Height)
            {
                add("S_Config_Products_PassportPhotos_Errors_Measures");
            }
            OutputProfileChannel defaultOutputProfileChannel = DefaultOutputProfileChannel;
            // Without a default channel the fit check is skipped, and only the basic checks above
            // apply.
            if (defaultOutputProfileChannel == null)
            {
                return;
            }

            System.Windows.Size usableSize = new System.Windows.Size(defaultOutputProfileChannel.MaxWidth, defaultOutputProfileChannel.MaxHeight);
            if (Orientation == ProductOrientation.Horizontally)
            {
                usableSize = SizeUtils.GetAdjustedSize(usableSize, new System.Windows.Size(3, 2));
            }
            else
            {
                usableSize = SizeUtils.GetAdjustedSize(usableSize, new System.Windows.Size(2, 3));
            }
            // The portrait takes half of the usable area along the orientation's long axis.
            if (IncludesPortrait)
            {
                
                if (Orientation == ProductOrientation.Horizontally)
                {
                    usableSize.Width /= 2;
                }
                else
                {
                    usableSize.Height /= 2;
                }
            }
            bool measuresDontMatch = false;
            // Required size is the cells plus the gaps between them. Two 413 px columns with a 20
            // px gap need 846 px, before the logo width is added.
            double requiredWidth = Columns * Width + (Columns - 1) * HorizontalSpacingBetweenPhotos;
            double requiredHeight = Rows * Height + (Rows - 1) * SpacingBetweenPhotos;
            // A logo always adds width, using the helper's horizontal or vertical logo size.
            if (StringUtils.HasContent(PassportLogo))
            {
                if (Orientation == ProductOrientation.Horizontally)
                {
                    requiredWidth += PassportPhotoHelper.LogoSizeOnHorizontal.Width;
                }
                else
                {
                    requiredWidth += PassportPhotoHelper.LogoSizeOnVertical.Width;
                }
            }
            if (PrintDetails)
            {
                requiredHeight += MeasureUtils.ConvertMmToPx(5);
            }
            // Only one MeasuresDontMatch error is added, even when both width and height overflow.
            if (requiredWidth > usableSize.Width)
            {
                measuresDontMatch = true;
            }
            else if (requiredHeight > usableSize.Height)
            {
                measuresDontMatch = true;
            }
            if (measuresDontMatch)
            {
                add("S_Config_Products_PassportPhotos_Errors_MeasuresDontMatch");
            }
        }

        protected override PresentationCategory GetDefaultAutoCategory(PresentationCategory root)
        {
            // The single-photo check comes first, so a 1 x 1 bio product still lands in
            // PrintWithBorders. The bio category needs both IsBioEnabled and IsBioProduct.
            if (ContainsOnePhoto)
            {
                return root.GetOrCreateChildrenSpecialPresentationCategory(SpecialPresentationCategory.PrintWithBorders);
            }
            if (IsBioEnabled && IsBioProduct)
            {
                return root.GetOrCreateChildrenSpecialPresentationCategory(SpecialPresentationCategory.BioPassportPhotos);
            }
            return root.GetOrCreateChildrenSpecialPresentationCategory(SpecialPresentationCategory.PassportPhotos);
        }

        protected override string GetDefaultIconName()
        {
            // The icon is chosen from the grid size, the portrait option and the two bio flags.
            return PassportPhotoHelper.GetDefaultIconName(Rows, Columns, IncludesPortrait, IsBioProduct, IsBioEnabled);
        }

        protected override object GetTemplateCompositionModeInternal(TemplateCompositionModeStep step)
        {
            // Returns a new view for every step.
            return new GadgetPagesView();
        }

        /// <summary>
        /// A positive fixed width wins; otherwise the width is three quarters of the face height,
        /// so a face height of 40 gives 30.
        /// </summary>
        private double CalculateFaceWidth(double fixedFaceWidth, double faceHeight)
        {
            if (fixedFaceWidth > 0)
            {
                return fixedFaceWidth;
            }
            return faceHeight / 4 * 3;
        }

        /// <summary>
        /// Builds a 3 mm square that draws a 1-unit light-gray line only on the sides named by the
        /// alignments, so Left with Top gives a top-left corner mark.
        /// </summary>
        private System.Windows.Controls.Border GetCutHelper(System.Windows.HorizontalAlignment h, System.Windows.VerticalAlignment v)
        {
            double top = ((v == System.Windows.VerticalAlignment.Top) ? 1 : 0);
            double bottom = ((v == System.Windows.VerticalAlignment.Bottom) ? 1 : 0);
            double left = ((h == System.Windows.HorizontalAlignment.Left) ? 1 : 0);
            double right = ((h == System.Windows.HorizontalAlignment.Right) ? 1 : 0);
            return new System.Windows.Controls.Border
            {
                Height = MeasureUtils.ConvertMmToPx(3),
                Width = MeasureUtils.ConvertMmToPx(3),
                BorderThickness = 
                                new System.Windows.Thickness(left, top, right, bottom),
                BorderBrush = System.Windows.Media.Brushes.LightGray,
                HorizontalAlignment = h,
                VerticalAlignment = v
            };
        }
    }
}
