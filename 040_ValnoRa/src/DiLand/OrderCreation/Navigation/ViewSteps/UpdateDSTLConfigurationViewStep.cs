/*
 * On DSTL systems only, makes sure the IXVONO profile, its channels, its default products and a
 * set of passport photo products exist. All passport products are tied to the profile channel
 * named "10x15". Everything is created in one unit of work and committed once. The product
 * categories are then regenerated from the default presentation category when something new was
 * added.
 */
using System.Linq;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.DiLand.Library.Domain.OutputProfiles.Ixvono;
using ValnoRa.DiLand.Library.Domain.Products;
using ValnoRa.DiLand.Library.Jobs;
using ValnoRa.DiLand.WindowsApp;
using DevExpress.Xpo;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps
{
    internal class UpdateDSTLConfigurationViewStep : ExecuteRelayJobViewStep
    {
        #region Methods

        protected override bool Display()
        {
            if (DiLandApp.Core.SystemSettings.IsDSTL)
            {
                return true;
            }

            return false;
        }

        protected override void OnExecute()
        {
            using (UnitOfWork unitOfWork = new UnitOfWork())
            {
                Settings settings = Settings.GetSettings(unitOfWork);

                bool updated = false;

                System.Collections.Generic.ICollection<Product> allProducts = DomainHelper.GetAllProducts(unitOfWork);

                IxvonoOutputProfile ixvonoOutputProfile = DomainHelper.GetOutputProfiles(unitOfWork).OfType<IxvonoOutputProfile>().FirstOrDefault();
                if (ixvonoOutputProfile is null)
                {
                    ixvonoOutputProfile = new IxvonoOutputProfile(unitOfWork) { Name = "Ixvono" };
                }
                ixvonoOutputProfile.GenerateChannels(null);

                // The name match is exact and case-sensitive. Without a "10x15" channel the method
                // returns before CommitChanges, so nothing done in this unit of work is saved,
                // including a newly created profile.
                IxvonoOutputProfileChannel channelfor10x15 = ixvonoOutputProfile.Channels.Cast<IxvonoOutputProfileChannel>().FirstOrDefault(x => x.Name.Equals("10x15"));
                if (channelfor10x15 is null)
                {
                    return;
                }

                // updated records whether default products were generated. After this point it
                // changes only when the passport product is created.
                updated = ixvonoOutputProfile.GenerateAllDefaultProducts();

                InternationalPassportPhotoProduct internationalPassportPhotoProduct = allProducts.OfType<InternationalPassportPhotoProduct>().FirstOrDefault();
                if (internationalPassportPhotoProduct is null)
                {
                    // Created only when no InternationalPassportPhotoProduct exists: a 2 by 2
                    // vertical layout with zero spacing, printed on the 10x15 channel.
                    internationalPassportPhotoProduct = new InternationalPassportPhotoProduct(unitOfWork)
                    {
                        Name = "Passport Photo",
                        Columns = 2,
                        Rows = 2,
                        Orientation = ProductOrientation.Vertically,
                        DefaultOutputProfileChannel = channelfor10x15,
                        SysCode = "Ixvono_DefaultInternationalPassportPhoto",
                        SpacingBetweenCalmeLionMm = 0,
                        HorizontalSpacingBetweenCalmeLionMm = 0,
                        Visible = true
                    };
                    updated = true;
                }

                // For each package size the last two arguments are ten times the figures in its
                // label, e.g. "3cm x 4cm" with 30 and 40. These calls never set updated, so on
                // their own they do not trigger category regeneration.
                PassportPhotoPackagePrintProduct.Ensure(unitOfWork, "2x2", "2cm x 2cm", channelfor10x15, 20, 20);
                PassportPhotoPackagePrintProduct.Ensure(unitOfWork, "3x4", "3cm x 4cm", channelfor10x15, 30, 40);
                PassportPhotoPackagePrintProduct.Ensure(unitOfWork, "4x4", "4cm x 4cm", channelfor10x15, 40, 40);
                PassportPhotoPackagePrintProduct.Ensure(unitOfWork, "5x5", "5cm x 5cm", channelfor10x15, 50, 50);
                PassportPhotoPackagePrintProduct.Ensure(unitOfWork, "5x7", "5cm x 7cm", channelfor10x15, 50, 70);

                unitOfWork.CommitChanges();

                if (updated)
                {
                    // Example: an existing passport product and no new default products leave
                    // updated false, so the categories are not regenerated.
                    RegenerateProductCategoriesJob regenerateProductCategoriesJob = new RegenerateProductCategoriesJob(settings.DefaultProductPresentationCategory.Oid);
                    regenerateProductCategoriesJob.Execute();
                }
            }
        }
        #endregion
    }
}
