using System;
using System.Runtime.Serialization;
using System.Xml.Linq;
using ValnoRa.DiLand.SL.ServerInterface;
using ValnoRa.ZenmeNix.Flexy;

namespace ValnoRa.DiLand.SL.SilverlightApp.Domain
{
    /// <summary>
    /// One composed product of an order (photo book, calendar, greeting card). The composition is
    /// stored as its XML and the product by its id; PrepareAfterLoad rebuilds both after loading.
    /// </summary>
    [DataContract]
    public class CompositionOrderItem
    {
        private string compositionAsXml;
        private string productId;

        public CompositionOrderItem()
        {
            CompositionOrderItemId = Guid.NewGuid().ToString();
            Quantity = 1;
        }

        [DataMember]
        public int CalendarMonth { get; set; }

        [DataMember]
        public string CalendarRegion { get; set; }

        [DataMember]
        public int CalendarYear { get; set; }

        [DataMember]
        public ProductBackground Background { get; set; }

        public FlexyComposition Composition { get; set; }

        /// <summary>
        /// While a composition is held, this is its current XML.
        /// </summary>
        [DataMember]
        public string CompositionAsXml
        {
            get { return Composition != null ? Composition.GetNode().ToString() : compositionAsXml; }
            set { compositionAsXml = value; }
        }

        [DataMember]
        public string CompositionOrderItemId { get; set; }

        [DataMember]
        public int NumberOfPages { get; set; }

        [DataMember]
        public PaperType PaperType { get; set; }

        [DataMember]
        public string PhotoBookTitle { get; set; }

        public Product Product { get; set; }

        [DataMember]
        public string ProductCulture { get; set; }

        /// <summary>
        /// While a product is held, this is its id.
        /// </summary>
        [DataMember]
        public string ProductId
        {
            get { return Product != null ? Product.Id : productId; }
            set { productId = value; }
        }

        [DataMember]
        public int Quantity { get; set; }

        public string SessionId { get; set; }

        [DataMember]
        public ProductTheme Theme { get; set; }

        public void PrepareAfterLoad()
        {
            Product = DiLandApp.Core.GetProductById(ProductId);
            if (!string.IsNullOrEmpty(compositionAsXml))
            {
                Composition = new FlexyComposition(XElement.Parse(compositionAsXml))
                {
                    ImageProvider = new MyFlexyImageProvider(null),
                    FontProvider = new MyFlexyFontProvider(null),
                };
            }
        }
    }
}
