namespace ValnoRa.DiLand.OrderCreation.ProcessView
{
    using System;
    using System.Globalization;
    using System.Windows.Data;
    using static ValnoRa.Base.Lang;

    /// <summary>
    /// Shows the localised action text whatever the value.
    /// </summary>
    public class MyActionConverter : IValueConverter
    {
        private readonly string text;

        public MyActionConverter(string text)
        {
            this.text = text;
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return LocManager.GetString(this.text);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
