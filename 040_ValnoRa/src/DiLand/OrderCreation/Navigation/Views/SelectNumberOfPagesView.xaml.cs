/*
 * Lets the user pick a page count for a composition product within a given range, stepping only to
 * counts the product accepts. The range comes through the constructor, which also hooks the Loaded
 * handler. On load, the product is read from the navigator's view state and a starting count is
 * chosen. The Increment and Decrement handlers then move the count, and Confirm writes it back to
 * the view state.
 */
using System;
using System.Windows;

using ValnoRa.Base;
using ValnoRa.Base.ComponentModel;
using ValnoRa.Base.WindowsApp.Navigation;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.DiLand.Library.Domain.Products;

namespace ValnoRa.DiLand.OrderCreation.Navigation.Views
{
    public partial class SelectNumberOfPagesView : IConfirmable
    {
        private int currentNoOfPages;
        private Range<Int32> pageRange;
        private CompositionProduct product;
		private ProductTheme theme;
        
        public SelectNumberOfPagesView()
        {
            this.InitializeComponent();
        }
        
        /// <summary>
        /// Only this constructor sets pageRange and subscribes WhenLoaded, and the stepping and
        /// validation methods rely on both.
        /// </summary>
        public SelectNumberOfPagesView(Range<Int32> range) : this()
        {
            this.pageRange = range;
            this.Loaded += this.WhenLoaded;
        }
        
        public bool Confirm()
        {
            var viewState = this.GetViewNavigator<OrderViewState>().ViewState;            
            viewState.NumberOfPages = this.currentNoOfPages;
            return true;
        }
        
        private void DecNoOfPages()
        {
            // Steps down one at a time until a valid count is hit; if no count above the minimum
            // is valid, the count ends at the minimum even when that value itself is invalid.
            while (this.currentNoOfPages > this.pageRange.Minimum)
            {
                this.currentNoOfPages--;
                if (this.IsValidNoOfPages(this.currentNoOfPages))
                {
                    break;
                }
            }
            this.RefreshNoOfPages();
        }
        
        private void Decrement(Object sender, RoutedEventArgs e)
        {
            this.DecNoOfPages();
        }
        
        private Int32 GetInitialNoOfPages(Range<Int32> range)
        {
            // Starts from the midpoint and walks up: for a range of 10 to 40 it tries 25, then 26,
            // and so on, stopping at the first valid count or at the maximum.
            var result = (range.Minimum + range.Maximum) / 2;
            while (!this.IsValidNoOfPages(result) && result < this.pageRange.Maximum)
            {
                result++;
            }
            return result;
        }
        
        private void IncNoOfPages()
        {
            while (this.currentNoOfPages < this.pageRange.Maximum)
            {
                this.currentNoOfPages++;
                if (this.IsValidNoOfPages(this.currentNoOfPages))
                {
                    break;
                }
            }
            this.RefreshNoOfPages();
        }
        
        private void Increment(Object sender, RoutedEventArgs e)
        {
            this.IncNoOfPages();
        }
        
        private Boolean IsValidNoOfPages(Int32 noOfPages)
        {
            return this.product.IsValidNoOfPages(noOfPages,false, 1);
        }
        
        private void RefreshNoOfPages()
        {
            // Every change to the count reaches the screen only through this text block update.
            this.NumberOfPagesTextBlock.Text = this.currentNoOfPages.ToString();
        }

        private void WhenLoaded(Object sender, RoutedEventArgs e)
        {            
            var viewState = this.GetViewNavigator<OrderViewState>().ViewState;
            product = (CompositionProduct)viewState.Product;
			theme = viewState.ProductTheme;

            this.currentNoOfPages = this.GetInitialNoOfPages(this.pageRange);
            this.RefreshNoOfPages();
        }
    }
}
