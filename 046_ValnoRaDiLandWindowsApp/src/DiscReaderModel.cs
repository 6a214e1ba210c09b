/*
 * Names seven disc reader hardware variants, Classic at 0 through Generic_BarebonesV1 at 6, each
 * with a StringValue label. Values follow declaration order, so inserting a member mid-list shifts
 * every later number.
 */
using ValnoRa.Base.ComponentModel;

namespace ValnoRa.DiLand.WindowsApp
{
	public enum DiscReaderModel
	{
		[StringValue("S_Config_DiscReaderModel_Classic")]
		Classic,

		[StringValue("S_Config_DiscReaderModel_VerticalSlotIn")]
		VerticalSlotIn,

		[StringValue("S_Config_DiscReaderModel_HorizontalSlotIn")]
		HorizontalSlotIn,

		[StringValue("S_Config_DiscReaderModel_HorizontalSlotInWithTray")]
		HorizontalSlotInWithTray,

		[StringValue("S_Config_DiscReaderModel_FlyingCD")]
		FlyingCD,

		[StringValue("S_Config_DiscReaderModel_DiMAGE_E30")]
		DiMAGE_E30,

		[StringValue("S_Config_DiscReaderModel_Generic_BarebonesV1")]
		Generic_BarebonesV1
	}
}
