using System.Linq;
using DevExpress.Xpo;

namespace ValnoRa.DiLand.Library.Domain
{
    /// <summary>
    /// A theme of multi-page gadgets (a frame per page).
    /// </summary>
    public class MultiPageGadgetTheme : PresentationItem
    {
        public MultiPageGadgetTheme(Session session, int numberOfPages)
            : this(session)
        {
            this.NumberOfPages = numberOfPages;
        }

        /// <summary>
        /// The pages of the theme, as many as its product has.
        /// </summary>
        public int NumberOfPages
        {
            get { return GetPropertyValue<int>("NumberOfPages"); }
            set { SetPropertyValue("NumberOfPages", value); }
        }

        public MultiPageGadgetTheme(Session session)
            : base(session)
        { }

        [Association, Aggregated, Exportable]
        public XPCollection<MultiPageGadgetThemePage> MultiPageGadgetThemePages
        {
            get { return GetCollection<MultiPageGadgetThemePage>("MultiPageGadgetThemePages"); }
        }

        /// <summary>
        /// The frame of the page (0 is the first), made with its page when missing.
        /// </summary>
        public StandardProductFrame GetProductFrameByPage(int page)
        {
            var themePage = MultiPageGadgetThemePages.FirstOrDefault(x => x.Page == page);
            if (themePage == null)
            {
                themePage = new MultiPageGadgetThemePage(Session) { Page = page };
                MultiPageGadgetThemePages.Add(themePage);
            }
            var frame = themePage.ProductFrame as StandardProductFrame;
            if (frame == null)
            {
                frame = new StandardProductFrame(Session);
                themePage.ProductFrame = frame;
            }
            return frame;
        }
    }
}
