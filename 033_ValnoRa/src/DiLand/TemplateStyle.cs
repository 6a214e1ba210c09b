/*
 * Classes that XmlSerializer maps to and from a template style definition. A style holds its
 * backgrounds, text styles, page templates, page counts and gadget lists, and each page template
 * holds its image and text boxes. Fields marked [DefaultValue] are left out of written XML when
 * they hold that value, and their initializers give the same value when the attribute is missing.
 * Beyond data, the classes work out derived values: whether a background is a named color, the
 * font and alignment of a text style, a page's final size and rotation, and an item's rectangle
 * and drawing order.
 */
using System.Drawing;
using System.ComponentModel;
using System.Xml.Serialization;
using ValnoRa.Common;

namespace ValnoRa.DiLand
{
	#region TemplateStyle Definitions

	/// <summary>
	/// Root of the style: scalar settings are XML attributes, and the child arrays keep their null
	/// initializer when their element is absent.
	/// </summary>
	public class TemplateStyle
	{
		public const string DefaultTextForeColor = "Black";
		public const string DefaultPageNumberForeColor = "DarkGray";
		
		[XmlAttribute]
		[DefaultValue("")]
		public string RemoteCode = string.Empty;
		
		[XmlAttribute]
		[DefaultValue("")]
		public string Name = string.Empty;
		
		[XmlAttribute]
		[DefaultValue("")]
		public string Description = string.Empty;
		
		[XmlAttribute]
		[DefaultValue("")]
		public string Background = string.Empty;
		
		[XmlAttribute]
		[DefaultValue(true)]
		public bool CanSelectBackground = true;
		
		[XmlAttribute]
		[DefaultValue(true)]
		public bool CanChangeBackground = true;
		
		[XmlAttribute]
		[DefaultValue(false)]
		public bool CanContinueWithEmptyImages = false;
		
		[XmlAttribute]
		[DefaultValue(PageImageCropType.Fit)]
		public PageImageCropType ImageCropType = PageImageCropType.Fit;
		
		[XmlAttribute]
		[DefaultValue(0)]
		public int ImageBorderSize = 0;
		
		[XmlAttribute]
		[DefaultValue("")]
		public string ImageBorderSizeUnit = string.Empty;
		
		[XmlAttribute]
		[DefaultValue("")]
		public string ImageBorderColor = string.Empty;
		
		[XmlAttribute]
		[DefaultValue(0)]
		public int ImageShadowSize = 0;
		
		[XmlAttribute]
		[DefaultValue("")]
		public string ImageShadowColor = string.Empty;
		
		[XmlAttribute]
		[DefaultValue(DefaultTextForeColor)]
		public string TextForeColor = DefaultTextForeColor;
		
		[XmlAttribute]
		[DefaultValue(DefaultPageNumberForeColor)]
		public string PageNumberForeColor = DefaultPageNumberForeColor;
		
		
		/// <summary>
		/// Serialized under the attribute name Graphics while the field is DefaultGraphics; Effect
		/// below works the same way.
		/// </summary>
		[XmlAttribute("Graphics")]
		[DefaultValue("")]
		public string DefaultGraphics = string.Empty;
		
		[XmlAttribute("Effect")]
		[DefaultValue("")]
		public string DefaultEffect = string.Empty;
		
		public Background[] Backgrounds = null;
		public TextStyle[] TextStyles = null;
		public PageTemplate[] PageTemplates = null;
		public Pages[] Pages = null;
		/// <summary>
		/// Each array item is written as a Graphic element, and likewise as Color and Size in the
		/// two arrays below.
		/// </summary>
		[XmlArrayItem("Graphic")]
		public GadgetGraphic[] Graphics = null;
		[XmlArrayItem("Color")]
		public GadgetColor[] Colors = null;
		[XmlArrayItem("Size")]
		public GadgetSize[] Sizes = null;

	}

	public class Background
	{
		
		/// <summary>
		/// Each constant serves both as the field initializer and as its DefaultValue, so a missing
		/// attribute and an omitted one give the same value.
		/// </summary>
		public const string DefaultSelectedItemColor = "Red";
		public const int DefaultSelectedItemWidth = 5;

		public const string DefaultItemToRemoveColor = "Red";
		public const int DefaultItemToRemoveWidth = 10;

		public const string DefaultInvalidItemColor = "Black";
		public const int DefaultInvalidItemWidth = 1;
		public const string DefaultInvalidItemFontColor = "Gray";

		public const string DefaultPageSeparatorColor = "Gray";
		
		[XmlAttribute]
		public string Name = string.Empty;
		
		[XmlAttribute]
		[DefaultValue("")]
		public string Value = string.Empty;

		[XmlAttribute]
		[DefaultValue(true)]
		public bool CanSelect = true;
		
		[XmlAttribute]
		[DefaultValue("")]
		public string ImageBorderColor = string.Empty;
		
		[XmlAttribute]
		[DefaultValue("")]
		public string TextForeColor = string.Empty;
		
		[XmlAttribute]
		[DefaultValue("")]
		public string TextColor = string.Empty;
		
		[XmlAttribute]
		[DefaultValue("")]
		public string PageNumberForeColor = string.Empty;
		
		[XmlAttribute]
		[DefaultValue(DefaultSelectedItemColor)]
		public string SelectedItemColor = DefaultSelectedItemColor;
		
		[XmlAttribute]
		[DefaultValue(DefaultSelectedItemWidth)]
		public int SelectedItemWidth = DefaultSelectedItemWidth;
		
		[XmlAttribute]
		[DefaultValue(DefaultItemToRemoveColor)]
		public string ItemToRemoveColor = DefaultItemToRemoveColor;

		[XmlAttribute]
		[DefaultValue(DefaultItemToRemoveWidth)]
		public int ItemToRemoveWidth = DefaultItemToRemoveWidth;
		
		[XmlAttribute]
		[DefaultValue(DefaultInvalidItemColor)]
		public string InvalidItemColor = DefaultInvalidItemColor;
		
		[XmlAttribute]
		[DefaultValue(DefaultInvalidItemWidth)]
		public int InvalidItemWidth = DefaultInvalidItemWidth;
		
		[XmlAttribute]
		[DefaultValue(DefaultInvalidItemFontColor)]
		public string InvalidItemFontColor = Background.DefaultInvalidItemFontColor;

		[XmlAttribute]
		[DefaultValue(DefaultPageSeparatorColor)]
		public string PageSeparatorColor = DefaultPageSeparatorColor;

		
		/// <summary>
		/// True only for a non-empty Value that Color.FromName resolves to a known color, such as
		/// "Red"; any other name yields a color that is not known, so the result is false.
		/// </summary>
		public bool IsColor()
		{
			if (CommonHelper.IsValidString(Value))
			{
				Color c = Color.FromName(Value);				
				return c.IsKnownColor;
			}
			return false;
		}

	}

	public class TextStyle
	{

		
		[XmlAttribute]
		public string TextStyleId = string.Empty;

		[XmlAttribute]
		[DefaultValue("")]
		public string FontName = string.Empty;
		
		[XmlAttribute]
		[DefaultValue(0)]
		public int Size = 0;
		
		[XmlAttribute]
		[DefaultValue(false)]
		public bool Bold = false;
		
		[XmlAttribute]
		[DefaultValue(false)]
		public bool Italic = false;
		
		[XmlAttribute]
		[DefaultValue(false)]
		public bool Underline = false;
		
		[XmlAttribute]
		[DefaultValue(0)]
		public int ForeColorArgb = 0;
		
		[XmlAttribute]
		[DefaultValue((int)(StringAlignment.Center))]
		public int VAlign = (int)(StringAlignment.Center);
		
		[XmlAttribute]
		[DefaultValue((int)(StringAlignment.Center))]
		public int HAlign = (int)(StringAlignment.Center);

		/// <summary>
		/// Scales the stored size: Size 12 with sizeValue 0.5 gives a 6-point font, points being
		/// the default unit of this Font constructor.
		/// </summary>
		public Font CreateFont(float sizeValue)
		{
			FontStyle fontStyle = GetFontStyle();
			return new Font(FontName, (float)(Size) * sizeValue, fontStyle);
		}

		/// <summary>
		/// Combines the three flags with OR; with all three false the style stays Regular.
		/// </summary>
		public FontStyle GetFontStyle()
		{
			FontStyle fontStyle = FontStyle.Regular;
			if (Bold)
				fontStyle |= FontStyle.Bold;
			if (Italic)
				fontStyle |= FontStyle.Italic;
			if (Underline)
				fontStyle |= FontStyle.Underline;
			
			return fontStyle;
		}

		/// <summary>
		/// Only 0 (Near) and 2 (Far) map directly; 1 and every out-of-range value fall back to
		/// Center.
		/// </summary>
		private StringAlignment GetStringAlignment(int value)
		{
			switch (value)
			{
				case (int)StringAlignment.Near:
					return StringAlignment.Near;
				case (int)StringAlignment.Far:
					return StringAlignment.Far;
				default:
					return StringAlignment.Center;
			}
		}

		/// <summary>
		/// Returns a new StringFormat on each call, with HAlign setting the horizontal alignment
		/// and VAlign the vertical one; it holds native resources and is the caller's to dispose.
		/// </summary>
		public StringFormat GetStringFormat()
		{
			StringFormat sf = new StringFormat();
			sf.Alignment = GetStringAlignment(HAlign);
			sf.LineAlignment = GetStringAlignment(VAlign);
			return sf;
		}

	}

	public class Pages
	{

		[XmlAttribute]
		public int Quantity = 0;
		
		[XmlAttribute]
		public int Spine = 0;
		
		[XmlAttribute]
		public int Cover = 0;
	}

	public class PageTemplate
	{
		
		[XmlAttribute]
		public string PageTemplateId = string.Empty;

		[XmlAttribute]
		public string Group = string.Empty;

		[XmlAttribute]
		public string PSImages = string.Empty;

		[XmlAttribute]
		[DefaultValue("")]
		public string RemoteCode = string.Empty;
		
		[XmlAttribute]
		[DefaultValue("")]
		public string Graphics = string.Empty;		
		
		[XmlAttribute]
		[DefaultValue("")]
		public string Name = string.Empty;
		
		[XmlAttribute]
		[DefaultValue("")]
		public string Description = string.Empty;
		
		[XmlAttribute]
		[DefaultValue("")]
		public string PreviewImage = string.Empty;
		
		[XmlAttribute]
		[DefaultValue("")]
		public string Background = string.Empty;		
		
		[XmlAttribute]
		[DefaultValue(0)]
		public int PreviewHeight = 0;
		
		[XmlAttribute]
		[DefaultValue(0)]
		public int PreviewWidth = 0;
		
		[XmlAttribute]
		[DefaultValue(0)]
		public int Height = 0;
		
		[XmlAttribute]
		[DefaultValue(0)]
		public int Width = 0;
		
		[XmlAttribute]
		[DefaultValue(false)]
		public bool HasToRotateImages = false;

		[XmlAttribute]
		[DefaultValue(false)]
		public bool Rotated = false;
		
		[XmlAttribute]
		[DefaultValue(false)]
		public bool DoublePage = false;
		
		[XmlArrayItem("Image")]
		public PageImage[] Images = null;
		
		[XmlArrayItem("Text")]
		public PageText[] Texts = null;

		public bool HasBackground()
		{
			return CommonHelper.IsValidString(Background);			
		}
		
		public int GetNoOfImages()
		{
			if (this.Images != null)
				return this.Images.Length;
			return 0;
		}

		/// <summary>
		/// Searches by exact ItemId; when ids repeat the first match wins, and the result is null
		/// when nothing matches or there are no images.
		/// </summary>
		public PageImage GetPageImageById(string itemId)
		{
			if (this.Images != null)
				foreach (PageImage pi in this.Images)
				{
					if (pi.ItemId == itemId)
					{
						return pi;
					}
				}
			return null;
		}

		/// <summary>
		/// Returns the vertical and horizontal counts joined by an underscore, so two tall boxes
		/// and one wide box give "2_1"; square boxes count as horizontal, and the result is null
		/// when there are no images.
		/// </summary>
		public string GetPageImagesOrientationString()
		{
			if (this.Images != null && this.Images.Length > 0)
			{
				int vertical = 0, horizontal = 0;
				foreach (PageImage pi in this.Images)
				{
					if (pi.Orientation == PageImageOrientation.Vertical)
						vertical++;
					else
						horizontal++;
				}
				return string.Format("{0}_{1}", vertical, horizontal);
			}
			return null;
		}

		public int GetNoOfTexts()
		{
			if (this.Texts != null)
				return this.Texts.Length;
			return 0;
		}

		/// <summary>
		/// Same search as GetPageImageById, run over the text boxes.
		/// </summary>
		public PageText GetPageTextById(string itemId)
		{
			if (this.Texts != null)
				foreach (PageText pt in this.Texts)
				{
					if (pt.ItemId == itemId)
					{
						return pt;
					}
				}
			return null;
		}

		/// <summary>
		/// Builds the size in steps: start from defaultSize, switch to the preview size in preview
		/// mode when one is set, let explicit Width and Height override both, double the width for
		/// a double page, fit into defaultSize in preview mode, then swap the sides if rotated.
		/// With a default of 800x600, no preview, Width 0, DoublePage and Rotated, outside preview
		/// mode: 800x600, then 1600x600, then 600x1600.
		/// </summary>
		public Size GetPageSize(bool createPreview, Size defaultSize)
		{
			//Se pagina 'singola'
			Size s = defaultSize;
			if (createPreview)
				s = GetPreviewSize(s);
			if (this.Width > 0 && this.Height > 0)
				s = new Size(this.Width, this.Height);
			if (this.DoublePage)
			{
				s.Width *= 2;
				// Size is a struct passed by value, so doubling it here changes only the bound
				// used by GetInnerSize below, not the caller's value.
				defaultSize.Width *= 2; //Lo modifico anche perchè poi lo passerà ad altre funzioni
			}

			//Vedo se applicare le dimensioni effettive o quelle della preview
			if (createPreview)
				s = CommonHelper.GetInnerSize(s, defaultSize);

			//Faccio prima il test sulle dimensioni prima per non doverle ribaltare due volte
			if (IsRotated(createPreview))
			{
				s = CommonHelper.GetInvertedSize(s);
			}
			return s;
		}

		public Size GetPreviewSize(Size defaultSize)
		{
			if (this.HasPreview())
				return new Size(PreviewWidth, PreviewHeight);
			return defaultSize;
		}

		public bool HasPreview()
		{
			return (PreviewWidth != 0 && PreviewHeight != 0);
		}

		/// <summary>
		/// Rotation always applies to real pages, and applies to previews only when the template
		/// has no preview size of its own.
		/// </summary>
		public bool IsRotated(bool createPreview)
		{
			return this.Rotated && ((createPreview && !HasPreview()) || !createPreview);
		}
	}

	/// <summary>
	/// The values match System.Windows.Forms.DockStyle, so casting between the two enums keeps the
	/// meaning.
	/// </summary>
	public enum PageTemplateItemDockStyle
	{
		None = (int)System.Windows.Forms.DockStyle.None,
		Left = (int)System.Windows.Forms.DockStyle.Left,
		Top = (int)System.Windows.Forms.DockStyle.Top,
		Right = (int)System.Windows.Forms.DockStyle.Right,
		Bottom = (int)System.Windows.Forms.DockStyle.Bottom,
		Fill = (int)System.Windows.Forms.DockStyle.Fill		
	}

	public abstract class PageTemplateItem
	{

		[XmlAttribute]
		public string ItemId = string.Empty;
		
		[XmlAttribute]
		public int X = 0;
		
		[XmlAttribute]
		public int Y = 0;
		
		[XmlAttribute]
		public int Height = 0;
		
		[XmlAttribute]
		public int Width = 0;
		
		[XmlAttribute]
		public int PreviewX = 0;
		
		[XmlAttribute]
		public int PreviewY = 0;
		
		[XmlAttribute]
		public int PreviewHeight = 0;
		
		[XmlAttribute]
		public int PreviewWidth = 0;
		
		[XmlAttribute]
		[DefaultValue(true)]
		public bool CanChange = true;
		
		[XmlAttribute]
		[DefaultValue("")]
		public string HelpText = string.Empty;
		
		[XmlAttribute]
		[DefaultValue(0)]
		public int ZOrder = 0;

		[XmlAttribute]
		[DefaultValue(PageTemplateItemDockStyle.None)]
		public PageTemplateItemDockStyle DockStyle = PageTemplateItemDockStyle.None;

		/// <summary>
		/// In preview mode the preview rectangle is used if any of its four values is nonzero; when
		/// all four are zero, and always outside preview mode, the full-size rectangle is returned.
		/// </summary>
		public Rectangle GetRect(bool createPreview)
		{
			if (createPreview)
			{
				if (PreviewX != 0 || PreviewY != 0 || PreviewWidth != 0 || PreviewHeight != 0)
					return new Rectangle(PreviewX, PreviewY, PreviewWidth, PreviewHeight);
			}
			return new Rectangle(X, Y, Width, Height);
		}

		/// <summary>
		/// Always scales from the full-size rectangle and ignores the preview fields.
		/// </summary>
		public Rectangle GetReducedRect(Size origSize, Size destSize)
		{
			Rectangle r = new Rectangle(X, Y, Width, Height);
			return CommonHelper.GetReducedRect(origSize, r, destSize);
		}

		/// <summary>
		/// Lower ZOrder sorts first; on a tie the larger area comes first. A 100x100 item compared
		/// with a 50x50 one gives 2500 - 10000 = -7500, so the larger item comes first.
		/// </summary>
		public int CompareZOrderTo(PageTemplateItem item)
		{
			if (this.ZOrder != item.ZOrder)
				return (this.ZOrder - item.ZOrder);
			return ((item.Width * item.Height) - (this.Width * this.Height));
		}
	}

	public class PageImage : PageTemplateItem
	{
		[XmlAttribute]
		[DefaultValue(PageImageCropType.None)]
		public PageImageCropType CropType = PageImageCropType.None;
		
		[XmlAttribute]
		[DefaultValue("")]
		public string TextId = string.Empty;

		public bool HasLinkedText()
		{
			return CommonHelper.IsValidString(TextId);
		}

		/// <summary>
		/// A Default crop type defers to the style's ImageCropType; any other value decides on its
		/// own and fills only when it is Fill.
		/// </summary>
		public bool HasToFillImage(TemplateStyle ts)
		{
			if (this.CropType == PageImageCropType.Default)
				return (ts.ImageCropType == PageImageCropType.Fill);
			return (this.CropType == PageImageCropType.Fill);
		}

		public PageImageOrientation Orientation
		{
			get
			{
				// Only strictly taller boxes are vertical; squares count as horizontal.
				if (this.Height > this.Width)
					return PageImageOrientation.Vertical;
				return PageImageOrientation.Horizontal;
			}
		}

	}

	public class PageText : PageTemplateItem
	{

		[XmlAttribute]
		public string TextStyleId = string.Empty;
		
		[XmlAttribute]
		[DefaultValue("")]
		public string DefaultText = string.Empty;
	}

	#region Gadget Definitions

	public class GadgetGraphic
	{
		[XmlAttribute]
		public string Name = string.Empty;
		
		[XmlAttribute]
		[DefaultValue("")]
		public string Value = string.Empty;
		
		[XmlAttribute]
		[DefaultValue("")]
		public string PreviewImage = string.Empty;
	}

	public class GadgetColor
	{
		[XmlAttribute]
		public string Name = string.Empty;
		
		[XmlAttribute]
		[DefaultValue("")]
		public string Value = string.Empty;
		
		[XmlAttribute]
		[DefaultValue("")]
		public string Color = string.Empty;
		
		[XmlAttribute]
		[DefaultValue("")]
		public string PreviewImage = string.Empty;
	}

	public class GadgetSize
	{
		[XmlAttribute]
		public string Name = string.Empty;
		
		[XmlAttribute]
		[DefaultValue("")]
		public string Value = string.Empty;
	}
	#endregion

	#endregion

}
