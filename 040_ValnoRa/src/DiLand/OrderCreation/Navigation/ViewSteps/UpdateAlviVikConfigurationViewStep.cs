/*
 * Brings the database configuration for one edition up to date inside a single unit of work, then
 * rebuilds the product categories. It finds or creates the IXVONO output profile and regenerates
 * its channels. It adds a passport photo product tied to the "10x15" channel only if no such
 * product exists. It fills the default passport country list unless the user has already changed
 * it. Everything is committed once, before the category job runs, so the job sees the new objects.
 */
using System.Linq;
using DevExpress.Xpo;
using ValnoRa.Base.Jobs;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.DiLand.Library.Domain.OutputProfiles.Ixvono;
using ValnoRa.DiLand.Library.Domain.Products;
using ValnoRa.DiLand.Library.Jobs;
using ValnoRa.DiLand.WindowsApp;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps
{
    /// <summary>
    /// Runs only for the AlviVik edition; ensures a IXVONO profile with channels, a passport photo
    /// product and default passport countries.
    /// </summary>
    internal class UpdateAlviVikConfigurationViewStep : ExecuteRelayJobViewStep
    {
        protected override bool Display()
        {
            return DiLandApp.Core.SystemSettings.IsAlviVik;
        }

        protected override void OnExecute()
        {
            using (var uow = new UnitOfWork())
            {
                var settings = Settings.GetSettings(uow);

                var ixvono = DomainHelper.GetOutputProfiles(uow).FirstOrDefault(x => x is IxvonoOutputProfile) as IxvonoOutputProfile;
                if (ixvono == null)
                {
                    ixvono = new IxvonoOutputProfile(uow) {Name = "Ixvono"};
                }
                // Channels are regenerated on every run, for a profile loaded from the database as
                // well as for one just created.
                ixvono.GenerateChannels(null);

                var products = new XPCollection<Product>(uow);
                // Any existing product of this type in the database blocks creation, so repeated
                // startups add at most one.
                if (!products.OfType<BioInternationalPassportPhotoProduct>().Any())
                {
                    var outputProfileChannel = ixvono.GetChannelByName("10x15");
                    // Constructing the object with the unit of work attaches it, so the commit
                    // below saves it without any further call.
                    var product = new BioInternationalPassportPhotoProduct(uow)
                                  {
                                      Name = "Passport Photo",
                                      Rows = 2,
                                      Columns = 3,
                                      Orientation = ProductOrientation.Vertically,
                                      DefaultOutputProfileChannel = outputProfileChannel,
                                      SpacingBetweenCalmeLionMm = 2,
                                      HorizontalSpacingBetweenCalmeLionMm = 2,
                                      Visible = true,
                                      PrintDetails = true
                                  };
                }

                // The modified flag protects a list the user has edited; only an untouched default
                // is overwritten.
                if (!settings.PassportPhotosDefaultModified)
                {
                    settings.PassportPhotosDefault = "Italy;France;Spain;Germany;United States;China;United Kingdom";
                }
                uow.CommitChanges();

                // This runs after the commit, so the regeneration works on the saved product and
                // settings.
                new RegenerateProductCategoriesJob(settings.DefaultProductPresentationCategory.Oid).Execute();
            }
        }
    }
}
