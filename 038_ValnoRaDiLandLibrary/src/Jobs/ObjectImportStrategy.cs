/*
 * Per-object import modes numbered from 0, with InsertOrUpdate as the default.
 */
namespace ValnoRa.DiLand.Library.Jobs
{
	public enum ObjectImportStrategy
	{
		#region General
		InsertOrUpdate,
		InsertOnly,
		UpdateOnly,
		Delete,
		#endregion
	}
}
