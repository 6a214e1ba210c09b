/*
 * Edits the prices of one product visibility, limited to a single price type. GetItems filters the
 * Prices collection to that type. CreateObject stamps each new price with the same type, so a
 * newly created price appears in this filtered list.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using DevExpress.Xpo;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.DiLand.OrderCreation.Navigation.Views;

namespace ValnoRa.DiLand.OrderCreation.Misc.DomainObjectControllers
{
	public class ProductPriceController : AggregatedDomainObjectController<ProductPrice, ProductVisibility>
	{
		private readonly ProductPriceType priceType;
		private readonly ProductVisibility visibility;

		public ProductPriceController(ProductVisibility visibility, ProductPriceType priceType) :
			base(visibility, parent => parent.Prices)
		{
			this.visibility = visibility;
			this.priceType = priceType;
		}

		public override DomainObject CreateObject(DependencyObject owner, Session session,
			System.Func<Session, DomainObject> func)
		{
			// The base creates the price, and the type is set afterwards, so the cast assumes the
			// factory produces a ProductPrice.
			var result = (ProductPrice) base.CreateObject(owner, session, func);
			result.ProductPriceType = priceType;
			return result;
		}

		public override string GetDataTemplate()
		{
			return "ProductPriceDataTemplate";
		}

		public override IList GetItems(Session session)
		{
			// Prices of other types stay in the collection but are hidden here, and a new list is
			// returned instead of the live collection.
			return base.GetItems(session).Cast<ProductPrice>().Where(p => p.ProductPriceType == priceType).ToList();
		}
	}
}
