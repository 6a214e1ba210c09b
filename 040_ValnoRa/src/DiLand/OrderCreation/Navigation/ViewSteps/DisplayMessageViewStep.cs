/*
 * Shows a single localized message in a ConfirmationView, with no title and no navigation
 * controls.
 */
using System.Windows;
using static ValnoRa.Base.Lang;
using ValnoRa.DiLand.OrderCreation.Navigation.Views;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps
{
    internal class DisplayMessageViewStep : OrderViewStep
    {
        /// <summary>
        /// This field is protected so that derived steps can replace the text after the base
        /// constructor runs. WhatsAppInstructionsViewStep does this.
        /// </summary>
        protected string message;
        
        public DisplayMessageViewStep(string message)
        {
            this.Title = string.Empty;
            // Both the next button and going back are forced hidden, so leaving this step depends
            // on the view or on other navigation.
            this.ForceHideActivateNextViewButton = true;
            this.ForceHideGoingBack = true;
            // The argument is a resource key that is resolved once, here. Later language changes
            // do not update the stored text.
            this.message = LocManager.GetString(message);
        }

        protected override FrameworkElement GetOrderContent()
        {
            return new ConfirmationView(message);
        }
    }
}
