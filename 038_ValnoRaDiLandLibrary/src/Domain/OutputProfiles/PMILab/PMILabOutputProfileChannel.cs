/*
 * Describes one output size of the profile, with its Pcode, file Format and multi-product strategy
 * held as custom properties. A PDF format blocks enlarging. Default products follow the
 * orientation of the width and height.
 */
using DevExpress.Xpo;
using ValnoRa.DiLand.Library.Domain.Products;
using System;
using System.Collections.Generic;

namespace ValnoRa.DiLand.Library.Domain.OutputProfiles.PMILab
{
	[MapInheritance(MapInheritanceType.ParentTable)]
	public class PMILabOutputProfileChannel : OutputProfileChannel
	{
		/// <summary>
		/// The check ignores case, so "pdf" and "PDF" both count.
		/// </summary>
		public bool AsPdf
		{
			get
			{
				return string.Equals(Format, "PDF", StringComparison.OrdinalIgnoreCase);
			}
		}

		[DomainField("Format", DomainFieldType.String)]
		[Exportable]
		[NonPersistent]
		public string Format
		{
			get
			{
				return GetCustomPropertyValue<string>("Format", null);
			}
			set
			{
				SetCustomPropertyValue<string>("Format", value);
			}
		}

		[DomainField("Multi-Product Group", DomainFieldType.PMILabOutputProfileChannelMultiProductStrategy)]
		[Exportable]
		[NonPersistent]
		public PMILabOutputProfileChannelMultiProductStrategy MultiProductStrategy
		{
			get
			{
				// If the strategy has never been set, the getter returns Default.
				return GetCustomPropertyValue<PMILabOutputProfileChannelMultiProductStrategy>("MultiProductStrategy", PMILabOutputProfileChannelMultiProductStrategy.Default);
			}
			set
			{
				SetCustomPropertyValue<PMILabOutputProfileChannelMultiProductStrategy>("MultiProductStrategy", value);
			}
		}

		[DomainField("Pcode", DomainFieldType.String)]
		[Exportable]
		[NonPersistent]
		public string Pcode
		{
			get
			{
				return GetCustomPropertyValue<string>("Pcode", null);
			}
			set
			{
				SetCustomPropertyValue<string>("Pcode", value);
			}
		}

		public PMILabOutputProfileChannel(Session session)
			: base(session)
		{
		}

		/// <summary>
		/// Creates a fixed-size channel: IsVariable is false, and the given millimetre sizes are
		/// used as they are.
		/// </summary>
		public PMILabOutputProfileChannel(Session session, string pcode, double widthInMm, double heightInMm)
			: this(session)
		{
			Pcode = pcode;
			IsVariable = false;
			HeightInMm = heightInMm;
			WidthInMm = widthInMm;
		}

		/// <summary>
		/// Uses the same case-insensitive PDF test as AsPdf; any other format, including null, can
		/// be enlarged.
		/// </summary>
		public override bool CanEnlarge()
		{
			if (string.Equals(Format, "PDF", StringComparison.OrdinalIgnoreCase))
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// Joins the custom-field names with "+", where the profile's GetCustomFields uses commas.
		/// </summary>
		public override string GetCustomFields()
		{
			return "Pcode+Format+MultiProductStrategy";
		}

		/// <summary>
		/// Yields a single product. When width equals height, the orientation is Vertically.
		/// </summary>
		protected override IEnumerable<Product> GenerateDefaultProducts(Session session)
		{
			GadgetProduct product = new GadgetProduct(session)
			{
				Orientation = WidthInMm > HeightInMm ? GadgetProductOrientation.Horizontally : GadgetProductOrientation.Vertically
			};
			yield return product;
		}
	}
}
