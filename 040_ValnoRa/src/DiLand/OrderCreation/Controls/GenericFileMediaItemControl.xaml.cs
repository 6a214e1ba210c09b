/*
 * A control with no logic of its own; its look comes from the default style keyed to its type.
 */
using System.Windows;
using System.Windows.Controls;

namespace ValnoRa.DiLand.OrderCreation.Controls
{
	public class GenericFileMediaItemControl : Control
	{
		static GenericFileMediaItemControl()
		{
			DefaultStyleKeyProperty.OverrideMetadata(typeof(GenericFileMediaItemControl), new FrameworkPropertyMetadata(typeof(GenericFileMediaItemControl)));
		}
	}
}
