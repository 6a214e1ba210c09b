/*
 * Presentation item adding an exported MaterialColor string, edited as a colour field; GetFields
 * lists only Name and MaterialColor.
 */
using DevExpress.Xpo;
using ValnoRa.Base;

namespace ValnoRa.DiLand.Library.Domain
{
    [CreableType("Colore")]
    [DomainObject("Colore", "Name", "Name")]
    public class Product3dColor : PresentationItem
    {
        public Product3dColor(Session session)
            : base(session)
        {
        }


        [DomainField("Colore", DomainFieldType.Color)]
        [Exportable()]
        public string MaterialColor
        {
            get { return this.GetPropertyValue<string>("MaterialColor"); }
            set { this.SetPropertyValue<string>("MaterialColor", value); }
        }
        
        public override string GetFields()
        {
            return "Name,MaterialColor";
        }
    }
}
