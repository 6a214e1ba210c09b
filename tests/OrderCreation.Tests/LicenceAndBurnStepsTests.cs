using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ValnoRa.Base;
using ValnoRa.Base.Jobs;
using ValnoRa.Base.WindowsApp.Navigation;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.DiLand.OrderCreation.Navigation;
using ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps;
using ValnoRa.DiLand.OrderCreation.Navigation.ViewTasks;
using ValnoRa.DiLand.OrderCreation.Navigation.Views;
using ValnoRa.DiLand.WindowsApp;
using Xunit;

namespace OrderCreation.Tests
{
	/// <summary>
	/// The licence steps of the start-up flow on an installation with no licence, and the burn
	/// steps up to the burner.
	/// </summary>
	public class LicenceAndBurnStepsTests
	{
		static LicenceAndBurnStepsTests()
		{
			WpfStandIn.Install();
		}

		/// <summary>
		/// The machine's common data folder, for a test whose step writes there: the named folders
		/// it makes are removed after the test (a name may hold a backslash, as the code writes it).
		/// </summary>
		private static void WithCommonData(Action<string> test, params string[] names)
		{
			var common = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
			var made = names.Select(x => Path.Combine(common, x)).Where(x => !Directory.Exists(x)).ToList();
			try
			{
				test(common);
			}
			finally
			{
				foreach (var folder in made.Where(Directory.Exists))
					Directory.Delete(folder, true);
			}
		}

		[Fact]
		public void WithNoLicenceTheDemoOrActivationChoiceIsOfferedAndTheDemoIsChosen()
		{
			var core = TestKiosk.Core;
			core.LicenseSettings.ActivationCode = null;
			var state = new OrderViewState();
			var choose = new ChooseDemoOrApplicationActivationModeViewStep();
			var connectKey = new ConnectHardwareKeyViewStep(true);
			var invalid = new DisplayInvalidActivationMessageViewStep();
			TestKiosk.Navigate(state, choose, connectKey, invalid);

			Assert.True(choose.DisplayGoingForward());
			Assert.True(connectKey.DisplayGoingForward());
			Assert.False(invalid.DisplayGoingForward());

			var operations = ((IEnumerable<NextOperationItem>)TestKiosk.Call(choose, "GetNextOperationItems")).ToList();
			Assert.Equal(new[] { "S_Views_VerifyApplicationActivation_EnterInDemoMode", "S_Views_VerifyApplicationActivation_EnterInActivationMode" }, operations.Select(x => x.Name));
			// The navigator then moves on: hidden, the licence steps (their content is WPF) are passed over.
			state.IsSoftwareActivated = true;
			operations[0].Action();
			Assert.True(state.EnterInDemoMode);

			// A backup of a hardware key's licence hides the demo choice.
			File.WriteAllText(core.FileSystemEntries.HardwareKeysDirectory.GetChildFile("Key.dat").FullName, "backup");
			try
			{
				Assert.False(choose.DisplayGoingForward());
			}
			finally
			{
				File.Delete(core.FileSystemEntries.HardwareKeysDirectory.GetChildFile("Key.dat").FullName);
			}
		}

		[Fact]
		public void AWrongActivationCodeIsRefusedAndOnTheInvalidListItsMessageIsShown()
		{
			var core = TestKiosk.Core;
			const string code = "123456789012345678901234";
			core.LicenseSettings.ActivationCode = code;
			core.LicenseSettings.Save();
			try
			{
				var state = new OrderViewState();
				var choose = new ChooseDemoOrApplicationActivationModeViewStep();
				var connectKey = new ConnectHardwareKeyViewStep(true);
				var invalid = new DisplayInvalidActivationMessageViewStep();
				TestKiosk.Navigate(state, choose, connectKey, invalid);

				// The licence manager the activation check runs refuses the code, which leaves the
				// kiosk not activated.
				Assert.False(TestKiosk.LicenseManagerOf("machine").VerifyActivation());
				Assert.False(choose.DisplayGoingForward());
				Assert.True(connectKey.DisplayGoingForward());
				Assert.False(invalid.DisplayGoingForward());

				WithCommonData(common =>
				{
					Directory.CreateDirectory(Path.Combine(common, "Northbridge Imaging", "Shared"));
					File.WriteAllText(Path.Combine(common, "Northbridge Imaging", "Shared", "InvalidActs.dat"), "0000;" + code.Hash());
					Assert.True(invalid.DisplayGoingForward());
					Assert.Equal("S_Views_InvalidActivation_Message", TestKiosk.Call(invalid, "GetMessage"));
				}, "Northbridge Imaging");
			}
			finally
			{
				core.LicenseSettings.ActivationCode = null;
				core.LicenseSettings.Save();
			}
		}

		[Fact]
		public void TheLicenceFileIsBackedUpAndRestoredWhenMissing()
		{
			var core = TestKiosk.Core;
			var licenseFile = core.FileSystemEntries.LicenseFile;
			var job = (Job)TestKiosk.Call(new BackupOrRestoreLicenseSettingsViewStep(), "GetJob");
			WithCommonData(common =>
			{
				File.WriteAllText(licenseFile.FullName, "licence");
				job.Execute();
				var backup = Path.Combine(common, @"DrabeFen\Programs", core.SystemSettings.GetLicenseOrApplicationId(), licenseFile.Name);
				Assert.Equal("licence", File.ReadAllText(backup));

				File.Delete(licenseFile.FullName);
				job.Execute();
				Assert.Equal("licence", File.ReadAllText(licenseFile.FullName));
				core.LicenseSettings.Save();
			}, "DrabeFen", @"DrabeFen\Programs");
		}

		[Fact]
		public void TheFilesToBurnAreSharedIntoDiscFolders()
		{
			var core = TestKiosk.Core;
			var state = new OrderViewState();
			state.Order = new Order(state.UnitOfWork);
			for (int i = 0; i < 3; i++)
				File.WriteAllText(state.Order.BurnTempDirectory.GetChildFile("Photo" + i + ".jpg").FullName, new string('x', 1000));
			state.Order.BurnDirectory.GetChildDirectory("Disc_9");

			var copy = new CopyBurnTempDirectoryContentInDiscsToBurnViewStep();
			TestKiosk.Navigate(state, copy);
			((Job)TestKiosk.Call(copy, "GetJob")).Execute();

			var discs = state.Order.BurnDirectory.GetDirectories("*");
			Assert.Equal(new[] { "Disc_1" }, discs.Select(x => x.Name));
			Assert.Equal(3, discs.Single().GetFiles("*").Count);
		}
	}
}
