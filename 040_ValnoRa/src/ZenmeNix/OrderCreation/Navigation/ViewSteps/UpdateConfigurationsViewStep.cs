using System.Linq;
using ValnoRa.ZenmeNix.Library.Domain;
using ValnoRa.ZenmeNix.Library.Domain.OutputProfiles.Ixvono;
using ValnoRa.ZenmeNix.WindowsApp;
using DevExpress.Xpo;

namespace ValnoRa.ZenmeNix.OrderCreation.Navigation.ViewSteps
{
    internal class UpdateConfigurationsViewStep : ExecuteRelayJobViewStep
    {
        protected override void OnExecute()
        {
            // For this application id only, the first IXVONO profile, created if missing, is updated
            // for IMAGO.
            if (ZenmeNixApp.Core.SystemSettings.GetLicenseOrApplicationId().Equals("ValnoRa.ZenmeNix.Studio.IMAGO.2"))
            {
                using (UnitOfWork unitOfWork = new UnitOfWork())
                {
                    IxvonoOutputProfile outputProfile = DomainHelper.GetOutputProfiles(unitOfWork).OfType<IxvonoOutputProfile>().FirstOrDefault();
                    if (outputProfile is null)
                    {
                        outputProfile = new IxvonoOutputProfile(unitOfWork) { Name = "Ixvono" };
                    }

                    outputProfile.UpdateForImago();

                    unitOfWork.CommitChanges();
                }
            }

            // A failure while adding Qualanex products is logged so that it does not stop
            // startup.
            try
            {
                if (ZenmeNixApp.Core.SystemSettings.IsQualanex)
                {
                    DomainHelper.AddQualanexProducts(ZenmeNixApp.Core.FileSystemEntries.LocalImportingDataDirectory);
                }
            }
            catch (System.Exception ex)
            {
                ValnoRa.Base.Logging.LogManager.GenericLogger.Error("AddQualanexSingleSidePhotoCardProducts", ex);
            }
        }
    }
}
