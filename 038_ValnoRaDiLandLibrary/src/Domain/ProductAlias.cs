/*
 * Stores an alternative name linked to a Product. Validation requires the alias to be non-empty
 * and not used by another alias object in the same session.
 */
using System;
using System.Linq;
using DevExpress.Xpo;

namespace ValnoRa.DiLand.Library.Domain
{
	[DomainObjectAttribute("S_Config_Products_SingularName", "Alias", "Alias")]
	public class ProductAlias : DomainObject
	{
		public ProductAlias(Session session)
			: base(session)
		{
		}

		[Indexed]
		[Exportable]
		[DomainField("Alias", DomainFieldType.String)]
		public string Alias
		{
			get { return GetPropertyValue<string>("Alias"); }
			set { SetPropertyValue("Alias", value); }
		}

		[Association]
		public Product Product
		{
			get { return GetPropertyValue<Product>("Product"); }
			set { SetPropertyValue("Product", value); }
		}

		public override void AfterConstruction()
		{
			base.AfterConstruction();
		}

		public override string GetFields()
		{
			return "Alias";
		}

		protected override void AddValidationErrors(Action<string> add)
		{
			base.AddValidationErrors(add);

			if (string.IsNullOrEmpty(Alias))
			{
				add("S_Config_ProductAliases_Errors_AliasIsMandatory");
			}

			// The query finds aliases with the same text. A single match is allowed only if it is
			// this object, and two or more matches always mean a duplicate.
			XPCollection<ProductAlias> sameAlias = new XPCollection<ProductAlias>(Session, new DevExpress.Data.Filtering.BinaryOperator("Alias", Alias));

			if (sameAlias.Count == 1)
			{
				if (sameAlias.First() != this)
				{
					add("S_Config_ProductAliases_Errors_SameAliasExists");
				}
			}
			else if (sameAlias.Count > 1)
			{
				add("S_Config_ProductAliases_Errors_SameAliasExists");
			}
		}
	}
}
