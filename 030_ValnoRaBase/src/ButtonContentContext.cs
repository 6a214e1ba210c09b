#region Using Directives

using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using static ValnoRa.Base.Lang;
using ValnoRa.Base.SL.Compatibility;

#endregion

namespace ValnoRa.Base {
    /// <summary>
    /// Stellt den Context zur Verfügung welche für die Anzeige in den OptionButtons benötigt werden
    /// </summary>
    public class ButtonContentContext : DependencyObject {
        #region Construction

        /// <summary>
        /// Initializes a new instance of the <see cref="ButtonContentContext"/> class.
        /// </summary>
        public ButtonContentContext() {
            // Images start centred and the background transparent; TextColor and TextFont have no
            // default and stay null until set.
            ImageHorizontalAlignment = HorizontalAlignment.Center;
            ImageVerticalAlignment = VerticalAlignment.Center;
            Background = Brushes.Transparent;
            // Icons starts as an empty list so GetStyleName can count it on a new instance.
            Icons = new List<string>();
            Prices = new List<string>();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ButtonContentContext"/> class.
        /// </summary>
        /// <param name="title">The title.</param>
        public ButtonContentContext(string title): this() {
            // Title is a dependency property, so setting it here goes through SetValue like any
            // other assignment.
            Title = title;
        }

        #endregion

        #region Dependency Properties

        /// <summary>
        /// Der Title.
        /// </summary>
        public static readonly DependencyProperty TitleProperty = DependencyProperty.Register("Title",
                                                                                              typeof (string),
                                                                                              typeof(
                                                                                                  ButtonContentContext
                                                                                                  ),
                                                                                              new PropertyMetadata(""));

        /// <summary>
        /// Der maximale Title
        /// </summary>
        public static readonly DependencyProperty MaxLengthTitleProperty = DependencyProperty.Register(
            "MaxLengthTitle", typeof (string), typeof (ButtonContentContext), new PropertyMetadata(""));

        /// <summary>
        /// Der maximale Content.
        /// </summary>
        public static readonly DependencyProperty MaxLengthContentProperty = DependencyProperty.Register(
            "MaxLengthContent", typeof (string), typeof (ButtonContentContext), new PropertyMetadata(""));

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the background.
        /// </summary>
        /// <value>The background.</value>
        public Brush Background { get; set; }

        /// <summary>
        /// Gets or sets the content.
        /// </summary>
        /// <value>The content.</value>
        public string Content { get; set; }

        /// <summary>
        /// Gets the content visibility.
        /// </summary>
        /// <value>The content visibility.</value>
        public Visibility ContentVisibility {
            get {
                // Either value keeps the content row visible; only when both Content and
                // MaxLengthContent are null or empty is it collapsed. The untranslated values are
                // checked here, not TranslatedContent.
                var hasContent = string.IsNullOrEmpty(Content) == false ||
                                 string.IsNullOrEmpty(MaxLengthContent) == false;

                return hasContent == false ? Visibility.Collapsed : Visibility.Visible;
            }
        }

        /// <summary>
        /// Gets or sets the icons.
        /// </summary>
        /// <value>The icons.</value>
        public ICollection<string> Icons { get; set; }

        /// <summary>
        /// The cells of a price table shown in the button, row by row.
        /// </summary>
        public List<string> Prices { get; set; }

        /// <summary>
        /// Gets or sets the image.
        /// </summary>
        /// <value>The image.</value>
        public ImageSource Image { get; set; }

        public ImageSource Icon { get; set; }

        public bool HasPreviewImage
        {
            get { return Image != null; }
        }

        /// <summary>
        /// Gets or sets the image horizontal alignment.
        /// </summary>
        /// <value>The image horizontal alignment.</value>
        public HorizontalAlignment ImageHorizontalAlignment { get; set; }

        /// <summary>
        /// Gets or sets the image vertical alignment.
        /// </summary>
        /// <value>The image vertical alignment.</value>
        public VerticalAlignment ImageVerticalAlignment { get; set; }

        /// <summary>
        /// Gets or sets the content of the MaxLength.
        /// </summary>
        /// <value>The content of the MaxLength.</value>
        public string MaxLengthContent {
            get { return (string) GetValue(MaxLengthContentProperty); }
            set { SetValue(MaxLengthContentProperty, value); }
        }

        /// <summary>
        /// Gets or sets the title of the max length.
        /// </summary>
        /// <value>The title of the max length.</value>
        public string MaxLengthTitle {
            get { return (string) GetValue(MaxLengthTitleProperty); }
            set { SetValue(MaxLengthTitleProperty, value); }
        }

        /// <summary>
        /// Gets or sets the preview control.
        /// </summary>
        /// <value>The preview control.</value>
        public FrameworkElement PreviewControl { get; set; }

        /// <summary>
        /// Gets or sets the color of the text.
        /// </summary>
        /// <value>The color of the text.</value>
        public Brush TextColor { get; set; }

        /// <summary>
        /// Gets or sets the text font.
        /// </summary>
        /// <value>The text font.</value>
        public FontFamily TextFont { get; set; }

        /// <summary>
        /// Gets or sets the title.
        /// </summary>
        /// <value>The title.</value>
        public string Title {
            get { return (string) GetValue(TitleProperty); }
            set { SetValue(TitleProperty, value); }
        }

        /// <summary>
        /// Gets the title visibility.
        /// </summary>
        /// <value>The title visibility.</value>
        public Visibility TitleVisibility {
            get {
                // Title defaults to an empty string through its metadata, so the title row is
                // collapsed until a non-empty title is set.
                var hasTitle = string.IsNullOrEmpty(Title) == false;
                return hasTitle == false ? Visibility.Collapsed : Visibility.Visible;
            }
        }

        /// <summary>
        /// Gets the (translated) Content
        /// </summary>
        /// <value>The content.</value>
        public string TranslatedContent {
            get {
                var content = LocManager.GetString(Content);
                // A translation that is exactly "x" is shown as empty text. The empty check comes
                // first so Equals is never called on null, and a null result is returned as null.
                return string.IsNullOrEmpty(content) == false && content.Equals("x") ? string.Empty : content;
            }
        }

        /// <summary>
        /// Gets the (translated) title
        /// </summary>
        /// <value>The text.</value>
        public string TranslatedText {
            get { return LocManager.GetString(Title); }
        }

        /// <summary>
        /// Treats an unset Content and the literal "x" alike, which matches the "x" rule in
        /// TranslatedContent but tests the untranslated value.
        /// </summary>
        private bool IsContentEmpty {
            get { return string.IsNullOrEmpty(Content) || Content.Equals("x"); }
        }

        #endregion

        #region Public functions

        /// <summary>
        /// Gets the name of the style into the Resources dictionary of OptionButton we use to handle the style.
        /// </summary>
        /// <returns>The name of the style.</returns>
        public string GetStyleName() {
            // The checks run in priority order: image, then icon (or icons), then preview control,
            // then plain text. For example, an Image with an Icon still gives
            // FullImageOptionButtonStyle. Any non-null Image wins.
            if (Image != null) {
                // These names are resource keys in the OptionButton resources, so renaming one
                // here means renaming the matching style.
                return "FullImageOptionButtonStyle";
            }
            if (Icon != null || Icons.Count() > 0) {
                return "IconOptionButtonStyle";
            }
            return PreviewControl != null ? "PreviewControlOptionButtonStyle" : "TextOptionButtonStyle";
        }

        #endregion
    }
}
