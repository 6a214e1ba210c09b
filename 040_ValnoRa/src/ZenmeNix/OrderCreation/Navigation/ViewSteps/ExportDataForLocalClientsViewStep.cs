using ValnoRa.ZenmeNix.Library.Domain;
using ValnoRa.ZenmeNix.Library.Jobs;
using ValnoRa.ZenmeNix.WindowsApp;

namespace ValnoRa.ZenmeNix.OrderCreation.Navigation.ViewSteps
{
    /// <summary>
    /// Queues an export for local clients when either the view state or the output profile asks for
    /// one.
    /// </summary>
    internal class ExportDataForLocalClientsViewStep : ExecuteRelayJobViewStep
    {
        protected override bool Display()
        {
            var orderViewState = ViewNavigator.ViewState;
            return orderViewState.HasToExportDataForLocalClients || OutputProfile.HasToExportDataForLocalClients;
        }

        protected override void OnExecute()
        {
            // The request is only enqueued; this step does not wait for the export to finish.
            ZenmeNixApp.Core.EnqueueExportDataForLocalClients(false);
        }
    }
}
