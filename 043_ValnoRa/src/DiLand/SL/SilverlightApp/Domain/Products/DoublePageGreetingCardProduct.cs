/*
 * Sets up a two-sided greeting card with a fixed count of two pages, shown as one untitled spread
 * of pages 0 and 1, with the double-sided icon and no IncludeCover field.
 */
using System;
using System.Collections.Generic;

using ValnoRa.Base;
using ValnoRa.ZenmeNix.Flexy;

namespace ValnoRa.DiLand.SL.SilverlightApp.Domain.Products
{
    public class DoublePageGreetingCardProduct : GreetingCardProduct
    {
        public DoublePageGreetingCardProduct(ProductCategory c, string id, string name, int width, int height, string mediaSize)
            : base(c, id, name, width, height, mediaSize)
        {
            Icon = "DoubleSidedCards.png";
        }

        public override string GetFields()
        {
            return "Visible,ProductPaperType,MarginTopInMm,MarginLeftInMm,MarginBottomInMm,MarginRightInMm,FlexyImageStretchMode";
        }

        public override Range<int> GetRangeOfPages()
        {
            // Minimum and maximum are both 2, so the page count cannot change.
            return new Range<int>(2, 2);
        }

        public override List<SpreadInfo> GetSpreads(CompositionOrderItem orderItem)
        {
            List<SpreadInfo> list = new List<SpreadInfo>();
            // Both pages go into a single spread, so front and back appear together.
            SpreadInfo c = new SpreadInfo(string.Empty, new int[] { 0, 1 });
            list.Add(c);
            return list;
        }

        public override String DiLandType { get { return "DoubleSidePhotoCardProduct"; } }
    }
}
