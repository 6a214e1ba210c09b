/*
 * Asks for the receipt address when the user chose email, prefilled with the address already on
 * the order. OnInputValue saves the typed value to the order and commits it, then accepts the
 * value only if it is a valid email address.
 */
using ValnoRa.Base.Utils;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.DiLand.OrderCreation.Navigation.Views;
using System;
using System.Windows;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps
{
    /// <summary>
    /// Asks to type the email where to send the receipt
    /// </summary>
    class TypeEmailForSendSendReceiptByEmailViewStep : InputValueViewStep
    {
        #region ctor

        public TypeEmailForSendSendReceiptByEmailViewStep()
        {
            Title = "S_Views_SendReceiptByEmail_TypeYourEmail";
        }

        #endregion

        #region protected override bool Display()

        protected override bool Display()
        {
            return ViewNavigator.ViewState.SendReceiptByEmail;
        }

        #endregion //protected override bool Display()

        #region protected override string GetDefaultValue()

        /// <summary>
        /// Prefills the field with the stored address, which can be one saved on an earlier pass
        /// through this step.
        /// </summary>
        protected override string GetDefaultValue()
        {
            return ViewNavigator.ViewState.Order.SendReceiptByEmailAddress;
        }

        #endregion //protected override string GetDefaultValue()

        #region protected override string GetHeader()

        protected override string GetHeader()
        {
            return "e-mail";
        }

        #endregion //protected override string GetHeader()

        #region protected override bool OnInputValue(DependencyObject owner, string value)

        protected override bool OnInputValue(DependencyObject owner, string value)
        {
            var viewState = ViewNavigator.ViewState;
            // Saved and committed before validation, so an empty or invalid value is stored as
            // well.
            viewState.Order.SendReceiptByEmailAddress = value;
            viewState.Order.UnitOfWork.CommitChanges();

            // Empty or null input returns false with no message. A non-empty value returns true
            // only when CommonUtils.IsValidEmail accepts it; otherwise the invalid-address message
            // is shown first.
            if (!String.IsNullOrEmpty(value))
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

        #endregion //protected override bool OnInputValue(DependencyObject owner, string value)
    }
}
