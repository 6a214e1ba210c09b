/*
 * On a single screen at exactly 1024x768, tries to switch the display to 1280x1024 and restarts
 * the application if the switch succeeds.
 */
using System;
using System.Windows.Forms;
using ValnoRa.Base.Helpers;
using ValnoRa.DiLand.WindowsApp;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps
{
    internal class SwitchToDisplaySettingsViewStep : ExecuteRelayJobViewStep
    {
        #region Methods

        protected override bool Display()
        {
            System.Drawing.Rectangle desktopInfo = Screen.PrimaryScreen.Bounds;

            // A second screen or any other resolution skips the step.
            return Screen.AllScreens.Length == 1 && desktopInfo.Width == 1024 && desktopInfo.Height == 768;
        }

        protected override void OnExecute()
        {
            // The switch and the restart run synchronously on the view's dispatcher thread.
            View.Dispatcher.Invoke(
                new Action(
                    () =>
                        {
                            if (ChangeDisplaySettingsHelper.SwitchToDisplaySettings(1280, 1024))
                            {
                                DiLandApp.Core.RestartApplication();
                            }
                        }));
        }
        #endregion
    }
}
