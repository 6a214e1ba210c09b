using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using ValnoRa.Base.ComponentModel;
using ValnoRa.Base.Utils;
using ValnoRa.DiLand.SL.SilverlightApp.Domain;
using ValnoRa.ZenmeNix.Flexy;

namespace ValnoRa.DiLand.SL.SilverlightApp.ProcessView
{
    /// <summary>
    /// Edits a text and its font, weight, style and colour. Picking a font whose file is among the
    /// embedded fonts also gives its font source.
    /// </summary>
    public partial class EditTextProcessView : UserControl, IConfirmable
    {
        private FontFamily selectedFontFamily;

        public EditTextProcessView(List<FontFamily> fonts)
        {
            InitializeComponent();
            FontsComboBox.ItemsSource = fonts;
        }

        public FontFamily SelectedFontFamily
        {
            get { return FontsComboBox.SelectedItem as FontFamily ?? selectedFontFamily; }
            set { selectedFontFamily = value; FontsComboBox.SelectedItem = value; }
        }

        public FontSource SelectedFontSource { get; set; }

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
                catch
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

        public bool Confirm()
        {
            return true;
        }

        private void WhenFontChanged(object sender, SelectionChangedEventArgs e)
        {
            var font = FontsComboBox.SelectedItem as FontFamily;
            var fontFile = font != null ? DiLandRepository.Current.EmbeddedFontsDirectory.GetChildFile(font.Source + ".ttf") : null;
            if (fontFile != null && fontFile.Exists)
            {
                using (Stream stream = File.OpenRead(fontFile.FullName))
                {
                    SelectedFontSource = new FontSource(stream);
                }
            }
        }
    }
}
