/*
 * A WPF panel that lets the user choose which products are visible, narrowing the product list
 * with multi-select filter lists. The constructor loads qualifying products through one
 * UnitOfWork, builds four filter list boxes, then fills the product list. Every filter change
 * reruns RefreshProducts, which preselects the products whose Visible is true. Selecting or
 * deselecting products writes Visible on those tracked objects, and Confirm commits the edits
 * through the same UnitOfWork.
 */
using ValnoRa.Base;
using ValnoRa.Base.Commanding;
using ValnoRa.Base.ComponentModel;
using static ValnoRa.Base.Lang;
using ValnoRa.Base.Utils;
using ValnoRa.Base.WindowsApp;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.DiLand.Library.Utils;
using DevExpress.Xpo;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace ValnoRa.DiLand.OrderCreation.ProcessView
{
    /// <summary>
    /// Interaction logic for EasyProductConfigurationProcessView.xaml
    /// </summary>
    public partial class EasyProductConfigurationProcessView : UserControl, IConfirmable
    {
        #region Fields

        private readonly List<Product> allProducts;

        private readonly CommandRegistry registry;

        private readonly UnitOfWork unitOfWork;

        /// <summary>
        /// True while RefreshProducts rebuilds the product selection, so the selection handler
        /// ignores those programmatic changes and leaves Visible untouched.
        /// </summary>
        private bool loading;

        #endregion

        #region Constructors
        public EasyProductConfigurationProcessView()
        {
            InitializeComponent();
            unitOfWork = new UnitOfWork();
            registry = new CommandRegistry(this);
            registry.Register("SelectAll", ProductsListBox.SelectAll);
            registry.Register("UnselectAll", ProductsListBox.UnselectAll);
            registry.Register("ResetFilter", ResetFilter);
            ProductsListBox.DisplayMemberPath = "FullNameWithCategory";
            ProductsListBox.SelectionChanged += WhenProductsListBoxSelectionChanged;

            // Products without a default channel or without an output profile are dropped here,
            // which lets the output-profile filters below dereference
            // DefaultOutputProfileChannel.OutputProfile without null checks.
            allProducts = new XPCollection<Product>(unitOfWork)
                .Where(x => x.DefaultOutputProfileChannel != null && x.DefaultOutputProfileChannel.OutputProfile != null)
                .ToList();

            // Projecting to an anonymous type before Distinct makes entries compare by their Text
            // value, so each category is listed once.
            AddFilter("S_prodotti", allProducts
                .Where(x => x.IxvonoCategory.HasContent())
                .Select(x => new { Text = x.IxvonoCategory })
                .Distinct()
                .OrderBy(x => x.Text)
                .Select(x => new FilterValue { Text = LocManager.GetString(x.Text), AcceptFunction = p => p.IxvonoCategory == x.Text }));

            AddFilter("S_Config_Products_ProductPaperType", new[] { PaperMediaType.Normal, PaperMediaType.Metallic, PaperMediaType.Perfo1, PaperMediaType.Perfo2, PaperMediaType.Perfo3, PaperMediaType.Sticker, PaperMediaType.SuperMatte }
                .Select(x => new FilterValue { Text = LocManager.GetString(EnumUtils.GetStringValue(x)), AcceptFunction = p => p.PaperMediaType == x }));

            AddFilter("S_Config_OutputProfiles", allProducts.Select(x => x.DefaultOutputProfileChannel.OutputProfile).Distinct().OrderBy(x => x.Name).Select(x => new FilterValue { Text = x.Name, AcceptFunction = p => p.DefaultOutputProfileChannel.OutputProfile == x }));

            // Only channels with Normal paper media produce entries, but the accept test uses
            // StartsWith on the channel name, so any product whose channel name begins with that
            // entry's text passes, whatever its paper media type.
            AddFilter("S_Config_OutputProfiles_Channels", allProducts
                .Select(x => x.DefaultOutputProfileChannel)
                .Distinct()
                .Where(x => x.PaperMediaType == PaperMediaType.Normal)
                .Select(x => new { Text = x.NameInCentimetersOrInches })
                .Distinct()
                .OrderBy(x => x.Text, new AlphanumNameComparer())
                .Select(x => new FilterValue { Text = x.Text, AcceptFunction = p => p.DefaultOutputProfileChannel.NameInCentimetersOrInches.StartsWith(x.Text) }));

            RefreshProducts();
        }
        #endregion

        #region Methods
        public bool Confirm()
        {
            // Persists the Visible flags changed through the product selection; the result is
            // always true.
            unitOfWork.CommitChanges();
            return true;
        }

        private void AddFilter(string title, IEnumerable<FilterValue> values)
        {
            var listBox = new ListBox
            {
                SelectionMode = SelectionMode.Multiple,
                DisplayMemberPath = "Text",
                FontSize = 13,
                ItemsSource = values.ToList()
            };
            listBox.SelectionChanged += WhenFilterChanged;

            var control = new HeaderedContentControl()
            {
                Header = LocManager.GetString(title),
                Content = listBox,
                Margin = new Thickness(2)
            };
            FilterPanel.Children.Add(control);
        }

        private void RefreshProducts()
        {
            loading = true;

            try
            {
                var products = allProducts.ToList();
                // Filters combine as AND across lists and OR within a list: a list with nothing
                // selected adds no condition, and with two entries selected a product passes if
                // either predicate accepts it.
                foreach (var listBox in FilterPanel.GetVisualChildren<ListBox>())
                {
                    var conditions = new List<Predicate<Product>>();
                    foreach (FilterValue item in listBox.SelectedItems)
                        conditions.Add(item.AcceptFunction);
                    if (conditions.Count > 0)
                        products = products.Where(x => conditions.Any(f => f(x))).ToList();
                }

                // Clearing the old selection and then re-adding the Visible products happens while
                // loading is set, so these changes do not write back to Visible.
                ProductsListBox.SelectedItems.Clear();
                ProductsListBox.ItemsSource = products;
                products
                    .Where(x => x.Visible == true)
                    .ToList()
                    .ForEach(x => ProductsListBox.SelectedItems.Add(x));
                if (products.Count > 0)
                    ProductsListBox.ScrollIntoView(products.First());
            }
            finally
            {
                // Reset in finally so a failure during filtering cannot leave the selection
                // handler permanently disabled.
                loading = false;
            }
        }

        private void ResetFilter()
        {
            // Each list that had a selection raises SelectionChanged when cleared, which reruns
            // RefreshProducts through WhenFilterChanged.
            foreach (var listBox in FilterPanel.GetVisualChildren<ListBox>())
                listBox.SelectedItems.Clear();
        }

        private void WhenFilterChanged(object sender, SelectionChangedEventArgs e)
        {
            RefreshProducts();
        }

        private void WhenProductsListBoxSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (loading)
                return;
            // Only user changes reach here. Newly selected products become visible and deselected
            // ones hidden, and the UnitOfWork keeps these edits until Confirm commits them.
            foreach (Product product in e.AddedItems)
                product.Visible = true;
            foreach (Product product in e.RemovedItems)
                product.Visible = false;
        }
        #endregion

        #region Types
        /// <summary>
        /// One filter entry: the label shown in a filter list and the predicate applied to each
        /// product when that entry is selected.
        /// </summary>
        private class FilterValue
        {
            #region Properties
            public Predicate<Product> AcceptFunction { get; set; }

            public string Text { get; set; }
            #endregion
        }
        #endregion
    }
}
