/*
 * Progress events for pages and tasks numbered from 0, with Unknown last at 7.
 */
namespace ValnoRa.DiLand.Library.Domain.OutputProfiles.EpsonSureLab.EPSONSLD3000SDK
{
	public enum PrintingProgress
	{
		SentPage,
		PrintedPage,
		PrintedTask,
		CanceledPage,
		CanceledTask,
		AbortPage,
		AbortTask,
		Unknown,
	}
}
