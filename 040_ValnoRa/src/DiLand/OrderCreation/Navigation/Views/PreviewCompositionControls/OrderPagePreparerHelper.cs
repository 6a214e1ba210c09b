/*
 * Maps each page of an order line to the supplied photo items placed on it, in the order of
 * GetSortedPages. Image reference ids come from the order line's FlexyComposition when its XML has
 * content; otherwise they come from parsing each page's Layout string into a FrameworkElement and
 * reading its PageImageControls. Each id is looked up as an OrderLineImage by GlobalUniqueId in a
 * new XPO session. The match is then found among the photos by Oid.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using DevExpress.Data.Filtering;
using DevExpress.Xpo;
using ValnoRa.Base;
using ValnoRa.ZenmeNix.Flexy;
using ValnoRa.DiLand.Library;
using ValnoRa.DiLand.Library.Controls;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.DiLand.OrderCreation.MediaLoading;

namespace ValnoRa.DiLand.OrderCreation.Navigation.Views.PreviewCompositionControls
{
    internal static class OrderPagePreparerHelper
    {
        public static Dictionary<OrderPage, List<PhotoItem>> GetImages(OrderLine orderLine,
                                                                       ICollection<PhotoItem> photos)
        {
            // The session exists only for the lookups and is disposed on return; found images are
            // used only for their Oid.
            using (var session = new Session())
            {
                List<string> imagesGlobalUniqueIds = new List<string>();
                Dictionary<OrderPage, List<PhotoItem>> images = new Dictionary<OrderPage, List<PhotoItem>>();

                FlexyComposition flexyComposition = null;
                if (StringUtils.HasContent(orderLine.FlexyCompositionXml))
                {
                    flexyComposition = orderLine.GetFlexyComposition();
                }

                foreach (OrderPage orderPage in orderLine.GetSortedPages())
                {
                    // Every sorted page gets an entry, even one with no matching photos; Add
                    // throws if the same page appears twice.
                    images.Add(orderPage, new List<PhotoItem>());
                    // One id list is reused across pages, so it is cleared here to keep one page's
                    // ids from leaking into the next.
                    imagesGlobalUniqueIds.Clear();

                    if (flexyComposition != null)
                    {
                        // A page beyond the composition keeps an empty list. For example, Position
                        // 3 with three composition pages is skipped.
                        if (orderPage.Position < flexyComposition.Pages.Count)
                        {
                            FlexyPage flexyPage = flexyComposition.Pages[orderPage.Position];
                            foreach (var localFlexyImage in flexyPage.Items.OfType<FlexyImage>()
                                .Where(x => x.ImageSource == FlexyImageSource.Image))
                            {
                                imagesGlobalUniqueIds.Add(localFlexyImage.ImageRefId);
                            }
                        }
                    }
                    else
                    {
                        var page = orderPage.Layout.ConvertStringToObject<FrameworkElement>();
                        // SingleOrDefault throws if more than one Canvas is found; with none, the
                        // controls are taken from the page itself.
                        Canvas canvasPage = page.GetVisualChildren<Canvas>().SingleOrDefault();

                        IEnumerable<PageImageControl> imageControls = null;
                        if (canvasPage != null)
                        {
                            imageControls = canvasPage.GetVisualChildren<PageImageControl>();
                        }
                        else
                        {
                            imageControls = page.GetVisualChildren<PageImageControl>();
                        }

                        foreach (var im in imageControls)
                        {
                            if (im.PageImageSource == PageImageSource.Default)
                            {
                                imagesGlobalUniqueIds.Add(im.ImageRefId);
                            }
                        }
                    }

                    foreach (string ri in imagesGlobalUniqueIds)
                    {
                        // Ids that are empty, have no stored image, or match no photo are dropped
                        // silently. A repeated id adds the same photo again.
                        if (ri.HasContent())
                        {
                            OrderLineImage image =
                                session.FindObject<OrderLineImage>(new BinaryOperator("GlobalUniqueId", ri));
                            if (image != null)
                            {
                                // Photos without an OrderLineImage never match; only the first
                                // photo with the image's Oid is taken.
                                var photoItem = photos.Where(a => a.OrderLineImage != null &&
                                                                  a.OrderLineImage.Oid == image.Oid)
                                    .FirstOrDefault();

                                if (photoItem != null)
                                {
                                    images[orderPage].Add(photoItem);
                                }
                            }
                        }
                    }
                }

                return images;
            }
        }
    }
}
