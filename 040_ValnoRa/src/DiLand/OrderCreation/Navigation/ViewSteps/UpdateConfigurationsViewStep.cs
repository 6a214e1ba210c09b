using System.Linq;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.DiLand.Library.Domain.OutputProfiles.Ixvono;
using ValnoRa.DiLand.WindowsApp;
using DevExpress.Xpo;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps
{
    internal class UpdateConfigurationsViewStep : ExecuteRelayJobViewStep
    {
        protected override void OnExecute()
        {
            // For this application id only, the first IXVONO profile, created if missing, gets its
            // channels and their default products.
            if (DiLandApp.Core.SystemSettings.GetLicenseOrApplicationId().Equals("ValnoRa.ZenmeNix.Studio.IMAGO.2"))
            {
                using (UnitOfWork unitOfWork = new UnitOfWork())
                {
                    IxvonoOutputProfile outputProfile = DomainHelper.GetOutputProfiles(unitOfWork).OfType<IxvonoOutputProfile>().FirstOrDefault();
                    if (outputProfile is null)
                    {
                        outputProfile = new IxvonoOutputProfile(unitOfWork) { Name = "Ixvono" };
                    }

                    outputProfile.GenerateAllDefaultProducts();

                    unitOfWork.CommitChanges();
                }
            }

            // A failure while adding Qualanex products is logged so that it does not stop
            // startup.
            try
            {
                if (DiLandApp.Core.SystemSettings.IsQualanex)
                {
                    DomainHelper.AddQualanexProducts(DiLandApp.Core.FileSystemEntries.LocalImportingDataDirectory);
                }
            }
            catch (System.Exception ex)
            {
                ValnoRa.Base.Logging.LogManager.GenericLogger.Error("AddQualanexSingleSidePhotoCardProducts", ex);
            }
        }
    }
}
