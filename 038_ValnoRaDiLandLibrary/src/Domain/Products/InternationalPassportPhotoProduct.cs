using DevExpress.Xpo;

namespace ValnoRa.DiLand.Library.Domain.Products
{
    /// <summary>
    /// Passport photos for any country: the photo sizes come from the parameters the customer
    /// picks (InternationalPassportPhotoDocument) instead of being fixed on the product.
    /// </summary>
    public class InternationalPassportPhotoProduct : PassportPhotoProduct
    {
        public InternationalPassportPhotoProduct(Session session)
            : base(session)
        {
        }

        /// <summary>
        /// The English name of the country preselected for the product's photos.
        /// </summary>
        public string DefaultPassportPhotoCountry
        {
            get { return GetCustomPropertyValue<string>("DefaultPassportPhotoCountry"); }
            set { SetCustomPropertyValue("DefaultPassportPhotoCountry", value); }
        }
    }
}
