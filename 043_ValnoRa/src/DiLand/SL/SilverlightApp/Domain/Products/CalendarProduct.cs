/*
 * Builds a calendar product and fills its composition with a year caption on the cover and month
 * grids on the inner pages. GetThisPages alone decides the page order. GetRangeOfPages counts that
 * list, GetLayoutArea uses it to pick each template page's photo area, and
 * ApplyDefaultItemsOnComposition uses it to match each composition page to its type by index.
 * Photos get the left or top half of an inner page, and the month grid fills the other half, with
 * its shape chosen by GetRows and its cells cut by GetRects.
 */
using ValnoRa.Base;
using ValnoRa.Base.Collections;
using ValnoRa.Base.Imaging;
using ValnoRa.Base.Utils;
using ValnoRa.ZenmeNix.Flexy;
using ValnoRa.DiLand.SL.SilverlightApp.Domain;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Xml.Linq;

namespace ValnoRa.DiLand.SL.SilverlightApp.Domain.Products
{
    /// <summary>
    /// Calendar whose page list comes from IncludeCover and MonthsPerPage. Every page except the
    /// cover and back cover gets a grid of month items.
    /// </summary>
    public class CalendarProduct : CompositionProduct
    {
        /// <summary>
        /// Page kinds in the order GetThisPages lists them; only Page receives a month grid.
        /// </summary>
        private enum DalvoVikCalendarPageType
        {
            Cover,
            BackCover,
            Page
        }
        
        /// <summary>
        /// MonthsPerPage sets both the inner page count (12 / MonthsPerPage) and the grid size;
        /// with 4 there are three inner pages of four months each.
        /// </summary>
        public CalendarProduct(ProductCategory c, string id, string name, int width, int height, string mediaSize, bool includeCover, int monthsPerPage)
            : base(c, id, name, width, height, mediaSize)
        {
            IncludeCover = includeCover;
            MonthsPerPage = monthsPerPage;

            Icon = "Calendars.png";
        }

        [DomainField("S_Config_Products_DalvoVikCalendar_IncludeCover", DomainFieldType.Boolean)]
        public bool IncludeCover { get; set; }

        public override bool IsDynamicCalendar
        {
            get { return true; }
        }

        public int MonthsPerPage { get; set; }

        #region Methods

        public override string GetFields()
        {
            return "Visible,ProductPaperType,MarginTopInMm,MarginLeftInMm,MarginBottomInMm,MarginRightInMm,FlexyImageStretchMode,IncludeCover";
        }

        /// <summary>
        /// Minimum and maximum are equal to the GetThisPages count: with the cover and 4 months per
        /// page that is 2 + 3 = 5.
        /// </summary>
        public override Range<int> GetRangeOfPages()
        {
            int totalPages = GetThisPages().Count;
            return new Range<int>(totalPages, totalPages);
        }

        public override void RestoreParams(Properties props)
        {
            base.RestoreParams(props);

            // A stored set without IncludeCover turns the cover on.
            IncludeCover = props.GetValueOrDefault("IncludeCover", true);
        }

        /// <summary>
        /// Months start at the order item's month and year and keep counting across pages.
        /// </summary>
        protected override void ApplyDefaultItemsOnComposition(CompositionOrderItem orderItem, FlexyComposition composition)
        {
            var month = orderItem.CalendarMonth;
            var year = orderItem.CalendarYear;

            foreach (var page in composition.Pages)
            {
                // The type is found by position, so composition pages must follow GetThisPages
                // order.
                var pagesIndex = composition.Pages.IndexOf(page);
                var pageType = GetThisPages()[pagesIndex];

                // The inner margin is 5% of the page width, truncated: a 1000-wide page gives 50.
                int innerMargin = (int)(page.Width * 0.05);

                var originalLayoutArea = GetBaseLayoutArea().ToWindowsRect();

                if (pageType == DalvoVikCalendarPageType.Cover)
                {
                    // On a 1000x800 page the year box is 900 wide and 100 high, at X 50 and Y 700
                    // - 50 = 650, in the bottom part that GetLayoutArea leaves out of the cover's
                    // photo area.
                    FlexyText textYear = new FlexyText(page) { Value = year.ToString(), Foreground = System.Windows.Media.Brushes.Gray, Width = page.Width - innerMargin * 2, Height = page.Height / 8, X = innerMargin, Y = (page.Height / 8) * 7 - innerMargin };
                    page.Items.Add(textYear);
                }

                // The cover and back cover are skipped. Neither gets a month grid nor moves the
                // month counter on.
                if (pageType == DalvoVikCalendarPageType.Cover || pageType == DalvoVikCalendarPageType.BackCover)
                {
                    continue;
                }

                Rect areaRect;
                // Takes the half that GetLayoutArea does not give to photos: the right half when
                // wider than tall, otherwise the bottom half, so a square area counts as portrait
                // in both places.
                if (originalLayoutArea.Width > originalLayoutArea.Height)
                {
                    // Horizontal Landscape page: use 50% of width
                    areaRect = new Rect(originalLayoutArea.X + (originalLayoutArea.Width / 2), originalLayoutArea.Y, originalLayoutArea.Width / 2, originalLayoutArea.Height);
                }
                else
                {
                    // Vertical Portrait page: use 50% of height
                    areaRect = new Rect(originalLayoutArea.X, originalLayoutArea.Y + (originalLayoutArea.Height / 2), originalLayoutArea.Width, originalLayoutArea.Height / 2);
                }

                // GetRows always returns a divisor of MonthsPerPage, so columns is exact: 6 months
                // in 2 rows gives 3 columns.
                int rows = GetRows(areaRect);
                int columns = MonthsPerPage / rows;

                // Insets the month area by innerMargin on every side before it is split.
                CommonUtils.InflateRect(ref areaRect, innerMargin * -1, innerMargin * -1);

                // Each cell is inset by a further 5, so neighbouring months sit 10 apart.
                var rects = GetRects(originalLayoutArea, areaRect, rows, columns, 5);

                foreach (Rect rect in rects)
                {
                    var monthItem = new FlexyMonth(page)
                    {
                        X = (int)rect.X,
                        Y = (int)rect.Y,
                        Width = (int)rect.Width,
                        Height = (int)rect.Height,
                        Month = month,
                        Year = year,
                        Region = orderItem.CalendarRegion,
                        Culture = orderItem.ProductCulture,
                        MonthsPerPage = MonthsPerPage,
                        IsHitTestVisible = false
                    };
                    page.Items.Add(monthItem);


                    // Months wrap into the next year: starting at November with 4 per page, the
                    // first inner page shows November, December, January and February.
                    month++;
                    if (month == 13)
                    {
                        month = 1;
                        year++;
                    }
                }
            }
        }

        protected override void SaveParams(Properties props)
        {
            base.SaveParams(props);

            props["IncludeCover"] = IncludeCover;
        }

        protected override void SetTemplatePage(TemplatePage tPage, int index)
        {
            base.SetTemplatePage(tPage, index);
            // Each template page's layout area comes from GetLayoutArea for its index, overriding
            // any value the base call set.
            tPage.LayoutArea = GetLayoutArea(index);
        }

        /// <summary>
        /// Returns the photo area for a page index: the cover loses its bottom strip to the year,
        /// the back cover keeps the whole area, and inner pages get the left half when wider than
        /// tall, otherwise the top half.
        /// </summary>
        protected override FlexyRect GetLayoutArea(int page)
        {
            var blockOriginalLayout = GetBaseLayoutArea();
            var pageType = GetThisPages()[page];
            if (pageType == DalvoVikCalendarPageType.Cover)
            {
                // With a 1000x800 base area, inner is 50 and the height is 700 - 100 = 600.
                int inner = (int)(blockOriginalLayout.Width * 0.05);
                return new FlexyRect(blockOriginalLayout.X, blockOriginalLayout.Y,
                    blockOriginalLayout.Width, (blockOriginalLayout.Height / 8) * 7 - inner * 2);
            }
            if (pageType == DalvoVikCalendarPageType.BackCover)
                return new FlexyRect(blockOriginalLayout.X, blockOriginalLayout.Y,
                    blockOriginalLayout.Width, blockOriginalLayout.Height);
            if (blockOriginalLayout.Width > blockOriginalLayout.Height)
                return new FlexyRect(blockOriginalLayout.X, blockOriginalLayout.Y,
                    blockOriginalLayout.Width / 2, blockOriginalLayout.Height);
            return new FlexyRect(blockOriginalLayout.X, blockOriginalLayout.Y,
                blockOriginalLayout.Width, blockOriginalLayout.Height / 2);
        }

        #endregion

        /// <summary>
        /// Cells are produced row by row from the top left, so months read left to right and then
        /// downward.
        /// </summary>
        private List<Rect> GetRects(Rect originalRect, Rect area, int rowCount, int columnCount, int margin)
        {
            var rects = new List<Rect>();

            double rowHeight = area.Height;
            double rectY = area.Y;
            for (int i = 0; i < rowCount; i++)
            {
                // Each row takes the remaining height divided by the remaining rows, so the last
                // row ends exactly at the bottom: 300 high with 3 rows gives 100 each; columns
                // share the width the same way.
                double h = rowHeight / (rowCount - i);

                double colX = area.X;
                double colWidth = area.Width;
                for (int j = 0; j < columnCount; j++)
                {
                    double w = colWidth / (columnCount - j);

                    Rect r = new Rect(colX, rectY, w, h);
                    CommonUtils.InflateRect(ref r, margin * -1, margin * -1);

                    rects.Add(r);

                    colX += w;
                    colWidth -= w;
                }

                rectY += h;
                rowHeight -= h;
            }
            return rects;
        }

        /// <summary>
        /// La cantidad de filas de meses se calcula buscando el mayor rectangulo posible en el espacio disponible
        /// </summary>
        private int GetRows(Rect areaRect)
        {
            Size ratio = new Size(1, 1);

            int months = MonthsPerPage;

            int currentRow = 1;

            double areaRectArea = areaRect.Width * areaRect.Height;

            double currentMargin = areaRectArea;

            // Tries every row and column pair whose product is MonthsPerPage and keeps the one
            // that wastes the least area around a 1:1 square in each cell. With 4 months in
            // 400x200, one row of 100x200 cells wastes 40000, two rows of 200x100 also waste
            // 40000, and four rows of 400x50 waste 70000.
            for (int row = 1; row <= months; row++)
                for (int columns = 1; columns <= months; columns++)
                {
                    if (row * columns == months)
                    {
                        Size dividedAreaSize = new Size(areaRect.Width / columns, areaRect.Height / row);

                        Size inner = SizeUtils.GetInnerSize(ratio, dividedAreaSize);

                        double innerArea = inner.Width * inner.Height;
                        double totalInnerArea = innerArea * row * columns;

                        double margin = areaRectArea - totalInnerArea;

                        // The strict comparison keeps the earlier pair, the one with fewer rows,
                        // on a tie, so the 400x200 case picks one row; if no pair wastes less than
                        // the whole area, 1 is returned.
                        if (currentMargin > margin)
                        {
                            currentRow = row;
                            currentMargin = margin;
                        }

                    }
                }

            return currentRow;
        }

        private List<DalvoVikCalendarPageType> GetThisPages()
        {
            var pages = new List<DalvoVikCalendarPageType>();

            if (IncludeCover)
            {
                pages.Add(DalvoVikCalendarPageType.Cover);
                pages.Add(DalvoVikCalendarPageType.BackCover);
            }

            // Integer division: MonthsPerPage 5 gives 2 pages, 12 gives 1, and 0 throws
            // DivideByZeroException.
            int actualPages = 12 / MonthsPerPage;

            for (int i = 0; i < actualPages; i++)
            {
                pages.Add(DalvoVikCalendarPageType.Page);
            }

            return pages;
        }

        public override String DiLandType { get { return "DalvoVikCalendarProduct"; } }
    }
}
