/*
 * Lets the user narrow a choice in three cascading steps: presentation category, then product
 * frame, then product and paper type. The constructor offers two categories, the current event's
 * frame category and the settings' default frame category, and hides the category chooser when
 * there is only a single choice. Choosing a category loads that category's ProductFrame children
 * into the frame control. Choosing a frame filters the given products to those valid for it and
 * loads them into the product and paper type control. An empty selection at any step clears the
 * next step. The interface properties read the final choices directly from the nested controls.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using DevExpress.Xpo;
using static ValnoRa.Base.Lang;
using ValnoRa.DiLand.Library.Domain;

namespace ValnoRa.DiLand.OrderCreation.Controls
{
    public partial class SelectCategoryThenFrameThenProductControl : IProductPaperTypeFrameSelection
    {
        /// <summary>
        /// The current frame, paper type and product are passed to the nested controls on each
        /// reload so they can be preselected.
        /// </summary>
        private readonly ProductFrame currentFrame;
        private readonly PaperType currentPaperType;
        private readonly Product currentProduct;
        /// <summary>
        /// The full product list, filtered again each time the selected frame changes.
        /// </summary>
        private readonly ICollection<Product> products;
        private readonly UnitOfWork unitOfWork;

        public SelectCategoryThenFrameThenProductControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The parameterless constructor only builds the UI, so the data fields stay null unless
        /// this overload is used.
        /// </summary>
        public SelectCategoryThenFrameThenProductControl(UnitOfWork unitOfWork, ICollection<Product> products, Product currentProduct, PaperType currentPaperType,
                                                         ProductFrame currentFrame)
            : this()
        {
            this.unitOfWork = unitOfWork;
            this.products = products;
            this.currentProduct = currentProduct;
            this.currentPaperType = currentPaperType;
            this.currentFrame = currentFrame;

            var currentEvent = DomainHelper.GetCurrentEvent(unitOfWork);
            var settings = Settings.GetSettings(unitOfWork);

            // The frame list starts empty until a category selection loads it.
            selectProductFrameControl.Clear();

            selectPresentationCategoryControl.BeginUpdate();
            selectPresentationCategoryControl.AddPresentationCategory(
                LocManager.GetString("S_Controls_SelectProductsAndFrames_FramesOfEvent"), currentEvent.FramePresentationCategory);
            selectPresentationCategoryControl.AddPresentationCategory(
                LocManager.GetString("S_Controls_SelectProductsAndFrames_DefaultFrames"), settings.DefaultProductFramePresentationCategory);
            selectPresentationCategoryControl.EndUpdate();

            // With only one category to pick, the chooser is hidden because the user has nothing
            // to decide there.
            if (selectPresentationCategoryControl.IsSingleChoice())
                PresentationCategoryContainer.Visibility = Visibility.Collapsed;
            else
                PresentationCategoryContainer.Visibility = Visibility.Visible;
        }

        #region IProductPaperTypeFrameSelection Members

        public PaperType SelectedPaperType
        {
            get { return selectProductAndPaperTypeControl.SelectedPaperType; }
        }

        public Product SelectedProduct
        {
            get { return selectProductAndPaperTypeControl.SelectedProduct; }
        }

        public ProductFrame SelectedProductFrame
        {
            get { return selectProductFrameControl.SelectedProductFrame; }
        }

        #endregion

        private bool AcceptProductBySelectedProductFrame(Product product)
        {
            // Keeps a product only when it accepts the currently selected frame; it is called only
            // while a frame is selected.
            return product.IsValidProductFrame(SelectedProductFrame);
        }

        private void WhenCategorySelectionChanged(object sender, System.EventArgs e)
        {
            if (selectPresentationCategoryControl.SelectedPresentationCategory != null)
            {
                // Only ProductFrame children of the chosen category become the frame list, with
                // currentFrame passed for preselection.
                var rootFrames = selectPresentationCategoryControl.SelectedPresentationCategory.GetAllChildrenByType<ProductFrame>(false).ToList();
                selectProductFrameControl.Load(rootFrames, currentFrame, true);
            }
            else
                selectProductFrameControl.Clear();
        }

        private void WhenProductAndPaperTypeSelectionChanged(object sender, System.EventArgs e)
        {
        }

        private void WhenProductFrameSelectionChanged(object sender, System.EventArgs e)
        {
            // A null frame means nothing is selected, so the product list is cleared and no filter
            // runs against a missing frame.
            if (SelectedProductFrame != null)
            {
                // For example, ten products of which three accept the selected frame leave three
                // entries, with currentProduct and currentPaperType offered as the preselection.
                var productsByFrame = products.Where(AcceptProductBySelectedProductFrame).ToList();
                selectProductAndPaperTypeControl.Load(unitOfWork, productsByFrame, currentProduct, currentPaperType);
            }
            else
                selectProductAndPaperTypeControl.Clear();
        }
    }
}
