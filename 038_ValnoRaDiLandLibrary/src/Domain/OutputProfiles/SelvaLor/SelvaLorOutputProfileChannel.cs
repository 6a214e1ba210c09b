/*
 * Holds per-channel settings for SelvaLor lines, all kept in the custom property store: display
 * names, the original profile and product identity, a shipping fee code, a grouping code and
 * boolean paper finish flags. Overrides of the base channel hooks read these values. The display
 * name is chosen by audience, the fix fee code comes from the shipping fee code, and paper types
 * come from whichever finish flags are set, found by reflection. SelvaLorProcessOrderEnvelopeJob
 * reads OriginalProductAlias as the product alias it sends to the lab.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ValnoRa.Base;

namespace ValnoRa.DiLand.Library.Domain.OutputProfiles.SelvaLor
{
	/// <summary>
	/// Channel of a SelvaLor profile; its paper finish flags choose which paper types are offered.
	/// </summary>
	[DevExpress.Xpo.MapInheritance(DevExpress.Xpo.MapInheritanceType.ParentTable)]
	public class SelvaLorOutputProfileChannel : OutputProfileChannel
	{
		#region Constructors and Destructors

		public SelvaLorOutputProfileChannel(DevExpress.Xpo.Session session) : base(session)
		{
		}

		#endregion

		#region Public Properties

		/// <summary>
		/// Kept and exported with the channel; it is null when unset.
		/// </summary>
		[DevExpress.Xpo.NonPersistent]
        [Exportable]
		public string CanExistInTheSameOrderEnvelopeCode
		{
			get
			{
				return this.GetCustomPropertyValue<string>("CanExistInTheSameOrderEnvelopeCode",null);
			}
			set
			{
                this.SetCustomPropertyValue("CanExistInTheSameOrderEnvelopeCode", value);
			}
		}

        /// <summary>
        /// Returned by GetDisplaySourceName when forEndUser is false.
        /// </summary>
        [DevExpress.Xpo.NonPersistent]
        [Exportable]
		public string DisplaySourceName
		{
			get
			{
				return this.GetCustomPropertyValue<string>("DisplaySourceName", null);
			}
			set
			{
                this.SetCustomPropertyValue("DisplaySourceName", value);
			}
		}

		/// <summary>
		/// Returned by GetDisplaySourceName when forEndUser is true.
		/// </summary>
		[DevExpress.Xpo.NonPersistent]
        [Exportable]
		public string DisplaySourceNameForEndUser
		{
			get
			{
				return GetCustomPropertyValue<string>("DisplaySourceNameForEndUser", null);
			}
			set
			{
                this.SetCustomPropertyValue("DisplaySourceNameForEndUser", value);
			}
		}

        [DevExpress.Xpo.NonPersistent]
        [Exportable]
		public string OriginalOutputProfileName
		{
			get
			{
                return GetCustomPropertyValue<string>("OriginalOutputProfileName", null);
			}
			set
			{
                SetCustomPropertyValue("OriginalOutputProfileName", value);
			}
		}

		[DevExpress.Xpo.NonPersistent]
        [Exportable]
		public string OriginalOutputProfileType
		{
			get
			{
                return GetCustomPropertyValue<string>("OriginalOutputProfileType", null);
			}
			set
			{
                SetCustomPropertyValue("OriginalOutputProfileType", value);
			}
		}


		/// <summary>
		/// The only field that GetCustomFields reports. When it is null or empty, the process job
		/// sends the product name as Sys_Product_Alias instead.
		/// </summary>
		[DevExpress.Xpo.NonPersistent]
		[DomainField("Alias", DomainFieldType.String)]
        [Exportable]
		public string OriginalProductAlias
		{
			get
			{
                return GetCustomPropertyValue<string>("OriginalProductAlias", null);
			}
			set
			{
                SetCustomPropertyValue("OriginalProductAlias", value);
			}
		}

		/// <summary>
		/// Returned as the fix fee code by GetOutputProfileFixFeeCode.
		/// </summary>
		[DevExpress.Xpo.NonPersistent]
        [Exportable]
		public string OutputProfileShippingFeeCode
		{
			get
			{
                return GetCustomPropertyValue<string>("OutputProfileShippingFeeCode", null);
			}
			set
			{
                SetCustomPropertyValue("OutputProfileShippingFeeCode", value);
			}
		}

		/// <summary>
		/// GetPaperTypes reads a flag only when its name is "Supports" followed exactly by a
		/// PaperType member name. Renaming either side silently drops that paper type, and all
		/// flags default to false.
		/// </summary>
		[Exportable]
		[DevExpress.Xpo.NonPersistent]
		[DomainField("", DomainFieldType.Boolean)]
		public bool SupportsAdhesive
		{
			get
			{
                return GetCustomPropertyValue<bool>("SupportsAdhesive", false);
			}
			set
			{
                SetCustomPropertyValue("SupportsAdhesive", value);
			}
		}

		[Exportable]
		[DevExpress.Xpo.NonPersistent]
		[DomainField("", DomainFieldType.Boolean)]
		public bool SupportsArtMatte
		{
			get
			{
                return GetCustomPropertyValue<bool>("SupportsArtMatte", false);
			}
			set
			{
                SetCustomPropertyValue("SupportsArtMatte", value);
			}
		}

		[Exportable]
		[DevExpress.Xpo.NonPersistent]
		[DomainField("", DomainFieldType.Boolean)]
		public bool SupportsFineArtMatte
		{
			get
			{
                return GetCustomPropertyValue<bool>("SupportsFineArtMatte", false);
			}
			set
			{
                SetCustomPropertyValue("SupportsFineArtMatte", value);
			}
		}

		[Exportable]
		[DevExpress.Xpo.NonPersistent]
		[DomainField("", DomainFieldType.Boolean)]
		public bool SupportsFineMatte
		{
			get
			{
                return GetCustomPropertyValue<bool>("SupportsFineMatte", false);
			}
			set
			{
                SetCustomPropertyValue("SupportsFineMatte", value);
			}
		}

		[Exportable]
		[DevExpress.Xpo.NonPersistent]
		[DomainField("", DomainFieldType.Boolean)]
		public bool SupportsGlossy
		{
			get
			{
                return GetCustomPropertyValue<bool>("SupportsGlossy", false);
			}
			set
			{
                SetCustomPropertyValue("SupportsGlossy", value);
			}
		}

		[Exportable]
		[DevExpress.Xpo.NonPersistent]
		[DomainField("", DomainFieldType.Boolean)]
		public bool SupportsLuster
		{
			get
			{
                return GetCustomPropertyValue<bool>("SupportsLuster", false);
			}
			set
			{
                SetCustomPropertyValue("SupportsLuster", value);
			}
		}

        [DevExpress.Xpo.NonPersistent]
        [Exportable]
        [DomainField("", DomainFieldType.Boolean)]
        public bool SupportsMatte
		{
			get
			{
                return GetCustomPropertyValue<bool>("SupportsMatte", false);
			}
			set
			{
                SetCustomPropertyValue("SupportsMatte", value);
			}
		}

		[Exportable]
		[DevExpress.Xpo.NonPersistent]
		[DomainField("", DomainFieldType.Boolean)]
		public bool SupportsMetallic
		{
			get
			{
                return GetCustomPropertyValue<bool>("SupportsMetallic", false);
			}
			set
			{
                SetCustomPropertyValue("SupportsMetallic", value);
			}
		}

		[Exportable]
		[DevExpress.Xpo.NonPersistent]
		[DomainField("", DomainFieldType.Boolean)]
		public bool SupportsPearl
		{
			get
			{
                return GetCustomPropertyValue<bool>("SupportsPearl", false);
			}
			set
			{
                SetCustomPropertyValue("SupportsPearl", value);
			}
		}

		[Exportable]
		[DevExpress.Xpo.NonPersistent]
		[DomainField("", DomainFieldType.Boolean)]
		public bool SupportsProSGlossy
		{
			get
			{
                return GetCustomPropertyValue<bool>("SupportsProSGlossy", false);
			}
			set
			{
                SetCustomPropertyValue("SupportsProSGlossy", value);
			}
		}

		[Exportable]
		[DevExpress.Xpo.NonPersistent]
		[DomainField("", DomainFieldType.Boolean)]
		public bool SupportsProSLuster
		{
			get
			{
				return GetCustomPropertyValue<bool>("SupportsProSLuster", false);
			}
			set
			{
				SetCustomPropertyValue("SupportsProSLuster", value);
			}
		}

		[Exportable]
		[DevExpress.Xpo.NonPersistent]
		[DomainField("", DomainFieldType.Boolean)]
		public bool SupportsSilk
		{
			get
			{
				return GetCustomPropertyValue<bool>("SupportsSilk", false);
			}
			set
			{
				SetCustomPropertyValue("SupportsSilk", value);
			}
		}

		[Exportable]
		[DevExpress.Xpo.NonPersistent]
		[DomainField("", DomainFieldType.Boolean)]
		public bool SupportsVelvet
		{
			get
			{
				return GetCustomPropertyValue<bool>("SupportsVelvet",false);
			}
			set
			{
				SetCustomPropertyValue("SupportsVelvet",value);
			}
		}

		#endregion

		#region Public Methods


		public override string GetCustomFields()
		{
			return "OriginalProductAlias";
		}

		/// <summary>
		/// Any value other than false selects the end-user name; both names may be null.
		/// </summary>
		public override string GetDisplaySourceName(bool forEndUser)
		{
			if (forEndUser == false)
			{
				return DisplaySourceName;
			}

			return DisplaySourceNameForEndUser;
		}

		/// <summary>
		/// Both codes come from OutputProfileShippingFeeCode, so setting that property sets the fix
		/// fee code as well.
		/// </summary>
		public override string GetOutputProfileFixFeeCode()
		{
			return OutputProfileShippingFeeCode;
		}

		/// <summary>
		/// Walks the PaperType values in enum order and keeps those whose matching Supports
		/// property is true. For example, with only SupportsGlossy and SupportsLuster set, the
		/// result is [Glossy, Luster], provided both names are PaperType members.
		/// </summary>
		public override ICollection<PaperType> GetPaperTypes()
		{
			List<PaperType> result = new List<PaperType>();
			foreach (PaperType papeType in Enum.GetValues(typeof(PaperType)).Cast<PaperType>())
			{
				string propertyName = "Supports" + papeType.ToString();
				// An enum member with no public property of that name is skipped rather than
				// treated as an error.
				var property =  this.GetType().GetProperty(propertyName);
				if (property != null)
				{
					// The unboxing cast requires a bool property; a matching property of any other
					// type throws InvalidCastException.
					bool value = (bool)property.GetValue(this, null);
					if (value)
					{
					    result.Add(papeType);
					}
				}
			}
			// With no flag set, or no flag matched, the base channel's paper types are offered
			// instead of an empty list.
			if (result.Count == 0)
			    return base.GetPaperTypes();

            return result;
		}
        #endregion
    }
}
