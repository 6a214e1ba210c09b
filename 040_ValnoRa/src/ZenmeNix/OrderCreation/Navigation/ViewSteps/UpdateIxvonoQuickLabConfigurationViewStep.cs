using System;
using System.Linq;
using ValnoRa.ZenmeNix.Library.Domain;
using ValnoRa.ZenmeNix.Library.Domain.OutputProfiles.Ixvono;
using ValnoRa.ZenmeNix.Library.Jobs;
using ValnoRa.ZenmeNix.WindowsApp;
using DevExpress.Xpo;

namespace ValnoRa.ZenmeNix.OrderCreation.Navigation.ViewSteps
{
    internal class UpdateIxvonoQuickLabConfigurationViewStep : ExecuteRelayJobViewStep
    {
        #region Methods

        /// <summary>
        /// Runs once per application version, on SLPro, DSLab, SLServer or DST-mini systems only.
        /// </summary>
        protected override bool Display()
        {
            if (String.Equals(ZenmeNixApp.Core.LocalSettings.LastUpdateIxvonoQuickLabConfigurationVersion, ZenmeNixApp.Core.ApplicationVersion, StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }

            if (ZenmeNixApp.Core.SystemSettings.IsSLProOrDSLab)
            {
                return true;
            }
            else if (ZenmeNixApp.Core.SystemSettings.IsSLServer)
            {
                return true;
            }
            else if (ZenmeNixApp.Core.SystemSettings.IsDSTmini)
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

                bool updated = ixvonoOutputProfile.InitializeIxvonoProducts(true);

                // Committed before the job runs, so the job works from the updated products.
                unitOfWork.CommitChanges();

                if (updated && ZenmeNixApp.Core.SystemSettings.ProductCategoriesAutoRegeneration)
                {
                    RegenerateProductCategoriesJob job = new RegenerateProductCategoriesJob(settings.DefaultProductPresentationCategory.Oid);
                    job.Execute();
                }

                // The later checks take precedence, so SLServer wins over SLPro and SLPro over
                // DSLab. The default is the DST-mini name. For example this gives C:\SLPro Hot
                // Folder.
                string hotFoldertemplate = @"C:\{0} Hot Folder";

                string printerSubtype = "DS-Tmini_IXVONO";
                if (ZenmeNixApp.Core.SystemSettings.IsDSLab)
                {
                    printerSubtype = "DSLab";
                }
                if (ZenmeNixApp.Core.SystemSettings.IsSLPro)
                {
                    printerSubtype = "SLPro";
                }
                if (ZenmeNixApp.Core.SystemSettings.IsSLServer)
                {
                    printerSubtype = "SLServer";
                }

                string folder = String.Format(hotFoldertemplate, printerSubtype);

                DomainHelper.InitializeSingleHotFolder(folder, true);
            }

            // Recorded only after success, so an exception makes the step run again at the next
            // start.
            ZenmeNixApp.Core.LocalSettings.LastUpdateIxvonoQuickLabConfigurationVersion = ZenmeNixApp.Core.ApplicationVersion;
            ZenmeNixApp.Core.LocalSettings.Save();
        }
        #endregion
    }
}
