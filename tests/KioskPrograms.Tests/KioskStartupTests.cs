using System;
using System.Reflection;
using ValnoRa.Base;
using Xunit;

namespace KioskPrograms.Tests
{
	/// <summary>The kiosk programs' version, which their core reads at start (issue 37).</summary>
	public class KioskStartupTests
	{
		/// <summary>
		/// The core's ApplicationVersion (start-up, /printers.json, the data export) takes the entry
		/// assembly's informational version as a version and shows its build and revision.
		/// </summary>
		[Fact]
		public void TheProgramCarriesTheVersionItsCoreReadsAtStart()
		{
			var version = new Version(new AssemblyInformation(Assembly.Load("ValnoRa.DiLand.Home")).InformationalVersion);

			Assert.True(version.Build >= 0 && version.Revision >= 0);
		}
	}
}
