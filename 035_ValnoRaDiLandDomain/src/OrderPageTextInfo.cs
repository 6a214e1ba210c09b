namespace ValnoRa.DiLand.Domain
{
	/// <summary>
	/// A text written in a page item of a composition page, in Order.xml.
	/// </summary>
	public class OrderPageTextInfo
	{
		public string PageItemId = string.Empty;
		public string Content = string.Empty;
	}
}
