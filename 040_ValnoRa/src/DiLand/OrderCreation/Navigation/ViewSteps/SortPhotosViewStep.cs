/*
 * Offers photo sorting for the current product, using a Lanrenex-specific view on those systems.
 * Display hides the step on KIS systems, on BramerenLab with sorting disabled, and when there is
 * no product. Otherwise it filters the selected photos for the product and current order line.
 * Compositions need more than one photo, duplex products more than two, and both need page sorting
 * support. Other products, and any logged exception, hide it.
 */
using ValnoRa.Base.WindowsApp;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.DiLand.OrderCreation.Controls;
using ValnoRa.DiLand.OrderCreation.Helpers;
using ValnoRa.DiLand.OrderCreation.MediaLoading;
using ValnoRa.DiLand.OrderCreation.Navigation.Views;
using ValnoRa.DiLand.WindowsApp;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows;
using DevExpress.Xpo;
using System.Diagnostics.Contracts;


namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps
{
    class SortPhotosViewStep : OrderViewStep
    {
        public SortPhotosViewStep()
        {
            this.Title = "S_Views_SortPhotos_Title";
        }

        public override string GetInitialDisplayMessage()
        {
            return "S_Views_SortPhotos_InitialMessage";
        }

        protected override bool Display()
        {
            try
            {
                if (DiLandApp.Core.SystemSettings.IsKis)
                {
                    // lanledor: non permette il sort e sposta le foto in maniera non desiderata quando clicco su
                    // "mettili in ordine" 
                    return false;
                }
                if (DiLandApp.Core.SystemSettings.IsBramerenLab && !DiLandApp.Core.Settings.SortPhotosEnabled)
                {
                    return false;
                }
                OrderViewState viewState = ViewNavigator.ViewState;
                Product product = viewState.Product;
                if (product == null)
                {
                    return false;
                }
                // The filter is scoped to the current product and order line, so photos from other
                // lines do not count toward the thresholds.
                AllSelectedPhotosMediaFilter filter = new AllSelectedPhotosMediaFilter(viewState.PhotoLoader, viewState.Product, null, viewState.CurrentOrderLineGuid);
                ICollection<MediaItem> filteredItems = filter.GetFilteredItems();
                // Checked before duplex, so a product that is both uses the more-than-one rule: 2
                // photos show the step.
                if (product.IsComposition)
                {
                    // compositions: frame, slideshows, etc
                    return product.SupportsSortPages && filteredItems.Count > 1;
                }
                // Example: a duplex product supporting page sorting with 2 photos is hidden; with
                // 3 it is shown.
                if (product.IsDuplex)
                {
                    // duplex, including photobook
                    return product.SupportsSortPages && filteredItems.Count > 2;
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                return false;
            }
            return false;
        }

        protected override FrameworkElement GetOrderContent()
        {
            if (DiLandApp.Core.SystemSettings.IsLanrenex)
            {
                return new LanrenexSortPhotosView();
            }
            else
            {
                return new SortPhotosView();
            }
        }
    }
}
