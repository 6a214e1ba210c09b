namespace ValnoRa.DiLand.OrderCreation.ProcessView
{
    using System;
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;
    using ValnoRa.Base.ComponentModel;
    using ValnoRa.Base.Utils;

    /// <summary>
    /// Edits a text with its font, weight, style, colour (as #AARRGGBB) and alignment.
    /// </summary>
    public partial class EditTextProcessView : UserControl, IConfirmable
    {
        public EditTextProcessView(List<FontFamily> fonts)
        {
            InitializeComponent();
            FontsComboBox.ItemsSource = fonts;
            AlignmentComboBox.ItemsSource = Enum.GetValues(typeof(TextAlignment));
            AlignmentComboBox.SelectedItem = TextAlignment.Left;
        }

        public FontFamily SelectedFontFamily
        {
            get { return FontsComboBox.SelectedItem as FontFamily; }
            set { FontsComboBox.SelectedItem = value; }
        }

        public FontStyle SelectedFontStyle
        {
            get { return ItalicCheckBox.IsChecked == true ? FontStyles.Italic : FontStyles.Normal; }
            set { ItalicCheckBox.IsChecked = value == FontStyles.Italic; }
        }

        public FontWeight SelectedFontWeight
        {
            get { return BoldCheckBox.IsChecked == true ? FontWeights.Bold : FontWeights.Normal; }
            set { BoldCheckBox.IsChecked = value == FontWeights.Bold; }
        }

        /// <summary>
        /// A colour the box cannot read gives null.
        /// </summary>
        public Brush SelectedForeground
        {
            get
            {
                try
                {
                    return new SolidColorBrush(ColorUtils.ToColor(ColorTextBox.Text));
                }
                catch (Exception)
                {
                    return null;
                }
            }
            set
            {
                var brush = value as SolidColorBrush;
                ColorTextBox.Text = brush != null ? ColorUtils.ToHexString(brush.Color) : string.Empty;
            }
        }

        public string SelectedText
        {
            get { return TextTextBox.Text; }
            set { TextTextBox.Text = value; }
        }

        public TextAlignment SelectedTextAlignment
        {
            get { return (TextAlignment)AlignmentComboBox.SelectedItem; }
            set { AlignmentComboBox.SelectedItem = value; }
        }

        public bool Confirm()
        {
            return true;
        }
    }
}
