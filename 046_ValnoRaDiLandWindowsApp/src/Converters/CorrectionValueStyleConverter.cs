using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace ValnoRa.DiLand.WindowsApp.Converters
{
    /// <summary>
    /// The style of a correction's value label: AppliedStyle when the correction is applied (true,
    /// not zero or a non-empty name), NotAppliedStyle when it is not.
    /// </summary>
    public class CorrectionValueStyleConverter : IValueConverter
    {
        public Style AppliedStyle { get; set; }

        public Style NotAppliedStyle { get; set; }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return IsApplied(value, culture) ? AppliedStyle : NotAppliedStyle;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        internal static bool IsApplied(object value, CultureInfo culture)
        {
            if (value is bool)
            {
                return (bool)value;
            }
            if (value is string)
            {
                return ((string)value).Length > 0;
            }
            return value is IConvertible ? System.Convert.ToDouble(value, culture) != 0 : value != null;
        }
    }
}
