/*
 * Removes a WPF element from its parent panel in two animated stages. First the element shrinks
 * toward its centre to 0.7 scale while its opacity fades to zero over 200 ms. Then its height
 * collapses to zero over 100 ms, and only after that is it taken out of the panel at background
 * dispatcher priority.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;

namespace ValnoRa.DiLand.OrderCreation.Helpers
{
	public static class AnimationHelper
	{
		public static double MinScaleValueDuringRemove = 0.7;
		public static TimeSpan ScalingDurationDuringRemove = TimeSpan.FromMilliseconds(200);
		public static TimeSpan SizeReductionDurationDuringRemove = TimeSpan.FromMilliseconds(100);

		public static void RemoveChild(FrameworkElement element)
		{
			ScaleTransform transform = new ScaleTransform();
			// A centred origin makes the shrink pull in toward the middle instead of the top-left
			// corner.
			element.RenderTransformOrigin = new Point(0.5, 0.5);
			element.RenderTransform = transform;

			DoubleAnimation scaleXAnimation = new DoubleAnimation(MinScaleValueDuringRemove, new Duration(ScalingDurationDuringRemove));
			DoubleAnimation scaleYAnimation = new DoubleAnimation(MinScaleValueDuringRemove, new Duration(ScalingDurationDuringRemove));

			var doubleAnimation = new DoubleAnimation(0, new Duration(ScalingDurationDuringRemove));
			// The height collapse starts only once the opacity fade finishes, so the two stages
			// run one after the other.
			doubleAnimation.Completed += delegate
			{
				var opacityAnimation = new DoubleAnimation(0, new Duration(SizeReductionDurationDuringRemove));
				opacityAnimation.Completed += delegate
				{
					element.Dispatcher.BeginInvoke(new Action(() => RemoveChildFromParentPanel(element)), DispatcherPriority.Background);
				};

				element.Height = element.ActualHeight; // avoids animation-jump
				element.BeginAnimation(FrameworkElement.HeightProperty, opacityAnimation);
			};

			transform.BeginAnimation(ScaleTransform.ScaleXProperty, scaleXAnimation);
			transform.BeginAnimation(ScaleTransform.ScaleYProperty, scaleYAnimation);
			element.BeginAnimation(UIElement.OpacityProperty, doubleAnimation);
		}

		static void RemoveChildFromParentPanel(FrameworkElement element)
		{
			var panel = element.Parent as Panel;
			// An element whose parent is not a Panel, or that is already detached, stays where it
			// is.
			if (panel != null)
			{
				panel.Children.Remove(element);
			}
		}
	}
}
