/*
 * Prompts for a restart after a BIOS update and hides the common operations. It shows only when an
 * earlier step left BiosUpdateBatchFile set in the shared view state. It offers a single action,
 * which calls DiLandApp.Core.Reboot.
 */
using System.Collections.Generic;
using System.Windows.Media.Imaging;
using ValnoRa.DiLand.OrderCreation.Navigation.Views;
using ValnoRa.DiLand.WindowsApp;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps
{
    internal class RebootAfterBiosUpdateViewStep : NextOperationViewStep
    {
        protected override bool ShowCommonOperations
        {
            get { return false; }
        }

        protected override bool Display()
        {
            return ViewNavigator.ViewState.BiosUpdateBatchFile != null;
        }

        protected override BitmapSource GetImage()
        {
            return GetImageHelper.GetImage("Configuration", "Reboot.png");
        }

        protected override string GetMessage()
        {
            return "S_Messages_RebootIsRequired";
        }

        protected override IEnumerable<NextOperationItem> GetNextOperationItems()
        {
            yield return new NextOperationItem("S_Texts_RestartApplication", () => DiLandApp.Core.Reboot());
        }
    }
}
