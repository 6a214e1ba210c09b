namespace ValnoRa.DiLand.OrderCreation.ProcessView
{
    using System;
    using System.Globalization;
    using System.Windows.Data;
    using ValnoRa.DiLand.Library.Domain;
    using static ValnoRa.Base.Lang;

    /// <summary>
    /// Shows an output profile channel by its name; none means it is chosen automatically.
    /// </summary>
    public class MyAutoOutputProfileChannelConverter : IValueConverter
    {

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var channel = value as OutputProfileChannel;
            return channel == null ? LocManager.GetString("S_Config_Products_AutoOutputProfileChannel") : channel.ToString();
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
