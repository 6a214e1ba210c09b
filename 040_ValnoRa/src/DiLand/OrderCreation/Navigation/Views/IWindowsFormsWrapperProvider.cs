/*
 * Declares setting one WPF visibility value for the hosted Windows Forms controls.
 */
using System.Windows;

namespace ValnoRa.DiLand.OrderCreation.Navigation.Views
{
	public interface IWindowsFormsWrapperProvider
	{
		void ChangeWindowsFormsControlsVisibility(Visibility visibility);
	}
}
