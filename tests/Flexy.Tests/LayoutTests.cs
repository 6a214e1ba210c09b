using System.Collections.Generic;
using System.Linq;
using System.Windows;
using ValnoRa.ZenmeNix.Flexy;
using Xunit;

// The page model (FlexyComposition, FlexyPage, items) holds WPF fonts, brushes and thicknesses and
// cannot load under Mono; these tests cover the layout logic beside it that needs no window.
public class LayoutTests
{
    static List<LayoutPhoto> Photos(int count, double width, double height)
    {
        return Enumerable.Range(0, count).Select(i => new LayoutPhoto { Width = width, Height = height }).ToList();
    }

    [Fact]
    public void CalculateLayouts_FitsPhotosByOrientationAndPadsTiles()
    {
        var padded = LayoutCalculator.CalculateLayouts(Photos(2, 3, 2), new Rect(0, 0, 600, 200), 10);
        Assert.Equal(new[] { new Rect(10, 10, 285, 180), new Rect(305, 10, 285, 180) }, padded.Single().Rects);

        var mixed = Photos(2, 3, 2).Concat(Photos(1, 2, 3)).ToList();
        var best = LayoutCalculator.CalculateLayouts(mixed, new Rect(0, 0, 800, 400), 0).First();
        Assert.Equal(0, best.CountErrors(mixed));
        Assert.Equal(2, best.Rects.Count(r => r.Width > r.Height));
        Assert.All(best.Rects, r => Assert.True(new Rect(0, 0, 800, 400).Contains(r)));
    }

    [Fact]
    public void CalculateLayouts_SplitsManyPhotosIntoAreaParts()
    {
        var best = LayoutCalculator.CalculateLayouts(Photos(8, 3, 2), new Rect(0, 0, 1200, 400), 0).First();

        var expected = from y in new[] { 0, 200 } from x in new[] { 0, 300, 600, 900 } select new Rect(x, y, 300, 200);
        Assert.Equal(expected.OrderBy(r => r.X).ThenBy(r => r.Y), best.Rects.OrderBy(r => r.X).ThenBy(r => r.Y));
    }

    class Layout : FlexyPageLayout
    {
        readonly int horizontal, vertical;
        public Layout(int horizontal, int vertical) { this.horizontal = horizontal; this.vertical = vertical; }
        protected override IList<FlexyPageItem> GetContentInternal() { return new List<FlexyPageItem>(); }
        protected override Size GetOriginalSize() { return Size.Empty; }
        public override int HorizontalImages { get { return horizontal; } }
        public override int VerticalImages { get { return vertical; } }
        public override string FlexyLayoutGroup { get { return "G"; } }
    }

    class Layouts : FlexyLayoutsProvider
    {
        public readonly List<FlexyPageLayout> All = new List<FlexyPageLayout> { new Layout(2, 0), new Layout(1, 1), new Layout(0, 4) };
        public override ICollection<FlexyPageLayout> GetPageLayouts() { return All; }
    }

    [Fact]
    public void LayoutsProvider_PicksExactSplitThenSameCountThenMoreImages()
    {
        var p = new Layouts();
        Assert.Same(p.All[1], p.GetPageLayoutsByNoOfImagesOrMore("G", 1, 1).Single());
        Assert.Equal(new[] { p.All[0], p.All[1] }, p.GetPageLayoutsByNoOfImagesOrMore("G", 0, 2));
        Assert.Same(p.All[2], p.GetPageLayoutsByNoOfImagesOrMore("G", 3).Single());
        Assert.Empty(p.GetPageLayoutsByNoOfImagesOrMore("G", 5));
        Assert.Equal(2, p.GetPageImageRange("G").Minimum);
        Assert.Equal(4, p.GetPageImageRange("G").Maximum);
    }

    [Fact]
    public void LayoutsProvider_RandomLayoutCanBeAnyOfTheGroupAndNoneOfAnEmptyOne()
    {
        var p = new Layouts();
        Assert.Equal(p.All.Count, Enumerable.Range(0, 100).Select(seed => p.GetRandomLayout("G", seed)).Distinct().Count());
        Assert.Null(p.GetRandomLayout("X", 0));
    }
}
