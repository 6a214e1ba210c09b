/*
 * Defines a step whose content would be a page-count view built from the range field. Display
 * returns false in every case, and PassThrough only calls the base. The range field is not
 * assigned anywhere in this class, so the view would receive its default value.
 */
using System;
using System.Linq;

using ValnoRa.Base.WindowsApp;
using static ValnoRa.Base.Lang;
using ValnoRa.DiLand.OrderCreation.Controls;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.DiLand.WindowsApp;
using ValnoRa.DiLand.OrderCreation.Navigation.Views;
using ValnoRa.DiLand.OrderCreation.MediaLoading;
using ValnoRa.Base;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps
{
    class SelectNumberOfPagesViewStep : OrderViewStep
    {
        private Range<int> range;

        public SelectNumberOfPagesViewStep()
        {
            this.Title = "Numero di pagine della composizione";
        }

        public override void PassThrough()
        {
            base.PassThrough();
        }

        protected override bool Display()
        {
            return false;
        }

        protected override System.Windows.FrameworkElement GetOrderContent()
        {

            return new SelectNumberOfPagesView(this.range);
        }

        /// <summary>
        /// Counts selected photos whose product is the view state's current product; returns 0 when
        /// there is no product theme.
        /// </summary>
        private int GetNoOfImages()
        {
            OrderViewState viewState = ViewNavigator.ViewState;
            if (viewState.ProductTheme != null)
            {
                var allPhotos = viewState.PhotoLoader.GetSelectedItems();
                return (from p in allPhotos
                        where p.Product == viewState.Product
                        select p).Count();
            }
            return 0;
        }
    }
}
