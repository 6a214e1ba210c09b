/*
 * Maps the numeric JSON keys "4", "5" and "6" of the layout info to cover, spine and front page
 * sizes.
 */
using Newtonsoft.Json;

namespace ValnoRa.DiLand.Library.Domain
{
	public class LanrenexWorkflowLayoutInfoDetails
	{
		[JsonProperty(PropertyName = "4")]
		public LanrenexWorkflowLayoutInfoPageDetails Cover { get; set; }

		[JsonProperty(PropertyName = "6")]
		public LanrenexWorkflowLayoutInfoPageDetails Front { get; set; }
	
		[JsonProperty(PropertyName = "5")]
		public LanrenexWorkflowLayoutInfoPageDetails Spine { get; set; }
	}
}
