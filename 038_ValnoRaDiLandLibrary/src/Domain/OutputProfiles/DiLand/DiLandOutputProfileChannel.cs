/*
 * Describes a channel of a DiLand profile that mirrors a product channel of another output
 * profile. It records that profile's name, type and product alias, plus pricing, display and paper
 * settings, all kept as exportable non-persistent custom properties. The overrides return these
 * stored values to the rest of the system. GetPaperTypes prefers the pipe-separated paper list,
 * then the Supports* flags found by reflection, and finally the base list. IsAvailable hides the
 * channel when the parent DiLandOutputProfile's OutputProfilesFilter does not name its original
 * profile.
 */
using DevExpress.Xpo;
using System.Reflection;

namespace ValnoRa.DiLand.Library.Domain.OutputProfiles.DiLand
{
    using ValnoRa.Base;
    using ValnoRa.DiLand.Library.Domain.OutputProfiles;
    using ValnoRa.DiLand.Library.Domain.OutputProfiles.Ixvono;
    using ValnoRa.DiLand.Library.Domain.UploadProfiles;
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using System.Windows;

    [MapInheritance(MapInheritanceType.ParentTable)]
    public class DiLandOutputProfileChannel : OutputProfileChannel
    {
        /// <summary>
        /// DiLandOutputProfile.CanExistInTheSameOrderEnvelope compares this code across two lines;
        /// lines with different codes are kept in separate envelopes.
        /// </summary>
        [NonPersistent]
        [Exportable]
        public string CanExistInTheSameOrderEnvelopeCode
        {
            get
            {
                return base.GetCustomPropertyValue<string>("CanExistInTheSameOrderEnvelopeCode", null);
            }
            set
            {
                base.SetCustomPropertyValue("CanExistInTheSameOrderEnvelopeCode", value);
            }
        }

        [Exportable]
        [NonPersistent]
        public string DisplaySourceName
        {
            get
            {
                return base.GetCustomPropertyValue<string>("DisplaySourceName", null);
            }
            set
            {
                base.SetCustomPropertyValue("DisplaySourceName", value);
            }
        }

        /// <summary>
        /// Returned by GetDisplaySourceName(true); DisplaySourceName is returned when forEndUser is
        /// false. Either is null while unset.
        /// </summary>
        [NonPersistent]
        [Exportable]
        public string DisplaySourceNameForEndUser
        {
            get
            {
                return base.GetCustomPropertyValue<string>("DisplaySourceNameForEndUser", null);
            }
            set
            {
                base.SetCustomPropertyValue("DisplaySourceNameForEndUser", value);
            }
        }

        [NonPersistent]
        [Exportable]
        [DomainField("", DomainFieldType.String)]
        public string Ean
        {
            get
            {
                return base.GetCustomPropertyValue<string>("Ean", null);
            }
            set
            {
                base.SetCustomPropertyValue("Ean", value);
            }
        }

        /// <summary>
        /// Defaults to 0 when unset and is exposed through GetExpressShippingFee.
        /// </summary>
        [Exportable]
        [NonPersistent]
        public decimal ExpressShippingFee
        {
            get
            {
                return base.GetCustomPropertyValue<decimal>("ExpressShippingFee", 0m);
            }
            set
            {
                base.SetCustomPropertyValue("ExpressShippingFee", value);
            }
        }

        [Exportable]
        [NonPersistent]
        public string GetDrariNooryName
        {
            get
            {
                return base.GetCustomPropertyValue<string>("GetDrariNooryName", null);
            }
            set
            {
                base.SetCustomPropertyValue("GetDrariNooryName", value);
            }
        }

        /// <summary>
        /// IsAvailable matches this name case-insensitively against the entries of the parent
        /// profile's OutputProfilesFilter.
        /// </summary>
        [Exportable]
        [NonPersistent]
        public string OriginalOutputProfileName
        {
            get
            {
                return base.GetCustomPropertyValue<string>("OriginalOutputProfileName", null);
            }
            set
            {
                base.SetCustomPropertyValue("OriginalOutputProfileName", value);
            }
        }

        /// <summary>
        /// ConvertToChannelSize compares this value with the IxvonoOutputProfile class name, and
        /// the parent profile compares it with its list of types that must stay alone in an
        /// envelope.
        /// </summary>
        [Exportable]
        [NonPersistent]
        public string OriginalOutputProfileType
        {
            get
            {
                return base.GetCustomPropertyValue<string>("OriginalOutputProfileType", null);
            }
            set
            {
                base.SetCustomPropertyValue("OriginalOutputProfileType", value);
            }
        }

        /// <summary>
        /// This is the only property listed by GetCustomFields.
        /// </summary>
        [DomainField("Alias", DomainFieldType.String)]
        [Exportable]
        [NonPersistent]
        public string OriginalProductAlias
        {
            get
            {
                return base.GetCustomPropertyValue<string>("OriginalProductAlias", null);
            }
            set
            {
                base.SetCustomPropertyValue("OriginalProductAlias", value);
            }
        }

        /// <summary>
        /// Returned by GetOutputProfileFixFeeCode and compared between lines when deciding whether
        /// they may share an envelope.
        /// </summary>
        [NonPersistent]
        [Exportable]
        public string OutputProfileShippingFeeCode
        {
            get
            {
                return base.GetCustomPropertyValue<string>("OutputProfileShippingFeeCode", null);
            }
            set
            {
                base.SetCustomPropertyValue("OutputProfileShippingFeeCode", value);
            }
        }

        /// <summary>
        /// Defaults to 0 when unset and is exposed through GetPercentageDiscount.
        /// </summary>
        [NonPersistent]
        [Exportable]
        public decimal PercentageDiscount
        {
            get
            {
                return base.GetCustomPropertyValue<decimal>("PercentageDiscount", 0m);
            }
            set
            {
                base.SetCustomPropertyValue("PercentageDiscount", value);
            }
        }

        public override int PrintsPerSheet
        {
            get
            {
                // Clamped to at least one: an unset value of 0 or a negative value gives 1, while
                // a stored 4 gives 4.
                return Math.Max(1, this.SourcePrintsPerSheet);
            }
        }

        [NonPersistent]
        [Exportable]
        public int SourcePrintsPerSheet
        {
            get
            {
                // The raw stored value, defaulting to 0; PrintsPerSheet applies the lower bound of
                // 1.
                return base.GetCustomPropertyValue<int>("SourcePrintsPerSheet", 0);
            }
            set
            {
                base.SetCustomPropertyValue("SourcePrintsPerSheet", value);
            }
        }

        /// <summary>
        /// GetPaperTypes reads this flag and the other Supports* flags by reflection, using the
        /// name "Supports" plus a PaperType member name. Renaming a flag or an enum member breaks
        /// that match and silently drops the paper type.
        /// </summary>
        [Exportable]
        [NonPersistent]
        [DomainField("", DomainFieldType.Boolean)]
        public bool SupportsAdhesive
        {
            get
            {
                return base.GetCustomPropertyValue<bool>("SupportsAdhesive", false);
            }
            set
            {
                base.SetCustomPropertyValue("SupportsAdhesive", value);
            }
        }

        [Exportable]
        [NonPersistent]
        [DomainField("", DomainFieldType.Boolean)]
        public bool SupportsArtMatte
        {
            get
            {
                return base.GetCustomPropertyValue<bool>("SupportsArtMatte", false);
            }
            set
            {
                base.SetCustomPropertyValue("SupportsArtMatte", value);
            }
        }

        [NonPersistent]
        [Exportable]
        [DomainField("", DomainFieldType.Boolean)]
        public bool SupportsFineArtMatte
        {
            get
            {
                return base.GetCustomPropertyValue<bool>("SupportsFineArtMatte", false);
            }
            set
            {
                base.SetCustomPropertyValue("SupportsFineArtMatte", value);
            }
        }

        [Exportable]
        [NonPersistent]
        [DomainField("", DomainFieldType.Boolean)]
        public bool SupportsFineMatte
        {
            get
            {
                return base.GetCustomPropertyValue<bool>("SupportsFineMatte", false);
            }
            set
            {
                base.SetCustomPropertyValue("SupportsFineMatte", value);
            }
        }

        [DomainField("", DomainFieldType.Boolean)]
        [NonPersistent]
        [Exportable]
        public bool SupportsGlossy
        {
            get
            {
                return base.GetCustomPropertyValue<bool>("SupportsGlossy", false);
            }
            set
            {
                base.SetCustomPropertyValue("SupportsGlossy", value);
            }
        }

        [Exportable]
        [NonPersistent]
        [DomainField("", DomainFieldType.Boolean)]
        public bool SupportsLuster
        {
            get
            {
                return base.GetCustomPropertyValue<bool>("SupportsLuster", false);
            }
            set
            {
                base.SetCustomPropertyValue("SupportsLuster", value);
            }
        }

        [Exportable]
        [DomainField("", DomainFieldType.Boolean)]
        [NonPersistent]
        public bool SupportsMatte
        {
            get
            {
                return base.GetCustomPropertyValue<bool>("SupportsMatte", false);
            }
            set
            {
                base.SetCustomPropertyValue("SupportsMatte", value);
            }
        }

        [DomainField("", DomainFieldType.Boolean)]
        [Exportable]
        [NonPersistent]
        public bool SupportsMetallic
        {
            get
            {
                return base.GetCustomPropertyValue<bool>("SupportsMetallic", false);
            }
            set
            {
                base.SetCustomPropertyValue("SupportsMetallic", value);
            }
        }

        [NonPersistent]
        [DomainField("", DomainFieldType.Boolean)]
        [Exportable]
        public bool SupportsPearl
        {
            get
            {
                return base.GetCustomPropertyValue<bool>("SupportsPearl", false);
            }
            set
            {
                base.SetCustomPropertyValue("SupportsPearl", value);
            }
        }

        [Exportable]
        [DomainField("", DomainFieldType.Boolean)]
        [NonPersistent]
        public bool SupportsProSGlossy
        {
            get
            {
                return base.GetCustomPropertyValue<bool>("SupportsProSGlossy", false);
            }
            set
            {
                base.SetCustomPropertyValue("SupportsProSGlossy", value);
            }
        }

        [NonPersistent]
        [Exportable]
        [DomainField("", DomainFieldType.Boolean)]
        public bool SupportsProSLuster
        {
            get
            {
                return base.GetCustomPropertyValue<bool>("SupportsProSLuster", false);
            }
            set
            {
                base.SetCustomPropertyValue("SupportsProSLuster", value);
            }
        }

        [NonPersistent]
        [DomainField("", DomainFieldType.Boolean)]
        [Exportable]
        public bool SupportsSilk
        {
            get
            {
                return base.GetCustomPropertyValue<bool>("SupportsSilk", false);
            }
            set
            {
                base.SetCustomPropertyValue("SupportsSilk", value);
            }
        }

        [DomainField("", DomainFieldType.Boolean)]
        [Exportable]
        [NonPersistent]
        public bool SupportsVelvet
        {
            get
            {
                return base.GetCustomPropertyValue<bool>("SupportsVelvet", false);
            }
            set
            {
                base.SetCustomPropertyValue("SupportsVelvet", value);
            }
        }

        public DiLandOutputProfileChannel(Session session) : base(session)
        {
        }

        /// <summary>
        /// Only channels that came from a Ixvono profile are resized, using the channel's minimum
        /// width and height; all other sizes pass through unchanged.
        /// </summary>
        public override Size ConvertToChannelSize(Size sourceSize)
        {
            Size result;
            // Only the class name is compared, ignoring case, so a type string stored in different
            // casing still matches.
            if (string.Equals(this.OriginalOutputProfileType, typeof(IxvonoOutputProfile).Name, StringComparison.OrdinalIgnoreCase))
            {
                // The integer minimum dimensions of the base channel are converted to a WPF Size
                // before adjusting.
                Size minSize = new Size((double)base.MinWidth, (double)base.MinHeight);
                result = SizeUtils.GetAdjustedSize(minSize, sourceSize);
            }
            else
            {
                result = sourceSize;
            }
            return result;
        }

        public override string GetCustomFields()
        {
            return "OriginalProductAlias";
        }

        public override string GetDisplaySourceName(bool forEndUser)
        {
            string result;
            if (forEndUser)
            {
                result = this.DisplaySourceNameForEndUser;
            }
            else
            {
                result = this.DisplaySourceName;
            }
            return result;
        }

        public override string GetEan()
        {
            return this.Ean;
        }

        public override decimal GetExpressShippingFee()
        {
            return this.ExpressShippingFee;
        }

        public override string GetOutputProfileFixFeeCode()
        {
            return this.OutputProfileShippingFeeCode;
        }

        public override ICollection<PaperType> GetPaperTypes()
        {
            List<PaperType> list = new List<PaperType>();
            ICollection<PaperType> result;
            // A non-empty SupportedPaperTypesAsString takes precedence, and the Supports* flags
            // are then not consulted.
            if (StringUtils.HasContent(this.SupportedPaperTypesAsString))
            {
                // Matching is case-insensitive but does not trim. "Glossy|Matte" yields glossy and
                // matte, while "Glossy| Matte" yields only glossy because " matte" matches no enum
                // name.
                List<string> paperTypes = this.SupportedPaperTypesAsString.ToLowerInvariant().Split(new char[]
				{
					'|'
				}).ToList<string>();
                // The result follows enum declaration order, not the order of the string. Names
                // that match no PaperType member are ignored.
                foreach (object paperTypeAsObject in Enum.GetValues(typeof(PaperType)))
                {
                    PaperType paperType = (PaperType)paperTypeAsObject;
                    if (paperTypes.Contains(paperType.ToString().ToLowerInvariant()))
                    {
                        list.Add(paperType);
                    }
                }
                // This list may be empty when no name matched; the base list is not used as a
                // fallback in this branch.
                result = list;
            }
            else
            {
                foreach (object paperTypeAsObject2 in Enum.GetValues(typeof(PaperType)))
                {
                    PaperType paperType2 = (PaperType)paperTypeAsObject2;
                    // GetType returns the runtime type, so Supports* properties declared on
                    // subclasses are found too. A paper type with no matching property is skipped.
                    PropertyInfo supportsPropertyInfo = base.GetType().GetProperty("Supports" + paperType2);
                    if (!(supportsPropertyInfo == null))
                    {
                        // Assumes every matching Supports* property is a bool, since the value is
                        // cast directly.
                        bool supports = (bool)supportsPropertyInfo.GetValue(this, null);
                        if (supports)
                        {
                            list.Add(paperType2);
                        }
                    }
                }
                // When no flag is set, the base class decides the paper types.
                if (list.Count == 0)
                {
                    result = base.GetPaperTypes();
                }
                else
                {
                    result = list;
                }
            }
            return result;
        }

        public override decimal GetPercentageDiscount()
        {
            return this.PercentageDiscount;
        }

        public override bool IsAvailable()
        {
            DiLandOutputProfile diLandOutputProfile = this.OutputProfile as DiLandOutputProfile;
            // Returns true when the parent is not a DiLandOutputProfile or its filter is empty.
            // Otherwise the lower-cased filter is split on ';' and the lower-cased
            // OriginalOutputProfileName must equal one entry exactly. With the filter
            // "Fuji;Noritsu", the name "NORITSU" passes, but an entry written as " Noritsu" with a
            // leading space would not match.
            return diLandOutputProfile == null || !StringUtils.HasContent(diLandOutputProfile.OutputProfilesFilter) || Enumerable.Contains<string>(diLandOutputProfile.OutputProfilesFilter.ToLower(CultureInfo.InvariantCulture).Split(new char[]
			{
				';'
			}), this.OriginalOutputProfileName.ToLower(CultureInfo.InvariantCulture));
        }
    }
}
