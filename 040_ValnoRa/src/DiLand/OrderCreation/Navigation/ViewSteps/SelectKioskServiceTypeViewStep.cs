/*
 * Lets the customer pick a kiosk service type from the default presentation category in settings;
 * the step is shown only when KioskServiceType rows exist. A chosen type's additional price is
 * copied to the order. A null argument, accepted because SupportsNullArgument is true, leaves the
 * price unchanged and still advances.
 */
using System;

using ValnoRa.Base.WindowsApp;
using static ValnoRa.Base.Lang;
using ValnoRa.DiLand.OrderCreation.Controls;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.DiLand.WindowsApp;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps
{
    class SelectKioskServiceTypeViewStep : SelectOptionViewStep
    {
        public SelectKioskServiceTypeViewStep()
        {
            this.Title = "S_Views_SelectKioskServiceType_Title";
        }

        /// <summary>
        /// Allows an option with a null argument to reach SelectOption, which then skips the price
        /// assignment.
        /// </summary>
        protected override bool SupportsNullArgument
        {
            get { return true; }
        }

        public override void PassThrough()
        {
            base.PassThrough();
            // resetta prezzo aggiuntivo, nel caso vi sia un ordine da copia
            ViewNavigator.ViewState.Order.AdditionalPrice = 0M;
        }

        protected override void AddOptions(Action<Option> add)
        {
            var unitOfWork = ViewNavigator.ViewState.UnitOfWork;
            AddOptionsFromPresentationCategory(add, Settings.GetSettings(unitOfWork).DefaultKioskServiceTypePresentationCategory);
        }

        protected override bool Display()
        {
            return DomainHelper.ThereAreRows("KioskServiceType");
        }

        protected override void SelectOption(object argument)
        {
            if (argument != null)
            {
                // Any non-null argument must be a KioskServiceType, or the cast throws.
                ViewNavigator.ViewState.Order.AdditionalPrice = ((KioskServiceType)argument).AdditionalPrice;
            }
            ViewNavigator.ActivateNextView();
        }
    }
}
