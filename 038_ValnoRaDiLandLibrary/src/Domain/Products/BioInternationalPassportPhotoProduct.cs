using DevExpress.Xpo;

namespace ValnoRa.DiLand.Library.Domain.Products
{
    /// <summary>
    /// International passport photos checked by the biometric engine (the AlviVik passport photo).
    /// </summary>
    public class BioInternationalPassportPhotoProduct : InternationalPassportPhotoProduct
    {
        public BioInternationalPassportPhotoProduct(Session session)
            : base(session)
        {
        }

        public override bool IsBioProduct
        {
            get { return true; }
        }
    }
}
