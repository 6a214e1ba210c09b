/*
 * Creatable product with an exportable Money-typed Price. GetFields reports
 * "Name,Price,ProductCode" as its field list, joining the inherited name and product code with the
 * price.
 */
using DevExpress.Xpo;

namespace ValnoRa.DiLand.Library.Domain
{
	[CreableType("S_Config_ItemProduct_SingularName"),
	DomainObject("S_Config_ItemProduct_SingularName", "Name", "Name")]
	public class ItemProduct : GenericProduct
	{
		public ItemProduct(Session session) : base(session) { }

		[Exportable, DomainField("S_Texts_Price", DomainFieldType.Money)]
		public decimal Price
		{
			get { return GetPropertyValue<decimal>("Price"); }
			set { SetPropertyValue("Price", value); }
		}
		
		public override string GetFields()
		{
			return "Name,Price,ProductCode";
		}
	}
}
