namespace ValnoRa.DiLand.OrderCreation.Controls
{
	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Media;

	/// <summary>
	/// The frame a dialog's content is shown in.
	/// </summary>
	public static class DialogControl
	{
		/// <summary>
		/// Lets the dialog that holds the content fill the screen instead of fitting the content.
		/// </summary>
		public static void ExpandToMax(FrameworkElement content)
		{
			for (DependencyObject element = content; element != null; element = VisualTreeHelper.GetParent(element) ?? LogicalTreeHelper.GetParent(element))
			{
				var frame = element as Border;
				if (frame != null && frame.HorizontalAlignment == HorizontalAlignment.Center)
				{
					frame.HorizontalAlignment = HorizontalAlignment.Stretch;
					frame.VerticalAlignment = VerticalAlignment.Stretch;
					return;
				}
			}
		}
	}
}
