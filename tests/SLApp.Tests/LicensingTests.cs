using System;
using System.IO;
using System.Linq;
using ValnoRa.Base.Licensing;
using ValnoRa.Base.Utils;
using ValnoRa.DiLand.SL.SilverlightApp.Licensing;
using Xunit;

namespace SLApp.Tests
{
	public class LicensingTests
	{
		// Joined as ZenmeNixAppCoreBase.VerifyActivation joins them: the providers of the connected
		// hardware keys and the computer codes of this machine, under the machine id the server gives.
		[Fact]
		public void HardwareKeyWithAWrongOrAnExpiredCodeLeavesTheApplicationUnactivated()
		{
			var key = Path.Combine(Path.GetTempPath(), "SLApp.Tests-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(key);
			try
			{
				// A code that matches no computer code, and one of the kind that expires (leading 3)
				// whose digits 9-12 date it 2 January 2013.
				foreach (var code in new[] { "123456789012345678901234", "300000000001000000000000" })
				{
					File.WriteAllText(Path.Combine(key, DiLandActivationHelper.LicenseFileName), code);
					var licMan = new LicenseManager("PrintTool.2", "MACHINE-1");
					licMan.LicenseProviders.AddRange(DiLandActivationHelper.GetLicenseProviders(new[] { key }));
					licMan.ComputerCodeGenerators.AddRange(DiLandActivationHelper.GetComputerCodeGenerators(new string[0]));

					Assert.Single(licMan.LicenseProviders.OfType<HardwareKeyLicenceFileDiLandLicenseProvider>());
					Assert.False(licMan.VerifyActivation(), code);
				}
			}
			finally
			{
				Directory.Delete(key, true);
			}
		}
	}
}
