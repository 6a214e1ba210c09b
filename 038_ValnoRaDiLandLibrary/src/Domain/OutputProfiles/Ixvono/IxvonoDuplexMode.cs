namespace ValnoRa.DiLand.Library.Domain.OutputProfiles.Ixvono {
	/// <summary>
	/// None is 0, the default, so a profile without a setting is simplex.
	/// </summary>
	public enum IxvonoDuplexMode
	{
		/// <summary>
		/// None of Duplex
		/// </summary>
		None=0,
		/// <summary>
		/// DS80DUP Duplex
		/// </summary>
		DS80DUP=1,
		/// <summary>
		/// DEPAIRE Duplex
		/// </summary>
		DS820DX=2
	}
}
