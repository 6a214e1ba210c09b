/*
 * Supplies the product tree used for presentation editing. It decides which product kinds can be
 * added from the system features, and it picks the category to edit: the one with the given key,
 * or the default from settings. It also builds a draggable tree of all products grouped by output
 * profile and product type. The category choice decides which maintenance action is offered:
 * regenerating categories for the default category, or copying from the default into another one.
 * IsDefaultProductCategory and both actions each open their own Session.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ValnoRa.Base.Jobs;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.DiLand.Library.Jobs;
using ValnoRa.DiLand.OrderCreation.Misc.DomainObjectControllers;
using ValnoRa.DiLand.WindowsApp;
using ValnoRa.DiLand.OrderCreation.Navigation;
using System.Windows;
using ValnoRa.DiLand.WindowsApp.Windows;
using System.Windows.Controls;
using DevExpress.Xpo;

namespace ValnoRa.DiLand.OrderCreation.Misc.PresentationControllers {
	public class ProductPresentationController : PresentationController {
		/// <summary>
		/// When null, the controller works on the default product category from settings; otherwise
		/// it works on the category with this key.
		/// </summary>
		private readonly int? categoryKey;

		public ProductPresentationController(int? categoryKey = null) {
			this.categoryKey = categoryKey;
		}

		public override bool SupportsAddItem {
			get {
				return GetCreableTypes().Count > 0;
			}
		}

		/// <summary>
		/// Opens a fresh Session on each read and compares by Oid, because the two objects are
		/// fetched separately. With no categoryKey, both sides resolve to the same default, so the
		/// result is true.
		/// </summary>
		private bool IsDefaultProductCategory {
			get {
				using (Session session = new Session()) {
					PresentationCategory defaultProductPresentationCategory = Settings.GetSettings(session).DefaultProductPresentationCategory;
					PresentationCategory category = GetDefaultCategory(session);
					return defaultProductPresentationCategory.Oid == category.Oid;
				}
			}
		}

		/// <summary>
		/// Each of the three product kinds is checked on its own, so the list holds zero to three
		/// entries. ItemProduct needs both the dwplus program tag and IsSelvaLorEnabled.
		/// </summary>
		public override ICollection<DomainObjectCreableType> GetCreableTypes() {
			var result = new List<DomainObjectCreableType>();
			var hasProduct3d = DiLandApp.Core.SystemSettings.SupportsProduct3d;
			if (hasProduct3d) {
				result.Add(DomainObjectCreableType.FromType(typeof(Product3d)));
			}
			if (DiLandApp.Core.Features.SupportsDoc2PrintProduct) {
				result.Add(new DomainObjectCreableType("S_Config_Doc2PrintProduct_SingularName", typeof(Doc2PrintProduct)));
			}
			if (DiLandApp.Core.Settings.HasProgramTag("dwplus") && DomainHelper.IsSelvaLorEnabled()) {
				result.Add(new DomainObjectCreableType("S_Config_ItemProduct_SingularName", typeof(ItemProduct)));
			}
			return result;
		}

		public override PresentationCategory GetDefaultCategory(Session session) {
			if (categoryKey.HasValue) {
				return session.GetObjectByKey<PresentationCategory>(categoryKey.Value);
			}
			return Settings.GetSettings(session).DefaultProductPresentationCategory;
		}

		/// <summary>
		/// Builds three levels: output profile, then product type name, then one draggable entry
		/// per product. GroupBy keeps groups in the order their keys first appear in
		/// GetAllProducts, so the tree order follows that list.
		/// </summary>
		public override TreeView GetDraggableItemsControl(Session session) {
			TreeView result = new TreeView();
			var productInfos = DomainHelper.GetAllProducts(session);
			var items = new Dictionary<string, TreeViewItem>();
			// The output profile name falls back to DefaultOutputProfileName when the channel
			// returns no display name, so such products still group under a heading.
			var products = productInfos.Select(x => new {
				OutputProfileName = x.DefaultOutputProfileChannel.GetDisplaySourceNameOrOutputProfile(false) ?? x.DefaultOutputProfileName,
				ProductTypeName = x.CreableTypeName,
				Name = x.NameInCentimetersOrInches,
				Product = x
			});
			foreach (var info in products.GroupBy(x => x.OutputProfileName)) {
				var outputProfileItem = new TreeViewItem {
					Header = info.Key
				};
				result.Items.Add(outputProfileItem);
				foreach (var outputProfileInfo in info.GroupBy(x => x.ProductTypeName)) {
					var productTypeItem = new TreeViewItem {
						Header = outputProfileInfo.Key
					};
					outputProfileItem.Items.Add(productTypeItem);
					foreach (var productInfo in outputProfileInfo) {
						// The foreach variable is captured per iteration, so each factory builds a
						// link to its own product rather than to the last one.
						var item = CreateTreeViewItem(productInfo.Name, s => new ProductPresentationLink(s) {Product = productInfo.Product});
						productTypeItem.Items.Add(item);
					}
				}
			}
			// With a single output profile, its node starts expanded so the product types show
			// without a click.
			if (result.Items.Count == 1) {
				((TreeViewItem)result.Items[0]).IsExpanded = true;
			};
			return result;
		}


		/// <summary>
		/// Both branches use the same label. The attached handler depends on
		/// IsDefaultProductCategory, which is read here and opens a Session.
		/// </summary>
		protected override void AddActions(Action<DomainObjectControllerAction> add) {
			base.AddActions(add);
			if (IsDefaultProductCategory) {
				add(new DomainObjectControllerAction("S_Config_Products_RegenerateProductCategories", RegenerateProductCategories));
			} else {
				add(new DomainObjectControllerAction("S_Config_Products_RegenerateProductCategories", CopyCategoriesFromDefault));
			}
		}

		/// <summary>
		/// After confirmation, runs the copy with the settings default as source and this
		/// controller's category as target, passing both by Oid. It then requests a data refresh so
		/// the view reloads.
		/// </summary>
		private void CopyCategoriesFromDefault(DependencyObject owner) {
			ViewUtils.ShowConfirmation(owner, "S_Config_Products_RegenerateProductCategoriesConfirmation", () => {
				using (Session session = new Session()) {
					PresentationCategory from = Settings.GetSettings(session).DefaultProductPresentationCategory;
					PresentationCategory to = GetDefaultCategory(session);
					ExecuteJobWindow.ExecuteJob(owner, new CopyProductCategoriesJob(from.Oid, to.Oid));
					OnUpdateDataRequired();
				}
			});
		}

		/// <summary>
		/// Only attached when this controller's category is the default one. After confirmation, it
		/// regenerates that category's contents and then requests a data refresh.
		/// </summary>
		private void RegenerateProductCategories(DependencyObject owner) {
			ViewUtils.ShowConfirmation(owner, "S_Config_Products_RegenerateProductCategoriesConfirmation", () => {
				using (Session session = new Session()) {
					PresentationCategory category = GetDefaultCategory(session);
					ExecuteJobWindow.ExecuteJob(owner, new RegenerateProductCategoriesJob(category.Oid));
					OnUpdateDataRequired();
				}
			});
		}
	}
}
