namespace ValnoRa.DiLand.OrderCreation.ProcessView
{
    using System;
    using System.Globalization;
    using System.Windows.Data;
    using static ValnoRa.Base.Lang;

    /// <summary>
    /// Shows a boolean as the localised Yes or No.
    /// </summary>
    public class MyBooleanConverter : IValueConverter
    {

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return LocManager.GetString(value is bool && (bool)value ? "S_Texts_Yes" : "S_Texts_No");
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
