using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace ValnoRa.Base.Converters
{
    /// <summary>
    /// Shows the element when the bound number is zero and collapses it otherwise.
    /// </summary>
    public class ZeroVisibilityTrueConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is IConvertible && System.Convert.ToDouble(value, culture) == 0 ? Visibility.Visible : Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
