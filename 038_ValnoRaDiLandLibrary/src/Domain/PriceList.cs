/*
 * Prices products per photo source from the visibility entries held by a price list. Each query
 * first selects the ProductVisibility entries whose Product and PhotoSource match the arguments.
 * It then reads their Prices, whose entries carry a ProductPriceType, a FromQuantity threshold, a
 * unit Price, a FixFee and a ServiceFee. Minimum prices and detail tables respect which of the
 * order line, page and image price types the product supports. The two quantity lookups instead
 * pick the tiers whose threshold a requested quantity reaches, whatever the product supports.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DevExpress.Xpo;
using DevExpress.Xpo.DB;
using ValnoRa.Base.DigitalSignage;

namespace ValnoRa.DiLand.Library.Domain
{
    /// <summary>
    /// Persistent price list that customers can hold as their default and orders can use; every
    /// price query reads its Visibilities.
    /// </summary>
    public class PriceList : OrderableObject
    {
        #region Construction
        public PriceList(Session session) : base(session)
        {
        }
        #endregion

        #region Properties
        [Association]
        public XPCollection<Customer> CustomersWhereThisIsTheDefaultPriceList
        { get { return GetCollection<Customer>("CustomersWhereThisIsTheDefaultPriceList"); } }

        /// <summary>
        /// Aggregated, so XPO deletes these entries together with the price list; each entry ties a
        /// product and photo source to its prices.
        /// </summary>
        [Aggregated, Association]
        public XPCollection<ProductVisibility> Visibilities
        { get { return GetCollection<ProductVisibility>("Visibilities"); } }

        [Association]
        public XPCollection<Order> OrdersThatUseThisPriceList
        { get { return GetCollection<Order>("OrdersThatUseThisPriceList"); } }
        #endregion

        #region GetProductPriceDetails methods
        /// <summary>
        /// Adds up one minimum per supported price type, so a product that supports per-line and
        /// per-page prices, with cheapest prices 5 and 0.40, reports 5.40; an unsupported or
        /// unpriced type contributes zero.
        /// </summary>
        public decimal GetMinimumProductPrice(Product product, PhotoSource photoSource)
        {
            var minimumProductPrice = (decimal) 0;

            if (product.SupportsPricesPerOrderLine)
                minimumProductPrice += GetMinimumProductPricePerType(product, photoSource, ProductPriceType.PerOrderLineQuantity);
            if (product.SupportsPricesPerPage)
                minimumProductPrice += GetMinimumProductPricePerType(product, photoSource, ProductPriceType.PerPageQuantity);
            if (product.SupportsPricesPerImage)
                minimumProductPrice += GetMinimumProductPricePerType(product, photoSource, ProductPriceType.PerImageQuantity);

            return minimumProductPrice;
        }


        /// <summary>
        /// Builds a tier table from the first matching visibility entry. Prices whose Price, FixFee
        /// and ServiceFee are all zero are dropped, and the rest are sorted by ascending
        /// FromQuantity. The first supported type that has tiers drives the rows, checked in the
        /// order order line, page, image. Returns an empty list when nothing matches.
        /// </summary>
        public ICollection<ProductPriceDetail> GetProductPriceDetails(Product product, PhotoSource photoSource)
        {
            var productPriceDetails = new List<ProductPriceDetail>();

            // find the product visibility info for this product and photo source
            var productVisibility = Visibilities.FirstOrDefault(v => v.Product == product && v.PhotoSource == photoSource);
            if (productVisibility != null && productVisibility.Prices.Count > 0)
            {
                // filter out the product prices that have all properties equals to zero (0)
                var productPricesThatMatter = productVisibility.Prices.Where(t => t.Price > 0M || t.FixFee > 0M || t.ServiceFee > 0M).OrderBy(t => t.FromQuantity);

                // Each query re-enumerates the sorted sequence, so every list keeps ascending
                // FromQuantity order.
                var orderLinePrices = productPricesThatMatter.Where(t => t.ProductPriceType == ProductPriceType.PerOrderLineQuantity).ToList();
                var pagePrices = productPricesThatMatter.Where(t => t.ProductPriceType == ProductPriceType.PerPageQuantity).ToList();
                var imagePrices = productPricesThatMatter.Where(t => t.ProductPriceType == ProductPriceType.PerImageQuantity).ToList();

                // Clearing unsupported types also stops them from supplying a default page or
                // image price below.
                if (!product.SupportsPricesPerOrderLine) orderLinePrices.Clear();
                if (!product.SupportsPricesPerPage) pagePrices.Clear();
                if (!product.SupportsPricesPerImage) imagePrices.Clear();

                // The default is the tier with the lowest FromQuantity, or null when the type has
                // no tiers.
                var defaultPagePriceInfo = pagePrices.FirstOrDefault();
                var defaultImagePriceInfo = imagePrices.FirstOrDefault();

                if (product.SupportsPricesPerOrderLine && orderLinePrices.Count > 0)
                {
                    foreach (var orderLinePrice in orderLinePrices)
                    {
                        // One row per order line tier, with page and image prices taken from their
                        // lowest tiers; every fixed and service fee is folded into FixFee, so line
                        // fees 2 and 1 plus page fees 0.5 and 0 give FixFee 3.5.
                        productPriceDetails.Add(new ProductPriceDetail
                        {
                            FromQuantity = orderLinePrice.FromQuantity,
                            PricePerQuantity = orderLinePrice.Price,
                            PricePerPage = defaultPagePriceInfo != null ? defaultPagePriceInfo.Price : 0M,
                            PricePerImage = defaultImagePriceInfo != null ? defaultImagePriceInfo.Price : 0M,
                            FixFee = orderLinePrice.FixFee + orderLinePrice.ServiceFee +
                            (defaultPagePriceInfo != null ? defaultPagePriceInfo.FixFee + defaultPagePriceInfo.ServiceFee : 0M) + (defaultImagePriceInfo != null ? defaultImagePriceInfo.FixFee + defaultImagePriceInfo.ServiceFee : 0M)
                        });                            
                    }
                }
                else if (product.SupportsPricesPerPage && pagePrices.Count > 0)
                {
                    foreach (var pagePrice in pagePrices)
                    {
                        // Reached only without order line tiers; PricePerQuantity stays unset, and
                        // the default image tier adds its price and fees.
                        productPriceDetails.Add(new ProductPriceDetail
                        {
                            FromQuantity = pagePrice.FromQuantity,
                            PricePerPage = pagePrice.Price,
                            PricePerImage = defaultImagePriceInfo != null ? defaultImagePriceInfo.Price : 0M,
                            FixFee = pagePrice.FixFee + pagePrice.ServiceFee +
                            (defaultImagePriceInfo != null ? defaultImagePriceInfo.FixFee + defaultImagePriceInfo.ServiceFee : 0M)
                        });                            
                    }
                }
                else
                {
                    // Image tiers alone; if there are none, the result stays empty.
                    foreach (var imagePrice in imagePrices)
                    {
                        productPriceDetails.Add(new ProductPriceDetail
                        {
                            FromQuantity = imagePrice.FromQuantity,
                            PricePerImage = imagePrice.Price,
                            FixFee = imagePrice.FixFee + imagePrice.ServiceFee
                        });                        
                    }
                }
            }

            return productPriceDetails;
        }

        #endregion

        #region Helper methods
        /// <summary>
        /// Uses only the first matching visibility entry. A tier of the given type counts when
        /// Price or FixFee is positive, and the smallest Price among those tiers is returned; a
        /// ServiceFee alone does not qualify a tier. Returns 0 when there is no entry or no such
        /// tier.
        /// </summary>
        private decimal GetMinimumProductPricePerType(Product product, PhotoSource photoSource, ProductPriceType productPriceType)
        {
            var productVisibility = Visibilities.FirstOrDefault(v => v.Product == product && v.PhotoSource == photoSource);
            if (productVisibility != null && productVisibility.Prices.Count > 0)
            {
                var productPrices = productVisibility.Prices.Where(t => t.ProductPriceType == productPriceType && (t.Price > 0M || t.FixFee > 0M));
                if (productPrices.Count() > 0)
                    return productPrices.Min(p => p.Price);
            }

            return 0M;
        }
        #endregion


        #region GetProductPriceByQuantity methods
        /// <summary>
        /// Splits a quantity across tiers of one price type, working down from the highest
        /// threshold the quantity reaches. Add tiers bill only the units from their FromQuantity
        /// up, while any other mode bills every remaining unit at its price. Results come back
        /// lowest tier first, or merged into one summary by OrderLineSummary.Compress when
        /// compressed is set.
        /// </summary>
        public ICollection<OrderLineSummary> GetProductPriceByQuantity2(Product product, PhotoSource photoSource, ProductPriceType productPriceType, int quantity, bool compressed)
        {
            var returnValue = new List<OrderLineSummary>();

            // locate the correct ProductVisibility info that meets the criteria
            var productVisibilities = Visibilities.Where(v => v.Product == product && v.PhotoSource == photoSource);
            // Every matching visibility entry is processed, and quantity carries whatever earlier
            // entries left unbilled into later ones.
            foreach (var productVisibility in productVisibilities)
            {
                // Descending FromQuantity puts the highest threshold the quantity reaches first.
                var applicableProductPrices = productVisibility.Prices.Where(p => p.ProductPriceType == productPriceType && p.FromQuantity <= quantity).OrderByDescending(p => p.FromQuantity);
                foreach (var productPriceInfo in applicableProductPrices)
                {
                    var fixFee = productPriceInfo.FixFee;
                    if (productPriceInfo.Mode == ProductPriceMode.Add)
                    {
                        // Units from this threshold up to the remaining quantity: with quantity 10
                        // and Add tiers from 6 and 1, the tier from 6 bills 10 - 6 + 1 = 5,
                        // leaving 5, and the tier from 1 then bills 5 - 1 + 1 = 5.
                        var applicableQuantity = quantity - productPriceInfo.FromQuantity + 1;
                        returnValue.Add(new OrderLineSummary
                        {
                            UnitPrice = productPriceInfo.Price,
                            FixFee = fixFee,
                            Quantity = applicableQuantity,
                            ServiceFee = productPriceInfo.ServiceFee
                        });
                        quantity -= applicableQuantity;
                    }
                    else
                    {
                        // A non-Add tier prices all remaining units by itself, so the lower tiers
                        // of this entry are skipped.
                        returnValue.Add(new OrderLineSummary
                        {
                            UnitPrice = productPriceInfo.Price,
                            FixFee = fixFee,
                            Quantity = quantity,
                            ServiceFee = productPriceInfo.ServiceFee
                        });
                        // Break leaves only the inner loop, so a later matching visibility entry
                        // still runs with the quantity this branch did not reduce.
                        break;
                    }
                }
            }

            // if no pricing was found, by product for this combination of product/print size, indicate it so
            if (returnValue.Count == 0)
                returnValue.Add(new OrderLineSummary { Quantity = quantity });

            // if the compressed flag was set, then sum all order line summaries in just one
            if (compressed)
                return new List<OrderLineSummary>{ OrderLineSummary.Compress(returnValue) };

            // reverse order of returned list because in the code above the minimum was used as a starting point
            returnValue.Reverse();

            return returnValue;

        }

        /// <summary>
        /// Returns the price and fees of one tier: the one of the given type with the highest
        /// FromQuantity not above quantity, taken from the first matching visibility entry. For
        /// example, thresholds 1, 10 and 50 with quantity 20 pick the tier from 10. An empty
        /// ProductPriceInfo means no entry or no reached tier.
        /// </summary>
        public ProductPriceInfo GetProductPriceByQuantity(Product product, PhotoSource photoSource, ProductPriceType productPriceType, int quantity)
        {
            foreach (var productVisibility in Visibilities.Where(v => v.Product == product && v.PhotoSource == photoSource))
            {
                // Sorting the collection descending by FromQuantity makes the first filtered price
                // the highest reached tier.
                productVisibility.Prices.Sorting.Clear();
                productVisibility.Prices.Sorting.Add(new SortProperty("FromQuantity", SortingDirection.Descending));
                try
                {
                    foreach (var productPrice in productVisibility.Prices.Where(productPrice => productPrice.ProductPriceType == productPriceType && productPrice.FromQuantity <= quantity))
                        return new ProductPriceInfo(productPrice.Price, productPrice.FixFee, productPrice.ServiceFee);
                    // The outer loop never reaches a second visibility entry, because this entry
                    // yields either a price or the empty result.
                    return new ProductPriceInfo();
                }
                finally
                {
                    // Runs even when the loop returns, so the collection is not left sorted for
                    // other code.
                    productVisibility.Prices.Sorting.Clear();
                }
            }
            return new ProductPriceInfo();
        }
        #endregion
    }
}
