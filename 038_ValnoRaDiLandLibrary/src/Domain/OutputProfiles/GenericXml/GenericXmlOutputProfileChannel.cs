/*
 * Describes one print channel of the Generic XML profile: the print size range it accepts, which
 * paper finishes it offers, and which production code each finish sends onward. Every setting goes
 * through the custom property store, and each property uses its own name as the key. GetPaperTypes
 * turns the four Supports flags into the list of finishes for the channel. GetProductionCode maps
 * an order line's finish to a code, which the envelope job writes as each Line's ProductionCode
 * attribute.
 */
using System;
using System.Collections.Generic;
using DevExpress.Xpo;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.Base;
using DevExpress.Xpo.DB;

namespace ValnoRa.DiLand.Library.Domain.OutputProfiles.GenericXml
{
    [MapInheritance(MapInheritanceType.ParentTable)]
    public class GenericXmlOutputProfileChannel : OutputProfileChannel
    {
        public GenericXmlOutputProfileChannel(Session session)
            : base(session)
        {
        }

        /// <summary>
        /// Fixed-size channel: minimum and maximum are set equal, so it accepts exactly heightInMm
        /// by widthInMm, and IsVariable is false.
        /// </summary>
        public GenericXmlOutputProfileChannel(Session session, double heightInMm, double widthInMm)
            : base(session)
        {
            this.IsVariable = false;
            this.MinHeightInMm = heightInMm;
            this.MaxHeightInMm = heightInMm;
            this.MinWidthInMm = widthInMm;
            this.MaxWidthInMm = widthInMm;
        }

        /// <summary>
        /// Variable-size channel whose bounds are copied without checks; a minimum above its
        /// maximum is stored as given.
        /// </summary>
        public GenericXmlOutputProfileChannel(Session session, bool isVariable, double minHeightInMm, double maxHeightInMm, double minWidthInMm, double maxWidthInMm)
            : base(session)
        {
            this.IsVariable = isVariable;
            this.MinHeightInMm = minHeightInMm;
            this.MaxHeightInMm = maxHeightInMm;
            this.MinWidthInMm = minWidthInMm;
            this.MaxWidthInMm = maxWidthInMm;
        }

        public override void AfterConstruction()
        {
            base.AfterConstruction();

            // Starts with an empty ProductionCode and the glossy, matte and luster flags off;
            // while no flag is set, GetPaperTypes returns the base list.
            this.ProductionCode = string.Empty;
            this.SupportsGlossy = false;
            this.SupportsMatte = false;
            this.SupportsLuster = false;
        }

        public override string GetCustomFields()
        {
            // Three comma-separated entries: ProductionCode, then the four finish flags joined by
            // '+', then the four finish codes joined by '+' in the same finish order.
            return "ProductionCode,SupportsGlossy+SupportsMatte+SupportsFineMatte+SupportsLuster,GlossyCode+MatteCode+FineMatteCode+LusterCode";
        }

        [Exportable]
        [DomainField("S_Config_OutputProfileChannels_ProductionCode", DomainFieldType.String)]
        [NonPersistent]
        public string ProductionCode
        {
            get { return GetCustomPropertyValue<string>("ProductionCode"); }
            set { SetCustomPropertyValue<string>("ProductionCode", value); }
        }

        /// <summary>
        /// All four finish codes share one DomainField text key; they differ only in the custom
        /// property name they are stored under.
        /// </summary>
        [Exportable]
        [DomainField("S_Config_ProductOption_Code", DomainFieldType.String)]
        [NonPersistent]
        public string GlossyCode
        {
            get { return GetCustomPropertyValue<string>("GlossyCode"); }
            set { SetCustomPropertyValue<string>("GlossyCode", value); }
        }

        [Exportable]
        [DomainField("S_Config_ProductOption_Code", DomainFieldType.String)]
        [NonPersistent]
        public string MatteCode
        {
            get { return GetCustomPropertyValue<string>("MatteCode"); }
            set { SetCustomPropertyValue<string>("MatteCode", value); }
        }

        [Exportable]
        [DomainField("S_Config_ProductOption_Code", DomainFieldType.String)]
        [NonPersistent]
        public string LusterCode
        {
            get { return GetCustomPropertyValue<string>("LusterCode"); }
            set { SetCustomPropertyValue<string>("LusterCode", value); }
        }

        [Exportable]
        [DomainField("S_Config_ProductOption_Code", DomainFieldType.String)]
        [NonPersistent]
        public string FineMatteCode
        {
            get { return GetCustomPropertyValue<string>("FineMatteCode"); }
            set { SetCustomPropertyValue<string>("FineMatteCode", value); }
        }

        [Exportable]
        [DomainField("S_Texts_Glossy", DomainFieldType.Boolean)]
        [NonPersistent]
        public bool SupportsGlossy
        {
            get { return GetCustomPropertyValue<bool>("SupportsGlossy"); }
            set { SetCustomPropertyValue<bool>("SupportsGlossy", value); }
        }

        [Exportable]
        [DomainField("S_Texts_Matte", DomainFieldType.Boolean)]
        [NonPersistent]
        public bool SupportsMatte
        {
            get { return GetCustomPropertyValue<bool>("SupportsMatte"); }
            set { SetCustomPropertyValue<bool>("SupportsMatte", value); }
        }

        [Exportable]
        [DomainField("S_Texts_Luster", DomainFieldType.Boolean)]
        [NonPersistent]
        public bool SupportsLuster
        {
            get { return GetCustomPropertyValue<bool>("SupportsLuster"); }
            set { SetCustomPropertyValue<bool>("SupportsLuster", value); }
        }

        [Exportable]
        [DomainField("S_Texts_FineMatte", DomainFieldType.Boolean)]
        [NonPersistent]
        public bool SupportsFineMatte
        {
            get { return GetCustomPropertyValue<bool>("SupportsFineMatte"); }
            set { SetCustomPropertyValue<bool>("SupportsFineMatte", value); }
        }

        /// <summary>
        /// Adds the enabled finishes in the fixed order Glossy, Matte, FineMatte, Luster; with only
        /// SupportsMatte and SupportsLuster set, the result is [Matte, Luster].
        /// </summary>
        public override System.Collections.Generic.ICollection<PaperType> GetPaperTypes()
        {
            List<PaperType> paperTypes = new List<PaperType>();

            if (this.SupportsGlossy)
            {
                paperTypes.Add(PaperType.Glossy);
            }

            if (this.SupportsMatte)
            {
                paperTypes.Add(PaperType.Matte);
            }

            if (this.SupportsFineMatte)
            {
                paperTypes.Add(PaperType.FineMatte);
            }

            if (this.SupportsLuster)
            {
                paperTypes.Add(PaperType.Luster);
            }

            // With no finish enabled, the channel defers to the base class's paper types instead
            // of returning an empty list.
            if (paperTypes.Count == 0)
            {
                return base.GetPaperTypes();
            }

            return paperTypes;
        }

        public string GetProductionCode(OrderLine orderLine)
        {
            // Picks the code from the line's own paper type, so lines with different finishes on
            // the same channel can carry different codes.
            PaperType paperType = orderLine.PaperType;

            switch (paperType)
            {
                case PaperType.Glossy:
                    // Each finish passes its own code first and ProductionCode as the fallback
                    // argument to StringUtils.OrDefault.
                    return StringUtils.OrDefault(GlossyCode, ProductionCode);

                case PaperType.Matte:
                    return StringUtils.OrDefault(MatteCode, ProductionCode);

                case PaperType.FineMatte:
                    return StringUtils.OrDefault(FineMatteCode, ProductionCode);

                case PaperType.Luster:
                    return StringUtils.OrDefault(LusterCode, ProductionCode);

                default:
                    // Paper types outside the four finishes use ProductionCode, with the product's
                    // name as the fallback argument.
                    return StringUtils.OrDefault(ProductionCode, orderLine.Product.Name);
            }
        }
    }
}
