/*
 * Shows ReleaseSolnovexOrderUsingBarcodeAndPasswordView as order content with an empty title; it
 * does not override Display, so whether it shows is left to the base class.
 */
using ValnoRa.Base;
using ValnoRa.DiLand.OrderCreation.Navigation.Views;
using System.Windows;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps
{
    sealed class ReleaseSolnovexOrderUsingBarcodeAndPasswordViewStep : OrderViewStep
    {
        public ReleaseSolnovexOrderUsingBarcodeAndPasswordViewStep()
        {
            this.Title = string.Empty;
        }

        protected override FrameworkElement GetOrderContent()
        {
            return new ReleaseSolnovexOrderUsingBarcodeAndPasswordView();
        }
    }
}
