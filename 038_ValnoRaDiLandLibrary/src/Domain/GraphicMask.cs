/*
 * Graphic element subtype that adds no members to what GraphicElement provides.
 */
namespace ValnoRa.DiLand.Library.Domain {
    using DevExpress.Xpo;

    using ValnoRa.Base.IO;

    public class GraphicMask : GraphicElement {

        public GraphicMask(Session session)
            : base(session) {
        }

    }

}
