using System;
using System.Globalization;
using System.Windows.Data;

namespace ValnoRa.DiLand.WindowsApp.Converters
{
    /// <summary>
    /// The text of an on/off correction's value: a check mark when it is applied (true or not
    /// zero), a dash when it is not.
    /// </summary>
    public class CorrectionValueContentConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return CorrectionValueStyleConverter.IsApplied(value, culture) ? "\u2714" : "-";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
