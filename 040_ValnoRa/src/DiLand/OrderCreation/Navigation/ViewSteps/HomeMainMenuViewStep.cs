using System;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps
{
    /// <summary>
    /// Options come from the menu configured under the name "DiLandHomeMainMenu".
    /// </summary>
    internal class HomeMainMenuViewStep : DiLandMenuViewStep
    {
        public HomeMainMenuViewStep()
        {
            Title = "S_Views_SelectOperation_Title";
        }

        /// <summary>
        /// The menu's item without a command, the new order, goes on into the order steps of the
        /// task; with no other item offered it is chosen without showing the menu.
        /// </summary>
        protected override bool SupportsNullArgument
        {
            get { return true; }
        }

        protected override void AddOptions(Action<Option> add)
        {
            AddOptionsFromMenu(add, "DiLandHomeMainMenu");
        }

        protected override void SelectOption(object argument)
        {
            if (argument == null)
            {
                ViewNavigator.ActivateNextView();
                return;
            }

            base.SelectOption(argument);
        }
    }
}
