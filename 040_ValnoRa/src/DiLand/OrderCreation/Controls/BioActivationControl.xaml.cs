/*
 * Lets the user activate or deactivate a Bio license kept as neuro.lic in the application base
 * directory, either online or by exchanging files. The constructor binds five command names to
 * private handlers through a CommandRegistry. It then shows one of two panels, chosen once from
 * DiLandApp.Core.IsBioLicensed. Both serial-number flows validate the typed text with
 * ConvertTypedSerialNumberToBioSerialNumber before calling NLicenseHelper. A successful import,
 * activation or online deactivation ends with a message whose OK callback restarts the
 * application.
 */
namespace ValnoRa.DiLand.OrderCreation.Controls
{
	using System;
	using System.IO;
	using System.Windows;
	using System.Windows.Controls;

	using ValnoRa.Base;
	using ValnoRa.Base.Commanding;
	using ValnoRa.Base.IO;
	using ValnoRa.Base.Utils;
	using ValnoRa.DiLand.WindowsApp;
	using ValnoRa.DiLand.WindowsApp.Helpers;
	using ValnoRa.DiLand.OrderCreation.Navigation;

	public partial class BioActivationControl: UserControl
	{
		/// <summary>
		/// Holds the registry that maps the five command names to this control's handlers.
		/// </summary>
		private readonly CommandRegistry registry;

		public BioActivationControl()
		{
			this.InitializeComponent();

			this.registry = new CommandRegistry(this);

			this.registry.Register("BioImportLicenseForOfflineActivation", this.BioImportLicenseForOfflineActivation);
			this.registry.Register("BioObtainFileForOfflineActivation", this.BioObtainFileForOfflineActivation);
			this.registry.Register("BioOnlineActivation", this.BioOnlineActivation);
			this.registry.Register("BioOnlineDeactivation", this.BioOnlineDeactivation);
			this.registry.Register("BioOfflineDeactivation", this.BioOfflineDeactivation);
			
			// Both panels are collapsed first so that exactly one, chosen by the license state
			// below, ends up visible.
			this.ActivationPanel.Visibility = Visibility.Collapsed;
			this.DeactivationPanel.Visibility = Visibility.Collapsed;

			if (DiLandApp.Core.IsBioLicensed)
			{
				this.DeactivationPanel.Visibility = Visibility.Visible;
			}
			else
			{
				this.ActivationPanel.Visibility = Visibility.Visible;
			}
		}
		
		private void BioImportLicenseForOfflineActivation()
		{
			try
			{
				// A null result means no file was chosen, and nothing is copied or saved.
				var file = DialogUtils.SelectFileToOpen("BioMachineId", "neuro.lic|neuro.lic", null);
				if (file != null)
				{
					// The chosen file overwrites any existing neuro.lic in the base directory.
					// SaveNeuroLic gets that copy's path, which is the same file the deactivation
					// handlers later read.
					var filePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "neuro.lic");
					File.Copy(file.FullName, filePath, true);

					NLicenseHelper.SaveNeuroLic(filePath);

					// The panel choice is made only in the constructor, so a restart from the OK
					// callback is what brings the new license state into view.
					ViewUtils.ShowMessage(this, "S_Messages_RestartApplicationIsRequired", MessageBoxButton.OK, r => DiLandApp.Core.RestartApplication());
				}
			}
			catch (Exception ex)
			{
				DialogUtils.ShowException(this, ex);
			}
		}

		private void BioObtainFileForOfflineActivation()
		{
			try
			{
				var content = new InputControl(String.Empty);
				Action okAction = () =>
				{
					// An invalid code shows a message and returns before any id is generated or
					// any file is written.
					var typedSerialNumber = ConvertTypedSerialNumberToBioSerialNumber(content.TypedText);
					if (StringUtils.IsNullOrEmpty(typedSerialNumber))
					{
						ViewUtils.ShowMessage(this, "S_Messages_LicenseCodeIsNotValid", MessageBoxButton.OK, result =>
						{
						});
						return;
					}

					var id = NLicenseHelper.GenerateId(typedSerialNumber);

					// The id is first written to BioMachineId.txt in the base directory and then
					// copied to the user's chosen location. Cancelling the save dialog leaves only
					// the base-directory copy.
					var filePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "BioMachineId.txt");
					File.WriteAllText(filePath, id);

					var file = DialogUtils.SelectFileToSave("BioMachineId", "BioMachineId.txt");
					if (file != null)
					{
						File.Copy(filePath, file.FullName, true);
					}
				};

				ViewUtils.OpenDialog(this, "S_Bio_SerialNumber", content, okAction);
			}
			catch (Exception ex)
			{
				DialogUtils.ShowException(this, ex);
			}
		}

		private void BioOfflineDeactivation()
		{
			try
			{
				ViewUtils.ExecuteProtectedAction(this, "bio1600", () =>
				{
					string neuroLic = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "neuro.lic");
					string zipFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "OfflineDeactivation.zip");

					// File.ReadAllText throws if neuro.lic is missing, and this happens before the
					// save dialog appears.
					var neuroLicString = File.ReadAllText(neuroLic);

					var file = DialogUtils.SelectFileToSave("OfflineDeactivation", "OfflineDeactivation.zip");
					if (file != null)
					{
						var deactivationId = NLicenseHelper.GenerateDeactivationIdForLicense(neuroLicString);

						// A temporary directory is filled with a copy of neuro.lic and
						// DeactivationIdForLicense.txt. Its contents are zipped into
						// OfflineDeactivation.zip in the base directory, and that zip is copied to
						// the chosen target.
						TemporaryContext context = new TemporaryContext();
						var directory = context.GetDirectory();

						var neuroLicFile = directory.GetChildFile("neuro.lic");
						var deactivationIdForLicenseFile = directory.GetChildFile("DeactivationIdForLicense.txt");

						File.Copy(neuroLic, neuroLicFile.FullName, true);
						File.WriteAllText(deactivationIdForLicenseFile.FullName, deactivationId);

						ZipUtils.ZipDirectoryContent(zipFile, directory.FullName, 9);

						File.Copy(zipFile, file.FullName, true);
					}
				});
			}
			catch (Exception ex)
			{
				DialogUtils.ShowException(this, ex);
			}
		}

		private void BioOnlineActivation()
		{
			try
			{
				// Connectivity is checked before the serial-number dialog opens, so when offline
				// the user only sees the message.
				if (!NetUtils.CheckForInternetConnection())
				{
					ViewUtils.ShowMessage(this, "S_Messages_CheckForInternetConnection", MessageBoxButton.OK, result =>
					{
					});

					return;
				}

				var content = new InputControl(String.Empty);
				Action okAction = () =>
				{
					var typedSerialNumber = ConvertTypedSerialNumberToBioSerialNumber(content.TypedText);
					if (StringUtils.IsNullOrEmpty(typedSerialNumber))
					{
						ViewUtils.ShowMessage(this, "S_Messages_LicenseCodeIsNotValid", MessageBoxButton.OK, result =>
						{
						});

						return;
					}

					NLicenseHelper.ActivateBySerialNumber(typedSerialNumber);

					ViewUtils.ShowMessage(this, "S_Messages_RestartApplicationIsRequired", MessageBoxButton.OK, r => DiLandApp.Core.RestartApplication());
				};

				ViewUtils.OpenDialog(this, "S_Bio_SerialNumber", content, okAction);
			}
			catch (Exception ex)
			{
				DialogUtils.ShowException(this, ex);
			}
		}

		private void BioOnlineDeactivation()
		{
			try
			{
				if (!NetUtils.CheckForInternetConnection())
				{
					ViewUtils.ShowMessage(this, "S_Messages_CheckForInternetConnection", MessageBoxButton.OK, result =>
					{
					});

					return;
				}

				ViewUtils.ExecuteProtectedAction(this, "bio1600", () =>
				{
					string neuroLic = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "neuro.lic");

					var neuroLicString = File.ReadAllText(neuroLic);

					// A null or empty result counts as success: the local neuro.lic is deleted and
					// a restart follows. Any other text is shown as an error, and the license file
					// is kept.
					var result = NLicenseHelper.DeactivateOnline(neuroLicString);

					if (StringUtils.IsNullOrEmpty(result))
					{
						File.Delete(neuroLic);
						ViewUtils.ShowMessage(this, "S_Messages_RestartApplicationIsRequired", MessageBoxButton.OK, r => DiLandApp.Core.RestartApplication());
					}
					else
					{
						DialogUtils.ShowError(this, result);
					}
				});
			}
			catch (Exception ex)
			{
				DialogUtils.ShowException(this, ex);
			}
		}

		/// <summary>
		/// Shows the given message and closes the hosting dialog from the message's OK callback.
		/// </summary>
		private void CloseWithMessage(string message)
		{
			ViewUtils.ShowMessage(this, message, MessageBoxButton.OK, result =>
			{
				ViewUtils.CloseDialog(this);
			});
		}

		/// <summary>
		/// Splits typed text into a serial part and a four-character check. It returns the
		/// uppercased serial when the check equals the first four characters of StringUtils.Hash of
		/// that serial, and null otherwise.
		/// </summary>
		private string ConvertTypedSerialNumberToBioSerialNumber(string typedValue)
		{
			if (StringUtils.IsNullOrEmpty(typedValue))
			{
				return null;
			}

			// Five or fewer characters cannot hold a serial, one skipped separator character and a
			// four-character check.
			if (typedValue.Length <= 5)
			{
				return null;
			}

			typedValue = typedValue.ToUpperInvariant();

			// Example: "abcde-1a2b" becomes "ABCDE-1A2B" (length 10). Here sn is indices 0–4,
			// "ABCDE", the check is indices 6–9, "1A2B", and index 5, the '-', is never examined.
			var sn = typedValue.Substring(0, typedValue.Length - 5);
			var hashStringValue = typedValue.Substring(typedValue.Length - 4, 4);
				
			// The serial is hashed after uppercasing, so letter case in the typed serial does not
			// change the expected check.
			var checkHashStringValue = StringUtils.Hash(sn).Substring(0, 4);

			if (String.Equals(hashStringValue, checkHashStringValue, StringComparison.OrdinalIgnoreCase))
			{
				return sn;
			}

			return null;
		}
	}
}
