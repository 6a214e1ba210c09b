/*
 * Optional step that runs the media group's preload job, shown only when the feature is enabled
 * and the group supplies a job.
 */
using ValnoRa.Base.Jobs;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.DiLand.WindowsApp;
using ValnoRa.Base.Utils;
using ValnoRa.DiLand.OrderCreation.MediaLoading;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps
{
	internal class PreloadPhotoSourceSessionViewStep : ExecuteJobViewStep
	{
		private Job job;

		protected override bool Display()
		{
			if (!DiLandApp.Core.Features.SupportsPreloadPhotoSourceSession) return false;

			// Display caches the job that GetJob later returns, so Display must run before GetJob.
			if (ViewNavigator.ViewState.MediaGroup != null) this.job = ViewNavigator.ViewState.MediaGroup.GetPreloadJob();

			return this.job != null;
		}

		protected override Job GetJob()
		{
			return this.job;
		}

		protected override string GetMessage()
		{
			return "S_Views_PreloadPhotoSourceSession_Message";
		}
	}
}
