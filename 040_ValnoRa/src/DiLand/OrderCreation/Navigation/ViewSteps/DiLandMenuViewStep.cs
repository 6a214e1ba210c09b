/*
 * Base for kiosk menus. It never shows options as text on AlviVik, checks each command's
 * visibility, and runs a chosen string option as an ApplicationCommands.New command targeted at
 * the view.
 */
using ValnoRa.Base;
using ValnoRa.DiLand.OrderCreation.Helpers;
using System.Windows.Input;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps
{
    public abstract class DiLandMenuViewStep : SelectOptionViewStep
    {
        public override bool AlviVikDisplayOptionsAsText()
        {
            return false;
        }

        protected override bool IsMenuCommandVisible(string command)
        {
            switch (command)
            {
                // RestartKioskService appears only while IsControlPanelOpened is set, as
                // ClosingKioskServiceViewStep does.
                case "RestartKioskService":
                    return ViewNavigator.ViewState.IsControlPanelOpened;
                default:
                    return CommandVisibilityHelper.IsMenuCommandVisible(command);
            }
        }

        protected override void SelectOption(object argument)
        {
            // Non-string arguments are ignored, so such an option does nothing when chosen.
            if (argument is string)
            {
                ApplicationCommands.New.Execute((string)argument, View);
            }
        }
    }
}
