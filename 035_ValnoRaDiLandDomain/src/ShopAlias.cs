/*
 * Links one alias record to its owning shop, forming the alias side of the Shop-ShopAlias
 * association.
 */
using DevExpress.Xpo;

using ValnoRa.Common;

namespace ValnoRa.DiLand.Domain {
	public class ShopAlias : AliasBase {
		#region Shop

		private Shop shop;
		[Association("Shop-ShopAlias")]
		public Shop Shop {
			get { return shop; }
			set { shop = value; }
		}

		#endregion
	}
}
