using ValnoRa.DiLand.Library.Domain.OutputProfiles.Ixvono;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps
{
    /// <summary>
    /// Records whether any IXVONO printer needs firmware; the same result also demands a restart after
    /// the first execution.
    /// </summary>
    internal class VerifyUpdateFirmwareOfIxvonoPrintersViewStep : ExecuteRelayJobViewStep
    {
        protected override void OnExecute()
        {
            var result = UpdateFirmwareOfIxvonoPrintersJob.HasToUpdateOneOrMorePrinters();
            ViewNavigator.ViewState.HasToUpdateFirmwareOfIxvonoPrinters = result;
            ViewNavigator.ViewState.HasToRestartApplicationAfterFirstExecution = result;
        }
    }
}
