/*
 * Carries an image reference as page-item data; equality follows the image reference.
 */
namespace ValnoRa.ZenmeNix.Flexy
{
    public class FlexyImageDataObjectInfo : FlexyPageItemDataObjectInfo
    {
        public FlexyImageDataObjectInfo( FlexyImageRef imageRef )
        {
            ImageRef = imageRef;
        }

        public FlexyImageRef ImageRef { get; set; }


        public override bool Equals( object obj )
        {
            var other = obj as FlexyImageDataObjectInfo;

            // Null or any other type, including other page-item info subclasses, is never equal.
            if (other == null)
                return false;

            return ImageRef.Equals( other.ImageRef );
        }
    }
}
