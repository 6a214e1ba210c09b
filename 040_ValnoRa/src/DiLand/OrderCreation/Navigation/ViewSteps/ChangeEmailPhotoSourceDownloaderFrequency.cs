/*
 * Wakes the shared email photo source downloader and then stores this step's flag in the core's
 * WakeUpEmailPhotoSourceDownloader setting.
 */
using ValnoRa.Base.Workers;
using ValnoRa.DiLand.Library.Components;
using ValnoRa.DiLand.WindowsApp;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps
{
	internal class ChangeEmailPhotoSourceDownloaderFrequency : ExecuteRelayJobViewStep
	{
		private readonly bool wakeUp;

		public ChangeEmailPhotoSourceDownloaderFrequency(bool wakeUp)
		{
			this.wakeUp = wakeUp;
		}

		protected override void OnExecute()
		{
            // The wake-up call comes before the flag is stored, and it runs whatever value wakeUp
            // holds.
            DiLandApp.Core.EmailPhotoSourceDownloader.WakeUp();
			DiLandApp.Core.WakeUpEmailPhotoSourceDownloader = this.wakeUp;
		}
	}
}
