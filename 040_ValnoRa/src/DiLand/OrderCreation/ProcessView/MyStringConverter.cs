namespace ValnoRa.DiLand.OrderCreation.ProcessView
{
    using System;
    using System.Globalization;
    using System.Windows.Data;

    /// <summary>
    /// Shows a text, cut to TrimLeft characters when set, or emptyText when there is none.
    /// </summary>
    public class MyStringConverter : IValueConverter
    {
        private readonly string emptyText;

        public MyStringConverter(string emptyText)
        {
            this.emptyText = emptyText;
        }

        /// <summary>
        /// Zero keeps the whole text; otherwise only its last TrimLeft characters are shown.
        /// </summary>
        public int TrimLeft { get; set; }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string text = value as string;
            if (string.IsNullOrEmpty(text))
            {
                return this.emptyText;
            }

            return this.TrimLeft > 0 && text.Length > this.TrimLeft ? "..." + text.Substring(text.Length - this.TrimLeft) : text;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
