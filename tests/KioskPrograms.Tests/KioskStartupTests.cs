using System;
using System.IO;
using System.Runtime.Serialization;
using ValnoRa.DiLand.WindowsApp;
using Xunit;

namespace KioskPrograms.Tests
{
	/// <summary>The kiosk programs' version, which their core reads at start.</summary>
	public class KioskStartupTests
	{
		/// <summary>
		/// The core's ApplicationVersion (start-up, /printers.json, the data export) reads the entry
		/// assembly's informational version: each program is made the entry assembly of a domain of
		/// its own by running its Main there (over the WPF stand-ins, whose Application.Run returns;
		/// shadow-copied, as Mono shares an assembly file's classes between domains, stand-ins not).
		/// </summary>
		[Fact]
		public void EachProgramCarriesTheVersionItsCoreReadsAtStart()
		{
			string folder = Path.GetDirectoryName(typeof(KioskStartupTests).Assembly.Location);
			foreach (var program in new[] { "PrintTool", "ValnoRa.DiLand.Home" })
			{
				var domain = AppDomain.CreateDomain(program, null, new AppDomainSetup { ApplicationBase = folder, ShadowCopyFiles = "true" });
				domain.DoCallBack(WpfStandIn.Install);
				domain.ExecuteAssembly(Path.Combine(folder, program + ".exe"));
				domain.SetData("Program", program);
				domain.DoCallBack(ReadVersion);
				// The configuration sets no major version; build and revision are the program's.
				Assert.Equal(".0.0", domain.GetData("Version"));
				AppDomain.Unload(domain);
			}
		}

		/// <summary>The program's core (without its constructor) on the configuration its start-up settings name.</summary>
		private static void ReadVersion()
		{
			var program = (string)AppDomain.CurrentDomain.GetData("Program");
			var core = (DiLandAppCoreBase)FormatterServices.GetUninitializedObject(Type.GetType(program + ".DiLandAppCore, " + program, true));
			var startup = new AppStartupSettings(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "StartupSettings.txt"));
			typeof(DiLandAppCoreBase).GetProperty("SystemSettings").SetValue(core, new AppSystemSettings(KioskProgramsTests.ReadWpfResource("applicationconfigurations/" + startup.ApplicationId.ToLowerInvariant() + ".xml")));
			DiLandApp.Core = core;
			AppDomain.CurrentDomain.SetData("Version", core.ApplicationVersion);
		}
	}
}
