/*
 * In-memory holders for FotoLab product numbers and their price rows; FotoLabProduct derives its
 * product type from the last digit of its number.
 */
using System.Collections;
using DevExpress.Data.Filtering;
using DevExpress.Xpo;
using ValnoRa.Common;

namespace ValnoRa.DiLand.Domain
{
	internal sealed class FotoLabProduct
	{
		private int fotoLabNo;
		private ArrayList prices = new ArrayList();

		public FotoLabProduct(int fotoLabNo)
		{
			this.fotoLabNo = fotoLabNo;
		}

		public int FotoLabNo
		{
			get { return fotoLabNo; }
		}

		public ArrayList Prices
		{
			get { return prices; }
		}

		public ProductType ProductType
		{
			get 
			{
				// Example: 10023 ends in 3 and maps to Internet. Remainders 4 to 9 all map to
				// InternetEvents, as do negative numbers that do not end in 0.
				int modValue = FotoLabNo % 10;
				if (modValue == 0)
					return ProductType.Normal;
				else if (modValue == 1)
					return ProductType.Event;
				else if (modValue == 2)
					return ProductType.Frame;
				else if (modValue == 3)
					return ProductType.Internet;
				else 
					return ProductType.InternetEvents;
			}
		}
	}

	internal sealed class FotoLabPrice
	{
		private int fromQuantity;
		private decimal price;
		private decimal fixFee;

		/// <summary>
		/// Values are fixed at construction, since there are no setters.
		/// </summary>
		public FotoLabPrice(int fromQuantity, decimal price, decimal fixFee)
		{
			this.fromQuantity = fromQuantity;
			this.price = price;
			this.fixFee = fixFee;
		}

		public int FromQuantity
		{
			get { return fromQuantity; }
		}


		public decimal Price
		{
			get { return price; }
		}

		public decimal FixFee
		{
			get { return fixFee; }
		}
	}
}
