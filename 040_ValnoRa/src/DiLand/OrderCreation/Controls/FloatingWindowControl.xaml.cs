/*
 * Hosts a titled piece of content inside a floating window and closes that window through the
 * navigation helpers when its close button is clicked. The title and content are dependency
 * properties, so the XAML can bind to them. They are filled in by the two-argument constructor,
 * and their CLR setters are private.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using ValnoRa.DiLand.OrderCreation.Navigation;

namespace ValnoRa.DiLand.OrderCreation.Controls
{
	/// <summary>
	/// Interaction logic for FloatingWindowControl.xaml
	/// </summary>
	public partial class FloatingWindowControl : UserControl
	{
		public static readonly DependencyProperty ViewContentProperty =
			DependencyProperty.Register(
				"ViewContent",
				typeof(object),
				typeof(FloatingWindowControl),
				new UIPropertyMetadata(null));

		 public static readonly DependencyProperty ViewTitleProperty =
			DependencyProperty.Register(
				"ViewTitle",
				typeof(String),
				typeof(FloatingWindowControl),
				new UIPropertyMetadata(string.Empty));

		public FloatingWindowControl()
		{
			InitializeComponent();
		}

		public FloatingWindowControl(String title, UIElement content)
			: this()
		{
			ViewTitle = title;
			ViewContent = content;
			// The handler is attached here, after this() has run InitializeComponent, because
			// CloseButton is only assigned once the XAML has loaded.
			CloseButton.Click += WhenCancelButtonClick;
		}

		public object ViewContent
		{
			get
			{
                return GetValue(ViewContentProperty);
			}
			private set
			{
				SetValue(ViewContentProperty, value);
			}
		}

        public string ViewTitle
		{
			get
			{
				return (string)GetValue(ViewTitleProperty);
			}
			private set
			{
				SetValue(ViewTitleProperty, value);
			}
		}

        private void WhenCancelButtonClick(object sender, RoutedEventArgs e)
        {
            ViewUtils.CloseFloatingWindow(this);
        }
	}
}
