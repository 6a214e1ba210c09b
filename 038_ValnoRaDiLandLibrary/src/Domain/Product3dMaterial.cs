/*
 * Presentation item adding a price per cubic centimetre, edited as money, and a linked
 * PresentationCategory for colours that is exported as a full object. GetFields lists only Name
 * and the price.
 */
using DevExpress.Xpo;
using ValnoRa.Base;

namespace ValnoRa.DiLand.Library.Domain
{
    [CreableType("Materiale")]
    [DomainObject("Materiale", "Name", "Name")]
    public class Product3dMaterial : PresentationItem
    {
        public Product3dMaterial(Session session)
            : base(session)
        {
        }


        /// <summary>
        /// This reference is exported but is not among the fields GetFields returns.
        /// </summary>
        [Exportable(DomainObjectExportationMode = DomainObjectExportationMode.FullObject)]
        public PresentationCategory ColorPresentationCategory
        {
            get { return this.GetPropertyValue<PresentationCategory>("ColorPresentationCategory"); }
            set { this.SetPropertyValue<PresentationCategory>("ColorPresentationCategory", value); }
        }


        [DomainField("Prezzo per centimetro cubo", DomainFieldType.Money)]
        [Exportable()]
        public decimal PricePerCubicCentimeter
        {
            get { return this.GetPropertyValue<decimal>("PricePerCubicCentimeter"); }
            set { this.SetPropertyValue<decimal>("PricePerCubicCentimeter", value); }
        }
        
        
        public override string GetFields()
        {
            return "Name,PricePerCubicCentimeter";
        }
    }
}
