/*
 * Hosts the product, paper type and frame selection for an order in one of two layouts. One is two
 * tabs, one choosing by product first and one by frame first; the other is a single product-first
 * control. Which one is used depends on system settings and on the current event's frame
 * categories. The selection properties hold no state of their own: each asks GetSelection for the
 * active child control and reads its value.
 */
using System.Collections.Generic;
using DevExpress.Xpo;
using ValnoRa.Base.ComponentModel;
using System.Windows.Controls;
using System.Linq;
using static ValnoRa.Base.Lang;
using ValnoRa.Base.Utils;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.DiLand.Library.Domain.Products;
using ValnoRa.DiLand.WindowsApp;

namespace ValnoRa.DiLand.OrderCreation.Controls
{
    public partial class SelectProductControl : UserControl, IConfirmable
    {
        /// <summary>
        /// Chaining to the parameterless constructor runs InitializeComponent first, so Container
        /// exists before a child is placed in it.
        /// </summary>
        public SelectProductControl(UnitOfWork unitOfWork,
                                    ICollection<Product> products,
                                    Product currentProduct, PaperType currentPaperType, ProductFrame currentFrame)
            : this()
        {
            // Both tabs receive the same inputs, so either one starts from the current product,
            // paper type and frame.
            if (CanChooseByFrame(unitOfWork))
            {
                var tabControl = new TabControl();

                var tabItem1 = new TabItem { Header = LocManager.GetString("S_Controls_SelectProductsAndFrames_ByProduct") };
                tabItem1.Content = new SelectProductThenCategoryThenFrameControl(unitOfWork, products, currentProduct, currentPaperType, currentFrame, true);
                tabControl.Items.Add(tabItem1);

                var tabItem2 = new TabItem { Header = LocManager.GetString("S_Controls_SelectProductsAndFrames_ByFrame") };
                tabItem2.Content = new SelectCategoryThenFrameThenProductControl(unitOfWork, products, currentProduct, currentPaperType, currentFrame);
                tabControl.Items.Add(tabItem2);

                Container.Child = tabControl;
            }
            else if (DiLandApp.Core.SystemSettings.IsIxvonoQuickLab && currentProduct != null && !DiLandApp.Core.SystemSettings.IsStudio)
            {
                // In this branch the flag is true only when the current product's runtime type is
                // exactly PrintWithFrameProduct; a subclass of it gets false.
                var chooseByFrame = CommonUtils.IsExactInstanceOf(currentProduct, typeof (PrintWithFrameProduct));
                Container.Child = new SelectProductThenCategoryThenFrameControl(unitOfWork, products, currentProduct, currentPaperType, currentFrame, chooseByFrame);
            }
            else
            {
                // Reached when choosing by frame is unavailable and the quick lab branch does not
                // apply, for example on a quick lab with no current product.
                Container.Child = new SelectProductThenCategoryThenFrameControl(unitOfWork, products, currentProduct, currentPaperType, currentFrame, true);
            }
        }

        public SelectProductControl()
        {
            InitializeComponent();
        }

        public PaperType SelectedPaperType
        {
            get { return GetSelection().SelectedPaperType; }
        }

        public Product SelectedProduct
        {
            get { return GetSelection().SelectedProduct; }
        }

        public ProductFrame SelectedProductFrame
        {
            get { return GetSelection().SelectedProductFrame; }
        }

        public bool Confirm()
        {
            // Confirmation has nothing to check here and always succeeds.
            return true;
        }

        /// <summary>
        /// Offering tabs requires three things: a system that is not a quick lab, the
        /// CanChooseProductByFrame setting, and at least one usable frame category. The UnitOfWork
        /// is passed in as its XPO Session base type.
        /// </summary>
        private bool CanChooseByFrame(Session session)
        {
            if (DiLandApp.Core.SystemSettings.IsIxvonoQuickLab)
            {
                return false;
            }

            if (!DiLandApp.Core.SystemSettings.CanChooseProductByFrame)
            {
                return false;
            }

            var currentEvent = session.GetCurrentEvent();
            var settings = Settings.GetSettings(session);
            var frameCategories = new List<PresentationCategory> { currentEvent.FramePresentationCategory, settings.DefaultProductFramePresentationCategory };

            // True if either the current event's frame category or the default frame category from
            // settings is non-null and valid. Both null gives false.
            return frameCategories.Any(x => x != null && x.IsValidPresentationCategory());
        }

        private IProductPaperTypeFrameSelection GetSelection()
        {
            var selection = Container.Child;

            var tabControl = Container.Child as TabControl;
            if (tabControl != null)
            {
                // With tabs, the active child is the content of the currently selected tab, so
                // switching tabs switches which control answers the selection properties.
                selection = ((TabItem)tabControl.SelectedItem).Content as System.Windows.UIElement;
            }

            // Returns null if the hosted element does not implement
            // IProductPaperTypeFrameSelection.
            return selection as IProductPaperTypeFrameSelection;
        }
    }
}
