using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using ValnoRa.Base;
using ValnoRa.Base.Commanding;
using ValnoRa.Base.Imaging;
using ValnoRa.Base.WindowsApp.Navigation;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.DiLand.OrderCreation.MediaLoading;
using ValnoRa.DiLand.OrderCreation.Navigation;
using ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps;
using ValnoRa.DiLand.OrderCreation.Navigation.ViewTasks;
using ValnoRa.DiLand.OrderCreation.Navigation.Views;
using ValnoRa.DiLand.WindowsApp.Converters;
using Xunit;

namespace OrderCreation.Tests
{
	/// <summary>
	/// The view tasks: the kiosk's start-up flow and a product order flow, as the
	/// navigator gets their steps; the edit-photos commands applied to a photo.
	/// </summary>
	public class ViewTasksTests
	{
		static ViewTasksTests()
		{
			WpfStandIn.Install();
		}

		/// <summary>The steps of the task and of the tasks it chains, as the navigator adds them, up to the named one.</summary>
		private static List<ViewStep<OrderViewState>> StepsUpTo(ViewTask<OrderViewState> task, OrderViewState state, string last)
		{
			var steps = new List<ViewStep<OrderViewState>>();
			for (; task != null && !steps.Any(x => x.GetType().Name == last); task = task.GetNextViewTask())
			{
				typeof(ViewTask<OrderViewState>).GetProperty("ViewState").SetValue(task, state, null);
				task.AddViewSteps(steps.Add);
			}
			return steps.Take(steps.FindIndex(x => x.GetType().Name == last) + 1).ToList();
		}

		[Fact]
		public void AFreshKioskInstallationIsSetUpBeforeItsActivationWhichRefusesWithoutLicence()
		{
			var core = TestKiosk.Core;
			core.LocalSettings.IsFirstExecution = true;
			core.LicenseSettings.ActivationCode = null;
			var state = new OrderViewState();

			var steps = StepsUpTo(new DiLandKioskApplicationViewTask(), state, "VerifyAndInitializeApplicationActivationViewStep");

			Assert.Equal(new[]
			{
				"StartingApplicationViewStep", "SoftwareUsageTermsAndAgreementViewStep", "SoftwarePrivacyPolicyAgreementViewStep",
				"SelectDefaultLanguageViewStep", "IntroductionToDiLandKioskFirstExecutionViewStep", "SelectRepositoryNameViewStep",
				"SelectKioskTouchModeViewStep", "SelectCardReaderModelViewStep", "SelectDiscReaderModelViewStep",
				"SelectExternalRepositoryViewStep", "SelectKioskRunModeViewStep", "FinalizeDiLandKioskFirstExecutionViewStep",
				"SaveFirstExecutionConfigurationViewStep", "AutoImportLanrenexZeroConfigurationViewStep",
				"ManualImportLanrenexZeroConfigurationViewStep", "SwitchToDisplaySettingsViewStep", "RestartAfterConfigurationViewStep",
				"VerifyIfFixWmiIssueShouldBeExecutedViewStep", "VerifyIfTheSystemMustBeRestartedViewStep", "PerformBiosUpdateViewStep",
				"BackupOrRestoreLicenseSettingsViewStep", "BackupAndRestoreHardwareKeysViewStep",
				"VerifyAndInitializeApplicationActivationViewStep"
			}, steps.Select(x => x.GetType().Name));

			// Passed over while the state says activated; on an installation with no licence the
			// licence manager the check runs refuses, and the check shows itself. Here (Mono has no
			// WMI) the machine id cannot be read: the WMI step before it shows, with quitting as its
			// only way out.
			var wmi = steps.Single(x => x is VerifyIfFixWmiIssueShouldBeExecutedViewStep);
			var verify = steps.Last();
			state.IsSoftwareActivated = true;
			TestKiosk.Navigate(state, wmi, verify);
			Assert.False(verify.DisplayGoingForward());
			Assert.False(TestKiosk.LicenseManagerOf("Machine").VerifyActivation());
			state.IsSoftwareActivated = false;
			Assert.True(verify.DisplayGoingForward());
			wmi.PassThrough();
			Assert.True(wmi.DisplayGoingForward());
			Assert.Equal(new[] { "S_Buttons_QuitApplication" }, ((IEnumerable<NextOperationItem>)TestKiosk.Call(wmi, "GetNextOperationItems")).Select(x => x.Name));
		}

		[Fact]
		public void AnAddedProductGoesFromItsChoiceThroughPhotoEditingToTheOrderSummary()
		{
			var core = TestKiosk.Core;
			var state = new OrderViewState();

			var steps = StepsUpTo(new AddProductViewTask(AddPhotosMode.CurrentPhotoSource), state, "OrderSummaryViewStep")
				.Select(x => x.GetType().Name).ToList();

			Assert.Equal(new[]
			{
				"ConfirmCurrentPhotosViewStep", "SelectPhotosViewStep", "SelectProductViewStep", "SelectPaperTypeViewStep",
				"SelectIDPhotoCardGraphicViewStep", "SelectProductFrameViewStep", "SelectFitOrFillViewStep",
				"FitOrFillImagesWarningViewStep", "SetProductToSelectedPhotosViewStep"
			}, steps.Take(9));
			// The photos are edited before the order is completed, whose summary comes after the
			// shipping and price steps.
			Assert.Equal(core.SystemSettings.IsLanrenex ? "LanrenexEditPhotosViewStep" : "EditPhotosViewStep", steps[9]);
			Assert.Equal(new[] { "SelectShippingMethodViewStep", "UpdateOrderProductPricesViewStep", "OrderSummaryViewStep" },
				steps.Skip(10).Where(x => x == "SelectShippingMethodViewStep" || x == "UpdateOrderProductPricesViewStep" || x == "OrderSummaryViewStep"));
		}

		[Fact]
		public void TheEditPhotosCommandsByNameApplyEffectsToAPhotoAndItsHistoryUndoesThem()
		{
			var core = TestKiosk.Core;

			// The view gives its registry its commands when built, the registry takes them in when the
			// view is loaded and runs one by the name a key or button sends. WPF does not run here: the
			// registry is made without its WPF owner and the view without its window.
			var registry = (CommandRegistry)FormatterServices.GetUninitializedObject(typeof(CommandRegistry));
			var onLoaded = new List<Action>();
			var commands = new Dictionary<string, Command>();
			typeof(CommandRegistry).GetField("registerCommandActions", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(registry, onLoaded);
			typeof(CommandRegistry).GetField("registeredCommands", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(registry, commands);
			typeof(EditPhotosView).GetMethod("RegisterCommands", BindingFlags.Instance | BindingFlags.NonPublic)
				.Invoke(FormatterServices.GetUninitializedObject(typeof(EditPhotosView)), new object[] { registry });
			onLoaded.ForEach(x => x());
			// The names the view's keys, its photo control and its correction rows send are all there.
			Assert.Empty(new[] { "IncrementBrightness", "DecrementBrightness", "IncrementR", "DecrementB", "BlackAndWhite", "Sepia",
				"ReloadChangesFromHistory", "RotateLeft", "ApplyCrop", "MoveToNextPhoto",
				"IncrementLanrenexMaticJadeTransferEnhancementIntensity", "DecrementLanrenexMaticJadeContrastEnhancementIntensity" }.Except(commands.Keys));

			// The command bodies find the selected photos through the window's navigator (WPF's
			// visual tree): what they call on each photo is called here on a photo of an order.
			string file = Path.Combine(TestKiosk.Root, Guid.NewGuid().ToString("N") + ".jpg");
			using (var bitmap = new Bitmap(64, 48))
				bitmap.Save(file, ImageFormat.Jpeg);
			var photo = new FilePhotoItem(new Order(new OrderViewState().UnitOfWork), file, null);
			int brightnessStep = core.Settings.BrightnessCorrectionStep;
			core.Settings.BrightnessCorrectionStep = 3;
			try
			{
				// "IncrementBrightness" twice adds two steps of the configured size; "Sepia" toggles.
				for (int i = 0; i < 2; i++)
					photo.EnqueueCommand(new ImageCommand(ImageEffect.Brightness, core.Settings.GetCorrectionStep(ImageEffect.Brightness, 1)));
				photo.ToggleCommand(new ImageCommand(ImageEffect.Sepia, 1));
				Assert.Equal(new[] { "Brightness 3", "Brightness 3", "Sepia 1" }, photo.Commands.Select(x => x.Effect + " " + x.Value));
				// The correction rows read each effect's steps summed; a check row's converter, applied or not.
				Assert.Equal(6, photo.CorrectionValueBrightness);
				var content = new CorrectionValueContentConverter();
				Assert.Equal(new object[] { "\u2714", "-" }, new object[] { photo.CorrectionValueBrightness, photo.CorrectionValueColorProfileToUse }.Select(x => content.Convert(x, typeof(object), null, null)));
				photo.ToggleCommand(new ImageCommand(ImageEffect.Sepia, 1));
				Assert.DoesNotContain(photo.Commands, x => x.Effect == ImageEffect.Sepia);

				// "ReloadChangesFromHistory" goes back one change at a time, to the photo as loaded.
				photo.ReloadChangesFromHistory();
				Assert.Equal(ImageEffect.Sepia, photo.Commands.Last().Effect);
				for (int i = 0; i < 4; i++)
					photo.ReloadChangesFromHistory();
				Assert.Empty(photo.Commands);
			}
			finally
			{
				core.Settings.BrightnessCorrectionStep = brightnessStep;
			}
		}
	}
}
