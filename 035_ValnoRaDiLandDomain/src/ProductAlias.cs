/*
 * Alias entry tied to one Product through the Product-ProductAlias association; everything else it
 * carries comes from AliasBase.
 */
namespace ValnoRa.DiLand.Domain {
	#region using


	using DevExpress.Data.Filtering;
	using DevExpress.Xpo;
	using DevExpress.Xpo.Metadata.Helpers;

	using ValnoRa.Common;
	using ValnoRa.DiLand;

	#endregion
	
	public class ProductAlias : AliasBase {

		private Product product;
		[Association("Product-ProductAlias")]
		public Product Product {
			get { return product; }
			set { product = value; }
		}

		public ProductAlias() : base() {
		}
	}
}
