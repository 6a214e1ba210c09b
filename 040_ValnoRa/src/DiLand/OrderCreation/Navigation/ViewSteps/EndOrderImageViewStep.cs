/*
 * Shows the end-of-order image view when both the feature and its setting are enabled, with no way
 * back. The cancel button is forced hidden, and both the previous-view button and going back are
 * turned off.
 */
using ValnoRa.DiLand.OrderCreation.Navigation.Views;
using ValnoRa.DiLand.WindowsApp;
using System;
using System.Windows;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps
{
    class EndOrderImageViewStep : OrderViewStep
    {
        public EndOrderImageViewStep()
        {
            ForceHideCancelOrderButton = true;
        }

        public override Boolean DisplayActivatePreviousViewButton
        {
            get { return false; }
        }

        public override Boolean DisplayGoingBack()
        {
            return false;
        }

        protected override Boolean Display()
        {
            return DiLandApp.Core.Features.EndOrderImage && DiLandApp.Core.Settings.EndOrderImageEnabled;
        }

        protected override FrameworkElement GetOrderContent()
        {
            return new EndOrderImageView();
        }
    }
}
