/*
 * Shows terms text that the user must accept during order creation, and handles the two commands
 * it registers. The text property picks its value in a fixed order: text passed to the
 * constructor, then a per-language file from the texts directory, then a localized string chosen
 * by system settings. Continue and Cancel each run a callback when the caller supplied one.
 * Continue still advances to the next view afterwards. Cancel starts a cancel-order task only when
 * no callback exists.
 */
namespace ValnoRa.DiLand.OrderCreation.Navigation.Views
{
	using ValnoRa.Base;
	using ValnoRa.Base.Commanding;
	using static ValnoRa.Base.Lang;
	using ValnoRa.Base.WindowsApp.Navigation;
	using ValnoRa.DiLand.OrderCreation.Navigation.ViewTasks;
	using ValnoRa.DiLand.WindowsApp;
	using System;
	using System.IO;
	using System.Windows;
	using System.Windows.Controls;

	public class AcceptTermsAndAgreementView : OrderViewBase
	{
		private readonly string content;

		private readonly Action onCancel;

		private readonly Action onConfirm;

		static AcceptTermsAndAgreementView()
		{
			DefaultStyleKeyProperty.OverrideMetadata(typeof(AcceptTermsAndAgreementView), 
				new FrameworkPropertyMetadata(typeof(AcceptTermsAndAgreementView)));
		}


		/// <summary>
		/// Every argument is optional, and null for any of them selects the built-in behaviour of
		/// the property or command that uses it.
		/// </summary>
		public AcceptTermsAndAgreementView(string content = null, Action onConfirm = null, Action onCancel = null)
			: base(null)
		{
			this.ActivatePreviousViewVisibility = Visibility.Visible;
			this.content = content;
			this.onConfirm = onConfirm;
			this.onCancel = onCancel;
		}


		public Visibility ActivatePreviousViewVisibility { get; set; }

		public string TermsAndAgreement
		{
			get
			{
				if (this.content != null)
				{
					return this.content;
				}

				// Reached only when no text was passed in, so a non-empty custom file overrides
				// every settings-based choice below.
				var customText = this.GetCustomText();
				if (customText.HasContent())
				{
					return customText;
				}

				if (DiLandApp.Core.SystemSettings.IsDSTmini)
				{
					return LocManager.GetString("S_Views_AcceptTermsAndAgreement_DNPPIE_Content");
				}
				else if (DiLandApp.Core.SystemSettings.IsSLProOrDSLab)
				{
					return LocManager.GetString("S_Views_AcceptTermsAndAgreement_DNPPIE_Content");
				}
				else if (DiLandApp.Core.SystemSettings.IsDSTL)
				{
					return LocManager.GetString("S_Views_AcceptTermsAndAgreement_Content", "Northwind Photo Company");
				}
				else if (DiLandApp.Core.SystemSettings.TermsAndAgreementCompanyName.HasContent())
				{
					return LocManager.GetString("S_Views_AcceptTermsAndAgreement_Content", DiLandApp.Core.SystemSettings.TermsAndAgreementCompanyName);
				}
				else
				{
					return LocManager.GetString("S_Views_AcceptTermsAndAgreement_DNPPIE_Content");
				}
			}
		}


		protected override void RegisterCommands(CommandRegistry r)
		{
			base.RegisterCommands(r);

			r.Register("Continue", this.Continue);
			r.Register("Cancel", this.Cancel);
		}

		private void Cancel()
		{
			if (this.onCancel != null)
				this.onCancel();
			else
				this.ViewNavigator.StartTask(new CancelOrderViewTask(CancelOrderReason.Cancelled), true, true);
		}

		private void Continue()
		{
			if (this.onConfirm != null)
				this.onConfirm();

			this.ViewNavigator.ActivateNextView();
		}

		private string GetCustomText()
		{
			var folder = DiLandApp.Core.FileSystemEntries.TextsDirectory.GetChildDirectory("TermsAndAgreements");
			// Lookup order is the current language, then "en", then "fr", and the first existing
			// file is read in full. For example, with current language "de" and only en.txt
			// present, en.txt is returned; with no file at all the method returns null.
			string[] LANGS = new string[] { LocManager.CurrentLanguage, "en", "fr" };
			foreach (var lang in LANGS)
			{
				var file = folder.GetChildFile(lang + ".txt");
				if (file.Exists)
					return File.ReadAllText(file.FullName);
			}

			return null;
		}
	}
}
