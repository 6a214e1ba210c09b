using ValnoRa.Base.Jobs;
using ValnoRa.DiLand.Library.Domain.OutputProfiles.Ixvono;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps
{
    /// <summary>
    /// Shown only when an earlier step flagged that one or more IXVONO printers need new firmware; job
    /// errors do not stop startup.
    /// </summary>
    internal class UpdateFirmwareOfIxvonoPrintersViewStep : ExecuteJobViewStep
    {
        protected override bool IgnoreExceptions
        {
            get { return true; }
        }

        protected override bool Display()
        {
            return ViewNavigator.ViewState.HasToUpdateFirmwareOfIxvonoPrinters;
        }

        protected override Job GetJob()
        {
            return new UpdateFirmwareOfIxvonoPrintersJob();
        }

        protected override string GetMessage()
        {
            return "S_Views_UpdateFirmwareOfIxvonoPrinters_Message";
        }
    }
}
