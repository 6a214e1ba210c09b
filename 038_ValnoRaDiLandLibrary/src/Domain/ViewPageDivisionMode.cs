namespace ValnoRa.DiLand.Library.Domain
{
	/// <summary>
	/// Specifies the direction of subdivision of <see cref="ViewPage"/>
	/// </summary>
	public enum ViewPageDivisionMode
	{
		/// <summary>
		/// Divides the dimensions of <see cref="ViewPage"/> over the rows
		/// </summary>
		Rows,
		/// <summary>
		/// Divides the dimensions of <see cref="ViewPage"/> over the columns
		/// </summary>
		Columns,
	}
}
