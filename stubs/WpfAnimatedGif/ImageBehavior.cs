// Stand-in for WpfAnimatedGif's ImageBehavior, written from the kiosk's callers: the animated
// source is set as the Image's plain source, so a GIF shows its first frame without playing.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace WpfAnimatedGif
{
	public static class ImageBehavior
	{
		public static readonly DependencyProperty AnimatedSourceProperty =
			DependencyProperty.RegisterAttached("AnimatedSource", typeof(ImageSource), typeof(ImageBehavior),
				new PropertyMetadata(null, (d, e) => ((Image)d).Source = (ImageSource)e.NewValue));

		public static ImageSource GetAnimatedSource(Image obj)
		{
			return (ImageSource)obj.GetValue(AnimatedSourceProperty);
		}

		public static void SetAnimatedSource(Image obj, ImageSource value)
		{
			obj.SetValue(AnimatedSourceProperty, value);
		}
	}
}
