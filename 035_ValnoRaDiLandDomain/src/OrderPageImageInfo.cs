namespace ValnoRa.DiLand.Domain
{
	/// <summary>
	/// An image placed in a page item of a composition page, in Order.xml.
	/// </summary>
	public class OrderPageImageInfo
	{
		public string PageItemId = string.Empty;
		public string FileName = string.Empty;
		public string Mask = string.Empty;
		public int Angle;
	}
}
