/*
 * Wraps a list of ID photo card graphics as a Flexy layouts provider. Each graphic becomes one
 * page layout, and every layout gets the width and height given to the constructor.
 */
namespace ValnoRa.DiLand.Library.Domain {
    using System.Collections.Generic;
    using System.Windows;
    using ValnoRa.Base;
    using ValnoRa.ZenmeNix.Flexy;

    public class IDPhotoCardGraphicFlexyLayoutsProvider : FlexyLayoutsProvider {
        private readonly List<IDPhotoCardGraphic> graphics;

        private readonly double height;

        private readonly double width;

        public IDPhotoCardGraphicFlexyLayoutsProvider(List<IDPhotoCardGraphic> graphics, double width, double height) {
            this.graphics  = graphics;
            this.width     = width;
            this.height    = height;
        }

        /// <summary>
        /// The list is read on each call, so the result reflects its contents at that time. Order
        /// follows the list, and an empty list gives an empty collection.
        /// </summary>
        public override ICollection<FlexyPageLayout> GetPageLayouts() {
            List<FlexyPageLayout> result = new List<FlexyPageLayout>();
            foreach (IDPhotoCardGraphic graphic in graphics) {
                result.Add(new IDPhotoCardGraphicFlexyPageLayout(graphic, width, height));
            }
            
            return result;
        }
    }
}
