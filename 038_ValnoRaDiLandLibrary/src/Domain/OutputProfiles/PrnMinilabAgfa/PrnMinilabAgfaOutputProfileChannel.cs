/*
 * Describes one fixed print size on the Agfa profile and which paper finishes it accepts. The
 * sizing constructor sets minimum and maximum to the same height and width and marks the channel
 * not variable. Glossy and matte support are stored as custom properties and default to true on
 * new channels. GetPaperTypes turns these flags into the list of offered paper types, falling back
 * to glossy alone when neither is set.
 */
using System.Collections.Generic;
using DevExpress.Xpo;


namespace ValnoRa.DiLand.Library.Domain.OutputProfiles.PrnMinilabAgfa
{
	[MapInheritance(MapInheritanceType.ParentTable)]
	public class PrnMinilabAgfaOutputProfileChannel : OutputProfileChannel
	{
		/// <summary>
		/// Used by XPO when loading an existing channel; no size is set here.
		/// </summary>
		public PrnMinilabAgfaOutputProfileChannel(Session session)
			: base(session) { }

		/// <summary>
		/// Height comes before width: (102, 152) gives a 102 mm high, 152 mm wide channel with no
		/// range.
		/// </summary>
		public PrnMinilabAgfaOutputProfileChannel(Session session, double heightInMm, double widthInMm)
			: base(session)
		{
			IsVariable = false;
			MinHeightInMm = heightInMm;
			MaxHeightInMm = heightInMm;
			MinWidthInMm = widthInMm;
			MaxWidthInMm = widthInMm;
		}

		[Exportable]
		[DomainField("S_Config_OutputProfileChannels_Folder_SupportsGlossy", DomainFieldType.Boolean)]
		[NonPersistent]
		public bool SupportsGlossy
		{
			// Reads false when nothing is stored; AfterConstruction sets true only for new
			// channels.
			get { return GetCustomPropertyValue("SupportsGlossy", false); }
			set { SetCustomPropertyValue("SupportsGlossy", value); }
		}

		[DomainField("S_Config_OutputProfileChannels_Folder_SupportsMatte", DomainFieldType.Boolean)]
		[Exportable]
		[NonPersistent]
		public bool SupportsMatte
		{
			get { return GetCustomPropertyValue("SupportsMatte", false); }
			set { SetCustomPropertyValue("SupportsMatte", value); }
		}

		public override void AfterConstruction()
		{
			base.AfterConstruction();
			SupportsGlossy = true;
			SupportsMatte = true;
		}

		public override string GetCustomFields()
		{
			return "SupportsGlossy+SupportsMatte";
		}

		public override ICollection<PaperType> GetPaperTypes()
		{
			var list = new List<PaperType>();
			if(SupportsGlossy)
			{
				list.Add(PaperType.Glossy);
			}
			if(SupportsMatte)
			{
				list.Add(PaperType.Matte);
			}
			// Never returns an empty set: with both flags off, Glossy is still offered.
			if(list.Count == 0)
			{
				return new[] { PaperType.Glossy };
			}
			return list;
		}
	}
}
