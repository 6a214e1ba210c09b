// Stand-in for Neurotec's licensing (a licence server, not to be had): the server always refuses,
// so no component is ever obtained or activated and every online call throws.
using System;

namespace Neurotec.Licensing
{
	public static class NLicense
	{
		public static bool ObtainComponents(string address, int port, string components)
		{
			return false;
		}

		public static bool IsComponentActivated(string name)
		{
			return false;
		}

		public static void ReleaseComponents(string components)
		{
		}

		public static string GenerateId(string serialNumber)
		{
			throw Refused();
		}

		public static string ActivateOnline(string id)
		{
			throw Refused();
		}

		public static void DeactivateOnline(string license)
		{
			throw Refused();
		}

		public static string GenerateDeactivationIdForLicense(string license)
		{
			throw Refused();
		}

		static Exception Refused()
		{
			return new InvalidOperationException("The licence server refused the request.");
		}
	}

	public static class NLicenseManager
	{
		public static bool TrialMode { get; set; }
	}
}
