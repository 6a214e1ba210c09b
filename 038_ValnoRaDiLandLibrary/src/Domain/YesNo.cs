/*
 * Yes is 0, so a default YesNo value reads Yes.
 */
using ValnoRa.Base.ComponentModel;

namespace ValnoRa.DiLand.Library.Domain
{
	public enum YesNo
	{
		[StringValue("S_Texts_Yes")]
		Yes = 0,
		[StringValue("S_Texts_No")]
		No = 1,
	}
}
