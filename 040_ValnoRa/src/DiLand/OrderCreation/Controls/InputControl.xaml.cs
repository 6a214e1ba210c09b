/*
 * A single text entry used as dialog content. It works either as a plain text box or as a masked
 * password box. The mode is fixed at construction: one box is shown, the other is collapsed, and
 * TypedText and focus use only the visible box. Confirm always accepts.
 */
using System.Windows;
using System.Windows.Controls;
using ValnoRa.Base.ComponentModel;
using ValnoRa.DiLand.OrderCreation.Navigation.Views;
using ValnoRa.DiLand.WindowsApp;

namespace ValnoRa.DiLand.OrderCreation.Controls
{
	/// <summary>
	/// Interaction logic for InputControl.xaml
	/// </summary>
	public partial class InputControl : UserControl, IConfirmable, IFocusable
	{
		public InputControl() : this(string.Empty)
		{ }

		public InputControl(string defaultValue, bool password = false)
		{
			InitializeWithDefaultValue(defaultValue, password);
		}
		
		public string TypedText
		{
			get
			{
				if(password)
					return this.PasswordTextBox.Password;

				return ValueTextBox.Text;
			}
		}

		public bool Confirm()
		{
			return true;
		}

		public void OnFocused()
		{
			if(password)
				PasswordTextBox.Focus();
			else
				ValueTextBox.Focus();
		}

		private void InitializeWithDefaultValue(string defaultValue, bool password)
		{
			// InitializeComponent must run first, because the text boxes it creates are used just
			// below.
			InitializeComponent();

			this.password = password;

			if(password)
			{
				PasswordTextBox.Password = defaultValue;
				// Selects the default value so the first keystroke replaces it instead of
				// appending.
				PasswordTextBox.SelectAll();
				this.ValueTextBox.Visibility = System.Windows.Visibility.Collapsed;
			}
			else
			{
				ValueTextBox.Text = defaultValue;
				ValueTextBox.SelectAll();
				this.PasswordTextBox.Visibility = System.Windows.Visibility.Collapsed;
			}

			Loaded += WhenLoaded;
		}

		/// <summary>
		/// Focus is set on Loaded, once the control is in the visual tree, rather than in the
		/// constructor.
		/// </summary>
		private void WhenLoaded(object sender, RoutedEventArgs e)
		{
			OnFocused();
		}

		/// <summary>
		/// Set once during construction; it chooses which box TypedText reads and which box
		/// OnFocused focuses.
		/// </summary>
		bool password;
	}
}
