/*
 * Blocks the operation with a message and a single back button when .NET Framework 4.6 or later is
 * missing. Otherwise the step is not shown.
 */
using System;
using System.Collections.Generic;
using ValnoRa.Base.Helpers;
using ValnoRa.DiLand.OrderCreation.Navigation.Views;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps
{
    internal class GeckoRequirementsViewStep : NextOperationViewStep
    {
        protected override bool ShowCommonOperations
        {
            // The common operations are turned off, so the back item below is the only choice
            // offered.
            get { return false; }
        }

        protected override bool Display()
        {
            // IsDotNetVersionInstalled is given 4.6 as the minimum. Display is true only when it
            // reports that version as missing.
            return !GetDotNetVersion.IsDotNetVersionInstalled(new Version("4.6"));
        }

        protected override string GetMessage()
        {
            return "Please install Microsoft .NET Framework 4.6 or later to continue with this operation";
        }

        protected override IEnumerable<NextOperationItem> GetNextOperationItems()
        {
            yield return new NextOperationItem("S_Buttons_ActivatePreviousView", () => ActivatePreviousViewOrCloseTab());
        }
    }
}
