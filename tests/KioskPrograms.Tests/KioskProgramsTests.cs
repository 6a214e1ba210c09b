using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Resources;
using System.Runtime.Serialization;
using System.Text;
using ValnoRa.Base;
using ValnoRa.Base.Jobs;
using ValnoRa.Base.WindowsApp;
using ValnoRa.Base.WindowsApp.IO;
using ValnoRa.Base.WindowsApp.Navigation;
using ValnoRa.DiLand.OrderCreation.Navigation;
using ValnoRa.DiLand.OrderCreation.Navigation.ViewTasks;
using ValnoRa.DiLand.WindowsApp;
using Xunit;

[assembly: Xunit.TestFramework("WpfStandInFramework", "KioskPrograms.Tests")]

namespace KioskPrograms.Tests
{
	/// <summary>
	/// The two kiosk programs, PrintTool (016) and DiLand Home (023), below their WPF
	/// window: each program's DiLandAppCore, and the two view tasks its GetMainView hands to the
	/// navigator (GetMainView itself builds a WPF control, which Mono cannot make: the tasks are
	/// made here as it makes them).
	/// </summary>
	public class KioskProgramsTests
	{
		private static readonly string Root = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"))).FullName;
		private static readonly string Folder = Path.GetDirectoryName(typeof(KioskProgramsTests).Assembly.Location);
		private static DiLandAppCoreBase kiosk;

		static KioskProgramsTests()
		{
			WpfStandIn.Install();
		}

		/// <summary>A file of 046's WPF resources.</summary>
		internal static Stream ReadWpfResource(string name)
		{
			var assembly = typeof(DiLandAppCoreBase).Assembly;
			using (var reader = new ResourceReader(assembly.GetManifestResourceStream(assembly.GetName().Name + ".g.resources")))
				return (Stream)reader.Cast<DictionaryEntry>().First(x => (string)x.Key == name).Value;
		}

		private static void Set(Type type, object target, string name, object value)
		{
			type.GetProperty(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).SetValue(target, value, null);
		}

		/// <summary>
		/// The program's DiLandAppCore as DiLandApp.Core, made without its constructor (which reads
		/// the WPF application's resources), on the start-up settings the program ships. The first
		/// is set up as the start sets it up (AppCoreBase's file system and job processors as its
		/// CreateBaseApplicationServices makes them, settings, licence, data layer and services in
		/// a temp folder); a later one takes that state over.
		/// </summary>
		private static DiLandAppCoreBase Kiosk(string program)
		{
			var core = (DiLandAppCoreBase)FormatterServices.GetUninitializedObject(Type.GetType(program, true));
			if (kiosk != null)
			{
				for (var type = typeof(DiLandAppCoreBase); type != typeof(object); type = type.BaseType)
					foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
						field.SetValue(core, field.GetValue(kiosk));
				typeof(DiLandApp).GetField("core", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
				return DiLandApp.Core = kiosk = core;
			}
			Environment.SetEnvironmentVariable("XDG_DATA_HOME", Root);
			Set(typeof(DiLandAppCoreBase), core, "StartupSettings", new AppStartupSettings(Path.Combine(Folder, "StartupSettings.txt")));
			Set(typeof(DiLandAppCoreBase), core, "SystemSettings", new AppSystemSettings(ReadWpfResource("applicationconfigurations/" + core.StartupSettings.ApplicationId.ToLowerInvariant() + ".xml")));
			DiLandApp.Core = core;
			string fileSystem = new StreamReader(ReadWpfResource("filesystem.xml")).ReadToEnd().Replace("Type=\"Program\" Path=\"\"", "Type=\"Program\" Path=\"" + Folder + "\"");
			Set(typeof(AppCoreBase), core, "FileSystem", FileSystem.Load(new MemoryStream(Encoding.UTF8.GetBytes(fileSystem))));
			Set(typeof(AppCoreBase), core, "DefaultJobProcessor", new JobProcessor());
			Set(typeof(AppCoreBase), core, "LowPriorityJobProcessor", new JobProcessor());
			Set(typeof(AppCoreBase), core, "MultiJobProcessor", new MultiJobProcessor());
			Set(typeof(DiLandAppCoreBase), core, "FileSystemEntries", new AppFileSystemEntries(core.FileSystem));
			ServiceManager.AddService(new ValnoRa.Base.StarBurnTools.StarBurnBurningService());
			Set(typeof(DiLandAppCoreBase), core, "Settings", new AppSettings(core.FileSystemEntries.SettingsFile.FullName));
			Set(typeof(DiLandAppCoreBase), core, "Features", new AppFeatures(core.SystemSettings.GetProps()));
			Set(typeof(DiLandAppCoreBase), core, "LocalSettings", new AppLocalSettings(core.FileSystemEntries.LocalSettingsFile.FullName));
			Set(typeof(DiLandAppCoreBase), core, "LicenseSettings", new AppLicenseSettings(core.FileSystemEntries.LicenseFile.FullName));
			typeof(DiLandAppCoreBase).GetMethod("CreateDataLayer", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(core, null);
			typeof(DiLandAppCoreBase).GetMethod("CreateApplicationServices", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(core, null);
			return kiosk = core;
		}

		/// <summary>The names of the steps a task adds, then the name of the task that follows it.</summary>
		private static string[] Steps(ViewTask<OrderViewState> task, OrderViewState state)
		{
			typeof(ViewTask<OrderViewState>).GetProperty("ViewState").SetValue(task, state, null);
			var steps = new List<string>();
			task.AddViewSteps(x => steps.Add(x.GetType().Name));
			steps.Add(task.GetNextViewTask().GetType().Name);
			return steps.ToArray();
		}

		/// <summary>
		/// The application task starts the kiosk, and its first activation check shows itself: on an
		/// installation with no licence the program's licence manager that the check runs refuses
		/// (on a given machine id: Mono's WMI reads none).
		/// </summary>
		private static void StartsAndRefusesWithoutLicence(ViewTask<OrderViewState> task, OrderViewState state)
		{
			DiLandApp.Core.LicenseSettings.ActivationCode = null;
			typeof(ViewTask<OrderViewState>).GetProperty("ViewState").SetValue(task, state, null);
			var steps = new List<ViewStep<OrderViewState>>();
			task.AddViewSteps(steps.Add);
			var verify = steps.First(x => x.GetType().Name == "VerifyAndInitializeApplicationActivationViewStep");
			Assert.Equal("StartingApplicationViewStep", steps[0].GetType().Name);

			var licenseManager = DiLandApp.Core.CreateLicenseManager();
			licenseManager.MachineIdGenerators.Clear();
			licenseManager.MachineIdGenerators.Add(new ValnoRa.Base.Licensing.MachineIdGenerators.GivenMachineIdGenerator("Machine"));
			Assert.False(licenseManager.VerifyActivation());
			verify.ViewNavigator = new ViewNavigator<OrderViewState>(null, state, new NoSteps());
			Assert.True(verify.DisplayGoingForward());
		}

		[Fact]
		public void PrintToolIsPhotobookPlusWithEnhancementAndStartsToTheActivationCheckThenLoopsOverPrintOrders()
		{
			var core = Kiosk("PrintTool.DiLandAppCore, PrintTool");
			var state = new OrderViewState();

			// Its name, and the enhancement it offers with no licence; a window with a border, no
			// timeout and no disc lock in the order flow.
			Assert.Equal("photobook+", core.PublicGetApplicationName());
			Assert.True(core.SupportsLanrenexMaticEnhance);
			Assert.False(core.ShowFullScreen);
			Assert.False(core.SupportsTimeoutInNormalFlow());
			Assert.False(core.SupportsDiscLockingInNormalFlow);
			StartsAndRefusesWithoutLicence(new PrintToolApplicationViewTask(), state);
			Assert.Equal(new[] { "OrderResettingViewStep", "DummyViewStep", "ClearHistoryViewStep", "InitializeOrderViewStep", "SelectProductViewStep", "PrintToolMainViewTask" },
				Steps(new PrintToolMainViewTask(), state));
		}

		[Fact]
		public void DiLandHomeStartsToTheActivationCheckThenShowsItsMenuBeforeThePrintOrders()
		{
			var core = Kiosk("ValnoRa.DiLand.Home.DiLandAppCore, ValnoRa.DiLand.Home");
			var state = new OrderViewState();

			Assert.Equal("DiLand Home", core.PublicGetApplicationName());
			Assert.False(core.ShowFullScreen);
			Assert.False(core.SupportsTimeoutInNormalFlow());
			Assert.False(core.SupportsDiscLockingInNormalFlow);
			StartsAndRefusesWithoutLicence(new DiLandHomeApplicationViewTask(), state);
			Assert.Equal(new[] { "OrderResettingViewStep", "DummyViewStep", "ClearHistoryViewStep", "HomeMainMenuViewStep", "InitializeOrderViewStep", "SelectProductViewStep", "PrintToolMainViewTask" },
				Steps(new DiLandHomeMainViewTask(), state));
		}

		private class NoSteps : OrderViewTask
		{
			public override void AddViewSteps(Action<ViewStep<OrderViewState>> add)
			{
			}
		}
	}
}
