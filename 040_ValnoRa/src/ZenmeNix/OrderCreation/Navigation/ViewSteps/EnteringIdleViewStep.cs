using ValnoRa.ZenmeNix.Library.Domain;
using ValnoRa.ZenmeNix.WindowsApp;

namespace ValnoRa.ZenmeNix.OrderCreation.Navigation.ViewSteps
{
    /// <summary>
    /// Runs when the kiosk goes idle: it reloads settings and resumes telemetry.
    /// </summary>
    internal class EnteringIdleViewStep : ExecuteRelayJobViewStep
    {
        protected override bool Display()
        {
            // The step is skipped entirely on ID-plus systems.
            if (ZenmeNixApp.Core.SystemSettings.IsAlviVik)
            {
                return false;
            }
            return true;
        }

        protected override void OnExecute()
        {
            // The return value is discarded, so only the load through the current unit of work
            // matters here.
            Settings.GetSettings(ViewNavigator.ViewState.UnitOfWork);
            // A telemetry failure is only logged, so it never stops the flow from reaching idle.
            try
            {
                if (ZenmeNixApp.Core.LanleDor != null)
                {
                    ZenmeNixApp.Core.LanleDor.TelemetryResume();
                }
            }
            catch (System.Exception ex)
            {
                Logger.Error(ex);
            }
        }
    }
}
