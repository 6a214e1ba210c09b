/*
 * Holds the pages of a composition. It builds them from an XML "C" element, where each "P" child
 * becomes a page, and GetNode writes the same attributes back. Edits that change the page list run
 * between BeginInit and EndInit. When the nesting count returns to zero, EnsurePages fixes the run
 * of variable pages: it adds a page to match VariablePagesRemainder, drops trailing pairs of empty
 * pages, pads up to MinNoOfPages, alternates left and right layout areas and raises PagesChanged
 * if the count changed. ResetChanges snapshots all items, and VerifyChanges compares current
 * images with that snapshot to raise ItemRemoved.
 */
namespace ValnoRa.ZenmeNix.Flexy
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using System.Windows.Media;
    using System.Xml.Linq;
    using ValnoRa.Base.SL.Compatibility;
    using ValnoRa.Base.Utils;
    using ValnoRa.ZenmeNix.Flexy.Controls;

    public class FlexyComposition
    {
        /// <summary>
        /// Nesting depth of BeginInit calls. Page fixing and item snapshots wait until it is back
        /// at zero.
        /// </summary>
        private int beginInitCount;
        /// <summary>
        /// Snapshot of backgrounds and items taken by ResetChanges. VerifyChanges compares the
        /// current images against it.
        /// </summary>
        private List<FlexyPageItem> allItems = new List<FlexyPageItem>();

        /// <summary>
        /// Only the page limits get values here, and MinNoOfPages of 1 matches the XML
        /// constructor's fallback.
        /// </summary>
        public FlexyComposition()
        {
            this.Pages = new List<FlexyPage>();

            this.MinNoOfPages = 1;
            this.MaxNoOfPages = int.MaxValue;
        }

        /// <summary>
        /// Reads the attributes that GetNode writes, each with a fallback, then builds one
        /// FlexyPage per "P" child in document order. EnsurePages is not run, so the stored page
        /// list is kept as loaded until an outermost EndInit.
        /// </summary>
        public FlexyComposition(XElement node)
        {
            this.Pages = new List<FlexyPage>();

            this.DefaultFontFamily = node.GetAttributeFontFamilyOrDefault("DefaultFontFamily", new FontFamily("Swis721 Lt BT"));
            this.DefaultTextForeground = node.GetAttributeBrushOrDefault("DefaultTextForeground", Brushes.White);
            this.DefaultImageBorderBrush = node.GetAttributeBrushOrDefault("DefaultImageBorderBrush", Brushes.Transparent);
            this.DefaultImageBorderThickness = node.GetAttributeThicknessOrDefault("DefaultImageBorderThickness", new Thickness(0));

            this.MinNoOfPages = node.GetAttributeValueOrDefault<int>("MinNoOfPages", 1);
            this.MaxNoOfPages = node.GetAttributeValueOrDefault<int>("MaxNoOfPages", int.MaxValue);

            // A missing area falls back to the text of an empty FlexyRect, so the same string
            // constructor parses both stored and default values.
            this.LeftPageLayoutArea = new FlexyRect(node.GetAttributeValueOrDefault<string>("LeftPageLayoutArea", new FlexyRect().ToString()));
            this.RightPageLayoutArea = new FlexyRect(node.GetAttributeValueOrDefault<string>("RightPageLayoutArea", new FlexyRect().ToString()));

            this.FirstVariablePageIsLeftPage = node.GetAttributeValueOrDefault<bool>("FirstVariablePageIsLeftPage", true);
            this.VariablePagesRemainder = node.GetAttributeValueOrDefault<int>("VariablePagesRemainder", 0);

            this.DefaultUniformToFill = node.GetAttributeValueOrDefault<bool>("DefaultUniformToFill", true);

            // Pages is created before this loop because each FlexyPage receives this composition
            // while it loads.
            foreach (XElement pNode in node.Elements("P"))
            {
                var page = new FlexyPage(this, pNode);
                this.Pages.Add(page);
            }

            // Takes the first item snapshot, so a later VerifyChanges reports only images removed
            // after loading.
            this.ResetChanges();
        }

        public event EventHandler<FlexyCutItemEventArgs> ItemRemoved;

        public event EventHandler PagesChanged;

        public FontFamily DefaultFontFamily { get; set; }

        public Brush DefaultImageBorderBrush { get; set; }

        public Thickness DefaultImageBorderThickness { get; set; }

        public FlexyLayoutsProvider DefaultLayoutProvider { get; set; }

        public Brush DefaultTextForeground { get; set; }

        public bool DefaultUniformToFill { get; set; }

        public bool FirstVariablePageIsLeftPage { get; set; }

        public FlexyImageAsyncPreparer FlexyImageAsyncPreparer { get; set; }

        public FlexyImageProvider ImageProvider { get; set; }

        public FlexyFontProvider FontProvider { get; set; }

        public FlexyRect LeftPageLayoutArea { get; set; }

        public int MaxNoOfPages { get; set; }

        public int MinNoOfPages { get; set; }

        public List<FlexyPage> Pages { get; private set; }

        public FlexyRect RightPageLayoutArea { get; set; }

        public int VariablePagesRemainder { get; set; }

        public void BeginInit()
        {
            this.beginInitCount++;
        }

        /// <summary>
        /// Each call must pair with a BeginInit. Only the call that brings the count back to 0 runs
        /// EnsurePages, so nested edits are fixed up once.
        /// </summary>
        public void EndInit()
        {
            this.beginInitCount--;

            if (this.beginInitCount == 0)
            {
                this.EnsurePages();
            }
        }

        /// <summary>
        /// Returns variable pages whose HasContent is false. Pages outside the variable run are
        /// never returned.
        /// </summary>
        public List<FlexyPage> GetEmptyVariablePages()
        {
            var variablePages = this.Pages.Where(x => x.MemberOfVariablePages).ToList();

            return variablePages.Where(x => !x.HasContent()).ToList();
        }

        /// <summary>
        /// Writes the attributes read by the XML constructor plus one child per page, in list
        /// order. The layout provider, image provider, font provider and preparer are not written.
        /// </summary>
        public XElement GetNode()
        {
            XElement node = new XElement("C");

            node.SetAttributeConvertedValue("DefaultFontFamily", this.DefaultFontFamily);
            node.SetAttributeConvertedValue("DefaultTextForeground", this.DefaultTextForeground);
            node.SetAttributeConvertedValue("DefaultImageBorderBrush", this.DefaultImageBorderBrush);
            node.SetAttributeConvertedValue("DefaultImageBorderThickness", this.DefaultImageBorderThickness);

            node.SetAttributeConvertedValue("MinNoOfPages", this.MinNoOfPages);
            node.SetAttributeConvertedValue("MaxNoOfPages", this.MaxNoOfPages);

            node.SetAttributeConvertedValue("LeftPageLayoutArea", this.LeftPageLayoutArea);
            node.SetAttributeConvertedValue("RightPageLayoutArea", this.RightPageLayoutArea);

            node.SetAttributeConvertedValue("FirstVariablePageIsLeftPage", this.FirstVariablePageIsLeftPage);
            node.SetAttributeConvertedValue("VariablePagesRemainder", this.VariablePagesRemainder);

            node.SetAttributeConvertedValue("DefaultUniformToFill", this.DefaultUniformToFill);

            foreach (var page in this.Pages)
            {
                node.Add(page.GetNode());
            }

            return node;
        }

        /// <summary>
        /// Appends one page, copies each page's XML one slot later working back from the end to
        /// position, then loads newNode into the freed slot. For 3 pages and position 1: page 2
        /// goes to 3, page 1 goes to 2, then page 1 gets newNode. Page objects stay where they are
        /// and only their contents move. Position may range from 0 to the old page count.
        /// </summary>
        public FlexyPage InsertPage(int position, XElement newNode)
        {
            this.BeginInit();

            var newPage = new FlexyPage(this, null);
            this.Pages.Add(newPage);

            for (int i = this.Pages.Count - 2; i >= position; i--)
            {
                var sourcePage = this.Pages[i];
                var targetPage = this.Pages[i + 1];

                var node = sourcePage.GetNode();
                targetPage.LoadFromNode(node);
            }

            this.Pages[position].LoadFromNode(newNode);

            this.EndInit();

            // The page is read after EndInit, so it reflects any changes EnsurePages made to the
            // list.
            return this.Pages[position];
        }

        public void OnItemRemoved(bool onlyIfNotExsts, string format, FlexyDataObject obj)
        {
            DelegateUtils.Invoke(this.ItemRemoved, new object[] { this, new FlexyCutItemEventArgs(onlyIfNotExsts, format, obj) });
        }

        /// <summary>
        /// Moves content rather than page objects: every later variable page's content moves up one
        /// and the last variable page is cleared. Position 0 and pages outside the variable run are
        /// ignored. Dropping page objects is left to EnsurePages, which purges a trailing pair only
        /// when both pages have no items.
        /// </summary>
        public void RemovePage(int position)
        {
            this.BeginInit();

            try
            {
                if (position > 0)
                {
                    var page = this.Pages[position];
                    var variablePages = this.GetVariablePages();
                    if (variablePages.IndexOf(page) < 0)
                        return;
                    // Example: with variable pages A, B, C, D and B removed, B gets C's content, C
                    // gets D's, and D is cleared.
                    for (int i = variablePages.IndexOf(page); i < variablePages.Count - 1; i++)
                    {
                        var removedPage = variablePages[i];
                        var nextPage = variablePages[i + 1];

                        var node = nextPage.GetNode();
                        removedPage.LoadFromNode(node);
                    }

                    variablePages.Last().Clear(removeItems: true);
                }
            }
            finally
            {
                // The finally keeps the init count balanced on the early return and on an
                // exception.
                this.EndInit();
            }
        }

        /// <summary>
        /// Skipped while an init is open, so the snapshot is never taken from a half-edited page
        /// list.
        /// </summary>
        public void ResetChanges()
        {
            if (this.beginInitCount == 0)
            {
                this.allItems = this.GetAllItems();
            }
        }

        /// <summary>
        /// The first variable page gets the left area when FirstVariablePageIsLeftPage is true, and
        /// the areas then alternate. Non-variable pages do not advance the alternation. Three
        /// variable pages starting left get left, right, left.
        /// </summary>
        public void UpdateLayoutArea()
        {
            // A zero width on either side means the areas are not configured, so pages keep their
            // current areas.
            if (this.LeftPageLayoutArea.Width == 0 || this.RightPageLayoutArea.Width == 0)
            {
                return;
            }

            bool firstOne = true;
            bool currentIsLeftPage = false;

            foreach (var page in this.Pages)
            {
                if (page.MemberOfVariablePages)
                {
                    if (firstOne)
                    {
                        currentIsLeftPage = this.FirstVariablePageIsLeftPage;
                    }

                    firstOne = false;
                    var layoutArea = currentIsLeftPage ? this.LeftPageLayoutArea : this.RightPageLayoutArea;
                    page.UpdateLayoutArea(layoutArea);
                    currentIsLeftPage = !currentIsLeftPage;
                }
            }
        }

        /// <summary>
        /// Pairs each snapshot image with a current image that has content and an equal image
        /// reference. A matched current image leaves the candidate list, so two old copies of one
        /// reference and one current copy report one removal. Unmatched backgrounds and cliparts
        /// raise ItemRemoved with the flag true, images with it false, and other sources are
        /// ignored. The snapshot is then renewed. Nothing happens while an init is open.
        /// </summary>
        public void VerifyChanges()
        {
            if (this.beginInitCount == 0)
            {
                var removedBackgrounds = new List<FlexyDataObject>();
                var removedClipArts = new List<FlexyDataObject>();
                var removedImages = new List<FlexyDataObject>();

                var images = this.GetAllItems().OfType<FlexyImage>().ToList();

                // With an empty snapshot nothing is reported, but the snapshot is still renewed
                // below.
                if (this.allItems.Count > 0)
                {
                    foreach (var oldImage in this.allItems.OfType<FlexyImage>().ToList())
                    {
                        bool found = false;
                        foreach (var newImage in images.ToList())
                        {
                            if (newImage.HasContent())
                            {
                                if (oldImage.GetFlexyImageRef().Equals(newImage.GetFlexyImageRef()))
                                {
                                    found = true;
                                    images.Remove(newImage);
                                    break;
                                }
                            }
                        }

                        if (!found)
                        {
                            switch (oldImage.ImageSource)
                            {
                                case FlexyImageSource.Image:
                                    removedImages.Add(oldImage.GetFlexyDataObject());
                                    break;
                                case FlexyImageSource.Background:
                                case FlexyImageSource.DalvoVikFlexyBackground:
                                    removedBackgrounds.Add(oldImage.GetFlexyDataObject());
                                    break;
                                case FlexyImageSource.Clipart:
                                    removedClipArts.Add(oldImage.GetFlexyDataObject());
                                    break;
                                default:
                                    break;
                            }
                        }
                    }
                }

                // Events fire after all comparisons are done, in the order backgrounds, cliparts,
                // images.
                removedBackgrounds.ForEach(x => this.OnItemRemoved(true, "fBackground", x));
                removedClipArts.ForEach(x => this.OnItemRemoved(true, "fClipart", x));
                removedImages.ForEach(x => this.OnItemRemoved(false, "fImage", x));

                this.ResetChanges();
            }
        }

        protected void OnPagesChanged()
        {
            DelegateUtils.Invoke(this.PagesChanged, new object[] { this, EventArgs.Empty });
        }

        /// <summary>
        /// Inserts count copies of the last variable page's XML directly after it, each cleared of
        /// its items, so new pages keep that page's settings. With no variable page nothing is
        /// added, and the MinNoOfPages loop relies on that to stop.
        /// </summary>
        private void AppendVariablePages(int count)
        {
            var variablePages = this.Pages.Where(x => x.MemberOfVariablePages).ToList();
            var last = variablePages.LastOrDefault();
            if (last != null)
            {
                for (int i = 0; i < count; i++)
                {
                    var node = last.GetNode();
                    var newPage = new FlexyPage(this, null);
                    newPage.LoadFromNode(node);
                    newPage.Clear(removeItems: true);
                    var index = this.Pages.IndexOf(last);
                    this.Pages.Insert(index + 1, newPage);
                }
            }
        }

        /// <summary>
        /// Parity is fixed first, then trailing empty pairs are purged, then pages are added two at
        /// a time up to MinNoOfPages. Removing and adding in pairs keeps the parity set in the
        /// first step. Layout areas and default providers are applied last, once the list is final.
        /// </summary>
        private void EnsurePages()
        {
            var pageCount = this.Pages.Count;

            var variablePages = this.GetVariablePages();

            // For a remainder of 0 or 1, one added page fixes the parity: 5 variable pages with
            // remainder 0 become 6.
            if (variablePages.Count % 2 != this.VariablePagesRemainder)
            {
                this.AppendVariablePages(1);
            }

            this.PurgeVariablePages();

            // MinNoOfPages counts all pages, not only variable ones. For example, 3 pages with a
            // minimum of 6 gain 2 and then 2 more, ending at 7.
            if (this.Pages.Count < this.MinNoOfPages)
            {
                while (this.Pages.Count < this.MinNoOfPages)
                {
                    var countBefore = this.Pages.Count;
                    this.AppendVariablePages(2);
                    // Stops when no page could be added, which happens when there is no variable
                    // page to copy.
                    if (this.Pages.Count == countBefore)
                    {
                        break;
                    }
                }
            }

            this.UpdateLayoutArea();

            // Pages that already have a provider keep it. Only pages without one get
            // DefaultLayoutProvider.
            foreach (var page in this.Pages)
            {
                page.LayoutProvider = page.LayoutProvider ?? this.DefaultLayoutProvider;
            }

            // PagesChanged fires only when the net page count differs from the count on entry.
            // Content moves alone do not raise it.
            if (pageCount != this.Pages.Count)
            {
                this.OnPagesChanged();
            }
        }

        /// <summary>
        /// Collects each page's background followed by its items, then drops null entries such as a
        /// missing background.
        /// </summary>
        private List<FlexyPageItem> GetAllItems()
        {
            List<FlexyPageItem> result = new List<FlexyPageItem>();

            foreach (var page in this.Pages)
            {
                result.Add(page.Background);
                result.AddRange(page.Items);
            }

            return result.Where(x => x != null).ToList();
        }

        private List<FlexyPage> GetVariablePages()
        {
            return this.Pages.Where(x => x.MemberOfVariablePages).ToList();
        }

        /// <summary>
        /// Removes the last two variable pages while both have no items, and repeats. For example,
        /// 8 variable pages with the last 4 empty become 4. Only the Items count is checked, not
        /// the background.
        /// </summary>
        private void PurgeVariablePages()
        {
            bool retry = true;
            while (retry)
            {
                retry = false;

                var variablePages = this.GetVariablePages();

                if (variablePages.Count >= 2)
                {
                    // Reversing puts the final pages first, so Take(2) yields the last two
                    // variable pages.
                    variablePages.Reverse();
                    var pagesToPurge = variablePages.Take(2);
                    if (pagesToPurge.All(x => x.Items.Count == 0))
                    {
                        foreach (var page in pagesToPurge)
                        {
                            this.Pages.Remove(page);
                        }

                        retry = true;
                    }
                }
            }
        }
    }
}
