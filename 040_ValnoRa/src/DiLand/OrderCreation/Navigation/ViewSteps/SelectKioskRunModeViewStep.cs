/*
 * Offers the kiosk run modes allowed by the RunMode value under FirstExecution in the system
 * settings, and applies the one that is chosen.
 */
using System;
using ValnoRa.DiLand.WindowsApp;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps
{
    internal class SelectKioskRunModeViewStep : SelectOptionViewStep
    {
        public SelectKioskRunModeViewStep()
        {
            Title = "S_Views_SelectKioskRunMode_Title";
        }

        protected override void AddOptions(Action<Option> add)
        {
            string runMode = DiLandApp.Core.SystemSettings.GetProps().GetProperty<string>("FirstExecution", "RunMode", String.Empty);

            // An empty value offers both Manual and Auto. "Manual" or "Auto", in any case, offers
            // just that mode, and any other value offers none.
            if (string.IsNullOrEmpty(runMode))
            {
                add(new Option("SelectManualRunModeButtonStyle", AppRunMode.Manual));
                add(new Option("SelectAutoRunModeButtonStyle", AppRunMode.Auto));
            }
            else
            {
                if (runMode.Equals("Manual", StringComparison.OrdinalIgnoreCase))
                {
                    add(new Option("SelectManualRunModeButtonStyle", AppRunMode.Manual));
                }
                else if (runMode.Equals("Auto", StringComparison.OrdinalIgnoreCase))
                {
                    add(new Option("SelectAutoRunModeButtonStyle", AppRunMode.Auto));
                }
            }
        }

        protected override void SelectOption(object argument)
        {
            // The mode is stored in Settings and also applied to the core through SetRunMode
            // before the next view opens.
            AppRunMode appRunMode = (AppRunMode)argument;

            DiLandApp.Core.Settings.RunMode = appRunMode;
            DiLandApp.Core.SetRunMode(appRunMode);

            ViewNavigator.ActivateNextView();
        }
    }
}
