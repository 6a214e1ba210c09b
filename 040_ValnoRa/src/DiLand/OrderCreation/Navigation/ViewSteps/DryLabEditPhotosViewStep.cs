/*
 * Shows the edit photos view without a button bar. The PJP setting picks the PJP controller,
 * otherwise the dry lab controller is used. True is passed as the second argument in both cases.
 */
using ValnoRa.DiLand.OrderCreation.Navigation.Views;
using ValnoRa.DiLand.WindowsApp;
using System.Windows;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps
{
  internal class DryLabEditPhotosViewStep : OrderViewStep
  {
    public DryLabEditPhotosViewStep()
    {
      DisplayButtonBar = false;
    }

    protected override FrameworkElement GetOrderContent()
    {
      if (DiLandApp.Core.Settings.PJP)
        return new ValnoRa.DiLand.OrderCreation.Navigation.Views.EditPhotosView(new PJPEditPhotosViewController(), true);
      else
        return new ValnoRa.DiLand.OrderCreation.Navigation.Views.EditPhotosView(new DryLabEditPhotosViewController(), true);
    }
  }
}
