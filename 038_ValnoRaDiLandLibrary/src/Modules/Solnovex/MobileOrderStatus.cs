namespace ValnoRa.DiLand.Library.Modules.Solnovex
{
	public enum MobileOrderStatus
	{
		/// <summary>
		/// The values are spaced out and nothing is 0, so default(MobileOrderStatus) is not a named
		/// status.
		/// </summary>
		Downloaded = 100, //Downloaded from the server
		Processed = 500,  //Successfully inserted into the order tables
		Error = 900  //Error during insertion
	}
}
