/*
 * Payload types placed in a FlexyDataObject's DataInfo, one per kind of dragged or copied thing.
 * The empty base class lets every payload travel through the same property. Page-item payloads add
 * Angle and Opacity. The others carry a control, decorator id, layout, page content, image
 * reference or background brush. Image and rectangle payloads override Equals, so two different
 * objects that describe the same image or the same fill compare equal.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Media;
using ValnoRa.ZenmeNix.Flexy.Controls;

namespace ValnoRa.ZenmeNix.Flexy
{
    public class FlexyDataObjectInfo
    {
    }

    public class FlexyPageItemDataObjectInfo : FlexyDataObjectInfo
    {
        public double Angle { get; set; }

        public double Opacity { get; set; }
    }

    public class FlexyControlDataObjectInfo : FlexyPageItemDataObjectInfo
    {
        public FlexyPageItemControl Control { get; set; }
    }

    public class FlexyDecoratorDataObjectInfo : FlexyDataObjectInfo
    {
        public string DecoratorRefId { get; set; }
    }

    public class FlexyImageDataObjectInfo : FlexyPageItemDataObjectInfo
    {
        public FlexyImageDataObjectInfo(FlexyImageRef imageRef)
        {
            ImageRef = imageRef;
        }

        public FlexyImageRef ImageRef { get; set; }

        public override bool Equals(object obj)
        {
            var info = obj as FlexyImageDataObjectInfo;
            if (info == null)
                return false;
            // Equality rests only on ImageRef; the inherited Angle and Opacity are not compared.
            return ImageRef.Equals(info.ImageRef);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }

    public class FlexyLayoutDataObjectInfo : FlexyDataObjectInfo
    {
        public FlexyPageLayout Layout { get; set; }
    }

    public class FlexyPageDataObjectInfo : FlexyDataObjectInfo
    {
        public string Content { get; set; }
    }

    public class FlexyRectangleDataObjectInfo : FlexyPageItemDataObjectInfo
    {
        public Brush Background { get; set; }

        public override bool Equals(object obj)
        {
            var info = obj as FlexyRectangleDataObjectInfo;
            if (info == null)
                return false;
            // Both brushes are turned into their string form by the compatibility converter and
            // compared ignoring case, so distinct brush objects with the same converted text count
            // as equal; Angle and Opacity are not compared.
            var conv = new Base.SL.Compatibility.BrushConverter();

            return string.Equals(
                (string)conv.Convert(Background, null, null, CultureInfo.InvariantCulture),
                (string)conv.Convert(info.Background, null, null, CultureInfo.InvariantCulture),
                StringComparison.OrdinalIgnoreCase);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }
}
