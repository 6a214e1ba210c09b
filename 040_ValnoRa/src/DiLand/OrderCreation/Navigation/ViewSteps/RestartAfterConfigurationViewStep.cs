/*
 * Restart prompt that appears only when the view state asks for a restart after first execution.
 * Its single action restarts the application.
 */
using System.Collections.Generic;
using System.Windows.Media.Imaging;
using ValnoRa.Base;
using ValnoRa.DiLand.OrderCreation.Navigation.Views;
using ValnoRa.DiLand.WindowsApp;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps
{
    internal class RestartAfterConfigurationViewStep : NextOperationViewStep
    {
        protected override bool ShowCommonOperations
        {
            get { return false; }
        }

        protected override bool Display()
        {
            // When this is false, the navigator skips the step and no restart is offered.
            return ViewNavigator.ViewState.HasToRestartApplicationAfterFirstExecution;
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
            // This is the only action, because the common operations are hidden. The user cannot
            // continue without restarting.
            yield return new NextOperationItem("S_Texts_RestartApplication",
                                               () => DiLandApp.Core.RestartApplication());
        }
    }
}
