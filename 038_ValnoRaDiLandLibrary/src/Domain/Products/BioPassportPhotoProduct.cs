using DevExpress.Xpo;

namespace ValnoRa.DiLand.Library.Domain.Products
{
    /// <summary>
    /// Passport photos checked by the biometric engine.
    /// </summary>
    public class BioPassportPhotoProduct : PassportPhotoProduct
    {
        public BioPassportPhotoProduct(Session session)
            : base(session)
        {
        }

        public override bool IsBioProduct
        {
            get { return true; }
        }
    }
}
