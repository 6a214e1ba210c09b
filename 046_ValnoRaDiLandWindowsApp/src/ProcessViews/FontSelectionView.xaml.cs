/*
 * Lets the user choose font family, size, bold, italic and text alignment, and stores the choice
 * as a serialized Props string in the FontDescription dependency property. On Loaded, the
 * description is parsed into the controls, with defaults for missing keys. Confirm reads the
 * controls back and writes a new description.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using ValnoRa.Base.ComponentModel;
using ValnoRa.Base.Configuration;

namespace ValnoRa.DiLand.WindowsApp.ProcessViews
{
	/// <summary>
	/// Interaction logic for FontSelectionView.xaml
	/// </summary>
	public partial class FontSelectionView : UserControl, IConfirmable
	{
		/// <summary>
		/// The default is an empty string, so the null check in WhenLoaded only catches a value
		/// explicitly set to null.
		/// </summary>
		public static readonly DependencyProperty FontDescriptionProperty = DependencyProperty.Register(
			// ReSharper disable RedundantNameQualifier
			"FontDescription", typeof(string), typeof(FontSelectionView), new UIPropertyMetadata(""));
		// ReSharper restore RedundantNameQualifier

		public FontSelectionView()
		{
			InitializeComponent();

			foreach (var font in Fonts.SystemFontFamilies.OrderBy(font => font.Source))
			{
				this.FontFamilySelector.Items.Add(font.Source);
			}

			// Sizes 6 through 39 are added as strings; selection matches these strings.
			for (int i = 6; i < 40; i++)
			{
				this.FontSizeSelector.Items.Add(i.ToString());
			}

			// The controls are filled when the control loads, not in the constructor, so they show
			// whatever FontDescription holds at that time.
			this.Loaded += this.WhenLoaded;
		}

		public string FontDescription
		{
			get { return (string)this.GetValue(FontDescriptionProperty); }
			set { this.SetValue(FontDescriptionProperty, value); }
		}


		#region IConfirmable Membri di

		public bool Confirm()
		{
			var props = new Props();
			// Both selectors need a selection here. A saved family or size that is not among the
			// items leaves SelectedItem null.
			props.SetProperty("FontFamily", this.FontFamilySelector.SelectedItem.ToString());
			props.SetProperty("FontSize", int.Parse(this.FontSizeSelector.SelectedItem.ToString()));
			props.SetProperty("Bold", this.BoldToggle.IsChecked == true);
			props.SetProperty("Italic", this.ItalicToggle.IsChecked == true);
			// Alignment is stored as the selector's index, not as an alignment value.
			props.SetProperty("TextAlignment", this.TextAlignmentSelector.SelectedIndex);
			this.FontDescription = props.ToString();
			return true;
		}

		#endregion

		private void WhenLoaded(object sender, RoutedEventArgs e)
		{
			var fontDescription = this.FontDescription != null ? Props.Parse(FontDescription) : new Props();
			this.FontFamilySelector.SelectedItem = fontDescription.GetProperty("FontFamily", "Arial");
			// The stored size is an int, so it is turned into a string to match the items.
			this.FontSizeSelector.SelectedItem = fontDescription.GetProperty("FontSize", 12).ToString();
			this.BoldToggle.IsChecked = fontDescription.GetProperty("Bold", false);
			this.ItalicToggle.IsChecked = fontDescription.GetProperty("Italic", false);
			this.TextAlignmentSelector.SelectedIndex = fontDescription.GetProperty("TextAlignment", 1);
		}
	}
}
