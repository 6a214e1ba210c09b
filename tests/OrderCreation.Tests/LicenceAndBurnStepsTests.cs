using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using System.Resources;
using System.Runtime.Serialization;
using System.Text;
using ValnoRa.Base;
using ValnoRa.Base.Jobs;
using ValnoRa.Base.WindowsApp.Navigation;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.DiLand.OrderCreation.Navigation;
using ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps;
using ValnoRa.DiLand.OrderCreation.Navigation.ViewTasks;
using ValnoRa.DiLand.OrderCreation.Navigation.Views;
using ValnoRa.DiLand.WindowsApp;
using ValnoRa.DiLand.WindowsApp.Licensing;
using Xunit;

namespace OrderCreation.Tests
{
	/// <summary>
	/// The kiosk core (046) for the tests of 040, below its WPF window, made as the 046 tests make
	/// it: without its constructor (which reads the WPF application's resources), with its local
	/// data, settings and repository in a temp folder. DiLandApp.Core is set once per process:
	/// every test class of this assembly takes this one.
	/// </summary>
	public static class TestKiosk
	{
		public static readonly string Root = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"))).FullName;

		private static readonly object Sync = new object();

		/// <summary>A file of 046's WPF resources.</summary>
		public static Stream ReadWpfResource(string name)
		{
			var assembly = typeof(DiLandAppCoreBase).Assembly;
			using (var reader = new ResourceReader(assembly.GetManifestResourceStream(assembly.GetName().Name + ".g.resources")))
			{
				foreach (DictionaryEntry entry in reader)
				{
					if ((string)entry.Key == name)
						return (Stream)entry.Value;
				}
			}
			throw new FileNotFoundException(name);
		}

		/// <summary>The embedded FileSystem.xml, with the program's folder moved to the tests' (public: the made core calls it).</summary>
		public static Stream ReadFileSystem()
		{
			string text = new StreamReader(ReadWpfResource("filesystem.xml")).ReadToEnd();
			return new MemoryStream(Encoding.UTF8.GetBytes(text.Replace("Type=\"Program\" Path=\"\"", "Type=\"Program\" Path=\"" + Path.GetDirectoryName(typeof(TestKiosk).Assembly.Location) + "\"")));
		}

		/// <summary>The program's DiLandAppCore, derived at run time (after the WPF stand-ins answer).</summary>
		private static Type MakeCoreType()
		{
			var module = AppDomain.CurrentDomain.DefineDynamicAssembly(new AssemblyName("TestKioskCore"), AssemblyBuilderAccess.Run).DefineDynamicModule("TestKioskCore");
			var type = module.DefineType("TestKioskCore", TypeAttributes.Public, typeof(DiLandAppCoreBase));
			var constructor = type.DefineConstructor(MethodAttributes.Public, CallingConventions.Standard, Type.EmptyTypes).GetILGenerator();
			constructor.Emit(OpCodes.Ldarg_0);
			constructor.Emit(OpCodes.Ldnull);
			constructor.Emit(OpCodes.Call, typeof(DiLandAppCoreBase).GetConstructors()[0]);
			constructor.Emit(OpCodes.Ret);
			foreach (var name in new[] { "GetMainView", "GetDefaultApplicationName", "GetFileSystemStream" })
			{
				var method = typeof(DiLandAppCoreBase).GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
				var body = type.DefineMethod(name, (method.Attributes & MethodAttributes.MemberAccessMask) | MethodAttributes.Virtual | MethodAttributes.HideBySig, method.ReturnType, Type.EmptyTypes).GetILGenerator();
				if (name == "GetFileSystemStream")
					body.Emit(OpCodes.Call, typeof(TestKiosk).GetMethod("ReadFileSystem"));
				else
					body.Emit(OpCodes.Ldnull);
				body.Emit(OpCodes.Ret);
			}
			return type.CreateType();
		}

		private static void SetProperty(object target, string name, object value)
		{
			typeof(DiLandAppCoreBase).GetProperty(name).SetValue(target, value, null);
		}

		/// <summary>
		/// The core with the base services as CreateBaseApplicationServices makes them (Mono cannot
		/// run its culture setting: WPF dispatcher), its burning service (the StarBurn stand-in), its
		/// data layer and its application services (server, order processor, ..., not started).
		/// </summary>
		public static DiLandAppCoreBase Core
		{
			get
			{
				lock (Sync)
				{
					if (DiLandApp.Core == null)
					{
						WpfStandIn.Install();
						Environment.SetEnvironmentVariable("XDG_DATA_HOME", Root);
						var core = (DiLandAppCoreBase)FormatterServices.GetUninitializedObject(MakeCoreType());
						SetProperty(core, "StartupSettings", new AppStartupSettings(Path.Combine(Root, "StartupSettings.txt")));
						SetProperty(core, "SystemSettings", new AppSystemSettings(ReadWpfResource("applicationconfigurations/" + core.StartupSettings.ApplicationId.ToLowerInvariant() + ".xml")));
						DiLandApp.Core = core;
						var baseServices = new DynamicMethod("CreateBaseApplicationServices", null, new[] { typeof(DiLandAppCoreBase) }, typeof(DiLandAppCoreBase), true);
						var il = baseServices.GetILGenerator();
						il.Emit(OpCodes.Ldarg_0);
						il.Emit(OpCodes.Call, typeof(DiLandAppCoreBase).BaseType.GetMethod("CreateBaseApplicationServices", BindingFlags.Instance | BindingFlags.NonPublic));
						il.Emit(OpCodes.Ret);
						baseServices.Invoke(null, new object[] { core });
						SetProperty(core, "FileSystemEntries", new AppFileSystemEntries(core.FileSystem));
						ServiceManager.AddService(new ValnoRa.Base.StarBurnTools.StarBurnBurningService());
						SetProperty(core, "Settings", new AppSettings(core.FileSystemEntries.SettingsFile.FullName));
						SetProperty(core, "Features", new AppFeatures(core.SystemSettings.GetProps()));
						SetProperty(core, "LocalSettings", new AppLocalSettings(core.FileSystemEntries.LocalSettingsFile.FullName));
						SetProperty(core, "LicenseSettings", new AppLicenseSettings(core.FileSystemEntries.LicenseFile.FullName));
						// The repository's remoting port: a free one, so that runs side by side do not clash.
						var free = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
						free.Start();
						new ConnectionSettings(core.FileSystemEntries.DefaultRepositoriesDirectory.GetChildDirectory("Default").GetChildFile("ConnectionSettings.xml").FullName) { Port = ((System.Net.IPEndPoint)free.LocalEndpoint).Port }.Save();
						free.Stop();
						typeof(DiLandAppCoreBase).GetMethod("CreateDataLayer", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(core, null);
						typeof(DiLandAppCoreBase).GetMethod("CreateApplicationServices", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(core, null);
					}
					return DiLandApp.Core;
				}
			}
		}

		/// <summary>
		/// A navigator resting on a step with no content, with the steps inserted after it as a
		/// task inserts them: they have their navigator and are shown only when it moves on.
		/// </summary>
		public static ViewNavigator<OrderViewState> Navigate(OrderViewState state, params ViewStep<OrderViewState>[] steps)
		{
			var navigator = new ViewNavigator<OrderViewState>(new Host(), state, new Steps(new[] { new Probe() }));
			navigator.InsertTask(new Steps(steps));
			return navigator;
		}

		/// <summary>Calls a protected member of a step.</summary>
		public static object Call(object step, string name, params object[] args)
		{
			for (var type = step.GetType(); type != null; type = type.BaseType)
			{
				var method = type.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly);
				if (method != null)
					return method.Invoke(step, args);
			}
			throw new MissingMethodException(name);
		}

		private class Host : IViewHost
		{
			public object ViewNavigator { get { return null; } }

			public void DisplayView(System.Windows.FrameworkElement view)
			{
			}
		}

		private class Probe : ViewStep<OrderViewState>
		{
			public override System.Windows.FrameworkElement GetContent()
			{
				return null;
			}
		}

		private class Steps : OrderViewTask
		{
			private readonly IEnumerable<ViewStep<OrderViewState>> steps;

			public Steps(IEnumerable<ViewStep<OrderViewState>> steps)
			{
				this.steps = steps;
			}

			public override void AddViewSteps(Action<ViewStep<OrderViewState>> add)
			{
				foreach (var step in steps)
					add(step);
			}
		}
	}

	/// <summary>
	/// The licence steps of the start-up flow on an installation with no licence, and the burn
	/// steps up to the burner (issue 28).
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
				var verify = new VerifyAndInitializeApplicationActivationViewStep();
				TestKiosk.Navigate(state, verify, choose, connectKey, invalid);

				// The licence files' providers refuse the code for a computer code made as the kiosk
				// makes it; the activation check (here failing on the machine id: Mono has no WMI)
				// leaves the kiosk not activated.
				var computerCode = DiLandActivationHelper.GetComputerCodeGenerators().First().GenerateComputerCode("machine");
				Assert.Equal(24, computerCode.Length);
				Assert.DoesNotContain(DiLandActivationHelper.GetLicenseProviders(), x => x.HasValidLicense(core.SystemSettings.LicenseApplicationId, computerCode));
				verify.GetJobInternal().Execute();
				Assert.False(state.IsSoftwareActivated);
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
		public void TheFilesToBurnAreSharedIntoDiscFoldersAndTheBurnerStandInHasNoDrive()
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
			Assert.Null(core.GetBurner());
		}
	}
}
