/*
 * Turns the photos selected in the shared view state into order lines and saves them through the
 * state's unit of work. During the workflow, Display is true only for composition products, and
 * the step handles only photos whose product is a composition. With isSavingAtEndOfOrder set, it
 * handles every photo, then adds special lines for index prints, archives and passport services,
 * and renumbers the lines. First the order totals are copied from the order summary. Then
 * deselected photos lose the images created for them, and each selected photo either updates its
 * existing image or adds a new one to a matching or new line. A commit follows each image
 * deletion, and a single commit closes the run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using DevExpress.Xpo;
using static ValnoRa.Base.Lang;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.DiLand.Library.Domain.Products;
using ValnoRa.DiLand.OrderCreation.MediaLoading;
using ValnoRa.DiLand.OrderCreation.Navigation.PhotoSources;
using ValnoRa.DiLand.OrderCreation.Navigation.Views;
using ValnoRa.DiLand.WindowsApp;
using ValnoRa.Base.Utils;
using ValnoRa.DiLand.OrderCreation.Helpers;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps {
    internal class CreateOrderLinesViewStep : ExecuteRelayJobViewStep {
        /// <summary>
        /// Chooses the mode: false for the composition-only pass during the workflow, true for the
        /// final pass that also adds special lines and reorders positions.
        /// </summary>
        private readonly bool isSavingAtEndOfOrder;

        public CreateOrderLinesViewStep(bool isSavingAtEndOfOrder = false) {
            this.isSavingAtEndOfOrder = isSavingAtEndOfOrder;
        }

        protected override bool Display() {
            // && binds before ||, so the step shows whenever saving at the end, and otherwise only
            // when a product is set and it is a composition.
            return isSavingAtEndOfOrder || ViewNavigator.ViewState.Product != null && ViewNavigator.ViewState.Product.IsComposition;
        }

        protected override void OnExecute() {
            var viewState = ViewNavigator.ViewState;
            var order = viewState.Order;
            var uow = viewState.UnitOfWork;
            var settings = Settings.GetSettings(uow);

            // Stays empty when there is no photo loader, so every photo loop below is skipped and
            // only the summary, special lines and sorting run.
            var photos = new List<PhotoItem>();

            if (viewState.PhotoLoader != null) {
                photos = viewState.PhotoLoader.Items.FilterByType<PhotoItem>().ToList();
            }

            // The summary prices are copied onto the order before this run changes any line.
            var orderSummaryResult = OrderSummaryHelper.GetOrderSummary(viewState, false);
            order.OrderSummaryPrice = orderSummaryResult.Price;
            order.FixFeeForMinimumPrice = orderSummaryResult.FixFeeForMinimumPrice;
            order.PaymentFee = orderSummaryResult.PaymentFee;
            order.ShippingFee = orderSummaryResult.ShippingFee;

            foreach (var photo in photos) {
                // A zero quantity counts as deselected, so the loop further down deletes any image
                // already created for that photo.
                if (photo.Quantity == 0) {
                    photo.Selected = false;
                }
            }

            if (!isSavingAtEndOfOrder) {
                // Skipped in the final pass. During the workflow, each selected photo is
                // initialized while a lock is held on the photo object itself.
                foreach (var photo in photos) {
                    if (photo.Selected) {
                        // In case the editor underlying has no values, we need to initialize it (e.g. if the user has selected this photo before,
                        // but not edited anything yet).
                        lock (photo) {
                            photo.Initialize();
                        }
                    }
                }
            }

            foreach (var photoItem in photos) {
                // During the workflow, photos with a non-composition product are left alone; a
                // photo without a product is not skipped here.
                if (!isSavingAtEndOfOrder && photoItem.Product != null && !photoItem.Product.IsComposition) {
                    continue;
                }

                // The image is deleted, committed at once and then cleared, so a later run finds
                // no created image for this photo and will not try to reuse it.
                if (!photoItem.Selected && photoItem.CreatedOrderLineImage != null) {
                    photoItem.CreatedOrderLineImage.Delete();

                    uow.CommitChanges();

                    photoItem.CreatedOrderLineImage = null;
                }


                if (photoItem.Selected) {
                    var orderLineImage = photoItem.CreatedOrderLineImage;

                    // A created image that is attached to no order line is left untouched, and the
                    // photo is skipped.
                    if (orderLineImage != null && orderLineImage.OrderLine == null) {
                        continue;
                    }

                    // If the product and paper type both still match the image's current line, the
                    // image is refreshed in place; a difference in either leads to another line
                    // being found or created.
                    if (orderLineImage != null && photoItem.Product == orderLineImage.OrderLine.Product && photoItem.PaperType == orderLineImage.OrderLine.PaperType) {
                        // Wir können die bestehende Order Line mit neuen Daten versorgen

                        photoItem.UpdateOrderLineImage();
                    }
                    else {
                        // Wir müssen eine neue Order Line für diese Collage anlegen

                        Action<OrderLineImage> deleteOrderLineImage = null;
                        // Composition photos are grouped by the view state's current order line
                        // guid, so each composition gets its own line. Other products use
                        // Guid.Empty and share one line per product and paper type.
                        var currentOrderLineGuid = photoItem.Product.IsComposition ? viewState.CurrentOrderLineGuid : Guid.Empty;
                        // A line matches on product, paper type and grouping guid, and it must not
                        // belong to an envelope; the first match is used.
                        var foundOrderLine   = order.Lines.Where(ol => ol.Product == photoItem.Product && ol.PaperType == photoItem.PaperType && ol.OrderEnvelope == null && ol.CurrentOrderLineGuid == currentOrderLineGuid)
                                                          .FirstOrDefault();

                        if (foundOrderLine == null) {
                            // Priority orders put new lines at position 0, which also keeps them
                            // out of the final renumbering, since that only takes positions above
                            // 0.
                            foundOrderLine = new OrderLine(uow) {
                                Token = viewState.CurrentPhotoToken,
                                Product = photoItem.Product,
                                PaperType = photoItem.PaperType,
                                OutputProfileChannel = photoItem.Product.DefaultOutputProfileChannel,
                                Position = order.PriorityOrder ? 0 : DomainHelper.GetNewOrderLinePriority(),
                                IsUsingDefaultPrintProduct = viewState.IsUsingDefaultPrintProduct,
                                CurrentOrderLineGuid = currentOrderLineGuid,
                            };

                            // Products priced per line start at the product minimum quantity. With
                            // the print-tool family setting and auto minimum quantity support, the
                            // quantity becomes the default channel's prints per sheet instead,
                            // e.g. 4 when a sheet holds 4 prints.
                            if (photoItem.Product.SupportsPricesPerOrderLine) {
                                foundOrderLine.Quantity = photoItem.Product.MinimumQuantity;

                                if (DiLandApp.Core.SystemSettings.IsIxvonoPrintToolFamilyProduct && photoItem.Product.SupportsAutoMinQuantityAndIncrement) {
                                    foundOrderLine.Quantity = photoItem.Product.DefaultOutputProfileChannel.PrintsPerSheet;
                                }
                            }

                            foundOrderLine.Theme = viewState.ProductTheme;

                            order.Lines.Add(foundOrderLine);
                        }


                        // The image to attach is fetched once and used both for the containment
                        // check and for the add below.
                        var orderLineImageSource = photoItem.GetOrderLineImage();

                        // Only for Galvorio, and only when the new image is not already on the
                        // line: all earlier images are removed and deleted first, so the line
                        // keeps just this image.
                        if (DiLandApp.Core.SystemSettings.IsGalvorio && !foundOrderLine.Images.Contains(orderLineImageSource)) {
                            // Galvorio wants only the last edit saved
                            var images = foundOrderLine.Images.ToList();
                            if (deleteOrderLineImage == null) {
                                deleteOrderLineImage = (x =>
                                {
                                    foundOrderLine.Images.Remove(x);
                                    x.Delete();
                                });
                            }

                            images.ForEach(deleteOrderLineImage);
                        }

                        // Runs for every new or reused line; after the branch above has cleared
                        // the line, this image is its only one.
                        foundOrderLine.Images.Add(orderLineImageSource);
                    }
                }
            }

            // Purging runs after all image moves and deletions, so it sees the lines in their
            // final state for this run.
            order.PurgeEmptyLines();

            // For ID photo card products, a line for the current product and paper type is added
            // if none exists, even when no photo item produced one, using the same matching rule
            // as above.
            if (viewState.Product is IDPhotoCardProduct) {
                var currentOrderLineGuid = viewState.Product.IsComposition ? viewState.CurrentOrderLineGuid : Guid.Empty;
                if (!order.Lines.Any(ol => ol.Product == viewState.Product && ol.PaperType == viewState.PaperType && ol.OrderEnvelope == null && ol.CurrentOrderLineGuid == currentOrderLineGuid)) {
                    var orderLine = new OrderLine(uow) {
                        Token = viewState.CurrentPhotoToken,
                        Product = viewState.Product,
                        PaperType = viewState.PaperType,
                        OutputProfileChannel = viewState.Product.DefaultOutputProfileChannel,
                        Position = order.PriorityOrder ? 0 : DomainHelper.GetNewOrderLinePriority(),
                        IsUsingDefaultPrintProduct = viewState.IsUsingDefaultPrintProduct,
                        CurrentOrderLineGuid = currentOrderLineGuid,
                    };
                    order.Lines.Add(orderLine);
                }
            }
            
            // All existing index print lines are deleted on every run, so repeated runs cannot
            // stack them; they are recreated below only in the final pass.
            viewState.Order.Lines.Where(x => x.SpecialType == OrderLineSpecialType.IndexPrint).ToList().ForEach(x => x.Delete());

            if (isSavingAtEndOfOrder) {
                if (viewState.Order.IncludeIndexPrints) {
                    // Fee mode is tried first and adds a priced line without a product. If fee
                    // mode is set but the fee is 0, the fixed-product branch is tried instead.
                    if (viewState.Order.IncludeIndexPrintsDefaultMode && settings.IndexPrintFixFee > 0) {
                        var orderLine = new OrderLine(uow) {
                            Price = settings.IndexPrintFixFee,
                            UnitPrice = settings.IndexPrintFixFee,
                            Description = LocManager.GetString("S_Texts_IndexPrint"),
                            Quantity = 1,
                            Position = DomainHelper.GetNewOrderLinePriority(),
                            VatRate = settings.VatRate,
                            SpecialType = OrderLineSpecialType.IndexPrint,
                        };
                        order.Lines.Add(orderLine);
                    }
                    else if (viewState.Order.IncludeIndexPrintsFixedProductMode) {
                        var orderLine = new OrderLine(uow) {
                            Product = settings.IndexPrintProduct,
                            OutputProfileChannel = settings.IndexPrintProduct.DefaultOutputProfileChannel,
                            Quantity = 1,
                            Position = DomainHelper.GetNewOrderLinePriority(),
                            VatRate = settings.VatRate,
                            SpecialType = OrderLineSpecialType.IndexPrint,
                        };
                        // The product's first paper type is used; First throws if the product
                        // returns none.
                        orderLine.PaperType = orderLine.Product.GetPaperTypes().First();

                        // Images come from print lines whose product supports index prints, sorted
                        // by original name. Each one is duplicated, so the source lines keep their
                        // own images.
                        var indexPrintImages = order.PrintLines.Where(x => x.Product != null && x.Product.SupportsIndexPrint)
                                                               .SelectMany(x => x.Images)
                                                               .OrderBy(x => x.OriginalName)
                                                               .ToList();

                        foreach (var orderLineImageOriginal in indexPrintImages) {
                            var orderLineImage = orderLineImageOriginal.Duplicate();
                            orderLine.Images.Add(orderLineImage);
                        }

                        order.Lines.Add(orderLine);
                    }
                }

                // ArchiveType adds at most one archive line: 1 adds the USB line, 2 the disc line,
                // and 3 the passport-on-USB line priced by the order; any other value adds none.
                if (viewState.ArchiveType == 1) {
                    var orderLine = new OrderLine(uow) {
                        SpecialType = OrderLineSpecialType.ArchiveOnUsb,
                        Price = settings.ArchiveOnUsbPrice,
                        UnitPrice = settings.ArchiveOnUsbPrice,
                        Description = LocManager.GetString("S_Texts_ArchiveOnUsb"),
                        Quantity = 1,
                        VatRate = settings.VatRate,
                    };
                    order.Lines.Add(orderLine);
                }
                else if (viewState.ArchiveType == 2) {
                    var orderLine = new OrderLine(uow) {
                        SpecialType = OrderLineSpecialType.ArchiveOnDisc,
                        Price = settings.ArchiveOnDiscPrice,
                        UnitPrice = settings.ArchiveOnDiscPrice,
                        Description = LocManager.GetString("S_Texts_ArchiveOnDisc"),
                        Quantity = 1,
                        VatRate = settings.VatRate,
                    };
                    order.Lines.Add(orderLine);
                }
                else if (viewState.ArchiveType == 3) {
                    var price = viewState.Order.GetArchivePassportOnUsbTotalPrice();
                    var orderLine = new OrderLine(uow) {
                        SpecialType = OrderLineSpecialType.ArchivePassportPhotosOnUsb,
                        Price = price,
                        UnitPrice = price,
                        Description = LocManager.GetString("S_Texts_ArchivePassportPhotosOnUsb"),
                        Quantity = 1,
                        VatRate = settings.VatRate,
                    };
                    order.Lines.Add(orderLine);
                }

                // Computed once and appended to the descriptions of the email, ANTS and
                // UKePassport lines below.
                var versionsDesc = viewState.Order.GetInternationalPassportPhotosParamsDesc();

                if (viewState.Order.SendPassportPhotosViaEmail) {
                    var price = viewState.Order.GetSendPassportPhotosViaEmailTotalPrice();
                    var orderLine = new OrderLine(uow) {
                        SpecialType = OrderLineSpecialType.SendPassportPhotosViaEmail,
                        Price = price,
                        UnitPrice = price,
                        Description = LocManager.GetString("S_Texts_SendPassportPhotosViaEmail") + versionsDesc,
                        Quantity = 1,
                        VatRate = settings.VatRate,
                    };
                    order.Lines.Add(orderLine);
                }

                if (viewState.Order.ANTS) {
                    var price = settings.ANTSPrice;
                    var orderLine = new OrderLine(uow) {
                        SpecialType = OrderLineSpecialType.ANTS,
                        Price = price,
                        UnitPrice = price,
                        Description = LocManager.GetString("ANTS") + versionsDesc,
                        Quantity = 1,
                        VatRate = settings.VatRate,
                    };
                    order.Lines.Add(orderLine);
                }

                if (viewState.Order.UKePassport) {
                    var price = settings.UKePassportPrice;
                    var orderLine = new OrderLine(uow) {
                        SpecialType = OrderLineSpecialType.UKePassport,
                        Price = price,
                        UnitPrice = price,
                        Description = LocManager.GetString("S_Texts_UKePassport") + versionsDesc,
                        Quantity = 1,
                        VatRate = settings.VatRate,
                    };
                    order.Lines.Add(orderLine);
                }
            }

            //sort order lines by appearence over all views and over different products
            if (isSavingAtEndOfOrder && viewState.SequenceOfProductSelection.Count > 0) {
                List<OrderLine> orderLines = order.Lines.Where(x => x.Position > 0).ToList();
                // Lines of different products are ordered by their product's index in
                // SequenceOfProductSelection, and a product not in it gets -1 and comes first.
                // Lines of the same product keep their position order.
                orderLines.Sort( (a, b) =>
                                 {
                                     if (a.Product != b.Product) {
                                         var aa = viewState.SequenceOfProductSelection.FindIndex(x => x == a.Product);
                                         var bb = viewState.SequenceOfProductSelection.FindIndex(x => x == b.Product);
                                         return aa - bb;
                                     }
                                     return a.Position - b.Position;
                                 });
                //restore previous ordering
                int position = orderLines.Count > 0 ? orderLines.Min(x => x.Position) : 0;
                // Positions are rewritten one after another from the smallest old one: sorted
                // lines at 5, 9 and 12 become 5, 6 and 7, and position ends at 8.
                foreach (var orderLine in orderLines) {
                    orderLine.Position = position;
                    position++;
                }
                // A second pass moves each special line and each line of the index print product
                // behind all the others, in sorted order: with position at 8, the first such line
                // gets 9, the next 10, and so on.
                foreach (var orderLine in orderLines) {
                    if (orderLine.SpecialType != OrderLineSpecialType.Normal) {
                        orderLine.Position = ++position;
                    } else if (orderLine.Product == settings.IndexPrintProduct) {
                        orderLine.Position = ++position;
                    }
                }
            }

            // A single commit through the shared unit of work saves all line changes not yet
            // committed in this run.
            uow.CommitChanges();
        }
    }
}
