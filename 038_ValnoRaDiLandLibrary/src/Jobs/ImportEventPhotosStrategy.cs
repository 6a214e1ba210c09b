/*
 * Import choices with the explicit values 0 to 2, each tagged with a StringValue resource key.
 * ImportAllPhotos is the default.
 */
using ValnoRa.Base.ComponentModel;

namespace ValnoRa.DiLand.Library.Jobs
{
	public enum ImportEventPhotosStrategy
	{
		[StringValue("S_Config_ImportEventPhotosStrategy_ImportAllPhotos")]
		ImportAllPhotos = 0,
		[StringValue("S_Config_ImportEventPhotosStrategy_ImportOnlyNewPhotos")]
		ImportOnlyNewPhotos = 1,
		[StringValue("S_Config_ImportEventPhotosStrategy_ImportAndDelete")]
		ImportAndDelete = 2
	}
}
