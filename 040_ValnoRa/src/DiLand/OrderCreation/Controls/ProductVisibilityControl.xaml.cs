/*
 * Edits one ProductVisibility, passing the activated, visible and override-prices flags straight
 * through to that object. The constructor builds one price editor per price type the product
 * supports and places it in PricesContainer. Per-image prices also need the system-wide setting.
 * The product's default output channel decides whether the override checkbox appears. For a
 * server-and-local channel, the stored override flag shows or hides the price editors, and the
 * click handler repeats that check.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using static ValnoRa.Base.Lang;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.DiLand.OrderCreation.Misc.DomainObjectControllers;
using ValnoRa.DiLand.OrderCreation.Navigation.Views;
using ValnoRa.DiLand.WindowsApp;
using TabControl = System.Windows.Controls.TabControl;
using TabItem = System.Windows.Controls.TabItem;

namespace ValnoRa.DiLand.OrderCreation.Controls
{
    public partial class ProductVisibilityControl
    {
        /// <summary>
        /// Stays null when only the parameterless constructor runs; every property and the price
        /// building read through it.
        /// </summary>
        private readonly ProductVisibility visibility;

        public ProductVisibilityControl()
        {
            InitializeComponent();
            // Makes the control itself the source for any data bindings on it.
            DataContext = this;
        }

        public ProductVisibilityControl(ProductVisibility visibility)
            : this()
        {
            this.visibility = visibility;
            // Runs after the field is assigned because GetPricesControl reads visibility.
            PricesContainer.Content = GetPricesControl();

            var channel = visibility.Product.DefaultOutputProfileChannel;
            // With no channel, or a price source other than the two checked, neither the checkbox
            // nor the container visibility is changed, so both keep their markup values.
            if (channel != null)
            {
                if (channel.ProductPriceSource == ProductPriceSource.Server)
                {
                    OverrideServerPricesCheckBox.Visibility = Visibility.Collapsed;
                }
                else if (channel.ProductPriceSource == ProductPriceSource.ServerAndLocal)
                {
                    OverrideServerPricesCheckBox.Visibility = Visibility.Visible;
                    if (this.visibility.OverrideServerProductPrices)
                    {
                        PricesContainer.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        // Hidden keeps the container's layout space reserved, unlike the Collapsed
                        // used for the checkbox.
                        PricesContainer.Visibility = Visibility.Hidden;
                    }
                }
            }
        }

        public bool IsActivated
        {
            get { return visibility.Activated; }
            set
            {
                visibility.Activated = value;
            }
        }

        public bool OverrideServerPrices
        {
            get { return visibility.OverrideServerProductPrices; }
            set
            {
                visibility.OverrideServerProductPrices = value;
            }
        }

        public bool Visible
        {
            get
            {
                return visibility.Visible;
            }

            set
            {
                visibility.Visible = value;
            }
        }

        /// <summary>
        /// Each page holds a domain-object editor driven by a ProductPriceController for one price
        /// type, using the visibility's UnitOfWork.
        /// </summary>
        private TabItem GetPage(string header, ProductVisibility visibility, ProductPriceType priceType)
        {
            return new TabItem
            {
                Header = header,
                Content = new EditDomainObjectsView(new ProductPriceController(visibility, priceType), visibility.UnitOfWork)
            };
        }

        private object GetPricesControl()
        {
            var tabs = new List<TabItem>();

            if (visibility.Product.SupportsPricesPerOrderLine)
            {
                tabs.Add(GetPage(LocManager.GetString("S_Product_PricesPerOrderLine"), visibility, ProductPriceType.PerOrderLineQuantity));
            }

            if (visibility.Product.SupportsPricesPerPage)
            {
                tabs.Add(GetPage(LocManager.GetString("S_Product_PricesPerPage"), visibility, ProductPriceType.PerPageQuantity));
            }

            if (DiLandApp.Core.SystemSettings.SupportsPricesPerImage && visibility.Product.SupportsPricesPerImage)
            {
                tabs.Add(GetPage(LocManager.GetString("S_Product_PricesPerImage"), visibility, ProductPriceType.PerImageQuantity));
            }

            // With exactly one price type, the editor is shown without a tab header. Its Content
            // is cleared first because a WPF element can have only one logical parent. With no
            // supported types, an empty TabControl is returned.
            if (tabs.Count == 1)
            {
                var tab = tabs.First();
                var content = tab.Content;
                tab.Content = null;
                return content;
            }

            var control = new TabControl();

            foreach (var tab in tabs)
            {
                control.Items.Add(tab);
            }

            return control;
        }

        /// <summary>
        /// Mirrors the constructor's server-and-local branch by re-reading the stored override flag
        /// on each click.
        /// </summary>
        private void WhenOverrideServerPricesCheckBoxClick(object sender,
            RoutedEventArgs e)
        {
            if (visibility.OverrideServerProductPrices)
            {
                PricesContainer.Visibility = Visibility.Visible;
            }
            else
            {
                PricesContainer.Visibility = Visibility.Hidden;
            }
        }
    }
}
