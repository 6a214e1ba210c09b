/*
 * Applies the product, paper type, frame and crop mode chosen in the view state to the selected
 * photos, and strips the product from deselected photos. A running photo loader is suspended for
 * the duration and resumed at the end. Per-product quantities on a photo always produce one clone
 * per positive quantity. In adding mode, a photo that already has a product is cloned, so the new
 * product becomes an extra item; otherwise photos are updated in place. New clones are passed back
 * to the loader in a hidden group, and the step waits until they are added. Helpers choose the
 * product (including an Instagram swap), the frame by orientation, and the crop flag.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ValnoRa.Base;
using ValnoRa.Base.WindowsApp.Navigation;
using ValnoRa.DiLand.OrderCreation.MediaLoading;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.DiLand.Library.Domain.Products;

using DevExpress.Xpo;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps
{
    internal class SetProductToSelectedPhotosViewStep : ExecuteRelayJobViewStep
    {
        protected override void OnExecute()
        {
            var viewNavigator = this.ViewNavigator;
            var state = viewNavigator.ViewState;
            // With no photos loaded the step does nothing at all, and IsAddingProducts also keeps
            // its value.
            if (!state.HasPhotosLoaded)
                return;

            // Passport parameters are cleared unless the chosen product is an
            // InternationalPassportPhotoProduct, so non-passport items below receive null
            // parameters.
            if (!(state.Product is InternationalPassportPhotoProduct))
                state.InternationalPassportPhotosParams = null;

            // mustResume records whether this step suspended the loader, so that only a loader
            // that was Started gets resumed at the end.
            bool mustResume = false;
            if (state.PhotoLoader.Status == Base.Workers.WorkerStatus.Started)
            {
                state.PhotoLoader.Suspend();
                mustResume = true;
            }

            if (state.IsAddingProducts)
            {
                List<MediaItem> itemsToAdd = new List<MediaItem>();
                // The loop walks a copy because the branch below removes items from SelectedPhotos
                // and adds new ones, which would break enumeration of the live collection.
                foreach (var photoItem in new List<PhotoItem>(state.SelectedPhotos))
                {
                    try
                    {
                        // Validate can set FileFormatError, and such photos are skipped unchanged.
                        // Any exception for one photo is logged, and the loop moves on to the next
                        // photo.
                        photoItem.Validate();
                        if (photoItem.FileFormatError)
                            continue;

                        // Only composition products keep the state's current order line guid;
                        // every other product gets Guid.Empty.
                        Guid currentOrderLineGuid = state.Product.IsComposition ? state.CurrentOrderLineGuid : Guid.Empty;
                        // Per-product quantities take precedence. For example, entries with
                        // quantities 2, 0 and 1 give two clones with quantities 2 and 1, and the
                        // zero entry is ignored. The source photo itself is not changed apart from
                        // having its list cleared.
                        if (photoItem.ProductAndQuantities.Count > 0)
                        {
                            foreach (PhotoItemProductAndQuantity productAndQuantity in photoItem.ProductAndQuantities)
                            {
                                if (productAndQuantity.Quantity > 0)
                                {
                                    var newPhotoItem = photoItem.GetCloned();
                                    // The product is reloaded by Oid through the state's unit of
                                    // work, so the clone refers to an object from that session.
                                    Product p = state.UnitOfWork.GetObjectByKey<Product>(productAndQuantity.Product.Oid);
                                    newPhotoItem.CurrentOrderLineGuid = Guid.Empty;
                                    newPhotoItem.Product = GetProd(state, p);
                                    newPhotoItem.PaperType = productAndQuantity.PaperType;
                                    // Clones built from quantities get no frame and no order line,
                                    // and their crop flag is computed without a frame.
                                    newPhotoItem.ProductFrame = null;
                                    newPhotoItem.ApplyCrop = GetApplyCrop(newPhotoItem.Product, null, viewNavigator.ViewState);
                                    newPhotoItem.Quantity = productAndQuantity.Quantity;
                                    newPhotoItem.Selected = true;
                                    itemsToAdd.Add(newPhotoItem);
                                }
                            }
                            photoItem.ProductAndQuantities.Clear();
                        }
                        else
                        {
                            // A photo that already has a product stays as it is, and a clone
                            // carries the new product and takes its place in SelectedPhotos. A
                            // photo without a product is updated in place further down.
                            if (photoItem.Product != null)
                            {
                                var newPhotoItem = photoItem.GetCloned();
                                newPhotoItem.Quantity = photoItem.BoxQuantity;
                                newPhotoItem.InternationalPassportPhotosParams = viewNavigator.ViewState.InternationalPassportPhotosParams;
                                newPhotoItem.Product = GetProd(state, state.Product);

                                newPhotoItem.CurrentOrderLineGuid = currentOrderLineGuid;
                                newPhotoItem.PaperType = state.PaperType;
                                newPhotoItem.ProductFrame = GetProductFrame(newPhotoItem, state);
                                // With FitOrFillByProduct, the clone keeps the ApplyCrop it got
                                // from GetCloned. Otherwise the crop is computed with the state's
                                // ProductFrame rather than the orientation frame set just above.
                                if (state.FitOrFillResult != SelectFitOrFillResult.FitOrFillByProduct)
                                    newPhotoItem.ApplyCrop = GetApplyCrop(newPhotoItem.Product, viewNavigator.ViewState.ProductFrame, state);
                                // Unless the user changed the default crop, the clone's crop is
                                // reset.
                                if (!photoItem.IsDefaultCropChanged)
                                    newPhotoItem.ResetCrop();
                                // The original is swapped for the clone, so the selection holds
                                // the item that carries the new product.
                                viewNavigator.ViewState.SelectedPhotos.Remove(photoItem);
                                viewNavigator.ViewState.SelectedPhotos.Add(newPhotoItem);
                                itemsToAdd.Add(newPhotoItem);
                                newPhotoItem.Selected = true;
                                // The continue skips the in-place update meant for photos without
                                // a product.
                                continue;
                            }
                            photoItem.InternationalPassportPhotosParams = viewNavigator.ViewState.InternationalPassportPhotosParams;
                            photoItem.Product = GetProd(state, state.Product);
                            photoItem.CurrentOrderLineGuid = currentOrderLineGuid;
                            photoItem.PaperType = state.PaperType;
                            photoItem.ProductFrame = GetProductFrame(photoItem, state);
                            photoItem.ApplyCrop = GetApplyCrop(photoItem.Product, photoItem.ProductFrame, state);
                            photoItem.Quantity = photoItem.BoxQuantity;
                            photoItem.Selected = true;
                        }
                    }
                    catch (Exception ex)
                    {
                        Logger.Error(ex);
                    }
                }
                // New items go to the loader as a hidden ListMediaGroup. Resume is called first
                // because the loader may have been suspended above, and WaitOne blocks until the
                // group's items are added.
                if (itemsToAdd.Count > 0)
                {
                    var groupToAdd = new ListMediaGroup(null, string.Empty, itemsToAdd);
                    groupToAdd.Visible = false;
                    viewNavigator.ViewState.PhotoLoader.Resume();
                    viewNavigator.ViewState.PhotoLoader.BeginSession(groupToAdd, true, false);
                    groupToAdd.ItemsAddedWaitHandle.WaitOne();
                }
                // In adding mode, deselected photos lose their product, order line and passport
                // parameters, but keep their frame and crop flag.
                foreach (var photoItem in state.DeselectedPhotos)
                {
                    photoItem.Selected = false;
                    photoItem.CurrentOrderLineGuid = Guid.Empty;
                    photoItem.InternationalPassportPhotosParams = null;
                    photoItem.Product = null;
                }
            }
            else // !state.IsAddingProducts
            {
                List<MediaItem> itemsToAdd = new List<MediaItem>();
                // Unlike the adding branch, this loop never changes which items are in
                // SelectedPhotos, so it walks the live collection.
                foreach (var photoItem in state.SelectedPhotos)
                {
                    try
                    {
                        photoItem.Validate();
                        if (photoItem.FileFormatError)
                            continue;

                        if (photoItem.ProductAndQuantities.Count > 0)
                        {
                            foreach (PhotoItemProductAndQuantity productAndQuantity in photoItem.ProductAndQuantities)
                            {
                                if (productAndQuantity.Quantity > 0)
                                {
                                    var newPhotoItem = photoItem.GetCloned();
                                    Product p = state.UnitOfWork.GetObjectByKey<Product>(productAndQuantity.Product.Oid);
                                    newPhotoItem.CurrentOrderLineGuid = Guid.Empty;
                                    newPhotoItem.Product = GetProd(state, p);
                                    newPhotoItem.PaperType = productAndQuantity.PaperType;
                                    newPhotoItem.ProductFrame = null;
                                    newPhotoItem.ApplyCrop = GetApplyCrop(newPhotoItem.Product, null, viewNavigator.ViewState);
                                    newPhotoItem.Quantity = productAndQuantity.Quantity;
                                    newPhotoItem.Selected = true;
                                    itemsToAdd.Add(newPhotoItem);
                                }
                            }
                            photoItem.ProductAndQuantities.Clear();
                        }
                        else
                        {
                            // The same composition rule applies here: only composition products
                            // keep the current order line guid.
                            Guid currentOrderLineGuid = state.Product.IsComposition ? state.CurrentOrderLineGuid : Guid.Empty;
                            photoItem.CurrentOrderLineGuid = currentOrderLineGuid;
                            photoItem.InternationalPassportPhotosParams = viewNavigator.ViewState.InternationalPassportPhotosParams;
                            // In this mode an existing product on the photo is simply replaced,
                            // and no clone is made.
                            photoItem.Product = GetProd(state, state.Product);
                            photoItem.PaperType = viewNavigator.ViewState.PaperType;
                            photoItem.ProductFrame = GetProductFrame(photoItem, viewNavigator.ViewState);
                            photoItem.ApplyCrop = GetApplyCrop(photoItem.Product, photoItem.ProductFrame, viewNavigator.ViewState);
                            photoItem.Quantity = photoItem.BoxQuantity;
                            photoItem.Selected = true;
                        }
                    }
                    catch (Exception ex)
                    {
                        Logger.Error(ex);
                    }
                }
                if (itemsToAdd.Count > 0)
                {
                    var groupToAdd = new ListMediaGroup(null, string.Empty, itemsToAdd);
                    groupToAdd.Visible = false;
                    viewNavigator.ViewState.PhotoLoader.Resume();
                    viewNavigator.ViewState.PhotoLoader.BeginSession(groupToAdd, true, false);
                    groupToAdd.ItemsAddedWaitHandle.WaitOne();
                }
                // Here deselected photos are fully reset: their frame is cleared and their crop
                // flag goes back to true.
                foreach (var photoItem in state.DeselectedPhotos)
                {
                    photoItem.Selected = false;
                    photoItem.CurrentOrderLineGuid = Guid.Empty;
                    photoItem.InternationalPassportPhotosParams = null;
                    photoItem.Product = null;
                    photoItem.ProductFrame = null;
                    photoItem.ApplyCrop = true;
                }
            }
            // Adding mode lasts for one run only; it is cleared after every run that gets past the
            // HasPhotosLoaded check.
            state.IsAddingProducts = false;

            if (mustResume)
                state.PhotoLoader.Resume();
        }

        /// <summary>
        /// Decides whether the photo is cropped to fill. A missing product, or a frame whose fit or
        /// fill cannot change, forces true. Otherwise FillImages gives true, FitImages gives false,
        /// and any other result uses the product's default. For example, FitImages combined with a
        /// fixed frame still gives true.
        /// </summary>
        private bool GetApplyCrop(Product product, ProductFrame productFrame, OrderViewState state)
        {
            if (product == null)
                return true;
            if (productFrame != null && !productFrame.CanChangeFitOrFill())
                return true;
            switch (state.FitOrFillResult)
            {
                case SelectFitOrFillResult.FillImages: return true;
                case SelectFitOrFillResult.FitImages: return false;
                default: return product.GetDefaultApplyCrop();
            }
        }

        /// <summary>
        /// When the photo source is named exactly "Instagram" (a case-sensitive match) and the
        /// product has the alias "SYS_REPLACE_WITH_INSTAGRAM" (matched ignoring case), the product
        /// found by the alias "SYS_INSTAGRAM" is returned. A missing match, a failed lookup or any
        /// exception returns p unchanged.
        /// </summary>
        private Product GetProd(OrderViewState state, Product p)
        {
            try
            {
                if (state.PhotoSource != null && string.Equals(state.PhotoSource.Name, "Instagram") && p != null)
                {
                    if (p.Aliases.Any(x => x.Alias.Equals("SYS_REPLACE_WITH_INSTAGRAM", StringComparison.OrdinalIgnoreCase)))
                    {
                        Product product = DomainHelper.FindProductByAlias(state.UnitOfWork, "SYS_INSTAGRAM");
                        if (product != null)
                            return product;
                    }
                }
            }
            catch { }
            return p;
        }

        /// <summary>
        /// A photo counts as portrait only when its height exceeds its width, so square photos
        /// count as landscape. A portrait photo uses VerticalProductFrame when it is set. Otherwise
        /// a StandardProductFrame is swapped for its vertical or horizontal variant; an 800×1200
        /// photo, for example, gets the vertical variant. Any other frame, null included, is
        /// returned as it is.
        /// </summary>
        private ProductFrame GetProductFrame(PhotoItem photo, OrderViewState state)
        {
            var photoSize = photo.PixelSize;
            if (photoSize.Height > photoSize.Width && state.VerticalProductFrame != null)
                return state.VerticalProductFrame;
            StandardProductFrame standardProductFrame = state.ProductFrame as StandardProductFrame;
            if (standardProductFrame != null)
            {
                StandardProductFrame horizontalFrame = standardProductFrame.GetHorizontalOrVertical(true);
                StandardProductFrame verticalFrame = standardProductFrame.GetHorizontalOrVertical(false);
                if (photoSize.Height > photoSize.Width)
                    return verticalFrame;
                else
                    return horizontalFrame;
            }
            return state.ProductFrame;
        }

    }
}
