/*
 * Combines a product/paper-type picker, a presentation-category picker and a frame picker into one
 * selection, exposed through the three Selected* properties. A change of product or paper type
 * rebuilds the category picker with up to four frame categories, each filtered to frames the
 * selected product accepts, and resizes the two layout columns. A change of category then loads
 * that category's accepted frames into the frame picker, or collapses the picker when there are
 * none. The initial frame and the frame-support flag are fixed once by the constructor and read by
 * both handlers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using DevExpress.Xpo;
using static ValnoRa.Base.Lang;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.DiLand.WindowsApp;
using UserControl = System.Windows.Controls.UserControl;
using Binding = System.Windows.Data.Binding;

namespace ValnoRa.DiLand.OrderCreation.Controls {
	/// <summary>
	/// Interaction logic for SelectProductThenCategoryThenFrameControl.xaml
	/// </summary>
	public partial class SelectProductThenCategoryThenFrameControl :
		UserControl,
		IProductPaperTypeFrameSelection {
		/// <summary>
		/// Passed to the frame picker as its preselection on every category change; stays null when
		/// the parameterless constructor is used.
		/// </summary>
		private readonly ProductFrame currentFrame;
		/// <summary>
		/// Defaults to true so the parameterless constructor keeps frames; when false the category
		/// handler only collapses the frame picker.
		/// </summary>
		private readonly Boolean supportsFrame = true;

		public SelectProductThenCategoryThenFrameControl() {
			InitializeComponent();
		}

		public SelectProductThenCategoryThenFrameControl(UnitOfWork unitOfWork, ICollection<Product> products,
			Product currentProduct, PaperType currentPaperType, ProductFrame currentFrame,
			Boolean supportsFrame = true)
			: this() {
			this.currentFrame = currentFrame;
			this.supportsFrame = supportsFrame;
			selectProductAndPaperTypeControl.Load(unitOfWork, products, currentProduct, currentPaperType);
			// Without frames the paper-type list is moved to the right side.
			if (!this.supportsFrame)
				selectProductAndPaperTypeControl.SetupPaperTypesToRight();

			// On a IXVONO quick lab where every offered product shares one output profile, products
			// are listed by their size in centimetres or inches rather than by name.
			if (DiLandApp.Core.SystemSettings.IsIxvonoQuickLab && products.Select(x => x.DefaultOutputProfileChannel.OutputProfile).Distinct().Count() == 1)
				selectProductAndPaperTypeControl.ChangeProductDisplayMemberPath("NameInCentimetersOrInches");
		}


		/// <summary>
		/// These properties read straight through to the child pickers, so they reflect the current
		/// UI state rather than any stored copy.
		/// </summary>
		public PaperType SelectedPaperType {
			get { return selectProductAndPaperTypeControl.SelectedPaperType; }
		}

		public Product SelectedProduct {
			get { return selectProductAndPaperTypeControl.SelectedProduct; }
		}

		public ProductFrame SelectedProductFrame {
			get { return selectProductFrameControl.SelectedProductFrame; }
		}

		/// <summary>
		/// Used both as the category picker's item filter and as the frame list filter, so both
		/// pickers agree; it requires a selected product.
		/// </summary>
		private Boolean AcceptProductFrameBySelectedProduct(ProductFrame frame) {
			return SelectedProduct.IsValidProductFrame(frame);
		}

		private void WhenCategorySelectionChanged(Object sender, EventArgs e) {
			// Starts collapsed and becomes visible only when the chosen category yields at least
			// one accepted frame.
			var frameVisibility = Visibility.Collapsed;
			if (!supportsFrame) {
				selectProductFrameControl.Visibility = frameVisibility;
				return;
			}

			var category = selectPresentationCategoryControl.SelectedPresentationCategory;
			if (category != null) {
				var frames =
					category.GetAllChildrenByType<ProductFrame>(false).Where(AcceptProductFrameBySelectedProduct).ToList();
				if (frames.Count > 0) {
					selectProductFrameControl.Load(frames, currentFrame, false);
					frameVisibility = Visibility.Visible;
				}
			}
			selectProductFrameControl.Visibility = frameVisibility;
		}

		private void WhenProductAndPaperTypeSelectionChanged(Object sender, EventArgs e) {
			var product = SelectedProduct;
			var currentEvent = DomainHelper.GetCurrentEvent(product.Session);
			var settings = Settings.GetSettings(product.Session);
			// The old frames belong to the previous product, so they are dropped before the
			// categories are rebuilt.
			selectProductFrameControl.Clear();
			selectPresentationCategoryControl.BeginUpdate();
			// The filter is set before the categories are added, inside the Begin/EndUpdate
			// bracket, so each category is shown with only frames valid for the new product.
			selectPresentationCategoryControl.ApplyItemFilter<ProductFrame>(AcceptProductFrameBySelectedProduct);
			selectPresentationCategoryControl.AddPresentationCategory(LocManager.GetString(
				"S_Controls_SelectProductsAndFrames_FramesOfProduct"), product.GetFramePresentationCategory());
			selectPresentationCategoryControl.AddPresentationCategory(
				LocManager.GetString("S_Controls_SelectProductsAndFrames_FramesOfEvent"),
				currentEvent.FramePresentationCategory);
			selectPresentationCategoryControl.AddPresentationCategory(
				LocManager.GetString("S_Controls_SelectProductsAndFrames_DefaultFrames"),
				settings.DefaultProductFramePresentationCategory);
			selectPresentationCategoryControl.AddPresentationCategory(
				LocManager.GetString("S_Controls_SelectProductsAndFrames_DefaultFrames"),
				settings.PrintWithFrameFramesPresentationCategory);
			selectPresentationCategoryControl.EndUpdate();
			// With no category at all, the products column takes the full width and the
			// categories-and-frames column shrinks to zero.
			if (selectPresentationCategoryControl.CountCategories() == 0) {
				ProductsAndPaperTypesColumn.Width = new GridLength(1, GridUnitType.Star);
				CategoriesAndFramesColumn.Width = new GridLength(0);
			}
			else {
				ProductsAndPaperTypesColumn.Width = new GridLength(1, GridUnitType.Auto);
				CategoriesAndFramesColumn.Width = new GridLength(1, GridUnitType.Star);
				// A single choice needs no picker; Hidden still reserves its layout space, unlike
				// Collapsed.
				if (selectPresentationCategoryControl.IsSingleChoice())
					selectPresentationCategoryControl.Visibility = Visibility.Hidden;
				else
					selectPresentationCategoryControl.Visibility = Visibility.Visible;
			}
		}

		/// <summary>
		/// Nothing happens here; the chosen frame is read on demand through SelectedProductFrame.
		/// </summary>
		private void WhenProductFrameSelectionChanged(Object sender, EventArgs e) {
		}
	}
}
