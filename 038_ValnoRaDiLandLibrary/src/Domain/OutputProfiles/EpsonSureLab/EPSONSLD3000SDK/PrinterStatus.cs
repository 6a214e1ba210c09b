/*
 * Printer states numbered implicitly from 0, so Unknown is the default value.
 */
namespace ValnoRa.DiLand.Library.Domain.OutputProfiles.EpsonSureLab.EPSONSLD3000SDK
{
	/// <summary>
	/// Printer status
	/// </summary>
	public enum PrinterStatus
	{
		Unknown,
		OffLine,
		Busy,
		Ready,
		Printing,
		EventOccurs,
		Maintaining,
	}
}
