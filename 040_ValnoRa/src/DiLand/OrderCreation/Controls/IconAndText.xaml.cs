/*
 * Defines a lookless control that pairs an icon with a text; it has no behaviour and only exposes
 * dependency properties for its default template to bind. The static constructor points the
 * default style key at this type, so the template comes from theme resources rather than from
 * code. Each CLR property is a plain wrapper around GetValue and SetValue.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace ValnoRa.DiLand.OrderCreation.Controls
{
	public class IconAndText : Control
	{
		/// <summary>
		/// Starts as Collapsed, which unlike Hidden also gives up layout space, so the circle shows
		/// only when a caller sets it.
		/// </summary>
		public static readonly DependencyProperty CircleVisibilityProperty =
			DependencyProperty.Register(
										"CircleVisibility",
										propertyType: typeof(Visibility),
										ownerType: typeof(IconAndText),
										typeMetadata: new PropertyMetadata(Visibility.Collapsed)
								);

		/// <summary>
		/// Brushes.Transparent is a frozen, shared brush, which is what lets one default instance
		/// be used by every control.
		/// </summary>
		public static readonly DependencyProperty IconBackgroundProperty =
			DependencyProperty.Register(
										"IconBackground",
										 propertyType: typeof(Brush),
										 ownerType: typeof(IconAndText),
										 typeMetadata: new PropertyMetadata(Brushes.Transparent)
								);

		/// <summary>
		/// default(Thickness) is zero on all four sides, so the icon has no margin until one is
		/// set.
		/// </summary>
		public static readonly DependencyProperty IconMarginProperty =
			DependencyProperty.Register(
										"IconMargin",
										propertyType: typeof(Thickness),
										ownerType: typeof(IconAndText),
										typeMetadata: new PropertyMetadata(default(Thickness))
								);

		public static readonly DependencyProperty IconProperty =
			DependencyProperty.Register(
										"Icon",
										propertyType: typeof(ImageSource),
										ownerType: typeof(IconAndText),
										typeMetadata: new UIPropertyMetadata(null)
								);

		public static readonly DependencyProperty TextProperty =
			DependencyProperty.Register(
										"Text",
										propertyType: typeof(string),
										ownerType: typeof(IconAndText),
										typeMetadata: new UIPropertyMetadata("")
								);

		static IconAndText()
		{
			FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(IconAndText), new FrameworkPropertyMetadata(typeof(IconAndText)));
		}

		public Visibility CircleVisibility
		{
			get { return (Visibility)GetValue(CircleVisibilityProperty); }
			set { SetValue(CircleVisibilityProperty, value); }
		}

		public ImageSource Icon
		{
			get { return (ImageSource)GetValue(IconProperty); }
			set { SetValue(IconProperty, value); }
		}

		public Brush IconBackground
		{
			get { return (Brush)GetValue(IconBackgroundProperty); }
			set { SetValue(IconBackgroundProperty, value); }
		}

		public Thickness IconMargin
		{
			get { return (Thickness)GetValue(IconMarginProperty); }
			set { SetValue(IconMarginProperty, value); }
		}

		public string Text
		{
			get { return (string)GetValue(TextProperty); }
			set { SetValue(TextProperty, value); }
		}
	}
}
