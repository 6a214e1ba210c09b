/*
 * Passport sizes and image count, bound from JSON by their property names.
 */
namespace ValnoRa.DiLand.Library.Domain
{
	public class LanrenexWorkflowPassportDetails
	{
		public int DimHovale1 { get; set; }
		public int DimHovale2 { get; set; }
		public int DimHpassport { get; set; }
		public int DimWpassport { get; set; }
		public int NumImagesPassport { get; set; }
	}
}
