/*
 * Defines a Lannelix print channel whose product identity (ID and code) and paper and border
 * options are kept as custom property values rather than columns of their own. The constructors
 * fix the channel's size range and optionally its product data. GenerateDefaultProducts picks
 * which products to create by matching ProductCode, either exactly or by prefix. GetPaperTypes
 * turns the glossy and matte flags into the paper list. The envelope job reads ProductID,
 * ProductCode and OptionWhiteBorder when it writes order.xml, so these values travel from channel
 * configuration into each exported order line and item.
 */
using System;
using System.Collections.Generic;
using DevExpress.Xpo;
using ValnoRa.DiLand.Library.Domain.Products;

namespace ValnoRa.DiLand.Library.Domain.OutputProfiles.Lannelix
{
    /// <summary>
    /// All Lannelix channels share the parent OutputProfileChannel table, so the options below live
    /// in custom properties rather than in their own columns.
    /// </summary>
    [MapInheritance(MapInheritanceType.ParentTable)]
    public class LannelixOutputProfileChannel : OutputProfileChannel
    {
        public LannelixOutputProfileChannel(Session session)
            : base(session)
        { }

        /// <summary>
        /// Fixed-size channel: min and max are set to the same height and width, so the channel
        /// accepts exactly one size; for example 200 x 250 gives a range of 200..200 by 250..250.
        /// </summary>
        public LannelixOutputProfileChannel(Session session, double heightInMm, double widthInMm)
            : base(session)
        {
            IsVariable = false;
            MinHeightInMm = heightInMm;
            MaxHeightInMm = heightInMm;
            MinWidthInMm = widthInMm;
            MaxWidthInMm = widthInMm;
        }

        /// <summary>
        /// Full constructor: stores the size range and variability as given, then writes the
        /// product identity and install data through the property setters, so they end up in custom
        /// properties like the other options.
        /// </summary>
        public LannelixOutputProfileChannel(Session session, string productID, string productCode, SpecialPresentationCategory category, string installDataIcon, string installDataImage,
            bool isVariable, double minHeightInMm, double maxHeightInMm, double minWidthInMm, double maxWidthInMm)
            : base(session)
        {
            IsVariable = isVariable;
            MinHeightInMm = minHeightInMm;
            MaxHeightInMm = maxHeightInMm;
            MinWidthInMm = minWidthInMm;
            MaxWidthInMm = maxWidthInMm;
            ProductID = productID;
            ProductCode = productCode;
            SpecialPresentationCategory = category;
            InstallDataIcon = installDataIcon;
            InstallDataImage = installDataImage;
        }

        /// <summary>
        /// Read by the envelope job, which adds an OptionWhiteBorder option element to every
        /// non-composition order item on this channel when the flag is true.
        /// </summary>
        [Exportable]
        [DomainField("White border", DomainFieldType.Boolean)]
        [NonPersistent]
        public bool OptionWhiteBorder
        {
            get { return GetCustomPropertyValue("OptionWhiteBorder", false); }
            set { SetCustomPropertyValue("OptionWhiteBorder", value); }
        }

        /// <summary>
        /// Both GenerateDefaultProducts and the envelope job's OrderLine element read this value; a
        /// product is chosen by matching it exactly or by its prefix, ignoring case.
        /// </summary>
        [DomainField("Product Code", DomainFieldType.String)]
        [NonPersistent]
        [Exportable]
        public string ProductCode
        {
            get { return GetCustomPropertyValue<string>("ProductCode", null); }
            set { SetCustomPropertyValue("ProductCode", value); }
        }

        /// <summary>
        /// Written unchanged into the ProductID element of each exported OrderLine.
        /// </summary>
        [DomainField("Product ID", DomainFieldType.String)]
        [NonPersistent]
        [Exportable]
        public string ProductID
        {
            get { return GetCustomPropertyValue<string>("ProductID", null); }
            set { SetCustomPropertyValue("ProductID", value); }
        }

        /// <summary>
        /// Fixed to Server for every Lannelix channel; there is no setter.
        /// </summary>
        public override ProductPriceSource ProductPriceSource
        {
            get { return ProductPriceSource.Server; }
        }

        public override bool SupportsColorCorrections
        {
            get { return false; }
        }

        /// <summary>
        /// Together with SupportsMatte, this decides what GetPaperTypes returns.
        /// </summary>
        [NonPersistent]
        [Exportable]
        [DomainField("S_Config_OutputProfileChannels_Folder_SupportsGlossy", DomainFieldType.Boolean)]
        public bool SupportsGlossy
        {
            get { return GetCustomPropertyValue("SupportsGlossy", false); }
            set { SetCustomPropertyValue("SupportsGlossy", value); }
        }

        [DomainField("S_Config_OutputProfileChannels_Folder_SupportsMatte", DomainFieldType.Boolean)]
        [Exportable]
        [NonPersistent]
        public bool SupportsMatte
        {
            get { return GetCustomPropertyValue("SupportsMatte", false); }
            set { SetCustomPropertyValue("SupportsMatte", value); }
        }

        /// <summary>
        /// For new objects, the three option flags start as false, so GetPaperTypes falls back to
        /// the base list until a flag is switched on.
        /// </summary>
        public override void AfterConstruction()
        {
            base.AfterConstruction();
            SupportsGlossy = false;
            SupportsMatte = false;
            OptionWhiteBorder = false;
        }

        /// <summary>
        /// Lannelix channels never allow changing between fit and fill.
        /// </summary>
        public override bool CanChangeFitOrFill()
        {
            return false;
        }

        /// <summary>
        /// Lists ProductID, ProductCode, SupportsGlossy and SupportsMatte; OptionWhiteBorder is not
        /// in the string, even though it is also a custom property.
        /// </summary>
        public override string GetCustomFields()
        {
            return "ProductID+ProductCode,SupportsGlossy+SupportsMatte";
        }

        /// <summary>
        /// Builds the list from the flags in a fixed order, glossy first; for example glossy on and
        /// matte off gives [Glossy], and both on gives [Glossy, Matte].
        /// </summary>
        public override ICollection<PaperType> GetPaperTypes()
        {
            List<PaperType> paperTypes = new List<PaperType>();
            if (SupportsGlossy)
                paperTypes.Add(PaperType.Glossy);
            if (SupportsMatte)
                paperTypes.Add(PaperType.Matte);

            // An empty list means neither flag is set, so the base class's paper types are used
            // instead of returning no types.
            return (paperTypes.Count == 0) ? base.GetPaperTypes() : paperTypes;
        }

        /// <summary>
        /// ProductCode is dereferenced directly, so it must be set before defaults are generated.
        /// The three photobook codes must match in full, while FOREX, Acryl, PHOTOCANVAS and
        /// EconomyPrint10 only need to be a prefix; comparisons ignore case, and the first branch
        /// that matches wins.
        /// </summary>
        protected override IEnumerable<Product> GenerateDefaultProducts(Session session)
        {
            List<Product> products = new List<Product>();

            if (ProductCode.Equals("PhotobookCollection52", StringComparison.OrdinalIgnoreCase))
            {
                // Each product gets its own new, empty cover background category; only the plain
                // PhotobookCollection branch fills its category with colours.
                PhotoBookCollection52Product collection52Product = new PhotoBookCollection52Product(session) { Name = "The Collection 52" };
                collection52Product.CoverBackgroundPresentationCategory = new PresentationCategory(session);
                products.Add(collection52Product);
            }
            else if (ProductCode.Equals("PhotobookCollection100", StringComparison.OrdinalIgnoreCase))
            {
                PhotoBookCollection100Product collection100Product = new PhotoBookCollection100Product(session) { Name = "The Collection 100" };
                collection100Product.CoverBackgroundPresentationCategory = new PresentationCategory(session);
                products.Add(collection100Product);
            }
            else if (ProductCode.Equals("PhotobookCollection", StringComparison.OrdinalIgnoreCase))
            {
                // Runs for 40, 50, 60, 70, 80, 90 and 100 pages, which makes seven products, each
                // with a fixed page count where min equals max.
                for (int npages = 40; npages <= 100; npages += 10)
                {
                    PhotoBookCollectionProduct collectionProduct = new PhotoBookCollectionProduct(session)
                    {
                        Name = string.Format("The Collection {0}", npages),
                        MinNumberOfPages = npages,
                        MaxNumberOfPages = npages
                    };

                    //New Colors of Products
                    collectionProduct.CoverBackgroundPresentationCategory = new PresentationCategory(session);
                    // All eight colours are added to each product's own category in this order;
                    // every one uses white border and text colours except White, which uses grey
                    // values so it stays visible.
                    collectionProduct.CoverBackgroundPresentationCategory.AddChild(new ProductImageBackground(session)
                    {
                        Name = "Black",
                        BackgroundImage = "2821.jpg",
                        Icon = "black.png",
                        BorderColor = "#FFFFFFFF",
                        TextColor = "#FFFFFFFF",
                    });
                    collectionProduct.CoverBackgroundPresentationCategory.AddChild(new ProductImageBackground(session)
                    {
                        Name = "Blue",
                        BackgroundImage = "2822.jpg",
                        Icon = "blue.png",
                        BorderColor = "#FFFFFFFF",
                        TextColor = "#FFFFFFFF",
                    });
                    collectionProduct.CoverBackgroundPresentationCategory.AddChild(new ProductImageBackground(session)
                    {
                        Name = "Green",
                        BackgroundImage = "2823.jpg",
                        Icon = "green.png",
                        BorderColor = "#FFFFFFFF",
                        TextColor = "#FFFFFFFF",
                    });
                    collectionProduct.CoverBackgroundPresentationCategory.AddChild(new ProductImageBackground(session)
                    {
                        Name = "Gray",
                        BackgroundImage = "2824.jpg",
                        Icon = "gray.png",
                        BorderColor = "#FFFFFFFF",
                        TextColor = "#FFFFFFFF",
                    });
                    collectionProduct.CoverBackgroundPresentationCategory.AddChild(new ProductImageBackground(session)
                    {
                        Name = "Orange",
                        BackgroundImage = "2825.jpg",
                        Icon = "orange.png",
                        BorderColor = "#FFFFFFFF",
                        TextColor = "#FFFFFFFF",
                    });
                    collectionProduct.CoverBackgroundPresentationCategory.AddChild(new ProductImageBackground(session)
                    {
                        Name = "Pink",
                        BackgroundImage = "2826.jpg",
                        Icon = "pink.png",
                        BorderColor = "#FFFFFFFF",
                        TextColor = "#FFFFFFFF",
                    });
                    collectionProduct.CoverBackgroundPresentationCategory.AddChild(new ProductImageBackground(session)
                    {
                        Name = "Taupe",
                        BackgroundImage = "2827.jpg",
                        Icon = "taupe.png",
                        BorderColor = "#FFFFFFFF",
                        TextColor = "#FFFFFFFF"
                    });
                    collectionProduct.CoverBackgroundPresentationCategory.AddChild(new ProductImageBackground(session)
                    {
                        Name = "White",
                        BackgroundImage = "2828.jpg",
                        Icon = "white.png",
                        BorderColor = "#FFDCDCDC",
                        TextColor = "#FFA9A9A9"
                    });

                    products.Add(collectionProduct);
                }
            }
            else if (ProductCode.StartsWith("FOREX", StringComparison.OrdinalIgnoreCase))
            {
                // FOREX and Acryl codes both give a single GadgetProduct with default settings.
                GadgetProduct gadgetProduct = new GadgetProduct(session);
                products.Add(gadgetProduct);
            }
            else if (ProductCode.StartsWith("Acryl", StringComparison.OrdinalIgnoreCase))
            {
                GadgetProduct gadgetProduct = new GadgetProduct(session);
                products.Add(gadgetProduct);
            }
            else if (ProductCode.StartsWith("PHOTOCANVAS", StringComparison.OrdinalIgnoreCase))
            {
                CanvasProduct canvasProduct = new CanvasProduct(session);
                //Lannelix says minimum border is 2.0 cm
                canvasProduct.BorderSizeInMm = 20;
                products.Add(canvasProduct);
            }
            else if (ProductCode.StartsWith("EconomyPrint10", StringComparison.OrdinalIgnoreCase))
            {
                //Only for print 20 x 25 (MinHeightInMm = 200 and MinWidthInMm = 250)
                //To avoid duplicate product on screen when entering new number of prints on the Step3, the following product
                //is set as the first default product with the least number of photos
                //When using print 14 x 20 (MinHeightInMm = 140 and MinWidthInMm = 200), the product should be any other as there is another
                //with the least number of photos (MinNoOfAcceptedPhotos = 50

                PrintProduct printProduct = new PrintProduct(session);
                // Sets the photo minimum that the comment above depends on; the product is
                // otherwise left with default settings.
                printProduct.MinNoOfAcceptedPhotos = 50;
                products.Add(printProduct);
            }
            else
            {
                // Any other code keeps the base class's defaults, copied into the same list that
                // is returned.
                foreach (Product product in base.GenerateDefaultProducts(session))
                    products.Add(product);
            }

            return products;
        }
    }
}
