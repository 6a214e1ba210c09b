using System.Collections.Generic;
using System.Windows;
using ValnoRa.Base.Utils;
using ValnoRa.DiLand.OrderCreation.Navigation.Views;
using Action = System.Action;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps
{
	/// <summary>
	/// Ask the user if the license for biometric device can be activated if the hardware key is plugged
	/// </summary>
	internal class AskForAutoActivateBioLicenseBecauseHardwareKeyViewStep: NextOperationViewStep
	{
		#region Constructor
		public AskForAutoActivateBioLicenseBecauseHardwareKeyViewStep()
		{
			Title = "S_Views_VerifyApplicationActivation_Title";
			this.DisplayButtonBar = true;
			// The generic next button is hidden so that only Yes or No can advance the flow.
			this.ForceHideActivateNextViewButton = true;
		}
		#endregion

		protected override bool ShowCommonOperations
		{
			get
			{
				return false;
			}
		}

		protected override bool Display()
		{
			var state = this.ViewNavigator.ViewState;

			// Uses the same check as AutoActivateBioLicenseViewStep, so this question appears only
			// when that step would auto-activate.
			return AutoActivateBioLicenseViewStep.ShouldAutoActivateBioLicenseBecauseHardwareKey(state);
		}

		#region GetMessage
		protected override string GetMessage()
		{
			return "S_Views_AskForAutoActivateBioLicenseBecauseHardwareKey_Message";
		}
		#endregion

		#region GetNextOperationItems
		protected override IEnumerable<NextOperationItem> GetNextOperationItems()
		{
			yield return new NextOperationItem("S_Texts_Yes", () => this.Continue(true));
			yield return new NextOperationItem("S_Texts_No", () => this.Continue(false));
		}

		#region Continue
		private void Continue(bool activate)
		{
			// If there is no access to the internet and the user select "YES" we notify him and show the message again
			if (activate && !NetUtils.CheckForInternetConnection())
			{
				// Returning without storing the choice or navigating leaves this step open, so the
				// question is asked again after the message closes. Choosing No never needs a
				// connection.
				ViewUtils.ShowMessage(this.View, "S_Messages_CheckForInternetConnection", MessageBoxButton.OK, obj =>
				{
					/*no need to anything - just show again this step*/
				});
				return;
			}

			//Store the user's selection
			this.ViewNavigator.ViewState.AutoActivateBioLicenseBecauseHardwareKey = activate;

			// The choice is stored before moving on so that later steps can read it from the
			// shared view state.
			this.ViewNavigator.ActivateNextView();
		}
		#endregion
		#endregion
	}
}
