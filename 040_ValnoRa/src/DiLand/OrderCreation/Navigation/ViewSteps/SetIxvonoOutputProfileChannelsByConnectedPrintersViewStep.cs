using ValnoRa.Base.Jobs;
using ValnoRa.DiLand.Library.Jobs;
using ValnoRa.DiLand.WindowsApp;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps
{
    /// <summary>
    /// Applies IXVONO output channels that match the connected printers; used only on IXVONO quick-lab
    /// systems.
    /// </summary>
    internal class SetIxvonoOutputProfileChannelsByConnectedPrintersViewStep : ExecuteJobViewStep
    {
        protected override bool Display()
        {
            return DiLandApp.Core.SystemSettings.IsIxvonoQuickLab;
        }

        protected override Job GetJob()
        {
            return new SetIxvonoOutputProfileChannelsByConnectedPrintersJob();
        }
    }
}
