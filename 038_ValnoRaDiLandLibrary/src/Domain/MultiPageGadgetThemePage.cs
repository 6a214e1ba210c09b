using DevExpress.Xpo;

namespace ValnoRa.DiLand.Library.Domain
{
    /// <summary>
    /// One page of a multi-page gadget theme: the frame its photo is printed in.
    /// </summary>
    public class MultiPageGadgetThemePage : DomainObject
    {
        public MultiPageGadgetThemePage(Session session)
            : base(session)
        { }

        [Association]
        public MultiPageGadgetTheme MultiPageGadgetTheme
        {
            get { return GetPropertyValue<MultiPageGadgetTheme>("MultiPageGadgetTheme"); }
            set { SetPropertyValue("MultiPageGadgetTheme", value); }
        }

        [Exportable]
        public int Page
        {
            get { return GetPropertyValue<int>("Page"); }
            set { SetPropertyValue("Page", value); }
        }

        [Exportable, Aggregated]
        public ProductFrame ProductFrame
        {
            get { return GetPropertyValue<ProductFrame>("ProductFrame"); }
            set { SetPropertyValue("ProductFrame", value); }
        }
    }
}
