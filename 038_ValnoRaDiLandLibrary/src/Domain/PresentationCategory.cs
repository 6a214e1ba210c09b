/*
 * A persisted XPO node in a tree of presentation items: its aggregated Children collection holds
 * links to products, ID photo card graphics, themes and nested categories. Most queries and edits
 * walk that collection, either one level deep or recursively through GetAllChildrenByType, and
 * ordering relies on each child's Position, with Header breaking ties. Before publishing,
 * MergeSpecialPresentationCategoriesAndPurge folds duplicate special categories together and Purge
 * then deletes dangling links and empty categories. Thirteen page-numbered properties act as a
 * string facade over IDPhotoCardGraphic children, creating, updating or deleting them on set. The
 * ITreeViewElement members expose the same Children collection to a tree view.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Xml.Serialization;
using DevExpress.Xpo;
using ValnoRa.Base;
using static ValnoRa.Base.Lang;
using ValnoRa.Base.Utils;
using ValnoRa.DiLand.Interfaces;
using Newtonsoft.Json;

namespace ValnoRa.DiLand.Library.Domain
{
    [DomainObject("S_Config_Categories_SingularName", "Name", "Name")]
    public class PresentationCategory : PresentationItem, ITreeViewElement
    {
        public PresentationCategory(Session session)
            : base(session)
        {
        }

        /// <summary>
        /// Aggregated means XPO deletes these children together with the category. Every recursive
        /// helper below reads this collection, and Position on each item defines its order.
        /// </summary>
        [Association]
        [Aggregated]
        [Exportable]
        public XPCollection<PresentationItem> Children
        {
            get { return GetCollection<PresentationItem>("Children"); }
        }

        public bool ContainsCategories
        {
            // The search is recursive, but nested categories can only sit inside a direct child
            // category, so this is true exactly when some direct child is a category.
            get { return GetAllChildrenByType<PresentationCategory>().Count > 0; }
        }

        public bool ContainsOnlyPrintProducts
        {
            get
            {
                // Recursive check. An empty category counts as true. A product link passes only
                // when its product is a composition, and any other kind of item makes the whole
                // result false.
                foreach (PresentationItem child in Children)
                {
                    ProductPresentationLink productPresentationLink = child as ProductPresentationLink;
                    PresentationCategory category = child as PresentationCategory;
                    if (productPresentationLink != null)
                    {
                        if (!productPresentationLink.Product.IsComposition)
                        {
                            return false;
                        }
                    }
                    else if (category != null)
                    {
                        if (!category.ContainsOnlyPrintProducts)
                        {
                            return false;
                        }
                    }
                    else
                    {
                        return false;
                    }
                }
                return true;
            }
        }

        public override string Header
        {
            get
            {
                // A non-empty header from the base class wins. Otherwise the title is localized
                // from the SpecialPresentationCategory value.
                string defaultHeader = base.Header;
                if (!string.IsNullOrEmpty(defaultHeader))
                {
                    return defaultHeader;
                }
                return GetDefaultTitle(LocManager.CurrentLanguage);
            }
        }

        public string QualanexWholesaleLabCategoryId
        {
            get { return GetPropertyValue<string>("QualanexWholesaleLabCategoryId"); }
            set { SetPropertyValue<string>("QualanexWholesaleLabCategoryId", value); }
        }

        /// <summary>
        /// The thirteen IDPhotoCardGraphic properties are not persisted columns. Each one reads or
        /// writes the IDPhotoCardGraphic child whose Page matches its number, found anywhere in
        /// this subtree. Reading can delete duplicates, and writing can add or delete a child.
        /// </summary>
        [DomainField("1", DomainFieldType.IDPhotoCardGraphic)]
        [NonPersistent]
        public string IDPhotoCardGraphic1
        {
            get { return GetIDPhotoCardGraphicByPage(1); }
            set { SetIDPhotoCardGraphicByPage(1, value); }
        }

        [DomainField("10", DomainFieldType.IDPhotoCardGraphic)]
        [NonPersistent]
        public string IDPhotoCardGraphic10
        {
            get { return GetIDPhotoCardGraphicByPage(10); }
            set { SetIDPhotoCardGraphicByPage(10, value); }
        }

        [DomainField("11", DomainFieldType.IDPhotoCardGraphic)]
        [NonPersistent]
        public string IDPhotoCardGraphic11
        {
            get { return GetIDPhotoCardGraphicByPage(11); }
            set { SetIDPhotoCardGraphicByPage(11, value); }
        }

        [DomainField("12", DomainFieldType.IDPhotoCardGraphic)]
        [NonPersistent]
        public string IDPhotoCardGraphic12
        {
            get { return GetIDPhotoCardGraphicByPage(12); }
            set { SetIDPhotoCardGraphicByPage(12, value); }
        }

        [DomainField("13", DomainFieldType.IDPhotoCardGraphic)]
        [NonPersistent]
        public string IDPhotoCardGraphic13
        {
            get { return GetIDPhotoCardGraphicByPage(13); }
            set { SetIDPhotoCardGraphicByPage(13, value); }
        }

        [DomainField("2", DomainFieldType.IDPhotoCardGraphic)]
        [NonPersistent]
        public string IDPhotoCardGraphic2
        {
            get { return GetIDPhotoCardGraphicByPage(2); }
            set { SetIDPhotoCardGraphicByPage(2, value); }
        }

        [DomainField("3", DomainFieldType.IDPhotoCardGraphic)]
        [NonPersistent]
        public string IDPhotoCardGraphic3
        {
            get { return GetIDPhotoCardGraphicByPage(3); }
            set { SetIDPhotoCardGraphicByPage(3, value); }
        }

        [DomainField("4", DomainFieldType.IDPhotoCardGraphic)]
        [NonPersistent]
        public string IDPhotoCardGraphic4
        {
            get { return GetIDPhotoCardGraphicByPage(4); }
            set { SetIDPhotoCardGraphicByPage(4, value); }
        }

        [DomainField("5", DomainFieldType.IDPhotoCardGraphic)]
        [NonPersistent]
        public string IDPhotoCardGraphic5
        {
            get { return GetIDPhotoCardGraphicByPage(5); }
            set { SetIDPhotoCardGraphicByPage(5, value); }
        }

        [DomainField("6", DomainFieldType.IDPhotoCardGraphic)]
        [NonPersistent]
        public string IDPhotoCardGraphic6
        {
            get { return GetIDPhotoCardGraphicByPage(6); }
            set { SetIDPhotoCardGraphicByPage(6, value); }
        }

        [DomainField("7", DomainFieldType.IDPhotoCardGraphic)]
        [NonPersistent]
        public string IDPhotoCardGraphic7
        {
            get { return GetIDPhotoCardGraphicByPage(7); }
            set { SetIDPhotoCardGraphicByPage(7, value); }
        }

        [DomainField("8", DomainFieldType.IDPhotoCardGraphic)]
        [NonPersistent]
        public string IDPhotoCardGraphic8
        {
            get { return GetIDPhotoCardGraphicByPage(8); }
            set { SetIDPhotoCardGraphicByPage(8, value); }
        }

        [DomainField("9", DomainFieldType.IDPhotoCardGraphic)]
        [NonPersistent]
        public string IDPhotoCardGraphic9
        {
            get { return GetIDPhotoCardGraphicByPage(9); }
            set { SetIDPhotoCardGraphicByPage(9, value); }
        }

        [Association]
        public OutputProfile OutputProfile
        {
            get { return GetPropertyValue<OutputProfile>("OutputProfile"); }
            set { SetPropertyValue("OutputProfile", value); }
        }

        [Exportable(Comparable = true)]
        public SpecialPresentationCategory SpecialPresentationCategory
        {
            get { return GetPropertyValue<SpecialPresentationCategory>("SpecialPresentationCategory"); }
            set { SetPropertyValue("SpecialPresentationCategory", value); }
        }

        [DomainField("S_Config_PresentationCategory_ViewStepTitle", DomainFieldType.LocalizableString)]
        [NonPersistent]
        [Exportable]
        public string ViewStepTitle
        {
            // The value goes through the custom property store rather than an XPO column, and is
            // null when unset.
            get { return GetCustomPropertyValue<string>("ViewStepTitle", null); }
            set { SetCustomPropertyValue("ViewStepTitle", value); }
        }

        bool ITreeViewElement.SupportsChildren
        {
            get { return true; }
        }

        protected override bool IsNameRequired
        {
            // Only ordinary categories need a name. Special categories take their title from the
            // enum through GetDefaultTitle.
            get { return SpecialPresentationCategory == SpecialPresentationCategory.None; }
        }

        public void AddChild(PresentationItem child)
        {
            // The child is added first, so GetNextChildPosition already sees it, and its own old
            // Position takes part in the maximum. With siblings at 0, 1 and 2 and a child at 0, it
            // gets 3. A child arriving with Position 10 gets 11.
            Children.Add(child);
            child.Position = GetNextChildPosition();
        }

        public override void AfterConstruction()
        {
            base.AfterConstruction();
            // New categories start as ordinary, unnamed ones, which makes IsNameRequired true
            // until a special value is set.
            Name = string.Empty;
            SpecialPresentationCategory = SpecialPresentationCategory.None;
        }

        public void ApplyPaging(int maxItemsPerPage, bool reset = true)
        {
            // Page breaks come from the count of direct children. maxItemsPerPage must be
            // positive, because zero makes the modulo in GetBeginNewPageIndexes throw
            // DivideByZeroException.
            List<int> indexes = GetBeginNewPageIndexes(Children.Count, maxItemsPerPage);
            int index = 0;

            if (reset)
            {
                foreach (PresentationItem item in GetSortedChildren())
                {
                    item.BeginNewPage = false;
                }
            }
            // When reset is false and any child already starts a page, the existing breaks at this
            // level are kept as they are. Otherwise the breaks are spread over the children in
            // sorted order. With 7 children and 3 per page, the items at sorted indexes 3 and 6
            // start new pages.
            if (Children.All(x => !x.BeginNewPage))
            {
                foreach (PresentationItem item in GetSortedChildren())
                {
                    item.BeginNewPage = indexes.Contains(index);
                    index++;
                }
            }

            // The same arguments are applied to every descendant category, because
            // GetAllChildrenByType includes nested levels.
            foreach (PresentationCategory category in GetAllChildrenByType<PresentationCategory>())
            {
                category.ApplyPaging(maxItemsPerPage, reset);
            }
        }

        public bool ContainsProduct(Product product)
        {
            // The whole subtree is searched. Links with a null Product give null entries, so a
            // null argument matches them.
            IEnumerable<Product> products =
                GetAllChildrenByType<ProductPresentationLink>().Select(x => x.Product);

            return
                products.Contains(product);
        }

        public ICollection<T> GetAllChildrenByType<T>(bool reload = false) where T : class
        {
            // Reload refreshes only this level. The recursive calls below use the default and read
            // their cached collections.
            if (reload)
            {
                Children.Reload();
            }
            List<T> result = new List<T>();
            foreach (PresentationItem child in Children)
            {
                // A child is added in pre-order: first the child itself if it matches T, then its
                // own matches. A category can therefore appear both as a match and as the source
                // of deeper matches.
                var asT = child as T;
                if (asT != null)
                {
                    result.Add(asT);
                }

                var asCategory = child as PresentationCategory;
                if (asCategory != null)
                {
                    foreach (var categoryChild in asCategory.GetAllChildrenByType<T>())
                    {
                        result.Add(categoryChild);
                    }
                }
            }
            return result;
        }

        public List<T> GetAllChildrenProductByType<T>()
        {
            var listProductPresentationLinks = GetAllChildrenByType<ProductPresentationLink>();
            var listProducts = listProductPresentationLinks.OfType<ProductPresentationLink>();

            // OfType drops products that are not T, including null products, so the list can be
            // shorter than the number of links.
            return listProducts.Select(x => x.Product).OfType<T>().ToList();
        }

        /// <summary>
        /// Merge with the GetAllChildrenByType and add a top parent to avoid double line
        /// </summary>
        public ICollection<T> GetAllTopParentChildrenByType<T>() where T : class
        {
            // Parent is followed to the root, so the result covers the whole tree, including
            // sibling branches of this category.
            PresentationCategory top = this;
            while (top.Parent != null)
            {
                top = top.Parent;
            }

            return top.GetAllChildrenByType<T>();
        }

        public override ButtonContentContext GetButtonContentContext(string language, bool loadImages, Func<object, bool> filter)
        {
            var context = base.GetButtonContentContext(language, loadImages, filter);
            // A preview is built only when the base context has no image and images are allowed.
            // Otherwise the base context is returned unchanged.
            if (!context.HasPreviewImage)
            {
                const int maxPreviewGraphicsToUse = 3;
                if (loadImages)
                {
                    var previewPanel = new System.Windows.Controls.WrapPanel();
                    // Candidates are the non-category descendants in pre-order. The filter runs
                    // before Take, so the three chosen are the first three that pass it.
                    var previewGraphics =
                        GetAllChildrenByType<PresentationItem>().Where(x => !(x is PresentationCategory)).OfType<PresentationItem>().ToList();
                    if (filter != null)
                    {
                        previewGraphics =
                            previewGraphics.Where(x => filter(x)).ToList();
                    }
                    previewGraphics =
                        previewGraphics.Take(maxPreviewGraphicsToUse).ToList();

                    if (previewGraphics.Count > 0)
                    {
                        // The padding repeats the same item, so its preview part is requested
                        // three times.
                        if (previewGraphics.Count == 1 && maxPreviewGraphicsToUse > 1)
                        {
                            //In aceasta categorie de mapa avem doar un singur grafic. Ne facem ca avem alte 2 grafice, astfel
                            //pozele vor aparea in formatul de 3 * 1 in locul formatului 1 * 1
                            var previewGraphic = previewGraphics.First();
                            while (previewGraphics.Count < maxPreviewGraphicsToUse)
                            {
                                previewGraphics.Add(previewGraphic);
                            }
                        }

                        foreach (var presentationItem in previewGraphics)
                        {
                            // Items with no preview part are skipped. If none yields one,
                            // PreviewControl stays unset.
                            var previewGraphic = presentationItem.GetPresentationCategoryPreviewPart();
                            if (previewGraphic != null)
                            {
                                var border = new System.Windows.Controls.Border()
                                {
                                    Child = previewGraphic,
                                    Margin = new Thickness(20)
                                };
                                previewPanel.Children.Add(border);
                            }
                        }
                        if (previewPanel.Children.Count > 0)
                        {
                            context.PreviewControl = previewPanel;
                        }
                    }
                }
            }
            return context;
        }

        /// <summary>
        /// Works like GetAllChildrenByType, but it doesn't iterate through the category and subcategories 
        /// </summary>
        public ICollection<T> GetChildrenByType<T>(bool reload = false) where T : class
        {
            // Reloading lets callers see rows added by other sessions before the direct children
            // are read.
            if (reload)
            {
                Children.Reload();
            }
            List<T> result = new List<T>();
            foreach (PresentationItem child in Children)
            {
                var asT = child as T;
                if (asT != null)
                {
                    result.Add(asT);
                }
            }
            return result;
        }

        public override string GetBramerenLabFields()
        {
            // This list is the same as GetFields without the trailing ObjectTag entry.
            return
                "Name,ViewStepTitle,Description,Visible+MinDate+MaxDate+OrderableObjectVisibility,BackgroundColor+CustomUniformColor+BoxTextColor,TextFont,Icon+Image,AccessPassword+SupportedLanguages+UnsupportedLanguages,ExtendedInformationUrl,UrlUniqueId,LinkName+OrderSummaryName";
        }

        public override string GetFields()
        {
            // Entries are separated by commas and grouped with '+'. GetPrintToolFields returns the
            // identical string.
            return
                "Name,ViewStepTitle,Description,Visible+MinDate+MaxDate+OrderableObjectVisibility,BackgroundColor+CustomUniformColor+BoxTextColor,TextFont,Icon+Image,AccessPassword+SupportedLanguages+UnsupportedLanguages,ExtendedInformationUrl,UrlUniqueId,LinkName+OrderSummaryName,ObjectTag";
        }

        public int GetNextChildPosition()
        {
            // Gaps are never filled. Positions 0, 4 and 2 give 5, and an empty category gives 0.
            if (Children.Count > 0)
            {
                return Children.Max(x => x.Position) + 1;
            }
            return 0;
        }

        public PresentationCategory GetOrCreateChildCategoryByName(string name)
        {
            // The name is compared without regard to case across all descendants, not only direct
            // children. A new category is always attached directly to this one.
            PresentationCategory presentationCategory = GetAllChildrenByType<PresentationCategory>().FirstOrDefault(x => x.Name.Equals(name, StringComparison.OrdinalIgnoreCase));
            if (presentationCategory == null)
            {
                presentationCategory = new PresentationCategory(Session);
                presentationCategory.Name = name;
                AddChild(presentationCategory);
            }
            return presentationCategory;
        }

        public PresentationCategory GetOrCreateChildrenSpecialPresentationCategory(SpecialPresentationCategory specialPresentationCategory)
        {
            // The search covers the whole subtree. Passing None matches the first ordinary
            // category found, because ordinary categories default to None.
            PresentationCategory presentationCategory = GetAllChildrenByType<PresentationCategory>().FirstOrDefault(x => x.SpecialPresentationCategory == specialPresentationCategory);
            if (presentationCategory == null)
            {
                presentationCategory = new PresentationCategory(Session);
                presentationCategory.SpecialPresentationCategory = specialPresentationCategory;
                AddChild(presentationCategory);
            }
            return presentationCategory;
        }

        public PresentationCategory GetOrCreateIDPhotoCardGraphicsCategory()
        {
            var themes = GetAllChildrenByType<QuickBookTheme>();
            // The theme name is matched with a case-sensitive, ordinal comparison anywhere in the
            // subtree.
            QuickBookTheme theme = themes.FirstOrDefault(x => string.Equals(x.Name, "Default"));
            if (theme == null)
            {
                theme = new QuickBookTheme(this.Session);
                theme.Name = "Default";
                // The theme is added straight to Children rather than through AddChild, so its
                // Position is left as it was.
                this.Children.Add(theme);
            }
            if (theme.IDPhotoCardGraphicPresentationCategory == null)
            {
                // The created category is not added to Children. It is reachable only through the
                // theme's property.
                theme.IDPhotoCardGraphicPresentationCategory = new PresentationCategory(Session);
            }
            return theme.IDPhotoCardGraphicPresentationCategory;
        }

        public override string GetPrintToolFields()
        {
            return
                "Name,ViewStepTitle,Description,Visible+MinDate+MaxDate+OrderableObjectVisibility,BackgroundColor+CustomUniformColor+BoxTextColor,TextFont,Icon+Image,AccessPassword+SupportedLanguages+UnsupportedLanguages,ExtendedInformationUrl,UrlUniqueId,LinkName+OrderSummaryName,ObjectTag";
        }

        public ICollection<PresentationItem> GetSortedChildren()
        {
            // The copy keeps the persisted collection's order untouched. Items are ordered by
            // Position, and equal positions by Header.
            var items = Children.ToList();
            items.Sort(CompareByPositionAndHeader);
            return items;
        }

        public bool IsValidPresentationCategory()
        {
            // Any direct child counts, even an empty subcategory.
            return ComputedVisible && Children.Count > 0;
        }

        void ITreeViewElement.AddChild(ITreeViewElement child)
        {
            // A child that is not a PresentationItem throws InvalidCastException. Unlike the
            // public AddChild, no Position is assigned here.
            var asPresentationItem = (PresentationItem)child;
            asPresentationItem.IsManuallyCreated = true;
            Children.Add(asPresentationItem);
        }

        ICollection<ITreeViewElement> ITreeViewElement.GetChildren()
        {
            // Cast requires every child to implement ITreeViewElement, or enumeration throws.
            return Children.Cast<ITreeViewElement>().ToList();
        }

        void ITreeViewElement.ReloadChildren()
        {
            Children.Reload();
        }

        void ITreeViewElement.RemoveChild(ITreeViewElement child)
        {
            // Only direct children are removed. The object is deleted only if DeleteObjectOnRemove
            // has been set on the collection, as RemoveCategoriesWithoutChildren does.
            Children.Remove((PresentationItem)child);
        }

        /// <summary>
        /// Meant to be used right before publishing
        /// </summary>
        public void MergeSpecialPresentationCategoriesAndPurge()
        {
            // Only direct child categories are merged, and nested duplicates are left alone.
            var categories = Children.FilterByType<PresentationCategory>();
            foreach (PresentationCategory category in categories)
            {
                if (category.SpecialPresentationCategory != SpecialPresentationCategory.None)
                {
                    foreach (PresentationItem child in category.GetSortedChildren())
                    {
                        // main is the first direct child category with the same special value.
                        // That first category keeps its items, and later duplicates move theirs
                        // into it. For example, with two Prints categories A and B, B's items move
                        // to A in sorted order, each placed after A's current maximum Position.
                        var main = categories.FirstOrDefault(x => x.SpecialPresentationCategory == category.SpecialPresentationCategory);
                        if (main != null && main != category)
                        {
                            category.Children.Remove(child);
                            main.AddChild(child);
                        }
                    }
                }
            }

            // Purge runs after the merge so that the now-empty duplicate categories are deleted.
            Purge();
        }

        public void Purge()
        {
            // ToList takes a snapshot first, so deleting during the loop does not change the
            // sequence being walked.
            foreach (var child in GetAllChildrenByType<ProductPresentationLink>().ToList())
            {
                //Exista cativa cazuri cand un Product ramine blocat intr-un PresentationCategory.Folder. Atunci cand userul
                //selecteaza acest produs (Ex: in TeztLabView) va aparea excepita ArgumentException: IsInIObjectLayer:obj или layer=NULL.
                //Astfel vom sterge din DB produs care nu exita, ca sa nu fie afisate in Treeview.
                if (child.Product == null)
                {
                    child.Delete();
                }
            }
            // Only categories with no direct children are deleted. A category whose children are
            // all empty categories is judged by its own count at that moment.
            foreach (var categoryChild in GetAllChildrenByType<PresentationCategory>().ToList())
            {
                if (categoryChild.Children.Count == 0)
                {
                    categoryChild.Delete();
                }
            }
        }

        public void RemoveCategoriesWithoutChildren()
        {
            // In XPO, this flag makes Remove also delete the object. The flag stays set on the
            // collection after this method returns.
            Children.DeleteObjectOnRemove = true;
            foreach (var category in Children.FilterByType<PresentationCategory>())
            {
                // All returns true on an empty sequence. A direct child category whose subtree
                // holds nothing but categories, including one with no children at all, is
                // therefore removed in this first pass.
                if (category.GetAllChildrenByType<PresentationItem>().All(x => x is PresentationCategory))
                {
                    Children.Remove(category);
                }
            }
            foreach (var category in Children.FilterByType<PresentationCategory>())
            {
                if (category.Children.Count == 0)
                {
                    Children.Remove(category);
                }
            }
        }

        public void SortByHeader()
        {
            var children = Children.ToList();
            // OrderBy is stable, so children with equal headers keep their collection order. Only
            // the Position values change. The collection itself is not reordered, but
            // GetSortedChildren reflects the new order.
            var sortedChildren = children.OrderBy(x => x.Header);
            int childrenPosition = 0;
            foreach (var child in sortedChildren)
            {
                child.Position = childrenPosition++;
            }
        }

        protected override string GetDefaultIconName()
        {
            // Many values map to their enum name plus ".png", and the rest to fixed file names.
            // None, and any value not listed, gives null.
            switch (SpecialPresentationCategory)
            {
                case SpecialPresentationCategory.Calendars:
                case SpecialPresentationCategory.WallCalendars:
                case SpecialPresentationCategory.DesktopCalendars:
                case SpecialPresentationCategory.GreetingCards:
                case SpecialPresentationCategory.SingleSideCards:
                case SpecialPresentationCategory.DoubleSidedCards:
                case SpecialPresentationCategory.FoldedCards:
                case SpecialPresentationCategory.Collages:
                case SpecialPresentationCategory.Posters:
                case SpecialPresentationCategory.DoubleSidedPrints:
                case SpecialPresentationCategory.SLWholesaleLab:
                case SpecialPresentationCategory.IDPhotoCards:
                case SpecialPresentationCategory.IDPhotoCardsGraphics:
                case SpecialPresentationCategory.GiftBoxes:
                case SpecialPresentationCategory.PhotoGrids:
                case SpecialPresentationCategory.RetroPrints:
                    return SpecialPresentationCategory.ToString() + ".png";
                case SpecialPresentationCategory.LocalPrinter:
                    return "LocalPrint.png";
                case SpecialPresentationCategory.Prints:
                case SpecialPresentationCategory.IDPhotoCardsPrints:
                    return "Print.png";
                case SpecialPresentationCategory.PassportPhotos:
                    return "PassportPhotos.png";
                case SpecialPresentationCategory.BioPassportPhotos:
                    return "PassportPhotos-Bio.png";
                case SpecialPresentationCategory.Gadgets:
                    return "Gadget.png";
                case SpecialPresentationCategory.MultiPhotos:
                    return "MultiPhoto.png";
                case SpecialPresentationCategory.PrintWithBorders:
                    return "PrintWithBorders.png";
                case SpecialPresentationCategory.WidePhotos:
                    return "WidePhoto.png";
                case SpecialPresentationCategory.LargePrints:
                    return "LargePrint.png";
                case SpecialPresentationCategory.IDPhotoCardsFrames:
                    return "IDPhotoCardsFrames.png";
                case SpecialPresentationCategory.Frames:
                    return "Frame.png";
                case SpecialPresentationCategory.PhotoAlbums:
                    return "PhotoAlbum.png";
                case SpecialPresentationCategory.Canvases:
                    return "Canvas.png";
                case SpecialPresentationCategory.PhotoBooks:
                    return "PhotoCollection.png";
                case SpecialPresentationCategory.PackagePrints:
                    return "PackagePrint.png";
                case SpecialPresentationCategory.PanoramicCollages:
                    return "PanoCollages.png";
            }
            return null;
        }

        protected override string GetDefaultTitle(string language)
        {
            // The language argument is not passed on. The lookup key is the enum's string value.
            string name = this.SpecialPresentationCategory.GetStringValue();
            return LocManager.GetString(name);
        }

        private int CompareByPositionAndHeader(object a, object b)
        {
            var x = (PresentationItem)a;
            var y = (PresentationItem)b;
            if (x.Position == y.Position)
            {
                // Equal positions fall back to a case-insensitive comparison of headers in the
                // current culture.
                return String.Compare(x.Header, y.Header, StringComparison.CurrentCultureIgnoreCase);
            }
            // The sign of the difference gives the order. Positions 2 and 5 give -3, so 2 sorts
            // first.
            return x.Position - y.Position;
        }

        private List<int> GetBeginNewPageIndexes(int children, int maxItemsPerPage)
        {
            var result = new List<int>();
            // Index 0 is never included, so the first page never gets a break. With 7 children and
            // 3 per page, the loop yields 3 and 6.
            for (int i = 1; i < children; i++)
            {
                if (i % maxItemsPerPage == 0)
                {
                    result.Add(i);
                }
            }
            return result;
        }

        private string GetIDPhotoCardGraphicByPage(int pageNumber)
        {
            // null stands for "no graphic on this page". Reading never creates a child, though it
            // can delete duplicates.
            IDPhotoCardGraphic idPhotoCardGraphic = GetIDPhotoCardGraphicByPage(pageNumber, false);
            if (idPhotoCardGraphic != null)
            {
                return idPhotoCardGraphic.Graphic;
            }
            return null;
        }

        private IDPhotoCardGraphic GetIDPhotoCardGraphicByPage(int pageNumber, bool create)
        {
            // Matches are collected from the whole subtree. Every match after the first is
            // deleted, so each page keeps exactly one graphic, even when called from a getter.
            var graphics = this.GetAllChildrenByType<IDPhotoCardGraphic>().Where(x => x.Page == pageNumber).ToList();
            if (graphics.Count > 1)
            {
                graphics.Skip(1).ToList().ForEach(x => x.Delete());
            }
            IDPhotoCardGraphic result = graphics.FirstOrDefault();
            if (result == null)
            {
                if (create)
                {
                    result = new IDPhotoCardGraphic(this.Session);
                    result.Page = pageNumber;
                    // AddChild places the new graphic after the current last position.
                    AddChild(result);
                }
            }
            return result;
        }

        private void SetIDPhotoCardGraphicByPage(int pageNumber, string graphic)
        {
            // An empty value, as judged by StringUtils.IsNullOrEmpty, clears the page by deleting
            // its graphic. If there is none, nothing happens.
            if (StringUtils.IsNullOrEmpty(graphic))
            {
                var graphicObj = GetIDPhotoCardGraphicByPage(pageNumber, false);
                if (graphicObj != null)
                {
                    graphicObj.Delete();
                }
            }
            else
            {
                var graphicObj = GetIDPhotoCardGraphicByPage(pageNumber, true);
                // Name and Graphic both receive the same string.
                graphicObj.Name = graphic;
                graphicObj.Graphic = graphic;
            }
        }
    }
}
