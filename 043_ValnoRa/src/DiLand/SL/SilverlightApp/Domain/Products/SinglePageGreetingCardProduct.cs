/*
 * Sets up a one-sided greeting card: its page range is fixed at one page, it uses the single-sided
 * icon, and its field list has no IncludeCover.
 */
using System;
using ValnoRa.Base;

namespace ValnoRa.DiLand.SL.SilverlightApp.Domain.Products
{
    public class SinglePageGreetingCardProduct : GreetingCardProduct
    {
        public SinglePageGreetingCardProduct(ProductCategory c, string id, string name, int width, int height, string mediaSize)
            : base(c, id, name, width, height, mediaSize)
        {
            Icon = "SingleSideCards.png";
        }

        public override string GetFields()
        {
            return "Visible,ProductPaperType,MarginTopInMm,MarginLeftInMm,MarginBottomInMm,MarginRightInMm,FlexyImageStretchMode";
        }

        public override Range<int> GetRangeOfPages()
        {
            // Minimum and maximum are both 1; no spread override is made here.
            return new Range<int>(1, 1);
        }

        public override String DiLandType
        {
            get { return "SingleSidePhotoCardProduct"; }
        }
    }
}
