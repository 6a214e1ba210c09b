/*
 * Brings an IXVONO quick lab configuration up to date once per application version. Default
 * products are generated on the first IXVONO profile, categories are regenerated when allowed, and
 * a hot folder is set up for the printer subtype. The current version is then saved to the local
 * settings, so Display skips the step until the version changes.
 */
using System;
using System.Linq;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.DiLand.Library.Domain.OutputProfiles.Ixvono;
using ValnoRa.DiLand.Library.Jobs;
using ValnoRa.DiLand.WindowsApp;
using DevExpress.Xpo;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps
{
    internal class UpdateIxvonoQuickLabConfigurationViewStep : ExecuteRelayJobViewStep
    {
        #region Methods

        protected override bool Display()
        {
            // Skipped when the recorded version matches the current one, ignoring case. Otherwise
            // it is shown only when IsSLProOrDSLab, IsSLServer or IsDSTmini holds.
            if (String.Equals(DiLandApp.Core.LocalSettings.LastUpdateIxvonoQuickLabConfigurationVersion, DiLandApp.Core.ApplicationVersion, StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }

            if (DiLandApp.Core.SystemSettings.IsSLProOrDSLab)
            {
                return true;
            }
            else if (DiLandApp.Core.SystemSettings.IsSLServer)
            {
                return true;
            }
            else if (DiLandApp.Core.SystemSettings.IsDSTmini)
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

                IxvonoOutputProfile ixvonoOutputProfile = (DomainHelper.GetOutputProfiles(unitOfWork).FirstOrDefault(x => x is IxvonoOutputProfile)) as IxvonoOutputProfile;
                if (ixvonoOutputProfile is null)
                {
                    // With no IXVONO profile, returning here leaves the version unrecorded, so the
                    // step runs again at the next start.
                    return;
                }

                bool updated = ixvonoOutputProfile.GenerateAllDefaultProducts();

                unitOfWork.CommitChanges();

                // Categories are regenerated only when new default products were made and the
                // system allows automatic regeneration.
                if (updated && DiLandApp.Core.SystemSettings.ProductCategoriesAutoRegeneration)
                {
                    RegenerateProductCategoriesJob job = new RegenerateProductCategoriesJob(settings.DefaultProductPresentationCategory.Oid);
                    job.Execute();
                }

                string hotFoldertemplate = @"C:\{0} Hot Folder";

                string printerSubtype = "DS-Tmini_IXVONO";
                // Later checks override earlier ones. With IsSLServer set, the folder is
                // C:\SLServer Hot Folder whatever the other flags are. With none of them set, it
                // is C:\DS-Tmini_IXVONO Hot Folder.
                if (DiLandApp.Core.SystemSettings.IsDSLab)
                {
                    printerSubtype = "DSLab";
                }
                if (DiLandApp.Core.SystemSettings.IsSLPro)
                {
                    printerSubtype = "SLPro";
                }
                if (DiLandApp.Core.SystemSettings.IsSLServer)
                {
                    printerSubtype = "SLServer";
                }

                string folder = String.Format(hotFoldertemplate, printerSubtype);

                DomainHelper.InitializeSingleHotFolder(folder, true);
            }

            // Reached only when every step above has completed, so an exception leaves the version
            // unrecorded and the step runs again at the next start.
            DiLandApp.Core.LocalSettings.LastUpdateIxvonoQuickLabConfigurationVersion = DiLandApp.Core.ApplicationVersion;
            DiLandApp.Core.LocalSettings.Save();
        }
        #endregion
    }
}
