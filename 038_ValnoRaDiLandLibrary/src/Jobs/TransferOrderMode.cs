/*
 * Two transfer routes, with Internet at 0 and therefore the default.
 */
namespace ValnoRa.DiLand.Library.Jobs
{
	public enum TransferOrderMode
	{
		Internet,
		RemovableDevice
	}
}
