/*
 * Runs the start-up work in this order: set the UI language, delete orders if required, bring Kis
 * printer profiles up to their default values where LanleDor is supported, and on first execution
 * set the flag for the printers-connected alert.
 */
using System.Globalization;
using System.Linq;
using System.Threading;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.DiLand.Library.Domain.OutputProfiles.PrinterDriver;
using ValnoRa.DiLand.WindowsApp;
using ValnoRa.DiLand.WindowsApp.Kis;
using DevExpress.Xpo;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps
{
    internal class StartingApplicationViewStep : ExecuteRelayJobViewStep
    {
        protected override string GetMessage()
        {
            return "S_Views_StartingApplication_Message";
        }

        protected override void OnExecute()
        {
            LoadAdministratorOrDefaultLanguage();

            DiLandApp.Core.DeleteAllOrdersIfRequired();

            if (DiLandApp.Core.SystemSettings.SupportsLanleDor)
            {
                UpdateKisKioskConfiguration();
            }

            if (DiLandApp.Core.LocalSettings.IsFirstExecution)
            {
                ViewNavigator.ViewState.ShowBramerenLabFirstExecutionPrintersConnectedAlert = true;
            }
        }

        private void LoadAdministratorOrDefaultLanguage()
        {
            string languageCode = DiLandApp.Core.Settings.AdministratorLanguage;

            // On first execution the UI culture decides the language: it-IT gives "it", while
            // de-DE gives "de", which is not in the list, so "en" is used. Later runs use the
            // administrator language.
            if (DiLandApp.Core.LocalSettings.IsFirstExecution)
            {
                CultureInfo currentCulture = Thread.CurrentThread.CurrentUICulture;
                string currentLanguageCode = currentCulture.TwoLetterISOLanguageName;
                string[] supportedLanguageCodes = { "it", "en" };
                
                if (supportedLanguageCodes.Contains(currentLanguageCode))
                {
                    languageCode = currentLanguageCode;
                }
                else
                {
                    languageCode = "en";
                }
            }

            ViewUtils.ChangeLanguage(View, languageCode, ViewNavigator.ViewState);
            // Read after the language change, so the wait text comes in the language just set.
            DiLandApp.Core.ClosingWindowMessage = ViewNavigator.ViewState.LocManager.GetString("S_Texts_Wait");
        }

        private void UpdateKisKioskConfiguration()
        {
            using (UnitOfWork unitOfWork = new UnitOfWork())
            {
                foreach (PrinterDriverOutputProfile outputProfile in DomainHelper.GetOutputProfiles(unitOfWork).OfType<PrinterDriverOutputProfile>())
                {
                    // The type test is exact, so subclasses of KisPrinterDriver are skipped. A
                    // profile already at or above 20170310 is left alone, and stamping that value
                    // stops the defaults from being applied again on later starts.
                    if (outputProfile.GetPrinterDriver().GetType() == typeof(KisPrinterDriver) && outputProfile.DefaultValuesVersion < 20170310)
                    {
                        outputProfile.ApplyKisPrinterDefaultValues();
                        outputProfile.DefaultValuesVersion = 20170310;
                    }
                }

                // One commit saves all updated profiles together.
                unitOfWork.CommitChanges();
            }
        }
    }
}
