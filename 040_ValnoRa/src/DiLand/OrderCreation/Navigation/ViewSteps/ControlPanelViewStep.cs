/*
 * Control panel menu whose title depends on licensing and whose option list depends on who is
 * logged in.
 */
using ValnoRa.Base;
using ValnoRa.DiLand.WindowsApp;
using System;
using System.Linq;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps
{
    internal class ControlPanelViewStep : DiLandMenuViewStep
    {
        public ControlPanelViewStep()
        {
            // With an updates expiration date, the title is built directly from the name and
            // version plus the date in short form. Otherwise a format key is used, with the name
            // and version as its parameter.
            if (DiLandApp.Core.Features.HasUpdatesExpirationDate)
            {
                Title = string.Concat(DiLandApp.Core.ApplicationNameAndVersion, " @ ", DiLandApp.Core.Features.UpdatesExpirationDate.ToShortDateString(), "");
            }
            else
            {
                Title = "S_Views_ControlPanel_Title";
                TitleFormatParams.Add(DiLandApp.Core.ApplicationNameAndVersion);
            }
        }
        protected override void AddOptions(Action<Option> add)
        {
            // Administrators get the full control panel menu; any other operator kind gets the
            // operator menu.
            if (ViewNavigator.ViewState.LoggedOperator == OperatorKind.Administrator)
            {
                AddOptionsFromMenu(add, "DiLandKioskControlPanelMenu");
            }
            else
            {
                AddOptionsFromMenu(add, "DiLandKioskOperatorControlPanelMenu");
            }
        }
    }
}
