using System.Collections.Generic;
using System.Linq;
using System.Windows;
using ValnoRa.ZenmeNix.Flexy;

namespace ValnoRa.DiLand.Library.Domain
{
    /// <summary>
    /// Page layout of a DalvoVik layout: its image boxes, given in thousandths of the page, placed
    /// on the requested page size; its group is its type and ratio (TemplatePage.GetLayoutGroupId).
    /// </summary>
    internal class DalvoVikFlexyPageLayout : FlexyPageLayout
    {
        private readonly LanrenexFlexyLayout layout;
        private readonly double width;
        private readonly double height;
        private readonly List<LanrenexFlexyLayoutDataImage> images;

        public DalvoVikFlexyPageLayout(LanrenexFlexyLayout layout, double width, double height)
        {
            this.layout = layout;
            this.width = width;
            this.height = height;
            images = layout.ParseData().Images ?? new List<LanrenexFlexyLayoutDataImage>();
        }

        public override string FlexyLayoutGroup
        {
            get { return layout.LayoutType + "-" + layout.Ratio; }
        }

        public override int HorizontalImages
        {
            get { return images.Count(x => x.Width * width > x.Height * height); }
        }

        public override string LayoutId
        {
            get { return layout.LayoutID.ToString(); }
        }

        public override int VerticalImages
        {
            get { return images.Count - HorizontalImages; }
        }

        protected override IList<FlexyPageItem> GetContentInternal()
        {
            var items = new List<FlexyPageItem>();
            int zIndex = 0;
            foreach (var box in images)
            {
                items.Add(new FlexyImage(null, null)
                {
                    ZIndex = zIndex++,
                    X = (int)(box.X * width / 1000),
                    Y = (int)(box.Y * height / 1000),
                    Width = (int)(box.Width * width / 1000),
                    Height = (int)(box.Height * height / 1000)
                });
            }
            return items;
        }

        protected override Size GetOriginalSize()
        {
            return new Size(width, height);
        }
    }
}
