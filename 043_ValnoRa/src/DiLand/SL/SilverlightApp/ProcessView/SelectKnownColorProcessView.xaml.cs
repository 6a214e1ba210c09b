/*
 * Lets the user pick a color from a fixed palette or type a hex value, and reports the choice
 * through SelectedColor. The two-argument constructor builds the palette, sorts it by hue, then
 * saturation, then lightness, preselects the default and fills the hex box. After that, the hex
 * text box alone holds the result. Picking a list item writes its hex string there and the default
 * button empties it. SelectedColor parses the text back, giving null when it is empty and falling
 * back to the list selection when parsing fails. Confirm accepts the dialog in every case.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Linq.Expressions;
using ValnoRa.Base.ComponentModel;
using ValnoRa.Base.Utils;
using ValnoRa.Base.Libraries;
using ValnoRa.Base.SL.Compatibility;

namespace ValnoRa.DiLand.SL.SilverlightApp.ProcessView
{
    public partial class SelectKnownColorProcessView : UserControl, IConfirmable
    {
        /// <summary>
        /// Parameterless constructor, also run first by the two-argument constructor through
        /// this(). InitializeComponent creates the named elements ItemsListBox, HexTextBox and
        /// DefaultColorButton, so it must run before any code that touches them.
        /// </summary>
        public SelectKnownColorProcessView()
        {
            InitializeComponent();
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // Runs each time the template is applied and overrides any style the markup gave the
            // button. The looked-up resource is cast directly to Style.
            DefaultColorButton.Style = (Style)this.FindResource("DialogViewHelperButtonStyle");
        }

        /// <summary>
        /// defaultColor is the color shown as selected at start. allowNull decides whether the
        /// default button is visible; that button gives a one-click way to empty the hex box and so
        /// make SelectedColor return null.
        /// </summary>
        public SelectKnownColorProcessView(Color defaultColor, bool allowNull)
            : this()
        {
            // Create a list of known colors
            List<Color> colorList = new List<Color>();
            // Every entry has alpha 255, so all are fully opaque. The order in which they are
            // added does not matter for display, because the list is sorted below before it is
            // bound.
            colorList.Add(Color.FromArgb(255, 240, 248, 255));
            colorList.Add(Color.FromArgb(255, 250, 235, 215));
            colorList.Add(Color.FromArgb(255, 0, 255, 255));
            colorList.Add(Color.FromArgb(255, 127, 255, 212));
            colorList.Add(Color.FromArgb(255, 240, 255, 255));
            colorList.Add(Color.FromArgb(255, 245, 245, 220));
            colorList.Add(Color.FromArgb(255, 255, 228, 196));
            colorList.Add(Color.FromArgb(255, 0, 0, 0));
            colorList.Add(Color.FromArgb(255, 255, 235, 205));
            colorList.Add(Color.FromArgb(255, 0, 0, 255));
            colorList.Add(Color.FromArgb(255, 138, 43, 226));
            colorList.Add(Color.FromArgb(255, 165, 42, 42));
            colorList.Add(Color.FromArgb(255, 222, 184, 135));
            colorList.Add(Color.FromArgb(255, 95, 158, 160));
            colorList.Add(Color.FromArgb(255, 127, 255, 0));
            colorList.Add(Color.FromArgb(255, 210, 105, 30));
            colorList.Add(Color.FromArgb(255, 255, 127, 80));
            colorList.Add(Color.FromArgb(255, 100, 149, 237));
            colorList.Add(Color.FromArgb(255, 255, 248, 220));
            colorList.Add(Color.FromArgb(255, 220, 20, 60));
            colorList.Add(Color.FromArgb(255, 0, 255, 255));
            colorList.Add(Color.FromArgb(255, 0, 0, 139));
            colorList.Add(Color.FromArgb(255, 0, 139, 139));
            colorList.Add(Color.FromArgb(255, 184, 134, 11));
            colorList.Add(Color.FromArgb(255, 169, 169, 169));
            colorList.Add(Color.FromArgb(255, 0, 100, 0));
            colorList.Add(Color.FromArgb(255, 189, 183, 107));
            colorList.Add(Color.FromArgb(255, 139, 0, 139));
            colorList.Add(Color.FromArgb(255, 85, 107, 47));
            colorList.Add(Color.FromArgb(255, 255, 140, 0));
            colorList.Add(Color.FromArgb(255, 153, 50, 204));
            colorList.Add(Color.FromArgb(255, 139, 0, 0));
            colorList.Add(Color.FromArgb(255, 233, 150, 122));
            colorList.Add(Color.FromArgb(255, 143, 188, 143));
            colorList.Add(Color.FromArgb(255, 72, 61, 139));
            colorList.Add(Color.FromArgb(255, 47, 79, 79));
            colorList.Add(Color.FromArgb(255, 0, 206, 209));
            colorList.Add(Color.FromArgb(255, 148, 0, 211));
            colorList.Add(Color.FromArgb(255, 255, 20, 147));
            colorList.Add(Color.FromArgb(255, 0, 191, 255));
            colorList.Add(Color.FromArgb(255, 105, 105, 105));
            colorList.Add(Color.FromArgb(255, 30, 144, 255));
            colorList.Add(Color.FromArgb(255, 178, 34, 34));
            colorList.Add(Color.FromArgb(255, 255, 250, 240));
            colorList.Add(Color.FromArgb(255, 34, 139, 34));
            colorList.Add(Color.FromArgb(255, 255, 0, 255));
            colorList.Add(Color.FromArgb(255, 220, 220, 220));
            colorList.Add(Color.FromArgb(255, 248, 248, 255));
            colorList.Add(Color.FromArgb(255, 255, 215, 0));
            colorList.Add(Color.FromArgb(255, 218, 165, 32));
            colorList.Add(Color.FromArgb(255, 128, 128, 128));
            colorList.Add(Color.FromArgb(255, 0, 128, 0));
            colorList.Add(Color.FromArgb(255, 173, 255, 47));
            colorList.Add(Color.FromArgb(255, 240, 255, 240));
            colorList.Add(Color.FromArgb(255, 255, 105, 180));
            colorList.Add(Color.FromArgb(255, 205, 92, 92));
            colorList.Add(Color.FromArgb(255, 75, 0, 130));
            colorList.Add(Color.FromArgb(255, 255, 255, 240));
            colorList.Add(Color.FromArgb(255, 240, 230, 140));
            colorList.Add(Color.FromArgb(255, 230, 230, 250));
            colorList.Add(Color.FromArgb(255, 255, 240, 245));
            colorList.Add(Color.FromArgb(255, 124, 252, 0));
            colorList.Add(Color.FromArgb(255, 255, 250, 205));
            colorList.Add(Color.FromArgb(255, 173, 216, 230));
            colorList.Add(Color.FromArgb(255, 240, 128, 128));
            colorList.Add(Color.FromArgb(255, 224, 255, 255));
            colorList.Add(Color.FromArgb(255, 250, 250, 210));
            colorList.Add(Color.FromArgb(255, 211, 211, 211));
            colorList.Add(Color.FromArgb(255, 144, 238, 144));
            colorList.Add(Color.FromArgb(255, 255, 182, 193));
            colorList.Add(Color.FromArgb(255, 255, 160, 122));
            colorList.Add(Color.FromArgb(255, 32, 178, 170));
            colorList.Add(Color.FromArgb(255, 135, 206, 250));
            colorList.Add(Color.FromArgb(255, 119, 136, 153));
            colorList.Add(Color.FromArgb(255, 176, 196, 222));
            colorList.Add(Color.FromArgb(255, 255, 255, 224));
            colorList.Add(Color.FromArgb(255, 0, 255, 0));
            colorList.Add(Color.FromArgb(255, 50, 205, 50));
            colorList.Add(Color.FromArgb(255, 250, 240, 230));
            colorList.Add(Color.FromArgb(255, 255, 0, 255));
            colorList.Add(Color.FromArgb(255, 128, 0, 0));
            colorList.Add(Color.FromArgb(255, 102, 205, 170));
            colorList.Add(Color.FromArgb(255, 0, 0, 205));
            colorList.Add(Color.FromArgb(255, 186, 85, 211));
            colorList.Add(Color.FromArgb(255, 147, 112, 219));
            colorList.Add(Color.FromArgb(255, 60, 179, 113));
            colorList.Add(Color.FromArgb(255, 123, 104, 238));
            colorList.Add(Color.FromArgb(255, 0, 250, 154));
            colorList.Add(Color.FromArgb(255, 72, 209, 204));
            colorList.Add(Color.FromArgb(255, 199, 21, 133));
            colorList.Add(Color.FromArgb(255, 25, 25, 112));
            colorList.Add(Color.FromArgb(255, 245, 255, 250));
            colorList.Add(Color.FromArgb(255, 255, 228, 225));
            colorList.Add(Color.FromArgb(255, 255, 228, 181));
            colorList.Add(Color.FromArgb(255, 255, 222, 173));
            colorList.Add(Color.FromArgb(255, 0, 0, 128));
            colorList.Add(Color.FromArgb(255, 253, 245, 230));
            colorList.Add(Color.FromArgb(255, 128, 128, 0));
            colorList.Add(Color.FromArgb(255, 107, 142, 35));
            colorList.Add(Color.FromArgb(255, 255, 165, 0));
            colorList.Add(Color.FromArgb(255, 255, 69, 0));
            colorList.Add(Color.FromArgb(255, 218, 112, 214));
            colorList.Add(Color.FromArgb(255, 238, 232, 170));
            colorList.Add(Color.FromArgb(255, 152, 251, 152));
            colorList.Add(Color.FromArgb(255, 175, 238, 238));
            colorList.Add(Color.FromArgb(255, 219, 112, 147));
            colorList.Add(Color.FromArgb(255, 255, 239, 213));
            colorList.Add(Color.FromArgb(255, 255, 218, 185));
            colorList.Add(Color.FromArgb(255, 205, 133, 63));
            colorList.Add(Color.FromArgb(255, 255, 192, 203));
            colorList.Add(Color.FromArgb(255, 221, 160, 221));
            colorList.Add(Color.FromArgb(255, 176, 224, 230));
            colorList.Add(Color.FromArgb(255, 128, 0, 128));
            colorList.Add(Color.FromArgb(255, 255, 0, 0));
            colorList.Add(Color.FromArgb(255, 188, 143, 143));
            colorList.Add(Color.FromArgb(255, 65, 105, 225));
            colorList.Add(Color.FromArgb(255, 139, 69, 19));
            colorList.Add(Color.FromArgb(255, 250, 128, 114));
            colorList.Add(Color.FromArgb(255, 244, 164, 96));
            colorList.Add(Color.FromArgb(255, 46, 139, 87));
            colorList.Add(Color.FromArgb(255, 255, 245, 238));
            colorList.Add(Color.FromArgb(255, 160, 82, 45));
            colorList.Add(Color.FromArgb(255, 192, 192, 192));
            colorList.Add(Color.FromArgb(255, 135, 206, 235));
            colorList.Add(Color.FromArgb(255, 106, 90, 205));
            colorList.Add(Color.FromArgb(255, 112, 128, 144));
            colorList.Add(Color.FromArgb(255, 255, 250, 250));
            colorList.Add(Color.FromArgb(255, 0, 255, 127));
            colorList.Add(Color.FromArgb(255, 70, 130, 180));
            colorList.Add(Color.FromArgb(255, 210, 180, 140));
            colorList.Add(Color.FromArgb(255, 0, 128, 128));
            colorList.Add(Color.FromArgb(255, 216, 191, 216));
            colorList.Add(Color.FromArgb(255, 255, 99, 71));
            colorList.Add(Color.FromArgb(255, 64, 224, 208));
            colorList.Add(Color.FromArgb(255, 238, 130, 238));
            colorList.Add(Color.FromArgb(255, 245, 222, 179));
            colorList.Add(Color.FromArgb(255, 255, 255, 255));
            colorList.Add(Color.FromArgb(255, 245, 245, 245));
            colorList.Add(Color.FromArgb(255, 255, 255, 0));
            colorList.Add(Color.FromArgb(255, 154, 205, 50));



            // Compares the string forms (Silverlight renders a Color as #AARRGGBB), so a default
            // with the same four bytes as an entry matches it. On a match defaultColor takes the
            // list's value and the loop stops at the first hit; with no match defaultColor stays
            // as passed.
            foreach (Color knownColor in colorList)
            {
                if (knownColor.ToString() == defaultColor.ToString())
                {
                    defaultColor = knownColor;
                    break;
                }
            }


            // Remove the transparent entry
            colorList.Remove(Colors.Transparent);

            // Sort the list
            colorList.Sort(
                (Color a, Color b) =>
                {
                    // Each comparison converts both colors to HSL. The conversion runs again for
                    // every pair the sort compares, rather than once per color.
                    HslColor hslColorOne = HslColor.FromColor(a);
                    HslColor hslColorTwo = HslColor.FromColor(b);

                    int hue = hslColorOne.H.CompareTo(hslColorTwo.H);
                    int lum = hslColorOne.L.CompareTo(hslColorTwo.L);
                    int sat = hslColorOne.S.CompareTo(hslColorTwo.S);

                    // Priority is hue, then saturation, then lightness, even though lightness is
                    // computed before saturation. For example, with equal hue, an entry with S 0.5
                    // and L 0.9 sorts before one with S 0.8 and L 0.1, because sat is already
                    // negative and lightness is never consulted.
                    if (hue != 0)
                        return hue;
                    if (sat != 0)
                        return sat;
                    else return lum;
                }
            );

            // The list is bound and the default selected before the SelectionChanged handler is
            // attached. Setting SelectedItem therefore does not run the handler, which is why the
            // hex box is filled directly on the following lines instead.
            ItemsListBox.ItemsSource = colorList;
            ItemsListBox.SelectedItem = defaultColor;
            ItemsListBox.SelectionChanged += new SelectionChangedEventHandler(WhenItemsListBoxSelectionChanged);
            HexTextBox.Text = ColorUtils.ToHexString(defaultColor);

            // Collapsed, not Hidden, so the button takes no layout space when null is not allowed.
            if (allowNull)
                DefaultColorButton.Visibility = Visibility.Visible;
            else
                DefaultColorButton.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Reads the hex box on every call instead of storing a value, so text the user typed wins
        /// over the list selection. Typing does not change the list selection.
        /// </summary>
        public Color? SelectedColor
        {
            get
            {
                try
                {
                    // Empty text is how "no color" is represented; the default button produces it
                    // by clearing the box.
                    if (String.IsNullOrEmpty(HexTextBox.Text))
                        return null;

                    // Any exception from parsing, whatever its type, is caught by the bare catch
                    // below.
                    return ColorUtils.ToColor(HexTextBox.Text);
                }
                // an unparsable hex value falls back to the color selected in the list
                catch { return ItemsListBox.SelectedItem as Color?; }
            }
        }

        #region IConfirmable Members

        /// <summary>
        /// Accepts the dialog unconditionally. A hex value that cannot be parsed is not rejected
        /// here; SelectedColor resolves it later by falling back to the list.
        /// </summary>
        public bool Confirm()
        {
            return true;
        }

        #endregion

        /// <summary>
        /// Clearing the text is enough to make SelectedColor return null. The list selection is
        /// left unchanged, but it is only read when the text cannot be parsed, and empty text never
        /// reaches the parser.
        /// </summary>
        private void WhenDefaultButtonClick(object sender, RoutedEventArgs e)
        {
            HexTextBox.Text = String.Empty;
        }

        private void WhenItemsListBoxSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // SelectedItem can be null when the selection is cleared. The guard skips that case,
            // so the hex box keeps its last text instead of failing on the cast to Color.
            if (ItemsListBox.SelectedItem != null)
            {
                Color selectedColor = (Color)ItemsListBox.SelectedItem;
                // Overwrites anything the user typed. Whichever of the list or the hex box was
                // changed last sets the result.
                HexTextBox.Text = ColorUtils.ToHexString(selectedColor);
            }
        }
    }
}
