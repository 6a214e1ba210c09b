namespace ValnoRa.DiLand.OrderCreation.ProcessView
{
    using System;
    using System.Globalization;
    using System.Windows.Data;
    using ValnoRa.DiLand.Library.Domain;
    using static ValnoRa.Base.Lang;

    /// <summary>
    /// Shows the object a property points to (a frame, a background) by its name, or as undefined when there is none.
    /// </summary>
    public class MyOutputProfileChannelConverter : IValueConverter
    {

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
            {
                return LocManager.GetString("S_Config_Products_UndefinedOutputProfileChannel");
            }

            var orderable = value as OrderableObject;
            return orderable != null ? orderable.Name : value.ToString();
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
