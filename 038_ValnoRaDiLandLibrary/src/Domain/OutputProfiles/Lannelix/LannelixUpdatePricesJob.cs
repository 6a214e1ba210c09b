using System;
using System.Linq;
using DevExpress.Xpo;
using ValnoRa.Base.Jobs;
using ValnoRa.Base.Logging;

namespace ValnoRa.DiLand.Library.Domain.OutputProfiles.Lannelix
{
	/// <summary>
	/// Takes the lab's price list for the point of sale and sets it as the price of every product
	/// printed on a Lannelix channel with a listed product code.
	/// </summary>
	internal class LannelixUpdatePricesJob : Job
	{
		private readonly string pointOfSaleID;

		public LannelixUpdatePricesJob(string pointOfSaleID)
		{
			Logger = LogManager.GetLogger(this);
			this.pointOfSaleID = pointOfSaleID;
		}

		protected override void OnExecute()
		{
			var prices = LannelixUtils.GetOrderServiceClient().GetPricelist(new Guid(pointOfSaleID));
			using (var uow = new UnitOfWork())
			{
				var settings = Settings.GetSettings(uow);
				foreach (var product in DomainHelper.GetAllProducts(uow))
				{
					var channel = product.DefaultOutputProfileChannel as LannelixOutputProfileChannel;
					var price = channel == null ? null : prices.FirstOrDefault(x => string.Equals(x.ProductCode, channel.ProductCode, StringComparison.OrdinalIgnoreCase));
					if (price != null)
					{
						Logger.Info("Prezzo", LogParams.Add("ProductCode", price.ProductCode).And("Price", price.Price));
						product.SetPrice(settings.DefaultPriceList, price.Price, 0, PhotoSource.EndUserPhotos, false);
					}
				}
				uow.CommitChanges();
			}
		}
	}
}
