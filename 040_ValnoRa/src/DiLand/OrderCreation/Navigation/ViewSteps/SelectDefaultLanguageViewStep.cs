/*
 * On selection, switches the view's language, stores the culture as both the administrator
 * language and the general language, then advances.
 */
using ValnoRa.DiLand.WindowsApp;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps
{
    internal class SelectDefaultLanguageViewStep : SelectLanguageBaseViewStep
    {
        protected override void SelectOption(object argument)
        {
            string culture = (string)argument;
            ViewUtils.ChangeLanguage(View, culture, ViewNavigator.ViewState);

            DiLandApp.Core.Settings.AdministratorLanguage = culture;
            DiLandApp.Core.Settings.Language = culture;

            ViewNavigator.ActivateNextView();
        }
    }
}
