/*
 * Lets the user pick one product from an alphanumerically sorted list and then one of that
 * product's paper types. The paper types appear in a second list that is shown only when the
 * product offers at least one defined type. Load fills the product list and remembers the
 * preferred paper type. Each product selection change rebuilds the paper-type list through
 * LoadPaperTypes and then raises SelectionChanged. SelectedPaperType reads the visible paper-type
 * list, so it reports Undefined whenever that list is collapsed.
 */
using System;
using System.Collections.Generic;
using DevExpress.Xpo;
using static ValnoRa.Base.Lang;
using ValnoRa.Base.Utils;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.DiLand.Library.Utils;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace ValnoRa.DiLand.OrderCreation.Controls
{
    public partial class SelectProductAndPaperTypeControl : UserControl
    {
        /// <summary>
        /// Preferred paper type from the last Load. Each rebuild of the paper-type list reselects
        /// it if the newly chosen product offers it; otherwise the first listed type is taken.
        /// </summary>
        private PaperType currentPaperType;
        private Product currentProduct;

        public SelectProductAndPaperTypeControl()
        {
            InitializeComponent();
        }

        public event EventHandler SelectionChanged;

        public PaperType SelectedPaperType
        {
            get
            {
                // A collapsed container means the product offers no defined paper type, so
                // Undefined is returned even if items from an earlier product remain in the list.
                if (PaperTypesContainer.Visibility == Visibility.Visible)
                {
                    var item = PaperTypesListBox.SelectedItem as ListBoxItem;
                    if (item != null)
                    {
                        return (PaperType) item.Tag;
                    }
                }

                return PaperType.Undefined;
            }
        }

        public Product SelectedProduct
        {
            get { return ProductsListBox.SelectedItem as Product; }
        }

        private bool SupportsPaperTypes
        {
            get
            {
                // Returns true, so LoadPaperTypes always enters its paper-type branch.
                return true;
            }
        }

        /// <summary>
        /// Sets the name of the Product property whose value the product list shows as each item's
        /// text.
        /// </summary>
        public void ChangeProductDisplayMemberPath(string displayMemberPath)
        {
            ProductsListBox.DisplayMemberPath = displayMemberPath;
        }

        public void Clear()
        {
            // With no items there is no selected product, so LoadPaperTypes collapses the
            // paper-type container.
            ProductsListBox.ItemsSource = null;
            LoadPaperTypes();
        }

        public void Load(Session session, ICollection<Product> products, Product currentProduct, PaperType currentPaperType)
        {
            // The caller's collection is copied before sorting, so its own order is left as given.
            var sorotedProds = new List<Product>(products);
            sorotedProds.Sort(new AlphanumProductComparer(LocManager.CurrentLanguage));
            ProductsListBox.ItemsSource = sorotedProds;

            this.currentProduct = currentProduct;
            this.currentPaperType = currentPaperType;

            // Membership is checked on the original collection, which holds the same products as
            // the sorted copy. A current product not in it leaves the list unselected at this
            // point.
            ProductsListBox.SelectedItem = products.Contains(currentProduct) ? currentProduct : null;

            if (ProductsListBox.SelectedItem != null)
            {
                ProductsListBox.ScrollIntoView(ProductsListBox.SelectedItem);
            }

            // With no match, the first product in sorted order is selected. An empty collection
            // leaves nothing selected.
            if (ProductsListBox.SelectedItem == null && products.Count > 0)
            {
                ProductsListBox.SelectedIndex = 0;
            }

            LoadPaperTypes();
        }

        public void SetupPaperTypesToRight()
        {
            DockPanel.SetDock(PaperTypesContainer, Dock.Right);
            // FindResource throws if no resource keyed LeftMargin is reachable from this control.
            PaperTypesContainer.Margin = (Thickness)FindResource("LeftMargin");
        }

        private void LoadPaperTypes()
        {
            var visible = false;
            if (SupportsPaperTypes)
            {
                var curProd = SelectedProduct;
                // With no product selected the old items are not cleared, but visible stays false.
                // The container therefore collapses and SelectedPaperType returns Undefined.
                if (curProd != null)
                {
                    var paperTypes = curProd.GetPaperTypes();
                    PaperTypesListBox.Items.Clear();
                    foreach (PaperType type in paperTypes)
                    {
                        // Undefined is never offered as a choice. For example, types {Undefined,
                        // X} give one item, X, and a visible list, while a product whose only type
                        // is Undefined leaves the container collapsed.
                        if (type != PaperType.Undefined)
                        {
                            var item = new ListBoxItem
                            {
                                Content = LocManager.GetString(EnumUtils.GetStringValue(type)),
                                Tag = type
                            };
                            PaperTypesListBox.Items.Add(item);

                            if (type == currentPaperType)
                            {
                                PaperTypesListBox.SelectedItem = item;
                            }
                            visible = true;
                        }
                    }
                    // If the preferred type is not among this product's types, the first listed
                    // type becomes the selection.
                    if (PaperTypesListBox.SelectedItem == null && PaperTypesListBox.Items.Count > 0)
                    {
                        PaperTypesListBox.SelectedIndex = 0;
                    }
                }
            }

            PaperTypesContainer.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
        }

        private void OnSelectionChanged()
        {
            DelegateUtils.Invoke(SelectionChanged, this, EventArgs.Empty);
        }

        private void WhenProductsListBoxSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Paper types are rebuilt before the event is raised, so listeners reading
            // SelectedPaperType see the new product's types.
            LoadPaperTypes();
            OnSelectionChanged();
        }
    }
}
