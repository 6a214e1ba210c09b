/*
 * Compile-time constants for a company name, the production and test order-server endpoints, and a
 * shared secret, all visible only inside this assembly.
 */
namespace ValnoRa.DiLand.Library.Domain.OutputProfiles.PMILab
{
	internal static class PMILabConsts
	{
		public const string Company = "SampleStore";
		public const string ServerOrdersUrlProd = "http://orders.lab-service.example:8080/storeprod/default.storeprod";
		public const string ServerOrdersUrlTest = "http://orders.lab-service.example:8080/StoreTest/default.StoreTest";
		public const string SharedSecret = "<shared-secret>";
	}
}
