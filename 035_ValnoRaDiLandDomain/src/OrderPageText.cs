using DevExpress.Xpo;
using ValnoRa.Common;

namespace ValnoRa.DiLand.Domain
{
	/// <summary>
	/// The text written in a page text item.
	/// </summary>
	public class OrderPageText : OrderPageItem
	{
		private OrderLine orderLine;
		private string content = string.Empty;

		[Association("OrderLine-OrderPageText")]
		public OrderLine OrderLine
		{
			get { return orderLine; }
			set { orderLine = value; }
		}

		[Size(SizeAttribute.Unlimited)]
		public string Content
		{
			get { return content; }
			set { content = value; }
		}

		public bool IsValid()
		{
			return CommonHelper.IsValidString(content);
		}

		public void Clear()
		{
			content = string.Empty;
		}

		protected override OrderLine GetOrderLine()
		{
			return orderLine;
		}

		public override PageTemplateItem GetPageTemplateItem()
		{
			return GetPageText();
		}

		public PageText GetPageText()
		{
			PageTemplate pt = GetPageTemplate();
			return pt == null ? null : pt.GetPageTextById(PageItemId);
		}

		public TextStyle GetTextStyle()
		{
			PageText pt = GetPageText();
			return pt == null ? null : orderLine.Product.GetTemplateManager().GetTextStyleById(orderLine.AcquisitionOrder.CompositionStyleName, pt.TextStyleId);
		}
	}
}
