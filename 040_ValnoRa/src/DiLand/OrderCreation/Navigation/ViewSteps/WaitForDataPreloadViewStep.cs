using ValnoRa.DiLand.Library.Domain;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps
{
    /// <summary>
    /// Loads the domain data the order screens read (products, categories) into the view state's
    /// unit of work before the first operation is offered.
    /// </summary>
    internal class WaitForDataPreloadViewStep : ExecuteRelayJobViewStep
    {
        public WaitForDataPreloadViewStep()
        {
            DisplayHeaderBar = false;
            DisplayButtonBar = false;
        }

        protected override void OnExecute()
        {
            DomainHelper.PreloadData(ViewNavigator.ViewState.UnitOfWork);
        }
    }
}
