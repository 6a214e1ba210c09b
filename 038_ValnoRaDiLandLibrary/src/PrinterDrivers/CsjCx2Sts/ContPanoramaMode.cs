using System.Linq;

namespace ValnoRa.DiLand.Library.PrinterDrivers.CsjCx2Sts
{
	/// <summary>
	/// Defines the mode of panoramic print.
	/// </summary>
	internal enum ContPanoramaMode : uint
	{
		/// <summary>
		/// Sufficient paper remains from the last print, so printing continues.
		/// </summary>
		CONT_PANORAMA_LAST = 0x00000000,
		/// <summary>
		/// Remains of the last print is insufficient, so first print the remainder portion, and then print the continuation of data.
		/// </summary>
		CONT_PANORAMA_PRINT = 0x00000001
	}
}
