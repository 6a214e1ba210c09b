namespace ValnoRa.DiLand.OrderCreation.ProcessView
{
    using System;
    using System.Globalization;
    using System.Windows.Data;

    /// <summary>
    /// Hides a password: a star per character.
    /// </summary>
    public class MyPasswordConverter : IValueConverter
    {

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string text = value as string;
            return string.IsNullOrEmpty(text) ? string.Empty : new string('*', text.Length);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
