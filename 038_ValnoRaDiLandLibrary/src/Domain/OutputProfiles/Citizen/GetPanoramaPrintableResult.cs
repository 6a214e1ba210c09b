/*
 * Uint-backed status codes. HIGHTEMP_BOTH, 0x11, includes the HIGHTEMP_HEAD bit 0x01, and
 * COMM_ERROR sets all 32 bits.
 */
namespace ValnoRa.DiLand.Library.Domain.OutputProfiles.Citizen {
	/// <summary>
	/// The result defination
	/// </summary>
	public enum GetPanoramaPrintableResult : uint {

		STATUS_PRINTABLE = 0U,
		STATUS_HIGHTEMP_HEAD = 0x00000001U,
		STATUS_HIGHTEMP_BOTH = 0x00000011U,
		STATUS_HIGHHUMIDITY = 0x00000100U,
		STATUS_LOWTEMP_MEDIA = 0x00000020U,
		STATUS_OTHER_STATE = 0x00010000U,
		STATUS_COMM_ERROR = 0xFFFFFFFFU


	}
}
