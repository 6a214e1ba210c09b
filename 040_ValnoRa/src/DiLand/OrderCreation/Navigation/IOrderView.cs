/*
 * Declares order view operations to show or hide a wait state, start or stop a timeout, refresh
 * the price, and set a status image with text.
 */
using System.Windows.Media.Imaging;

namespace ValnoRa.DiLand.OrderCreation.Navigation
{
	public interface IOrderView
	{
		void DisplayWait();
		void HideWait();
		void StartTimeout();
		void StopTimeout();
		void UpdatePrice();
		void UpdateStatus(BitmapSource image, string text);
	}
}
