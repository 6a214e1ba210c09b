namespace ValnoRa.DiLand.Library.Domain.OutputProfiles.Alvovex {
	public enum ALVOVEX_ORIENTATION {

		/// <summary>
		/// LANDSCAPE is 0. The value goes into ALVOVEX_CONFIG.orientation.
		/// </summary>
		ALVOVEX_ORIENTATION_LANDSCAPE,
		ALVOVEX_ORIENTATION_PORTRAIT
	}
}
