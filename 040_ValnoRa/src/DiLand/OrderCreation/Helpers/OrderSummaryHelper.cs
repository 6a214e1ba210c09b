/*
 * Builds the priced order summary for the ordering views from two sources: selected in-memory
 * photos, totalled per product and paper type, and lines already stored on the order.
 * GetOrderSummary merges both under a static lock and orders the lines by the sequence in which
 * products were selected. It then appends payment, shipping, service, minimum-price, index print,
 * archive and passport service lines, and on request calls FillOrderSummaryWithAvailablePrints.
 * That method groups product lines by output profile and channel, lets each profile verify the
 * required prints, and writes available prints and error texts back onto the lines.
 * GetOrderSummaryLinesByOutputProfile and GetUsedOutputProfiles reuse the same sources, through
 * GetInMemoryImageQuantities, to group lines or list the profiles in use.
 */
#region

using System;
using System.Collections.Generic;
using System.Linq;
using static ValnoRa.Base.Lang;
using ValnoRa.Base.Logging;
using ValnoRa.Base.Utils;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.DiLand.OrderCreation.MediaLoading;
using ValnoRa.DiLand.OrderCreation.Navigation;
using ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps;
using ValnoRa.DiLand.WindowsApp;

#endregion

namespace ValnoRa.DiLand.OrderCreation.Helpers
{
    /// <summary>
    /// Holds no per-call state; the only shared member is the lock object, so callers for different
    /// view states still share it.
    /// </summary>
    internal static class OrderSummaryHelper
    {
        /// <summary>
        /// Static, so every summary build in the process runs one at a time, whatever
        /// OrderViewState it is given.
        /// </summary>
        private static readonly object orderSummaryLocker = new object();

        /// <summary>
        ///     Returns the order with all summary lines, optionally verifying the output profile's remaining prints
        /// </summary>
        /// <param name="state"></param>
        /// <param name="verifyRemainingPrints">Whether to also fill the output profile's remaining prints</param>
        /// <returns></returns>
        public static OrderSummaryResult GetOrderSummary(OrderViewState state, bool verifyRemainingPrints = false)
        {
            // Settings are read from the state's unit of work before the lock is taken, so this
            // read is not serialized with other callers.
            var settings = Settings.GetSettings(state.UnitOfWork);
            lock (orderSummaryLocker)
            {
                // get all outputprofiles that are part of the order for later use
                var outputProfileChannels = new List<OutputProfileChannel>();

                // The minimum order price comes from the application-wide core settings, while the
                // VAT rate and the other prices below come from the per-unit-of-work settings.
                var orderMinPrice = DiLandApp.Core.Settings.OrderMinPrice;
                decimal serviceFeeForMinimumOrderPrice = 0;
                var vatRate = settings.VatRate;
                // These localized finish names replace the %glossy%, %matte%, %luster% and
                // %finematte% placeholders in the line descriptions further down.
                var glossy = state.LocManager.GetString("S_Texts_Glossy");
                var matte = state.LocManager.GetString("S_Texts_Matte");
                var luster = state.LocManager.GetString("S_Texts_Luster");
                var fineMatte = state.LocManager.GetString("S_Texts_FineMatte");

                var ret = new OrderSummaryResult();

                var results = new List<OrderLineSummary>();

                // Keys are product and paper type pairs and values are summed photo quantities, so
                // each key yields its own set of summary lines.
                var imageQuantities = GetInMemoryImageQuantities(state);

                // generate the order summary lines
                foreach (var pair in imageQuantities.Keys)
                {
                    var quantity = imageQuantities[pair];
                    // The product turns the image count into a page count; in default index-print
                    // mode the product's index print pages for that page count are added on top.
                    var pages = pair.Product.GetPagesByNumberOfImages(quantity);
                    if (state.Order != null && pair.Product != null && state.Order.IncludeIndexPrintsDefaultMode)
                    {
                        pages += pair.Product.GetNoOfIndexPrints(pages);
                    }

                    // Each summary returned for the pair is kept, and its product's default output
                    // profile channel is collected so the output profile fee can be computed later
                    // from every channel involved.
                    foreach (var result in OrderLine.GetOrderLineSummary(state.Order, state.Language, pair.Product, pair.PaperType, Guid.Empty,
                        state.Order.PriceList, state.Order.PhotoSource, 1, pages, quantity, null))
                    {
                        results.Add(result);
                        if (result.Product != null)
                        {
                            outputProfileChannels.Add(result.Product.DefaultOutputProfileChannel);
                        }
                    }
                }

                // update payment fee
                var nonOrderLineAdditionalCosts = 0M;
                ret.PaymentFee = state.HomePaymentFee;
                ret.ShippingFee = 0;
                var internationalPassportPhotosParamsDesc = string.Empty;

                // also check archive lines and add order lines for those too
                if (state.Order != null)
                {
                    // The order's additional price starts the extra costs that end up in the
                    // service fee line, not in a separate line.
                    nonOrderLineAdditionalCosts = state.Order.AdditionalPrice;
                    foreach (var orderLine in state.Order.Lines)
                    {
                        // An order line is skipped when the in-memory photos already cover the
                        // same product and paper type, so that combination is priced once, from
                        // the in-memory quantity.
                        if (!imageQuantities.Keys.Any(p => p.Product == orderLine.Product && p.PaperType == orderLine.PaperType))
                        {
                            foreach (var result in orderLine.GetOrderLineSummary(state.Language))
                            {
                                // Lines of online passport or passport-by-email orders are not
                                // listed; only their parameter description is kept, the last one
                                // winning, and it is appended to the passport service line
                                // descriptions further down.
                                if (orderLine.Order.OnlinePassport || orderLine.Order.SendPassportPhotosViaEmail)
                                {
                                    internationalPassportPhotosParamsDesc = orderLine.GetInternationalPassportPhotosParamsDesc();
                                }
                                else
                                {
                                    results.Add(result);
                                }
                                // The line's guid is copied onto the summary even when the summary
                                // is not listed, so listed lines can later be matched back to
                                // their order line.
                                result.CurrentOrderLineGuid = orderLine.CurrentOrderLineGuid;
                            }
                        }
                    }
                    // Channels of all order lines are added, including lines skipped above, so the
                    // profile fee sees every line of the order.
                    outputProfileChannels.AddRange(state.Order.Lines.Select(x => x.OutputProfileChannel));
                }

                if (outputProfileChannels.Count > 0)
                {
                    // The fee for the collected channels joins the order's additional price and is
                    // later added to the service fee.
                    nonOrderLineAdditionalCosts += Order.GetOutputProfilesFee(state.Order, outputProfileChannels);
                }

                // push to front products in the order they have been added
                if (state.SequenceOfProductSelection.Count > 0)
                {
                    // The comparer returns the difference of the products' positions in the
                    // selection sequence. For a sequence [A, B], comparing a B line with an A line
                    // gives 1 - 0 = 1, so A lines come first. Products not in the sequence get
                    // index -1 and move ahead of all listed ones. Lines with the same product
                    // compare equal, and List.Sort does not keep their relative order.
                    results.Sort((a, b) =>
                    {
                        if (!ReferenceEquals(a.Product, b.Product))
                            return
                                (state.SequenceOfProductSelection.FindIndex(x => ReferenceEquals(x, a.Product)) -
                                 state.SequenceOfProductSelection.FindIndex(x => ReferenceEquals(x, b.Product)));
                        return 0;
                    });
                }

                // convert them to the result lines
                var serviceFee = 0M;
                var pricePerPage = 0M;
                foreach (var result in results)
                {
                    // Placeholders are replaced per line so the shown text follows the current
                    // language.
                    var description = result.Description;
                    description = description.Replace("%glossy%", glossy);
                    description = description.Replace("%matte%", matte);
                    description = description.Replace("%luster%", luster);
                    description = description.Replace("%finematte%", fineMatte);

                    // Product lines use the product's own VAT rate; lines without a product fall
                    // back to the settings rate.
                    var localVatRate = vatRate;
                    if (result.Product != null)
                    {
                        localVatRate = result.Product.GetVatRate();
                    }

                    ret.Lines.Add(new OrderSummaryResultLine
                    {
                        Description = description,
                        Product = result.Product,
                        PaperType = result.PaperType,
                        Quantity = result.Quantity,
                        UnitPrice = result.UnitPrice,
                        FixFee = result.FixFee,
                        ShippingCost = result.ShippingCost,
                        Discount = result.Discount,
                        JustCalculatedPrice = result.Price,
                        CurrentOrderLineGuid = result.CurrentOrderLineGuid,
                        NumberOfPages = result.NumberOfPages,
                        VatRate = localVatRate
                    });

                    // The service fee is the largest fee of any single line, not their sum. With
                    // line fees 2 and 3 it is 3, and the extra costs are added afterwards.
                    serviceFee = Math.Max(serviceFee, result.ServiceFee);
                    ret.PaymentFee = ret.PaymentFee;
                }
                serviceFee += nonOrderLineAdditionalCosts;

                if (state.Order != null && state.Order.HomeShippingMethod != null)
                {
                    // Weight is the sum of product weight times quantity over all product lines;
                    // fee lines without a product add nothing.
                    var totalWeight = 0;
                    foreach (var line in ret.Lines)
                    {
                        if (line.Product != null)
                        {
                            totalWeight += line.Product.Weight * line.Quantity;
                        }
                    }

                    // The shipping fee stays 0 when the home shipping method returns no price for
                    // this weight.
                    var homeShippingMethodPrice = state.Order.HomeShippingMethod.GetPrice(totalWeight);
                    if (homeShippingMethodPrice != null)
                    {
                        ret.ShippingFee = homeShippingMethodPrice.Price;
                    }
                }

                // apply potential minimum order price
                var totalLinesAmount = ret.Price + serviceFee;
                // Applied only when there is at least one product line. With a minimum of 10,
                // ret.Price of 6 and a service fee of 1, the total of 7 is short. The service fee
                // then becomes 10 - 6 = 4 and FixFeeForMinimumPrice records the gap of 3, so the
                // lines add up to the minimum.
                if (results.Count > 0 && totalLinesAmount < orderMinPrice)
                {
                    serviceFee = orderMinPrice - ret.Price;
                    ret.FixFeeForMinimumPrice = orderMinPrice - totalLinesAmount;
                    ret.Messages.Add(LocManager.GetString("S_Views_OrderSummary_Messages_OrderMinPrice", totalLinesAmount, orderMinPrice));
                }
                if (state.Order != null)
                {
                    // At most one of these notices is added, checked in the order ANTS, UK
                    // ePassport, passport photos by email.
                    if (state.Order.ANTS)
                    {
                        ret.Messages.Add(LocManager.GetString("S_Views_OrderSummary_Messages_NoOtherProductsAlongWithService", "ANTS"));
                    }
                    else if (state.Order.UKePassport)
                    {
                        ret.Messages.Add(LocManager.GetString("S_Views_OrderSummary_Messages_NoOtherProductsAlongWithService", LocManager.GetString("S_Texts_UKePassport")));
                    }
                    else if (state.Order.SendPassportPhotosViaEmail)
                    {
                        ret.Messages.Add(LocManager.GetString("S_Views_OrderSummary_Messages_NoOtherProductsAlongWithService", LocManager.GetString("S_Texts_SendPassportPhotosViaEmail")));
                    }
                }

                // Fee lines carry no product and use the settings VAT rate, which keeps them out
                // of the weight sum and the output profile grouping.
                if (ret.PaymentFee > 0)
                {
                    ret.Lines.Add(new OrderSummaryResultLine
                    {
                        Description = LocManager.GetString("S_Texts_PaymentFee"),
                        Product = null,
                        UnitPrice = ret.PaymentFee,
                        Quantity = 1,
                        VatRate = vatRate
                    });
                }

                if (ret.ShippingFee > 0)
                {
                    ret.Lines.Add(new OrderSummaryResultLine
                    {
                        Description = LocManager.GetString("S_Texts_ShippingFee"),
                        Product = null,
                        UnitPrice = ret.ShippingFee,
                        Quantity = 1,
                        VatRate = vatRate
                    });
                }

                // The IsServiceFee flag marks this line, which also holds the minimum-price top-up
                // and the non-line extra costs.
                if (serviceFee > 0)
                {
                    ret.Lines.Add(new OrderSummaryResultLine
                    {
                        IsServiceFee = true,
                        Description = LocManager.GetString("S_Texts_ServiceFee"),
                        Product = null,
                        UnitPrice = serviceFee,
                        Quantity = 1,
                        VatRate = vatRate
                    });
                }
                if (state.Order != null)
                {
                    // Index print charges apply only to local orders that are not a device backup
                    // on disc.
                    if (!state.Order.GetDeviceBackupOnDisc && state.Order.OrderSource == OrderSource.Local)
                    {
                        if (state.Order != null && state.Order.IncludeIndexPrints)
                        {
                            if (state.Order.IncludeIndexPrintsDefaultMode)
                            {
                                // In default mode the index print pages are already inside the
                                // product page counts, so only the fixed fee is charged here, and
                                // only when it is positive.
                                if (settings.IndexPrintFixFee > 0)
                                {
                                    ret.Lines.Add(new OrderSummaryResultLine
                                    {
                                        Description = LocManager.GetString("S_Texts_IndexPrint"),
                                        Product = null,
                                        UnitPrice = settings.IndexPrintFixFee,
                                        Quantity = 1,
                                        VatRate = vatRate
                                    });
                                }
                            }
                            else if (state.Order.IncludeIndexPrintsFixedProductMode)
                            {
                                // In fixed-product mode the index print product is priced from the
                                // default price list as end-user photos, independent of the
                                // order's own price list.
                                var priceObject = settings.IndexPrintProduct.GetPrice(settings.DefaultPriceList, PhotoSource.EndUserPhotos);
                                // The line is added when either the unit price or the fixed fee is
                                // positive; its quantity is the index print count for the number
                                // of distinct photos.
                                if (new[] { priceObject.Price, priceObject.FixFee }.Any(x => x > 0))
                                {
                                    ret.Lines.Add(new OrderSummaryResultLine
                                    {
                                        Description = LocManager.GetString("S_Texts_IndexPrint"),
                                        Product = null,
                                        UnitPrice = priceObject.Price,
                                        FixFee = priceObject.FixFee,
                                        Quantity = settings.GetNoOfIndexPrints(state.PhotoLoader.GetNoOfDistinctPhotosForIndexPrint()),
                                        VatRate = vatRate
                                    });
                                }
                            }
                        }
                    }
                }
                // check for archive lines...
                if (state.ArchiveType == (int)ArchiveTypeNativeEnum.Usb)
                {
                    // archive usb added ... ?
                    if (!state.Order.Lines.Any(x => x.SpecialType == OrderLineSpecialType.ArchiveOnUsb))
                    {
                        // Added only when the order has no ArchiveOnUsb line yet, so an archive
                        // already on the order is not charged twice.
                        ret.Lines.Add(new OrderSummaryResultLine
                        {
                            Description = LocManager.GetString("S_Texts_ArchiveOnUsb"),
                            Product = null,
                            UnitPrice = settings.ArchiveOnUsbPrice,
                            Quantity = 1,
                            VatRate = vatRate,
                            ArchiveType = state.ArchiveType
                        });
                    }
                }

                if (state.ArchiveType == (int)ArchiveTypeNativeEnum.BurnOnDisc)
                {
                    // archive dvd added ... ?
                    if (!state.Order.Lines.Any(x => x.SpecialType == OrderLineSpecialType.ArchiveOnDisc))
                    {
                        // Same rule for disc archives: skipped when an ArchiveOnDisc line already
                        // exists.
                        ret.Lines.Add(new OrderSummaryResultLine
                        {
                            Description = LocManager.GetString("S_Texts_ArchiveOnDisc"),
                            Product = null,
                            UnitPrice = settings.ArchiveOnDiscPrice,
                            Quantity = 1,
                            VatRate = vatRate,
                            ArchiveType = state.ArchiveType
                        });
                    }
                }

                if (state.ArchiveType == (int)ArchiveTypeNativeEnum.PassportPhotos)
                {
                    // archive passport added ... ?
                    if (!state.Order.Lines.Any(x => x.SpecialType == OrderLineSpecialType.ArchivePassportPhotosOnUsb))
                    {
                        // The passport archive price is computed by the order itself rather than
                        // taken from settings.
                        ret.Lines.Add(new OrderSummaryResultLine
                        {
                            Description = LocManager.GetString("S_Texts_ArchivePassportPhotosOnUsb"),
                            Product = null,
                            UnitPrice = state.Order.GetArchivePassportOnUsbTotalPrice(),
                            Quantity = 1,
                            VatRate = vatRate,
                            ArchiveType = state.ArchiveType
                        });
                    }
                }
                if (state.Order != null && state.Order.SendPassportPhotosViaEmail)
                {
                    // The description gets the passport parameter text collected from the skipped
                    // order lines, and the Type tag identifies the service line.
                    var archivepassportprice = state.Order.GetSendPassportPhotosViaEmailTotalPrice();

                    ret.Lines.Add(new OrderSummaryResultLine
                    {
                        Description = LocManager.GetString("S_Texts_SendPassportPhotosViaEmail") + internationalPassportPhotosParamsDesc,
                        Product = null,
                        UnitPrice = archivepassportprice,
                        Quantity = 1,
                        VatRate = vatRate,
                        Type = "SendPassportPhotosViaEmail"
                    });
                }

                if (state.Order != null && state.Order.ANTS)
                {
                    // The ANTS and UK ePassport lines are priced from settings, and each also
                    // carries the collected passport parameter text.
                    var antsPrice = settings.ANTSPrice;

                    ret.Lines.Add(new OrderSummaryResultLine
                    {
                        Description = LocManager.GetString("ANTS") + internationalPassportPhotosParamsDesc,
                        Product = null,
                        UnitPrice = antsPrice,
                        Quantity = 1,
                        VatRate = vatRate,
                        Type = "ANTS"
                    });
                }

                if (state.Order != null && state.Order.UKePassport)
                {
                    var ukePassportPrice = settings.UKePassportPrice;

                    ret.Lines.Add(new OrderSummaryResultLine
                    {
                        Description = LocManager.GetString("S_Texts_UKePassport") + internationalPassportPhotosParamsDesc,
                        Product = null,
                        UnitPrice = ukePassportPrice,
                        Quantity = 1,
                        VatRate = vatRate,
                        Type = "UKePassport"
                    });
                }

                if (state.Order != null && state.Order != null && state.Order.GetDeviceBackupOnDisc)
                {
                    // The device backup line is listed at price 0.
                    ret.Lines.Add(new OrderSummaryResultLine
                    {
                        Description = LocManager.GetString("S_Texts_GetDeviceBackupOnDisc"),
                        Product = null,
                        UnitPrice = 0,
                        Quantity = 1,
                        VatRate = vatRate
                    });
                }

                // if needed, verify the output profiles
                if (verifyRemainingPrints)
                {
                    // Verification mutates the lines already in ret, so it runs last, after every
                    // line has been added.
                    FillOrderSummaryWithAvailablePrints(state, ret);
                }
                return ret;
            }
        }

        /// <summary>
        ///     Group the output profiles by selected products and add the quantities selected
        /// </summary>
        /// <param name="state"></param>
        /// <returns></returns>
        public static Dictionary<OutputProfile, ICollection<OrderLineSummary>> GetOrderSummaryLinesByOutputProfile(OrderViewState state)
        {
            // Keys are output profiles; each value lists copies of the summary lines produced on
            // that profile.
            var results = new Dictionary<OutputProfile, ICollection<OrderLineSummary>>();
            // Calls GetOrderSummary without verification, so it takes the same lock and recomputes
            // every price only to read product lines.
            foreach (var resultLine in GetOrderSummary(state).Lines)
            {
                // A failure on one line, such as a product without a default channel, is logged
                // and only that line is dropped; the rest are still grouped.
                try
                {
                    // Fee, archive and service lines have no product and are left out.
                    if (resultLine.Product != null) // only consider actual order lines
                    {
                        var outputProfile = resultLine.Product.DefaultOutputProfileChannel.OutputProfile;

                        if (!results.ContainsKey(outputProfile))
                        {
                            results.Add(outputProfile, new List<OrderLineSummary>());
                        }
                        results[outputProfile].Add(new OrderLineSummary
                        {
                            Product = resultLine.Product,
                            PaperType = resultLine.PaperType,
                            Quantity = resultLine.Quantity,
                            NumberOfPages = resultLine.NumberOfPages,
                            CurrentOrderLineGuid = resultLine.CurrentOrderLineGuid
                        });
                    }
                }
                catch (Exception ex)
                {
                    LogManager.GenericLogger.Error(ex);
                }
            }
            return results;
        }

        /// <summary>
        ///     Update a output profiles usage state by inspecting the state's order
        /// </summary>
        /// <param name="state"></param>
        /// <returns></returns>
        public static List<OutputProfile> GetUsedOutputProfiles(OrderViewState state)
        {
            // Built from both the order lines and the selected in-memory photos; an order-less
            // state gives an empty list.
            var usedOutputProfiles = new List<OutputProfile>();
            if (state.Order == null)
            {
                return usedOutputProfiles;
            }
            var usedProducts = new List<Product>();

            // memory image quantities
            var imageQuantities = GetInMemoryImageQuantities(state);
            foreach (var pair in imageQuantities.Keys)
            {
                if (pair.Product != null)
                {
                    usedProducts.Add(pair.Product);
                }
            }

            // directly added order lines
            foreach (var orderLine in state.Order.Lines.ToList())
            {
                if (orderLine.Product != null && orderLine.Product.DefaultOutputProfileChannel != null && orderLine.Product.DefaultOutputProfileChannel.OutputProfile != null)
                {
                    // No deduplication is done, so a profile can appear once per order line and
                    // again for the in-memory products; order-line profiles come first.
                    usedOutputProfiles.Add(orderLine.Product.DefaultOutputProfileChannel.OutputProfile);
                }
            }

            // all selected products
            foreach (var product in usedProducts.Distinct())
            {
                // Products are distinct here, but two products sharing a profile still add it
                // twice.
                if (product != null && product.DefaultOutputProfileChannel != null && product.DefaultOutputProfileChannel.OutputProfile != null)
                {
                    usedOutputProfiles.Add(product.DefaultOutputProfileChannel.OutputProfile);
                }
            }

            return usedOutputProfiles;
        }

        /// <summary>
        /// Fills OutputProfileRequiredPrints, OutputProfileAvailablePrints and OutputProfileError
        /// on product lines that have a default output profile channel.
        /// </summary>
        private static void FillOrderSummaryWithAvailablePrints(OrderViewState state, OrderSummaryResult summary)
        {
            // retrieve the required quantities for the lines
            var lines = summary.Lines.Where(x => x.Product != null && x.Product.DefaultOutputProfileChannel != null);
            // The filter is a deferred query, re-run at each loop below; it yields the same lines
            // because summary.Lines is not changed here.
            foreach (var line in lines)
            {
                // A composition needs the total prints of its matching order line, found by
                // CurrentOrderLineGuid; other products need one print per unit of quantity.
                if (line.Product.IsComposition)
                {
                    var orderLine = state.Order.Lines.FirstOrDefault(x => x.CurrentOrderLineGuid.Equals(line.CurrentOrderLineGuid));
                    line.OutputProfileRequiredPrints += orderLine.CountTotalPrints();
                }
                else
                {
                    line.OutputProfileRequiredPrints += line.Quantity;
                }
            }

            // aggregate the lines by output profile to have a base for calculating the available prints
            var outputProfileGroupByQuery =
                from p in lines
                group p by p.Product.DefaultOutputProfileChannel.OutputProfile into g
                select new
                {
                    OutputProfile = g.Key,
                    Lines = g.ToList()
                };

            // update the output profiles and calculate the final available prints
            foreach (var outputProfileGroupByQueryItem in outputProfileGroupByQuery)
            {
                var outputProfileRequiredPrintsItems = new List<OutputProfileRequiredPrintsItem>();

                // Within a profile, lines are grouped by channel and their required prints summed
                // into one item per channel.
                var outputProfileChannelGroupByQuery =
                    from p in outputProfileGroupByQueryItem.Lines
                    group p by p.Product.DefaultOutputProfileChannel into g
                    select new
                    {
                        OutputProfileChannel = g.Key,
                        Lines = g.ToList()
                    };
                foreach (var outputProfileChannelGroupByQueryItem in outputProfileChannelGroupByQuery)
                {
                    var outputProfileRequiredPrintsItem = new OutputProfileRequiredPrintsItem(outputProfileChannelGroupByQueryItem.OutputProfileChannel);
                    outputProfileRequiredPrintsItems.Add(outputProfileRequiredPrintsItem);

                    foreach (var line in outputProfileChannelGroupByQueryItem.Lines)
                    {
                        outputProfileRequiredPrintsItem.RequiredPrints += line.OutputProfileRequiredPrints;
                    }
                }
                
                // verify what is available for this output profile channel
                outputProfileGroupByQueryItem.OutputProfile.VerifyRequiredPrints(outputProfileRequiredPrintsItems);

                // output profile channel
                foreach (var line in outputProfileGroupByQueryItem.Lines)
                {
                    // The channel's available prints are handed out in line order. With 10
                    // available and lines needing 6 and 7, the first gets 6, leaving 4, and the
                    // second gets 4.
                    var remainingItem = outputProfileRequiredPrintsItems.First(x => ReferenceEquals(x.Channel, line.Product.DefaultOutputProfileChannel));
                    line.OutputProfileAvailablePrints = Math.Min(remainingItem.AvailablePrintsForThisLine, line.OutputProfileRequiredPrints);
                    remainingItem.AvailablePrintsForThisLine -= line.OutputProfileAvailablePrints;
                }
            }

            // cross check the errors
            foreach (var line in lines)
            {
                // Only lines that got fewer prints than required receive an error text.
                if (line.OutputProfileRequiredPrints > line.OutputProfileAvailablePrints)
                {
                    if (line.Product.IsComposition && line.Product.SupportsPricesPerOrderLine)
                    {
                        // calculate per composition errors
                        var orderLine = state.Order.Lines.FirstOrDefault(x => x.CurrentOrderLineGuid.Equals(line.CurrentOrderLineGuid));

                        // For a composition, available prints are divided by its page count. With
                        // 30 available, 10 pages each and a quantity of 5, 3 can be printed and 2
                        // cannot.
                        var neededCount = line.OutputProfileAvailablePrints / orderLine.CountTotalPages();
                        var cannotPrintCount = line.Quantity - neededCount;
                        if (neededCount > 0)
                        {
                            line.OutputProfileError = state.LocManager.GetString("S_Views_OrderSummary_Messages_NotEnoughPrintsForCompositionProduct", line.Product.Name, neededCount, cannotPrintCount);
                        }
                        else
                        {
                            // When not even one composition fits, a plain cannot-print text is
                            // used.
                            line.OutputProfileError = state.LocManager.GetString("S_Views_OrderSummary_Messages_CannotPrintProduct", line.Product.Name);
                        }
                    }
                    else
                    {
                        // calculate per image errors
                        var availablePrints = line.Product.GetMaxNumberOfImagesByAvailablePages(line.OutputProfileAvailablePrints);
                        // For print products both counts are turned back into image counts by the
                        // product, so the message speaks of images rather than pages.
                        var differenceToRequired = line.Product.GetMaxNumberOfImagesByAvailablePages(line.OutputProfileRequiredPrints) - availablePrints;
                        if (availablePrints > 0)
                        {
                            line.OutputProfileError = state.LocManager.GetString("S_Views_OrderSummary_Messages_NotEnoughPrintsForPrintProduct", line.Product.Name, availablePrints, differenceToRequired);
                        }
                        else
                        {
                            line.OutputProfileError = state.LocManager.GetString("S_Views_OrderSummary_Messages_CannotPrintProduct", line.Product.Name);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Totals the quantities of selected in-memory photos per product and paper type; returns
        /// an empty dictionary when there is no photo loader.
        /// </summary>
        private static IDictionary<OrderLinePair, int> GetInMemoryImageQuantities(OrderViewState state)
        {
            // A SortedDictionary keeps keys in OrderLinePair's sort order, which sets the line
            // order before the selection-sequence sort.
            var imageQuantities = new SortedDictionary<OrderLinePair, int>();

            if (state.PhotoLoader != null)
            {
                foreach (var photoItem in state.PhotoLoader.Items.FilterByType<PhotoItem>())
                {
                    // Only selected photos with a non-composition product and a positive quantity
                    // count.
                    if (photoItem.Product != null && !photoItem.Product.IsComposition && photoItem.Selected && photoItem.Quantity > 0)
                    {
                        var foundPair = false;
                        // Matching compares product and paper type directly over the keys. Two
                        // photos of the same product and paper with quantities 2 and 3 give one
                        // entry of 5.
                        foreach (var pair in imageQuantities.Keys)
                        {
                            if (pair.Product == photoItem.Product && pair.PaperType == photoItem.PaperType)
                            {
                                imageQuantities[pair] += photoItem.Quantity;
                                foundPair = true;
                                // The break ends the enumeration of Keys right after the value is
                                // changed.
                                break;
                            }
                        }
                        if (!foundPair)
                        {
                            imageQuantities.Add(new OrderLinePair(photoItem.Product, photoItem.PaperType), photoItem.Quantity);
                        }
                    }
                }
            }
            return imageQuantities;
        }
    }
}
