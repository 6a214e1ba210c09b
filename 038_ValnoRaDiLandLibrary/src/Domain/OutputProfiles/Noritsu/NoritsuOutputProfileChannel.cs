/*
 * A Noritsu print channel holds a separate channel code for glossy, matte and luster paper, each
 * stored as a non-persistent custom property. The paper types it offers and the channel used for a
 * paper type both come from which codes are filled, and validation rejects a channel with none of
 * them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DevExpress.Xpo;

using ValnoRa.Base;

namespace ValnoRa.DiLand.Library.Domain.OutputProfiles.Noritsu
{
	/// <summary>
	/// Rappresenta un canale di stampa di Noritsu
	/// </summary>
	[MapInheritance(MapInheritanceType.ParentTable)]
	public class NoritsuOutputProfileChannel : OutputProfileChannel
	{
		#region Constructors

		public NoritsuOutputProfileChannel(Session session) :
			base(session)
		{
		}

		/// <summary>
		/// Luster is not set here; channels built by the profile's channel generation pass equal
		/// min and max values, which makes the channel fixed-size.
		/// </summary>
		public NoritsuOutputProfileChannel(Session session, string glossyChannel, string matteChannel, bool isVariable, double minHeightInMm, double maxHeightInMm, double minWidthInMm, double maxWidthInMm)
			: base(session)
		{
			GlossyChannel = glossyChannel;
			MatteChannel = matteChannel;
			IsVariable = isVariable;
			MinHeightInMm = minHeightInMm;
			MaxHeightInMm = maxHeightInMm;
			MinWidthInMm = minWidthInMm;
			MaxWidthInMm = maxWidthInMm;
		}
		#endregion

		#region NON PERSISTENT FIELDS

		[DomainFieldAttribute("S_Config_OutputProfileChannels_Noritsu_GlossyChannel", DomainFieldType.String)]
		[Exportable]		
		[NonPersistent]
		public string GlossyChannel
		{
			get
			{
				return GetCustomPropertyValue<string>("GlossyChannel");
			}
			set
			{
				SetCustomPropertyValue("GlossyChannel", value);
			}
		}

		[Exportable]
		[DomainFieldAttribute("S_Config_OutputProfileChannels_Noritsu_LusterChannel", DomainFieldType.String)]
		[NonPersistent]
		public string LusterChannel
		{
			get
			{
				return GetCustomPropertyValue<string>("LusterChannel");
			}
			set
			{
				SetCustomPropertyValue("LusterChannel", value);
			}
		}

		[Exportable]
		[NonPersistent]
		[DomainFieldAttribute("S_Config_OutputProfileChannels_Noritsu_MatteChannel", DomainFieldType.String)]
		public string MatteChannel
		{
			get
			{
				return GetCustomPropertyValue<string>("MatteChannel");
			}
			set
			{
				SetCustomPropertyValue("MatteChannel", value);
			}
		}

		#endregion NON PERSISTENT FIELDS

		public string GetChannelByPaperType(PaperType paperType)
		{
            
			switch (paperType)
			{
				case PaperType.Glossy:
					return GlossyChannel;

				case PaperType.Matte:
					return MatteChannel;

				case PaperType.Luster:
					return LusterChannel;

				default:
					// For any other paper type, the first code that has content is used, checked
					// in the order glossy, matte, luster, falling back to an empty string.
					return new[] { GlossyChannel, MatteChannel, LusterChannel }.FirstOrDefault(x => x.HasContent()).OrDefault("");
			}
		}

		public override string GetCustomFields()
		{
			return "GlossyChannel+MatteChannel+LusterChannel";
		}

		/// <summary>
		/// A paper type is listed only when its code is non-empty, always in the order glossy,
		/// matte, luster.
		/// </summary>
		public override ICollection<PaperType> GetPaperTypes()
		{
			List<PaperType> ret = new List<PaperType>();

			if (!String.IsNullOrEmpty(GlossyChannel))
				ret.Add(PaperType.Glossy);
			if (!String.IsNullOrEmpty(MatteChannel))
				ret.Add(PaperType.Matte);
			if (!String.IsNullOrEmpty(LusterChannel))
				ret.Add(PaperType.Luster);

			return ret;
		}

		protected override void AddValidationErrors(Action<string> add)
		{
			base.AddValidationErrors(add);
			// At least one of the three channel codes must be filled for the channel to be valid.
			if (String.IsNullOrEmpty(GlossyChannel) && String.IsNullOrEmpty(MatteChannel) && String.IsNullOrEmpty(LusterChannel))
			{
				add("S_Config_OutputProfileChannels_Errors_ChannelIsMandatory");
			}
		}
	}
}
