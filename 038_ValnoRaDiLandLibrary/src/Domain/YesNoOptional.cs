/*
 * Same keys and numbers as YesNo, plus Optional at 2.
 */
using ValnoRa.Base.ComponentModel;

namespace ValnoRa.DiLand.Library.Domain
{
	public enum YesNoOptional
	{
		[StringValue("S_Texts_Yes")]
		Yes = 0,
		[StringValue("S_Texts_No")]
		No = 1,
		[StringValue("S_Texts_Optional")]
		Optional = 2
	}
}
