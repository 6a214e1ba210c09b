namespace ValnoRa.DiLand.Library.Domain.OutputProfiles.Ixvono {
	/// <summary>
	/// Cutter Mode of <see cref="IxvonoOutputProfile"/>
	/// </summary>
	public enum IxvonoCutter
	{
		/// <summary>
		/// Standard,duplex or single cut
		/// </summary>
		CUTTER_MODE_STANDARD = 0,

		/// <summary>
		/// Non scrap printing:duplex cut
		/// </summary>
		CUTTER_MODE_NONSCRAP = 1,

		/// <summary>
		/// single cut for non scrap paper
		/// </summary>
		CUTTER_MODE_SINGLECUT = 2,

		/// <summary>
		/// The numbers match CitizenCutter for the shared names. SINGLECUT (2) and L2IMAGEPRINT
		/// (130) exist only here.
		/// </summary>
		CUTTER_MODE_2INCHCUT     = 120,
		CUTTER_MODE_L2IMAGEPRINT = 130,
		CUTTER_MODE_PANORAMA     = 1000
	}
}
