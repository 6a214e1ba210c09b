/*
 * Extracts the email photo source attachments for the directory key held in the view state into a
 * folder fixed at construction. If the manager does not know the key, the step throws an
 * ApplicationException instead.
 */
using System;
using System.IO;
using ValnoRa.DiLand.Library.Components;
using ValnoRa.DiLand.WindowsApp;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps
{
	internal class ExtractEmailPhotoSourceAttahcmentsViewStep : ExecuteRelayJobViewStep
	{
		private readonly DirectoryInfo directory;

		public ExtractEmailPhotoSourceAttahcmentsViewStep(string directoryFullName)
		{
			// The path is wrapped once here. Its FullName is what the manager receives.
			this.directory = new DirectoryInfo(directoryFullName);
		}

		protected override void OnExecute()
		{
			String directoryKey = this.ViewNavigator.ViewState.EmailPhotoSourceDirectoryKey;
			String exporterKey = this.ViewNavigator.ViewState.EmailPhotoSourceDirectoryKey;

			EmailPhotoSourceManager manager = DiLandApp.Core.EmailPhotoSourceManager;
			if (manager.DirectoryExists(directoryKey))
			{
				manager.ExtractAttachmentsTo(directoryKey, exporterKey, this.directory.FullName);
			}
			else
			{
				throw new ApplicationException();
			}
		}
	}
}
