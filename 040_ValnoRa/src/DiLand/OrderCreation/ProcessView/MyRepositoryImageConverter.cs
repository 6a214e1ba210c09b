namespace ValnoRa.DiLand.OrderCreation.ProcessView
{
    using System;
    using System.Globalization;
    using System.Windows.Data;
    using System.Windows.Controls;
    using ValnoRa.Base.Imaging;
    using ValnoRa.Base.IO;

    /// <summary>
    /// Shows an image file of a repository folder, named relative to it, as a small picture; no file shows nothing.
    /// </summary>
    public class MyRepositoryImageConverter : IValueConverter
    {
        private readonly DirectoryInfoEx directory;

        public MyRepositoryImageConverter(DirectoryInfoEx directory)
        {
            this.directory = directory;
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string name = value as string;
            if (string.IsNullOrEmpty(name))
            {
                return string.Empty;
            }

            FileInfoEx file = this.directory.GetChildFile(name);
            if (!file.Exists)
            {
                return name;
            }

            return new Image { Source = ImagingUtils.GetBitmapImageOrNull(file.FullName, true), Height = 40 };
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
