/*
 * Same names and values as the Citizen panorama status codes. COMM_ERROR, 0xFFFFFFFF, equals
 * uint.MaxValue and fits because the enum is uint-backed.
 */
namespace ValnoRa.DiLand.Library.Domain.OutputProfiles.Ixvono {
	/// <summary>
	/// The result defination
	/// </summary>
	public enum GetPanoramaPrintableResult:uint {

		STATUS_PRINTABLE		= 0x00000000,
		STATUS_HIGHTEMP_HEAD	= 0x00000001,
		STATUS_HIGHTEMP_BOTH	= 0x00000011,
		STATUS_HIGHHUMIDITY		= 0x00000100,
		STATUS_LOWTEMP_MEDIA	= 0x00000020,
		STATUS_OTHER_STATE		= 0x00010000,
		STATUS_COMM_ERROR		= 0xFFFFFFFF


	}
}
