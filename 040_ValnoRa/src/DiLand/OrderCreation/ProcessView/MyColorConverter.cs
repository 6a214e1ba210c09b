namespace ValnoRa.DiLand.OrderCreation.ProcessView
{
    using System;
    using System.Globalization;
    using System.Windows.Data;
    using System.Windows.Controls;
    using System.Windows.Media;

    /// <summary>
    /// Shows a colour (its text, as "#AARRGGBB" or a known name) as a swatch of it, or its text when it is not a colour.
    /// </summary>
    public class MyColorConverter : IValueConverter
    {

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string text = System.Convert.ToString(value, CultureInfo.InvariantCulture);
            try
            {
                var color = (Color)ColorConverter.ConvertFromString(text);
                return new Border { Background = new SolidColorBrush(color), Width = 40, Height = 20 };
            }
            catch (FormatException)
            {
                return text;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
