/*
 * Lets the user add themes under a product's theme category. Each new theme is pre-filled with one
 * layout group per template page of that product.
 */
using ValnoRa.DiLand.Library.Domain;
using DevExpress.Xpo;

namespace ValnoRa.DiLand.OrderCreation.Misc.PresentationControllers {
	public class ProductThemePresentationController : PresentationController {
		private readonly Product product;

		public ProductThemePresentationController(Product product) {
			this.product = product;
		}

		public override bool SupportsAddItem {
			get {
				return true;
			}
		}

		public override PresentationItem CreateItem(Session session) {
			ProductTheme result = new ProductTheme(session);
			// Creates one ProductPageLayoutGroup per template page in the theme's session, so a
			// product with 4 pages gives 4 groups.
			foreach (TemplatePage page in product.GetTemplatePages()) {
				result.PageLayoutGroups.Add(new ProductPageLayoutGroup(session){Group = page.LayoutGroupId});
			}
			return result;
		}

		public override PresentationCategory GetDefaultCategory(Session session) {
			return product.ThemePresentationCategory;
		}
	}
}
