/*
 * A reusable two-choice warning step. Subclasses supply the message and may override Display,
 * while this class fixes the title, hides the button bar and the common operations, and offers two
 * choices: Cancel returns to the previous view and Continue advances to the next.
 */
using ValnoRa.DiLand.OrderCreation.Navigation.Views;
using System.Collections.Generic;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps
{
    /// <summary>
    /// Shows a warning with options Continue and Cancel
    /// </summary>
    class AlviVikContinueOrCancelWarningViewStep : NextOperationViewStep
    {
        public AlviVikContinueOrCancelWarningViewStep()
        {
            Title = "S_Texts_Attention";
            DisplayButtonBar = false;
        }

        protected override bool ShowCommonOperations
        {
            get
            {
                return false;
            }
        }

        protected override IEnumerable<NextOperationItem> GetNextOperationItems()
        {
            yield return new NextOperationItem("S_Texts_Cancel", () => ViewNavigator.ActivatePreviousView());
            yield return new NextOperationItem("S_Texts_Continue", () => ViewNavigator.ActivateNextView());
        }
    }
}
