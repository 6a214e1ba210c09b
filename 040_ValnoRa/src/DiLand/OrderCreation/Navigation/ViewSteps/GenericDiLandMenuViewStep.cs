/*
 * A DiLand menu step built at runtime from a title and a menu identifier; all of its options come
 * from that menu.
 */
using ValnoRa.Base;
using ValnoRa.DiLand.OrderCreation.Helpers;
using System;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps
{
    public class GenericDiLandMenuViewStep : DiLandMenuViewStep
    {
        private readonly string menuId;

        public GenericDiLandMenuViewStep(string title, string menuId)
        {
            Title = title;
            this.menuId = menuId;
        }

        protected override void AddOptions(Action<Option> add)
        {
            AddOptionsFromMenu(add, menuId);
        }
    }
}
