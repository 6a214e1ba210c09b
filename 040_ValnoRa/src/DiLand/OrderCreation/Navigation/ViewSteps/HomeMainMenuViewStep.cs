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

        protected override void AddOptions(Action<Option> add)
        {
            AddOptionsFromMenu(add, "DiLandHomeMainMenu");
        }
    }
}
