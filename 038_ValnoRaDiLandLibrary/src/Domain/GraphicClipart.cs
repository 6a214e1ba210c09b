/*
 * Graphic element subtype that adds no members to what GraphicElement provides.
 */
namespace ValnoRa.DiLand.Library.Domain {
    using DevExpress.Xpo;

    using ValnoRa.Base.IO;

    public class GraphicClipart : GraphicElement {

        public GraphicClipart(Session session)
            : base(session) {
        }

    }

}
