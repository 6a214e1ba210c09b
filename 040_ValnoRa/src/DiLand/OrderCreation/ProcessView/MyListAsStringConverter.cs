namespace ValnoRa.DiLand.OrderCreation.ProcessView
{
    using System;
    using System.Globalization;
    using System.Windows.Data;
    using System.Linq;

    /// <summary>
    /// Shows a list of values as one comma-separated text.
    /// </summary>
    public class MyListAsStringConverter : IValueConverter
    {

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var list = value as System.Collections.IEnumerable;
            if (list == null || value is string)
            {
                return value;
            }

            return string.Join(", ", list.Cast<object>());
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
