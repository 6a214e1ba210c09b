/*
 * Lets the user pick how to activate the software, and is shown only while it is not yet
 * activated. Each option carries the step that performs that mode. Selecting an option starts a
 * task that begins at that step.
 */
using ValnoRa.Base;
using ValnoRa.Base.WindowsApp.Navigation;
using ValnoRa.DiLand.OrderCreation.Navigation.ViewTasks;
using ValnoRa.DiLand.WindowsApp;
using ValnoRa.DiLand.WindowsApp.Utils;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps
{
    internal class SelectActivationModeViewStep : SelectOptionViewStep
    {
        public SelectActivationModeViewStep()
        {
            Title = "S_Views_SelectActivationMode_Title";
        }

        protected override void AddOptions(System.Action<Option> add)
        {
            // With a hardware key already connected, local-computer activation is the only option,
            // and the other modes are never listed.
            if (HardwareKeyUtils.IsHardwareKeyConnected())
            {
                add(new Option("LocalComputerActivationModeButtonStyle", new ApplicationActivationViewStep()));
                return;
            }
            // Without a key, the hardware-key option is listed first and local-computer activation
            // last. The sticker option appears in between only when either of the two settings is
            // on.
            add(new Option("HardwareKeyActivationModeButtonStyle", new ConnectHardwareKeyViewStep(false)));

            if (DiLandApp.Core.SystemSettings.IsLanrenex || DiLandApp.Core.SystemSettings.SupportsSelectActivationMode)
            {
                add(new Option("StickerActivationModeButtonStyle", new InputActivationStickerViewStep()));
            }			
            
            add(new Option("LocalComputerActivationModeButtonStyle", new ApplicationActivationViewStep()));
        }

        protected override bool Display()
        {
            return !ViewNavigator.ViewState.IsSoftwareActivated;
        }

        protected override void SelectOption(object argument)
        {
            // The option's argument is the step object added in AddOptions. It is cast to
            // OrderViewStep, so every option's argument has to be of that type.
            ViewStep<OrderViewState> viewStep = (OrderViewStep)argument;
            ViewNavigator.StartTask(new SimpleViewTask(ViewStepPosition.First, viewStep), false, true);
        }
    }
}
