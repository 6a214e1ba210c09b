/*
 * Asks for a promotional code when at least one output profile in the order summary supports
 * codes, prefilled with the order's current code. Each entry first clears the stored code and the
 * Lannelix error message. A non-empty value is kept only if some used output profile accepts it,
 * and an empty value leads to a confirmation before moving on.
 */
using DevExpress.Xpo;
using ValnoRa.Base;
using ValnoRa.Base.WindowsApp.Navigation;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.DiLand.OrderCreation.Helpers;
using ValnoRa.DiLand.WindowsApp;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media.Imaging;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps
{
    sealed class InsertPromotionalCodeViewStep : InputValueViewStep
    {
        public InsertPromotionalCodeViewStep()
        {
            this.Title = "S_Views_InsertPromotionalCode_Title";
        }

        protected override bool Display()
        {
            OrderSummaryResult s = OrderSummaryHelper.GetOrderSummary(base.ViewNavigator.ViewState, false);
            return s.GetUsedOutputProfiles().Any(x => x.SupportsPromotionalCodes);
        }

        protected override string GetDefaultValue()
        {
            return base.ViewNavigator.ViewState.Order.PromotionalCode;
        }

        protected override string GetHeader()
        {
            return "S_Views_InsertPromotionalCode_Header";
        }

        protected override BitmapSource GetIcon()
        {
            return GetImageHelper.GetImage("Lanrenex", "coupon.png");
        }

        protected override bool OnInputValue(DependencyObject owner, string value)
        {
            OrderViewState state = base.ViewNavigator.ViewState;
            // Cleared before validating, so an invalid or empty entry leaves the order with no
            // code and no stale error.
            state.Order.PromotionalCode = string.Empty;
            state.Order.LannelixPromotionCodeErrorMessage = string.Empty;
            if (!string.IsNullOrEmpty(value))
            {
                IList<OutputProfile> usedOutputProfiles = OrderCreation.Helpers.OrderSummaryHelper.GetOrderSummary(state, false).GetUsedOutputProfiles();
                if (!usedOutputProfiles.Any(x => x.IsValidPromotionalCode(value)))
                {
                    ViewUtils.DisplayMessage(owner, "S_Views_InsertPromotionalCode_PromotionalCodeIsNotValid");
                    // Returning false after the message means the value is not accepted, and the
                    // order keeps the empty code set above.
                    return false;
                }
                state.Order.PromotionalCode = value;
                return true;
            }
            // Empty input also returns false; forward navigation happens only from the
            // confirmation callback if the user confirms.
            ViewUtils.ShowConfirmation(owner, "S_Views_InsertPromotionalCode_PromotionalCodeIsEmpty", () => base.ViewNavigator.ActivateNextView());
            return false;
        }
    }
}
