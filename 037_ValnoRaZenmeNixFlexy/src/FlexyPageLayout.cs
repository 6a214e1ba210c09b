/*
 * Abstract page layout: a subclass supplies items in the coordinates of its original size, plus
 * its counts of horizontal and vertical images. Their sum, NumberOfImages, is what the layouts
 * provider matches counts against. GetContent scales the items into a target rect.
 */
using System.Collections.Generic;
using System.Windows;
using ValnoRa.Base;

namespace ValnoRa.ZenmeNix.Flexy {
    public abstract class FlexyPageLayout {
        #region Abstract members

        protected abstract IList<FlexyPageItem> GetContentInternal();
        protected abstract Size GetOriginalSize();
        public abstract int HorizontalImages { get; }
        public abstract int VerticalImages { get; }

        /// <summary>
        /// The page the layout is made for (0: any).
        /// </summary>
        public virtual int Page {
            get { return 0; }
        }

        #endregion

        #region Virtual members

        public virtual FlexyPageItem GetBackground() {
            return null;
        }

        public virtual FlexyPageItem GetForeground() {
            return null;
        }

        public virtual string FlexyLayoutGroup {
            get { return null; }
        }

        public virtual string LayoutId {
            get { return null; }
        }

        #endregion

        public IList<FlexyPageItem> GetContent(FlexyRect layoutRect) {
            var content = GetContentInternal();
            var layoutSize = GetOriginalSize();
            // With an empty original size the items come back unscaled. Otherwise the original
            // aspect ratio is fitted into the target size, and each item is mapped into that area,
            // shifted by the target's X and Y, and truncated to whole numbers, so 12.9 becomes 12.
            // The items returned by GetContentInternal are changed in place.
            if (!layoutSize.IsEmpty) {
                var targetRect = new Rect(0, 0, layoutRect.Width, layoutRect.Height);
                targetRect = SizeUtils.GetInnerRect(targetRect, layoutSize);
                foreach (var item in content) {
                    var r = SizeUtils.GetReducedRect(layoutSize, new Rect(item.X, item.Y, item.Width, item.Height),
                                                               targetRect);
                    item.X = (int) r.X + layoutRect.X;
                    item.Y = (int) r.Y + layoutRect.Y;
                    item.Width = (int) r.Width;
                    item.Height = (int) r.Height;
                }
            }
            return content;
        }

        public int NumberOfImages {
            get { return HorizontalImages + VerticalImages; }
        }

    }
}
