/*
 * Models a photo book whose MinNumberOfPages and MaxNumberOfPages are doubled to give its page
 * range. Creative style allows 1 to 9 photos per page, while Simple style ties the photo count to
 * the page count, and this shapes both GetQuickBookPages and GetRangeOfRequiredPhotos.
 * CreateFlexyComposition hands layout to PhotoBookCreator. GetTemplatePages keeps only the first
 * template fixed, and GetSpreads shows the cover alone, then pages in pairs.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using ValnoRa.Base;
using ValnoRa.Base.Imaging;
using static ValnoRa.Base.Lang;
using ValnoRa.ZenmeNix.Flexy;

namespace ValnoRa.DiLand.SL.SilverlightApp.Domain.Products
{
    public class PhotoBookProduct : CompositionProduct
    {
        public PhotoBookProduct(ProductCategory c, string id, string name, int width, int height, string mediaSize)
            : base(c, id, name, width, height, mediaSize)
        {
            MinNumberOfPages = 10;
            MaxNumberOfPages = 10;
            NumberOfPagesMode = QuickBookNumberOfPagesMode.ChoosenByTheUser;            
            Style = QuickBookStyle.Creative;


            // Long side over short side, so 210x200 and 200x210 both give 1.05, which is not below
            // 1.05 and picks an oriented icon; the width == height test also catches 0x0, where
            // the ratio is NaN.
            double ratio = (double)Math.Max(width, height) / (double)Math.Min(width, height);

            if (width == height || ratio < 1.05)
                Icon = "PhotoCollection.png";
            else if (width > height)
                Icon = "PhotoCollectionH.png";
            else
                Icon = "PhotoCollectionV.png";
        }

        [DomainField("S_Config_Products_QuickBooks_MaxNumberOfPages", DomainFieldType.Integer)]
        public int MaxNumberOfPages { get; set; }

        [DomainField("S_Config_Products_QuickBooks_MinNumberOfPages", DomainFieldType.Integer)]
        public int MinNumberOfPages { get; set; }

        [DomainField("S_Config_Products_QuickBooks_NumberOfPagesMode", DomainFieldType.QuickBookNumberOfPagesMode)]
        public QuickBookNumberOfPagesMode NumberOfPagesMode { get; set; }

        [DomainField("S_Config_Products_QuickBooks_QuickBookStyle", DomainFieldType.QuickBookStyle)]
        public QuickBookStyle Style { get; set; }

        [DomainField("S_Config_Products_PageBindingMarginInMm", DomainFieldType.Integer)]
        public int PageBindingMarginInMm { get; set; }

        public PhotoItem Cover { get; set; }

        public override FlexyComposition CreateFlexyComposition(CompositionOrderItem orderItem, List<PhotoItem> photos)
        {
            return PhotoBookCreator.Get(this, orderItem, photos, GetTemplatePages(), Cover, Style);
        }

        #region Methods

        public override string GetFields()
        {
            return "Visible,ProductPaperType,MarginTopInMm,MarginLeftInMm,MarginBottomInMm,MarginRightInMm,FlexyImageStretchMode,MinNumberOfPages,MaxNumberOfPages,NumberOfPagesMode,Style";
        }

        public List<int> GetQuickBookPages(int numberOfPhotos)
        {
            List<int> pages = new List<int>();
            if (Style == QuickBookStyle.Simple)
            {
                // Simple style offers one choice, half the photo count rounded down: 21 photos
                // give 10.
                pages.Add(numberOfPhotos / 2);
            }
            else
            {
                // Se calcula cuales son las posiciones posibles de paginas, se calcula entonces cual es el minimo y el maximo de fotos por paginas interior
                // como es posible que en el maximo puede caber mas paginas de las posibles
                for (int internalPagesXPage = MinNumberOfPages * 2; internalPagesXPage <= MaxNumberOfPages * 2; internalPagesXPage += 2)
                {
                    // n pages hold (n - 1) * k + 1 photos at k per page; for 20 pages that is 20
                    // at one per page and 172 at nine.
                    int minPhotos = CalcNumberOfPhotos(internalPagesXPage, 1);
                    int maxPhotos = CalcNumberOfPhotos(internalPagesXPage, 9);

                    // With limits 10 and 12, 21 photos fit only the 20-page range (20 to 172),
                    // giving [10]; 22 photos also fit 22 pages and give [10, 11].
                    if (numberOfPhotos >= minPhotos && numberOfPhotos <= maxPhotos)
                    {
                        pages.Add((internalPagesXPage / 2));
                    }
                }

                // When no page count fits, the photo count itself becomes the only choice.
                if (pages.Count == 0)
                    pages.Add(numberOfPhotos);
            }

            return pages;
        }

        public override Range<int> GetRangeOfPages()
        {
            // Both limits are doubled, so the defaults of 10 give exactly 20 pages.
            return new Range<int>(MinNumberOfPages * 2, MaxNumberOfPages * 2);
        }

        public override Range<int> GetRangeOfRequiredPhotos()
        {
            var page = GetRangeOfPages();

            if (Style == QuickBookStyle.Simple)
                return new Range<int>(page.Minimum, page.Maximum);

            // Creative allows up to nine photos on every page but one: the defaults give 20 to 19
            // * 9 + 1 = 172.
            return new Range<int>(page.Minimum, ((page.Maximum - 1) * 9 + 1));
        }

        public override List<SpreadInfo> GetSpreads(CompositionOrderItem orderItem)
        {
            string coverLabel = LocManager.GetString("S_Config_Products_Spreads_Cover");
            string twoPagesLabel = LocManager.GetString("S_Config_Products_Spreads_TwoPages");
            string backLabel = LocManager.GetString("S_Config_Products_Spreads_Back");

            FlexyComposition c = orderItem.Composition;
            List<SpreadInfo> list = new List<SpreadInfo>();

            // Page 0 is the cover on its own, even in an empty composition; after it pages pair
            // up, and an odd page left at the end becomes the back. For example, 5 pages give [0],
            // [1,2], [3,4], and 6 pages add [5] as the back.
            int j = 0;

            list.Add(new SpreadInfo(coverLabel, new List<int> { j++ }));

            while (j < c.Pages.Count)
            {
                int first = j++;
                if (j < c.Pages.Count)
                {
                    int second = j++;
                    // The two-page label is formatted with zero-based indexes, such as 1 and 2 for
                    // the first pair.
                    var spread = new SpreadInfo(string.Format(twoPagesLabel, first, second), new[] { first, second });
                    list.Add(spread);
                }
                else
                {
                    list.Add(new SpreadInfo(backLabel, new List<int> { first }));
                }
            }

            return list;
        }

        public override List<TemplatePage> GetTemplatePages()
        {
            var list = base.GetTemplatePages();
            int index = 0;
            foreach (var template in list)
            {
                // Only the first template page is fixed; every later one is marked variable.
                template.IsVariable = index > 0;
                index++;
            }
            return list;
        }

        public override void RestoreParams(Properties props)
        {
            base.RestoreParams(props);

            // Defaults match the constructor, and enums are read back by the names that SaveParams
            // writes.
            MinNumberOfPages = props.GetValueOrDefault("MinNumberOfPages", 10);
            MaxNumberOfPages = props.GetValueOrDefault("MaxNumberOfPages", 10);
            NumberOfPagesMode = props.GetEnumValueOrDefault<QuickBookNumberOfPagesMode>("NumberOfPagesMode", QuickBookNumberOfPagesMode.ChoosenByTheUser);
            Style = props.GetEnumValueOrDefault<QuickBookStyle>("Style", QuickBookStyle.Creative);
            PageBindingMarginInMm = props.GetValueOrDefault("PageBindingMarginInMm", 0);
        }

        protected override void SaveParams(Properties props)
        {
            base.SaveParams(props);

            props["MinNumberOfPages"] = MinNumberOfPages;
            props["MaxNumberOfPages"] = MaxNumberOfPages;
            // Enums are stored as names rather than numbers.
            props["NumberOfPagesMode"] = Enum.GetName(typeof(QuickBookNumberOfPagesMode), NumberOfPagesMode);
            props["Style"] = Enum.GetName(typeof(QuickBookStyle), Style);
            props["PageBindingMarginInMm"] = PageBindingMarginInMm;
        }

        #endregion

        private int CalcNumberOfPhotos(int noOfInternalPages, int photosPerPage)
        {
            return (noOfInternalPages - 1) * photosPerPage + 1;
        }

        public override String DiLandType { get { return "QuickBookProduct"; } }
    }
}
