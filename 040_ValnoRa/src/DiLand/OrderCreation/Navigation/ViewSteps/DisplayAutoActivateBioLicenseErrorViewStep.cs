/*
 * Shows the error text held in the view state's AutoActivateBioLicenseError as this step's
 * message, and only when that text has content. It offers one Continue choice, which hands control
 * back to the navigator to move to the next view. Common operations are turned off for this step.
 */
using System.Collections.Generic;
using ValnoRa.Base.Utils;
using ValnoRa.DiLand.OrderCreation.Navigation.Views;
using Action = System.Action;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps
{
	/// <summary>
	/// Step where we DisplayAutoActivateBioLicenseError
	/// </summary>
	internal class DisplayAutoActivateBioLicenseErrorViewStep : NextOperationViewStep
	{
		#region Constructor
		public DisplayAutoActivateBioLicenseErrorViewStep()
		{
			Title = "S_Views_VerifyApplicationActivation_Title";
			DisplayButtonBar = true;
			ForceHideActivateNextViewButton = true;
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

			return ValnoRa.Base.StringUtils.HasContent(state.AutoActivateBioLicenseError);
		}

		#region GetMessage
		protected override string GetMessage()
		{
			var state = this.ViewNavigator.ViewState;

			// The message is whatever text the view state holds, not a fixed key as in the Display
			// check's sibling steps.
			return state.AutoActivateBioLicenseError;
		}
		#endregion

		#region GetNextOperationItems
		protected override IEnumerable<NextOperationItem> GetNextOperationItems()
		{
			yield return new NextOperationItem("S_Texts_Continue", this.Continue);
		}

		#region Continue
		/// <summary>
		/// Leaves the stored error untouched.
		/// </summary>
		private void Continue()
		{
			this.ViewNavigator.ActivateNextView();
		}
		#endregion
		#endregion
	}
}
