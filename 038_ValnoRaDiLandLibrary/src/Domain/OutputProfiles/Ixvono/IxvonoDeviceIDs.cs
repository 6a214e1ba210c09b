namespace ValnoRa.DiLand.Library.Domain.OutputProfiles.Ixvono
{
	/// <summary>
	/// Device IDs of <see cref="IxvonoOutputProfile"/>
	/// </summary>
	public enum IxvonoDeviceIDs
	{
		/// <summary>
		/// DILAND is 0 and so is the default. The values are sparse and explicit, so a new device
		/// needs its own number.
		/// </summary>
		DILAND = 0,

		/// <summary>
		/// Support CV
		/// </summary>
		CV = 1,

		CW = 2,

		CX = 3,

		CXW = 4,

		/// <summary>
		/// Support CY
		/// </summary>
		CY = 5,

		/// <summary>
		/// 7 and 9 are not used. DS80DUP_DEF pairs with IxvonoDuplexMode.DS80DUP.
		/// </summary>
		CW02 = 6,

		/// <summary>
		/// Support DS80DUP Duplex
		/// </summary>
		DS80DUP_DEF = 8,

		/// <summary>
		/// Controller cassetteserver
		/// </summary>
		TOWER_CONTROLLER = 10,

		/// <summary>
		/// NonScrap
		/// </summary>
		DS620_DEF = 20,

		/// <summary>
		/// NonScrap
		/// </summary>
		DS621_DEF = 21,

		/// <summary>
		/// This is a network printer.
		/// </summary>
		DS820 = 30,

		/// <summary>
		/// Direct thermal Video Printer ,Low Power Fixed Resolution
		/// </summary>
		DP_QW410 = 35,
		/// <summary>
		/// This member pairs with IxvonoDuplexMode.DS820DX.
		/// </summary>
		DP_DS820DX = 40,
		/// <summary>
		/// CY support disupmode
		/// </summary>
		CY_DISUP = 91,

		/// <summary>
		/// 9000 keeps the vendor-defined value apart from the device numbers below 100.
		/// </summary>
		VALNORA_FARGO = 9000
	}
}
