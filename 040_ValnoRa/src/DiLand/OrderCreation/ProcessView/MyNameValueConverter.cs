namespace ValnoRa.DiLand.OrderCreation.ProcessView
{
    using System;
    using System.Globalization;
    using System.Windows.Data;
    using System.Collections.Generic;
    using System.Linq;
    using ValnoRa.Base;

    /// <summary>
    /// Shows a value by its name in the given list of choices, else as it is.
    /// </summary>
    public class MyNameValueConverter<T> : IValueConverter
    {
        private readonly IEnumerable<NameValue<string, T>> values;

        public MyNameValueConverter(IEnumerable<NameValue<string, T>> values)
        {
            this.values = values;
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var match = this.values.FirstOrDefault(x => Equals(x.Value, value));
            return match == null ? value : match.Name;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
