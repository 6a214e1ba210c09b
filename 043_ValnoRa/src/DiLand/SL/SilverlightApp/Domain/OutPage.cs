/*
 * Models one output page: a list of RenderPageRef entries, each an index with X/Y offsets, plus
 * extra FrameworkElement items, a front flag and four pixel margins set individually or together.
 */
using System.Collections.Generic;
using System.Windows;
namespace ValnoRa.DiLand.SL.SilverlightApp.Domain
{
    public class OutPage
    {
        public List<RenderPageRef> RenderPageRefs { get; private set; }
        public List<FrameworkElement> AdditionalElements { get; private set; }
        public bool IsFront { get; set; }

        /// <summary>
        /// Lists start empty and have private setters, so callers fill them in place; IsFront
        /// starts true.
        /// </summary>
        public OutPage()
        {
            IsFront = true;
            RenderPageRefs = new List<RenderPageRef>();
            AdditionalElements = new List<FrameworkElement>();
        }

        public double MarginBottomPixel { get; set; }
        public double MarginLeftPixel { get; set; }
        public double MarginRightPixel { get; set; }
        public double MarginTopPixel { get; set; }

        public void SetMargin(double margin)
        {
            // SetMargin(10) sets all four margins to 10.
            MarginBottomPixel = MarginLeftPixel = MarginRightPixel = MarginTopPixel = margin;
        }
        /// <summary>
        /// Arguments run left, top, right, bottom.
        /// </summary>
        public void SetMargin(double marginLeft,double marginTop,double marginRight, double marginBottom)
        {
            MarginBottomPixel = marginBottom;
            MarginLeftPixel = marginLeft;
            MarginRightPixel = marginRight;
            MarginTopPixel = marginTop;
        }
    }
}
