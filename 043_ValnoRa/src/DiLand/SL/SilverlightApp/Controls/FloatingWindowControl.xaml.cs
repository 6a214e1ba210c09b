/*
 * Shows content in a titled floating window whose close button calls
 * ViewUtils.CloseFloatingWindow, with no confirm logic or callbacks.
 */
using System.Windows;
using System.Windows.Controls;
using ValnoRa.DiLand.SL.SilverlightApp.Navigation;

namespace ValnoRa.DiLand.SL.SilverlightApp.Controls
{
	public partial class FloatingWindowControl : UserControl
	{
		#region Constructor

		public FloatingWindowControl()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Setting DataContext to the control itself lets the XAML bindings to ViewTitle and
		/// ViewContent resolve. The parameterless constructor leaves the close button unwired.
		/// </summary>
		public FloatingWindowControl( string title, UIElement content )
			: this()
		{
			DataContext = this;
			this.ViewTitle = title;
			this.ViewContent = content;

			this.CloseButton.Click += this.WhenCancelButtonClick;
		}

		#endregion

		#region View Member - Content

		/// <summary>
		/// Unlike the dialog, there is no change callback, because there are no buttons whose
		/// visibility depends on the content.
		/// </summary>
		public static readonly DependencyProperty ViewContentProperty =
			DependencyProperty.Register( "ViewContent", typeof ( object ), typeof ( FloatingWindowControl ), new PropertyMetadata( null ) );

		public object ViewContent
		{
			get
			{
				return GetValue( ViewContentProperty );
			}
			private set
			{
				SetValue( ViewContentProperty, value );
			}
		}

		#endregion

		#region View Member - Title

		public static readonly DependencyProperty ViewTitleProperty =
			DependencyProperty.Register( "ViewTitle",
				typeof ( string ), typeof ( FloatingWindowControl ), new PropertyMetadata( string.Empty ) );

		public string ViewTitle
		{
			get
			{
				return ( string )GetValue( ViewTitleProperty );
			}
			private set
			{
				SetValue( ViewTitleProperty, value );
			}
		}

		#endregion
		
		private void WhenCancelButtonClick( object sender, RoutedEventArgs e )
		{
			ViewUtils.CloseFloatingWindow( this );
		}
	}
}
