/*
 * Collection import strategies numbered from 0, with Add first and so the default.
 */
namespace ValnoRa.DiLand.Library.Jobs
{
	public enum CollectionImportStrategy
	{
		#region General
		Add,
		Merge,
		Replace,
		Initialize,
		Purge,
		#endregion
	}
}
