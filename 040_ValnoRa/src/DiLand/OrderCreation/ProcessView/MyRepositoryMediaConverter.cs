namespace ValnoRa.DiLand.OrderCreation.ProcessView
{
    using System;
    using System.Globalization;
    using System.Windows.Data;
    using System.IO;

    /// <summary>
    /// Shows a media file of the repository by its file name.
    /// </summary>
    public class MyRepositoryMediaConverter : IValueConverter
    {

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string text = value as string;
            return string.IsNullOrEmpty(text) ? string.Empty : Path.GetFileName(text);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
