/*
 * A filled rectangle page item that reads and writes its Background, Stroke and StrokeThickness as
 * attributes of an XML node. It turns itself into a FlexyRectangleControl for both the designer
 * and WPF output. GetFlexyDataObject packages its fill as a thumbnail plus a
 * FlexyRectangleDataObjectInfo for dragging or copying.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Xml.Linq;
using ValnoRa.Base.SL.Compatibility;
using ValnoRa.Base.Utils;
using ValnoRa.ZenmeNix.Flexy.Controls;

namespace ValnoRa.ZenmeNix.Flexy
{
    public class FlexyRectangle : FlexyPageItem
    {
        public FlexyRectangle(FlexyPage parent, XElement node = null) : base(parent)
        {
            // The node is optional; when one is given, its attributes are read after the base
            // constructor has run.
            if (node != null) LoadFromNode(node);
        }

        public Brush Background { get; set; }

        public Brush Stroke { get; set; }

        public double StrokeThickness { get; set; }

        public FlexyDataObject GetFlexyDataObject()
        {
            var targetSize = new Size(200, 200);

            // Both sizes are 200 by 200, so the thumbnail takes whatever inner size GetInnerSize
            // derives from two equal sizes.
            var innerSize = Base.SizeUtils.GetInnerSize(new Size(200, 200), targetSize);

            Rectangle rectangle = new Rectangle
            {
                Fill = Background,
                Width = innerSize.Width,
                Height = innerSize.Height
            };

            return new FlexyDataObject
            { 
              Thumbnail = Base.WindowsUtils.ConvertToBitmapSource(rectangle, 96, 96),
              DataInfo = new FlexyRectangleDataObjectInfo()
              {
                  Background = Background
              }
            };
        }

        public override FlexyPageItemControl ToDesignerElement()
        { 
            return new FlexyRectangleControl(Background);
        }

        public override FrameworkElement ToWpfElement(Size renderSize, int dpiX, int dpiY)
        { 
            return new FlexyRectangleControl(Background);
        }

        protected override void AddAttributes(XElement r)
        {
            r.SetAttributeConvertedValue("Type", "Rectangle");
            r.SetAttributeConvertedValue("Background", Background);
            r.SetAttributeConvertedValue("Stroke", Stroke);
            r.SetAttributeConvertedValue("StrokeThickness", StrokeThickness);
        }

        protected override void LoadAttributes(XElement node)
        {
            base.LoadAttributes(node);
            // Missing attributes fall back to a white background, no stroke and zero thickness.
            Background = node.GetAttributeBrushOrDefault("Background", Brushes.White);
            Stroke = node.GetAttributeBrushOrDefault("Stroke", null);
            StrokeThickness = node.GetAttributeValueOrDefault("StrokeThickness", 0d);
        }
    }
}
