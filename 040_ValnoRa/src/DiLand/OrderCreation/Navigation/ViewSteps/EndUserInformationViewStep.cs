/*
 * Shows the end-user information page when the order needs it, choosing among a full form from
 * output channel fields, a normal form, or an email-only form. Display and GetOrderContent both
 * rely on the same type decision.
 */
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.DiLand.OrderCreation.Navigation.Views;
using ValnoRa.DiLand.WindowsApp;
using System.Linq;
using System.Windows;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps
{
	internal class EndUserInformationViewStep : OrderViewStep
    {
        /// <summary>
        /// displayAlways makes the normal form appear even when a name is already set; mandatory is
        /// passed to the normal view.
        /// </summary>
        readonly bool displayAlways;
        readonly bool mandatory;

        public EndUserInformationViewStep(bool displayAlways, bool mandatory)
        {
            this.displayAlways = displayAlways;
            this.mandatory = mandatory;

			Title = "S_Views_EndUserInformation_Title";
        }

        bool SupportsEmailMarketingInThisOrder
		{
			get 
			{
				var order = ViewNavigator.ViewState.Order;
				if (order != null)
					return order.GetUsedOutputProfiles().Any(x => x.SupportsEmailMarketing);
				return false;
			}
		}

		enum EndUserInformationType { None, Normal, Full, Email }

        protected override bool Display()
		{
			var viewState = ViewNavigator.ViewState;

			// On AlviVik systems the step is skipped while the order is being saved for later.
			if (DiLandApp.Core.SystemSettings.IsAlviVik && viewState.IsSavingForLater) return false;

			return GetEndUserInformationType() != EndUserInformationType.None;
		}

		/// <summary>
		/// Precedence: forced hide gives None, order fields give Full, required info with
		/// displayAlways or an empty end-user name gives Normal, email marketing support gives
		/// Email, else None. For example, required info with a name already set and email marketing
		/// gives Email.
		/// </summary>
		EndUserInformationType GetEndUserInformationType()
		{
			if (DiLandApp.Core.SystemSettings.ForceHideEndUserInformation)
				return EndUserInformationType.None;

			if (GetOrderFields() != null)
				return EndUserInformationType.Full;
			if (DiLandApp.Core.Settings.EndUserInformationsRequired)
			{
				if (this.displayAlways)
				    return EndUserInformationType.Normal;
                if (string.IsNullOrEmpty(ViewNavigator.ViewState.Order?.EndUserName))
                    return EndUserInformationType.Normal;

			}
			if (DomainHelper.SupportsEmailMarketing())
				return EndUserInformationType.Email;

			return EndUserInformationType.None;
		}

		private string GetOrderFields()
		{
			var order = ViewNavigator.ViewState.Order;
			if (order != null)
				return order.GetUsedOutputProfileChannels().Select(x => x.GetOrderFields()).Where(x => x != null).FirstOrDefault();
			return null;
		}

		protected override FrameworkElement GetOrderContent()
		{
			var type = GetEndUserInformationType();
			if (type == EndUserInformationType.Full)
			{
				var orderFields = GetOrderFields();
				if (orderFields != null)
					return new FullEndUserInformationView(orderFields);
			}
			else if (type == EndUserInformationType.Email)
				return new EndUserEmailInformationView();

            // Used for the Normal type and as a fallback if the Full type finds no fields.
            return new EndUserInformationView(this.mandatory);
        }

    }
}
