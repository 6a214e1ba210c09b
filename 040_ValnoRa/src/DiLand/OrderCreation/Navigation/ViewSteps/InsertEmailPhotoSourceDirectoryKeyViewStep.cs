/*
 * Asks for the email photo source directory key and stores it in the view state. The header is a
 * localized, numbered list of instructions. A key is accepted only if the email photo source
 * manager reports the directory as existing. Back navigation is hidden.
 */
using static ValnoRa.Base.Lang;
using System;
using System.Windows;
using ValnoRa.Base;
using ValnoRa.Base.Logging;
using ValnoRa.DiLand.Library.Components;
using ValnoRa.DiLand.OrderCreation.Navigation.Views;
using ValnoRa.DiLand.WindowsApp;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps
{
	internal class InsertEmailPhotoSourceDirectoryKeyViewStep: InputValueViewStep
	{
		/// <summary>
		/// Set after the first accepted key, so the step moves to the next view at most once.
		/// </summary>
		private bool inputDone = false;

		public InsertEmailPhotoSourceDirectoryKeyViewStep()
		{
			this.Title = "S_Config_Settings_EmailPhotoSource";
			this.ForceHideGoingBack = true;
		}

		protected override string GetHeader()
		{
			String text = LocManager.GetString("S_Views_InsertEmailPhotoSourceDirectoryKey_Header");
			// Example: the template "Send to %email%|Wait %days%" becomes "1. Send to
			// [B]address[/B]" and "2. Wait N" on separate lines.
			text = text.Replace("%email%", "[B]" + DiLandApp.Core.Settings.EmailPhotoSourceEmail + "[/B]");
			text = text.Replace("%days%", DiLandApp.Core.Settings.EmailPhotoSourceNumberOfDaysBeforeEmailsElimination.ToString());
			String[] lines = text.Split('|');
			for (int i = 0; i < lines.Length; ++i)
			{
				lines[i] = (i + 1) + ". " + lines[i];
			}
			return string.Join(Environment.NewLine, lines);
		}

		protected override InputValueType GetInputValueType()
		{
			return InputValueType.Text;
		}

		protected override bool OnInputValue(DependencyObject owner, string value)
		{
			// Null input becomes empty, and the key is cut with Left(12) before the lookup.
			String directoryKey = (value ?? "").Left(12);
			EmailPhotoSourceManager manager = DiLandApp.Core.EmailPhotoSourceManager;
			if (manager.DirectoryExists(directoryKey))
			{
				Logger.Info("InsertEmailPhotoSourceDirectoryKeyViewStep.OnInputValue.OK");
				this.ViewNavigator.ViewState.EmailPhotoSourceDirectoryKey = directoryKey;
				// A later valid entry still updates the stored key but does not activate the next
				// view a second time.
				if (inputDone)
				{
					return false;
				}
				inputDone = true;
				this.ViewNavigator.ActivateNextView();
			}
			else
			{
				// An unknown key shows the message under the password-is-wrong key and leaves the
				// user on this step.
				ViewUtils.DisplayMessage(this.View, "S_Views_ProcessConfirmation_PasswordIsWrong", null);
			}
			
			// Always returns false, on success and on failure.
			return false;
		}
	}
}
