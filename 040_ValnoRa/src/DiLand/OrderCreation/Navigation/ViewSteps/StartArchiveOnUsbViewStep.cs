/*
 * Offers one button that starts the archive task matching the order's archive type. The step
 * appears only when the order will be processed at the end and an archive type beyond NoArchive is
 * set. Choosing the option starts the USB, disc or passport-photo archive task; any other type
 * just moves to the next view.
 */
using ValnoRa.Base;
using ValnoRa.Base.IO;
using ValnoRa.Base.WindowsApp.Navigation;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.DiLand.OrderCreation.Helpers;
using ValnoRa.DiLand.OrderCreation.Navigation.ViewTasks;
using System;
using System.Linq;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps
{
    internal class StartArchiveOnUsbViewStep : SelectOptionViewStep
    {
        public override void Initialize()
        {
            base.Initialize();
            // Workaround, if this view reactivates itself, the ActivateNextView button is not be disabled
            ViewNavigator.ViewState.CanActivatePreviousView = false;
        }

        protected override void AddOptions(Action<Option> add)
        {
            // A single option with empty content; choosing it leads to SelectOption below.
            add(new Option(new ButtonContentContext(string.Empty), true));
        }

        protected override bool Display()
        {
            var viewState = ViewNavigator.ViewState;

            if (!viewState.ProcessOrderAtEnd)
            {
                return false;
            }

            var outputProfiles = OrderSummaryHelper.GetOrderSummary(viewState).GetUsedOutputProfiles();
            // Passport photo archiving is skipped when every used output profile is a DiLand one.
            // With no profiles, or with any other profile among them, it falls through to the
            // archive type check.
            if (viewState.ArchiveType == (int)ArchiveTypeNativeEnum.PassportPhotos && outputProfiles.Count > 0)
            {
                if (outputProfiles.All(x => x is Library.Domain.OutputProfiles.DiLand.DiLandOutputProfile))
                {
                    return false;
                }
            }

            // Relies on the enum's numeric order: any value greater than NoArchive counts as an
            // archive.
            return viewState.ArchiveType > (int)ArchiveTypeNativeEnum.NoArchive;
        }

        protected override void SelectOption(object argument)
        {
            switch (ViewNavigator.ViewState.ArchiveType)
            {
                case (int)ArchiveTypeNativeEnum.Usb:
                    ViewNavigator.StartTask(new ArchiveOnUsbViewTask());
                    break;
                case (int)ArchiveTypeNativeEnum.BurnOnDisc:
                    ViewNavigator.StartTask(new ArchiveOnDiscViewTask());
                    break;
                case (int)ArchiveTypeNativeEnum.PassportPhotos:
                    ViewNavigator.StartTask(new ArchivePassportPhotosOnUsbViewTask());
                    break;
                default:
                    ViewNavigator.ActivateNextView();
                    break;
            }
        }
    }
}
