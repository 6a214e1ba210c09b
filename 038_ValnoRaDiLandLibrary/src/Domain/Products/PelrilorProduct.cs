/*
 * Builds round photo products. For each order line image, CreatePages stacks the photo, an
 * optional single text in the Pelrilor font and an optional repository logo in a Diameter-sized
 * Grid. An ellipse opacity mask clips the grid to a circle, and the grid is serialized to XAML as
 * the page layout. GetPreviewUIElement builds the same stack from a bitmap for on-screen preview
 * and loads the logo from its file. Diameter is stored in pixels, and DiameterInMm converts it for
 * editing.
 */
namespace ValnoRa.DiLand.Library.Domain.Products
{
	using ValnoRa.Base;
	using ValnoRa.Base.Imaging;
	using ValnoRa.Base.Utils;
	using ValnoRa.ZenmeNix.Flexy;
	using ValnoRa.DiLand.Library.Controls;
	using ValnoRa.DiLand.Library.Domain;
	using ValnoRa.DiLand.Library.Jobs;
	using System;
	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Media;
	using System.Windows.Media.Imaging;
	using System.Windows.Shapes;
	using DevExpress.Xpo;
	using System.IO;

	[CreableType("Pelrilor"), MapInheritance(MapInheritanceType.ParentTable)]
	public class PelrilorProduct : PhotoProduct
	{
		public PelrilorProduct(Session session) : base(session) { }

		public override ProductCreationMode CreationMode
		{
			get { return ProductCreationMode.Photo; }
		}

		[NonPersistent]
		[Exportable]
		public double Diameter
		{
			// In pixels, with a default of 0 when unset. Every control, mask and crop size is
			// taken from this value.
			get { return this.GetCustomPropertyValue("Diameter", 0.0d); }
			set { this.SetCustomPropertyValue("Diameter", value); }
		}

		[NonPersistent]
		[DomainField("Diametro (in mm)", DomainFieldType.Double)]
		public double DiameterInMm
		{
			// Only a conversion view: each read and write goes through MeasureUtils to or from the
			// pixel value.
			get { return MeasureUtils.ConvertPxToMm(this.Diameter); }
			set { this.Diameter = MeasureUtils.ConvertMmToPx(value); }
		}

		[NonPersistent]
		[DomainField("Logo", DomainFieldType.RepositoryImage), Exportable(FileInFolder = "Resources")]
		public string PelrilorLogo
		{
			// A repository image reference, null when unset. Where HasContent is false, no logo is
			// added.
			get { return this.GetCustomPropertyValue("PelrilorLogo", (string)null); }
			set { this.SetCustomPropertyValue("PelrilorLogo", value); }
		}

		public override bool SupportsFrames
		{
			get { return false; }
		}

		public override bool SupportsPreviewUIElement
		{
			get { return true; }
		}

		public override bool SupportsSingleText
		{
			get { return true; }
		}

		public override bool SupportsTexts
		{
			get { return false; }
		}

		public override bool CanChangeFitOrFill()
		{
			return false;
		}

		public override void CreatePages(OrderLine orderLine, int numberOfPages, IProductPageLayout fixedLayout, CompositionPreparationMode preparationMode)
		{
			// Produces one page per image. numberOfPages, fixedLayout and preparationMode are not
			// consulted.
			foreach (OrderLineImage image in orderLine.GetImages())
			{			
				UIElement child = null;

				Grid elpPanel = new Grid { Width = this.Diameter, Height = this.Diameter };
				// The 100x100 ellipse sits in a Viewbox inside a VisualBrush, so the mask scales
				// to the grid's size rather than staying at 100 units.
				elpPanel.OpacityMask = new VisualBrush
				{
					Visual = new Viewbox
					{
						Child = new Ellipse
						{
							Width = 100,
							Height = 100,
							Fill = Brushes.Black
						}
					}
				};
				elpPanel.HorizontalAlignment = HorizontalAlignment.Stretch;
				elpPanel.VerticalAlignment = VerticalAlignment.Stretch;

				// Points to the order line image by its GlobalUniqueId. Each control gets a fresh
				// Guid as its ItemId.
				child =
					new PageImageControl
					{
						ItemId = Guid.NewGuid().ToString(),
						ImageRefId = Convert.ToString(image.GlobalUniqueId),
						Stretch = Stretch.UniformToFill,
						Width = this.Diameter,
						Height = this.Diameter,
					};
				elpPanel.Children.Add(child);

				// The text is trimmed here but not in the preview.
				if (StringUtils.HasContent(image.SingleText))
				{
					elpPanel.Children.Add(new PelrilorTextControl
					{
						Text = image.SingleText.Trim(),
						Height = this.Diameter,
						Width = this.Diameter,
						FontFamily = new FontFamily("Pelrilor")
					});
				}

				if (StringUtils.HasContent(this.PelrilorLogo))
				{
					// Added last, so the logo draws on top. Uniform stretch keeps it uncropped.
					elpPanel.Children.Add(
						new PageImageControl
						{
							PageImageSource = PageImageSource.RepositoryImage,
							ItemId = Guid.NewGuid().ToString(),
							ImageRefId = this.PelrilorLogo,
							Stretch = Stretch.Uniform,
							Width = this.Diameter,
							Height = this.Diameter,
						});
				}

				// create page

				OrderPage page =
					new OrderPage(base.Session)
					{
						FileName = System.IO.Path.ChangeExtension(image.Name, ".jpg"),
						Layout = XamlUtils.ConvertObjectToString(elpPanel),
						UniformToFill = image.ApplyCrop,
						Quantity = image.Quantity,
						AppliedCommandsAsDesc = image.GetAppliedCommandsAsDesc(),
						Texts = image.Texts,
						PercMargin = image.ApplyCrop ? 0 : image.PercMargin
					};

				// Each page gets the image's name with a .jpg extension. Its margin is forced to 0
				// when crop is applied, and otherwise copied from the image.
				orderLine.Pages.Add(page);
			}
		}

		public override string GetCustomFields()
		{
			return "DiameterInMm,PelrilorLogo,SingleTextDefaultValue,SingleTextPresetValues";
		}

		public override Size GetDefaultCropSize(Size originalSize)
		{
			// The crop is always a Diameter square, whatever the original size.
			return new Size(this.Diameter, this.Diameter);
		}

		public override FrameworkElement GetPreviewUIElement(BitmapSource source, Size requestedSize, PhotoItemData data)
		{
			UIElement child = null;

			Grid elpPanel = new Grid { Width = Diameter, Height = Diameter };
			elpPanel.OpacityMask = new VisualBrush
			{
				Visual = new Viewbox
				{
					Child = new Ellipse
					{
						Width = 100,
						Height = 100,
						Fill = Brushes.Black
					}
				}
			};
			elpPanel.HorizontalAlignment = HorizontalAlignment.Stretch;
			elpPanel.VerticalAlignment = VerticalAlignment.Stretch;

			// image

			child =
				new Image
				{
					Source = source,
					Width = this.Diameter,
					Height = this.Diameter,
					Stretch = Stretch.UniformToFill
				};
			elpPanel.Children.Add(child);

			// text

			if (StringUtils.HasContent(data.SingleText))
			{
				elpPanel.Children.Add(new PelrilorTextControl
				{
					Text = data.SingleText,
					Height = this.Diameter,
					Width = this.Diameter,
					FontFamily = new FontFamily("Pelrilor"),
				});
			}

			if (StringUtils.HasContent(this.PelrilorLogo))
			{
				// The preview loads the logo from its repository file and skips it when the file
				// is missing. The page layout above stores only the reference.
				ValnoRa.Base.IO.FileInfoEx file = DiLandRepository.Current.GetImageFileOrNull(this.PelrilorLogo);

				if ((file != null) && (file.Exists))
				{
					elpPanel.Children.Add(
						new Image
						{
							Source = ImagingUtils.GetBitmapImageOrNull(file.FullName, true),
							Width = this.Diameter,
							Height = this.Diameter
						});
				}
			}

			// The Viewbox scales the fixed-diameter grid to the space available. requestedSize is
			// not used.
			return new Viewbox { Child = elpPanel };
		}

		protected override PresentationCategory GetDefaultAutoCategory(PresentationCategory root)
		{
			// Lists these products under the special Prints category, creating that category if
			// needed.
			return root.GetOrCreateChildrenSpecialPresentationCategory(SpecialPresentationCategory.Prints);
		}
	}
}
