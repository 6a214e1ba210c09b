/*
 * Asks for the email address to send passport photos to when the order is flagged for it,
 * prefilled with the address already stored on the order.
 */
using ValnoRa.Base.Utils;
using ValnoRa.DiLand.Library.Domain;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps
{
    internal class TypeEmailForSendPassportPhotosViewStep : InputValueViewStep
    {
        public TypeEmailForSendPassportPhotosViewStep()
        {
            Title = "S_Texts_TypeYourEmail";
        }

        protected override bool Display()
        {
            var state = ViewNavigator.ViewState;
            if (state.IsSavingForLater)
            {
                return false;
            }
            var order = ViewNavigator.ViewState.Order;
            if (order == null)
            {
                return false;
            }
            return order.SendPassportPhotosViaEmail;
        }

        protected override string GetDefaultValue()
        {
            return ViewNavigator.ViewState.Order.EndUserEmail;
        }

        protected override string GetHeader()
        {
            return "e-mail";
        }

        protected override bool OnInputValue(System.Windows.DependencyObject owner, string value)
        {
            var viewState = ViewNavigator.ViewState;

            // The value is saved and committed before validation, so an empty or invalid entry is
            // still stored on the order.
            viewState.Order.EndUserEmail = value;
            viewState.UnitOfWork.CommitChanges();

            // Empty input returns false with no message. A non-empty invalid address shows an
            // error and returns false. Only a valid address returns true.
            if (!string.IsNullOrEmpty(value))
            {
                if (!CommonUtils.IsValidEmail(value))
                {
                    ViewUtils.DisplayMessage(owner, "S_Views_EndUserInformation_EndUserEmailIsInvalid");
                    return false;
                }

                return true;
            }

            return false;
        }
    }
}
