namespace ValnoRa.DiLand.Domain {
	#region using
	using System.Data.SqlClient;

	using DevExpress.Data.Filtering;
	using DevExpress.Xpo;

	using ValnoRa.Common;
	using ValnoRa.DiLand;
	#endregion
	
	#region public class ProductPrice
	/// <summary>
	/// Price tier for a product and format: Price applies from FromQuantity upward, with FixFee
	/// added as a fixed cost.
	/// </summary>
	public class ProductPrice : ValnoRa.DiLand.Domain.SimpleObject {

		#region constructor
		public ProductPrice() {
		}
		#endregion

		/// <summary>
		/// Relativa prodotto
		/// </summary>
		private Product product;
		[Association("Product-ProductPrice")]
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
		/// <summary>
		/// Il prezzo è valido a partire da questa qunatità
		/// </summary>
		private int fromQuantity;
		public int FromQuantity {
			get { return fromQuantity; }
			set { fromQuantity= value; }
		}
		  

		private decimal price;
		/// <summary>
		/// Prezzo prodotto (per la quantità indicata)
		/// </summary>
		public decimal Price {
			get { return price;}
			set { price= value;}
		}
		/// <summary>
		/// Prezzo prodotto (centesimi di euro, per la quantità indicata)
		/// </summary>
		public int PriceAsCents {
			get {
				return CommonHelper.ConvertEuroToCents(this.price);
			}
		}

		/// <summary>
		/// Costo fisso
		/// </summary>
		private decimal fixFee;
		public decimal FixFee {
			get { return fixFee;}
			set { fixFee = value;}
		}
		/// <summary>
		/// Fixed fee in integer cents, converted the same way as PriceAsCents.
		/// </summary>
		public int FixFeeAsCents {
			get {
				return CommonHelper.ConvertEuroToCents(this.fixFee);
			}
		}
	}
	#endregion

}
