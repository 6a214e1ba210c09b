namespace ValnoRa.DiLand.OrderCreation.ProcessView
{
    using System;
    using System.Globalization;
    using System.Windows.Data;
    using System.Linq;

    /// <summary>
    /// Shows a list of enum values, stored as their numbers joined by ';', as their localised texts.
    /// </summary>
    public class MyMultiEnumValuesAsStringConverter : IValueConverter
    {
        private readonly Type enumType;

        public MyMultiEnumValuesAsStringConverter(Type enumType)
        {
            this.enumType = enumType;
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string text = value as string;
            if (string.IsNullOrEmpty(text))
            {
                return string.Empty;
            }

            return string.Join(", ", text.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(x => MyEnumConverter.GetText((Enum)Enum.ToObject(this.enumType, int.Parse(x, CultureInfo.InvariantCulture)))));
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
