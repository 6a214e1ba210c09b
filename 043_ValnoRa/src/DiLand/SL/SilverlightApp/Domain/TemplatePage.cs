/*
 * Holds one template page's size, layout settings and areas, and derives its orientation and
 * layout group key.
 */
using ValnoRa.Base;
using ValnoRa.Base.IO;
using static ValnoRa.Base.Lang;
using ValnoRa.ZenmeNix.Flexy;
using System.Windows;

namespace ValnoRa.DiLand.SL.SilverlightApp.Domain
{
    public class TemplatePage
    {
        public FlexyRect BackgroundArea { get; set; }

        public string DefaultLayoutId { get; set; }

        public int Height { get; set; }

        public PageImagesFillType Images { get; set; }

        public bool IsVariable { get; set; }

        public FlexyRect LayoutArea { get; set; }

        public string LayoutGroupId { get; set; }

        public FlexyLayoutsProvider LayoutsProvider { get; set; }

        public DalvoVikLayoutType DalvoVikLayoutType { get; set; }

        public DalvoVikRatio DalvoVikRatio
        {
            get
            {
                int width = Width;
                int height = Height;

                // A layout area with a positive width decides the orientation; otherwise the
                // page's own Width and Height do, so a 600x800 page with a 900x300 area counts as
                // Horizontal.
                if (LayoutArea.Width > 0)
                {
                    width = LayoutArea.Width;
                    height = LayoutArea.Height;
                }

                if (width > height)
                    return DalvoVikRatio.Horizontal;
                if (width < height)
                    return DalvoVikRatio.Vertical;
                return DalvoVikRatio.Square;
            }
        }

        public int Width { get; set; }

        public string GetLayoutGroupId()
        {
            // The key joins the numeric values of the layout type and the orientation with a
            // hyphen, so renumbering either enum changes the key.
            return (int)DalvoVikLayoutType + "-" + (int)DalvoVikRatio;
        }
    }
}
