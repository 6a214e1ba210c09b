/*
 * First-run introduction step that shows a message and a single Continue button, which moves to
 * the next view.
 */
using System.Collections.Generic;
using ValnoRa.DiLand.OrderCreation.Navigation.Views;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps
{
    internal class IntroductionToDiLandKioskFirstExecutionViewStep : NextOperationViewStep
    {
        public IntroductionToDiLandKioskFirstExecutionViewStep()
        {
            Title = "S_Views_IntroductionToDiLandKioskFirstExecution_Title";
        }

        /// <summary>
        /// The common operations are hidden, so Continue is the only way forward from this step.
        /// </summary>
        protected override bool ShowCommonOperations
        {
            get { return false; }
        }

        protected override string GetMessage()
        {
            return "S_Views_IntroductionToDiLandKioskFirstExecution_Message";
        }

        protected override IEnumerable<NextOperationItem> GetNextOperationItems()
        {
            yield return new NextOperationItem("S_Texts_Continue", () => ViewNavigator.ActivateNextView());
        }
    }
}
