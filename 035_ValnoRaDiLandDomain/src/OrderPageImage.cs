using System.IO;
using DevExpress.Xpo;
using ValnoRa.Common;

namespace ValnoRa.DiLand.Domain
{
	/// <summary>
	/// The image put in a page image item: a file of the order's images folder, with its mask and
	/// rotation.
	/// </summary>
	public class OrderPageImage : OrderPageItem
	{
		private OrderLine orderLine;
		private string fileName = string.Empty;
		private string mask = string.Empty;
		private int angle = 0;

		[Association("OrderLine-OrderPageImage")]
		public OrderLine OrderLine
		{
			get { return orderLine; }
			set { orderLine = value; }
		}

		public string FileName
		{
			get { return fileName; }
			set { fileName = value; }
		}

		public string Mask
		{
			get { return mask; }
			set { mask = value; }
		}

		public int Angle
		{
			get { return angle; }
			set { angle = value; }
		}

		public bool HasMask
		{
			get { return CommonHelper.IsValidString(mask); }
		}

		/// <summary>
		/// The small copy of the image, in the order's images folder.
		/// </summary>
		public string TinyFileName
		{
			get { return "Tiny_" + fileName; }
		}

		public string FilePath
		{
			get { return Path.Combine(orderLine.AcquisitionOrder.GetImagesFolder(), fileName); }
		}

		public string ThumbFilePath
		{
			get { return Path.Combine(orderLine.AcquisitionOrder.GetImagesFolder(), "Thumb_" + fileName); }
		}

		public bool IsEmpty()
		{
			return !CommonHelper.IsValidString(fileName);
		}

		public bool IsValid()
		{
			return !IsEmpty();
		}

		protected override OrderLine GetOrderLine()
		{
			return orderLine;
		}

		public override PageTemplateItem GetPageTemplateItem()
		{
			return GetPageImage();
		}

		public PageImage GetPageImage()
		{
			PageTemplate pt = GetPageTemplate();
			return pt == null ? null : pt.GetPageImageById(PageItemId);
		}

		/// <summary>
		/// The text of the same line that the page image item links to, or null.
		/// </summary>
		public OrderPageText GetLinkedText()
		{
			PageImage pi = GetPageImage();
			if (pi != null && pi.HasLinkedText())
			{
				foreach (OrderPageText text in orderLine.PageTexts)
				{
					if (text.PageItemId == pi.TextId)
					{
						return text;
					}
				}
			}
			return null;
		}
	}
}
