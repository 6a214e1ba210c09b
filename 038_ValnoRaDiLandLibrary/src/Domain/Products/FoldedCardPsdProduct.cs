/*
 * Defines a two-page folded card product whose shape follows its Orientation setting. The page
 * size, element size and duplex flip mode all come from the default output channel's maximum
 * dimensions and that orientation. The channel's width and height are swapped when the two
 * orientations disagree. Every page after the first gets a layout area half as wide. When the
 * order line carries a single text, that text is placed on the right half of the second page,
 * centred vertically.
 */
using System;
using System.Xml.Linq;
using DevExpress.Xpo;
using System.Windows;
using ValnoRa.ZenmeNix.Flexy;
using ValnoRa.Base;
using ValnoRa.DiLand.Library.Jobs;
using ValnoRa.Base.Jobs;
using System.Windows.Media;

namespace ValnoRa.DiLand.Library.Domain.Products
{
    [MapInheritance(MapInheritanceType.ParentTable)]
    [CreableType("S_Config_Products_FoldedCard_SingularName")]
    public class FoldedCardPsdProduct : CompositionProduct
    {
        #region Public Constructors

        public FoldedCardPsdProduct(Session session)
            : base(session)
        {
        }

        #endregion

        #region Public Properties

        [NonPersistent]
        [Exportable]
        [DomainField("S_Config_Products_Orientation", DomainFieldType.ProductOrientation)]
        public ProductOrientation Orientation
        {
            // Held as a custom property rather than a mapped column, since the property is
            // NonPersistent; Horizontally is the fallback value passed to the getter.
            get { return GetCustomPropertyValue("Orientation", ProductOrientation.Horizontally); }
            set { SetCustomPropertyValue("Orientation", value); }
        }

        /// <summary>
        /// Goes with ApplyDefaultItemsOnComposition, which reads orderLine.ProductSingleText and
        /// lays it out on the card.
        /// </summary>
        public override bool RequiresSingleText
        {
            get { return true; }
        }

        public override bool SupportsAutoMinQuantityAndIncrement
        {
            get { return true; }
        }

        public override bool SupportsMargins
        {
            get { return false; }
        }

        public override bool SupportsDalvoVikDefaultLayouts
        {
            get { return false; }
        }

        public override bool UsePageSize
        {
            get { return true; }
        }

        #endregion

        #region IDomainObject Members

        public override void AfterConstruction()
        {
            base.AfterConstruction();
            // Writes the orientation explicitly on a new object, so the custom property holds a
            // stored value instead of relying on the getter's fallback.
            this.Orientation = ProductOrientation.Horizontally;
        }

        #endregion

        #region Public Methods

        public override bool CanChangeCropOrientation()
        {
            return true;
        }

        public override bool CanChangeFitOrFill()
        {
            return false;
        }

        public override string GetCustomFields()
        {
            // The MinimumQuantity+QuantityIncrementationStep entry goes with
            // SupportsAutoMinQuantityAndIncrement returning true.
            return "Orientation,MinimumQuantity+QuantityIncrementationStep";
        }

        public override Size GetDefaultCropSize(Size originalSize)
        {
            return originalSize;
        }

        public override DuplexPrintingFlipMode GetDuplexPrintingFlipMode(OrderLine orderLine)
        {
            // Horizontal cards flip on the short edge. Vertical cards, and any other orientation
            // value, take the long-edge branch.
            if (Orientation == ProductOrientation.Horizontally)
            {
                return DuplexPrintingFlipMode.OnShortEdge;
            }
            else
            {
                return DuplexPrintingFlipMode.OnLongEdge;
            }
        }

        public override Size GetElementSize()
        {
            // Starts from a 3:2 ratio, or 2:3 for vertical cards, and fits the channel's maximum
            // width and height to that ratio through SizeUtils.GetAdjustedSize.
            var unitRatio = new Size(3, 2);
            if (this.Orientation == ProductOrientation.Vertically)
            {
                unitRatio = new Size(2, 3);
            }
            var channelSize = new Size(this.DefaultOutputProfileChannel.MaxWidth, this.DefaultOutputProfileChannel.MaxHeight);
            channelSize = SizeUtils.GetAdjustedSize(channelSize, unitRatio);
            return channelSize;
        }

        public override Size GetPageSize(OrderLine orderLine, int pagePosition)
        {
            // The order line is ignored, and GetDalvoVikPageSize ignores the position, so both
            // pages have the same size.
            return this.GetDalvoVikPageSize(pagePosition, null);
        }

        public override Range<int> GetRangeOfAvailablePagesPerOrderLine()
        {
            // Exactly two pages per order line; ApplyDefaultItemsOnComposition relies on this when
            // it indexes Pages[1].
            return new Range<int>(2, 2);
        }

        public override bool ShowGadgetPreviewBackground(OrderLine orderLine)
        {
            return false;
        }

        #endregion

        #region Protected Methods

        protected override void ApplyDefaultItemsOnComposition(OrderLine orderLine, FlexyComposition composition)
        {
            var text = orderLine.ProductSingleText;
            // A null or empty text adds nothing to the composition.
            if (StringUtils.IsNullOrEmpty(text))
            {
                return;
            }
            // Each newline-separated line gets one fourteenth of the page height, so 3 lines on a
            // page 1400 high give a textHeight of 300.
            var lines = text.Split('\n').Length;
            var page = composition.Pages[1];
            var textHeight = lines * page.Height / 14.0;
            // The box covers the right half of the second page and is centred vertically. On a
            // 2000 by 1400 page with 3 lines, it sits at X 1000, Y 550 (700 minus 150) and
            // measures 1000 by 300.
            var item = new FlexyText(page, (XElement)null)
            {
                X = (int)(page.Width / 2.0),
                Y = (int)(page.Height / 2.0 - textHeight / 2.0),
                Width = (int)(page.Width / 2.0),
                Height = (int)(textHeight),
                Value = text,
                Foreground = Brushes.Black,
                TextAlignment = TextAlignment.Center
            };
            page.Items.Add(item);
        }

        protected override PresentationCategory GetDefaultAutoCategory(PresentationCategory root)
        {
            return root
                .GetOrCreateChildrenSpecialPresentationCategory(SpecialPresentationCategory.GreetingCards)
                .GetOrCreateChildrenSpecialPresentationCategory(SpecialPresentationCategory.FoldedCards);
        }

        protected override string GetDefaultIconName()
        {
            return "FoldedCards.png";
        }

        protected override FlexyRect GetLayoutArea(int page, double width, double height)
        {
            // The first page keeps the full width; every other page is laid out in half the width,
            // for example 1000 of a 2000-wide page.
            if (page == 0) return base.GetLayoutArea(page, width, height);
            return base.GetLayoutArea(page, width / 2, height);
        }

        protected override Size GetDalvoVikPageSize(int pagePosition, OrderLine orderLine = null)
        {
            // Swaps the channel's maximum width and height when the channel's IsVertical result
            // differs from the card orientation. For example, a non-vertical 1800 by 1200 channel
            // gives 1200 by 1800 for a vertical card. Neither pagePosition nor orderLine is used.
            var channelIsVertical = DefaultOutputProfileChannel.IsVertical();
            var paperIsVertical = this.Orientation == ProductOrientation.Vertically;
            if (channelIsVertical != paperIsVertical)
            {
                return new Size(DefaultOutputProfileChannel.MaxHeight, DefaultOutputProfileChannel.MaxWidth);
            }
            return new Size(DefaultOutputProfileChannel.MaxWidth, DefaultOutputProfileChannel.MaxHeight);
        }

        protected override string GetDalvoVikWizardName()
        {
            return "photogcwizard";
        }

        #endregion
    }
}
