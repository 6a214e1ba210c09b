/*
 * Edits a product's properties as children of the product's ProductProperties collection, sorted
 * by ProductPropertyComparer. Only ProductProperty objects can be created. Each property gets one
 * extra action that opens a dialog for editing its values, which are kept in a presentation
 * category owned by the property.
 */
using System.Collections;
using System.Collections.Generic;
using DevExpress.Xpo;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.DiLand.OrderCreation.Misc.PresentationControllers;
using ValnoRa.DiLand.OrderCreation.Navigation.Views;
using System.Windows;
using ValnoRa.DiLand.OrderCreation.ProcessView;
using ValnoRa.DiLand.Library.Utils;
using ValnoRa.DiLand.OrderCreation.Navigation;

namespace ValnoRa.DiLand.OrderCreation.Misc.DomainObjectControllers
{
	public class ProductPropertyController : AggregatedDomainObjectController<ProductProperty, Product>
	{
		public ProductPropertyController (Product product)
			: base (product, parent => parent.ProductProperties)
		{
			this.product = product;
		}

		private readonly Product product;

		public override IComparer GetComparer ()
		{
			return new ProductPropertyComparer ();
		}

		public override ICollection<EditObjectPropertiesAction> GetObjectActions (DependencyObject owner, DomainObject obj)
		{
			var result = new List<EditObjectPropertiesAction> ();
			var productProperty = (ProductProperty)obj;
			// The action captures this property and the owner, so each edit dialog is tied to the
			// object it was built for.
			result.Add (new EditObjectPropertiesAction ("S_Config_Products_PropertyValues", x => {
				// The values category is created on first use in the property's own session, so a
				// property without values still gets a category to edit.
				if (productProperty.ValuesPresentationCategory == null) {
					productProperty.ValuesPresentationCategory = new PresentationCategory(productProperty.Session);
				}
				var controller = new ProductPropertyValuePresentationController (productProperty.ValuesPresentationCategory);
				// The view works in the property's unit of work, so edits to values are saved or
				// dropped together with the property.
				var view = new EditPresentationCategoryView (controller, productProperty.UnitOfWork);
				// The confirm callback does nothing; changes stay in the unit of work.
				ViewUtils.OpenDialog (owner, "S_Config_Products_PropertyValues", view, () => { });
			} ));
			return result;
		}

		protected override ICollection<DomainObjectCreableType> GetCreableTypes ()
		{
			return new[] { DomainObjectCreableType.FromType (typeof(ProductProperty)) };
		}
	}
}
