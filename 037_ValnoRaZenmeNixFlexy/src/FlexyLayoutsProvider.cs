/*
 * Queries over the layouts a subclass returns from GetPageLayouts, which is called again for each
 * query and filtered with LINQ into new lists. Layouts are looked up by id, by group or by image
 * count. The count queries fall back step by step: first the exact horizontal and vertical counts,
 * then the same total, then rising totals up to 20. Group and id matching is exact and
 * case-sensitive, and a null group matches layouts whose group is null, which is the base default.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using ValnoRa.Base;

namespace ValnoRa.ZenmeNix.Flexy {
    public abstract class FlexyLayoutsProvider {
        public abstract ICollection<FlexyPageLayout> GetPageLayouts();

        public FlexyPageLayout GetLayoutById(string layoutId) {
            // The first match wins when ids repeat; the result is null when none matches.
            return (from x in GetPageLayouts()
                    where string.Equals(x.LayoutId, layoutId)
                    select x).FirstOrDefault();
        }

        public ICollection<FlexyPageLayout> GetLayoutsByNoOfImages(string layoutGroup, int noOfImages) {
            return (from l in GetPageLayoutsByGroup(layoutGroup)
                    where l.NumberOfImages == noOfImages
                    select l).ToList();
        }

        /// <summary>
        /// An empty group gives 0..0; counts 3, 1 and 5 give 1..5, and counts 0 and 5 give 0..5.
        /// </summary>
        public Range<int> GetPageImageRange(string layoutGroup) {
            var minValue = 0;
            var hasMin = false;
            var maxValue = 0;
            foreach (var l in GetPageLayoutsByGroup(layoutGroup)) {
                var imageCount = l.NumberOfImages;
                // hasMin lets the first layout set the minimum even when it is above the starting
                // value 0.
                if (!hasMin || minValue > imageCount)
                    minValue = imageCount;
                hasMin = true;
                if (maxValue == 0 || maxValue < imageCount)
                    maxValue = imageCount;
            }
            return new Range<int>(minValue, maxValue);
        }

        public ICollection<FlexyPageLayout> GetPageLayoutsByGroup(string layoutGroup) {
            return (from x in GetPageLayouts()
                    where string.Equals(x.FlexyLayoutGroup, layoutGroup)
                    select x).ToList();
        }

        /// <summary>
        /// The layouts made for the given page or for any page.
        /// </summary>
        public static ICollection<FlexyPageLayout> FilterLayoutsByPage(ICollection<FlexyPageLayout> layouts, int page) {
            return layouts.Where(x => x.Page == 0 || x.Page == page).ToList();
        }

        public ICollection<FlexyPageLayout> GetPageLayoutsByNoOfImagesExact(string layoutGroup, int noOfHorizontalPhotos, int noOfVerticalPhotos) {
            return GetPageLayoutsByGroup(layoutGroup).Where(x => x.HorizontalImages == noOfHorizontalPhotos && x.VerticalImages == noOfVerticalPhotos).ToList();
        }

        public ICollection<FlexyPageLayout> GetPageLayoutsByNoOfImages(string layoutGroup, int noOfHorizontalPhotos, int noOfVerticalPhotos) {
            var layouts = GetPageLayoutsByNoOfImagesExact(layoutGroup, noOfHorizontalPhotos, noOfVerticalPhotos);
            if (layouts.Count == 0) {
                // Falls back on the total only: asking for 2 horizontal and 1 vertical, with no
                // exact match, returns every layout of 3 images, such as 1 horizontal and 2
                // vertical.
                return GetPageLayoutsByGroup(layoutGroup).Where(x => x.NumberOfImages == noOfHorizontalPhotos + noOfVerticalPhotos).ToList();
            }
            return layouts;
        }

        public ICollection<FlexyPageLayout> GetPageLayoutsByNoOfImagesOrMore(string layoutGroup, int noOfPhotos) {
            // Tries noOfPhotos, then one more each round up to 20 inclusive, and the body runs
            // once even when the start is above 20. With layouts only for 6 images, a request for
            // 4 tries 4 and 5, then returns the 6s; with nothing found the result is an empty
            // list, not null.
            do {
                var layouts = GetLayoutsByNoOfImages(layoutGroup, noOfPhotos);
                if (layouts != null && layouts.Count > 0) {
                    return layouts;
                }
                noOfPhotos++;
            }
            while (noOfPhotos <= 20);
            return new List<FlexyPageLayout>();
        }

        public ICollection<FlexyPageLayout> GetPageLayoutsByNoOfImagesOrMore(string layoutGroup, int noOfHorizontalPhotos, int noOfVerticalPhotos) {
            var layouts = GetPageLayoutsByNoOfImages(layoutGroup, noOfHorizontalPhotos, noOfVerticalPhotos);
            if (layouts != null && layouts.Count > 0) {
                return layouts;
            }
            return GetPageLayoutsByNoOfImagesOrMore(layoutGroup, noOfHorizontalPhotos + noOfVerticalPhotos);
        }

        public FlexyPageLayout GetRandomLayout(string layoutGroup, int seed) {
            var layouts = GetPageLayoutsByGroup(layoutGroup).ToArray();
            // The same seed over the same layout list gives the same pick; an empty group gives
            // null.
            var r = new System.Random(seed);
            if (layouts.Length == 0) {
                return null;
            }
            var i = r.Next(layouts.Length);
            if (layouts[i] != null) {
                return layouts[i];
            }
            return null;
        }


        protected FlexyLayoutsProvider() {
        }
    }
}
