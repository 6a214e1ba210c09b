/*
 * Overcoat finish codes with gaps between the values. CitizenOvercoat uses the same numbers, so a
 * value converts between the two by an integer cast.
 */
namespace ValnoRa.DiLand.Library.Domain.OutputProfiles.Ixvono {
	/// <summary>
	/// Overcoat constants of <see cref="IxvonoOutputProfile"/>
	/// </summary>
	public enum IxvonoOvercoat
	{

		OVERCOAT_FINISH_GLOSSY	= 0,
		OVERCOAT_FINISH_MATTE1	= 1,
		OVERCOAT_FINISH_FINEMATTE = 21,
		OVERCOAT_FINISH_LUSTER = 22,
		OVERCOAT_FINISH_PMATTE11 = 101,
		OVERCOAT_FINISH_PMATTE12 = 121,
		OVERCOAT_FINISH_PMATTE13 = 122
	}
}
