/*
 * Holds "Link" as the single named presentation data format string.
 */
namespace ValnoRa.DiLand.OrderCreation.Misc.PresentationControllers
{
	public static class PresentationDataFormats
	{
		public const string Link = "Link";
	}
}
