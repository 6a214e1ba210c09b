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
    /// Runs only when the edition is a Brameren Lab; makes sure a IXVONO output profile exists and its
    /// Brameren Lab products are generated before categories are regenerated.
    /// </summary>
    internal class UpdateBramerenLabConfigurationViewStep : ExecuteRelayJobViewStep
    {
        protected override bool Display()
        {
            return DiLandApp.Core.SystemSettings.IsBramerenLab;
        }

        protected override void OnExecute()
        {
            using (var uow = new UnitOfWork())
            {
                var settings = Settings.GetSettings(uow);

                var ixvono = DomainHelper.GetOutputProfiles(uow).FirstOrDefault(x => x is IxvonoOutputProfile) as IxvonoOutputProfile;
                // When no IXVONO profile exists one is created in this unit of work, so the commit
                // below persists it together with the generated products.
                if (ixvono == null)
                {
                    ixvono = new IxvonoOutputProfile(uow) { Name = "Ixvono", CanSplitBetweenPrinters = false };
                }

                var productsUpdatesOccurred = ixvono.GenerateAllDefaultProducts();
                uow.CommitChanges();

                // Categories are rebuilt only when product generation reported a change and
                // automatic regeneration is enabled, so unchanged startups skip the job.
                if (productsUpdatesOccurred && DiLandApp.Core.SystemSettings.ProductCategoriesAutoRegeneration)
                {
                    var job = new RegenerateProductCategoriesJob(settings.DefaultProductPresentationCategory.Oid)
                              {
                                  IsBramerenLab = true
                              };
                    job.Execute();
                }
            }
        }
    }
}
