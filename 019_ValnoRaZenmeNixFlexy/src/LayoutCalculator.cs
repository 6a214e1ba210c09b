/*
 * Builds candidate layouts that tile a rectangle with a list of photos, then ranks them.
 * CalculateLayouts shrinks the area for padding. Under MaxPhotosPerPart photos, it builds binary
 * split trees over the photo list. Otherwise it cuts the area into a grid and lays out each cell's
 * photo group with the same trees. Each tree node puts two sub-layouts side by side or stacked,
 * sized so both keep their own ratio, and the tree is then stretched to fill the area. Candidates
 * are filtered by a distortion limit, deduplicated, sorted by orientation mismatches and then by
 * smallest rectangle area, and padded.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace ValnoRa.ZenmeNix.Flexy
{
    /// <summary>
    /// Layout building combines Width and Height as ratios and compares them for orientation, so
    /// any consistent unit works.
    /// </summary>
    public class LayoutPhoto
    {
        public double Height;
        public double Width;
    }

    /// <summary>
    /// One candidate layout. Rects lists one rectangle per photo in the order of the photo list,
    /// provided each photo object appears only once in that list.
    /// </summary>
    public class LayoutResult
    {
        public LayoutResult()
        {
            Rects = new List<Rect>();
        }

        public List<Rect> Rects { get; private set; }
        /// <summary>
        /// Each rect's long side divided by its short side may not exceed the larger of 1.7 and the
        /// most elongated photo's ratio plus 0.1. For example, with 3x2 photos the limit is
        /// max(1.7, 1.6) = 1.7, so a 200x100 rect (ratio 2) rejects the layout.
        /// </summary>
        public bool ContainsValidRects(List<LayoutPhoto> photos)
        {
            double maxRatio = Math.Max(1.7, photos.Select(x => x.Width > x.Height ? x.Width / x.Height : x.Height / x.Width).Max() + 0.1);
            return Rects.All(x => maxRatio >= (x.Width > x.Height ? x.Width / x.Height : x.Height / x.Width));
        }

        /// <summary>
        /// Counts landscape, portrait and square items among photos and among rects, after rounding
        /// sides to 2 decimals, and sums the count differences. For example, photos 2L/1P against
        /// rects 1L/2P give 1 + 1 + 0 = 2.
        /// </summary>
        public double CountErrors(List<LayoutPhoto> photos)
        {
            int noL = photos.Count(x => Math.Round(x.Width, 2) > Math.Round(x.Height, 2));
            int noP = photos.Count(x => Math.Round(x.Width, 2) < Math.Round(x.Height, 2));
            int noPatr = photos.Count(x => Math.Round(x.Width, 2) == Math.Round(x.Height, 2));

            int noEL = Rects.Count(x => Math.Round(x.Width, 2) > Math.Round(x.Height, 2));
            int noPE = Rects.Count(x => Math.Round(x.Width, 2) < Math.Round(x.Height, 2));
            int noPatrE = Rects.Count(x => Math.Round(x.Width, 2) == Math.Round(x.Height, 2));

            return Math.Abs(noEL - noL) + Math.Abs(noPE - noP) + Math.Abs(noPatrE - noPatr);
        }

        /// <summary>
        /// Area of the smallest rect. FilterAndSortLayouts ranks larger values first, so layouts
        /// whose smallest photo is biggest win ties.
        /// </summary>
        public double QualityIndex()
        {
            return Rects.Select(x => x.Width * x.Height).Min();
        }

        public override string ToString()
        {
            int noL = Rects.Count(x => Math.Round(x.Width, 2) > Math.Round(x.Height, 2));
            int noP = Rects.Count(x => Math.Round(x.Width, 2) < Math.Round(x.Height, 2));
            int noPatr = Rects.Count(x => Math.Round(x.Width, 2) == Math.Round(x.Height, 2));

            return QualityIndex().ToString() + " " + noL.ToString() + "-" + noP.ToString() + "-" + noPatr.ToString();
        }

        /// <summary>
        /// Key for dropping duplicate layouts: the rect strings joined after ordering by X, then
        /// Width.
        /// </summary>
        public string UniqueId()
        {
            var orderedRects = Rects.OrderBy(x => x.X).ThenBy(x => x.Width).ToList();
            return string.Concat(orderedRects.Select(x => x.ToString()));
        }
    }

    public static class LayoutCalculator
    {
        /// <summary>
        /// Photo count from which CalculateLayouts switches to grid parts. It is also the largest
        /// column count allowed per grid cell.
        /// </summary>
        public static int MaxPhotosPerPart = 8;

        /// <summary>
        /// Returns candidate layouts best first, with an empty list when no candidate passes the
        /// filter.
        /// </summary>
        public static List<LayoutResult> CalculateLayouts(List<LayoutPhoto> photos, Rect area, double padding)
        {
            if (padding > 0)
            {
                // Shrinks the area by padding/2 on each side. Together with the later per-rect
                // shrink, outer edges get padding/2 + padding/2 of margin, and neighbouring rects
                // get a gap of padding.
                area.Inflate(-1 * padding / 2, -1 * padding / 2);
            }

            var result = new List<LayoutResult>();
            if (photos.Count < MaxPhotosPerPart)
            {
                result = LayoutCalculator.CalculateLayoutsByPhotos(photos, area);
            }
            else
            {
                result = LayoutCalculator.CalculateLayoutsByAreaParts(photos, area);
            }

            // The photo-tree branch is already filtered and sorted. This pass is needed for grid
            // results, which combine per-cell best layouts.
            result = FilterAndSortLayouts(result, photos);

            if (padding > 0)
            {
                ApplyPadding(result, padding);
            }

            return result;
        }

        /// <summary>
        /// Example: with padding 10 and rects touching at x = 50, the left rect ends at 45 and the
        /// right one starts at 55, leaving a 10 gap.
        /// </summary>
        private static void ApplyPadding(List<LayoutResult> layouts, double padding)
        {
            foreach (var layout in layouts)
            {
                for (int i = 0; i < layout.Rects.Count; i++)
                {
                    // Rect is a struct, so the list element is copied, inflated and written back.
                    // Inflating layout.Rects[i] directly would change nothing.
                    Rect r = layout.Rects[i];
                    r.Inflate(-1 * padding / 2, -1 * padding / 2);
                    layout.Rects[i] = r;
                }
            }
        }

        /// <summary>
        /// Tries each grid of parts x rows cells in which every cell gets 2 to MaxPhotosPerPart
        /// photos. It keeps a grid only if every cell has at least one valid layout.
        /// </summary>
        private static List<LayoutResult> CalculateLayoutsByAreaParts(List<LayoutPhoto> photos, Rect area)
        {
            List<LayoutResult> result = new List<LayoutResult>();

            for (int parts = 1; parts < photos.Count; parts++)
            {
                for (int rows = 1; rows < photos.Count; rows++)
                {
                    // Integer division. For example, 10 photos with parts = 1 and rows = 2 give 5,
                    // while rows = 1 gives 10, which exceeds 8 and is skipped.
                    int columns = photos.Count / (rows * parts);

                    if (columns < 2 || columns > MaxPhotosPerPart)
                    {
                        continue;
                    }

                    // SplitArea takes (rows, columns), so parts becomes the grid's row count and
                    // rows becomes its column count.
                    var areaParts = LayoutCalculator.SplitArea(area, parts, rows);
                    var photosParts = LayoutCalculator.SplitPhotos(photos, areaParts.Count);
                    LayoutResult layoutResult = new LayoutResult();

                    int i = 0;
                    bool allOk = true;

                    foreach (List<LayoutPhoto> photosPart in photosParts)
                    {
                        if (!allOk) break;

                        var areaPart = areaParts[i];

                        var x = LayoutCalculator.CalculateLayoutsByPhotos(photosPart, areaPart);

                        // The list is already sorted, so the first layout is the best one for this
                        // cell. Its rects are appended in cell order, which follows photo order.
                        var y = x.FirstOrDefault();
                        if (y != null)
                        {
                            layoutResult.Rects.AddRange(y.Rects);
                        }
                        else
                        {
                            allOk = false;
                            break;
                        }

                        i++;
                    }

                    if (allOk)
                    {
                        result.Add(layoutResult);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Turns every split tree into absolute rects in the area, then filters and sorts them.
        /// </summary>
        private static List<LayoutResult> CalculateLayoutsByPhotos(List<LayoutPhoto> photos, Rect area)
        {
            List<LayoutResult> result = new List<LayoutResult>();

            var allBoxes = GetBoxes(photos);

            foreach (var box in allBoxes)
            {
                var lr = new LayoutResult();
                lr.Rects.AddRange(box.GetAllRects(area));
                result.Add(lr);
            }

            return LayoutCalculator.FilterAndSortLayouts(result, photos);
        }

        private static List<LayoutResult> FilterAndSortLayouts(List<LayoutResult> source, List<LayoutPhoto> photos)
        {
            source = source.Where(x => x.ContainsValidRects(photos)).ToList();
            source = source.GroupBy(x => x.UniqueId()).Select(x => x.First()).ToList();
            return source.OrderBy(x => x.CountErrors(photos)).ThenByDescending(x => x.QualityIndex()).ToList();
        }

        /// <summary>
        /// A node of a split tree. A leaf holds a Photo. An inner node holds two children whose
        /// positions are fractions of the node's area. Width and Height are the node's size when
        /// every photo keeps its ratio.
        /// </summary>
        private class Box
        {
            public Box()
            {
                Children = new List<BoxAndPosition>();
            }

            public List<BoxAndPosition> Children { get; private set; }
            public double Height { get; set; }
            public LayoutPhoto Photo { get; set; }
            public double Ratio
            {
                get
                {
                    if (Photo == null)
                    {
                        return Width / Height;
                    }
                    else
                    {
                        return Photo.Width / Photo.Height;
                    }
                }
            }
            public double Width { get; set; }

            /// <summary>
            /// Depth-first walk. Leaves yield their own area, so rects come out in the order the
            /// photos were split.
            /// </summary>
            public IEnumerable<Rect> GetAllRects(Rect area)
            {
                foreach (var ch in Children)
                {
                    var childBox = ch.Box;
                    var childPosition = ch.RelativePosition;
                    // Maps the fractional position into this area. For example, (0.5, 0, 0.5, 1)
                    // in (0, 0, 300, 100) gives (150, 0, 150, 100).
                    var childArea = new Rect(area.X + childPosition.X * area.Width, area.Y + childPosition.Y * area.Height, childPosition.Width * area.Width, childPosition.Height * area.Height);

                    foreach (var rect in childBox.GetAllRects(childArea))
                    {
                        yield return rect;
                    }
                }

                if (this.Photo != null)
                {
                    yield return area;
                }
            }

            public override string ToString()
            {
                return Ratio.ToString();
            }
        }

        private class BoxAndPosition
        {
            public BoxAndPosition(Box box, Rect relativePosition)
            {
                this.Box = box;
                this.RelativePosition = relativePosition;
            }

            public Box Box { get; private set; }
            public Rect RelativePosition { get; private set; }
        }

        /// <summary>
        /// Yields every tree built by splitting the list into a prefix and the rest and combining
        /// each pair of subtrees in both directions. The count multiplies at each level, so it
        /// grows quickly with the number of photos.
        /// </summary>
        private static IEnumerable<Box> GetBoxes(List<LayoutPhoto> photos)
        {
            if (photos.Count == 1)
            {
                LayoutPhoto photo = photos.Single();
                yield return new Box()
                {
                    Photo = photo,
                    Width = photo.Width,
                    Height = photo.Height,
                };
            }
            else
            {
                for (int i = 0; i < photos.Count / 2; i++)
                {
                    // With 2 photos, i is only 0, so both signs give the same 1|1 split. The
                    // repeated trees are removed by UniqueId.
                    int[] fromStart = (photos.Count == 2) ? new int[] { -1, 1 } : new int[] { 1 };
                    foreach (int x in fromStart)
                    {
                        // The split point starts at the middle and moves toward the end. For
                        // example, 5 photos give 2|3 and 3|2, and 4 photos give 2|2 and 3|1.
                        var part1 = photos.Take((photos.Count / 2) + (i * x)).ToList();

                        if (part1.Count() == 0)
                        {
                            continue;
                        }

                        var part2 = photos.Except(part1).ToList();

                        if (part2.Count() == 0)
                        {
                            continue;
                        }

                        var boxes1 = LayoutCalculator.GetBoxes(part1);
                        var boxes2 = LayoutCalculator.GetBoxes(part2);

                        foreach (var b1 in boxes1)
                        {
                            foreach (var b2 in boxes2)
                            {
                                double percent = 0;

                                #region Left-right
                                // b2 is scaled to b1's height. For example, b1 3x2 and b2 4x4 give
                                // a 5x2 box with b1 taking 3/5 = 0.6 of the width.
                                Box box = new Box();
                                box.Height = b1.Height;
                                box.Width = b1.Width + (b1.Height / b2.Height) * b2.Width;

                                percent = b1.Width / box.Width;
                                box.Children.Add(new BoxAndPosition(b1, new Rect(0, 0, percent, 1)));
                                box.Children.Add(new BoxAndPosition(b2, new Rect(percent, 0, 1 - percent, 1)));
                                #endregion Left-right
                                #region Up-down

                                // b2 is scaled to b1's width. The same 3x2 and 4x4 give a 3x5 box
                                // with b1 taking 2/5 = 0.4 of the height.
                                Box box1 = new Box();
                                box1.Width = b1.Width;
                                box1.Height = b1.Height + (b1.Width / b2.Width) * b2.Height;

                                percent = b1.Height / box1.Height;
                                box1.Children.Add(new BoxAndPosition(b1, new Rect(0, 0, 1, percent)));
                                box1.Children.Add(new BoxAndPosition(b2, new Rect(0, percent, 1, 1 - percent)));
                                #endregion Up-down

                                yield return box;
                                yield return box1;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Equal cells, listed column by column: every row of column 0 first, then column 1.
        /// </summary>
        private static List<Rect> SplitArea(Rect area, int rows, int columns)
        {
            List<Rect> result = new List<Rect>();

            var width = area.Width / columns;
            var height = area.Height / rows;

            for (int col = 0; col < columns; col++)
            {
                for (int row = 0; row < rows; row++)
                {
                    var rect = new Rect(area.X + col * width, area.Y + row * height, width, height);
                    result.Add(rect);
                }
            }

            return result;
        }

        /// <summary>
        /// Keeps photo order, and later groups take any remainder. Works on a copy, so the caller's
        /// list is not changed.
        /// </summary>
        private static List<List<LayoutPhoto>> SplitPhotos(List<LayoutPhoto> photos, int noOfGroups)
        {
            List<List<LayoutPhoto>> result = new List<List<LayoutPhoto>>();

            List<LayoutPhoto> tempPhotos = photos.ToList();

            for (int i = 0; i < noOfGroups; i++)
            {
                // Remaining photos divided by remaining groups. For example, 10 photos in 3 groups
                // gives 3, then 7/2 = 3, then 4.
                int photosPerGroup = tempPhotos.Count / (noOfGroups - result.Count);
                result.Add(tempPhotos.Take(photosPerGroup).ToList());
                tempPhotos.RemoveRange(0, photosPerGroup);
            }

            return result;
        }
    }
}//Namespace
