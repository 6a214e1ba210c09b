/*
 * Lets the user choose a language when the settings allow it. It changes only the view's language
 * and view state, not the stored settings, then advances. On KIS systems the cancel and back
 * buttons are forced hidden.
 */
using ValnoRa.DiLand.WindowsApp;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps
{
    internal class SelectLanguageViewStep : SelectLanguageBaseViewStep
    {
        public SelectLanguageViewStep()
        {
            if (DiLandApp.Core.SystemSettings.IsKis)
            {
                ForceHideCancelOrderButton = true;
                ForceHideActivatePreviousViewButton = true;
            }
        }

        protected override bool Display()
        {
            return DiLandApp.Core.Settings.CanSelectLanguage;
        }

        protected override void SelectOption(object argument)
        {
            string culture = (string)argument;
            ViewUtils.ChangeLanguage(View, culture, ViewNavigator.ViewState);

            ViewNavigator.ActivateNextView();
        }
    }
}
