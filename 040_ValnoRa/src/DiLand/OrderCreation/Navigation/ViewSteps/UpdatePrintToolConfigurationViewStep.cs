/*
 * For one edition, regenerates the default products of an existing IXVONO output profile and
 * commits them. When that changed something and automatic regeneration is switched on, it also
 * rebuilds the product categories. The profile is never created here.
 */
using System.Linq;
using DevExpress.Xpo;
using ValnoRa.Base.Jobs;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.DiLand.Library.Domain.OutputProfiles.Ixvono;
using ValnoRa.DiLand.Library.Jobs;
using ValnoRa.DiLand.WindowsApp;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps
{
    /// <summary>
    /// Runs only for the PrintTool edition; without an existing IXVONO profile nothing is generated or
    /// committed.
    /// </summary>
    internal class UpdatePrintToolConfigurationViewStep : ExecuteRelayJobViewStep
    {
        protected override bool Display()
        {
            return DiLandApp.Core.SystemSettings.IsPrintTool;
        }

        protected override void OnExecute()
        {
            using (var uow = new UnitOfWork())
            {
                var settings = Settings.GetSettings(uow);

                var ixvono = DomainHelper.GetOutputProfiles(uow).FirstOrDefault(x => x is IxvonoOutputProfile) as IxvonoOutputProfile;
                if (ixvono == null)
                {
                    // Returning here disposes the unit of work without a commit, so nothing is
                    // saved and no categories are rebuilt.
                    return;
                }

                var productsUpdatesOccurred = ixvono.GenerateAllDefaultProducts();
                // The commit comes before the job so that the regeneration reads the products just
                // generated.
                uow.CommitChanges();

                // Both conditions must hold: with no product changes, or with auto-regeneration
                // off, the existing categories are left as they are.
                if (productsUpdatesOccurred && DiLandApp.Core.SystemSettings.ProductCategoriesAutoRegeneration)
                {
                    var job = new RegenerateProductCategoriesJob(settings.DefaultProductPresentationCategory.Oid);
                    job.Execute();
                }
            }
        }
    }
}
