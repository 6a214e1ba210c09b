/*
 * Names the supported card reader models, most labelled with their hardware name through
 * StringValue.
 */
using ValnoRa.Base.ComponentModel;

namespace ValnoRa.DiLand.WindowsApp
{
	public enum CardReaderModel
	{
		[StringValue("Atech XM-35U")]
		AtechXm35u,

		[StringValue("Atech XM-5U (Kiosk 32)")]
		AtechXm5u,

		[StringValue("Atech DR-7")]
		AtechDr7,

		[StringValue("Atech EX-3U")]
		AtechEx3u,

		[StringValue("ImageDevice")]
		ImageDevice,

		[StringValue("Generic 1")]
		Generic1,

		[StringValue("Generic 2")]
		Generic2,

		/// <summary>
		/// None sits mid-list at value 7 and is the only entry whose label is an S_Config key, so
		/// the models after it take values 8 to 10.
		/// </summary>
		[StringValue("S_Config_CardReaderModel_None")]
		None,

		[StringValue("Atech EX-S3")]
		AtechExS3,

		[StringValue("Atech EX-S3C")]
		AtechExS3C,

		[StringValue("Virtual XK")]
		VirtualXK
	}
}
