/*
 * Item product that also carries an exportable id for the product on the retailer's server. Its
 * GetFields returns the same list as ItemProduct, so the id is not listed.
 */
using DevExpress.Xpo;

namespace ValnoRa.DiLand.Library.Domain
{
	[CreableType("S_Config_ItemProduct_SingularName"),
	DomainObject("S_Config_ItemProduct_SingularName", "Name", "Name")]
	public class RetailerItemProduct : ItemProduct
	{
		public RetailerItemProduct(Session session) : base(session) { }

		[Exportable]
		public string RetailerServerProductReplicationId
		{
			get { return GetPropertyValue<string>("RetailerServerProductReplicationId"); }
			set { SetPropertyValue("RetailerServerProductReplicationId", value); }
		}

		public override string GetFields()
		{
			return "Name,Price,ProductCode";
		}
	}
}
