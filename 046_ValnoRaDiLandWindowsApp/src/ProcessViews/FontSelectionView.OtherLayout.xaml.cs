/*
 * Lets the user pick a font family, size, bold, italic and text alignment, and round-trips that
 * choice through the FontDescription string in Props format. The constructor fills the selectors,
 * Loaded copies the parsed description into the controls, and Confirm writes the controls back
 * into a new description.
 */
namespace ValnoRa.DiLand.WindowsApp.ProcessViews
{
	using System.Linq;
	using System.Windows;
	using System.Windows.Media;

	using ValnoRa.Base.ComponentModel;
	using ValnoRa.Base.Configuration;
	using ValnoRa.Base.WindowsApp;


	public partial class FontSelectionView : IConfirmable
	{
		public static readonly DependencyProperty FontDescriptionProperty = DependencyProperty.Register("FontDescription", typeof(string), typeof(FontSelectionView), new UIPropertyMetadata(""));

		public FontSelectionView()
		{
			InitializeComponent();

			foreach(FontFamily font in Fonts.SystemFontFamilies.OrderBy((FontFamily font) => font.Source))
			{
				FontFamilySelector.Items.Add(font.Source);
			}

			// Adds sizes 6 through 39 as strings, so they match the strings WhenLoaded assigns to
			// SelectedItem.
			for(int value = 6; value < 40; ++value)
			{
				FontSizeSelector.Items.Add(value.ToString());
			}

			// The controls are filled from FontDescription on Loaded rather than here, so a value
			// assigned after construction is picked up.
			Loaded += WhenLoaded;
		}


		public string FontDescription
		{
			get { return (string) GetValue(FontDescriptionProperty); }
			set { SetValue(FontDescriptionProperty, value); }
		}


		#region IConfirmable Members

		public bool Confirm()
		{
			var props = new Props();
			props.SetProperty("FontFamily", FontFamilySelector.SelectedItem.ToString());
			// Size items are strings, so the size is parsed back to int to match the
			// GetProperty<int> read in WhenLoaded.
			props.SetProperty("FontSize", int.Parse(FontSizeSelector.SelectedItem.ToString()));
			props.SetProperty("Bold", BoldToggle.IsChecked.GetValueOrDefault(false));
			props.SetProperty("Italic", ItalicToggle.IsChecked.GetValueOrDefault(false));
			// Alignment is stored as the selector index, and WhenLoaded restores it by index with
			// a default of 1.
			props.SetProperty("TextAlignment", TextAlignmentSelector.SelectedIndex);
			FontDescription = props.ToString();
			return true;
		}

		#endregion

		private void WhenLoaded(object sender, RoutedEventArgs e)
		{
			Props props = FontDescription != null ? Props.Parse(FontDescription) : new Props();
			FontFamilySelector.SelectedItem = props.GetProperty<string>("FontFamily", "Arial");
			FontSizeSelector.SelectedItem = props.GetProperty<int>("FontSize", 12).ToString();
			BoldToggle.IsChecked = props.GetProperty<bool>("Bold", false);
			ItalicToggle.IsChecked = props.GetProperty<bool>("Italic", false);
			TextAlignmentSelector.SelectedIndex = props.GetProperty<int>("TextAlignment", 1);
		}
	}
}
