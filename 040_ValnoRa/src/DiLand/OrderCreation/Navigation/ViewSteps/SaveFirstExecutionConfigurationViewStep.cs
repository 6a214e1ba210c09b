/*
 * Marks first execution as done and saves both the shared and the local settings.
 */
using ValnoRa.DiLand.WindowsApp;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps
{
    internal class SaveFirstExecutionConfigurationViewStep : ExecuteRelayJobViewStep
    {
        protected override void OnExecute()
        {
            // The flag is cleared before LocalSettings is saved, so the saved local settings
            // record that first execution has finished.
            DiLandApp.Core.LocalSettings.IsFirstExecution = false;
            DiLandApp.Core.Settings.Save();
            DiLandApp.Core.LocalSettings.Save();
        }
    }
}
