/*
 * Holds a multi-page composition: an ordered list of pages plus composition-wide defaults and left
 * and right layout areas, loaded from and saved to XML. Pages flagged as variable can be inserted,
 * removed, appended and purged. Edits are wrapped in BeginInit/EndInit, and only the outermost
 * EndInit runs EnsurePages. EnsurePages restores page parity and the minimum page count, reassigns
 * the layout areas and raises PagesChanged when the count moved. ResetChanges takes a snapshot of
 * all page items, and VerifyChanges compares it with the current images to raise ItemRemoved for
 * those that disappeared.
 */
using System;
using System.Collections.Generic;
using ValnoRa.Base;
using ValnoRa.Base.Utils;
using System.Linq;
using System.Xml.Linq;
using System.Windows;
using ValnoRa.Base.Imaging;
using System.Windows.Media;
using ValnoRa.ZenmeNix.Flexy.Controls;

namespace ValnoRa.ZenmeNix.Flexy {
    public class FlexyComposition {

        /// <summary>
        /// Nesting depth of BeginInit calls. EnsurePages, ResetChanges and VerifyChanges act only
        /// when it is back at zero.
        /// </summary>
        private int beginInitCount = 0;
        /// <summary>
        /// Snapshot of every page background and item, taken by ResetChanges. VerifyChanges uses it
        /// as the baseline for detecting removed images.
        /// </summary>
        private List<FlexyPageItem> allItems = new List<FlexyPageItem>();

    	/// <summary>
    	/// Raised by VerifyChanges, through OnItemRemoved, once for each background, clipart or
    	/// photo image found missing since the last snapshot.
    	/// </summary>
    	public event EventHandler<FlexyCutItemEventArgs> ItemRemoved;


	    public event EventHandler PagesChanged;

    	
        public FlexyComposition() {
            Pages = new List<FlexyPage>();
            MinNoOfPages = 1;
            MaxNoOfPages = Int32.MaxValue;
            Behaviour = new FlexyCompositionBehaviour();
            
            
        }

        /// <summary>
        /// Each attribute falls back to the shown default when absent, and each P child becomes a
        /// page in document order. ResetChanges then runs with beginInitCount at zero, so the
        /// loaded items become the baseline for VerifyChanges. EnsurePages is not called here, so
        /// the stored page count is kept as loaded.
        /// </summary>
        public FlexyComposition(XElement node) : this() {

            DefaultFontFamily = FontHelper.GetFontFamily(node.GetAttributeValueOrDefault<string>("DefaultFontFamily", "Swis721 Lt BT")); 
            DefaultTextForeground = node.GetAttributeBrushOrDefault("DefaultTextForeground", Brushes.White);
            DefaultImageBorderBrush = node.GetAttributeBrushOrDefault("DefaultImageBorderBrush", Brushes.Transparent);
            DefaultImageBorderThickness = node.GetAttributeThicknessOrDefault("DefaultImageBorderThickness", new Thickness(0));
            DefaultShadowDepth = node.GetAttributeValueOrDefault<int>("DefaultShadowDepth", 1);
            MinNoOfPages = node.GetAttributeValueOrDefault<int>("MinNoOfPages", 1);
            MaxNoOfPages = node.GetAttributeValueOrDefault<int>("MaxNoOfPages", int.MaxValue);
            LeftPageLayoutArea = new FlexyRect(node.GetAttributeValueOrDefault<string>("LeftPageLayoutArea", new FlexyRect().ToString()));
            RightPageLayoutArea = new FlexyRect(node.GetAttributeValueOrDefault<string>("RightPageLayoutArea", new FlexyRect().ToString()));
            FirstVariablePageIsLeftPage = node.GetAttributeValueOrDefault<bool>("FirstVariablePageIsLeftPage", true);
            VariablePagesRemainder = node.GetAttributeValueOrDefault<int>("VariablePagesRemainder", 0);
            DefaultUniformToFill = node.GetAttributeValueOrDefault<bool>("DefaultUniformToFill", true);

            foreach (XElement item in node.Elements("P")) {
                FlexyPage page = new FlexyPage(this, item);
                Pages.Add(page);
            }

            ResetChanges();

        }

        public FlexyCompositionBehaviour Behaviour { get; private set; }

        public FontFamily DefaultFontFamily { get; set; }

        public Brush DefaultImageBorderBrush { get; set; }

        public Thickness DefaultImageBorderThickness { get; set; }

        public FlexyLayoutsProvider DefaultLayoutProvider { get; set; }

        public int DefaultShadowDepth { get; set; }

        public Brush DefaultTextForeground { get; set; }

        public bool DefaultUniformToFill { get; set; }

        public bool FirstVariablePageIsLeftPage { get; set; }

        public FlexyImageAsyncPreparer FlexyImageAsyncPreparer { get; set; }

        public FlexyImageProvider ImageProvider { get; set; }

        public FlexyFontProvider FontProvider { get; set; }


        public FlexyRect LeftPageLayoutArea { get; set; }

        public Rect BarcodeAreaRect { get; set; }

        public Rect BindingAreaRect { get; set; }

        public FlexyRect CoverPageLayoutArea { get; set; }

        public bool IsPageNumberingEnabled { get; set; }

        public string MultiPartPhotoStandImagesSizes { get; set; }

        public double SafeSize { get; set; }

        public bool SupportsShuffle { get; set; } = true;
        
        public int MaxNoOfPages {get;set;}

        public int MinNoOfPages { get; set; }

        public List<FlexyPage> Pages { get; private set; }
        
        public FlexyRect RightPageLayoutArea { get; set; }

        public int VariablePagesRemainder { get; set; }
        
        
        /// <summary>
        /// Readies the composition to take other photos in its image slots: each slot's photo placement
        /// (offsets, zoom) goes back to its default, as when a shuffle puts another photo in it.
        /// </summary>
        public void PrepareForModelUsage() {
            foreach (var image in Pages.SelectMany(x => x.Items).OfType<FlexyImage>().Where(x => x.ImageSource == FlexyImageSource.Image || x.ImageSource == FlexyImageSource.FilePath)) {
                image.XOffsetInPerc = int.MinValue;
                image.YOffsetInPerc = int.MinValue;
                image.Scale = 1.0;
            }
        }

        /// <summary>
        /// Calls nest: two BeginInit calls need two EndInit calls before EnsurePages runs, so
        /// callers must keep them paired.
        /// </summary>
        public void BeginInit() {
            beginInitCount++;
        }

        public void EndInit() {
            beginInitCount--;
            if (beginInitCount == 0) {
                EnsurePages();
            }
        }

        public List<FlexyPage> GetEmptyVariablePages() {
            List<FlexyPage> pages = Pages.Where(x => x.MemberOfVariablePages).ToList();
            return pages.Where(x => !x.HasContent()).ToList();
        }

        /// <summary>
        /// Writes the same attributes the XElement constructor reads, plus one child per page in
        /// order. The font family is stored by its first family name and is omitted when null.
        /// </summary>
        public XElement GetNode() {
            XElement node = new XElement("C");
            if (DefaultFontFamily != null) {
                node.SetAttributeConvertedValue("DefaultFontFamily", DefaultFontFamily.FamilyNames.First().Value);
            }
            node.SetAttributeConvertedValue("DefaultTextForeground", DefaultTextForeground);
            node.SetAttributeConvertedValue("DefaultImageBorderBrush", DefaultImageBorderBrush);
            node.SetAttributeConvertedValue("DefaultImageBorderThickness", DefaultImageBorderThickness);
            node.SetAttributeConvertedValue("DefaultShadowDepth", DefaultShadowDepth);
            node.SetAttributeConvertedValue("MinNoOfPages", MinNoOfPages);
            node.SetAttributeConvertedValue("MaxNoOfPages", MaxNoOfPages);
            node.SetAttributeConvertedValue("LeftPageLayoutArea", LeftPageLayoutArea);
            node.SetAttributeConvertedValue("RightPageLayoutArea", RightPageLayoutArea);
            node.SetAttributeConvertedValue("FirstVariablePageIsLeftPage", FirstVariablePageIsLeftPage);
            node.SetAttributeConvertedValue("VariablePagesRemainder", VariablePagesRemainder);
            node.SetAttributeConvertedValue("DefaultUniformToFill", DefaultUniformToFill);


            foreach (var page in Pages) {
                node.Add(page.GetNode());
            }

            return node;

        }

        /// <summary>
        /// Opens a slot by moving page contents, not page objects. A blank page is appended, then
        /// each page from the old last one down to position takes the content of the page before
        /// it. Example: with pages A, B, C and position 1, the new fourth page loads C, the third
        /// loads B, then page 1 loads newNode, giving A, N, B, C. Looping downward copies each page
        /// before it is overwritten. A position equal to the old page count simply fills the
        /// appended page.
        /// </summary>
        public FlexyPage InsertPage(int position, XElement newNode) {
            BeginInit();
            FlexyPage newPage = new FlexyPage(this, null);
            Pages.Add(newPage);
            //Copia contenuto
            for (int i = Pages.Count - 2; i >= position; i--) {
                FlexyPage fromPage = Pages[i];
                FlexyPage nextPage = Pages[i+1];
                var x = fromPage.GetNode();
                nextPage.LoadFromNode(x);
            }
            
            Pages[position].LoadFromNode(newNode);
            // EnsurePages may add or remove pages here, so the returned page is read only after
            // it.
            EndInit();
            return Pages[position];
        }

        public void OnItemRemoved(bool onlyIfNotExsts, string format, FlexyDataObject obj) {
            DelegateUtils.Invoke(ItemRemoved, new object[] { this, new FlexyCutItemEventArgs(onlyIfNotExsts, format, obj) });

        }

        /// <summary>
        /// Shifts the contents of the following variable pages back by one and clears the last
        /// variable page. The page count changes only through EnsurePages in EndInit. If the page
        /// is not variable, nothing is shifted or cleared.
        /// </summary>
        public void RemovePage(int position) {
            BeginInit();
            try {
                FlexyPage p = Pages[position];
                List<FlexyPage> variablePages = GetVariablePages();
                // index is the page's place among the variable pages, not in Pages. Example: with
                // variable pages V0 to V3, removing V1 makes V1 take V2's content and V2 take
                // V3's, and V3 is then cleared.
                int index = variablePages.IndexOf(p);
                if (index < 0) {
                    // The finally block still runs, so the BeginInit stays balanced on this early
                    // exit too.
                    return;
                }
                for (int i = index; i < variablePages.Count-1; i++) {
                    FlexyPage fromPage = variablePages[i];
                    FlexyPage nextPage = variablePages[i + 1];
                    var x = nextPage.GetNode();
                    fromPage.LoadFromNode(x);
                }
                variablePages.Last().Clear(true);
            }
            finally {
                EndInit();
            }
            
            
        }

        public void ResetChanges() {
            if (beginInitCount == 0) {
                allItems = GetAllItems();
            }
        }

        /// <summary>
        /// Assigns the left and right areas alternately to the variable pages, starting with the
        /// left one when FirstVariablePageIsLeftPage is true. Non-variable pages are left alone and
        /// do not break the alternation. Example: three variable pages with the flag true get left,
        /// right, left.
        /// </summary>
        public void UpdateLayoutArea() {
            FlexyRect r = LeftPageLayoutArea;
            if (r.Width == 0 || RightPageLayoutArea.Width == 0)
                return;

            bool first = true;
            bool isLeftPage = false;
            foreach (FlexyPage page in Pages) {
                if (page.MemberOfVariablePages) {
                    if (first) {
                        isLeftPage = FirstVariablePageIsLeftPage;
                    }
                    first = false;
                    FlexyRect layoutArea = isLeftPage ? LeftPageLayoutArea : RightPageLayoutArea;
                    page.UpdateLayoutArea(layoutArea);

                    isLeftPage = !isLeftPage;
                }
            }
        }

        /// <summary>
        /// Matches each snapshot image against a current image that has content and an equal
        /// FlexyImageRef. A match is consumed, so duplicates need as many current copies. Example:
        /// two snapshot images with the same ref and one current copy leave one unmatched.
        /// Unmatched images are grouped by source, and sources other than Image, the two background
        /// kinds and Clipart are not reported. An empty snapshot reports nothing.
        /// </summary>
        public void VerifyChanges() {
            if (beginInitCount == 0) {
                List<FlexyDataObject> backgrounds = new List<FlexyDataObject>();
                List<FlexyDataObject> cliparts = new List<FlexyDataObject>();
                List<FlexyDataObject> photos = new List<FlexyDataObject>();
                List<FlexyImage> flexyImages = GetAllItems().OfType<FlexyImage>().ToList();

                if (allItems.Count > 0) {
                    foreach (FlexyImage i in allItems.OfType<FlexyImage>().ToList()) {
                        bool found = false;
                        // Iterates a copy so the matched image can be removed from flexyImages
                        // inside the loop.
                        foreach (FlexyImage j in flexyImages.ToList()) {
                            if (j.HasContent()) {
                                if (i.GetFlexyImageRef().Equals(j.GetFlexyImageRef())) {
                                    found = true;
                                    flexyImages.Remove(j);
                                    break;
                                }
                            }
                        }

                        if (!found) {
                            switch (i.ImageSource) {
                                case FlexyImageSource.Image:
                                    photos.Add(i.GetFlexyDataObject());
                                    break;
                                case FlexyImageSource.Background:
                                case FlexyImageSource.DalvoVikFlexyBackground:
                                    backgrounds.Add(i.GetFlexyDataObject());
                                    break;
                                case FlexyImageSource.Clipart:
                                    cliparts.Add(i.GetFlexyDataObject());
                                    break;
                            }
                        }
                    }
                }

                // Backgrounds and cliparts are raised with the flag true and photos with false, in
                // that group order.
                backgrounds.ForEach(x => OnItemRemoved(true, "fBackground", x));
                cliparts.ForEach(x => OnItemRemoved(true, "fClipart", x));
                photos.ForEach(x => OnItemRemoved(false, "fImage", x));

                // The current items become the new baseline, so each removal is reported only
                // once.
                ResetChanges();
            }
        }

        protected void OnPagesChanged() {
            DelegateUtils.Invoke(PagesChanged, new object[] { this, EventArgs.Empty });
        }

        /// <summary>
        /// Each new page is a copy of the last variable page's node, cleared and inserted right
        /// after that page. lastPage stays fixed, so later copies land in front of earlier ones.
        /// With no variable page, nothing is added.
        /// </summary>
        private void AppendVariablePages(int count) {
            
            List<FlexyPage> varPages = Pages.Where(x => x.MemberOfVariablePages).ToList();
            FlexyPage lastPage = varPages.LastOrDefault();
            if (lastPage != null) {
                for (int i = 0; i < count; i++) {
                    XElement node = lastPage.GetNode();
                    FlexyPage newPage = new FlexyPage(this, null);
                    newPage.LoadFromNode(node);
                    newPage.Clear(true);
                    int position = Pages.IndexOf(lastPage);
                    Pages.Insert(position+1, newPage);
                }
            }
            
        }

        /// <summary>
        /// Order matters. Parity is fixed first, empty trailing pairs are purged next, then the
        /// minimum is topped up in pairs so the parity stays the same. Layout areas are refreshed
        /// last. If there are no variable pages, AppendVariablePages adds nothing and the while
        /// loop stops, leaving Pages.Count below MinNoOfPages.
        /// </summary>
        private void EnsurePages() {

            // Holds the page count before normalisation. It is compared at the end to decide
            // whether PagesChanged fires.
            int oldMinNumberOfPages = Pages.Count;

            List<FlexyPage> pages = GetVariablePages();
            // Example: with VariablePagesRemainder 0 and 5 variable pages, 5 % 2 = 1, so one page
            // is appended.
            if (pages.Count % 2 != VariablePagesRemainder) {
                AppendVariablePages(1);
            }
            PurgeVariablePages();

            if (Pages.Count < MinNoOfPages) {
                // Adding in pairs keeps the parity just fixed, so the total can pass MinNoOfPages
                // by one. Example: a minimum of 10 with 7 pages gives 9, then 11.
                while (Pages.Count < MinNoOfPages && GetVariablePages().Count > 0) {
                    AppendVariablePages(2);
                }
            }

            UpdateLayoutArea();

            // Pages without their own provider get DefaultLayoutProvider; a provider already set
            // is kept.
            foreach(FlexyPage page in Pages) {
                // Verifica se esiste un layout di default
                page.LayoutProvider = page.LayoutProvider ?? DefaultLayoutProvider;
            }
            
            
            if (oldMinNumberOfPages != Pages.Count) {
                OnPagesChanged();                
            }

        }

        /// <summary>
        /// Collects each page's background followed by its items and drops null entries.
        /// </summary>
        private List<FlexyPageItem> GetAllItems() {
            var background = new List<FlexyPageItem>();
            foreach (FlexyPage p in this.Pages) {
                background.Add(p.Background);
                background.AddRange(p.Items);
            }
            return background.Where(x => x != null).ToList();
        }

        /// <summary>
        /// Returns a fresh list on each call, so callers may reorder it without touching Pages, as
        /// PurgeVariablePages does with Reverse.
        /// </summary>
        private List<FlexyPage> GetVariablePages() {
            List<FlexyPage> pages = Pages.Where(x => x.MemberOfVariablePages).ToList();
            return pages.ToList();
        }

        /// <summary>
        /// Removes the last two variable pages while more than two remain and both have no items.
        /// Only Items is checked, so a background alone does not keep a page. Removing in pairs
        /// keeps the parity set by EnsurePages. Example: six variable pages with the last four
        /// empty drop to four, then to two, and stop there.
        /// </summary>
        private void PurgeVariablePages() {
            bool purged = true;

            while (purged) { //ripete finchè trova un'altra coppia di pagine da eliminare
                purged = false;
                List<FlexyPage> varPages = GetVariablePages();
                if (varPages.Count > 2) {
                    //2 pagine vuote
                    varPages.Reverse();
                    var last2pages = varPages.Take(2);
                    bool isLast = last2pages.All(x => x.Items.Count == 0);
                    if (isLast) {
                        foreach (FlexyPage p in last2pages) {
                            Pages.Remove(p);
                        }
                        purged = true;
                    }
                }
            }
        }

    }

}
