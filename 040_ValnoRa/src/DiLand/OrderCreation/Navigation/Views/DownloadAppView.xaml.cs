/*
 * A view for downloading an external app; it holds the Wi-Fi transfer details given at
 * construction and draws its look from the default style registered for its type.
 */
using System.Windows;

namespace ValnoRa.DiLand.OrderCreation.Navigation.Views
{
	public class DownloadAppView : OrderViewBase
	{
		static DownloadAppView()
		{
			DefaultStyleKeyProperty.OverrideMetadata(typeof(DownloadAppView), new FrameworkPropertyMetadata(typeof(DownloadAppView)));
		}

		public DownloadAppView(ExternalAppWifiTransferViewDetails details)
			: base(null)
		{
			this.Details = details;
		}

		public ExternalAppWifiTransferViewDetails Details { get; set; }
	}
}
