namespace ValnoRa.DiLand.OrderCreation.ProcessView
{
    using System;
    using System.Globalization;
    using System.Windows.Data;
    using ValnoRa.Base.Utils;
    using static ValnoRa.Base.Lang;

    /// <summary>
    /// Shows an enum value by its localised StringValue text, else by its name.
    /// </summary>
    public class MyEnumConverter : IValueConverter
    {

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var enumValue = value as Enum;
            return enumValue == null ? value : GetText(enumValue);
        }

        /// <summary>
        /// The value's localised StringValue text, else its name.
        /// </summary>
        internal static string GetText(Enum value)
        {
            string key = value.GetStringValue();
            return string.IsNullOrEmpty(key) ? value.ToString() : LocManager.GetString(key);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
