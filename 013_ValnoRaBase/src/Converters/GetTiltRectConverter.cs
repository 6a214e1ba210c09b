using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;
using ValnoRa.Base.Imaging;

namespace ValnoRa.Base.Converters
{
    /// <summary>
    /// From the width, the height and the fine rotation of an image, gives the centred clip that
    /// keeps only the part still covered by the rotated image; no clip while the size is unknown.
    /// </summary>
    public class GetTiltRectConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            double width = ToDouble(values[0]);
            double height = ToDouble(values[1]);
            if (double.IsNaN(width) || double.IsNaN(height) || width <= 0 || height <= 0)
            {
                return null;
            }

            double rotation = ToDouble(values[2]);
            double scale = double.IsNaN(rotation) ? 1 : ImagingUtils.CalculateConstraintScale(rotation, width, height);
            return new RectangleGeometry(new Rect(width * (1 - scale) / 2, height * (1 - scale) / 2, width * scale, height * scale));
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        private static double ToDouble(object value)
        {
            return value is IConvertible ? System.Convert.ToDouble(value, CultureInfo.InvariantCulture) : double.NaN;
        }
    }
}
