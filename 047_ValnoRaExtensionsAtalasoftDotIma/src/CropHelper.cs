using System.Drawing;

namespace ValnoRa.Extensions.Atalasoft.DotImage
{
    public class CropHelper
    {
        /// <summary>
        /// Private constructor, so the class is used only through its static methods.
        /// </summary>
        private CropHelper() { }

        /// <summary>
        /// Determines if one rectangle can be contained within another
        /// </summary>
        public static bool IsSelectionTooBig(Rectangle image, RectangleF selection)
        {
            // Compares sizes only; position is ignored, so a selection can pass here and still lie
            // outside the image.
            if (selection.Width > image.Width || selection.Height > image.Height)
                return true;
            return false;
        }

        /// <summary>
        /// Determines if one recatangle is too little in respect to another
        /// </summary>
        /// <param name="factor">Number that determines too little, this number is used to divide the image rectangle, higher numbers mean closer tolerance between the two rectangles</param>
        public static bool IsSelectionTooLittle(Rectangle image, RectangleF selection, int factor)
        {
            // The factor is cast to float, so an image width of 100 with factor 3 gives a limit of
            // 33.33, not 33. A factor of 0 makes every limit infinite, so any finite selection
            // counts as too little.
            if (selection.Width < image.Width / (float)factor || selection.Height < image.Height / (float)factor)
                return true;
            return false;
        }

        /// <summary>
        /// Determines if one rectangle goes out of bounds when placed within another
        /// </summary>
        public static bool IsSelectionOutOfBounds(Rectangle image, RectangleF selection)
        {
            // Checks only the right and bottom edges; IsSelectionOutOfOriginBounds covers left and
            // top.
            if (selection.Right > image.Right || selection.Bottom > image.Bottom)
                return true;
            return false;
        }

        public static bool IsSelectionOutOfOriginBounds(Rectangle image, RectangleF selection)
        {
            if (selection.Left < image.Left || selection.Top < image.Top)
                return true;
            return false;
        }

        /// <summary>
        /// Determines if one rectangle can still be contained 
        /// within another when dimensions are reversed
        /// 
        /// This is mostly to see if a selection can be still be 
        /// rotated 90 degrees clockwise or counterclock wise.  When 
        /// Heigth = Width and Width = Height
        /// </summary>
        public static bool CanReverseSelectionRight(Rectangle image, RectangleF selection)
        {
            // Tests the selection with width and height swapped but the same X and Y, so the
            // top-left corner stays fixed while the far edges move.
            if (selection.Width > image.Height || selection.Height > image.Width
                || IsSelectionOutOfBounds(image, new RectangleF(selection.X, selection.Y, selection.Height, selection.Width)))
                return false;
            return true;
        }

        public static bool CanReverseSelectionLeft(Rectangle image, RectangleF selection)
        {
            // Uses the same swapped rectangle, but checks only its left and top edges rather than
            // its right and bottom edges.
            if (selection.Width > image.Height || selection.Height > image.Width
                || IsSelectionOutOfOriginBounds(image, new RectangleF(selection.X, selection.Y, selection.Height, selection.Width)))
                return false;
            return true;
        }
    }
}
