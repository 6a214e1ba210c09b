/*
 * Shows WhatsApp instructions, with the configured phone number inserted into the message when
 * there is one.
 */
using ValnoRa.Base;
using static ValnoRa.Base.Lang;
using ValnoRa.DiLand.WindowsApp;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps
{
    internal class WhatsAppInstructionsViewStep : DisplayMessageViewStep
    {
        public WhatsAppInstructionsViewStep()
            : base(LocManager.GetString("S_Views_WhatsAppInstructions_Message", DiLandApp.Core.Settings.WhatsAppPhoneNumber))
        {
            Title = "S_Texts_Instructions";

            // With no number, the message already stored by the base constructor is replaced with
            // a variant that does not mention one.
            if (DiLandApp.Core.Settings.WhatsAppPhoneNumber.IsNullOrEmpty())
            {
                message = LocManager.GetString("S_Views_WhatsAppInstructionsWithoutNumber_Message");
            }
        }
    }
}
