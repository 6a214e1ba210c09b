/*
 * Displays a text item with a rotation angle and an alignment, and sets itself as its own
 * DataContext so bindings resolve against these properties. It offers two operations: asking an
 * ancestor to edit the text through a routed command, and fitting its width to the text's
 * proportions.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace ValnoRa.Base.Controls
{
    public partial class ImageTextControl : UserControl
    {
        /// <summary>
        /// Angle defaults to 0, TextAlignment to Left and Text to an empty string.
        /// </summary>
        public static readonly DependencyProperty AngleProperty = DependencyProperty.Register("Angle", typeof(double), typeof(ImageTextControl), new PropertyMetadata(0.0));
        public static readonly DependencyProperty TextAlignmentProperty = DependencyProperty.Register("TextAlignment", typeof(TextAlignment), typeof(ImageTextControl), new PropertyMetadata(TextAlignment.Left));
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register("Text", typeof(string), typeof(ImageTextControl), new PropertyMetadata(""));

        public ImageTextControl()
        {
            InitializeComponent();

            this.DataContext = this;
        }

        public double Angle
        {
            get
            {
                return (double)GetValue(AngleProperty);
            }
            set
            {
                SetValue(AngleProperty, value);
            }
        }
        public string Text
        {
            get
            {
                return (string)GetValue(TextProperty);
            }
            set
            {
                SetValue(TextProperty, value);
            }
        }
        public TextAlignment TextAlignment
        {
            get
            {
                return (TextAlignment)GetValue(TextAlignmentProperty);
            }
            set
            {
                SetValue(TextAlignmentProperty, value);
            }
        }

        /// <summary>
        /// Raises the routed New command from this element with the parameter "EditText", so a
        /// CommandBinding on this control or an ancestor performs the editing.
        /// </summary>
        public void EditText()
        {
            ApplicationCommands.New.Execute("EditText", this);
        }
        /// <summary>
        /// Measures the text at a fixed size of 20 to get its width-to-height ratio, then sets
        /// Width to the current Height times that ratio. Example: text measuring 100 by 25 gives a
        /// ratio of 4, so a Height of 50 yields a Width of 200. If Height is unset (NaN), Width
        /// becomes NaN, which WPF treats as auto size.
        /// </summary>
        public void ShrinkWidth()
        {
            FormattedText testFormattedText =
                new FormattedText(
                    this.Text,
                    System.Threading.Thread.CurrentThread.CurrentUICulture,
                    FlowDirection.LeftToRight,
                    new Typeface(this.FontFamily, this.FontStyle, this.FontWeight, this.FontStretch),
                    20, // Reference font size
                    Brushes.Black);

            double aspectRatio = testFormattedText.Width / testFormattedText.Height;

            double newWidth = this.Height * aspectRatio;
            this.Width = newWidth;
        }
    }
}
