/*
 * Composition product linked by a replication id to a product on a retailer's server, with
 * exportable StorageData kept as a custom property. It offers only per-page pricing, exactly one
 * page per order line and no hot folder. In filters it is grouped by the codes of its retailer
 * configuration. After each page is composed, the gift page chosen by that page's position runs
 * its own post-compose step.
 */
using System;
using System.Linq;
using ValnoRa.Base;
using ValnoRa.Base.IO;
using DevExpress.Xpo;

namespace ValnoRa.DiLand.Library.Domain.Products
{
	[MapInheritance(MapInheritanceType.ParentTable)]
	public class RetailerProduct : CompositionProduct
	{
		public RetailerProduct(Session session)
			: base(session)
		{
		}

		/// <summary>
		/// The product's id on the retailer's server.
		/// </summary>
		[Indexed]
		public string RetailerServerProductReplicationId
		{
			get { return GetPropertyValue<string>("RetailerServerProductReplicationId"); }
			set { SetPropertyValue("RetailerServerProductReplicationId", value); }
		}

		[Exportable, NonPersistent]
		public string StorageData
		{
			get
			{
				return GetCustomPropertyValue("StorageData", (string)null);
			}
			set
			{
				SetCustomPropertyValue("StorageData", value);
			}
		}

		public override bool SupportsHotFolder
		{
			get
			{
				return false;
			}
		}

		public override bool SupportsPricesPerImage
		{
			get
			{
				return false;
			}
		}

		public override bool SupportsPricesPerOrderLine
		{
			get
			{
				return false;
			}
		}

		public override bool SupportsPricesPerPage
		{
			get
			{
				return true;
			}
		}

		public override string GetFields()
		{
			return "Name,DefaultOutputProfileChannel";
		}

		public override string GetFilterGroupName()
		{
			// With codes "A1" and "R2" the group is "Web (A1 / R2)"; without a configuration the
			// base group name is used.
			if (RetailerConfiguration != null && RetailerConfiguration.AccountAndRetailerCode.HasContent())
				return string.Format("Web ({0})", RetailerConfiguration.AccountAndRetailerCode);

			return base.GetFilterGroupName();
		}

		public override Range<int> GetRangeOfAvailablePagesPerOrderLine()
		{
			return new Range<int>(1, 1);
		}

		public override void PostComposePage(OrderPage orderPage, FileInfoEx file)
		{
			base.PostComposePage(orderPage, file);

			var mppage = GetMultiPageGiftProductPage(orderPage.Position);

			// Positions past the end of the gift page list get only the base post-compose step.
			if (mppage != null)
			{
				mppage.PostCompose(orderPage.OrderLine, file);
			}
		}

		protected override string GetDalvoVikWizardName()
		{
			return "photocreativeforexwizard";
		}

		private MultiPageGiftProductPage GetMultiPageGiftProductPage(int page)
		{
			// Gift pages are sorted by Page and then picked by list index rather than matched on
			// Page. With Page values 2, 5 and 9, position 1 selects the page whose Page is 5, and
			// position 3 returns null.
			var pages = MultiPageGiftProductPages.OrderBy(x => x.Page).ToList();
			if (pages.Count > page)
				return pages[page];

			return null;
		}
	}
}
