/*
 * Holds the settings that ParseDetails reads from a workflow's Details JSON, with JsonProperty
 * names mapping the JSON keys onto these properties. CanvasBorder has no attribute and binds by
 * its own name.
 */
using System.Collections.Generic;

using Newtonsoft.Json;

namespace ValnoRa.DiLand.Library.Domain
{
	public class LanrenexWorkflowDetails
	{
		public int CanvasBorder { get; set; }

		[JsonProperty(PropertyName = "coll_c")]
		public int CollageColumns { get; set; }
	
		[JsonProperty(PropertyName = "coll_text")]
		public int CollageHasTextField { get; set; }

		[JsonProperty(PropertyName = "coll_r")]
		public int CollageRows { get; set; }

		[JsonProperty(PropertyName = "defaultLayouts")]
		public List<int> DefaultLayouts { get; set; }

		[JsonProperty(PropertyName = "defaultTheme")]
		public int DefaultTheme { get; set; }

		[JsonProperty(PropertyName = "GCOpening")]
		public string GCOpening { get; set; }

		/// <summary>
		/// HideService and IsPassport, like CollageHasTextField, are read as integer flags rather
		/// than booleans.
		/// </summary>
		[JsonProperty(PropertyName = "HideService")]
		public int HideService { get; set; }
	
		[JsonProperty(PropertyName = "IsPassport")]
		public int IsPassport { get; set; }

		[JsonProperty(PropertyName = "layoutinfo")]
		public LanrenexWorkflowLayoutInfoDetails LayoutInfo { get; set; }

		[JsonProperty(PropertyName = "layoutTypeCalendar")]
		public int LayoutTypeCalendar { get; set; }

		[JsonProperty(PropertyName = "passport_lanrenex")]
		public LanrenexWorkflowPassportDetails PassportDetails { get; set; }

		[JsonProperty(PropertyName = "skipBackground")]
		public List<string> SkipBackground { get; set; }
	}
}
