using System.Drawing;
using DevExpress.Xpo;
using ValnoRa.Common;

namespace ValnoRa.DiLand.Domain
{
	/// <summary>
	/// An image or text of a composition page: it fills the page template item named by
	/// PageItemId in the page template of its order line.
	/// </summary>
	[NonPersistent]
	public abstract class OrderPageItem : SimpleObject
	{
		private string pageItemId = string.Empty;

		public string PageItemId
		{
			get { return pageItemId; }
			set { pageItemId = value; }
		}

		protected abstract OrderLine GetOrderLine();

		public abstract PageTemplateItem GetPageTemplateItem();

		protected PageTemplate GetPageTemplate()
		{
			OrderLine line = GetOrderLine();
			return line == null ? null : line.GetPageTemplate();
		}

		/// <summary>
		/// The item's place on a page drawn at destSize; the template's coordinates are those of
		/// its preview size for a preview, else of its page size.
		/// </summary>
		public Rectangle GetReducedRect(Size destSize, bool createPreview)
		{
			PageTemplate pt = GetPageTemplate();
			Size origSize = createPreview && pt.HasPreview() ? pt.GetPreviewSize(destSize) : pt.GetPageSize(false, destSize);
			return CommonHelper.GetReducedRect(origSize, GetPageTemplateItem().GetRect(createPreview), destSize);
		}

		/// <summary>
		/// The item's place on the printed page (the product's size in pixels).
		/// </summary>
		public Rectangle GetReducedRect()
		{
			return GetReducedRect(GetOrderLine().AcquisitionOrder.Product.PixelSize, false);
		}
	}
}
