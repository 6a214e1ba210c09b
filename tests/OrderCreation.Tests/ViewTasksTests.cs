using System;
using System.Collections.Generic;
using System.Linq;
using ValnoRa.Base.WindowsApp.Navigation;
using ValnoRa.DiLand.OrderCreation.Navigation;
using ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps;
using ValnoRa.DiLand.OrderCreation.Navigation.ViewTasks;
using ValnoRa.DiLand.OrderCreation.Navigation.Views;
using Xunit;

namespace OrderCreation.Tests
{
	/// <summary>
	/// The view tasks (issue 27): the kiosk's start-up flow and a product order flow, as the
	/// navigator gets their steps.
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

			// Passed over while the state says activated; run on an installation with no licence, the
			// check leaves the kiosk not activated and shows itself. Here (Mono has no WMI) the
			// machine id cannot be read: the WMI step before it shows, with quitting as its only way
			// out, and the check's job fails (ExecuteJobView then starts the fatal error task).
			var wmi = steps.Single(x => x is VerifyIfFixWmiIssueShouldBeExecutedViewStep);
			var verify = steps.Last();
			state.IsSoftwareActivated = true;
			TestKiosk.Navigate(state, wmi, verify);
			Assert.False(verify.DisplayGoingForward());
			state.IsSoftwareActivated = false;
			Assert.False(((ExecuteJobViewStep)verify).GetJobInternal().Execute().Succedeed);
			Assert.False(state.IsSoftwareActivated);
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
	}
}
