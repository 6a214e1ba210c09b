/*
 * Width and height of one layout page, read from JSON keys w and h.
 */
using Newtonsoft.Json;

namespace ValnoRa.DiLand.Library.Domain
{
	public class LanrenexWorkflowLayoutInfoPageDetails
	{
		[JsonProperty(PropertyName = "h")]
		public int Height { get; set; }

		[JsonProperty(PropertyName = "w")]
		public int Width { get; set; }
	}
}
