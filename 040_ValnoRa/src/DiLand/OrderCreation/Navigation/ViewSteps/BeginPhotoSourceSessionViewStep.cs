/*
 * Starts a photo-loading session for the current media group and sets the view state's initial
 * filters. It makes sure a loader exists and running. It nests previous-session photos beside the
 * current group. Optionally it preselects every photo with a configured default print product. It
 * then picks between an all-photos filter with folders shown or the group's own filter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using DevExpress.Xpo;
using ValnoRa.Base;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.DiLand.OrderCreation.MediaLoading;
using ValnoRa.DiLand.WindowsApp;
using static ValnoRa.Base.Lang;
using ValnoRa.Base.Utils;
using ValnoRa.DiLand.OrderCreation.Navigation.PhotoSources;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps
{
	internal class BeginPhotoSourceSessionViewStep : ExecuteRelayJobViewStep
	{
        public BeginPhotoSourceSessionViewStep()
        {
        }

        public bool CanUseDefaultProduct { get; set; }

		protected override void OnExecute()
		{
			var viewState = ViewNavigator.ViewState;

			// An existing loader is reused; a new one is created and started only when none
			// exists.
			if (viewState.PhotoLoader == null)
			{
				viewState.CreatePhotoLoader();
				viewState.PhotoLoader.Start();
			}
			viewState.RequiresCancelConfirmation = true;
			PhotoItem.ForceHorizontally = DiLandApp.Core.Settings.RotateAllPhotosHorizontallyAfterLoading;

            MediaFilter initialFilter = null;

            // Previous-session photos go under a new unnamed root beside the current group. The
            // original group's filter is captured before the root replaces it.
            if (viewState.PreviousSessionPhotos.Count > 0)
            {
                initialFilter = viewState.MediaGroup.GetFilter();

                var newGroup = new ListMediaGroup(null, String.Empty, new List<MediaItem>());
                viewState.MediaGroup.Parent = newGroup;
                newGroup.Items.Add(viewState.MediaGroup);

                var newItems = viewState.PreviousSessionPhotos.Cast<MediaItem>().ToList();

                var prevSessionGroup = new ListMediaGroup(newGroup, LocManager.GetString("S_PreviousSessionPhotos"), newItems);
                newGroup.Items.Add(prevSessionGroup);
                // Items are reparented so they belong to the previous-session group rather than
                // their old parent.
                newItems.ForEach(a => a.Parent = prevSessionGroup);

                viewState.MediaGroup = newGroup;
            }

			viewState.MediaGroup.GenerateThumbnail();
			viewState.PhotoLoader.BeginSession(viewState.MediaGroup, selected: true, asVirtual: false);

            Product initialProduct = null;
            // The quantity is at least 1; a configured 0 or a negative value becomes 1.
            var productQuantity = Math.Max(1, DiLandApp.Core.Settings.DefaultPrintProductQuantity);

            int defaultPrintProductId;
            // The default product is used only when allowed, non-empty and parseable as an
            // integer; the key lookup can still yield null, which skips preselection.
            if (CanUseDefaultProduct && DiLandApp.Core.Settings.DefaultPrintProduct.HasContent() && Int32.TryParse(DiLandApp.Core.Settings.DefaultPrintProduct, out defaultPrintProductId))
            {
                initialProduct = viewState.UnitOfWork.GetObjectByKey<Product>(defaultPrintProductId);
            }
            
            if (initialProduct != null)
            {
                // The thread blocks, polling every 200 ms, until loading finishes, so every photo
                // exists before the product is assigned; afterwards IsLoading is false below.
                while (viewState.MediaGroup.IsLoading)
                    System.Threading.Thread.Sleep(200);
            }

            // The all-photos filter and folders are used only when the group asks for all items
            // and has finished loading; otherwise the captured previous-session filter or the
            // group's own filter is used.
            if (viewState.MediaGroup.TryToPresentAllItems && !viewState.MediaGroup.IsLoading)
            {
                initialFilter = new AllPhotosMediaFilter(viewState.PhotoLoader);
                viewState.ShowFolders = true;
            }
            else
            {
                initialFilter = initialFilter ?? viewState.MediaGroup.GetFilter();
                viewState.ShowFolders = false;
            }

            if (initialProduct != null)
            {
                foreach (var item in viewState.PhotoLoader.Items.OfType<PhotoItem>())
                {
                    // Photos that fail to initialise are flagged with a format error and
                    // deselected instead of aborting the loop.
                    try
                    {
                        item.Initialize();
                        item.Selected = true;
                        item.Product = initialProduct;
                        item.Quantity = productQuantity;
                    }
                    catch
                    {
                        item.FileFormatError = true;
                        item.Selected = false;
                    }
                }
            }

            // Sub-state filters are cleared so they do not keep a filter from an earlier session.
            viewState.SelectPhotosState.CurrentFilter = null;
            viewState.EditPhotosState.CurrentFilter = null;
            viewState.CurrentFilter = initialFilter;
            viewState.ThisFilter = initialFilter;
        }
    }
}
