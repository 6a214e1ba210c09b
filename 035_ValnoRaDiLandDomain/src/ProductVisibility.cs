/*
 * Per-product, per-format display settings: active, visible and starred flags plus a page and
 * position for placement. It can also seed a price for the same format on its product through
 * CreateDefaultPrice.
 */
namespace ValnoRa.DiLand.Domain {
	#region using

	using System.ComponentModel;

	using DevExpress.Xpo;
	using DevExpress.Xpo.Metadata.Helpers;
	using DevExpress.Data.Filtering;

	using ValnoRa.Common;
	using ValnoRa.DiLand;
	

	#endregion
	
	public class ProductVisibility : ValnoRa.DiLand.Domain.SimpleObject {

		#region Constructors
		public ProductVisibility() : base() {
		}
		#endregion

		private Product product = null;
		[Association("Product-ProductVisibility")]
		public Product Product {
			get { return product; }
			set { product = value; }
		}

		private ProductType productType;
		/// <summary>
		/// Formato (Eg. 10X15, 13x18, ...)
		/// </summary>
		public ProductType ProductType {
			get { return productType; }
			set { productType = value; }
		}

		private string description = null;
		public string Description {
			get { return product.Description; }
			set { description = value; }
		}
		private bool active = false;
		public bool Active {
			get { return active; }
			set { active = value; }
		}
		private bool visible = false;
		public bool Visible {
			get { return visible; }
			set { visible = value; }
		}
		private bool starred = false;
		public bool Starred {
			get { return starred; }
			set { starred = value; }
		}
		private int page = 0;
		public int Page {
			get { return page; }
			set { page = value; }
		}
		private int position = 0;
		public int Position {
			get { return position; }
			set { position = value; }
		}

		#region Methods
		/// <summary>
		/// Creates a price row for this format starting at quantity 1 and adds it to the product's
		/// ProductPrices collection; Price and FixFee stay at zero, and a null product makes the
		/// add throw NullReferenceException.
		/// </summary>
		public ProductPrice CreateDefaultPrice () {
			ProductPrice productPrice = new ProductPrice();
			productPrice.ProductType = this.ProductType;
			productPrice.FromQuantity = 1;
			this.product.ProductPrices.Add(productPrice);
			return productPrice;
		}
		#endregion

	}
}
