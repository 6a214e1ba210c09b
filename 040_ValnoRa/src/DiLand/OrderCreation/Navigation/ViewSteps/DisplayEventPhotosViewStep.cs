/*
 * Shows the event photos view in idle mode without a button bar. It uses the view state's
 * slideshow monitor id and its display rows, columns, interval and slideshow code.
 */
using ValnoRa.DiLand.OrderCreation.Navigation.Views;
using ValnoRa.DiLand.WindowsApp;
using System.Windows;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps
{
  internal class DisplayEventPhotosViewStep : OrderViewStep
  {
    public DisplayEventPhotosViewStep()
    {
      DisplayButtonBar = false;
    }

    protected override FrameworkElement GetOrderContent()
    {
      var disp = ViewNavigator.ViewState.Display;

      return new EventPhotosView(EventPhotosViewMode.Idle, ViewNavigator.ViewState.SlideshowMonitorId, disp.Rows, disp.Columns, disp.Interval, disp.SlideshowCode);
    }
  }
}
