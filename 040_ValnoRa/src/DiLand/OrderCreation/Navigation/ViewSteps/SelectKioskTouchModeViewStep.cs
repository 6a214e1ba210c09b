/*
 * Asks whether the kiosk is used by touch or by mouse. The option argument is true for touch, and
 * the cursor is shown only when mouse mode is chosen.
 */
using System;
using ValnoRa.DiLand.WindowsApp;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps
{
    internal class SelectKioskTouchModeViewStep : SelectOptionViewStep
    {
        public SelectKioskTouchModeViewStep()
        {
            Title = "S_Views_SelectKioskTouchMode_Title";
        }

        protected override void AddOptions(Action<Option> add)
        {
            // Kis systems get only the touch option, so they always end with the cursor hidden.
            if (DiLandApp.Core.SystemSettings.IsKis)
            {
                add(new Option("SelectTouchModeButtonStyle", true));
            }
            else
            {
                add(new Option("SelectTouchModeButtonStyle", true));
                add(new Option("SelectMouseModeButtonStyle", false));
            }
        }

        protected override void SelectOption(object argument)
        {
            bool isTouchAllowed = (bool)argument;

            DiLandApp.Core.Settings.ShowCursor = !isTouchAllowed;

            ViewNavigator.ActivateNextView();
        }
    }
}
