using System;

namespace ValnoRa.DiLand.Domain
{
	/// <summary>
	/// One line of an order in Order.xml: an image file with its product and quantity, or a page
	/// of a composition with its images and texts.
	/// </summary>
	public class OrderLineInfo
	{
		public Guid Oid;
		public string FileName = string.Empty;
		public string OriginalFileName = string.Empty;
		public string Product = string.Empty;
		public int Quantity = 1;
		public int Position;
		public string PageTemplateId = string.Empty;
		public string PageBackground = string.Empty;
		public OrderPageImageInfo[] PageImages;
		public OrderPageTextInfo[] PageTexts;
	}
}
