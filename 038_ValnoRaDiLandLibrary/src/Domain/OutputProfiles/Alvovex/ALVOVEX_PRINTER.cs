namespace ValnoRa.DiLand.Library.Domain.OutputProfiles.Alvovex {
	public enum ALVOVEX_PRINTER {

		/// <summary>
		/// The values are the printer ids placed in ALVOVEX_CONFIG.printer_id.
		/// </summary>
		ALVOVEX_PRINTER_IDP_ID = 0,
		ALVOVEX_PRINTER_CPC90_64_ID = 1,
		ALVOVEX_PRINTER_CPC90_86_ID = 2,
		NF_PRINTER_JOYSPACE_64_ID = 3,
		ALVOVEX_PRINTER_JOYSPACE_86_ID = 4,
	}
}
