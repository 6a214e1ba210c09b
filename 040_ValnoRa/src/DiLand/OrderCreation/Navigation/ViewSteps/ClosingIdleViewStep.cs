using ValnoRa.Base;
using ValnoRa.Base.Utils;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.DiLand.WindowsApp;
using System;
using System.Windows.Threading;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps
{
    /// <summary>
    /// Pauses telemetry and collects garbage when the kiosk goes idle; skipped on AlviVik.
    /// </summary>
    internal class ClosingIdleViewStep : ExecuteRelayJobViewStep
    {
        protected override bool Display()
        {
            if (DiLandApp.Core.SystemSettings.IsAlviVik)
            {
                return false;
            }
            return true;
        }

        protected override void OnExecute()
        {
            try
            {
                if (DiLandApp.Core.LanleDor != null)
                {
                    DiLandApp.Core.LanleDor.TelemetryPause();
                }

                var callGC = true;
                // Display already excludes AlviVik; this repeats the check inside the step.
                if (DiLandApp.Core.SystemSettings.IsAlviVik)
                {
                    callGC = false;
                }
                if (callGC)
                {
                    CommonUtils.CollectGC();
                }
            }
            catch (Exception exc)
            {
                Logger.Error(exc);
            }
        }
    }
}
