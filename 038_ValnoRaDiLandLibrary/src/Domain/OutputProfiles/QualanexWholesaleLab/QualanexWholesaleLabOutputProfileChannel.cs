/*
 * A channel of the Qualanex profile, described by Id, Code, Lab, Type, EnvelopeGroup and Format,
 * all kept as custom properties. Its Lab value is the key the owning profile uses for discount and
 * express shipping fee, and it also serves as the fixed-fee code. Lab together with EnvelopeGroup
 * forms the code that decides which order lines may share an envelope.
 */
using System;
using DevExpress.Xpo;
using ValnoRa.Base;
using DevX = DevExpress.Xpo;

namespace ValnoRa.DiLand.Library.Domain.OutputProfiles.QualanexWholesaleLab {
	[MapInheritanceAttribute(MapInheritanceType.ParentTable)]
	public class QualanexWholesaleLabOutputProfileChannel : OutputProfileChannel {

		public QualanexWholesaleLabOutputProfileChannel(DevX.Session session) : base(session) {
		}

		/// <summary>
		/// Type and EnvelopeGroup are not set here and stay null until assigned.
		/// </summary>
		public QualanexWholesaleLabOutputProfileChannel(DevX.Session session, string id, string code, string lab, string format) : this(session)
		{
		    Id = id;
		    Code = code;
			Lab = lab;
		    Format = format;
		}

	    public bool AsPdf {
	        // True for "PDF" in any letter case; a null Format gives false.
	        get { return string.Equals(Format, "PDF", StringComparison.OrdinalIgnoreCase); }
	    }

	    [NonPersistent]
	    [DomainField("Code", DomainFieldType.String)]
	    [Exportable]
	    public string Code
	    {
	        get { return GetCustomPropertyValue<string>("Code", null); }
	        set { SetCustomPropertyValue("Code", value); }
	    }

	    [NonPersistent]
	    [DomainField("EnvelopeGroup", DomainFieldType.String)]
	    [Exportable]
	    public string EnvelopeGroup {
	    	get { return GetCustomPropertyValue<string>("EnvelopeGroup", null); }
	    	set { SetCustomPropertyValue("EnvelopeGroup", value); }
	    }

	    [NonPersistent]
	    [DomainField("Format", DomainFieldType.String)]
	    [Exportable]
	    public string Format
	    {
	        get { return GetCustomPropertyValue<string>("Format", null); }
	        set { SetCustomPropertyValue("Format", value); }
	    }

	    [NonPersistent]
		[Exportable]
		[DomainField("Id", DomainFieldType.String)]
		public string Id {
			get { return GetCustomPropertyValue<string>("Id", null); }
			set { SetCustomPropertyValue("Id", value); }
		}

	    [NonPersistent]
	    [DomainField("Lab", DomainFieldType.String)]
	    [Exportable]
	    public string Lab
	    {
	        get { return GetCustomPropertyValue<string>("Lab", null); }
	        set { SetCustomPropertyValue("Lab", value); }
	    }
	    
	    [NonPersistent]
	    [DomainField("Type", DomainFieldType.String)]
	    [Exportable]
	    public string Type {
	    	get { return GetCustomPropertyValue<string>("Type", null); }
			set { SetCustomPropertyValue("Type", value); }
		}
		
		public override bool CanEnlarge() {
			// Pictureplix profile channels should not enlarge, they can vary in frame size!
			if (Name.Contains("Pictureplix")) {
				return false;
			}
			return base.CanEnlarge();
		}
		
		public override string GetCustomFields() {
			// Lists this channel's custom property names joined by '+'.
			return "Id+Lab+Code+Type+EnvelopeGroup+Format";
		}
		
		public override string GetDiLandCanExistInTheSameOrderEnvelopeCode() {
			if (EnvelopeGroup.HasContent()) {
				// Example: Lab "Berlin" with EnvelopeGroup "Mat" gives "berlin-mat"; without a
				// group, Lab is returned in its own case, which is harmless because the profile
				// compares codes ignoring case.
				return (Lab + "-" + EnvelopeGroup).ToLowerInvariant();
			}
			return Lab;
		}
		
		public override string GetDisplaySourceName(bool forEndUser) {
			if (forEndUser) {
				// End users get a fixed key string rather than the lab name.
				return "S_Config_CategoryName_SLWholesaleLab";
			}
			return Lab;
		}
		
		public override decimal GetExpressShippingFee() {
			// The direct cast throws InvalidCastException if the channel belongs to another
			// profile type.
			var outputProfile = (QualanexWholesaleLabOutputProfile) this.OutputProfile;
			return outputProfile.GetExpressShippingFeeByLab(Lab);
		}
		
		public override string GetOutputProfileFixFeeCode() {
			return Lab;
		}
		
		public override decimal GetPercentageDiscount() {
			var outputProfile = (QualanexWholesaleLabOutputProfile) this.OutputProfile;
			return outputProfile.GetDiscountByLab(Lab);
		}
	}
}
