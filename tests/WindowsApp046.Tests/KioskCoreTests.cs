using System;
using System.Collections;
using System.IO;
using System.Reflection;
using System.Reflection.Emit;
using System.Resources;
using System.Runtime.Serialization;
using System.Text;
using ValnoRa.Base.Configuration;
using ValnoRa.Base.Licensing;
using ValnoRa.Base.Utils;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.DiLand.WindowsApp;
using ValnoRa.DiLand.WindowsApp.Licensing;
using Xunit;

namespace WindowsApp046.Tests
{
	/// <summary>
	/// The kiosk core (046) below its WPF window: Mono has no WPF, so the core is made without
	/// its constructor (which reads the WPF application's resources) and given the embedded
	/// configuration the constructor would read.
	/// </summary>
	[Collection("Kiosk core")]
	public class KioskCoreTests
	{
		/// <summary>
		/// Under Mono stand-ins answer for the WPF assemblies the core names.
		/// </summary>
		static KioskCoreTests()
		{
			WpfStandIn.Install();
		}

		private static readonly string Root = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"))).FullName;

		/// <summary>A file of the assembly's WPF resources (public: the made core calls it).</summary>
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

		/// <summary>
		/// The embedded FileSystem.xml, with the program's folder (the test host's, under Mono)
		/// moved to the tests' own, where the program's shipped files are copied (public: the made
		/// core calls it).
		/// </summary>
		public static Stream ReadFileSystem()
		{
			string text = new StreamReader(ReadWpfResource("filesystem.xml")).ReadToEnd();
			return new MemoryStream(Encoding.UTF8.GetBytes(text.Replace("Type=\"Program\" Path=\"\"", "Type=\"Program\" Path=\"" + Path.GetDirectoryName(typeof(KioskCoreTests).Assembly.Location) + "\"")));
		}

		private static void SetProperty(object target, string name, object value)
		{
			typeof(DiLandAppCoreBase).GetProperty(name).SetValue(target, value, null);
		}

		/// <summary>
		/// The core as the program's DiLandAppCore derives it: made at run time, once the WPF
		/// stand-ins answer (a type of the test assembly deriving it would be loaded, and fail,
		/// before them). It reads its FileSystem.xml from the embedded resources.
		/// </summary>
		private static Type MakeCoreType()
		{
			var module = AppDomain.CurrentDomain.DefineDynamicAssembly(new AssemblyName("KioskCore"), AssemblyBuilderAccess.Run).DefineDynamicModule("KioskCore");
			var type = module.DefineType("KioskCore", TypeAttributes.Public, typeof(DiLandAppCoreBase));
			// Never run: the tests make the core without a constructor.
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
				{
					body.Emit(OpCodes.Call, typeof(KioskCoreTests).GetMethod("ReadFileSystem"));
				}
				else
				{
					body.Emit(OpCodes.Ldnull);
				}
				body.Emit(OpCodes.Ret);
			}
			return type.CreateType();
		}

		private static void Call(object target, string name)
		{
			typeof(DiLandAppCoreBase).GetMethod(name, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(target, null);
		}

		/// <summary>
		/// The base services as CreateBaseApplicationServices makes them, which Mono cannot compile
		/// (its SetCultureInfo calls the WPF dispatcher): AppCoreBase's file system and job
		/// processors, then the entries and settings files the file system names.
		/// </summary>
		private static void CreateBaseServices(DiLandAppCoreBase core)
		{
			var appCoreBase = typeof(DiLandAppCoreBase).BaseType.GetMethod("CreateBaseApplicationServices", BindingFlags.Instance | BindingFlags.NonPublic);
			var callBase = new DynamicMethod("CreateBaseApplicationServices", null, new[] { typeof(DiLandAppCoreBase) }, typeof(DiLandAppCoreBase), true);
			var il = callBase.GetILGenerator();
			il.Emit(OpCodes.Ldarg_0);
			il.Emit(OpCodes.Call, appCoreBase);
			il.Emit(OpCodes.Ret);
			callBase.Invoke(null, new object[] { core });
			SetProperty(core, "FileSystemEntries", new AppFileSystemEntries(core.FileSystem));
			SetProperty(core, "Settings", new AppSettings(core.FileSystemEntries.SettingsFile.FullName));
			SetProperty(core, "Features", new AppFeatures(core.SystemSettings.GetProps()));
			SetProperty(core, "LocalSettings", new AppLocalSettings(core.FileSystemEntries.LocalSettingsFile.FullName));
			SetProperty(core, "LicenseSettings", new AppLicenseSettings(core.FileSystemEntries.LicenseFile.FullName));
		}

		/// <summary>
		/// DiLandApp.Core is set once per process: one core for every test, with the local user
		/// data in a temp folder and the standard configuration. The constructor is skipped: it
		/// reads the configuration through the WPF application, as given here.
		/// </summary>
		internal static DiLandAppCoreBase Core
		{
			get
			{
				if (DiLandApp.Core == null)
				{
					Environment.SetEnvironmentVariable("XDG_DATA_HOME", Root);
					var core = (DiLandAppCoreBase)FormatterServices.GetUninitializedObject(MakeCoreType());
					SetProperty(core, "StartupSettings", new AppStartupSettings(Path.Combine(Root, "StartupSettings.txt")));
					SetProperty(core, "SystemSettings", new AppSystemSettings(ReadWpfResource("applicationconfigurations/" + core.StartupSettings.ApplicationId.ToLowerInvariant() + ".xml")));
					DiLandApp.Core = core;
					CreateBaseServices(core);
				}
				return DiLandApp.Core;
			}
		}

		[Fact]
		public void TheStandardConfigurationIsEmbeddedAndReadIntoTheSystemSettings()
		{
			var settings = new AppSystemSettings(ReadWpfResource("applicationconfigurations/standard.xml"));

			Assert.Equal("Standard", settings.ApplicationId);
			Assert.Equal("ValnoRa.DiLand.Kiosk.2", settings.LicenseApplicationId);
			Assert.Equal("00", settings.ActivationProductKey);
			Assert.False(settings.IsKis);
		}

		[Fact]
		public void CommandLineSwitchesAndValuesAreRead()
		{
			var args = new AppCommandLineArgs(new[] { "/DebugMode", "/WindowWidth", "800", "/WindowHeight", "/Minimized" });

			Assert.True(args.DebugMode);
			Assert.True(args.Minimized);
			Assert.Equal(800, args.WindowWidth);
			// A value that is another switch is no value.
			Assert.Equal(0, args.WindowHeight);
		}

		[Fact]
		public void SettingsAreSavedAndReadBack()
		{
			var path = Path.Combine(Root, "Settings-" + Guid.NewGuid().ToString("N") + ".xml");
			var settings = new AppSettings(path);
			Assert.Equal("it", settings.AdministratorLanguage);
			Assert.Equal(1, settings.AdditionalOrderSummaryReceiptQuantity);

			settings.AdministratorLanguage = "de";
			settings.AdditionalOrderSummaryReceiptQuantity = 3;
			settings.KioskMode = KioskMode.Event;
			settings.Save();

			var loaded = new AppSettings(path);
			Assert.Equal("de", loaded.AdministratorLanguage);
			Assert.Equal(3, loaded.AdditionalOrderSummaryReceiptQuantity);
			Assert.Equal(KioskMode.Event, loaded.KioskMode);
		}

		[Fact]
		public void AnActivationCodeOfAnotherComputerIsRefused()
		{
			var computerCode = new DiLandComputerCodeGenerator("00", null, null, null, null).GenerateComputerCode("MACHINE-1");
			Assert.Equal(24, computerCode.Length);
			Assert.StartsWith("100", computerCode);

			var licenseFile = Path.Combine(Root, "License-" + Guid.NewGuid().ToString("N") + ".dat");
			var props = new Props();
			props.SetProperty("ActivationCode", "100000000000000000000000");
			props.Save(licenseFile);
			var provider = new LocalFileDiLandLicenseProvider(licenseFile);
			Assert.False(provider.HasValidLicense("ValnoRa.DiLand.Kiosk.2", computerCode));
			// A code of the wrong length is refused too.
			Assert.False(provider.HasValidLicense("ValnoRa.DiLand.Kiosk.2", "1001"));

			// The program's licence providers and computer codes, for a given machine id (the
			// default one reads WMI, which Mono lacks): none accepts, so the software is not
			// activated.
			var licenseManager = new LicenseManager(Core.SystemSettings.LicenseApplicationId, "MACHINE-1");
			licenseManager.LicenseProviders.AddRange(DiLandActivationHelper.GetLicenseProviders());
			licenseManager.ComputerCodeGenerators.AddRange(DiLandActivationHelper.GetComputerCodeGenerators());
			Assert.False(licenseManager.VerifyActivation());
			Core.LicensedFeatures = new AppLicensedFeatures(licenseManager);
			Assert.False(Core.LicensedFeatures.Events);
		}

		[Fact]
		public void DatedFeaturesFollowTheUpdatesExpirationDate()
		{
			var licenseManager = new LicenseManager("ValnoRa.DiLand.Kiosk.2", "MACHINE-1");
			licenseManager.VerifyActivation();
			Core.LicensedFeatures = new AppLicensedFeatures(licenseManager);
			var features = new AppFeatures(new Props());

			// CitizenCX2 is dated 2017-03: supported from an expiration on 2017-04-01.
			features.Initialize(new DateTime(2017, 3, 31), new string[0]);
			Assert.False(features.CitizenCX2);
			Assert.True(features.AirPrint);
			Assert.False(features.SupportsWPS);

			features.Initialize(new DateTime(2017, 4, 1), new[] { "SupportsWPS" });
			Assert.True(features.CitizenCX2);
			Assert.True(features.SupportsWPS);
			// Needs the CreativeDesign licence as well as the date.
			Assert.False(features.SupportsFilters);
		}

		[Fact]
		public void TheStartUpRunsUpToTheMainWindowWithARepositoryInATempFolder()
		{
			Assert.True((bool)typeof(DiLandAppCoreBase).GetMethod("CreateDataLayer", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(Core, null));
			Call(Core, "CreateApplicationServices");

			Assert.StartsWith(Root, Core.FileSystemEntries.SettingsFile.FullName);
			Assert.StartsWith(Root, DiLandRepository.Current.Directory.FullName);
			Assert.NotNull(Core.Server);
			Assert.NotNull(Core.OrderProcessor);
		}
	}
}
