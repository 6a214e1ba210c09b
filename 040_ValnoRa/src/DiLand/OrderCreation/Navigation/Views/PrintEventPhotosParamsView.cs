/*
 * Lets the user choose the product for printing event photos. The list holds a default entry
 * followed by every product from the view state's unit of work. Confirm stores the chosen product
 * in ViewState.ProcessEventPhotosParams.
 */
using System.Windows;
using System.Windows.Controls;

using DevExpress.Xpo;
using ValnoRa.Base.ComponentModel;
using static ValnoRa.Base.Lang;
using ValnoRa.DiLand.Library.Domain;

namespace ValnoRa.DiLand.OrderCreation.Navigation.Views
{
    public class PrintEventPhotosParamsView : OrderViewBase, IConfirmable
    {
        private ListBox productsListBox;

        static PrintEventPhotosParamsView()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(PrintEventPhotosParamsView), new FrameworkPropertyMetadata(typeof(PrintEventPhotosParamsView)));
        }

        public PrintEventPhotosParamsView() : base(null) { }

        public bool Confirm()
        {
            // The default entry has no Tag, so choosing it stores a null Product. Confirm always
            // returns true.
            var tag = ((ListBoxItem)this.productsListBox.SelectedItem).Tag;
            var product = tag as Product;
            this.ViewState.ProcessEventPhotosParams.Product = product;

            return true;
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            this.productsListBox = (ListBox)this.GetTemplateChild("PART_ProductsListBox");
        }

        protected override void OnLoaded()
        {
            base.OnLoaded();

            this.LoadProducts();            
        }

        private void LoadProducts()
        {
            OrderViewState viewState = this.ViewState;

            this.productsListBox.Items.Clear();

            this.productsListBox.Items.Add(new ListBoxItem {Content = LocManager.GetString("S_Views_PrintEventPhotoParams_DefaultProduct")});

            var products = DomainHelper.GetAllProducts(viewState.UnitOfWork);
            foreach (var product in products)
            {
                this.productsListBox.Items.Add(new ListBoxItem { Content = product.Name, Tag = product });
            }

            // Selecting index 0 gives Confirm a selected item even if the user never touches the
            // list.
            this.productsListBox.SelectedIndex = 0;
        }
    }
}
