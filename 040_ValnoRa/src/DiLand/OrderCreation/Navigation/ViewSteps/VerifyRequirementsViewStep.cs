/*
 * Base for steps that stop the flow when a requirement is not met. The step shows only when
 * GetMessage returns text, and its single operation goes back to the previous view or closes the
 * tab.
 */
using ValnoRa.Base;
using ValnoRa.Base.Utils;
using ValnoRa.DiLand.OrderCreation.Navigation.Views;
using ValnoRa.DiLand.OrderCreation.Properties;
using ValnoRa.DiLand.WindowsApp;
using System.Collections.Generic;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps
{
    internal abstract class VerifyRequirementsViewStep : NextOperationViewStep
    {
        protected override bool ShowCommonOperations
        {
            get
            {
                return false;
            }
        }

        protected override bool Display()
        {
            return GetMessage().HasContent();
        }

        protected override IEnumerable<NextOperationItem> GetNextOperationItems()
        {
            yield return new NextOperationItem("S_Buttons_ActivatePreviousView", () =>
            {
                ActivatePreviousViewOrCloseTab();
            });
        }
    }
}
