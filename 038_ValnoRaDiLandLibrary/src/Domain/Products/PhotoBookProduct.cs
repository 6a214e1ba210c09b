/*
 * Defines a photo book composition product whose cover and inner page sizes, page count limits and
 * spine sizes are stored as non-persistent custom properties with Italian field labels.
 * GetCustomFields arranges these properties for editing. GetTemplatePages always yields one front
 * page followed by one variable page, and composition always uses a MultiPagesView.
 */
using ValnoRa.Base;
using System.Windows;
using DevExpress.Xpo;
using ValnoRa.DiLand.Library.Components;

namespace ValnoRa.DiLand.Library.Domain.Products
{
    [MapInheritance(MapInheritanceType.ParentTable)]
    [CreableType("Fotolibro")]
    public class PhotoBookProduct : CompositionProduct
    {
        public PhotoBookProduct(Session session)
            : base(session)
        {
        }

        /// <summary>
        /// Values are in millimetres according to the label, and each defaults to 0 when unset; the
        /// same applies to the other dimension properties.
        /// </summary>
        [DomainField("Altezza in mm", DomainFieldType.Double)]
        [NonPersistent]
        public double CoverPageHeight
        {
            get
            {
                return this.GetCustomPropertyValue("CoverPageHeight", 0d);
            }
            set
            {
                this.SetCustomPropertyValue("CoverPageHeight", value);
            }
        }

        [NonPersistent]
        [DomainField("Larghezza in mm", DomainFieldType.Double)]
        public double CoverPageWidth
        {
            get
            {
                return this.GetCustomPropertyValue("CoverPageWidth", 0d);
            }
            set
            {
                this.SetCustomPropertyValue("CoverPageWidth", value);
            }
        }

        [NonPersistent]
        [DomainField("Altezza in mm", DomainFieldType.Double)]
        public double InternalPageHeight
        {
            get
            {
                return this.GetCustomPropertyValue("InternalPageHeight", 0d);
            }
            set
            {
                this.SetCustomPropertyValue("InternalPageHeight", value);
            }
        }

        [NonPersistent]
        [DomainField("Larghezza in mm", DomainFieldType.Double)]
        public double InternalPageWidth
        {
            get
            {
                return this.GetCustomPropertyValue("InternalPageWidth", 0d);
            }
            set
            {
                this.SetCustomPropertyValue("InternalPageWidth", value);
            }
        }

        [NonPersistent]
        [DomainField("Pagina doppia", DomainFieldType.Boolean)]
        public bool IsCoverPageDouble
        {
            get
            {
                return this.GetCustomPropertyValue("IsCoverPageDouble", false);
            }
            set
            {
                this.SetCustomPropertyValue("IsCoverPageDouble", value);
            }
        }

        [DomainField("Pagina doppia", DomainFieldType.Boolean)]
        [NonPersistent]
        public bool IsInternalPageDouble
        {
            get
            {
                return this.GetCustomPropertyValue("IsInternalPageDouble", false);
            }
            set
            {
                this.SetCustomPropertyValue("IsInternalPageDouble", value);
            }
        }

        /// <summary>
        /// Both page limits default to 0, so an unconfigured product reports the range 0 to 0.
        /// </summary>
        [DomainField("Pagine massime", DomainFieldType.Integer)]
        [NonPersistent]
        public int MaxNumberOfPages
        {
            get
            {
                return this.GetCustomPropertyValue("MaxNumberOfPages", 0);
            }
            set
            {
                this.SetCustomPropertyValue("MaxNumberOfPages", value);
            }
        }

        [NonPersistent]
        [DomainField("Pagine minime", DomainFieldType.Integer)]
        public int MinNumberOfPages
        {
            get
            {
                return this.GetCustomPropertyValue("MinNumberOfPages", 0);
            }
            set
            {
                this.SetCustomPropertyValue("MinNumberOfPages", value);
            }
        }

        [NonPersistent]
        [DomainField("Dimensione dorso in mm", DomainFieldType.Double)]
        public double SpineSize
        {
            get
            {
                return this.GetCustomPropertyValue("SpineSize", 0d);
            }
            set
            {
                this.SetCustomPropertyValue("SpineSize", value);
            }
        }

        [DomainField("Dimensione dorso per pagina in mm", DomainFieldType.Double)]
        [NonPersistent]
        public double SpineSizePerPage
        {
            get
            {
                return this.GetCustomPropertyValue("SpineSizePerPage", 0d);
            }
            set
            {
                this.SetCustomPropertyValue("SpineSizePerPage", value);
            }
        }

        public override bool SupportsPricesPerImage
        {
            get
            {
                return true;
            }
        }

        public override bool SupportsPricesPerPage
        {
            get
            {
                return true;
            }
        }

        public override string GetCustomFields()
        {
            // The string uses ';', ':', ',' and '+' as separators and is parsed elsewhere. Every
            // name in it must match a property above exactly, or that field will not resolve.
            return "MinNumberOfPages+MaxNumberOfPages;Copertina:IsCoverPageDouble+CoverPageWidth+CoverPageHeight,SpineSize+SpineSizePerPage;Pagine interne:IsInternalPageDouble+InternalPageWidth+InternalPageHeight";
        }

        public override Size GetPageSize(OrderLine orderLine, int pagePosition)
        {
            // Returns an empty size for every page and position; none of the dimension properties
            // is used here.
            return Size.Empty;
        }

        public override Range<int> GetRangeOfAvailablePagesPerOrderLine()
        {
            // Built directly from the stored limits without validation. Min 20 and Max 100 give 20
            // to 100; nothing here checks that Min does not exceed Max.
            return new Range<int>(this.MinNumberOfPages, this.MaxNumberOfPages);
        }

        public override TemplatePage[] GetTemplatePages()
        {
            // The first page is fixed in the Front layout group. The second uses the group "*" and
            // is marked IsVariable.
            TemplatePage[] pages = new TemplatePage[2];
            pages[0] = new TemplatePage()
            {
                LayoutGroupId = "Front"
            };
            pages[1] = new TemplatePage()
            {
                LayoutGroupId = "*", 
                IsVariable = true
            };
            return pages;
        }

        protected override object GetTemplateCompositionModeInternal(TemplateCompositionModeStep step)
        {
            // The step argument is ignored; every step gets a new MultiPagesView.
            return new MultiPagesView();
        }
    }
}
