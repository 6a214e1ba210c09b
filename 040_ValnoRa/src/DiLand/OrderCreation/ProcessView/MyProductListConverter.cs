namespace ValnoRa.DiLand.OrderCreation.ProcessView
{
    using System;
    using System.Globalization;
    using System.Windows.Data;
    using static ValnoRa.Base.Lang;

    /// <summary>
    /// Shows a list of product names, stored joined by ';', as one comma-separated text.
    /// </summary>
    public class MyProductListConverter : IValueConverter
    {

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string text = value as string;
            if (string.IsNullOrEmpty(text))
            {
                return LocManager.GetString("S_Config_Products_UndefinedOutputProfileChannel");
            }

            return string.Join(", ", text.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries));
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
