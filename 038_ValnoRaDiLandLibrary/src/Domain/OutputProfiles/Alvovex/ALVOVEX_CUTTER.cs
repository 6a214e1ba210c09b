namespace ValnoRa.DiLand.Library.Domain.OutputProfiles.Alvovex {
	/// <summary>
	/// The values are the cutter ids placed in ALVOVEX_CONFIG.cutter_id.
	/// </summary>
	public enum ALVOVEX_CUTTER {
		ALVOVEX_CUTTER_IDP_ID = 0,
		ALVOVEX_CUTTER_RTAI_ID = 1,
	}
}
