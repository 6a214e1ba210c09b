/*
 * Restart prompt with a reboot image and a single action that restarts the application. Display is
 * not overridden, so whether the step is shown is left to the base class.
 */
using System.Collections.Generic;
using System.Windows.Media.Imaging;
using ValnoRa.Base;
using ValnoRa.DiLand.OrderCreation.Navigation.Views;
using ValnoRa.DiLand.WindowsApp;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps
{
    internal class RestartViewStep : NextOperationViewStep
    {
        protected override bool ShowCommonOperations
        {
            get { return false; }
        }

        protected override BitmapSource GetImage()
        {
            return GetImageHelper.GetImage("Configuration", "Reboot.png");
        }

        protected override string GetMessage()
        {
            return "S_Messages_RestartApplicationIsRequired";
        }

        protected override IEnumerable<NextOperationItem> GetNextOperationItems()
        {
            // Restarting is the only operation offered, because the common operations are hidden.
            yield return new NextOperationItem("S_Texts_RestartApplication",
                                               () => DiLandApp.Core.RestartApplication());
        }
    }
}
