using System.Windows;
using ValnoRa.DiLand.OrderCreation.Navigation.Views;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps
{
    /// <summary>
    /// The kiosk's idle screen: it has no timeout and no buttons, and a touch anywhere moves on to
    /// the order. Going back never lands here.
    /// </summary>
    public class IdleViewStep : FullControlViewStep
    {
        public IdleViewStep()
        {
            this.DisplayHeaderBar = false;
            this.SupportsTimeout = false;
            this.ForceHideGoingBack = true;
        }

        protected override FrameworkElement GetOrderContent()
        {
            var view = new IdleView2();
            view.PreviewMouseDown += (sender, e) => this.ViewNavigator.ActivateNextView();
            view.PreviewTouchDown += (sender, e) => this.ViewNavigator.ActivateNextView();
            return view;
        }
    }
}
