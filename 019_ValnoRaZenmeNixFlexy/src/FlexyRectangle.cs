/*
 * Models a filled rectangle on a FlexyPage as one background brush. It saves the brush to XML
 * attributes and loads it back, builds a FlexyRectangleControl from it for both the designer and
 * the output, and packages it with a thumbnail as drag data.
 */
using ValnoRa.Base;
using ValnoRa.ZenmeNix.Flexy.Controls;
using System;
using ValnoRa.Base.Utils;
using System.Xml.Linq;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows;
using System.Windows.Shapes;

namespace ValnoRa.ZenmeNix.Flexy
{
	public class FlexyRectangle : FlexyPageItem
	{

		public FlexyRectangle(FlexyPage parent, XElement node = null)
			: base(parent)
		{
			// Without a node, Background stays null until something sets it.
			if (node != null)
			{
				LoadFromNode(node);
			}
		}

		public Brush Background { get; set; }

		/// <summary>
		/// The thumbnail is a Rectangle filled with Background, sized by SizeUtils.GetInnerSize for
		/// a 200 by 200 box and rendered at 96 dpi. The data info carries the same brush.
		/// </summary>
		public FlexyDataObject GetFlexyDataObject()
		{
			// we create the visual tool
			var containerSize = new Size(200, 200);
			var contentSize = SizeUtils.GetInnerSize(new Size(200, 200), containerSize);

			// create the image as drag object
			var visual = new Rectangle()
			{
				Fill = this.Background,
				Width = contentSize.Width,
				Height = contentSize.Height
			};

			// create package with image and content
			return new FlexyDataObject
			{
				Thumbnail = WindowsUtils.ConvertToBitmapSource(visual, 96, 96),
				DataInfo = new FlexyRectangleDataObjectInfo
				           	{
				           		Background = Background
				           	}
			};
		}

		#region FlexyItem methods

		public override FlexyPageItemControl ToDesignerElement()
		{
			return new FlexyRectangleControl(Background);
		}

		public override FrameworkElement ToWpfElement(Size renderSize, int dpiX, int dpiY)
		{
			return new FlexyRectangleControl(this.Background);
		}

		#endregion

		#region XML

		protected override void AddAttributes(XElement r)
		{
			// Writes the fixed type tag "Rectangle" alongside the brush.
			r.SetAttributeConvertedValue("Type", "Rectangle");
			r.SetAttributeConvertedValue("Background", Background);
		}

		protected override void LoadAttributes(XElement node)
		{
			base.LoadAttributes(node);
			// Base attributes load first, and an element without a Background attribute gets a
			// white brush.
			Background = node.GetAttributeValueOrDefault("Background", (Brush)Brushes.White);
		}

		#endregion
	}
}
