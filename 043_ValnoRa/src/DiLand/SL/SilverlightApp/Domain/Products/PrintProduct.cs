/*
 * Defines a plain print product whose crop size is simply its own width and height.
 */
using System;
using System.Windows;

namespace ValnoRa.DiLand.SL.SilverlightApp.Domain.Products
{
    public class PrintProduct : Product
    {
        public PrintProduct(ProductCategory c, string id, string name, int width, int height, string mediaSize) : base(c, id, name, width, height, mediaSize)
        {
        }

        public override Size GetCropSize()
        {
            return new Size(Width, Height);
        }

		public override String DiLandType { get { return "PrintProduct"; } }
    }
}
