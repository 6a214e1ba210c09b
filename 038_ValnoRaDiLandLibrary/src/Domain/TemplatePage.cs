/*
 * Holds the plain settable data of one template page: its size, layout and background areas,
 * layout group identifiers, layouts provider and DalvoVik types. From that data it derives an
 * orientation ratio and a combined group id string.
 */
using ValnoRa.ZenmeNix.Flexy;
using System.Runtime.CompilerServices;

namespace ValnoRa.DiLand.Library.Domain
{
    public class TemplatePage
    {
        public FlexyRect BackgroundArea
        {
            get;
            set;
        }

        public string DefaultLayoutId
        {
            get;
            set;
        }

        public double Height
        {
            get;
            set;
        }

        public PageImagesFillType Images
        {
            get;
            set;
        }

        /// <summary>
        /// PhotoBookProduct sets this on its second template page only.
        /// </summary>
        public bool IsVariable
        {
            get;
            set;
        }

        public FlexyRect LayoutArea
        {
            get;
            set;
        }

        public string LayoutGroupId
        {
            get;
            set;
        }

        public FlexyLayoutsProvider LayoutsProvider
        {
            get;
            set;
        }

        public string Name
        {
            get;
            set;
        }

        public DalvoVikBackgroundType DalvoVikBackgroundType
        {
            get;
            set;
        }

        public DalvoVikLayoutType DalvoVikLayoutType
        {
            get;
            set;
        }

        public DalvoVikRatio DalvoVikRatio
        {
            get
            {
                double width = this.Width;
                double height = this.Height;
                // The layout area's dimensions replace the page's Width and Height only when its
                // width is positive.
                if (this.LayoutArea.Width > 0)
                {
                    FlexyRect layoutArea = this.LayoutArea;
                    width = layoutArea.Width;
                    layoutArea = this.LayoutArea;
                    height = layoutArea.Height;
                }
                // Compares the chosen width and height: 200 by 300 gives Vertical, 300 by 200
                // gives Horizontal, and equal values, including both 0, give Square.
                if (width > height)
                {
                    return DalvoVikRatio.Horizontal;
                }
                if (width < height)
                {
                    return DalvoVikRatio.Vertical;
                }
                return DalvoVikRatio.Square;
            }
        }

        public double Width
        {
            get;
            set;
        }

        public string GetLayoutGroupId()
        {
            // The result is built from the integer values of the layout type and the derived
            // ratio, not from the LayoutGroupId property.
            int dalvoVikLayoutType = (int)this.DalvoVikLayoutType;
            // The two numbers are joined with a dash; a layout type value of 2 and a ratio value
            // of 1 give "2-1".
            return string.Concat(dalvoVikLayoutType.ToString(), "-", ((int)this.DalvoVikRatio).ToString());
        }

        public TemplatePage()
        {
        }
    }
}
