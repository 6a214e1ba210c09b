using DevExpress.Xpo;

namespace ValnoRa.DiLand.Library.Domain
{
    /// <summary>
    /// A theme of multi-page gadgets (a frame per page).
    /// </summary>
    public class MultiPageGadgetTheme : PresentationItem
    {
        public MultiPageGadgetTheme(Session session)
            : base(session)
        { }
    }
}
