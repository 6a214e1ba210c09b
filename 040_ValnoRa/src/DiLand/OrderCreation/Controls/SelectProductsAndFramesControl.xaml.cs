/*
 * Lets the user pick one or several products, then frames valid for them, and optionally a paper
 * type for the product in SelectedProduct. Frames are derived anew each time the product selection
 * changes. Frame categories from the product, the settings and the current event are collected,
 * filtered by DomainHelper.IsValidProductFrame, and merged without duplicates. UpdateData is
 * handed to the UnitOfWorkViewManager as its callback and is also run by the constructor; it
 * rebinds the products and rebuilds both dependent lists. BeginUpdate and EndUpdate bracket
 * changes so that SelectionChanged is not raised between them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DevExpress.Xpo;
using ValnoRa.Base.ComponentModel;
using static ValnoRa.Base.Lang;
using ValnoRa.Base.Utils;
using System.Windows;
using System.Windows.Controls;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.DiLand.WindowsApp.Components;

namespace ValnoRa.DiLand.OrderCreation.Controls
{
    public partial class SelectProductsAndFramesControl : UserControl, IConfirmable
    {
        /// <summary>
        /// Fixed at construction. It decides both list selection modes and whether an empty product
        /// selection shows all frames or none.
        /// </summary>
        private readonly bool isMultiSelection;

        private readonly ICollection<Product> products;

        private readonly UnitOfWorkViewManager viewManager;

        /// <summary>
        /// Set by BeginUpdate and cleared by EndUpdate. While it is set, OnSelectionChanged stays
        /// silent, but the lists are still rebuilt.
        /// </summary>
        private bool isUpdating;

        /// <summary>
        /// Preferred paper type used when the paper-type list is rebuilt. It is distinct from the
        /// visible selection that the SelectedPaperType getter reads.
        /// </summary>
        private PaperType selectedPaperType;

        public SelectProductsAndFramesControl()
        {
            InitializeComponent();
        }

        public SelectProductsAndFramesControl(UnitOfWork unitOfWork, ICollection<Product> products, bool isMultiSelection, Style framesListBoxStyle = null)
            : this()
        {
            // UpdateData is given as the view manager's callback for this unit of work.
            viewManager = new UnitOfWorkViewManager(this, unitOfWork, UpdateData, false);
            this.products = products;

            this.isMultiSelection = isMultiSelection;

            if (isMultiSelection)
            {
                ProductsListBox.SelectionMode = SelectionMode.Multiple;
                FramesListBox.SelectionMode = SelectionMode.Multiple;
            }
            else
            {
                ProductsListBox.SelectionMode = SelectionMode.Single;
                FramesListBox.SelectionMode = SelectionMode.Single;
            }

            if (framesListBoxStyle != null)
            {
                FramesListBox.Style = framesListBoxStyle;
            }

            // This runs before any object initializer, so SupportsPaperTypes is still false and
            // the paper-type list starts collapsed. Setting it later takes effect at the next
            // product selection change or UpdateData.
            UpdateData();
        }

        /// <summary>
        /// Defaults to false, in which case LoadPaperTypes collapses the paper-type container.
        /// </summary>
        public bool SupportsPaperTypes { get; set; }

        public event EventHandler SelectionChanged;

        public ProductFrame SelectedFrame
        {
            // In multiple selection mode WPF reports the first item of the current selection here.
            get { return FramesListBox.SelectedItem as ProductFrame; }
            set { FramesListBox.SelectedItem = value; }
        }

        public PaperType SelectedPaperType
        {
            get
            {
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
            // Only records the preference; the getter keeps reading the list until the next
            // LoadPaperTypes applies it.
            set { selectedPaperType = value; }
        }

        public Product SelectedProduct
        {
            // Also the first selected product in multiple mode, and paper types are loaded for
            // this product alone.
            get { return (Product) ProductsListBox.SelectedItem; }
            set { ProductsListBox.SelectedItem = value; }
        }

        public void BeginUpdate()
        {
            isUpdating = true;
        }

        public bool Confirm()
        {
            return true;
        }

        public void EndUpdate()
        {
            isUpdating = false;
        }

        public ICollection<ProductFrame> GetSelectedFrames()
        {
            return FramesListBox.SelectedItems.Cast<ProductFrame>().ToList();
        }

        public ICollection<Product> GetSelectedProducts()
        {
            return ProductsListBox.SelectedItems.Cast<Product>().ToList();
        }

        public void SetSelectedFrames(IEnumerable<ProductFrame> frames)
        {
            FramesListBox.SelectedItems.ReplaceWithRange(frames);
        }

        public void SetSelectedProducts(IEnumerable<Product> products)
        {
            ProductsListBox.SelectedItems.ReplaceWithRange(products);
        }

        private ICollection<ProductFrame> GetFramesByProducts(IEnumerable<Product> products)
        {
            // The result is a union over all given products, so a frame valid for only one of them
            // is still listed.
            var productFrame = new List<ProductFrame>();
            foreach (Product product in products)
            {
                var productFrames = new List<ProductFrame>();
                var presentationCategories = new List<PresentationCategory>();
                // Three sources per product: its own frame category, the default frame category
                // from settings, and the current event's frame category. Null or childless ones
                // are skipped.
                presentationCategories.Add(product.GetFramePresentationCategory());
                presentationCategories.Add(Settings.GetSettings(viewManager.UnitOfWork).DefaultProductFramePresentationCategory);
                presentationCategories.Add(viewManager.UnitOfWork.GetCurrentEvent().FramePresentationCategory);
                foreach (var presentationCategory in presentationCategories)
                {
                    if (presentationCategory != null && presentationCategory.Children.Count > 0)
                    {
                        productFrames.AddRange(presentationCategory.GetAllChildrenByType<ProductFrame>(false));
                    }
                }

                // Only frames that DomainHelper.IsValidProductFrame accepts for this product are
                // kept, so a frame reached through a shared category can still be dropped.
                productFrame.AddRange(productFrames.Where(x => DomainHelper.IsValidProductFrame(product, x)).ToList());
            }

            // Distinct removes frames reached through more than one category or product. For
            // example, a frame F valid for two selected products, found once per product through
            // the default category, appears once.
            return productFrame.Distinct().ToList();
        }

        private void LoadPaperTypes()
        {
            var visible = false;
            if (SupportsPaperTypes)
            {
                var currProd = SelectedProduct;
                // Clearing here keeps a previous product's paper types out of the list.
                if (currProd == null)
                {
                    PaperTypesListBox.Items.Clear();
                }
                else
                {
                    var paperTypes = currProd.GetPaperTypes();
                    PaperTypesListBox.Items.Clear();

                    foreach (PaperType type in paperTypes)
                    {
                        if (type != PaperType.Undefined)
                        {
                            var item = new ListBoxItem
                                           {
                                               Content = LocManager.GetString(type.GetStringValue()),
                                               Tag = type
                                           };
                            PaperTypesListBox.Items.Add(item);

                            // A match with the stored preference selects that item; otherwise the
                            // first item is chosen below.
                            if (type == selectedPaperType)
                            {
                                PaperTypesListBox.SelectedItem = item;
                            }

                            visible = true;
                        }
                    }

                    if (PaperTypesListBox.SelectedItem == null && PaperTypesListBox.Items.Count > 0)
                    {
                        PaperTypesListBox.SelectedIndex = 0;
                    }
                }
            }

            PaperTypesContainer.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
        }

        private void LoadProductFrames()
        {
            var prod = ProductsListBox.SelectedItems.Cast<Product>().ToList();
            ICollection<ProductFrame> frames = null;

            // Three outcomes. Selected products give their valid frames; no selection in multiple
            // mode binds an XPCollection of every ProductFrame in the unit of work; no selection
            // in single mode binds null.
            if (prod.Count > 0)
            {
                frames = GetFramesByProducts(prod);
            }
            else if (isMultiSelection)
            {
                frames = new XPCollection<ProductFrame>(viewManager.UnitOfWork);
            }

            FramesListBox.ItemsSource = frames;
            // The frame list is hidden when it would be empty, including the null case.
            FramesListBox.Visibility = frames != null && frames.Count > 0 ? Visibility.Visible : Visibility.Collapsed;
        }

        private void OnSelectionChanged()
        {
            // Changes made between BeginUpdate and EndUpdate reach no listener.
            if (!isUpdating)
            {
                DelegateUtils.Invoke(SelectionChanged, this, EventArgs.Empty);
            }
        }

        private void UpdateData()
        {
            // Rebinding products can change the selection, so paper types and frames are rebuilt
            // afterwards from whatever is selected.
            ProductsListBox.ItemsSource = products;
            LoadPaperTypes();
            LoadProductFrames();
        }

        private void WhenFramesListBoxSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            OnSelectionChanged();
        }

        private void WhenProductsListBoxSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Frames and paper types are both rebuilt before the event is raised, so listeners see
            // lists that match the new product selection.
            LoadProductFrames();
            LoadPaperTypes();
            OnSelectionChanged();
        }
    }
}
