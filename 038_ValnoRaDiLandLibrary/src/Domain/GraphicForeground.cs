/*
 * Foreground graphic that, after import, replaces its stored image positions with one rectangle
 * measured in its full image file.
 */
namespace ValnoRa.DiLand.Library.Domain {
    using DevExpress.Xpo;

    using ValnoRa.Base.IO;
    using ValnoRa.Base.Imaging;
    
    public class GraphicForeground : GraphicElement {

        public GraphicForeground(Session session)
            : base(session) {
        }

        [Association, Aggregated]
        public XPCollection<GraphicForegroundImagePosition> ImagePositions {
            get { return GetCollection<GraphicForegroundImagePosition>("ImagePositions"); }
        }

        public override void AfterImport() {
            base.AfterImport();
            // Existing positions are deleted first, so repeated imports leave exactly one entry
            // added by this method.
            Session.Delete(this.ImagePositions);
            // The rectangle returned for the full file and the argument 255 is copied field by
            // field into a new position owned by this foreground.
            Int32Rect imagePosition = ImagingUtils.GetImagePositionInsideFrame(FullFile.FullName, 255);
            ImagePositions.Add(new GraphicForegroundImagePosition(Session) {
                X = imagePosition.X,
                Y = imagePosition.Y,
                Width = imagePosition.Width,
                Height = imagePosition.Height
            });
        }

    }

}
