using ValnoRa.Base.Jobs;
using ValnoRa.ZenmeNix.Library.Jobs;
using ValnoRa.ZenmeNix.WindowsApp;

namespace ValnoRa.ZenmeNix.OrderCreation.Navigation.ViewSteps
{
    /// <summary>
    /// Applies IXVONO output channels that match the connected printers; used only on IXVONO quick-lab
    /// systems.
    /// </summary>
    internal class SetIxvonoOutputProfileChannelsByConnectedPrintersViewStep : ExecuteJobViewStep
    {
        protected override bool Display()
        {
            return ZenmeNixApp.Core.SystemSettings.IsIxvonoQuickLab;
        }

        protected override Job GetJob()
        {
            return new SetIxvonoOutputProfileChannelsByConnectedPrintersJob();
        }
    }
}
