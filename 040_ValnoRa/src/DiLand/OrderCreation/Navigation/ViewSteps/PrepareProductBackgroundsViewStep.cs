/*
 * Runs a PrepareProductBackgroundsJob behind a progress message, only when the stored settings say
 * backgrounds have to be prepared.
 */
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.DiLand.WindowsApp;
using DevExpress.Xpo;
using ValnoRa.Base.Jobs;
using ValnoRa.DiLand.Library.Jobs;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps
{
    class PrepareProductBackgroundsViewStep : ExecuteJobViewStep
    {
        public PrepareProductBackgroundsViewStep()
        {
        }

        protected override bool Display()
        {
            // A separate UnitOfWork is opened just to read the settings and is disposed right
            // after. The order's unit of work is not touched.
            using (var session = new UnitOfWork())
            {
                var settings = Settings.GetSettings(session);
                return settings.HasToPrepareBackgrounds;
            }
        }

        protected override Job GetJob()
        {
            return new PrepareProductBackgroundsJob();
        }

        protected override string GetMessage()
        {
            return "S_Views_PrepareProductBackgrounds_Message";
        }
    }
}
