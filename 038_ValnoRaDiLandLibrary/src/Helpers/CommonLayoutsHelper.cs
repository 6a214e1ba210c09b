/*
 * Exposes one internal static lookup keyed on page width and height; it currently returns null for
 * every size.
 */
using System.Collections.Generic;
using ValnoRa.DiLand.Library.Domain;

namespace ValnoRa.DiLand.Library.Helpers {
    internal static class CommonLayoutsHelper {
        internal static ICollection<IProductPageLayout> GetPageLayoutsBySize(int width, int height) {
            return null;
        }
    }
}
