namespace ValnoRa.DiLand.OrderCreation.ProcessView
{
    using System;
    using System.Globalization;
    using System.Windows.Data;
    using ValnoRa.DiLand.Library.Domain;
    using static ValnoRa.Base.Lang;

    /// <summary>
    /// Shows the frame a property points to by its name, or as undefined when there is none.
    /// </summary>
    public class MyFrameConverter : IValueConverter
    {

        /// <summary>
        /// The property's frame when it is a standard one, else null.
        /// </summary>
        public static StandardProductFrame ConvertToStandardProductFrame(object value)
        {
            return value as StandardProductFrame;
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            StandardProductFrame frame = ConvertToStandardProductFrame(value);
            return frame == null ? LocManager.GetString("S_Config_Products_UndefinedOutputProfileChannel") : frame.Name;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
