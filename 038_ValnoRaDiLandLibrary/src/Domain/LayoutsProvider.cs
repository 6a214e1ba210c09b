using System;
using System.Collections.Generic;
using System.Linq;

namespace ValnoRa.DiLand.Library.Domain
{
    /// <summary>
    /// The page layouts of a theme, as page preparation picks them: all of a group, those for a
    /// number of photos, or one at random.
    /// </summary>
    public class LayoutsProvider
    {
        private readonly ICollection<IProductPageLayout> layouts;

        public LayoutsProvider(IEnumerable<IProductPageLayout> layouts)
        {
            this.layouts = layouts.ToList();
        }

        public ICollection<IProductPageLayout> GetLayoutsByNoOfImages(string layoutGroupId, int noOfImages)
        {
            return GetPageLayouts(layoutGroupId).Where(x => x.NumberOfImages == noOfImages).ToList();
        }

        /// <summary>
        /// The group's layouts for exactly that many vertical and horizontal photos.
        /// </summary>
        public ICollection<IProductPageLayout> GetPageLayoutsByNoOfImages(string layoutGroupId, int noOfVerticalImages, int noOfHorizontalImages)
        {
            return GetPageLayouts(layoutGroupId).Where(x => x.VerticalImages == noOfVerticalImages && x.HorizontalImages == noOfHorizontalImages).ToList();
        }

        public ICollection<IProductPageLayout> GetPageLayouts(string layoutGroupId)
        {
            return layouts;
        }

        /// <summary>
        /// A layout of the group chosen by the seed (the same seed, the same layout), or null
        /// when the group has none.
        /// </summary>
        public IProductPageLayout GetRandomLayout(string layoutGroupId, int seed)
        {
            var list = GetPageLayouts(layoutGroupId).ToList();
            return list.Count == 0 ? null : list[new Random(seed).Next(list.Count)];
        }
    }
}
