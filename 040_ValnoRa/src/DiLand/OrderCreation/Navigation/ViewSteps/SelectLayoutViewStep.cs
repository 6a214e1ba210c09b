/*
 * Offers page layouts from the first layout group of the product theme. Display counts the
 * selected photos by orientation and asks the layouts provider for layouts matching those counts.
 * It caches them in layoutsToSelect and shows the step only if any match. IsItemVisible then hides
 * layout items outside that cache, so Display must run first. Selecting stores the layout, copies
 * any server-side code to the view state, and advances.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using ValnoRa.Base.WindowsApp;
using static ValnoRa.Base.Lang;
using ValnoRa.DiLand.OrderCreation.Controls;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.DiLand.WindowsApp;
using ValnoRa.Base;
using ValnoRa.Base.Utils;
using ValnoRa.DiLand.OrderCreation.MediaLoading;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps
{
    class SelectLayoutViewStep : SelectOptionViewStep
    {
        /// <summary>
        /// Written by Display and read by IsItemVisible; stays null until Display reaches the
        /// provider call.
        /// </summary>
        private ICollection<IProductPageLayout> layoutsToSelect;

        public SelectLayoutViewStep()
        {
            this.Title = "Scegli la grafica";
        }

        public override void Initialize()
        {
            base.Initialize();
        }

        protected override void AddOptions(Action<Option> add)
        {
            ProductTheme theme = ViewNavigator.ViewState.ProductTheme;
            // Only the group at index 0 is used, so the theme needs at least one page layout
            // group.
            PresentationCategory category = theme.PageLayoutGroups[0].PageLayoutPresentationCategory;
            AddOptionsFromPresentationCategory(add, category, null);
        }

        protected override bool Display()
        {
            OrderViewState viewState = ViewNavigator.ViewState;
            // Product is not null-checked, so a view state with a theme must also have a product.
            if (viewState.ProductTheme != null && viewState.Product.CanSelectLayout())
            {
                LayoutsProvider provider = viewState.GetLayoutsProvider();
                if (provider != null)
                {
                    List<PhotoItem> photos = (from x in CollectionUtils.FilterByType<PhotoItem>(ViewNavigator.ViewState.PhotoLoader.Items)
                                              where x.Selected
                                              select x).ToList();
                    // Counts photos wider than tall; the remainder, squares included, goes into
                    // noOfHorizontalPhotos. Example: 5 selected, 3 wider than tall, gives 3 and 2.
                    int noOfVerticalPhotos = (from x in photos
                                              where x.PixelWidth > x.PixelHeight
                                              select x).Count();
                    int noOfHorizontalPhotos = photos.Count - noOfVerticalPhotos;
                    this.layoutsToSelect = provider.GetPageLayoutsByNoOfImages(viewState.ProductTheme.PageLayoutGroups[0].Group, noOfVerticalPhotos, noOfHorizontalPhotos);
                    return (this.layoutsToSelect.Count > 0);
                }
            }
            return false;
        }

        protected override bool IsItemVisible(PresentationItem item)
        {
            bool visible = base.IsItemVisible(item);
            if (visible)
            {
                IProductPageLayout layout = item as IProductPageLayout;
                if (layout != null)
                {
                    // Only layout items are filtered; other items keep the base visibility.
                    return this.layoutsToSelect.Contains(layout);
                }
            }
            return visible;
        }

        protected override void SelectOption(object argument)
        {
            IProductPageLayout layout = (IProductPageLayout)argument;
            ViewNavigator.ViewState.SelectedLayout = layout;
            // A null or empty ServerSideCode leaves CalmelioGraphics as it was.
            if (!string.IsNullOrEmpty(layout.ServerSideCode))
            {
                // in un certo senso questo serve per evitare che le foto siano sovrascritte o ulteriormente impostate dall'operatore
                ViewNavigator.ViewState.CalmelioGraphics = layout.ServerSideCode;
            }
            ViewNavigator.ActivateNextView();
        }
    }
}
