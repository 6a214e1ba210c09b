using System;

namespace ValnoRa.DiLand.Domain
{
	/// <summary>
	/// An order as written to and read from Order.xml (XML serialization): prices in cents.
	/// </summary>
	public class OrderInfo
	{
		public Guid Oid;
		public string ShopCode = string.Empty;
		public ProductType ProductType = ProductType.Normal;
		public string CustomerCode = string.Empty;
		public int OrderNumber;
		public DateTime OrderDate = DateTime.Now;
		public int Quantity = 1;
		public string Card = string.Empty;
		public string OrderName = string.Empty;
		public string PhoneNumber = string.Empty;
		public bool ApplyAutoCorrection;
		public PrintType PrintType = PrintType.Default;
		public int OrigPrice;
		public int ServicePrice;
		public OrderType OrderType = OrderType.Prints;
		public string Notes = string.Empty;
		public int VideoDuration;
		public string VideoTransitionType = string.Empty;
		public string Payment = string.Empty;
		public string Shipping = string.Empty;
		public string CompositionBackground = string.Empty;
		public string CompositionGadgetColor = string.Empty;
		public string CompositionGadgetSize = string.Empty;
		public string CompositionGadgetGraphics = string.Empty;
		public string CompositionGadgetEffect = string.Empty;
		public string CompositionCover = string.Empty;
		public string CompositionStyleName = string.Empty;
		public string Product = string.Empty;
		public string ShopName1 = string.Empty;
		public string ShopName2 = string.Empty;
		public string ShopAddress = string.Empty;
		public string ShopPostalCode = string.Empty;
		public string ShopCity = string.Empty;
		public string ShopProvince = string.Empty;
		public string ShopPhoneNumber = string.Empty;
		public string ShopFaxNumber = string.Empty;
		public string ShopWebSite = string.Empty;
		public string ShopMail = string.Empty;
		public OrderLineInfo[] OrderLines;
	}
}
