namespace ValnoRa.DiLand.Library.Domain.OutputProfiles.Ixvono {
	/// <summary>
	/// Media class of <see cref="IxvonoOutputProfile"/>
	/// </summary>
	public enum IxvonoMediaClass
	{
		/// <summary>
		/// Unknown class
		/// </summary>
		Unknown = 0,

		/// <summary>
		/// Is a RX class of <see cref="IxvonoOutputProfile"/>
		/// </summary>
		RX,

		/// <summary>
		/// Is a HQL class of <see cref="IxvonoOutputProfile"/>
		/// </summary>
		HQL,

		/// <summary>
		/// Is a HDM class of <see cref="IxvonoOutputProfile"/>
		/// </summary>
		HDM
	}
}
