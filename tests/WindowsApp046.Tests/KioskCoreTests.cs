using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Reflection;
using ValnoRa.Base.AtalasoftTools;
using ValnoRa.Base.Configuration;
using ValnoRa.Base.Imaging;
using ValnoRa.Base.Licensing;
using ValnoRa.Base.Utils;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.DiLand.WindowsApp;
using ValnoRa.DiLand.WindowsApp.Licensing;
using Xunit;

[assembly: Xunit.TestFramework("WpfStandInFramework", "WindowsApp046.Tests")]

namespace WindowsApp046.Tests
{
	/// <summary>
	/// The kiosk core (046) below its WPF window, made by tests/Shared/TestKiosk.cs.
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

		private static void Call(object target, string name)
		{
			typeof(DiLandAppCoreBase).GetMethod(name, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(target, null);
		}

		[Fact]
		public void AnActivationCodeOfAnotherComputerIsRefused()
		{
			var computerCode = new DiLandComputerCodeGenerator("00", null, null, null, null).GenerateComputerCode("MACHINE-1");
			Assert.Equal(24, computerCode.Length);
			Assert.StartsWith("100", computerCode);

			var licenseFile = Path.Combine(TestKiosk.Root, "License-" + Guid.NewGuid().ToString("N") + ".dat");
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
			var licenseManager = new LicenseManager(TestKiosk.Core.SystemSettings.LicenseApplicationId, "MACHINE-1");
			licenseManager.LicenseProviders.AddRange(DiLandActivationHelper.GetLicenseProviders());
			licenseManager.ComputerCodeGenerators.AddRange(DiLandActivationHelper.GetComputerCodeGenerators());
			Assert.False(licenseManager.VerifyActivation());
			TestKiosk.Core.LicensedFeatures = new AppLicensedFeatures(licenseManager);
			Assert.False(TestKiosk.Core.LicensedFeatures.Events);
		}

		[Fact]
		public void DatedFeaturesFollowTheUpdatesExpirationDate()
		{
			var licenseManager = new LicenseManager("ValnoRa.DiLand.Kiosk.2", "MACHINE-1");
			licenseManager.VerifyActivation();
			TestKiosk.Core.LicensedFeatures = new AppLicensedFeatures(licenseManager);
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

		/// <summary>
		/// The bio licence the activation saves to the machine's shared folder is the one the
		/// start-up copies beside the program when none is there.
		/// </summary>
		[Fact]
		public void TheStartUpTakesTheBioLicenceTheActivationSavedToTheSharedFolder()
		{
			var shared = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Fit Engineering");
			var made = !Directory.Exists(shared);
			var local = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "neuro.lic");
			var activated = Path.Combine(TestKiosk.Root, "activated.lic");
			File.WriteAllText(activated, "licence");
			try
			{
				ValnoRa.DiLand.WindowsApp.Helpers.NLicenseHelper.SaveNeuroLic(activated);
				TestKiosk.Core.UpdateIsBioLicensed();
				Assert.Equal("licence", File.ReadAllText(local));
			}
			finally
			{
				File.Delete(local);
				File.Delete(Path.Combine(shared, "Shared", "neuro.lic"));
				if (made && Directory.Exists(shared))
					Directory.Delete(shared, true);
			}
		}

		/// <summary>
		/// With logging on, the start-up (CreateBaseApplicationServices, which Mono stops later at its
		/// culture setting) registers a FileLoggingService over the logs folder, as here: the loggers
		/// write a file a day in a folder a day, the folders PurgeLogsJob keeps the newest of.
		/// </summary>
		[Fact]
		public void TheStartUpLogsToADayFolder()
		{
			var logs = TestKiosk.Core.FileSystemEntries.LogsDirectory.FullName;
			ValnoRa.Base.ServiceManager.AddService(new ValnoRa.Base.Logging.LoggingServices.FileLoggingService(logs));
			ValnoRa.Base.Logging.LogManager.GetLogger("Core").Info("Avvio");

			var today = DateTime.Now.ToString("yyyy-MM-dd");
			Assert.Contains("[Core] Avvio", File.ReadAllText(Path.Combine(logs, today, today + ".log")));
		}

		[Fact]
		public void TheStartUpsDataLayerBringsTheDatabaseSettingsToAppSettings()
		{
			Assert.True((bool)typeof(DiLandAppCoreBase).GetMethod("CreateDataLayer", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(TestKiosk.Core, null));
			// A value kept only in the database Settings reaches the AppSettings the kiosk reads.
			using (var uow = new DevExpress.Xpo.UnitOfWork())
			{
				Settings.GetSettings(uow).SumUpClientId = "client-1";
				uow.CommitChanges();
			}
			Call(TestKiosk.Core, "CreateApplicationServices");
			Assert.Equal("client-1", TestKiosk.Core.Settings.SumUpClientId);
		}

		/// <summary>
		/// With face correction on without preview, the core's command, kept with the order's photo,
		/// goes through the kiosk's effect service to 034's program beside the program, and the
		/// photo is the one the program writes (the retouch engine is stubs/FaceCorrection, which
		/// leaves the pixels).
		/// </summary>
		[Fact]
		public void FaceCorrectionRunsTheFaceCorrectionProgramOnThePhoto()
		{
			TestKiosk.Core.Settings.FaceCorrectionMode = AutoRedEyeCorrectionMode.EnabledWithoutPreview;
			// Stored in the order image and read back by the order page, as the photo's print is made.
			var stored = ImageCommandUtils.ConvertCommandsToString(TestKiosk.Core.GetDefaultFixedImageCommandsWithoutPreview());
			var command = Assert.Single(ImageCommandUtils.ConvertStringToCommands(stored), x => x.Effect == ImageEffect.FaceCorrectionOnOff);
			string photo = Path.Combine(TestKiosk.Root, Guid.NewGuid().ToString("N") + ".jpg");
			using (var bitmap = new Bitmap(40, 20))
			using (var g = Graphics.FromImage(bitmap))
			{
				g.Clear(Color.Blue);
				g.FillRectangle(Brushes.Red, 0, 0, 20, 10);
				bitmap.Save(photo, ImageFormat.Jpeg);
			}

			// The program is looked for beside the program: the tests' folder is the base of a
			// domain of its own here (the tests run in the test host's domain).
			var program = AppDomain.CreateDomain("Program", null, new AppDomainSetup { ApplicationBase = Path.GetDirectoryName(typeof(KioskCoreTests).Assembly.Location) });
			program.SetData("Command", new object[] { photo, command.Value, command.Parameters });
			program.DoCallBack(CorrectPhoto);
			// The photo read back from the program's PathOut, with the same pixels.
			Assert.Equal(new[] { true, true }, (bool[])program.GetData("Read back, same pixel"));
			AppDomain.Unload(program);
		}

		private static void CorrectPhoto()
		{
			var command = (object[])AppDomain.CurrentDomain.GetData("Command");
			using (var image = (AtalasoftDotImageImage)new AtalasoftDotImageImagingService().OpenImage((string)command[0]))
			{
				var opened = image.Image;
				var pixel = opened.GetPixelColor(5, 5);
				new AtalasoftDotImageImageEffectService(null).ApplyCommands(image, new[] { new ImageCommand(ImageEffect.FaceCorrectionOnOff, (double)command[1]) { Parameters = (string)command[2] } });
				AppDomain.CurrentDomain.SetData("Read back, same pixel", new[] { image.Image != opened, image.Image.GetPixelColor(5, 5) == pixel });
			}
		}
	}
}
