/*
 * A page item control for text, built from a FlexyText model or a plain string; it shows the text
 * through a TextBlock named tb in its template and converts back to a FlexyText. Alignment and a
 * custom font source are kept in fields and applied to tb both when they are set and when the
 * template arrives, so they can be set before or after templating. The font source comes from the
 * page composition's font provider when the model has one. Thumbnails and previews are copies made
 * by serializing this control's model and parsing it back.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using ValnoRa.Base;
using ValnoRa.Base.SL.Compatibility;

namespace ValnoRa.ZenmeNix.Flexy.Controls
{
    public class FlexyTextControl : FlexyPageItemControl
    {
        /// <summary>
        /// The default is an empty string, so Text reads as empty rather than null until it is
        /// assigned.
        /// </summary>
        public static readonly DependencyProperty TextProperty =
            DependencyProperty.Register(
                "Text",
                typeof(string),
                typeof(FlexyTextControl),
                new PropertyMetadata(""));

        /// <summary>
        /// Stays null until OnApplyTemplate runs, which is why the setters below check it.
        /// </summary>
        private TextBlock tb;
        private FontSource fontSource;
        private TextAlignment textAlignment;

        /// <summary>
        /// Chains to the parameterless constructor so the default style key is set before the text.
        /// </summary>
        public FlexyTextControl(string text)
            : this()
        {
            Text = text;
        }

        public FlexyTextControl()
        {
            DefaultStyleKey = typeof(FlexyTextControl);
        }

        public FlexyTextControl(FlexyText fText)
            : base(fText)
        {
            DefaultStyleKey = typeof(FlexyTextControl);
            Text = fText.Value;
            FontFamily = fText.FontFamily;
            FontWeight = fText.FontWeight;
            FontStyle = fText.FontStyle;
            Foreground = fText.Foreground;
            Opacity = fText.Opacity;
            ShadowDepth = fText.ShadowDepth;
            // The shadow effect is derived from the copied depth rather than read from the model.
            Effect = GetShadowEffect(ShadowDepth);

            // The font lookup only runs when the model belongs to a page whose composition has a
            // font provider.
            if (fText.Parent != null && fText.Parent.Composition != null
                && fText.Parent.Composition.FontProvider != null)
            {
                FlexyFont flexyFont = fText.Parent.Composition.FontProvider.GetFont(FontFamily.Source);

                // A missing font or font source leaves FontSource unset, so the plain FontFamily
                // stays in effect.
                if (flexyFont != null && flexyFont.FontSource != null)
                {
                    FontSource = flexyFont.FontSource;
                }
            }
        }

        /// <summary>
        /// The text the editors offer for a new text item.
        /// </summary>
        public static string StaticPlaceholderText { get; set; }

        /// <summary>
        /// Kept in a field and pushed to the template TextBlock, as FontSource is.
        /// </summary>
        public TextAlignment TextAlignment
        {
            get { return textAlignment; }
            set
            {
                textAlignment = value;
                if (tb != null)
                {
                    tb.TextAlignment = value;
                }
            }
        }

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        /// <summary>
        /// A custom font whose FontFamily overrides FontFamily on tb and in GetRealObjectSize.
        /// </summary>
        public FontSource FontSource
        {
            get
            {
                return fontSource;
            }
            set
            {
                fontSource = value;

                if (tb != null)
                {
                    tb.FontFamily = value.FontFamily;
                }
            }
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // The template must provide a TextBlock named tb, because the next line dereferences
            // it.
            tb = (TextBlock)GetTemplateChild("tb");
            // Re-applies alignment and font source that may have been set before the template
            // existed.
            tb.TextAlignment = textAlignment;

            if (fontSource != null)
            {
                tb.FontFamily = fontSource.FontFamily;
            }
        }

        public override bool CanOpenContextMenu()
        {
            return false;
        }

        /// <summary>
        /// Creative mode keeps the adorner's default style. Frame mode and every other mode get a
        /// named style; if that resource is not found, TryFindResource yields null and the default
        /// style applies.
        /// </summary>
        protected override FlexyPageItemAdornerControl GetAdornerControlInternal(FlexyEditPageMode editPageMode)
        {
            if (editPageMode == FlexyEditPageMode.Creative)
            {
                return new FlexyGenericAdornerControl(editPageMode);
            }

            if (editPageMode == FlexyEditPageMode.Frame)
            {
                return new FlexyGenericAdornerControl(editPageMode)
                    { Style = TryFindResource("FlexyGenericAdornerControlFrameMode") as Style };
            }
            else
            {
                return new FlexyGenericAdornerControl(editPageMode)
                    { Style = TryFindResource("FlexyGenericAdornerControlEasyMode") as Style };
            }
        }

        public override FrameworkElement GetThumbnail(Size maxSize)
        {
            // The copy is made through XML with no page, so it takes the model's values but not
            // this control's font source, which is copied separately below.
            FlexyText fText = new FlexyText(null, System.Xml.Linq.XElement.Parse(ToFlexyPageItem(null).GetNode().ToString()));

            FlexyTextControl thumbControl = new FlexyTextControl(fText);

            if (FontSource != null)
            {
                thumbControl.FontSource = FontSource;
            }

            // A text of 16 or more characters is cut to 15 through StringUtils.Left, and "..." is
            // appended.
            if (thumbControl.Text.Length > 15)
            {
                thumbControl.Text = StringUtils.Left(thumbControl.Text, 15) + "...";
            }

            // A fixed height and no rotation, with the width then fitted to the text; the Viewbox
            // takes the same size and fills it.
            thumbControl.Height = 50;
            thumbControl.Angle = 0;
            thumbControl.AutoWidth();

            return new Viewbox()
            {
                Width = thumbControl.Width,
                Height = thumbControl.Height,
                Child = thumbControl,
                Stretch = Stretch.Fill
            };
        }

        public override FrameworkElement GetWorkingAreaItemPreviewControl(Size maxSize)
        {
            FlexyText fText = new FlexyText(null, System.Xml.Linq.XElement.Parse(ToFlexyPageItem(null).GetNode().ToString()));

            FlexyTextControl thumbControl = new FlexyTextControl(fText);

            if (FontSource != null)
            {
                thumbControl.FontSource = FontSource;
            }

            if (thumbControl.Text.Length > 15)
            {
                thumbControl.Text = StringUtils.Left(thumbControl.Text, 15) + "...";
            }

            // Unlike the thumbnail, the preview keeps this control's current size.
            thumbControl.Width = Width;
            thumbControl.Height = Height;
            thumbControl.Angle = 0;

            // An unset WPF Height is NaN; NaN or zero falls back to the thumbnail height of 50.
            if(thumbControl.Height ==0 || double.IsNaN(thumbControl.Height))
            {
                thumbControl.Height = 50;
            }

            thumbControl.AutoWidth();

            return new Viewbox()
            {
                Width = thumbControl.Width,
                Height = thumbControl.Height,
                Child = thumbControl,
                Stretch = Stretch.Fill
            };
        }

        public override bool HasContent()
        {
            // Delegates to the HasContent string extension.
            return Text.HasContent();
        }

        /// <summary>
        /// A left press in easy mode starts editing straight away and reports true to the caller.
        /// </summary>
        public override bool OnEasyModeLeftButtonDown()
        {
            EditElement();
            return true;
        }

        /// <summary>
        /// Copies the text and its appearance into a new model attached to the given page.
        /// </summary>
        public override FlexyPageItem ToFlexyPageItem(FlexyPage parent)
        {
            return new FlexyText(parent)
                       {
                           Value = Text,
                           FontFamily = FontFamily,
                           FontWeight = FontWeight,
                           FontStyle = FontStyle,
                           Foreground = Foreground,
                           Opacity = Opacity,
                           ShadowDepth = ShadowDepth
                       };
        }

        /// <summary>
        /// Measures the text at a fixed font size of 20 using this control's family, style and
        /// weight. The custom font source, when set, replaces the family.
        /// </summary>
        protected override Size GetRealObjectSize()
        {
            TextBlock textBlock = new TextBlock();
            textBlock.FontFamily = FontFamily;
            textBlock.FontSize = 20;

            textBlock.FontStyle = FontStyle;
            textBlock.FontWeight = FontWeight;
            textBlock.Text = Text;
            textBlock.Foreground = Brushes.Black;

            if (FontSource != null)
            {
                textBlock.FontFamily = FontSource.FontFamily;
            }

            // The size is read from ActualWidth and ActualHeight of the temporary TextBlock.
            return new Size(textBlock.ActualWidth, textBlock.ActualHeight);
        }
    }
}
