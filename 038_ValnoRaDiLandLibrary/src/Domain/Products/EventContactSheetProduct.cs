/*
 * Defines a print product that turns an order's images into contact sheet pages. Each cell on a
 * page shows a photo, an optional watermark and a caption built from the order's event id and the
 * photo's event id. CreatePages expands images by quantity and splits them into groups of Rows *
 * Columns. For each group it builds a WPF DockPanel (header, footer, image grid), serializes it to
 * XAML and stores it in an OrderPage. Most settings are custom property values with millimetre
 * wrappers over pixel storage. GetNextOrderEventId hands out event ids from a counter that it
 * advances, and GetFields describes how the settings are grouped into sections.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using DevExpress.Xpo;
using ValnoRa.Base;
using ValnoRa.Base.Configuration;
using ValnoRa.Base.Utils;
using ValnoRa.DiLand.Library.Controls;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.DiLand.Library.Jobs;
using ValnoRa.DiLand.Library.Helpers;
using ValnoRa.DiLand.Library.Utils;
using WinFrameworkElement = System.Windows.FrameworkElement;
using WinImage = System.Windows.Controls.Image;

namespace ValnoRa.DiLand.Library.Domain.Products
{
	/// <summary>
	/// XPO maps this class's persistent members, the caption alignment properties not marked
	/// NonPersistent, to a table of its own rather than to the base class table.
	/// </summary>
	[MapInheritance(MapInheritanceType.OwnTable)]
	[CreableType("S_Config_Products_EventContactSheet_SingularName")]
	public class EventContactSheetProduct : MultiPhotoProduct
	{
		public EventContactSheetProduct(Session session)
			: base(session)
		{ }

		public override bool AlwaysCanChangeQuantity { get { return false; } }

		#region Properties from wizard configuration

		/// <summary>
		/// Holds a color as a string. AfterConstruction writes it with ColorConverter's invariant
		/// form, and GetImageControl reads it back with BrushConverter, using white if the
		/// conversion throws.
		/// </summary>
		[NonPersistent]
		[Exportable]
		[DomainField("S_Config_Products_EventContactSheetProduct_CaptionBackgroundColor", DomainFieldType.Color)]
		public string CaptionBackgroundColor
		{
			get { return GetCustomPropertyValue<string>("CaptionBackgroundColor", null); }
			set { SetCustomPropertyValue("CaptionBackgroundColor", value); }
		}

		/// <summary>
		/// A percentage turned into brush opacity as 1 - value / 100. For example, 25 gives 0.75
		/// and the default 0 gives a fully opaque caption background.
		/// </summary>
		[NonPersistent]
		[Exportable]
		[DomainField("S_Config_Products_EventContactSheetProduct_CaptionBackgroundColorTransparency", DomainFieldType.Double)]
		public double CaptionBackgroundColorTransparency
		{
			get { return GetCustomPropertyValue<double>("CaptionBackgroundColorTransparency", 0d); }
			set { SetCustomPropertyValue("CaptionBackgroundColorTransparency", value); }
		}

		[NonPersistent]
		[Exportable]
		[DomainField("S_Config_Products_EventContactSheetProduct_CaptionColor", DomainFieldType.Color)]
		public string CaptionColor
		{
			get { return GetCustomPropertyValue<string>("CaptionColor", null); }
			set { SetCustomPropertyValue("CaptionColor", value); }
		}

		/// <summary>
		/// Unlike the NonPersistent settings, this goes through XPO's GetPropertyValue, so it is a
		/// mapped column. Until it is set, it holds the enum's default value.
		/// </summary>
		[Exportable]
		[DomainField("S_Config_Products_EventContactSheetProduct_CaptionHorizontalAlignment", DomainFieldType.ItemHorizontalAlignment)]
		public ItemHorizontalAlignment CaptionHorizontalAlignment
		{
			get { return GetPropertyValue<ItemHorizontalAlignment>("CaptionHorizontalAlignment"); }
			set { SetPropertyValue("CaptionHorizontalAlignment", value); }
		}

		/// <summary>
		/// Stored in pixels and used directly as the caption Border's bottom margin. The wizard
		/// edits it through the InMm wrapper below.
		/// </summary>
		[NonPersistent]
		[Exportable]
		public double CaptionMarginBottom
		{
			get { return GetCustomPropertyValue<double>("CaptionMarginBottom", 0.0); }
			set
			{
				SetCustomPropertyValue("CaptionMarginBottom", value);
			}
		}

		/// <summary>
		/// Converts between the pixel value above and millimetres through MeasureUtils. Setting 5
		/// mm stores MeasureUtils.ConvertMmToPx(5), and reading converts back, so the two views
		/// stay tied to one stored value.
		/// </summary>
		[NonPersistent]
		[DomainField("S_Config_Products_EventContactSheetProduct_CaptionMarginBottomInMm", DomainFieldType.Double)]
		public double CaptionMarginBottomInMm
		{
			get { return MeasureUtils.ConvertPxToMm(CaptionMarginBottom); }
			set { CaptionMarginBottom = MeasureUtils.ConvertMmToPx(value); }
		}

		[NonPersistent]
		[Exportable]
		public double CaptionMarginLeft
		{
			get { return GetCustomPropertyValue<double>("CaptionMarginLeft", 0.0); }
			set
			{
				SetCustomPropertyValue("CaptionMarginLeft", value);
			}
		}

		[NonPersistent]
		[DomainField("S_Config_Products_EventContactSheetProduct_CaptionMarginLeftInMm", DomainFieldType.Double)]
		public double CaptionMarginLeftInMm
		{
			get { return MeasureUtils.ConvertPxToMm(CaptionMarginLeft); }
			set { CaptionMarginLeft = MeasureUtils.ConvertMmToPx(value); }
		}

		[NonPersistent]
		[Exportable]
		public double CaptionMarginRight
		{
			get { return GetCustomPropertyValue<double>("CaptionMarginRight", 0.0); }
			set
			{
				SetCustomPropertyValue("CaptionMarginRight", value);
			}
		}

		[NonPersistent]
		[DomainField("S_Config_Products_EventContactSheetProduct_CaptionMarginRightInMm", DomainFieldType.Double)]
		public double CaptionMarginRightInMm
		{
			get { return MeasureUtils.ConvertPxToMm(CaptionMarginRight); }
			set { CaptionMarginRight = MeasureUtils.ConvertMmToPx(value); }
		}

		[NonPersistent]
		[Exportable]
		public double CaptionMarginTop
		{
			get { return GetCustomPropertyValue<double>("CaptionMarginTop", 0.0); }
			set
			{
				SetCustomPropertyValue("CaptionMarginTop", value);
			}
		}

		[NonPersistent]
		[DomainField("S_Config_Products_EventContactSheetProduct_CaptionMarginTopInMm", DomainFieldType.Double)]
		public double CaptionMarginTopInMm
		{
			get { return MeasureUtils.ConvertPxToMm(CaptionMarginTop); }
			set { CaptionMarginTop = MeasureUtils.ConvertMmToPx(value); }
		}

		[Exportable]
		[DomainField("S_Config_Products_EventContactSheetProduct_CaptionVerticalAlignment", DomainFieldType.ItemVerticalAlignment)]
		public ItemVerticalAlignment CaptionVerticalAlignment
		{
			get { return GetPropertyValue<ItemVerticalAlignment>("CaptionVerticalAlignment"); }
			set { SetPropertyValue("CaptionVerticalAlignment", value); }
		}

		/// <summary>
		/// Template for the per-photo caption. SolveCaptionText replaces %event% and %photo% in it,
		/// and falls back to "event/photo" when it is null or empty.
		/// </summary>
		[NonPersistent]
		[Exportable]
		[DomainField("S_Config_Products_EventContactSheetProduct_EventCaptionTextPattern", DomainFieldType.String)]
		public string EventCaptionTextPattern
		{
			get { return GetCustomPropertyValue<string>("EventCaptionTextPattern", null); }
			set { SetCustomPropertyValue("EventCaptionTextPattern", value); }
		}

		/// <summary>
		/// Base folder used for the page header when the order has no manual event folder.
		/// Validation requires it when FolderSelection is Automatic.
		/// </summary>
		[NonPersistent]
		[Exportable]
		[DomainField("S_Config_Products_EventContactSheetProduct_EventDirectory", DomainFieldType.Directory)]
		public string EventDirectory
		{
			get { return GetCustomPropertyValue<string>("EventDirectory", null); }
			set { SetCustomPropertyValue("EventDirectory", value); }
		}

		/// <summary>
		/// Next number that GetNextOrderEventId will hand out. AfterConstruction starts it at 1,
		/// and each call advances it by one.
		/// </summary>
		[NonPersistent]
		[Exportable]
		[DomainField("S_Config_Products_EventContactSheetProduct_EventIdProgressive", DomainFieldType.Integer)]
		public int EventIdProgressive
		{
			get { return GetCustomPropertyValue<int>("EventIdProgressive", 0); }
			set { SetCustomPropertyValue("EventIdProgressive", value); }
		}

		/// <summary>
		/// Optional folder prefix for generated event ids. GetNextOrderEventId replaces a %date%
		/// token with the current local date before combining it with the number.
		/// </summary>
		[NonPersistent]
		[Exportable]
		[DomainField("S_Config_Products_EventContactSheetProduct_EventIdSubdirectory", DomainFieldType.String)]
		public string EventIdSubdirectory
		{
			get { return GetCustomPropertyValue<string>("EventIdSubdirectory", null); }
			set { SetCustomPropertyValue("EventIdSubdirectory", value); }
		}

		[NonPersistent]
		[Exportable]
		[DomainField("S_Config_Settings_EventNumbering", DomainFieldType.Boolean)]
		public bool EventNumberingEnabled
		{
			get { return GetCustomPropertyValue<bool>("EventNumberingEnabled", false); }
			set { SetCustomPropertyValue("EventNumberingEnabled", value); }
		}

		[NonPersistent]
		[Exportable]
		[DomainField("S_Config_Products_EventContactSheetProduct_FolderSelection", DomainFieldType.EventContactSheetProductFolderSelection)]
		public EventContactSheetProductFolderSelection FolderSelection
		{
			// When nothing has been stored yet, this reads as Automatic, which is the case that
			// makes EventDirectory mandatory in AddValidationErrors.
			get { return GetCustomPropertyValue<EventContactSheetProductFolderSelection>("FolderSelection", EventContactSheetProductFolderSelection.Automatic); }
			set { SetCustomPropertyValue("FolderSelection", value); }
		}

		/// <summary>
		/// Maps the domain alignment to the WPF enum for the caption TextBlock. Any value other
		/// than Left, Center or Right becomes Center.
		/// </summary>
		public System.Windows.HorizontalAlignment FrameworkCaptionHorizontalAlignment
		{
			get
			{
				switch (CaptionHorizontalAlignment)
				{
					case ItemHorizontalAlignment.Left: return System.Windows.HorizontalAlignment.Left;
					case ItemHorizontalAlignment.Center: return System.Windows.HorizontalAlignment.Center;
					case ItemHorizontalAlignment.Right: return System.Windows.HorizontalAlignment.Right;
					default:
						return System.Windows.HorizontalAlignment.Center;
				}
			}
		}

		/// <summary>
		/// Same mapping for vertical alignment: Top, Center and Bottom map directly, and any other
		/// value becomes Center.
		/// </summary>
		public System.Windows.VerticalAlignment FrameworkCaptionVerticalAlignment
		{
			get
			{
				switch (CaptionVerticalAlignment)
				{
					case ItemVerticalAlignment.Top: return System.Windows.VerticalAlignment.Top;
					case ItemVerticalAlignment.Center: return System.Windows.VerticalAlignment.Center;
					case ItemVerticalAlignment.Bottom: return System.Windows.VerticalAlignment.Bottom;
					default:
						return System.Windows.VerticalAlignment.Center;
				}
			}
		}

		/// <summary>
		/// Repository image reference for the footer logo. GetPageControl draws it in the footer's
		/// left column at 75 units high, but only when the string is not empty. The export
		/// attribute places the file under "Resources".
		/// </summary>
		[NonPersistent]
		[Exportable(FileInFolder = "Resources")]
		[DomainField("S_Config_Products_EventContactSheetProduct_IndexLogo", DomainFieldType.RepositoryImage)]
		public string IndexLogo
		{
			get { return GetCustomPropertyValue<string>("IndexLogo", null); }
			set { SetCustomPropertyValue("IndexLogo", value); }
		}

		/// <summary>
		/// Footer text. It passes through ResolveHeaderOrFooter, so it can carry the same
		/// placeholders as the header, and it is drawn only when not empty.
		/// </summary>
		[NonPersistent]
		[Exportable]
		[DomainField("S_Config_Products_EventContactSheetProduct_IndexStoreAddress", DomainFieldType.String)]
		public string IndexStoreAddress
		{
			get { return GetCustomPropertyValue<string>("IndexStoreAddress", null); }
			set { SetCustomPropertyValue("IndexStoreAddress", value); }
		}

		/// <summary>
		/// Starts a second caption settings group that repeats the index caption settings field for
		/// field and reuses their labels. GetFields lists this group in the photo section.
		/// </summary>
		[NonPersistent]
		[Exportable]
		[DomainField("S_Config_Products_EventContactSheetProduct_CaptionBackgroundColor", DomainFieldType.Color)]
		public string PhotoCaptionBackgroundColor
		{
			get { return GetCustomPropertyValue<string>("PhotoCaptionBackgroundColor", null); }
			set { SetCustomPropertyValue("PhotoCaptionBackgroundColor", value); }
		}

		[NonPersistent]
		[Exportable]
		[DomainField("S_Config_Products_EventContactSheetProduct_CaptionBackgroundColorTransparency", DomainFieldType.Double)]
		public double PhotoCaptionBackgroundColorTransparency
		{
			get { return GetCustomPropertyValue<double>("PhotoCaptionBackgroundColorTransparency", 0d); }
			set { SetCustomPropertyValue("PhotoCaptionBackgroundColorTransparency", value); }
		}

		[NonPersistent]
		[Exportable]
		[DomainField("S_Config_Products_EventContactSheetProduct_CaptionColor", DomainFieldType.Color)]
		public string PhotoCaptionColor
		{
			get { return GetCustomPropertyValue<string>("PhotoCaptionColor", null); }
			set { SetCustomPropertyValue("PhotoCaptionColor", value); }
		}

		[NonPersistent]
		[Exportable]
		[DomainField("S_Config_Products_MultiPhoto_CaptionFont", DomainFieldType.Font)]
		public string PhotoCaptionFont
		{
			get { return GetCustomPropertyValue<string>("PhotoCaptionFont", null); }
			set { SetCustomPropertyValue("PhotoCaptionFont", value); }
		}

		[Exportable]
		[DomainField("S_Config_Products_EventContactSheetProduct_CaptionHorizontalAlignment", DomainFieldType.ItemHorizontalAlignment)]
		public ItemHorizontalAlignment PhotoCaptionHorizontalAlignment
		{
			get { return GetPropertyValue<ItemHorizontalAlignment>("PhotoCaptionHorizontalAlignment"); }
			set { SetPropertyValue("PhotoCaptionHorizontalAlignment", value); }
		}

		[NonPersistent]
		[Exportable]
		public double PhotoCaptionMarginBottom
		{
			get { return GetCustomPropertyValue<double>("PhotoCaptionMarginBottom", 0.0); }
			set
			{
				SetCustomPropertyValue("PhotoCaptionMarginBottom", value);
			}
		}

		[NonPersistent]
		[DomainField("S_Config_Products_EventContactSheetProduct_CaptionMarginBottomInMm", DomainFieldType.Double)]
		public double PhotoCaptionMarginBottomInMm
		{
			get { return MeasureUtils.ConvertPxToMm(PhotoCaptionMarginBottom); }
			set { PhotoCaptionMarginBottom = MeasureUtils.ConvertMmToPx(value); }
		}

		[NonPersistent]
		[Exportable]
		public double PhotoCaptionMarginLeft
		{
			get { return GetCustomPropertyValue<double>("PhotoCaptionMarginLeft", 0.0); }
			set
			{
				SetCustomPropertyValue("PhotoCaptionMarginLeft", value);
			}
		}

		[NonPersistent]
		[DomainField("S_Config_Products_EventContactSheetProduct_CaptionMarginLeftInMm", DomainFieldType.Double)]
		public double PhotoCaptionMarginLeftInMm
		{
			get { return MeasureUtils.ConvertPxToMm(PhotoCaptionMarginLeft); }
			set { PhotoCaptionMarginLeft = MeasureUtils.ConvertMmToPx(value); }
		}

		[NonPersistent]
		[Exportable]
		public double PhotoCaptionMarginRight
		{
			get { return GetCustomPropertyValue<double>("PhotoCaptionMarginRight", 0.0); }
			set
			{
				SetCustomPropertyValue("PhotoCaptionMarginRight", value);
			}
		}

		[NonPersistent]
		[DomainField("S_Config_Products_EventContactSheetProduct_CaptionMarginRightInMm", DomainFieldType.Double)]
		public double PhotoCaptionMarginRightInMm
		{
			get { return MeasureUtils.ConvertPxToMm(PhotoCaptionMarginRight); }
			set { PhotoCaptionMarginRight = MeasureUtils.ConvertMmToPx(value); }
		}

		[NonPersistent]
		[Exportable]
		public double PhotoCaptionMarginTop
		{
			get { return GetCustomPropertyValue<double>("PhotoCaptionMarginTop", 0.0); }
			set
			{
				SetCustomPropertyValue("PhotoCaptionMarginTop", value);
			}
		}

		[NonPersistent]
		[DomainField("S_Config_Products_EventContactSheetProduct_CaptionMarginTopInMm", DomainFieldType.Double)]
		public double PhotoCaptionMarginTopInMm
		{
			get { return MeasureUtils.ConvertPxToMm(PhotoCaptionMarginTop); }
			set { PhotoCaptionMarginTop = MeasureUtils.ConvertMmToPx(value); }
		}

		[Exportable]
		[DomainField("S_Config_Products_EventContactSheetProduct_CaptionVerticalAlignment", DomainFieldType.ItemVerticalAlignment)]
		public ItemVerticalAlignment PhotoCaptionVerticalAlignment
		{
			get { return GetPropertyValue<ItemVerticalAlignment>("PhotoCaptionVerticalAlignment"); }
			set { SetPropertyValue("PhotoCaptionVerticalAlignment", value); }
		}

		/// <summary>
		/// First field of the index section in GetFields; PrintPhotos below plays the same role for
		/// the photo section.
		/// </summary>
		[NonPersistent]
		[Exportable]
		[DomainField("S_Config_Products_EventContactSheetProduct_PrintIndex", DomainFieldType.Boolean)]
		public bool PrintIndex
		{
			get { return GetCustomPropertyValue<bool>("PrintIndex", false); }
			set { SetCustomPropertyValue("PrintIndex", value); }
		}

		[NonPersistent]
		[Exportable]
		[DomainField("S_Config_Products_EventContactSheetProduct_PrintPhotos", DomainFieldType.Boolean)]
		public bool PrintPhotos
		{
			get { return GetCustomPropertyValue<bool>("PrintPhotos", false); }
			set { SetCustomPropertyValue("PrintPhotos", value); }
		}

		/// <summary>
		/// Reads as Manual until a value is stored.
		/// </summary>
		[NonPersistent]
		[Exportable]
		[DomainField("S_Config_Products_EventContactSheetProduct_AdditionalPrintProductPaperType", DomainFieldType.AdditionalPrintProductPaperType)]
		public ProductPaperType AdditionalPrintProductPaperType
		{
			get { return GetCustomPropertyValue("AdditionalPrintProductPaperType", ProductPaperType.Manual); }
			set { SetCustomPropertyValue("AdditionalPrintProductPaperType", value); }
		}

		/// <summary>
		/// GetFields offers this and the two partial matte image fields only when the additional
		/// print channel exists, the PartialMatte domain feature is on and the channel supports
		/// partial matte.
		/// </summary>
		[NonPersistent]
		[Exportable]
		[DomainField("S_Config_Products_EventContactSheetProduct_AdditionalPrintPartialMattePaperType", DomainFieldType.PartialMattePaperType)]
		public PartialMattePaperType AdditionalPrintPartialMattePaperType
		{
			get { return GetCustomPropertyValue("AdditionalPrintPartialMattePaperType", PartialMattePaperType.Disabled); }
			set { SetCustomPropertyValue("AdditionalPrintPartialMattePaperType", value); }
		}

		[NonPersistent]
		[Exportable]
		[DomainField("S_Config_Products_EventContactSheetProduct_AdditionalPrintPartialMatteHorizontalImage", DomainFieldType.PartialMatteImage)]
		public string AdditionalPrintPartialMatteHorizontalImage
		{
			get { return GetCustomPropertyValue<string>("AdditionalPrintPartialMatteHorizontalImage", null); }
			set { SetCustomPropertyValue("AdditionalPrintPartialMatteHorizontalImage", value); }
		}

		[NonPersistent]
		[Exportable]
		[DomainField("S_Config_Products_EventContactSheetProduct_AdditionalPrintPartialMatteVerticalImage", DomainFieldType.PartialMatteImage)]
		public string AdditionalPrintPartialMatteVerticalImage
		{
			get { return GetCustomPropertyValue<string>("AdditionalPrintPartialMatteVerticalImage", null); }
			set { SetCustomPropertyValue("AdditionalPrintPartialMatteVerticalImage", value); }
		}

		[NonPersistent]
		[Exportable]
		[DomainField("S_Config_Products_EventContactSheetProduct_PrintPhotosWithNumbering", DomainFieldType.Boolean)]
		public bool PrintPhotosWithNumbering
		{
			get { return GetCustomPropertyValue<bool>("PrintPhotosWithNumbering", false); }
			set { SetCustomPropertyValue("PrintPhotosWithNumbering", value); }
		}

		/// <summary>
		/// Starts a third caption settings group, with the same layout as the index caption group.
		/// GetFields lists it in the general section next to SavePhotosWithNumbering.
		/// </summary>
		[NonPersistent]
		[Exportable]
		[DomainField("S_Config_Products_EventContactSheetProduct_CaptionBackgroundColor", DomainFieldType.Color)]
		public string SavedPhotoCaptionBackgroundColor
		{
			get { return GetCustomPropertyValue<string>("SavedPhotoCaptionBackgroundColor", null); }
			set { SetCustomPropertyValue("SavedPhotoCaptionBackgroundColor", value); }
		}

		[NonPersistent]
		[Exportable]
		[DomainField("S_Config_Products_EventContactSheetProduct_CaptionBackgroundColorTransparency", DomainFieldType.Double)]
		public double SavedPhotoCaptionBackgroundColorTransparency
		{
			get { return GetCustomPropertyValue<double>("SavedPhotoCaptionBackgroundColorTransparency", 0d); }
			set { SetCustomPropertyValue("SavedPhotoCaptionBackgroundColorTransparency", value); }
		}

		[NonPersistent]
		[Exportable]
		[DomainField("S_Config_Products_EventContactSheetProduct_CaptionColor", DomainFieldType.Color)]
		public string SavedPhotoCaptionColor
		{
			get { return GetCustomPropertyValue<string>("SavedPhotoCaptionColor", null); }
			set { SetCustomPropertyValue("SavedPhotoCaptionColor", value); }
		}

		[NonPersistent]
		[Exportable]
		[DomainField("S_Config_Products_MultiPhoto_CaptionFont", DomainFieldType.Font)]
		public string SavedPhotoCaptionFont
		{
			get { return GetCustomPropertyValue<string>("SavedPhotoCaptionFont", null); }
			set { SetCustomPropertyValue("SavedPhotoCaptionFont", value); }
		}

		[Exportable]
		[DomainField("S_Config_Products_EventContactSheetProduct_CaptionHorizontalAlignment", DomainFieldType.ItemHorizontalAlignment)]
		public ItemHorizontalAlignment SavedPhotoCaptionHorizontalAlignment
		{
			get { return GetPropertyValue<ItemHorizontalAlignment>("SavedPhotoCaptionHorizontalAlignment"); }
			set { SetPropertyValue("SavedPhotoCaptionHorizontalAlignment", value); }
		}

		[NonPersistent]
		[Exportable]
		public double SavedPhotoCaptionMarginBottom
		{
			get { return GetCustomPropertyValue<double>("SavedPhotoCaptionMarginBottom", 0.0); }
			set
			{
				SetCustomPropertyValue("SavedPhotoCaptionMarginBottom", value);
			}
		}

		[NonPersistent]
		[DomainField("S_Config_Products_EventContactSheetProduct_CaptionMarginBottomInMm", DomainFieldType.Double)]
		public double SavedPhotoCaptionMarginBottomInMm
		{
			get { return MeasureUtils.ConvertPxToMm(SavedPhotoCaptionMarginBottom); }
			set { SavedPhotoCaptionMarginBottom = MeasureUtils.ConvertMmToPx(value); }
		}

		[NonPersistent]
		[Exportable]
		public double SavedPhotoCaptionMarginLeft
		{
			get { return GetCustomPropertyValue<double>("SavedPhotoCaptionMarginLeft", 0.0); }
			set
			{
				SetCustomPropertyValue("SavedPhotoCaptionMarginLeft", value);
			}
		}

		[NonPersistent]
		[DomainField("S_Config_Products_EventContactSheetProduct_CaptionMarginLeftInMm", DomainFieldType.Double)]
		public double SavedPhotoCaptionMarginLeftInMm
		{
			get { return MeasureUtils.ConvertPxToMm(SavedPhotoCaptionMarginLeft); }
			set { SavedPhotoCaptionMarginLeft = MeasureUtils.ConvertMmToPx(value); }
		}

		[NonPersistent]
		[Exportable]
		public double SavedPhotoCaptionMarginRight
		{
			get { return GetCustomPropertyValue<double>("SavedPhotoCaptionMarginRight", 0.0); }
			set
			{
				SetCustomPropertyValue("SavedPhotoCaptionMarginRight", value);
			}
		}

		[NonPersistent]
		[DomainField("S_Config_Products_EventContactSheetProduct_CaptionMarginRightInMm", DomainFieldType.Double)]
		public double SavedPhotoCaptionMarginRightInMm
		{
			get { return MeasureUtils.ConvertPxToMm(SavedPhotoCaptionMarginRight); }
			set { SavedPhotoCaptionMarginRight = MeasureUtils.ConvertMmToPx(value); }
		}

		[NonPersistent]
		[Exportable]
		public double SavedPhotoCaptionMarginTop
		{
			get { return GetCustomPropertyValue<double>("SavedPhotoCaptionMarginTop", 0.0); }
			set
			{
				SetCustomPropertyValue("SavedPhotoCaptionMarginTop", value);
			}
		}

		[NonPersistent]
		[DomainField("S_Config_Products_EventContactSheetProduct_CaptionMarginTopInMm", DomainFieldType.Double)]
		public double SavedPhotoCaptionMarginTopInMm
		{
			get { return MeasureUtils.ConvertPxToMm(SavedPhotoCaptionMarginTop); }
			set { SavedPhotoCaptionMarginTop = MeasureUtils.ConvertMmToPx(value); }
		}

		[Exportable]
		[DomainField("S_Config_Products_EventContactSheetProduct_CaptionVerticalAlignment", DomainFieldType.ItemVerticalAlignment)]
		public ItemVerticalAlignment SavedPhotoCaptionVerticalAlignment
		{
			get { return GetPropertyValue<ItemVerticalAlignment>("SavedPhotoCaptionVerticalAlignment"); }
			set { SetPropertyValue("SavedPhotoCaptionVerticalAlignment", value); }
		}

		[NonPersistent]
		[Exportable]
		[DomainField("S_Config_Products_EventContactSheetProduct_SavePhotosWithNumbering", DomainFieldType.Boolean)]
		public bool SavePhotosWithNumbering
		{
			get { return GetCustomPropertyValue<bool>("SavePhotosWithNumbering", false); }
			set { SetCustomPropertyValue("SavePhotosWithNumbering", value); }
		}

		#endregion

		/// <summary>
		/// XPO calls this only when a new object is created, so these defaults apply to fresh
		/// products and not to loaded ones. The base call comes first so that the values below
		/// override any base defaults.
		/// </summary>
		public override void AfterConstruction()
		{
			base.AfterConstruction();
			HeaderText = string.Empty;
			CaptionText = string.Empty;
			FooterText = string.Empty;

			CaptionColor = new System.Windows.Media.ColorConverter().ConvertToInvariantString(Colors.Black);
			CaptionBackgroundColor = new System.Windows.Media.ColorConverter().ConvertToInvariantString(Colors.White);
			CaptionBackgroundColorTransparency = 0d;
			CaptionHorizontalAlignment = ItemHorizontalAlignment.Center;
			CaptionVerticalAlignment = ItemVerticalAlignment.Bottom;
			// Margins are set through the mm wrappers, so 5 mm is stored as its pixel equivalent.
			CaptionMarginBottomInMm = 5d;
			CaptionMarginLeftInMm = 5d;
			CaptionMarginRightInMm = 5d;
			CaptionMarginTopInMm = 5d;

			SavedPhotoCaptionColor = new System.Windows.Media.ColorConverter().ConvertToInvariantString(Colors.Black);
			SavedPhotoCaptionBackgroundColor = new System.Windows.Media.ColorConverter().ConvertToInvariantString(Colors.White);
			SavedPhotoCaptionBackgroundColorTransparency = 0d;
			SavedPhotoCaptionHorizontalAlignment = ItemHorizontalAlignment.Center;
			SavedPhotoCaptionVerticalAlignment = ItemVerticalAlignment.Bottom;
			SavedPhotoCaptionMarginBottomInMm = 5d;
			SavedPhotoCaptionMarginLeftInMm = 5d;
			SavedPhotoCaptionMarginRightInMm = 5d;
			SavedPhotoCaptionMarginTopInMm = 5d;

			PhotoCaptionColor = new System.Windows.Media.ColorConverter().ConvertToInvariantString(Colors.Black);
			PhotoCaptionBackgroundColor = new System.Windows.Media.ColorConverter().ConvertToInvariantString(Colors.White);
			PhotoCaptionBackgroundColorTransparency = 0d;
			PhotoCaptionHorizontalAlignment = ItemHorizontalAlignment.Center;
			PhotoCaptionVerticalAlignment = ItemVerticalAlignment.Bottom;
			PhotoCaptionMarginBottomInMm = 5d;
			PhotoCaptionMarginLeftInMm = 5d;
			PhotoCaptionMarginRightInMm = 5d;
			PhotoCaptionMarginTopInMm = 5d;

			// With IsComposition false, CreatePages orders images by original name instead of
			// using GetImages.
			IsComposition = false;

			EventIdProgressive = 1;
			Orientation = ProductOrientation.Vertically;
			KeepImageOrientation = true;
			UseComposition = true;
			// Rows 6 and Columns 4 give 24 cells per page, and CreatePages splits the image list
			// into groups of that size.
			Rows = 6;
			Columns = 4;
			HorizontalSpacingInMm = 1;
			VerticalSpacingInMm = 1;
			ApplyCropByDefault = false;

		}

		/// <summary>
		/// Builds one OrderPage per group of Rows * Columns images. Before that, it expands each
		/// image by its Quantity so that every copy takes its own cell.
		/// </summary>
		public override void CreatePages(OrderLine orderLine, int numberOfPages, IProductPageLayout fixedLayout, CompositionPreparationMode preparationMode)
		{
			// When UseComposition is set, the order gets its number and info generated before any
			// page is built, because the header and footer placeholders read order data such as
			// DisplayedNumber.
			if (UseComposition)
			{
				orderLine.Order.GenerateOrderNumberAndInfo();
			}

			List<OrderLineImage> allPagesImages = new List<OrderLineImage>();
			var imagesToPaginate = orderLine.GetImagesSortedByOriginalName();
			if (IsComposition)
			{
				imagesToPaginate = orderLine.GetImages();
			}

			// If every image has the same quantity, the whole sequence is repeated as a block. For
			// example, A and B with quantity 2 each give A,B,A,B. Otherwise each image is repeated
			// in place, so A×1 and B×2 give A,B,B. An empty list takes the else branch and
			// produces no pages.
			if (imagesToPaginate.Count > 0 && imagesToPaginate.Select(x => x.Quantity).Distinct().Count() == 1)
			{
				for (int i = 0; i < imagesToPaginate.First().Quantity; i++)
					foreach (OrderLineImage image in imagesToPaginate)
						allPagesImages.Add(image);
			}
			else
			{
				foreach (OrderLineImage image in imagesToPaginate)
					for (int i = 0; i < image.Quantity; i++)
						allPagesImages.Add(image);
			}

			// The expanded list is split into groups of Rows * Columns, and each group fills one
			// page grid. The number of groups is passed as totalPages for the %totalpages%
			// placeholder.
			var pagesIn = allPagesImages.GetRanges<OrderLineImage>(Rows * Columns);
			// Specific code for the "Event Contact Sheet Product"
			int page = 0;
			foreach (List<OrderLineImage> pageImages in pagesIn)
			{
				page++;
				var pageCtrl = GetPageControl(orderLine, pageImages, page, pagesIn.Count());

				// The page's WPF tree is serialized to a XAML string and stored as its layout.
				// File names run Page001.jpg, Page002.jpg and so on. Quantity is 1 because copies
				// were already expanded into cells.
				OrderPage orderPage = new OrderPage(Session);
				orderPage.Layout = Base.XamlUtils.ConvertObjectToString(pageCtrl);
				orderPage.Background = GetOrderPageBackground();
				orderPage.FileName = "Page" + page.ToString("000") + ".jpg";
				orderPage.Quantity = 1;
				orderLine.Pages.Add(orderPage);
			}
		}

		public override string GetCustomFields()
		{
			// Returns an empty string, so this product declares no custom field section.
			return "";
		}

		/// <summary>
		/// Returns the field layout as three sections, general, photo and index, concatenated in
		/// that order. Each section is a resource key, a colon and a field list ending in ';',
		/// except the last section, which has no trailing ';'.
		/// </summary>
		public override string GetFields()
		{
			string eventNumberingGeneralFields = "S_Config_Settings_EventNumberingGeneralConfiguration:EventNumberingEnabled,FolderSelection,EventDirectory,EventIdSubdirectory,EventIdProgressive,EventCaptionTextPattern,Name,SavePhotosWithNumbering,SavedPhotoCaptionColor+SavedPhotoCaptionBackgroundColor,SavedPhotoCaptionBackgroundColorTransparency+SavedPhotoCaptionFont,SavedPhotoCaptionMarginTopInMm*+SavedPhotoCaptionMarginBottomInMm+SavedPhotoCaptionMarginLeftInMm+SavedPhotoCaptionMarginRightInMm,SavedPhotoCaptionHorizontalAlignment+SavedPhotoCaptionVerticalAlignment;";
			string eventNumberingPhotoFields = "S_Config_Settings_EventNumberingPhotoConfiguration:PrintPhotos,AdditionalPrintOutputProfileChannel*+AdditionalPrintProductPaperType,";

			// The partial matte fields are appended only under three conditions: the additional
			// print channel is not null, the PartialMatte feature is on, and the channel supports
			// it.
			var partialChannel = AdditionalPrintOutputProfileChannel;
			if (partialChannel != null && DomainFeatures.PartialMatte && partialChannel.SupportsPartialMatte)
			{
				eventNumberingPhotoFields += "AdditionalPrintPartialMattePaperType+AdditionalPrintPartialMatteVerticalImage+AdditionalPrintPartialMatteHorizontalImage,";
			}

			eventNumberingPhotoFields += "PrintPhotosWithNumbering,PhotoCaptionColor+PhotoCaptionBackgroundColor,PhotoCaptionBackgroundColorTransparency+PhotoCaptionFont,PhotoCaptionMarginTopInMm*+PhotoCaptionMarginBottomInMm+PhotoCaptionMarginLeftInMm+PhotoCaptionMarginRightInMm,PhotoCaptionHorizontalAlignment+PhotoCaptionVerticalAlignment;";
			string eventNumberingIndexFields = "S_Config_Settings_EventNumberingIndexConfiguration:PrintIndex,DefaultOutputProfileChannel*+Visible+ProductPaperTypes,Orientation+KeepImageOrientation*+UseComposition,Rows+Columns+Watermark,ApplyCropByDefault+HorizontalSpacingInMm+VerticalSpacingInMm,CaptionColor+CaptionBackgroundColor,CaptionBackgroundColorTransparency+CaptionFont,CaptionMarginTopInMm*+CaptionMarginBottomInMm+CaptionMarginLeftInMm+CaptionMarginRightInMm,CaptionHorizontalAlignment+CaptionVerticalAlignment,IndexLogo+IndexStoreAddress";

			return eventNumberingGeneralFields + eventNumberingPhotoFields + eventNumberingIndexFields;
		}

		/// <summary>
		/// Returns the current counter value and then increments it. For example, with
		/// EventIdProgressive at 7, it returns "7" and leaves 8. When EventIdSubdirectory has
		/// content, its %date% token is replaced by the date in yyyy-MM-dd form and the number is
		/// appended with Path.Combine.
		/// </summary>
		public string GetNextOrderEventId()
		{
			string orderEventId = EventIdProgressive.ToString();
			EventIdProgressive++;
			string directory = EventIdSubdirectory;
			if (directory.HasContent())
			{
				directory = directory.Replace("%date%", DateTime.Now.ToString("yyyy-MM-dd"));
				return Path.Combine(directory, orderEventId);
			}
			return orderEventId;
		}

		/// <summary>
		/// Fills the caption pattern. For example, the pattern "Ev %event% - %photo%" with eventId
		/// "12" and photoId "0034" gives "Ev 12 - 0034". With no pattern, the same input gives
		/// "12/0034". A null id passed to Replace removes its token.
		/// </summary>
		public string SolveCaptionText(string eventId, string photoId)
		{
			if (EventCaptionTextPattern.IsNullOrEmpty()) return eventId + "/" + photoId;
			string captionText = EventCaptionTextPattern;
			captionText = captionText.Replace("%event%", eventId);
			captionText = captionText.Replace("%photo%", photoId);
			return captionText;
		}

		/// <summary>
		/// Keeps the base validation errors and adds one when folder selection is Automatic but no
		/// EventDirectory is set. Other selections do not require it, and GetPageControl uses the
		/// order's manual folder when it has content.
		/// </summary>
		protected override void AddValidationErrors(Action<string> add)
		{
			base.AddValidationErrors(add);
			if (EventDirectory.IsNullOrEmpty() && FolderSelection == EventContactSheetProductFolderSelection.Automatic)
			{
				add("S_Config_Products_EventContatcSheetProduct_EventDirectory");
			}
		}

		/// <summary>
		/// Applies the specified font (calculated by Domain.Font.ToString()) to a a text block.
		/// </summary>
		private void ApplyFont(TextBlock tb, string font)
		{
			// Parses the font string into Props. A null or empty string yields an empty Props, so
			// every property falls back to its default: Arial, 12, normal weight and style,
			// centered. TextAlignment 0 means Left, 1 means Center, and any other number means
			// Right. Bold and italic are only ever switched on here, never reset.
			var props = font.IsNullOrEmpty() ? new ValnoRa.Base.Configuration.Props() : ValnoRa.Base.Configuration.Props.Parse(font);
			tb.FontFamily = new FontFamily(props.GetProperty<string>("FontFamily", "Arial"));
			tb.FontSize = props.GetProperty<double>("FontSize", 12d);
			if (props.GetProperty<bool>("Bold", false))
			{
				tb.FontWeight = FontWeights.Bold;
			}
			if (props.GetProperty<bool>("Italic", false))
			{
				tb.FontStyle = FontStyles.Italic;
			}
			switch (props.GetProperty<int>("TextAlignment", 1))
			{
				case 0:
					tb.TextAlignment = TextAlignment.Left;
					break;
				case 1:
					tb.TextAlignment = TextAlignment.Center;
					break;
				default:
					tb.TextAlignment = TextAlignment.Right;
					break;
			}
		}

		/// <summary>
		/// Builds one grid cell. The inner grid stacks the photo and an optional watermark, and the
		/// outer grid overlays the caption Border in the same cell. Because the caption is added
		/// after the inner grid, WPF draws it on top.
		/// </summary>
		private WinFrameworkElement GetImageControl(OrderLineImage image)
		{
			Grid outerContainer = new Grid();
			Grid container = new Grid();
			outerContainer.Children.Add(container);
			// A cropped image uses UniformToFill, which fills the cell and clips the overflow; an
			// uncropped one uses Uniform and keeps the whole image visible. The decode ratios
			// 1/Rows and 1/Columns, for example 1/6 and 1/4, match the fraction of the page one
			// cell takes. AdjustOrientation is the inverse of KeepImageOrientation.
			PageImageControl imageControl = new PageImageControl()
			{
				ItemId = Guid.NewGuid().ToString(),
				ImageRefId = Convert.ToString(image.GlobalUniqueId),
				Stretch = image.ApplyCrop ? Stretch.UniformToFill : Stretch.Uniform,
				DecodeHeightRatio = 1d / Rows,
				DecodeWidthRatio = 1d / Columns,
				AdjustOrientation = !this.KeepImageOrientation
			};
			container.Children.Add(imageControl);
			// The watermark is a repository image placed over the photo in the same inner grid,
			// with the same decode ratios. It is added only when Watermark is not empty.
			if (!string.IsNullOrEmpty(this.Watermark))
			{
				PageImageControl watermarkControl = new PageImageControl()
				{
					ItemId = Guid.NewGuid().ToString(),
					ImageRefId = this.Watermark,
					PageImageSource = PageImageSource.RepositoryImage,
					Stretch = System.Windows.Media.Stretch.Uniform,
					DecodeHeightRatio = 1d / Rows,
					DecodeWidthRatio = 1d / Columns,
					AdjustOrientation = true
				};
				container.Children.Add(watermarkControl);
			}

			Brush captionColor;
			// If CaptionColor cannot be converted to a brush and the converter throws, the caption
			// text falls back to black instead of aborting page creation.
			try
			{
				captionColor = (Brush)new System.Windows.Media.BrushConverter().ConvertFromInvariantString(this.CaptionColor);
			}
			catch
			{
				captionColor = Brushes.Black;
			}

			Brush captionBgColor;
			try
			{
				// The converted brush gets its opacity from the transparency percentage. For
				// example, 40 gives 0.6. If either step throws, the background becomes plain
				// white.
				captionBgColor = (Brush)new System.Windows.Media.BrushConverter().ConvertFromInvariantString(this.CaptionBackgroundColor);
				captionBgColor.Opacity = 1 - (this.CaptionBackgroundColorTransparency / 100);
			}
			catch
			{
				captionBgColor = Brushes.White;
			}

			// The caption combines the order's EventId with the image's EventPhotoId through the
			// caption pattern.
			string text = SolveCaptionText(image.OrderLine.Order.EventId, image.EventPhotoId);
			TextBlock captionTB = new TextBlock() { Text = text, Background = captionBgColor, Foreground = captionColor, HorizontalAlignment = this.FrameworkCaptionHorizontalAlignment, VerticalAlignment = this.FrameworkCaptionVerticalAlignment };
			ApplyFont(captionTB, this.CaptionFont);
			// The transparent Border fills the cell, and its pixel margins keep the caption away
			// from the cell edges. Inside it, the TextBlock is placed by the caption alignments,
			// which default to bottom-center.
			Border captionContainer = new Border() { Background = Brushes.Transparent, Margin = new Thickness(CaptionMarginLeft, CaptionMarginTop, CaptionMarginRight, CaptionMarginBottom) };
			outerContainer.Children.Add(captionContainer);
			captionContainer.Child = captionTB;

			return outerContainer;
		}

		/// <summary>
		/// Lays out the images in a UniformGrid of Rows × Columns. A group with fewer images than
		/// cells leaves the remaining cells empty.
		/// </summary>
		private WinFrameworkElement GetPageContentControl(IEnumerable<OrderLineImage> images)
		{
			UniformGrid grid = new UniformGrid() { Rows = this.Rows, Columns = this.Columns };

			// Each cell gets half the spacing on every side, so neighbours end up a full spacing
			// apart. For example, a horizontal spacing of 4 gives 2 per side and 4 between
			// columns.
			double cellHorzMargin = this.HorizontalSpacing / 2d;
			double cellVertMargin = this.VerticalSpacing / 2d;

			foreach (OrderLineImage image in images)
			{
				WinFrameworkElement imageControl = GetImageControl(image);
				imageControl.Margin = new Thickness(cellHorzMargin, cellVertMargin, cellHorzMargin, cellVertMargin);
				grid.Children.Add(imageControl);
			}
			// A negative margin of the same half spacing pulls the grid outward, cancelling the
			// extra gap at the outer edges so the outer cells line up with the content area.
			grid.Margin = new Thickness((-1d) * cellHorzMargin, (-1d) * cellVertMargin, (-1d) * cellHorzMargin, (-1d) * cellVertMargin);
			return grid;
		}

		/// <summary>
		/// Assembles one page as a DockPanel: a 75-unit header docked at the top, the footer docked
		/// at the bottom, and the image grid added last. DockPanel lets its last child fill the
		/// remaining space, so the content must stay the final child.
		/// </summary>
		private WinFrameworkElement GetPageControl(OrderLine orderLine, IEnumerable<OrderLineImage> images, int page, int totalPages)
		{
			DockPanel panel = new DockPanel();

			/////////////////// INTESTAZIONE
			Border headerContent = new Border() { Height = 75 };
			// The order's manual event folder wins when it has content; otherwise EventDirectory
			// is used. The header text is that folder combined with the order's EventId, with
			// placeholders resolved.
			string eventDir = orderLine.Order.EventNumberingManualFolder.HasContent() ? orderLine.Order.EventNumberingManualFolder : EventDirectory;
			var headerTB = new TextBlock() { Text = ResolveHeaderOrFooter(Path.Combine(eventDir, orderLine.Order.EventId), orderLine, page, totalPages) };
			headerContent.Child = headerTB;
			ApplyFont(headerTB, this.HeaderFont);
			// The font string may set its own alignment, but the header is forced to be centered
			// horizontally and centered vertically in its 75-unit band.
			headerTB.TextAlignment = System.Windows.TextAlignment.Center;
			headerTB.VerticalAlignment = System.Windows.VerticalAlignment.Center;
			DockPanel.SetDock(headerContent, Dock.Top);
			panel.Children.Add(headerContent);

			////////////////// PIE'
			Grid footerContent = new Grid();
			// Star widths 1 and 3 give the logo a quarter of the footer width and the store
			// address the remaining three quarters.
			footerContent.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
			footerContent.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(3, GridUnitType.Star) });
			if (!string.IsNullOrEmpty(this.IndexLogo))
			{
				// The logo height matches the header band at 75 units, and Uniform stretch keeps
				// its aspect ratio.
				PageImageControl logoImageControl = new PageImageControl()
				{
					ItemId = Guid.NewGuid().ToString(),
					ImageRefId = this.IndexLogo,
					PageImageSource = PageImageSource.RepositoryImage,
					Stretch = System.Windows.Media.Stretch.Uniform,
					Height = 75
				};
				Grid.SetColumn(logoImageControl, 0);
				footerContent.Children.Add(logoImageControl);
			}

			if (!string.IsNullOrEmpty(this.IndexStoreAddress))
			{
				Border footerTextContainer = new Border() { Height = 75 };
				var footerTB = new TextBlock() { Text = ResolveHeaderOrFooter(this.IndexStoreAddress, orderLine, page, totalPages) };
				footerTextContainer.Child = footerTB;
				// Like the header, the footer text gets its font from a font string and is then
				// forced to be centered.
				ApplyFont(footerTB, this.FooterFont);
				footerTB.TextAlignment = System.Windows.TextAlignment.Center;
				footerTB.VerticalAlignment = System.Windows.VerticalAlignment.Center;
				Grid.SetColumn(footerTextContainer, 1);
				footerContent.Children.Add(footerTextContainer);
			}
			DockPanel.SetDock(footerContent, Dock.Bottom);
			panel.Children.Add(footerContent);

			////////////////// CONTENUTO
			WinFrameworkElement contentControl = this.GetPageContentControl(images);
			panel.Children.Add(contentControl);


			return panel;
		}

		/// <summary>
		/// Replaces placeholders one after another on the running result. A value inserted early,
		/// such as an IndexPrintTitle containing "%order%", is itself replaced by a later step.
		/// </summary>
		private string ResolveHeaderOrFooter(string text, OrderLine orderLine, int page, int totalPages)
		{
			text = text.Replace("%indexprinttitle%", orderLine.Order.IndexPrintTitle);

			text = text.Replace("%page%", Convert.ToString(page));
			text = text.Replace("%totalpages%", Convert.ToString(totalPages));
			text = text.Replace("%header%", Convert.ToString(totalPages));
			// %envelope% becomes the envelope number when the line has an envelope, and otherwise
			// is removed.
			if (orderLine.OrderEnvelope != null)
			{
				text = text.Replace("%envelope%", orderLine.OrderEnvelope.Number);
			}
			else
			{
				text = text.Replace("%envelope%", String.Empty);
			}
			text = text.Replace("%order%", orderLine.Order.DisplayedNumber.ToString());
			// The "d" format uses the current culture's short date pattern.
			text = text.Replace("%date%", orderLine.Order.Date.ToString("d"));
			text = text.Replace("%enduser%", orderLine.Order.EndUserName);
			return text;
		}
	}
}
