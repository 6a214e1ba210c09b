using ValnoRa.DiLand.Library.Domain;

namespace ValnoRa.DiLand.OrderCreation.MediaLoading
{
    /// <summary>
    /// One product the customer wants the photo printed on, with the paper type and the copies.
    /// </summary>
    public class PhotoItemProductAndQuantity
    {
        public PhotoItemProductAndQuantity(Product product, PaperType paperType, int quantity)
        {
            this.Product = product;
            this.PaperType = paperType;
            this.Quantity = quantity;
        }

        public PaperType PaperType { get; set; }

        public Product Product { get; set; }

        public int Quantity { get; set; }
    }
}
