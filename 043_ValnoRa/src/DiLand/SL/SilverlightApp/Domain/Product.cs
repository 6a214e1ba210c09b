/*
 * Models a printable product: its pixel size, margins, quantity rules and output media size, and
 * from them the template pages a composition is built on. GetTemplatePages makes one page per
 * maximum page count, takes each layout area from GetLayoutArea, and shares one layouts provider
 * per distinct area, each loaded from an embedded XML resource. Subclasses change behaviour
 * through the virtual hooks GetRangeOfPages, GetLayoutArea, SetTemplatePage and
 * ApplyDefaultItemsOnComposition. SaveParams and RestoreParams round-trip the editable settings
 * through a Properties bag, and GetParams is the public way into SaveParams. Name is rebuilt on
 * every read from the internal name, localised and optionally converted to inches.
 */
using ValnoRa.Base;
using ValnoRa.Base.IO;
using static ValnoRa.Base.Lang;
using ValnoRa.Base.Utils;
using ValnoRa.ZenmeNix.Flexy;
using ValnoRa.DiLand.SL.SilverlightApp.Domain.Products;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Xml.Linq;

namespace ValnoRa.DiLand.SL.SilverlightApp.Domain
{    
	public class Product
    {
        #region Costructors

		/// <summary>
		/// The output size starts equal to the product size, and quantity starts at 1 with a step
		/// of 1; subclasses such as greeting cards raise both after this runs.
		/// </summary>
		public Product(ProductCategory c, string id, string name, int width, int height, string mediaSize)
		{
			Parent = c;
			Id = id;
			this.internalName = name;
			Width = width;
			Height = height;
            OutputWidth = width;
            OutputHeight = height;
			MinimumQuantity = 1;
			QuantityIncrementationStep = 1;
			FlexyImageStretchMode = FlexyImageStretchMode.UniformToFill;
            Visible = true;
            Available = true;
            ProductPaperType = ProductPaperType.Manual;
            OutputMediaSize = mediaSize;
		}



        #endregion

        #region Properties

        public ProductCategory Parent { get; private set; }
        public bool Available { get; set; }

        [DomainField("S_Config_Products_FlexyImageStretchMode", DomainFieldType.FlexyImageStretchMode)]
        public FlexyImageStretchMode FlexyImageStretchMode { get; set; }
        public int Height { get; set; }
        public string Id { get; private set; }
        public virtual bool IsComposition { get { return false; } }
        /// <summary>
        /// True when the media size ends in "D", for example "8x6D"; DefaultChannelName and
        /// greeting-card quantities depend on this suffix.
        /// </summary>
        public bool IsDuplex { get { return OutputMediaSize.EndsWith("D"); } }
        public virtual bool IsDynamicCalendar { get { return false; } }
        [DomainField("S_Config_Products_MarginBottomInMm", DomainFieldType.Integer)]
        public int MarginBottomInMm { get; set; }
        [DomainField("S_Config_Products_MarginLeftInMm", DomainFieldType.Integer)]
        public int MarginLeftInMm { get; set; }
        [DomainField("S_Config_Products_MarginRightInMm", DomainFieldType.Integer)]
        public int MarginRightInMm { get; set; }
        [DomainField("S_Config_Products_MarginTopInMm", DomainFieldType.Integer)]
        public int MarginTopInMm { get; set; }
        public int MinimumQuantity { get; set; }

        private readonly string internalName;
        public string InternalName
        {
            get { return internalName;}
        }
        /// <summary>
        /// A missing internal name becomes empty, then the fixed English words and the page
        /// placeholders are swapped for localised text, for example "10x15 Portrait" becomes
        /// "10x15" followed by the localised word for Portrait.
        /// </summary>
        public string Name
        {
            get
            {
                string name = StringUtils.OrDefault(internalName, string.Empty);

                name = name.Replace("Double Sided", LocManager.GetString("S_Texts_DoubleSided"));
                name = name.Replace("Landscape", LocManager.GetString("S_Texts_Landscape"));
                name = name.Replace("Portrait", LocManager.GetString("S_Texts_Portrait"));
                name = name.Replace("%page%", LocManager.GetString("S_Texts_SingularPage"));
                name = name.Replace("%pages%", LocManager.GetString("S_Texts_PluralPage"));

                // Conversion runs after localisation and only touches the centimetre size tokens
                // listed in RenameToInches.
                if (DiLandApp.Core.Settings.ProductNameUnitOfMeasure == ProductNameUnitOfMeasure.Inches)
                {
                    name = RenameToInches(name);
                }

                return name;
            }
        }
        public string OutputMediaSize { get; set; }

        [DomainField("S_Config_Products_ProductPaperType", DomainFieldType.ProductPaperType)]
        public ProductPaperType ProductPaperType { get; set; }
        public int QuantityIncrementationStep { get; set; }
        [DomainField("S_Config_OrderableObjects_Visible", DomainFieldType.Boolean)]
        public bool Visible { get; set; }
        public int Width { get; set; }

        public int OutputHeight { get; set; }
        public int OutputWidth { get; set; }
        public string Icon { get; set; }

        #endregion

        #region Methods

        public override string ToString() { return string.Format("{0} {1}x{2} Available={3} Visible={4}", Name, Width, Height, Available, Visible); }
        public virtual bool CanChangeCropOrientation() { return true; }
        public virtual bool CanChangeFitOrFill() { return true; }
        /// <summary>
        /// The composition is built from freshly generated template pages, and only then can
        /// subclasses add default items through the hook, so those items see the finished pages.
        /// </summary>
        public virtual FlexyComposition CreateFlexyComposition( CompositionOrderItem orderItem, List<PhotoItem> photos )
        {
            FlexyComposition composition = FlexyCompositionCreator.Get(this, orderItem, photos, GetTemplatePages());
            ApplyDefaultItemsOnComposition(orderItem, composition);
            return composition;
        }
        public virtual Size GetCropSize() { return Size.Empty; }

        public virtual string DiLandType { get { return GetType().ToString(); } }

        public virtual string GetFields() { return "Visible,ProductPaperType"; }

        /// <summary>
        /// Keeps the internal name up to its first space and appends " Duplex" for duplex media;
        /// for example "10x15 Portrait" with media "10x15D" gives "10x15 Duplex", and a name with
        /// no space is kept whole.
        /// </summary>
        public virtual string DefaultChannelName
        {
            get
            {
                string outputCode = internalName;
                int spaceIndex = outputCode.IndexOf(' ');
                if (spaceIndex >= 0) outputCode = outputCode.Remove(spaceIndex);
                if (IsDuplex) outputCode += " Duplex";

                return outputCode;
            }
        }
        public FlexyLayoutsProvider GetFlexyLayoutsProvider() { 	return GetFlexyLayoutsProvider(Width, Height); 	}
        /// <summary>
        /// Parses the embedded layouts XML on every call and gathers every Layout element at any
        /// depth; the nodes are loaded into memory before the stream is disposed, so the provider
        /// does not need the stream afterwards.
        /// </summary>
        public FlexyLayoutsProvider GetFlexyLayoutsProvider(int w, int h)
        {
            string layoutsXmlPath = "/ValnoRa.DiLand.SL.SilverlightApp;component/Resources/DalvoVikLayouts.xml";
            using (var stream = Application.GetResourceStream(new Uri(layoutsXmlPath, UriKind.Relative)).Stream)
            {
                var layoutNodes = XElement.Load(stream).Descendants("Layout").ToList();
                return new MyFlexyLayoutsProvider(layoutNodes, w,h);
            }
        }
        public Properties GetParams()
        {
            Properties props = new Properties();
            SaveParams(props);
            return props;
        }
        public virtual Range<int> GetRangeOfPages() { return new Range<int>(1, 1); }
        /// <summary>
        /// Each template page that is not empty adds 1 to the minimum and 9 to the maximum; for
        /// example three pages with one empty gives a range of 2 to 18.
        /// </summary>
        public virtual Range<int> GetRangeOfRequiredPhotos()
        {
            List<TemplatePage> tPages = GetTemplatePages();
            int min = 0, max = 0;
            foreach (TemplatePage page in tPages)
            {
                if (page.Images != PageImagesFillType.Empty)
                {
                    min++;
                    max += 9;
                }
            }
            return new Range<int>(min, max);
        }
        /// <summary>
        /// One spread per composition page, labelled through a format string with the 1-based page
        /// number while holding the 0-based page index.
        /// </summary>
        public virtual List<SpreadInfo> GetSpreads(CompositionOrderItem orderItem)
        {
            var list = new List<SpreadInfo>();
            for (int i = 0; i < orderItem.Composition.Pages.Count; i++)
            {
                int pageNo = i + 1;
                string label = LocManager.GetString("S_Config_Products_Spreads_OnePage");
                list.Add(new SpreadInfo(string.Format(label, pageNo), new List<int> { i }));
            }
            return list;
        }
        /// <summary>
        /// A position outside 0 to Count-1, negative included, falls back to the last template
        /// page; an empty page list makes Last throw.
        /// </summary>
        public TemplatePage GetTemplatePageByPosition(int position, int noOfPages)
        {
            List<TemplatePage> tPages = GetTemplatePages();
            if (tPages == null) return null;

            List<TemplatePage> filteredTemplatePages = new List<TemplatePage>();
            foreach (TemplatePage tPage in tPages)
            {
                if (tPage.IsVariable) filteredTemplatePages.Add(tPage);
                else filteredTemplatePages.Add(tPage);
            }
            if ((position >= 0) && (position < filteredTemplatePages.Count)) return filteredTemplatePages[position];
            return filteredTemplatePages.Last();
        }
        /// <summary>
        /// Every page gets the full product size and a background covering the whole page, while
        /// its layout area comes from GetLayoutArea, so margins only shrink where layouts are
        /// placed.
        /// </summary>
        public virtual List<TemplatePage> GetTemplatePages()
        {
            List<TemplatePage> tPages = new List<TemplatePage>();

            int w = Width;
            int h = Height;

            var pagesRange = GetRangeOfPages();
            var layoutsProviders = new Dictionary<string, FlexyLayoutsProvider>();
            for (int i = 0; i < pagesRange.Maximum; i++)
            {
                var layoutArea = GetLayoutArea(i);
                // The key is built from the area's position and size, so pages with identical
                // areas share one provider and the XML resource is parsed once per distinct area.
                string key = string.Format("{0}-{1}*{2}${3}", layoutArea.X, layoutArea.Y, layoutArea.Height, layoutArea.Width);
                FlexyLayoutsProvider layoutProvider;
                if (layoutsProviders.ContainsKey(key)) 
                    layoutProvider = layoutsProviders[key];
                else
                {
                    layoutProvider = GetFlexyLayoutsProvider(layoutArea.Width, layoutArea.Height);
                    layoutsProviders.Add(key,layoutProvider);
                }

                TemplatePage tPage = new TemplatePage {
                    Width = w, 
                    Height = h,
                    IsVariable = false,
                    DalvoVikLayoutType = DalvoVikLayoutType.FlexyBookPage,
                    LayoutArea = layoutArea,
                    BackgroundArea = new FlexyRect(0, 0, w, h),
                    LayoutsProvider = layoutProvider
                };
                tPages.Add(tPage);
                // The hook runs after the page has been added, so an override changes the same
                // object that is returned in the list.
                SetTemplatePage( tPage, i );
            }
            return tPages;
        }
        /// <summary>
        /// The base pages are always created with IsVariable false, so this can only be true when
        /// an override marks a page as variable.
        /// </summary>
        public bool IsLengthVariable()
        {
            List<TemplatePage> tPages = GetTemplatePages();
            if (tPages != null) return tPages.Any(p => p.IsVariable);
            return false;
        }
        /// <summary>
        /// Keys that are missing fall back to the constructor defaults (visible, Manual paper,
        /// UniformToFill) and to zero margins.
        /// </summary>
        public virtual void RestoreParams(Properties props)
        {
            Visible = props.GetValueOrDefault("Visible", true);
            ProductPaperType = props.GetEnumValueOrDefault("ProductPaperType", ProductPaperType.Manual);
            MarginBottomInMm = props.GetValueOrDefault("MarginBottomInMm", 0);
            MarginLeftInMm = props.GetValueOrDefault("MarginLeftInMm", 0);
            MarginRightInMm = props.GetValueOrDefault("MarginRightInMm", 0);
            MarginTopInMm = props.GetValueOrDefault("MarginTopInMm", 0);
            FlexyImageStretchMode = props.GetEnumValueOrDefault("FlexyImageStretchMode", FlexyImageStretchMode.UniformToFill);
        }
        protected virtual void ApplyDefaultItemsOnComposition(CompositionOrderItem orderItem, FlexyComposition composition ) {	}
        protected virtual FlexyRect GetLayoutArea( int page ) { return GetBaseLayoutArea(); }

        /// <summary>
        /// Margins are converted from millimetres to pixels with 300 as the second argument, then
        /// cut from the full rectangle; for example with Width 1800 and left and right margins of L
        /// and R pixels, X becomes L and Width becomes 1800 - L - R.
        /// </summary>
        protected FlexyRect GetBaseLayoutArea()
        {
            int w = Width;
            int h = Height;

            FlexyRect layoutArea = new FlexyRect(0, 0, w, h);

            int bottom = MeasureUtils.ConvertMmToPixel(MarginBottomInMm, 300);
            int left = MeasureUtils.ConvertMmToPixel(MarginLeftInMm, 300);
            int top = MeasureUtils.ConvertMmToPixel(MarginTopInMm, 300);
            int right = MeasureUtils.ConvertMmToPixel(MarginRightInMm, 300);

            layoutArea.X += left;
            layoutArea.Width -= left;
            layoutArea.Width -= right;

            layoutArea.Y += top;
            layoutArea.Height -= top;
            layoutArea.Height -= bottom;

            return layoutArea;
        }
        /// <summary>
        /// Enums are stored by name and the keys match those read in RestoreParams; an override
        /// must keep both sides in step.
        /// </summary>
        protected virtual void SaveParams(Properties props)
        {
            props["Visible"] = Visible;
            props["ProductPaperType"] = Enum.GetName(typeof(ProductPaperType), ProductPaperType);
            props["MarginBottomInMm"] = MarginBottomInMm;
            props["MarginLeftInMm"] = MarginLeftInMm;
            props["MarginRightInMm"] = MarginRightInMm;
            props["MarginTopInMm"] = MarginTopInMm;
            props["FlexyImageStretchMode"] = Enum.GetName(typeof(FlexyImageStretchMode), FlexyImageStretchMode);
        }
        protected virtual void SetTemplatePage(TemplatePage tPage, int index) {}
        
        /// <summary>
        /// Plain substring replacement in the order the pairs are added, so "10x15 Portrait"
        /// becomes "4x6 Portrait"; text matching none of the keys passes through unchanged.
        /// </summary>
        private string RenameToInches(string cm)
        {
            Dictionary<string, string> namesMap = new Dictionary<string, string>();
            namesMap.Add("9x13", "3.5x5");
            namesMap.Add("10x10", "4x4");
            namesMap.Add("10x15", "4x6");
            namesMap.Add("13x13", "5x5");
            namesMap.Add("13x18", "5x7");
            namesMap.Add("13x20", "5x8");
            namesMap.Add("15x15", "6x6");
            namesMap.Add("15x20", "6x8");
            namesMap.Add("15x23", "6x9");
            namesMap.Add("10x20", "8x4");
            namesMap.Add("20x20", "8x8");
            namesMap.Add("20x25", "8x10");
            namesMap.Add("20x30", "8x12");

            foreach (var kvp in namesMap)
            {
                cm = cm.Replace(kvp.Key, kvp.Value);
            }
            return cm;
        }

        /// <summary>
        /// When a dependency function is set, the count is the number of out pages it yields;
        /// otherwise it is simply the composition's page count.
        /// </summary>
        public int GetOutPagesCount(FlexyComposition c)
        {
            if (OutPagesDependencyFunc == null) return c.Pages.Count;
            return OutPagesDependencyFunc(c, this).Count();
        }

        public Func<FlexyComposition, Product, IEnumerable<OutPage>> OutPagesDependencyFunc { get; set; }

        #endregion
    }
}
