/*
 * Builds an upsell screen for the first upsell strategy that suggests one. The screen shows up to
 * four product previews paired with the order's photos, plus a minimum-price caption. Display
 * picks and stores that strategy, and GetOrderContent reads it for the category, products, photos
 * and message, so Display must run first.
 */
using System;
using System.Collections.Generic;
using static ValnoRa.Base.Lang;
using ValnoRa.DiLand.OrderCreation.Misc;
using ValnoRa.DiLand.OrderCreation.Navigation.Views;
using ValnoRa.DiLand.WindowsApp;
using System.Windows;
using System.Linq;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.DiLand.OrderCreation.MediaLoading;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps
{
    public class UpsellViewStep : OrderViewStep
    {
        /// <summary>
        /// Set by Display to the chosen strategy; GetOrderContent depends on it.
        /// </summary>
        private UpsellStrategy upsellStrategy;

        public UpsellViewStep()
        {
            Title = "S_Controls_LanrenexOrderSummaryConfirmation_AddToCart";
            ForceHideActivateNextViewButton = true;
        }

        public override bool HasLongInitialization
        {
            get { return true; }
        }

        protected override bool Display()
        {
            try
            {
                if (!DiLandApp.Core.Settings.UpsellEnabled)
                {
                    return false;
                }

                var orderViewState = ViewNavigator.ViewState;
                // Strategies are tried in the order returned, and the first one suggesting an
                // upsell wins.
                foreach (UpsellStrategy upsellStrategy in orderViewState.GetUpsellStrategies())
                {
                    if (upsellStrategy.SuggestUpsell(orderViewState))
                    {
                        this.upsellStrategy = upsellStrategy;
                        return true;
                    }
                }

                return false;
            }
            catch (Exception ex)
            {
                // Any exception while checking is logged, and the step is then skipped.
                DiLandApp.Core.Logger.Error(ex);
            }
            return false;
        }

        protected override FrameworkElement GetOrderContent()
        {
            var orderViewState = ViewNavigator.ViewState;
            var upsellProductCategory = upsellStrategy.GetPresentationCategory(orderViewState);
            var products = upsellStrategy.GetProductsForPreview(orderViewState);
            var photoItems = upsellStrategy.GetPhotoItemsForPreview(orderViewState);
            List<FrameworkElement> productsPreview = new List<FrameworkElement>();
            decimal? minPrice = null;
            bool shippingCost = false;

            if (photoItems.Count > 0)
            {
                var queue = new Queue<PhotoItem>(photoItems.OrderByDescending(x => x.Quantity));

                if (products.Count > 0)
                {
                    Random rnd = new Random();
                    foreach (var product in products)
                    {
                        var price = orderViewState.Order.PriceList.GetMinimumProductPrice(product, PhotoSource.EndUserPhotos);

                        // Keeps the lowest price and takes the shipping flag from that same
                        // product; on ties the first one stays. For example, prices 12, 8, 8 keep
                        // the second product.
                        if (!minPrice.HasValue || price < minPrice.Value)
                        {
                            minPrice = price;
                            shippingCost = (product.GetAllShippingMethods().Count > 0);
                        }
                    }

                    // Products are shuffled, and each takes the next photo from the queue, which
                    // is then put back at the end. For example, photos A (quantity 3) and B
                    // (quantity 1) with three products give A, B, A.
                    foreach (var product in products.OrderBy(x => rnd.Next()))
                    {
                        var photoItem = queue.Dequeue();
                        var element = product.GetUpsellPreviewElement(photoItem.PreviewControl);

                        if (element != null)
                        {
                            productsPreview.Add(element);
                        }
                        queue.Enqueue(photoItem);

                        // A product whose preview element is null still rotates a photo but adds
                        // no preview, and the loop stops once four previews exist.
                        if (productsPreview.Count == 4)
                            break;
                    }
                }
            }

            var minPriceValue = string.Empty;
            // The caption stays empty when no price was found, including when there are no photos
            // or products, or when the lowest price is 0 or less.
            if (minPrice.GetValueOrDefault() > 0)
            {
                minPriceValue = LocManager.GetString("S_Views_SelectProduct_MinPricePattern", minPrice.GetValueOrDefault().ToString("C"));
                if (shippingCost)
                    minPriceValue += " + " + LocManager.GetString("S_Views_SelectProduct_ShippingCost");
            }

            return new UpsellView(upsellStrategy, productsPreview, upsellStrategy.GetMessage(), minPriceValue);
        }
    }
}
