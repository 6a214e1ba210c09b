/*
 * Transfer states numbered from 0, so Creating is the default.
 */
namespace ValnoRa.DiLand.Library.Domain
{
	public enum TransferOrderStatus
	{
		Creating,
		Transferible,
		Transferred,
		Suspended,
		Trashed
	}
}
