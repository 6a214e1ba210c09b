using DevExpress.Xpo;

namespace ValnoRa.DiLand.Library.Domain.Products
{
    /// <summary>
    /// A photo book the Service Photo lab binds from the selected photos, one print a page, with
    /// the cover chosen on the order line.
    /// </summary>
    public class ServicePhotoPhotoBookProduct : PrintProduct
    {
        public ServicePhotoPhotoBookProduct(Session session)
            : base(session)
        {
        }
    }
}
