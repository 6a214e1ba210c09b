// Test helper, no part of the product: the kiosk core (046) below its WPF window, for the test
// projects that need DiLandApp.Core. Mono has no WPF, so the core is made without its constructor
// (which reads the WPF application's resources), with its local data, settings and repository in a
// temp folder and the embedded configuration the constructor would read. DiLandApp.Core is set once
// per process: every test class of an assembly takes this one.
using System;
using System.Collections;
using System.IO;
using System.Reflection;
using System.Reflection.Emit;
using System.Resources;
using System.Runtime.Serialization;
using System.Text;
using ValnoRa.Base;
using ValnoRa.DiLand.WindowsApp;

public static partial class TestKiosk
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

	/// <summary>
	/// The embedded FileSystem.xml, with the program's folder (the test host's, under Mono) moved to
	/// the tests' own, where the program's shipped files are copied (public: the made core calls it).
	/// </summary>
	public static Stream ReadFileSystem()
	{
		string text = new StreamReader(ReadWpfResource("filesystem.xml")).ReadToEnd();
		return new MemoryStream(Encoding.UTF8.GetBytes(text.Replace("Type=\"Program\" Path=\"\"", "Type=\"Program\" Path=\"" + Path.GetDirectoryName(typeof(TestKiosk).Assembly.Location) + "\"")));
	}

	/// <summary>
	/// The program's DiLandAppCore, derived at run time, once the WPF stand-ins answer (a type of the
	/// test assembly deriving it would be loaded, and fail, before them). Its constructor never runs.
	/// </summary>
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

	/// <summary>What a test project adds to the made core, once (OrderCreation: its data layer and application services).</summary>
	static partial void Started(DiLandAppCoreBase core);

	/// <summary>
	/// The core with the base services as CreateBaseApplicationServices makes them (Mono cannot run
	/// its culture setting: WPF dispatcher): AppCoreBase's file system and job processors, the
	/// imaging and burning services (the StarBurn stand-in), then the entries and settings files the
	/// file system names.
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
					ServiceManager.AddService(new ValnoRa.Base.AtalasoftTools.AtalasoftDotImageImagingService());
					ServiceManager.AddService(new ValnoRa.Base.StarBurnTools.StarBurnBurningService());
					SetProperty(core, "Settings", new AppSettings(core.FileSystemEntries.SettingsFile.FullName));
					SetProperty(core, "Features", new AppFeatures(core.SystemSettings.GetProps()));
					SetProperty(core, "LocalSettings", new AppLocalSettings(core.FileSystemEntries.LocalSettingsFile.FullName));
					SetProperty(core, "LicenseSettings", new AppLicenseSettings(core.FileSystemEntries.LicenseFile.FullName));
					Started(core);
				}
				return DiLandApp.Core;
			}
		}
	}
}
