using ValnoRa.Base.Jobs;
using ValnoRa.ZenmeNix.Library.Jobs;

namespace ValnoRa.ZenmeNix.OrderCreation.Navigation.ViewSteps
{
    /// <summary>
    /// Job step that sets the default output profile channels on auto products.
    /// </summary>
    internal class SetDefaultOutputProfileChannelsOnAutoProductsViewStep : ExecuteJobViewStep
    {
        protected override Job GetJob()
        {
            return new SetDefaultOutputProfileChannelsOnAutoProductsJob();
        }
    }
}
