/*
 * Runs the product frame preparation job with a message key, and is shown only when the settings
 * ask for it.
 */
using ValnoRa.DiLand.Library;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.DiLand.Library.Jobs;
using ValnoRa.Base.Jobs;
using DevExpress.Xpo;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps
{
    internal class PrepareProductFramesViewStep : ExecuteJobViewStep
    {
        public PrepareProductFramesViewStep()
        {
        }

        protected override bool Display()
        {
            using (var uow = new UnitOfWork())
            {
                Library.Domain.Settings settings = Library.Domain.Settings.GetSettings(uow);
                // Displays when frames are flagged for preparation, when the stored frames version
                // is not 4, or when the ID photo card graphics version is not 7.
                return settings.HasToPrepareFrames ||
                       settings.PrepareAllFramesVersion != 4 ||
                       settings.PrepareAllIDPhotoCardGraphicsVersion != 7;
            }
        }

        protected override Job GetJob()
        {
            return new PrepareProductFramesJob();
        }

        protected override string GetMessage()
        {
            return "S_Views_PrepareProductFrames_Message";
        }
    }
}
