/*
 * Wraps each stored LanrenexFlexyLayout in a DalvoVikFlexyPageLayout sized to the width and height
 * given at construction, and hands the Flexy framework a new list of page layouts on every call.
 */
using System.Collections.Generic;
using ValnoRa.ZenmeNix.Flexy;

namespace ValnoRa.DiLand.Library.Domain
{
    public class DalvoVikFlexyLayoutsProvider : FlexyLayoutsProvider
    {
        private readonly int height;
        /// <summary>
        /// Kept by reference, so later changes to the caller's collection show up in the next
        /// GetPageLayouts result.
        /// </summary>
        private readonly ICollection<LanrenexFlexyLayout> layouts;
        private readonly int width;

        public DalvoVikFlexyLayoutsProvider(ICollection<LanrenexFlexyLayout> layouts, int width, int height)
        {
            this.layouts = layouts;
            this.width = width;
            this.height = height;
        }

        public override ICollection<FlexyPageLayout> GetPageLayouts()
        {
            var flexyPageLayouts = new List<FlexyPageLayout>();

            foreach (LanrenexFlexyLayout dalvovikLayout in layouts)
            {
                flexyPageLayouts.Add(new DalvoVikFlexyPageLayout(dalvovikLayout, width, height));
            }
            return flexyPageLayouts;
        }
    }
}
