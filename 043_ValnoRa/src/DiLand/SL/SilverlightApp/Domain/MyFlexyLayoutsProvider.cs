using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Xml.Linq;
using ValnoRa.ZenmeNix.Flexy;

namespace ValnoRa.DiLand.SL.SilverlightApp.Domain
{
    /// <summary>
    /// The page layouts of Resources/DalvoVikLayouts.xml. Each &lt;Layout Id Type Ratio Images&gt;
    /// belongs to the group "Type-Ratio" (see TemplatePage.GetLayoutGroupId) and lists its image
    /// boxes as "x y width height" in percent of the layout area, boxes separated by ';'.
    /// </summary>
    public class MyFlexyLayoutsProvider : FlexyLayoutsProvider
    {
        private readonly int height;
        private readonly ICollection<XElement> layoutNodes;
        private readonly int width;

        public MyFlexyLayoutsProvider(ICollection<XElement> layoutNodes, int width, int height)
        {
            this.layoutNodes = layoutNodes;
            this.width = width;
            this.height = height;
        }

        /// <summary>
        /// New layouts on every call, each sized to the width and height given to the constructor.
        /// </summary>
        public override ICollection<FlexyPageLayout> GetPageLayouts()
        {
            return layoutNodes.Select(x => (FlexyPageLayout)new MyFlexyPageLayout(x, width, height)).ToList();
        }

        private class MyFlexyPageLayout : FlexyPageLayout
        {
            private readonly List<Rect> boxes;
            private readonly string group;
            private readonly int height;
            private readonly string id;
            private readonly int width;

            public MyFlexyPageLayout(XElement node, int width, int height)
            {
                this.width = width;
                this.height = height;
                id = (string)node.Attribute("Id");
                group = (string)node.Attribute("Type") + "-" + (string)node.Attribute("Ratio");
                boxes = ((string)node.Attribute("Images") ?? string.Empty).Split(';').Where(x => x.Trim().Length > 0)
                    .Select(x => x.Trim().Split(' ').Select(v => double.Parse(v, CultureInfo.InvariantCulture)).ToArray())
                    .Select(v => new Rect(v[0] * width / 100, v[1] * height / 100, v[2] * width / 100, v[3] * height / 100)).ToList();
            }

            public override string FlexyLayoutGroup
            {
                get { return group; }
            }

            public override int HorizontalImages
            {
                get { return boxes.Count(x => x.Width >= x.Height); }
            }

            public override string LayoutId
            {
                get { return id; }
            }

            public override int VerticalImages
            {
                get { return boxes.Count(x => x.Width < x.Height); }
            }

            protected override IList<FlexyPageItem> GetContentInternal()
            {
                return boxes.Select(x => (FlexyPageItem)new FlexyImage(null) { X = (int)x.X, Y = (int)x.Y, Width = (int)x.Width, Height = (int)x.Height }).ToList();
            }

            protected override Size GetOriginalSize()
            {
                return new Size(width, height);
            }
        }
    }
}
