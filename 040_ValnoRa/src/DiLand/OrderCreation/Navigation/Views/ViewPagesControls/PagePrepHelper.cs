/*
 * Builds, for every sorted page of an order line, the list of photos that its layout shows in
 * image controls using the default image source. Each page's XAML layout is parsed, and the image
 * controls are taken from its canvas if there is one, otherwise from the whole layout. Each
 * control's ImageRefId is looked up as an OrderLineImage by GlobalUniqueId in a new XPO session,
 * and the photo whose OrderLineImage has the same Oid is added to the page's list.
 */
using System.Collections.Generic;
using System.Linq;
using DevExpress.Xpo;
using ValnoRa.Base;
using ValnoRa.DiLand.Library.Controls;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.DiLand.OrderCreation.MediaLoading;

namespace ValnoRa.DiLand.OrderCreation.Navigation.Views.ViewPagesControls
{
	public static class PagePrepHelper
	{
		public static Dictionary<OrderPage,List<PhotoItem>> GetImages(
			OrderLine orderLine,
			ICollection<PhotoItem> photos)
		{
			using (Session session = new Session())
			{
				Dictionary<OrderPage, List<PhotoItem>> pages = new Dictionary<OrderPage, List<PhotoItem>>();
				foreach (OrderPage page in orderLine.GetSortedPages())
				{
					pages.Add(page, new List<PhotoItem>());
					System.Windows.FrameworkElement pageLayout = ValnoRa.Base.XamlUtils.ConvertStringToObject<System.Windows.FrameworkElement>(page.Layout);
					// SingleOrDefault gives null when the layout has no canvas and throws if it
					// has more than one.
					System.Windows.Controls.Canvas canvas = pageLayout.GetVisualChildren<System.Windows.Controls.Canvas>().SingleOrDefault();
					IEnumerable<PageImageControl> imageControls =
						null;
					if (canvas != null)
					{
						imageControls =
							canvas.GetVisualChildren<PageImageControl>();
					}
					else
					{
						imageControls =
							pageLayout.GetVisualChildren<PageImageControl>();
					}
					foreach (PageImageControl imageControl in imageControls)
					{
						if (imageControl.PageImageSource == PageImageSource.Default)
						{
							OrderLineImage image =
								(OrderLineImage)
								session.FindObject(
									typeof (OrderLineImage),
									new DevExpress.Data.Filtering.
										BinaryOperator(
										"GlobalUniqueId",
										imageControl.ImageRefId));
							// Controls whose id matches no stored image, or no photo in the
							// collection, are skipped, so a page can end up with an empty list.
							if (image != null)
							{
								PhotoItem photo =
									photos.Where(
										a =>
										a.OrderLineImage != null &&
										a.OrderLineImage.Oid ==
										image.Oid).SingleOrDefault();
								if (photo != null)
									pages[page].Add(photo);
							}
						}
					}
				}
				return pages;
			}
		}
	}
}
