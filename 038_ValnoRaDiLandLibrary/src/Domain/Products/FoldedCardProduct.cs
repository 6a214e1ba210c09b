/*
 * Models a card of four panels: front, two inner panels and rear, printed on two sheets.
 * OpeningOrientation decides whether the panels sit side by side or one above the other. That
 * choice drives the sheet layout built in CreatePagesFromFlexy, the spreads, and whether
 * GetDalvoVikPageSize halves the width or the height. Orientation picks the 3:2 or 2:3 reference
 * used by GetElementSize. Both settings are custom properties rather than mapped columns. The book
 * control's size comes from the workflow's DimW and DimH, while page sizes come from the default
 * output channel.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;
using DevExpress.Xpo;
using ValnoRa.Base;
using ValnoRa.ZenmeNix.Flexy;
using System.Security.Policy;
using System.Windows;
using System.Windows.Controls;
using static ValnoRa.Base.Lang;
using System.Windows.Media;
using ValnoRa.Base.DigitalSignage;

namespace ValnoRa.DiLand.Library.Domain.Products
{
    [MapInheritance(MapInheritanceType.ParentTable)]
    [CreableType("S_Config_Products_FoldedCard_SingularName")]
    public class FoldedCardProduct : CompositionProduct
    {
        public FoldedCardProduct(Session session)
            : base(session)
        {
        }

        public override void AfterConstruction()
        {
            base.AfterConstruction();

            // Both orientations are written explicitly, so a new product holds set values rather
            // than only the getters' defaults.
            OpeningOrientation = ProductOrientation.Horizontally;
            Orientation = ProductOrientation.Horizontally;
        }

        [NonPersistent]
        [Exportable]
        [DomainField("S_Config_Products_OpeningOrientation", DomainFieldType.ProductOrientation)]
        public ProductOrientation OpeningOrientation
        {
            // Horizontally is handed to the lookup as the default value. The key is the same name
            // listed in GetCustomFields.
            get { return GetCustomPropertyValue("OpeningOrientation", ProductOrientation.Horizontally); }
            set { SetCustomPropertyValue("OpeningOrientation", value); }
        }

        [NonPersistent]
        [Exportable]
        [DomainField("S_Config_Products_Orientation", DomainFieldType.ProductOrientation)]
        public ProductOrientation Orientation
        {
            get { return GetCustomPropertyValue("Orientation", ProductOrientation.Horizontally); }
            set { SetCustomPropertyValue("Orientation", value); }
        }
        
        public override TemplatePage[] GetTemplatePages()
        {
            // Indexes 0 to 3 are written directly, so the base must return at least four template
            // pages or this throws. Front and rear get no default layout, and the two inner panels
            // share layout id 410.
            TemplatePage[] result = base.GetTemplatePages();
            
            result[0].DefaultLayoutId = string.Empty;
            result[1].DefaultLayoutId = "410";
            result[2].DefaultLayoutId = "410";
            result[3].DefaultLayoutId = string.Empty;

            return result;
        }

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
            return "Orientation,OpeningOrientation";
        }

        protected override PresentationCategory GetDefaultAutoCategory(PresentationCategory root)
        {
            return root.GetOrCreateChildrenSpecialPresentationCategory(SpecialPresentationCategory.GreetingCards).GetOrCreateChildrenSpecialPresentationCategory(SpecialPresentationCategory.FoldedCards);
        }

        protected override string GetDefaultIconName()
        {
            return "FoldedCards.png";
        }

        public override int GetTotalBookPages(OrderLine orderLine)
        {
            // Fixed at four panels whatever the order line, matching the four-to-four page range
            // below.
            return 4;
        }

        public override System.Collections.Generic.List<OrderPage> CreatePagesFromFlexy(FlexyComposition composition)
        {
            List<OrderPage> pages = new List<OrderPage>();

            // Both sheets take their size from the first composition page. composition.Pages must
            // hold at least four entries for the indexing below.
            FlexyPage kickerPage = composition.Pages[0];
            // Builds two sheets. Position 0 carries the outside of the card (rear and front), and
            // position 1 carries the inside (panels 1 and 2).
            for (int i = 0; i < 2; i++)
            {
                var orderPage = CreateOrderPage(i, (int)kickerPage.Width, (int)kickerPage.Height);

                var flowElement = new XElement("Flow");
                // Side-by-side opening puts the rear on the left and the front on the right of
                // sheet 0, and panel 1 left and panel 2 right on sheet 1. For example, sheet 0
                // becomes a Horizontal Flow with Page ids 3 then 0.
                if (OpeningOrientation == ProductOrientation.Horizontally)
                {
                    flowElement.Add(new XAttribute("Orientation", "Horizontal"));

                    FlexyPage leftPage = composition.Pages[3];
                    FlexyPage rightPage = composition.Pages[0];

                    if (i == 1)
                    {
                        leftPage = composition.Pages[1];
                        rightPage = composition.Pages[2];

                    }
                    // Ids come from IndexOf on the same list the pages were taken from, so they
                    // are the indexes chosen above.
                    flowElement.Add(new XElement("Page", new XAttribute("Id", composition.Pages.IndexOf(leftPage))));
                    flowElement.Add(new XElement("Page", new XAttribute("Id", composition.Pages.IndexOf(rightPage))));
                }
                else
                {
                    flowElement.Add(new XAttribute("Orientation", "Vertical"));
                    // Top-to-bottom opening puts the rear above the front on sheet 0, with the
                    // rear turned 180 degrees. Sheet 1 puts panel 1 above panel 2 with angle 0.
                    int angle = 180;
                    FlexyPage topPage = composition.Pages[3];
                    FlexyPage botPage = composition.Pages[0];
                    if (i == 1)
                    {
                        topPage = composition.Pages[1];
                        angle = 0;
                        botPage = composition.Pages[2];
                    }

                    // Only the top page carries an Angle attribute. The bottom page has none.
                    flowElement.Add(new XElement("Page",
                                      new XAttribute("Angle", angle),
                                      new XAttribute("Id", composition.Pages.IndexOf(topPage))));
                    flowElement.Add(new XElement("Page",
                                      new XAttribute("Id", composition.Pages.IndexOf(botPage))));
                }

                // The serialized Flow element becomes the sheet's layout, and sheets are added in
                // position order 0 then 1.
                orderPage.FlexyLayoutXml = flowElement.ToString();
                pages.Add(orderPage);
            }

            return pages;
        }

        public override ValnoRa.Base.Range<int> GetRangeOfAvailablePagesPerOrderLine()
        {
            return new Range<int>(4, 4);
        }

        public override System.Collections.Generic.ICollection<int> GetBookPagesByOrderLinePagePosition(OrderLine orderLine, int position)
        {
            // Each order line position maps to exactly one book page with the same number.
            return new List<int> { position };
        }

        public override System.Windows.Size GetBookControlSize()
        {
            // Two internal pages side by side, so the control is twice the workflow width and one
            // workflow height.
            return new System.Windows.Size(InternalPageWidth * 2, InternalPageHeight);
        }

        public override System.Collections.Generic.List<SpreadInfo> GetSpreads(OrderLine orderLine, FlexyComposition composition)
        {
            var result = new List<SpreadInfo>();

            // Side-by-side opening groups panels 1 and 2 into one spread, giving three spreads.
            // Top-to-bottom opening shows each panel alone, giving four. Labels are resource key
            // strings passed as they are.
            if (OpeningOrientation == ProductOrientation.Horizontally)
            {
                result.Add(new SpreadInfo("S_Config_Products_FoldedCard_Spreads_Front", new List<int>() { 0 }));
                result.Add(new SpreadInfo("S_Config_Products_FoldedCard_Spreads_InternalPages", new List<int>() { 1, 2 }));
                result.Add(new SpreadInfo("S_Config_Products_FoldedCard_Spreads_Rear", new List<int>() { 3 }));
            }
            else
            {
                result.Add(new SpreadInfo("S_Config_Products_FoldedCard_Spreads_Front", new List<int>() { 0 }));
                result.Add(new SpreadInfo("S_Config_Products_FoldedCard_Spreads_AbovePage", new List<int>() { 1 }));
                result.Add(new SpreadInfo("S_Config_Products_FoldedCard_Spreads_BelowPage", new List<int>() { 2 }));
                result.Add(new SpreadInfo("S_Config_Products_FoldedCard_Spreads_Rear", new List<int>() { 3 }));
            }
            
            return result;
        }

		public override Size GetElementSize() {
			// A 3-by-2 reference for horizontal cards and 2-by-3 for vertical ones goes to
			// SizeUtils.GetAdjustedSize together with the channel's maximum size.
			// GetDalvoVikPageSize then halves this result.
			Size pageSize = new Size(3, 2);				
			if (Orientation == ProductOrientation.Vertically){
                pageSize = new Size(2, 3);
			}

			Size outputSize = new Size(DefaultOutputProfileChannel.MaxWidth, DefaultOutputProfileChannel.MaxHeight);

			outputSize = SizeUtils.GetAdjustedSize(outputSize, pageSize);

			return outputSize;
		}

        protected override Size GetDalvoVikPageSize(int pagePosition, OrderLine orderLine = null)
        {
            Size size = GetElementSize();
            // Side-by-side opening halves the width, and any other opening halves the height. For
            // example, an element of 1800 by 1200 gives 900 by 1200 per panel when opening
            // horizontally, and 1800 by 600 otherwise.
            if (OpeningOrientation == ProductOrientation.Horizontally)
            {
                return new Size(size.Width / 2, size.Height);
            }
            return new Size(size.Width, size.Height / 2);
        }

        public override Size GetDefaultCropSize(Size originalSize)
        {
            return originalSize;
        }

        public override FrameworkElement GetFixedElementByBookPosition(OrderLine orderLine, int position)
        {
            return null;
        }

        private OrderPage CreateOrderPage(int position, int width, int height)
        {
            var result = new OrderPage(Session);
            // Four-digit zero-padded position, so position 1 gives 0001.jpg.
            result.FileName = position.ToString("0000") + ".jpg";
            result.Position = position;
            // A blank white canvas of the given size is wrapped in a Viewbox and stored as XAML
            // text.
            result.Layout = XamlUtils.ConvertObjectToString(new Viewbox() { Child = new Canvas() { Background = Brushes.White, Width = width, Height = height } });

            return result;
        }

        public Thickness GetInternalBookPagePadding()
        {
            return new Thickness(0);
        }

        protected override string GetDalvoVikWizardName()
        {
            return "photogcwizard";
        }

        public override System.Windows.FrameworkElement GetOverlayElementByPagePosition(OrderLine orderLine, int position)
        {
            // Front (0) and rear (total minus one, here 3) get no overlay. The inner panels get a
            // half-opaque horizontal gradient made of a transparent stop and a black stop.
            int total = GetTotalBookPages(orderLine);
            if (position == 0 || position == total - 1)
            {
                return null;
            }

            // Odd positions (panel 1) stay clear up to 95% of the width and turn black at the
            // right edge.
            if (position % 2 == 1)
            {
                LinearGradientBrush lgb1 = new LinearGradientBrush()
                {
                    StartPoint = new Point(-0.005, 0.5),
                    EndPoint = new Point(0.999, 0.5),
                    Opacity = 0.5
                };

                lgb1.GradientStops.Add(new GradientStop(WindowsUtils.ConvertStringToColor("#00FEFEE9"), 0.95));
                lgb1.GradientStops.Add(new GradientStop(WindowsUtils.ConvertStringToColor("#FF000000"), 1));
                Grid pageGradients1 = new Grid();
                pageGradients1.Background = lgb1;

                return pageGradients1;
            }
            else
            {
                // Even inner positions (panel 2) mirror this: black at the left edge, clear again
                // by 5% of the width.
                LinearGradientBrush lgb1 = new LinearGradientBrush()
                {
                    StartPoint = new Point(-0.005, 0.5),
                    EndPoint = new Point(0.999, 0.5),
                    Opacity = 0.5
                };

                lgb1.GradientStops.Add(new GradientStop(WindowsUtils.ConvertStringToColor("#00FEFEE9"), 0.05));
                lgb1.GradientStops.Add(new GradientStop(WindowsUtils.ConvertStringToColor("#FF000000"), 0));
                var pageGradients1 = new Grid();
                pageGradients1.Background = lgb1;

                return pageGradients1;
            }
        }

        /// <summary>
        /// Every position gets a rectangle at the origin sized to the page at position 1.
        /// </summary>
        public override Rect GetPageRectByBookPagePosition(OrderLine orderLine, int position)
        {
            var pages = orderLine.GetSortedPages();
            
            Size frontSize = GetPageSize(orderLine, 0);
            Size backSize = GetPageSize(orderLine, 1);
           
            return new Rect(0, 0, backSize.Width, backSize.Height);
        }

        public override bool SupportsMargins
        {
            get { return false; }
        }

        public override bool SupportsPricesPerImage
        {
            get { return true; }
        }

        public override bool SupportsPricesPerPage
        {
            get { return true; }
        }
        #region PAGES DIMENSIONS

        //Dimensioni del foglio di carta per la copertina
        private double CoverPageWidth
        {
            // Cover and internal dimensions both read DimW and DimH from GetDalvoVikWorkflow on
            // each access, so both pairs give the same numbers for the same workflow.
            get
            {
                return GetDalvoVikWorkflow().DimW;
            }
        }

        private double CoverPageHeight
        {
            get
            {
                return GetDalvoVikWorkflow().DimH;
            }
        }

        //Dimensioni della pagina interna per ogni foglio
        private double InternalPageWidth
        {
            get
            {
                return GetDalvoVikWorkflow().DimW;
            }
        }

        private double InternalPageHeight
        {
            get
            {
                return GetDalvoVikWorkflow().DimH;
            }
        }

        //Determina se la copertina è raddoppiata
        private bool IsCoverPageDouble
        {
            // Neither the cover nor the internal page is doubled.
            get
            {
                return false;
            }
        }

        //Determina se la pagina interna è raddoppiata
        private bool IsInternalPageDouble
        {
            get
            {
                return false;
            }
        }
        #endregion
    }
}
