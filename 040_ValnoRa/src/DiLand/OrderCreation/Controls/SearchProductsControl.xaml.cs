/*
 * Lets the user search a prepared list of products by name and pick one. The second constructor
 * builds the ProductInfo rows once. Each row comes from a product linked under the default
 * presentation category, and its price and fee come from the default price list. On Loaded, the
 * default collection view over that list is attached to ProductsItemsControl and then refiltered
 * on every text change. Queries shorter than two characters show no rows, and longer ones match
 * names case-insensitively.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using ValnoRa.Base;
using ValnoRa.Base.ComponentModel;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.DiLand.OrderCreation.Navigation.Views;
using static ValnoRa.Base.Lang;

using DevExpress.Xpo;

namespace ValnoRa.DiLand.OrderCreation.Controls
{
    public partial class SearchProductsControl : IConfirmable
    {
        private readonly List<ProductInfo> products;
        private readonly Session session;
        private ICollectionView productsView;

        public SearchProductsControl()
        {
            InitializeComponent();

            Loaded += WhenLoaded;
        }

        public SearchProductsControl(Session session, List<Product> dbProducts, PhotoSource photoSource) : this()
        {
            // session must be assigned before GetProducts runs, because GetProducts reads the
            // settings through it.
            this.session = session;
            products = GetProducts(dbProducts, photoSource);
        }

        public Product SelectedProduct
        {
            get
            {
                // Null when no row is selected, so callers then get a null Product.
                var productInfo = ProductsItemsControl.SelectedItem as ProductInfo;
                return productInfo?.Product;
            }
        }

        public bool Confirm()
        {
            return true;
        }

        private List<ProductInfo> GetProducts(List<Product> dbProducts, PhotoSource photoSource)
        {
            var settings = Settings.GetSettings(session);
            var activePriceList = settings.DefaultPriceList;
            var activeProductCategory = settings.DefaultProductPresentationCategory;
            var result = new List<ProductInfo>();

            foreach (var dbProduct in dbProducts)
            {
                // A product with no ProductPresentationLink under the default presentation
                // category is left out of the search list entirely.
                var presentationItem = activeProductCategory.GetAllChildrenByType<ProductPresentationLink>().Where(x => x.Product == dbProduct).FirstOrDefault();
                if (presentationItem == null)
                    continue;

                var productInfo = new ProductInfo
                {
                    Product = dbProduct,
                    Name = dbProduct.TranslatedName,
                    OutputProfile = LocManager.GetString(dbProduct.DefaultOutputProfileChannel.GetDisplaySourceNameOrOutputProfile(true))
                };

                // The link's parent supplies the category name; a link without a parent leaves
                // Category null.
                if (presentationItem != null && presentationItem.Parent != null)
                    productInfo.Category = presentationItem.Parent.TranslatedName;

                var productPrice = dbProduct.GetPrice(activePriceList, photoSource);
                // Without a price, Price and FixFee stay at decimal zero.
                if (productPrice != null)
                {
                    productInfo.Price = productPrice.Price;
                    productInfo.FixFee = productPrice.FixFee;
                }
                result.Add(productInfo);
            }

            return result;
        }

        private void UpdateSearchResult()
        {
            if (productsView == null)
            {
                // The view is created on the first update, which runs from Loaded, and then
                // reused, so each keystroke only replaces its Filter.
                productsView = CollectionViewSource.GetDefaultView(products);
                ProductsItemsControl.ItemsSource = productsView;
            }

            var text = SearchTextBox.Text;
            // Fewer than two characters hides every row rather than showing all products.
            if (text.Length < 2)
            {
                productsView.Filter = x => false;
                return;
            }

            productsView.Filter = p =>
                {
                    var product = (ProductInfo)p;
                    // Case-insensitive substring match on the translated name, e.g. "ab" matches
                    // "Tablet".
                    return product.Name.IndexOf(text, System.StringComparison.OrdinalIgnoreCase) >= 0;
                };
            // Selects the first row that passes the filter, so SelectedProduct returns the first
            // match without the user clicking.
            ProductsItemsControl.SelectedIndex = 0;
        }

        private void WhenLoaded(object sender, RoutedEventArgs e)
        {
            DialogControl.ExpandToMax(this);
            UpdateSearchResult();
            // Clears the wait indicator of the enclosing OrderView once the list is ready for
            // input.
            this.FindAncestor<OrderView>().HideWait();
            SearchTextBox.Focus();
        }

        private void WhenSearchTextBoxTextChanged(object sender, TextChangedEventArgs e)
        {
            UpdateSearchResult();
        }

        private class ProductInfo
        {
            public string Category { get; set; }
            public decimal FixFee { get; set; }
            public string Name { get; set; }
            public string OutputProfile { get; set; }
            public decimal Price { get; set; }
            public Product Product { get; set; }
        }
    }
}
