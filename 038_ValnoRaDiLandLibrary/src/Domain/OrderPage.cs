/*
 * Stores one printable page of an order line as a DevExpress XPO persistent object and turns it
 * into an image file for output. The page's look is kept as XAML strings (Layout, Background,
 * Texts), which are parsed into WPF elements whenever needed. ApplyLayout, LinkWithPage and
 * DividePages rewrite that XAML, and GetElement builds the element tree for preview or rendering.
 * Compose hands back the cached composed file or calls DoCompose, which picks a renderer and then
 * passes one temporary file through a chain of image steps that each overwrite it. Most settings
 * come from the order line's product, output profile channel and output profile.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;
using System.Xml.Linq;
using DevExpress.Data.Filtering;
using DevExpress.Xpo;
using ValnoRa.Base;
using ValnoRa.Base.Imaging;
using ValnoRa.Base.IO;
using ValnoRa.Base.Logging;
using ValnoRa.Base.Utils;
using ValnoRa.Base.Configuration;
using System.Xml;
using ValnoRa.DiLand.Library.Controls;
using ValnoRa.DiLand.Library.Domain.Products;
using ValnoRa.DiLand.Library.Domain.OutputProfiles.Ixvono;
using ValnoRa.ZenmeNix.Flexy;
using Brush = System.Windows.Media.Brush;
using Brushes = System.Windows.Media.Brushes;
using Color = System.Drawing.Color;
using FontStyle = System.Windows.FontStyle;
using Image = System.Drawing.Image;
using PixelFormat = System.Drawing.Imaging.PixelFormat;
using Size = System.Windows.Size;

namespace ValnoRa.DiLand.Library.Domain
{
    /// <summary>
    /// A page belongs to an OrderLine through the association below. Nearly every member
    /// dereferences OrderLine and its channel, product or order, so the page must be attached
    /// before those members are used.
    /// </summary>
    public class OrderPage : DomainObject
    {
        /// <summary>
        /// Text that AddDemoText draws across pages of demo orders. It is a public static field,
        /// not a constant, so assigning it changes the watermark for every page composed afterwards
        /// in the process.
        /// </summary>
        public static string DemoWatermark = "Printed by DiLand Kiosk";

        public OrderPage(Session session)
            : base(session)
        {

        }

        /// <summary>
        /// Description of applied corrections, which SolveBackPrint inserts for %corr%. When it is
        /// null that placeholder is removed, because string.Replace with a null replacement deletes
        /// the match.
        /// </summary>
        [Exportable]
        [Size(-1)]
        public string AppliedCommandsAsDesc
        {
            get { return GetPropertyValue<string>("AppliedCommandsAsDesc"); }
            set { SetPropertyValue<string>("AppliedCommandsAsDesc", value); }
        }

        public bool ApplyWelsalioGloss
        {
            get { return GetPropertyValue<bool>("ApplyWelsalioGloss"); }
            set { SetPropertyValue<bool>("ApplyWelsalioGloss", value); }
        }

        /// <summary>
        /// Partner page of a two-page spread. LinkWithPage sets it on both pages at once and
        /// DividePages clears it on both. While it is set, GetElement shows each page as one half
        /// of the shared double-width layout.
        /// </summary>
        public OrderPage AssociatedPage
        {
            get { return GetPropertyValue<OrderPage>("AssociatedPage"); }
            set { SetPropertyValue<OrderPage>("AssociatedPage", value); }
        }

        /// <summary>
        /// Marks the layout as chosen automatically. ApplyLayout sets it back to true after
        /// installing a product layout, and new pages start with it on.
        /// </summary>
        public bool AutoLayout
        {
            get { return GetPropertyValue<bool>("AutoLayout"); }
            set { SetPropertyValue<bool>("AutoLayout", value); }
        }

        /// <summary>
        /// XAML of a background element, parsed by GetBackground. ApplyLayout replaces it with the
        /// layout's background only while BackgroundChanged is false; once that flag is true, a
        /// layout change leaves this value alone.
        /// </summary>
        [Size(-1)]
        [Exportable]
        public string Background
        {
            get { return GetPropertyValue<string>("Background"); }
            set { SetPropertyValue<string>("Background", value); }
        }

        [Exportable]
        public bool BackgroundChanged
        {
            get { return GetPropertyValue<bool>("BackgroundChanged"); }
            set { SetPropertyValue<bool>("BackgroundChanged", value); }
        }

        /// <summary>
        /// Target of composition: a file in the order line's cached pages directory, named by
        /// ComposedFileName. Compose treats the file's existence as a cache hit, so deleting it is
        /// what makes a page compose again. Reading this property needs OrderLine to be set.
        /// </summary>
        public FileInfoEx ComposedFile
        {
            get { return OrderLine.CachedPagesDirectory.GetChildFile(this.ComposedFileName); }
        }

        /// <summary>
        /// Back print pattern that GetBackPrint1 uses instead of the output profile's pattern, but
        /// only when UseCustomBackPrint is true. It is resolved with the same placeholders as the
        /// profile patterns.
        /// </summary>
        [Size(-1)]
        public string CustomBackPrint1
        {
            get { return GetPropertyValue<string>("CustomBackPrint1"); }
            set { SetPropertyValue<string>("CustomBackPrint1", value); }
        }


        [Size(-1)]
        public string CustomBackPrint2
        {
            get { return GetPropertyValue<string>("CustomBackPrint2"); }
            set { SetPropertyValue<string>("CustomBackPrint2", value); }
        }

        /// <summary>
        /// Resolved by SolveBackPrint for %takendate% and %takentime%. The date stamp drawn onto
        /// the image uses the order line image's own DateTaken instead.
        /// </summary>
        [Exportable]
        public DateTime DateTaken
        {
            get { return GetPropertyValue<DateTime>("DateTaken"); }
            set { SetPropertyValue<DateTime>("DateTaken", value); }
        }

        [Exportable]
        [GenericXml("OriginalFileName")]
        public string FileName
        {
            // When nothing is stored, each read builds a new random GUID name with a .jpg
            // extension and does not save it, so two reads can differ. AfterConstruction stores a
            // name when a page is created.
            get
            {
                var value = GetPropertyValue<string>("FileName");
                if (value.IsNullOrEmpty())
                {
                    value = Guid.NewGuid().ToString() + ".jpg";
                }
                return value;
            }
            set { SetPropertyValue<string>("FileName", value); }
        }

        /// <summary>
        /// When it has content it replaces the GlobalUniqueId-based name of the composed file, so
        /// two pages given the same value share one cached output.
        /// </summary>
        [Exportable]
        public string FixedComposedFileName
        {
            get { return GetPropertyValue<string>("FixedComposedFileName"); }
            set { SetPropertyValue<string>("FixedComposedFileName", value); }
        }

        /// <summary>
        /// XML that describes several flexy pages merged into one image. When it is present,
        /// DoCompose uses ComposeUsingCombinedFlexyPages ahead of every other renderer.
        /// </summary>
        [Exportable]
        [Size(-1)]
        public string FlexyLayoutXml
        {
            get { return GetPropertyValue<string>("FlexyLayoutXml"); }
            set { SetPropertyValue<string>("FlexyLayoutXml", value); }
        }

        [Exportable]
        public string FlexyPageId
        {
            get { return GetPropertyValue<string>("FlexyPageId"); }
            set { SetPropertyValue<string>("FlexyPageId", value); }
        }

        /// <summary>
        /// Set by DoCompose: false after a successful run, true when the error page was written in
        /// place of the composition.
        /// </summary>
        public bool HasCompositionError
        {
            get { return GetPropertyValue<bool>("HasCompositionError"); }
            set { SetPropertyValue<bool>("HasCompositionError", value); }
        }

        /// <summary>
        /// Only whether this has content is read here. In DoCompose it lets a single-image page
        /// that has padding still go through ComposeWithImaging.
        /// </summary>
        [Exportable]
        [Size(300)]
        public string ImageCropInfo
        {
            get { return GetPropertyValue<string>("ImageCropInfo"); }
            set { SetPropertyValue<string>("ImageCropInfo", value); }
        }

        /// <summary>
        /// Only pages of the Normal special type are shown in previews. IncludeInPriceCalculation
        /// applies the same test for pricing.
        /// </summary>
        public bool IncludeInPreview
        {
            get { return SpecialType == OrderPageSpecialType.Normal; }
        }

        public bool IncludeInPriceCalculation
        {
            get { return SpecialType == OrderPageSpecialType.Normal; }
        }

        

        public bool IsIndexPrint
        {
            get { return GetPropertyValue<bool>("IsIndexPrint"); }
            set { SetPropertyValue<bool>("IsIndexPrint", value); }
        }


        [Exportable]
        public bool IsNoImage
        {
            get { return GetPropertyValue<bool>("IsNoImage"); }
            set { SetPropertyValue<bool>("IsNoImage", value); }
        }

        [Exportable]
        public bool AlvovexCutExtention
        {
            get { return GetPropertyValue<bool>("AlvovexCutExtention"); }
            set { SetPropertyValue<bool>("AlvovexCutExtention", value); }
        }

        [Exportable]
        public bool AlvovexCutHole
        {
            get { return GetPropertyValue<bool>("AlvovexCutHole"); }
            set { SetPropertyValue<bool>("AlvovexCutHole", value); }
        }

        [Exportable]
        public bool AlvovexCutInverse
        {
            get { return GetPropertyValue<bool>("AlvovexCutInverse"); }
            set { SetPropertyValue<bool>("AlvovexCutInverse", value); }
        }

        [Exportable]
        public double AlvovexCutMinSize
        {
            get { return GetPropertyValue<double>("AlvovexCutMinSize"); }
            set { SetPropertyValue<double>("AlvovexCutMinSize", value); }
        }

        [Exportable]
        public bool AlvovexCutOptimization
        {
            get { return GetPropertyValue<bool>("AlvovexCutOptimization"); }
            set { SetPropertyValue<bool>("AlvovexCutOptimization", value); }
        }

        /// <summary>
        /// Builds a new snapshot of the seven cut settings on every read. Editing the returned
        /// object does not change the page; changes go back through
        /// UpdateAlvovexCutParametersFromObj.
        /// </summary>
        public AlvovexCutParametersObject AlvovexCutParameters
        {
            get
            {
                return new AlvovexCutParametersObject()
                           {
                               AlvovexCutHole = AlvovexCutHole,
                               AlvovexCutInverse = AlvovexCutInverse,
                               AlvovexCutExtention = AlvovexCutExtention,
                               AlvovexCutOptimization = AlvovexCutOptimization,
                               AlvovexCutThreshold = AlvovexCutThreshold,
                               AlvovexCutSpace = AlvovexCutSpace,
                               AlvovexCutMinSize = AlvovexCutMinSize
                           };
            }
        }

        [Exportable]
        public double AlvovexCutSpace
        {
            get { return GetPropertyValue<double>("AlvovexCutSpace"); }
            set { SetPropertyValue<double>("AlvovexCutSpace", value); }
        }

        [Exportable]
        public double AlvovexCutThreshold
        {
            get { return GetPropertyValue<double>("AlvovexCutThreshold"); }
            set { SetPropertyValue<double>("AlvovexCutThreshold", value); }
        }

        /// <summary>
        /// XAML of the page content. GetInnerElement parses it anew on each call, so every element
        /// tree taken from it is an independent copy. Edits persist only once the tree is written
        /// back into this property.
        /// </summary>
        [Exportable]
        [Size(-1)]
        public string Layout
        {
            get { return GetPropertyValue<string>("Layout"); }
            set { SetPropertyValue<string>("Layout", value); }
        }

        public string OneImageFlexyImageRefId
        {
            get { return GetPropertyValue<string>("OneImageFlexyImageRefId"); }
            set { SetPropertyValue<string>("OneImageFlexyImageRefId", value); }
        }

        [Association]
        public OrderLine OrderLine
        {
            get { return GetPropertyValue<OrderLine>("OrderLine"); }
            set { SetPropertyValue<OrderLine>("OrderLine", value); }
        }

        [Exportable]
        [Size(-1)]
        public string PartialMatteHorizontalImage
        {
            get { return GetPropertyValue<string>("PartialMatteHorizontalImage"); }
            set { SetPropertyValue<string>("PartialMatteHorizontalImage", value); }
        }

        [Exportable]
        [Size(-1)]
        public string PartialMatteVerticalImage
        {
            get { return GetPropertyValue<string>("PartialMatteVerticalImage"); }
            set { SetPropertyValue<string>("PartialMatteVerticalImage", value); }
        }

        /// <summary>
        /// Percentage of each dimension that DoCompose gives up to a white border. A value of 0 or
        /// less leaves the image untouched.
        /// </summary>
        [Exportable]
        public int PercMargin
        {
            get { return GetPropertyValue<int>("PercMargin"); }
            set { SetPropertyValue<int>("PercMargin", value); }
        }

        /// <summary>
        /// Index of the page within its order line. ComposeUsingFlexy uses it to pick the flexy
        /// page, GetElement compares it to order a linked pair, and back prints show it plus one.
        /// </summary>
        [Exportable]
        public int Position
        {
            get { return GetPropertyValue<int>("Position"); }
            set { SetPropertyValue<int>("Position", value); }
        }

        [Exportable]
        public bool PrintDateStamp
        {
            get { return GetPropertyValue<bool>("PrintDateStamp"); }
            set { SetPropertyValue<bool>("PrintDateStamp", value); }
        }

        public int PrintedQuantity
        {
            get { return GetPropertyValue<int>("PrintedQuantity"); }
            set { SetPropertyValue<int>("PrintedQuantity", value); }
        }

        [Exportable]
        [GenericXml(null)]
        public int Quantity
        {
            get { return GetPropertyValue<int>("Quantity"); }
            set { SetPropertyValue<int>("Quantity", value); }
        }

        /// <summary>
        /// Comma-separated file names, relative to the order's full images directory, that
        /// ApplyRawLayers overlays on the composed image.
        /// </summary>
        [Exportable]
        public string RawLayers
        {
            get { return GetPropertyValue<string>("RawLayers"); }
            set { SetPropertyValue<string>("RawLayers", value); }
        }

        /// <summary>
        /// Key matched against OrderLineImage.FlexyImageRefId to find the photo of a single-image
        /// page. The caption, date stamp, colour profile and texts all use that photo.
        /// </summary>
        [Exportable]
        public string SingleOrderLineImageKeyInThisPage
        {
            get { return GetPropertyValue<string>("SingleOrderLineImageKeyInThisPage"); }
            set { SetPropertyValue<string>("SingleOrderLineImageKeyInThisPage", value); }
        }

        [Exportable]
        public OrderPageSpecialType SpecialType
        {
            get { return GetPropertyValue<OrderPageSpecialType>("SpecialType"); }
            set { SetPropertyValue<OrderPageSpecialType>("SpecialType", value); }
        }

        /// <summary>
        /// File name made path-safe by PathUtils, with any spaces left after purging turned into
        /// hyphens.
        /// </summary>
        public string StrongPurgedFileName
        {
            get { return PathUtils.GetStrongPurgedFileName(FileName).Replace(' ', '-'); }
        }

        /// <summary>
        /// XML of text items for the page. DoCompose overwrites it with the single photo's Texts
        /// before composing. GetElement2 draws it only in previews, and DoCompose burns it into the
        /// file through ApplyTexts.
        /// </summary>
        [Size(-1)]
        [Exportable]
        public string Texts
        {
            get { return GetPropertyValue<string>("Texts"); }
            set { SetPropertyValue<string>("Texts", value); }
        }

        /// <summary>
        /// Fill versus fit. True fills the print area (%crop% gives FILL). False fits the whole
        /// image (FIT) and, for products that always apply white borders, forces a full
        /// composition.
        /// </summary>
        [Exportable]
        [GenericXml(null)]
        public bool UniformToFill
        {
            get { return GetPropertyValue<bool>("UniformToFill"); }
            set { SetPropertyValue<bool>("UniformToFill", value); }
        }

        /// <summary>
        /// Switches both back print lines from the output profile patterns to CustomBackPrint1 and
        /// CustomBackPrint2.
        /// </summary>
        public bool UseCustomBackPrint
        {
            get { return GetPropertyValue<bool>("UseCustomBackPrint"); }
            set { SetPropertyValue<bool>("UseCustomBackPrint", value); }
        }

        /// <summary>
        /// Returns FixedComposedFileName when it is set, otherwise the page's GlobalUniqueId
        /// followed by .jpg.
        /// </summary>
        private string ComposedFileName
        {
            get
            {
                if (FixedComposedFileName.HasContent())
                {
                    return this.FixedComposedFileName;
                }
                return this.GlobalUniqueId + ".jpg";
            }
        }
        /// <summary>
        /// Defaults for a newly created page. The file name is pinned to the composed file name, so
        /// FileName no longer generates random names. The page also starts with one copy, automatic
        /// layout, fill mode and nothing printed yet.
        /// </summary>
        public override void AfterConstruction()
        {
            base.AfterConstruction();
            FileName = ComposedFileName;
            Quantity = 1;
            AutoLayout = true;
            BackgroundChanged = false;
            UniformToFill = true;
            PrintedQuantity = 0;
        }

        /// <summary>
        /// Swaps in a product layout while keeping the photos already placed. Image references in
        /// the current layout are queued in visual order, and the new layout is stored and parsed
        /// again. Each slot in the new layout that has an item id but no image then takes the next
        /// queued reference. Example: photos A, B and C with a new layout of two empty slots gives
        /// A and B, and C is dropped. Slots beyond the queue stay empty.
        /// </summary>
        public void ApplyLayout(IProductPageLayout layout)
        {
            FrameworkElement elem = GetInnerElement(true);

            // Only controls with both a valid ItemId and a valid ImageRefId count as filled; an
            // empty slot adds nothing to the queue.
            Queue<string> imageRefIdk = new Queue<string>();
            foreach (var pic in WindowsUtils.GetVisualChildren<PageImageControl>(elem))
            {
                if (pic.ItemId.IsValid() && pic.ImageRefId.IsValid())
                {
                    imageRefIdk.Enqueue(pic.ImageRefId);
                }
            }

            if (BackgroundChanged == false && layout.Background.IsValid())
            {
                Background = layout.Background;
            }
            // The raw layout content is stored first so that GetInnerElement parses the new layout
            // below. The filled tree is then serialized back over it.
            Layout = layout.Content;
            {
                FrameworkElement elem2 = GetInnerElement(true);
                foreach (var pic in WindowsUtils.GetVisualChildren<PageImageControl>(elem2))
                {
                    if (pic.ItemId.IsValid() && pic.ImageRefId.IsValid()==false && imageRefIdk.Count>0)
                    {
                        pic.ImageRefId = imageRefIdk.Dequeue();
                    }
                }
                // ConvertObjectToString writes the edited tree back, so the moved references
                // become part of the stored XAML.
                this.Layout = elem2.ConvertObjectToString();
                this.AutoLayout = true;
            }
        }

        public FileInfoEx Compose()
        {
            // The string is interned, so every call for the same Oid gets the same instance and
            // therefore the same monitor. Two threads composing one page run one after the other,
            // and the second finds the file already made. Any other code that locks an equal
            // interned string shares this lock.
            var lockString = string.Intern("OrderPage." + this.Oid);
            lock (lockString)
            {
                // A page composed before is handed out here: DoCompose names WPF types, which
                // Mono cannot load even where the method would return at once.
                if (this.ComposedFile.Exists)
                {
                    return this.ComposedFile;
                }
                return DoCompose();
            }
        }

        /// <summary>
        /// Splits a linked pair back into two pages, both starting from the shared double-width
        /// layout. The canvas is halved. An image stays on the left page when its horizontal centre
        /// lies within the halved width; otherwise it goes to the right page and is shifted left by
        /// that width. Example: a 200-wide canvas becomes 100. An image at left 120 and width 40
        /// has its centre at 140, so it is removed here and kept on the partner at left 20.
        /// AssociatedPage must be set.
        /// </summary>
        public void DividePages()
        {
            bool first = false;
            // The partner gets a copy of the combined layout before this page's own layout is cut
            // down below.
            var thispage = this.AssociatedPage;
            thispage.Layout = this.Layout;

            {
                // Only the first Viewbox is edited, and Layout becomes the XAML of that Viewbox
                // alone.
                var vb = this.GetInnerElement(false).GetVisualChildren<Viewbox>().First();
                foreach (var pic in vb.GetVisualChildren<PageImageControl>())
                {
                    var can = pic.FindAncestor<Canvas>();
                    // The flag halves the canvas only once, at the first image. Later images are
                    // compared against the already halved width.
                    if (first == false)
                    {
                        can.Width /= 2;
                        first = true;
                    }
                    var left = Canvas.GetLeft(pic);
                    if (left + pic.Width / 2 > can.Width)
                    {
                        can.Children.Remove(pic);
                    }
                }
                // XamlWriter.Save serializes the edited Viewbox, so the removals persist in this
                // page's Layout.
                this.Layout = XamlWriter.Save(vb);
            }

            first = false;
            {
                var vb = thispage.GetInnerElement(false).GetVisualChildren<Viewbox>().First();
                foreach (var pic in vb.GetVisualChildren<PageImageControl>())
                {
                    var can = pic.FindAncestor<Canvas>();
                    if (first == false)
                    {
                        can.Width /= 2;
                        first = true;
                    }
                    var left = Canvas.GetLeft(pic);
                    // Mirror of the first pass. Images whose centre lies left of the halved width
                    // are removed, and the rest move left by the halved width so they start at the
                    // new canvas edge.
                    if (left + pic.Width / 2 < can.Width)
                    {
                        can.Children.Remove(pic);
                    }
                    else
                    {
                        Canvas.SetLeft(pic,Canvas.GetLeft(pic) - can.Width);
                    }
                }
                thispage.Layout= XamlWriter.Save(vb);

                // Clearing both links ends the spread, so GetElement renders each page on its own
                // afterwards.
                this.AssociatedPage = null;
                thispage.AssociatedPage = null;
            }
        }

        /// <summary>
        /// First back print line. With custom back prints the page's own pattern is resolved;
        /// otherwise the pattern comes from the order line's output profile. Both go through
        /// SolveBackPrint, which returns an empty string if resolution throws.
        /// </summary>
        public string GetBackPrint1()
        {
            if (this.UseCustomBackPrint)
            {
                return SolveBackPrint(this.CustomBackPrint1).OrDefault(" ");
            }
            var prodopt = this.OrderLine.OutputProfileChannel.OutputProfile;
            return SolveBackPrint(prodopt.BackPrint1);
        }

        /// <summary>
        /// Second back print line, chosen the same way as GetBackPrint1, from CustomBackPrint2 or
        /// the profile's BackPrint2.
        /// </summary>
        public string GetBackPrint2()
        {
            if (this.UseCustomBackPrint)
            {
                return SolveBackPrint(this.CustomBackPrint2).OrDefault(" ");
            }
            var prodopt = this.OrderLine.OutputProfileChannel.OutputProfile;
            return SolveBackPrint(prodopt.BackPrint2);
        }

        /// <summary>
        /// Builds the element for preview or rendering. A page without a partner is drawn by
        /// GetElement2. A linked page renders the pair's shared double-width layout from whichever
        /// page has the lower Position. That render is stretched to twice the page width inside a
        /// clipping Canvas one page wide, then shifted so this page shows only its half.
        /// </summary>
        public FrameworkElement GetElement(bool isPreview, Size maxPageSize, int dpiX, int dpiY, Dictionary<string, ImageSource> images = null)
        {
            if (this.AssociatedPage != null)
            {
                // The lower Position is the left half: with positions 3 and 4, page 3 shows the
                // left half and page 4 the right.
                OrderPage page1 = this.AssociatedPage.Position < this.Position ? this.AssociatedPage : this;
                var viewbox = page1.GetElement2(isPreview, maxPageSize, dpiX, dpiY, images);
                var c = new Canvas() {Height = viewbox.Height, Width = viewbox.Width};
                // The canvas keeps the single page width while the viewbox is doubled. A 500-wide
                // element gives a 500-wide canvas and a 1000-wide viewbox.
                viewbox.Width = viewbox.Width * 2;
                c.Children.Add(viewbox);
                Canvas.SetTop(viewbox, 0);
                if (page1 == this)
                {
                    Canvas.SetLeft(viewbox, 0);
                    c.Background = Brushes.Crimson;
                }
                else
                {
                    // For the right page, moving the viewbox left by one canvas width (−500 in the
                    // example) brings its right half into the clipped window.
                    Canvas.SetLeft(viewbox, -1*c.Width);
                    c.Background = Brushes.Gold;
                }
                c.ClipToBounds = true;
                return c;
            }
            return GetElement2(isPreview, maxPageSize, dpiX, dpiY, images);
        }

        /// <summary>
        /// Builds the single-page tree: a white clipping Grid that holds an optional background and
        /// a PageControl with the page layout and product padding. The grid is sized by
        /// GetElementSize from maxPageSize. Photos are then loaded through
        /// OrderPageCompositionHelper. In previews the Texts overlay is added on top; composition
        /// draws texts later through ApplyTexts instead.
        /// </summary>
        public FrameworkElement GetElement2(bool isPreview, Size maxPageSize, int dpiX, int dpiY,
                                           Dictionary<string, ImageSource> images = null)
        {
            var grid = new Grid
                           {
                               SnapsToDevicePixels = true,
                               UseLayoutRounding = true,
                               Background = Brushes.White,
                               ClipToBounds = true
                           };
            // Layout rounding is turned off for multi-photo products; all other pages snap to
            // whole device pixels.
            if (this.OrderLine.Product is MultiPhotoProduct)
            {
                grid.UseLayoutRounding = false;
            }
            // With no Background string, GetBackground returns a Brush, which is not a
            // FrameworkElement. Nothing is added here in that case, and the grid's own white shows
            // through.
            var background = this.GetBackground() as FrameworkElement;
            if (background != null)
            {
                grid.HorizontalAlignment = HorizontalAlignment.Stretch;
                grid.VerticalAlignment = VerticalAlignment.Stretch;
                grid.Children.Add(background);
            }
            var content = new PageControl
                              {
                                  Content = this.GetInnerElement(isPreview),
                                  Margin = this.GetPagePadding(),
                              };
            Size pageSize = new Size(content.Width, content.Height);

            // GetElementSize receives maxPageSize as its default, whatever size the content itself
            // declares.
            pageSize = maxPageSize;
            content.ClipToBounds = true;
            // Content without an explicit size stretches over the grid; content with a fixed size
            // is centred in it.
            if (double.IsNaN(content.Height) || double.IsNaN(content.Width))
            {
                content.HorizontalAlignment = HorizontalAlignment.Stretch;
                content.VerticalAlignment = VerticalAlignment.Stretch;
            }
            else
            {
                content.HorizontalAlignment = HorizontalAlignment.Center;
                content.VerticalAlignment = VerticalAlignment.Center;
            }
            grid.Children.Add(content);
            var elementSize = this.GetElementSize(pageSize);
            grid.Width = elementSize.Width;
            grid.Height = elementSize.Height;
            var pmaxSize = elementSize;
            // The size computed for the page is also the maximum size used when loading photos
            // into the tree.
            this.ApplyImages(grid, isPreview, pmaxSize, dpiX, dpiY, images);

            // IsPreview is set after the photos are applied, on every image control found in the
            // finished grid.
            foreach (PageImageControl pageImageControl in WindowsUtils.GetVisualChildren<PageImageControl>(grid))
            {
                pageImageControl.IsPreview = isPreview;
            }

            // Texts is parsed as XML, so malformed content throws from here to the caller.
            if (isPreview && this.Texts.HasContent())
            {
                var texts = XElement.Parse(this.Texts);
                var textsControl = this.GetTextsControl(texts, grid.Width, grid.Height);
                if (textsControl != null)
                {
                    grid.Children.Add(textsControl);
                }
            }

           
            return grid;
        }

        /// <summary>
        /// Works out the page size in WPF units; the first match wins. The order is: a size forced
        /// by the product; a suggested pixel size on any image control, converted and clamped to
        /// the channel limits; defaultSize when fromGetPageSize is set; the product page size when
        /// the product uses page sizes or the channel is variable; defaultSize turned to match the
        /// first Canvas's orientation; the product page size again; and finally defaultSize.
        /// </summary>
        public Size GetElementSize(Size defaultSize, bool fromGetPageSize = false)
        {
            Product prod = this.OrderLine.Product;
            OutputProfileChannel chan = this.OrderLine.OutputProfileChannel;
            Size flexyOverrideSize = this.OrderLine.Product.GetElementSize();
            if (flexyOverrideSize.IsEmpty == false)
            {
                return flexyOverrideSize;
            }
            var layoutUi = GetInnerElement(true);
            foreach (var item in WindowsUtils.GetVisualChildren<PageImageControl>(layoutUi))
            {
                // The first image control with a suggested width or height decides. Its pixel size
                // is converted to WPF units with the channel dpi and fitted within the channel's
                // minimum and maximum dimensions.
                if (item.SuggestedImageWidth > 0 || item.SuggestedImageHeight > 0)
                {
                    double wpx =
                        MeasureUtils.ConvertPixelToPx(
                            item.SuggestedImageWidth, chan.GetDpiX());
                    double hpx =
                        MeasureUtils.ConvertPixelToPx(
                            item.SuggestedImageHeight, chan.GetDpiY());
                    Size sz = SizeUtils.GetVariableSize(new Size(wpx, hpx),
                                                        chan.MinHeight,
                                                        chan.MaxHeight,
                                                        chan.MinWidth,
                                                        chan.MaxWidth,
                                                        0.005,
                                                        true);
                    // The fitted size is flipped when its orientation disagrees with the
                    // suggestion. Example: a suggestion of 1800 by 1200 pixels that comes back 10
                    // wide and 15 high is returned as 15 by 10. A square suggestion never flips.
                    if ((item.SuggestedImageHeight > item.SuggestedImageWidth && sz.Height < sz.Width) ||
                        (item.SuggestedImageHeight < item.SuggestedImageWidth && sz.Height > sz.Width))
                    {
                        return sz.GetInvertedSize();
                    }
                    else
                    {
                        return sz;
                    }
                }
            }

            // Page-size queries stop here and get their own default back, skipping the product and
            // canvas rules below.
            if (fromGetPageSize)
            {
                return defaultSize;
            }

            // Product page size for this order line and position. An empty size falls through to
            // the next rule.
            if (this.OrderLine.Product.UsePageSize)
            {
                var productPageSize = prod.GetPageSize(OrderLine, Position);
                if (productPageSize.IsEmpty == false)
                {
                    return productPageSize;
                }
            }

            if (chan.IsVariable)
            {
                var productPageSize = prod.GetPageSize(OrderLine, Position);
                if (productPageSize.IsEmpty == false)
                {
                    return productPageSize;
                }
            }

            // Only the first Canvas is examined, because the loop returns on its first pass.
            // Matching orientations give defaultSize, otherwise defaultSize is turned 90 degrees.
            // Example: a default of 15 by 10 with a 400 by 600 canvas gives 10 by 15.
            foreach (Canvas can in WindowsUtils.GetVisualChildren<Canvas>(layoutUi))
            {
                if (SizeUtils.HaveSameOrientations(defaultSize, new Size(can.Width, can.Height)))
                {
                    return defaultSize;
                }
                else
                {
                    return defaultSize.GetInvertedSize();
                }
            }

            //Ultima speranza
            {
                var productPageSize = prod.GetPageSize(OrderLine, Position);
                if (productPageSize.IsEmpty == false)
                {
                    return productPageSize;
                }
            }

            return defaultSize;
        }

        /// <summary>
        /// Parses Layout into a new element tree on every call. Callers that edit the tree write it
        /// back to Layout themselves.
        /// </summary>
        public FrameworkElement GetInnerElement(bool isPreview)
        {
            return XamlUtils.ConvertStringToObject<FrameworkElement>(Layout);
        }

        /// <summary>
        /// Original file of the page's single photo, found by its flexy reference among the
        /// session's objects. Returns null when the page has no such key or no photo matches.
        /// </summary>
        public FileInfoEx GetOriginalImageFile()
        {
            var img = GetOrderLineImageByImageRefId(Session, this.SingleOrderLineImageKeyInThisPage);
            if (img != null)
            {
                return img.GetOriginalImageFile();
            }
            return null;
        }

        /// <summary>
        /// The photo of an order line with the flexy reference, among the session's objects.
        /// </summary>
        private static OrderLineImage GetOrderLineImageByImageRefId(Session session, string imageRefId)
        {
            if (string.IsNullOrEmpty(imageRefId))
                return null;
            return session.FindObject<OrderLineImage>(PersistentCriteriaEvaluationBehavior.InTransaction, new BinaryOperator("FlexyImageRefId", imageRefId));
        }

        /// <summary>
        /// Same photo lookup as GetOriginalImageFile, but through this order line's Images
        /// collection. Returns null when the page has no order line or no image carries the key; a
        /// null key matches an image whose FlexyImageRefId is also null.
        /// </summary>
        public OrderLineImage GetSingleOrderLineImageInThisPage()
        {
            if (this.OrderLine == null)
                return null;
            return
                this.OrderLine
                .Images.FirstOrDefault(x => x.FlexyImageRefId == this.SingleOrderLineImageKeyInThisPage);
        }

        /// <summary>
        /// A page needs full composition, rather than a plain copy of the source photo, in three
        /// cases: a date stamp is printed, a fitted image meets a product that always applies white
        /// borders, or the page carries texts. ComposeWithImaging uses the answer both to rule out
        /// the copy and to apply the crop.
        /// </summary>
        public bool IsFullCompositionRequired()
        {
            if (PrintDateStamp)
            {
                return true;
            }
            if (UniformToFill == false && OrderLine.Product.AlwaysApplyWhiteBorders())
            {
                return true;
            }
            if (!string.IsNullOrEmpty(Texts))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Joins this page and page into a spread. Every image of page moves into this page's first
        /// Canvas, shifted right by its own canvas width. The canvas width is then doubled, image
        /// sources are cleared and the combined XAML is stored on both pages. Example: with two
        /// 500-wide canvases, an image of page at left 50 ends at left 550 in a 1000-wide canvas.
        /// DividePages reverses this.
        /// </summary>
        public void LinkWithPage(OrderPage page)
        {
            AssociatedPage = page;
            page.AssociatedPage = this;
            var root = GetInnerElement(false);
            var canvas = root.GetVisualChildren<Canvas>().First();
            var page2Layout = page.GetInnerElement(false);
            foreach (var pic in page2Layout.GetVisualChildren<PageImageControl>())
            {
                var can = pic.FindAncestor<Canvas>();
                can.Children.Remove(pic);
                Canvas.SetLeft(pic, Canvas.GetLeft(pic) + can.Width);
                canvas.Children.Add(pic);
            }
            canvas.Width = canvas.Width*2;
            foreach (var pic in canvas.GetVisualChildren<PageImageControl>())
            {
                // Sources are nulled before saving so the stored XAML keeps only image references.
                // The photos are loaded again when the element is built.
                pic.Source = null;
            }
            this.Layout = XamlWriter.Save(root);
            // Both pages now hold identical layouts, and GetElement decides which half each one
            // shows.
            AssociatedPage.Layout = this.Layout;
        }

        /// <summary>
        /// Fills a naming template from the page, its order line and its order, plus the machine's
        /// ComputerId from Settings. Product and channel names are made path-safe, the date uses
        /// yyyy-MM-dd and the result is trimmed. With duplicateForQuantity the quantity is 1,
        /// otherwise it is the page quantity: 7 gives %qty% 7, %qty2% 07 and %qty3% 007. Unknown
        /// placeholders stay as written.
        /// </summary>
        public string ResolveTemplate(string template, bool duplicateForQuantity)
        {
            var page = this;
            var set = Settings.GetSettings(page.Session);
            int qty = duplicateForQuantity ? 1 : page.Quantity;
            template = template.Replace("%date%", page.OrderLine.Order.Date.ToString("yyyy-MM-dd"));
            template = template.Replace("%order%", page.OrderLine.OrderEnvelope.Number);
            template = template.Replace("%enduser%", page.OrderLine.Order.PurgedEndUserName);
            template = template.Replace("%product%", ValnoRa.Base.IO.PathUtils.GetPurgedFileName(page.OrderLine.Product.Name + page.OrderLine.GetProductOptionsSuffix()));
            template = template.Replace("%channel%", ValnoRa.Base.IO.PathUtils.GetPurgedFileName(page.OrderLine.OutputProfileChannel.Name));
            template = template.Replace("%finish%", page.OrderLine.PaperType.ToString());
            template = template.Replace("%crop%", page.UniformToFill ? "FILL" : "FIT");
            template =
                template.Replace("%filename%",
                                 System.IO.Path.GetFileNameWithoutExtension(page.FileName));
            template = template.Replace("%qty%", qty.ToString());
            template = template.Replace("%qty2%", qty.ToString("00"));
            template = template.Replace("%qty3%", qty.ToString("000"));
            // %order_qty% is the order line's quantity, not the page's.
            template = template.Replace("%order_qty%", Convert.ToString(page.OrderLine.Quantity));
            template = template.Replace("%shopcode%", page.OrderLine.Order.ShopCode);
            template = template.Replace("%computerid%", set.ComputerId.OrDefault(""));
            return template.Trim();
        }

        /// <summary>
        /// Copies the seven cut settings back from a snapshot such as the one AlvovexCutParameters
        /// returns.
        /// </summary>
        public void UpdateAlvovexCutParametersFromObj(AlvovexCutParametersObject obj)
        {
            this.AlvovexCutHole = obj.AlvovexCutHole;
            this.AlvovexCutInverse = obj.AlvovexCutInverse;
            this.AlvovexCutExtention = obj.AlvovexCutExtention;
            this.AlvovexCutOptimization = obj.AlvovexCutOptimization;
            this.AlvovexCutThreshold = obj.AlvovexCutThreshold;
            this.AlvovexCutSpace = obj.AlvovexCutSpace;
            this.AlvovexCutMinSize = obj.AlvovexCutMinSize;
        }

        /// <summary>
        /// Draws a caption onto the file in place. It does nothing when the page's single photo is
        /// missing or has no CaptionText, but the text actually drawn is the captionText argument.
        /// Sizes and margins are in millimetres scaled by FACTOR, the pixel count of 0.1 cm at the
        /// channel's horizontal dpi. The file is rewritten as BMP; any failure is logged and leaves
        /// the file as it was before the save.
        /// </summary>
        private void AddCaption(FileInfoEx file, string captionText)
        {
            try
            {
                var img = this.GetSingleOrderLineImageInThisPage();
                if (img == null)
                {
                    return;
                }
                if (img.CaptionText.IsNullOrEmpty())
                {
                    return;
                }

                // The image is opened from a temporary copy, so Save can overwrite the original
                // path while the bitmap is still open.
                using (var ctx = new TemporaryContext())
                {
                    FileInfoEx copy = ctx.GetFile();
                    file.CopyTo(copy.FullName, true);

                    using (
                        Image image =
                            Image.FromFile(copy.FullName)
                        )
                    {
                        using (var graphics = Graphics.FromImage(image))
                        {
                            graphics.InterpolationMode = InterpolationMode.HighQualityBicubic;
                            graphics.SmoothingMode = SmoothingMode.HighQuality;
                            graphics.PixelOffsetMode = PixelOffsetMode.HighQuality;
                            graphics.CompositingQuality = CompositingQuality.HighQuality;

                            OutputProfileChannel chan = this.OrderLine.OutputProfileChannel;
                            double FACTOR = (double) MeasureUtils.ConvertCmToPixel(0.1, chan.GetDpiX());

                            // CaptionFont is a property string. Missing entries give Arial at size
                            // 12 in the regular style.
                            Props sd = img.CaptionFont.IsNullOrEmpty() ? new Props() : Props.Parse(img.CaptionFont);
                            string fontFamily = sd.GetProperty("FontFamily", "Arial");
                            double fontSize = sd.GetProperty("FontSize", 12.0);
                            System.Drawing.FontStyle fs = System.Drawing.FontStyle.Regular;
                            if (sd.GetProperty("Bold", false)) fs = System.Drawing.FontStyle.Bold;
                            if (sd.GetProperty("Italic", false)) fs = System.Drawing.FontStyle.Italic;

                            // The font size is multiplied by FACTOR, so a size of 12 becomes the
                            // pixel height of 12 mm at the channel dpi.
                            Font font = new Font(fontFamily, (float) (fontSize*FACTOR), fs, GraphicsUnit.Pixel);

                            System.Drawing.Brush fgBrush;
                            // An unparsable or empty caption colour falls back to black instead of
                            // aborting the caption.
                            try
                            {
                                fgBrush =
                                    new SolidBrush(ColorTranslator.FromHtml(img.CaptionColor));
                            }
                            catch
                            {
                                fgBrush = System.Drawing.Brushes.Black;
                            }
                            System.Drawing.Brush bgBrush;
                            try
                            {
                                var transparency = img.CaptionBackgroundColorTransparency;
                                // Transparency is clamped to 0..100 and turned into alpha: 0 gives
                                // 255 (opaque), 100 gives 0, and 25 gives round(255 × 75 / 100) =
                                // 191. An invalid background colour falls back to opaque white.
                                if (transparency > 100)
                                {
                                    transparency = 100;
                                }
                                if (transparency < 0)
                                {
                                    transparency = 0;
                                }
                                Color bgc = ColorTranslator.FromHtml(img.CaptionBackgroundColor);
                                Color bga = Color.FromArgb((int)Math.Round(255 * (100 - transparency) / 100), bgc);
                                bgBrush =
                                    new SolidBrush(bga);
                            }
                            catch (Exception)
                            {
                                bgBrush = System.Drawing.Brushes.White;
                            }
                            string text = captionText;
                            //Misura la stringa
                            SizeF sf = graphics.MeasureString(text, font);



                            //Allineamento orizzontale
                            double xpos = 0;
                            double ypos = 0;
                            // Left and right alignments keep the margin from their own edge;
                            // centre and any other value centre the text. Example: a 3000 px wide
                            // image, 400 px of text, a 5 mm right margin and FACTOR 11.8 give xpos
                            // = 3000 − 400 − 59 = 2541.
                            switch (img.CaptionHorizontalAlignment)
                            {
                                case ItemHorizontalAlignment.Left:
                                    xpos = img.CaptionMarginLeftInMm*FACTOR;
                                    break;
                                case ItemHorizontalAlignment.Right:
                                    xpos = image.Width - sf.Width - img.CaptionMarginRightInMm*FACTOR;
                                    break;
                                case ItemHorizontalAlignment.Center:
                                default:
                                    xpos = image.Width/2 - sf.Width/2;
                                    break;
                            }
                            // Vertical placement follows the same rules, using the top and bottom
                            // margins.
                            switch (img.CaptionVerticalAlignment)
                            {
                                case ItemVerticalAlignment.Top:
                                    ypos = img.CaptionMarginTopInMm*FACTOR;
                                    break;
                                case ItemVerticalAlignment.Bottom:
                                    ypos = image.Height - sf.Height - img.CaptionMarginBottomInMm*FACTOR;
                                    break;
                                case ItemVerticalAlignment.Center:
                                default:
                                    ypos = image.Height/2 - sf.Height/2;
                                    break;
                            }
                            RectangleF rect = new RectangleF((float) xpos, (float) ypos, sf.Width, sf.Height);



                            //Riquadro sfondo testo
                            graphics.FillRectangle(bgBrush, rect);


                            graphics.DrawString(text, font, fgBrush, new PointF((float) xpos, (float) ypos));
                        }

                        // Saved as BMP over the original path, whatever its extension. DoCompose
                        // later converts non-JPEG content when the profile asks for JPEG or the
                        // file has changed.
                        image.Save(file.FullName, ImageFormat.Bmp);
                    }
                }
            }
            catch (Exception e)
            {
                LogManager.GetLogger(this).Error("Eccezione in ApplyDefaultImageCommands", e);
            }
        }

        /// <summary>
        /// Writes the photo's capture date and time in the current culture's short formats, in
        /// crimson, at the bottom-right corner. It returns without change when the page has no date
        /// stamp or no single photo, or when the photo's DateTaken is unset. FACTOR is the pixel
        /// count of 0.1 cm truncated to an integer. At FACTOR 11 the font is 55 px and the text
        /// sits 77 px in from the right and bottom edges.
        /// </summary>
        private void AddDateStamp(FileInfoEx file)
        {
            try
            {
                if (PrintDateStamp == false)
                {
                    return;
                }
                var img = this.GetSingleOrderLineImageInThisPage();
                if (img == null)
                {
                    return;
                }
                if (img.DateTaken == DateTime.MinValue)
                {
                    return;
                }

                using (var ctx = new TemporaryContext())
                {
                    FileInfoEx copy = ctx.GetFile();
                    file.CopyTo(copy.FullName, true);

                    using (
                        Image image =
                            Image.FromFile(copy.FullName)
                        )
                    {
                        using (var graphics = Graphics.FromImage(image))
                        {
                            graphics.InterpolationMode = InterpolationMode.HighQualityBicubic;
                            graphics.SmoothingMode = SmoothingMode.HighQuality;
                            graphics.PixelOffsetMode = PixelOffsetMode.HighQuality;
                            graphics.CompositingQuality = CompositingQuality.HighQuality;

                            OutputProfileChannel chan = this.OrderLine.OutputProfileChannel;
                            int FACTOR = (int) MeasureUtils.ConvertCmToPixel(0.1, chan.GetDpiX());

                            Font font = new Font("Arial", 5*FACTOR, GraphicsUnit.Pixel);
                            string dateTakenText = img.DateTaken.ToShortDateString() + " " + img.DateTaken.ToShortTimeString();
                            SizeF dateTakenSize = graphics.MeasureString(dateTakenText, font);
                            int padding = 7*FACTOR;
                            graphics.DrawString(dateTakenText, font, System.Drawing.Brushes.Crimson,
                                                new PointF(image.Width - dateTakenSize.Width - padding, image.Height - dateTakenSize.Height - padding));
                        }

                        image.Save(file.FullName, ImageFormat.Bmp);
                    }
                }
            }
            catch (Exception e)
            {
                LogManager.GetLogger(this).Error("Eccezione in ApplyDefaultImageCommands", e);
            }
        }

        /// <summary>
        /// Stamps DemoWatermark in crimson across the middle of the image for demo orders. The font
        /// height is a fifth of the smaller side, so a 1800 by 1200 image gets 240 px letters,
        /// centred in a rectangle that starts 25 px in. Unlike the other steps it has no catch, so
        /// a failure reaches DoCompose's error handling.
        /// </summary>
        private void AddDemoText(FileInfoEx file)
        {
            using (var ctx = new TemporaryContext())
            {
                FileInfoEx copy = ctx.GetFile();
                file.CopyTo(copy.FullName, true);
                using (var input = File.OpenRead(copy.FullName))
                {
                    Bitmap image = (Bitmap) Bitmap.FromStream(input);
                    try
                    {
                        // GDI+ cannot create a Graphics on indexed pixel formats. Any format other
                        // than 24-bit RGB is therefore first cloned to 24-bit RGB, and the
                        // original bitmap is released.
                        if (image.PixelFormat != PixelFormat.Format24bppRgb)
                        {
                            var rgbImage = image.Clone(new Rectangle(0, 0, image.Width, image.Height), PixelFormat.Format24bppRgb);
                            image.Dispose();
                            image = rgbImage;
                        }



                        using (var g = Graphics.FromImage(image))
                        {
                            var sf = new StringFormat
                                         {
                                             Alignment = StringAlignment.Center,
                                             LineAlignment = StringAlignment.Center
                                         };
                            float margin = 25;
                            g.DrawString(DemoWatermark,
                                         new Font("Times New Roman", Math.Min(image.Width, image.Height)/5, System.Drawing.FontStyle.Regular, GraphicsUnit.Pixel),
                                         System.Drawing.Brushes.Crimson,
                                         new RectangleF(margin, margin, image.Width - margin, image.Height - margin),
                                         sf);                            
                            // Saved inside the Graphics block while image still refers to the
                            // current bitmap. The finally block disposes that bitmap whether or
                            // not drawing succeeded.
                            image.Save(file.FullName, ImageFormat.Bmp);
                        }
                    }
                    finally
                    {
                        image.Dispose();
                    }
                }
            }
        }

        /// <summary>
        /// Converts the composed JPEG to the output colour profile chosen by GetColorProfile. The
        /// conversion gets the page's original photo when one is found, plus the profile's source
        /// colour context. Nothing happens when no profile applies; errors are logged and the file
        /// is left unchanged.
        /// </summary>
        private void ApplyColorProfile(FileInfoEx file)
        {
            try
            {
                FileInfoEx original = null;
                Uri colorProfileToUse = this.GetColorProfile();
                var sel = GetOrderLineImageByImageRefId(Session, this.SingleOrderLineImageKeyInThisPage);
                if (sel != null)
                {
                    original = sel.GetOriginalImageFile();
                }

                if (colorProfileToUse== null && original != null)
                {
                    bool isSrgb = ImagingUtils.sRGB(original.FullName);
                    if (!isSrgb)
                    {
                        new FileInfoEx(ResourceProviderUtils.GetFile(string.Format("ColorProfiles/{0}", "sRGB.icc")));
                    }
                }

                // Input and output are the same path, so the file is converted in place; a forced
                // garbage collection follows.
                if (colorProfileToUse !=null)
                {
                    OutputProfileChannel chan = this.OrderLine.OutputProfileChannel;
                    ImagingUtils.DoApplyColorProfileJpeg(file.FullName, file.FullName, original != null ? original.FullName : null,
                                                         chan.OutputProfile.GetSourceColorContextUri(),
                                                         colorProfileToUse);
                    CommonUtils.CollectGC();
                }
            }
            catch (Exception e)
            {
                LogManager.GetLogger(this).Error("Eccezione in ApplyColorProfile", e);
            }
        }

        /// <summary>
        /// Runs the output profile's default image commands on the composed file and re-saves it as
        /// JPEG at quality 90. Only profiles that ask for this on pages are affected, and an empty
        /// command list leaves the file alone.
        /// </summary>
        private void ApplyDefaultImageCommands(FileInfoEx file)
        {
            try
            {
                var opt = this.OrderLine.OutputProfileChannel.OutputProfile;
                if (opt != null)
                {
                    if (opt.HasToApplyDefaultImageCommandsOnPage == false)
                    {
                        return;
                    }
                    var commands = opt.GetDefaultImageCommands();
                    if (commands != null && commands.Count > 0)
                    {
                        using (IImage image = ImagingUtils.OpenImage(file.FullName))
                        {
                            image.ApplyCommands(commands);
                            image.Save(file.FullName, ImageFileFormat.Jpeg, 90);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                LogManager.GetLogger(this).Error("Eccezione in ApplyDefaultImageCommands", e);
            }
        }

        /// <summary>
        /// Loads the photos into the element tree through OrderPageCompositionHelper, bounded by
        /// maxImageSize and the given dpi. Any supplied images dictionary is passed along as is.
        /// </summary>
        private void ApplyImages(DependencyObject element, bool isPreview, Size maxImageSize, int dpiX, int dpiY, Dictionary<string, ImageSource> images = null)
        {
            OrderPageCompositionHelper.ApplyImages(element, this.OrderLine, isPreview,
                                                   false, maxImageSize, dpiX, dpiY, images);
        }

        /// <summary>
        /// Copies metadata from the original photo into the composed file. The first image control
        /// with the Default source names the photo by GlobalUniqueId. When that original exists and
        /// its content differs from the composed file, the composed file is re-saved with the
        /// original's metadata at the channel dpi and JPEG quality. Identical content is left as it
        /// is.
        /// </summary>
        private void ApplyMetadata(OutputProfileChannel channel, FileInfoEx file)
        {
            try
            {
                var vb = this.GetInnerElement(false);
                var allids = WindowsUtils.GetVisualChildren<PageImageControl>(vb).Where(x => x.PageImageSource == PageImageSource.Default).Select(x => x.ImageRefId).ToList();
                if (allids.Count > 0)
                {
                    var img =
                        this.OrderLine.Session.FindObject<OrderLineImage>(PersistentCriteriaEvaluationBehavior.InTransaction,
                                                                          new BinaryOperator("GlobalUniqueId", allids.First()));
                    if (img != null)
                    {
                        FileInfoEx fullFile = img.GetOriginalImageFile();
                        if (fullFile != null && fullFile.Exists && fullFile.EqualsByContent(file.FullName) == false)
                        {
                            using (IImage image = ImagingUtils.OpenImage(file.FullName))
                            {
                                image.SaveWithMetadata(fullFile.FullName, file.FullName, channel.GetDpiX(),
                                                       channel.GetDpiY(), channel.GetJpegQuality());
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                LogManager.GetLogger(this).Error("Eccezione in ApplyMetadata", e);
            }
        }

        /// <summary>
        /// Adds the channel's bleed margins around the image. Each side's bleed, in WPF units, is
        /// converted to pixels with the dpi of its axis. The image is opened only when at least one
        /// side is positive, and the result is saved as JPEG at quality 90.
        /// </summary>
        private void ApplyOutputProfileChannelBleed(FileInfoEx file)
        {
            try
            {
                OutputProfileChannel chan = this.OrderLine.OutputProfileChannel;
                if (chan != null)
                {
                    var values = new double[]
                                     {
                                         chan.BleedLeft, chan.BleedTop, chan.BleedRight, chan.BleedBottom
                                     };
                    if (values.Any(x => x > 0))
                    {
                        Size size = ImagingUtils.GetImageSizeInPixel(file.FullName);
                        int left = (int)MeasureUtils.ConvertPxToPixel(chan.BleedLeft, chan.GetDpiX());
                        int top = (int)MeasureUtils.ConvertPxToPixel(chan.BleedTop, chan.GetDpiY());
                        int right = (int)MeasureUtils.ConvertPxToPixel(chan.BleedRight, chan.GetDpiX());
                        int bottom = (int)MeasureUtils.ConvertPxToPixel(chan.BleedBottom, chan.GetDpiY());

                        using (IImage image = ImagingUtils.OpenImage(file.FullName))
                        {
                            image.ApplyBorders(top, left, bottom, right, true);
                            image.Save(file.FullName, ImageFileFormat.Jpeg, 90);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                LogManager.GetLogger(this).Error("Eccezione in ApplyOutputProfileChannelBleed", e);
            }
        }

        /// <summary>
        /// Adds the channel's safe padding. The channel computes it in pixels from the image's
        /// current size, so the result depends on the steps that ran before. When no side is above
        /// zero the file is not rewritten.
        /// </summary>
        private void ApplyOutputProfileChannelSafePagePadding(FileInfoEx file)
        {
            try
            {
                OutputProfileChannel chan = this.OrderLine.OutputProfileChannel;
                if (chan != null)
                {
                    Size size = ImagingUtils.GetImageSizeInPixel(file.FullName);
                    Thickness t = chan.GetSafePagePaddingInPixel((int)size.Width, (int)size.Height);
                    if (t.Top > 0 || t.Left > 0 || t.Right > 0 || t.Bottom > 0)
                    {
                        using (IImage image = ImagingUtils.OpenImage(file.FullName))
                        {
                            image.ApplyBorders((int)t.Top, (int)t.Left, (int)t.Bottom, (int)t.Right, false);
                            image.Save(file.FullName, ImageFileFormat.Jpeg, 90);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                LogManager.GetLogger(this).Error("Eccezione in ApplyOutputProfileChannelSafePagePadding", e);
            }
        }

        /// <summary>
        /// Overlays the RawLayers files on the composed image in list order, each stretched over
        /// the whole image, so later layers cover earlier ones. Names that do not exist under the
        /// order's full images directory are skipped, and with none left the file is not touched.
        /// The result is saved as BMP.
        /// </summary>
        private void ApplyRawLayers(FileInfoEx file)
        {
            try
            {
                if (this.RawLayers.IsNullOrEmpty())
                {
                    return;
                }
                var layers = new List<FileInfoEx>();
                foreach (var rel in this.RawLayers.Split(','))
                {
                    FileInfoEx layer = this.OrderLine.Order.FullImagesDirectory.GetChildFile(rel);
                    if (layer.Exists)
                    {
                        layers.Add(layer);
                    }
                }

                if (layers.Count == 0)
                {
                    return;
                }

                using (var ctx = new TemporaryContext())
                {
                    FileInfoEx copy = ctx.GetFile();
                    file.CopyTo(copy.FullName, true);

                    using (var input = File.OpenRead(copy.FullName))
                    using (Image image = Image.FromStream(input))
                    using (var graphics = Graphics.FromImage(image))
                    {
                        graphics.InterpolationMode = InterpolationMode.HighQualityBicubic;
                        graphics.SmoothingMode = SmoothingMode.HighQuality;
                        graphics.PixelOffsetMode = PixelOffsetMode.HighQuality;
                        graphics.CompositingQuality = CompositingQuality.HighQuality;

                        foreach (var layer in layers)
                        {
                            using (var img = Image.FromFile(layer.FullName))
                            {
                                graphics.DrawImage(img, new Rectangle(0, 0, image.Width, image.Height));
                            }
                        }
                        image.Save(file.FullName, ImageFormat.Bmp);
                    }
                }

            }
            catch (Exception e)
            {
                LogManager.GetLogger(this).Error("Eccezione sul testo", e);
            }
        }

        /// <summary>
        /// Burns the Texts overlay into the composed file. The image's pixel size is converted to
        /// WPF units with the channel dpi, and GetTextsControl builds the text canvas for that
        /// size. The canvas is rendered to a PNG at the same dpi, drawn over the whole image and
        /// saved as BMP. Malformed Texts XML is logged and the file is left unchanged.
        /// </summary>
        private void ApplyTexts(FileInfoEx file)
        {
            try
            {
                using (var ctx = new TemporaryContext())
                {
                    var texts = XElement.Parse(Texts);
                    FileInfoEx copy = ctx.GetFile();
                    file.CopyTo(copy.FullName, true);
                    using (var input = File.OpenRead(copy.FullName))
                    using (Image image = Image.FromStream(input))
                    using (var graphics = Graphics.FromImage(image))
                    {
                        graphics.InterpolationMode = InterpolationMode.HighQualityBicubic;
                        graphics.SmoothingMode = SmoothingMode.HighQuality;
                        graphics.PixelOffsetMode = PixelOffsetMode.HighQuality;
                        graphics.CompositingQuality = CompositingQuality.HighQuality;

                        var dpix = this.OrderLine.OutputProfileChannel.GetDpiX();
                        var dpiy = this.OrderLine.OutputProfileChannel.GetDpiY();
                        var elem = GetTextsControl(texts,
                                              MeasureUtils.ConvertPixelToPx(image.Width, dpix),
                                              MeasureUtils.ConvertPixelToPx(image.Height, dpiy));
                        if (elem != null)
                        {
                            FileInfoEx tfile = ctx.GetFile();
                            elem.SaveToFileAsPng(dpix, dpiy, tfile.FullName);
                            using (var img = Image.FromFile(tfile.FullName))
                            {
                                graphics.DrawImage(img, new Rectangle(0, 0, image.Width, image.Height));
                            }
                            image.Save(file.FullName, ImageFormat.Bmp);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                LogManager.GetLogger(this).Error("Eccezione sul testo", e);
            }
        }

        /// <summary>
        /// Renders each Page listed in FlexyLayoutXml from the order line's flexy composition and
        /// joins them into one BMP. Orientation Horizontal places pages side by side; any other
        /// value stacks them. Id indexes the composition's pages, and an optional Angle rotates a
        /// page before it is placed. All pages are rendered at this page's GetElementSize. Example:
        /// two 1200 by 1800 pages give 2400 by 1800 side by side, or 1200 by 3600 stacked.
        /// </summary>
        private void ComposeUsingCombinedFlexyPages(FileInfoEx file, Size channelMaxSize, int dpiX, int dpiY)
        {
                FlexyComposition flexyComposition = this.OrderLine.GetFlexyComposition();

                var xmlElement = XElement.Parse(this.FlexyLayoutXml);
                var imageList = new List<FileInfoEx>();
                // A missing Orientation attribute makes .Value throw, which ends the composition
                // in DoCompose's error page.
                bool orientation =
                    xmlElement.Attribute("Orientation").Value.Equals("Horizontal", StringComparison.OrdinalIgnoreCase);
                int maxWidth = 0, maxHeight = 0;
                using (TemporaryContext tctx = new TemporaryContext())
                {
                    foreach (var pageElement in xmlElement.Descendants("Page"))
                    {
                        FileInfoEx img = tctx.GetFile();
                        imageList.Add(img);

                        int pageid = Convert.ToInt32(pageElement.Attribute("Id").Value);
                        int angle = Convert.ToInt32(pageElement.GetAttributeValueOrDefault("Angle", 0));
                        // Id must be a valid index into the composition's pages. The angle is read
                        // as an integer, and 0 skips the rotation.
                        var page = flexyComposition.Pages[pageid];
                        var channelSuggestedSize0 = GetElementSize(channelMaxSize);
                        var size = new Size(
                            (int)
                            MeasureUtils.ConvertPxToPixel(channelSuggestedSize0.Width,
                                                          dpiX),
                            (int)
                            MeasureUtils.ConvertPxToPixel(channelSuggestedSize0.Height,
                                                          dpiY));


                        page.RenderToFile(
                            img.FullName,
                            channelSuggestedSize0,
                            dpiX,
                            dpiY,
                            100);
                        if (angle != 0)
                        {
                            using (var idFile = ImagingUtils.OpenImage(img.FullName))
                            {
                                idFile.Rotate(angle);
                                idFile.Save(img.FullName, ImageFileFormat.Jpeg, 90);
                            }
                        }

                        var dimension = ImagingUtils.GetImageSizeInPixel(img.FullName);
                        // Sizes are measured after rotation, so a rotated page contributes its
                        // turned dimensions to the totals.
                        if (orientation)
                        {
                            maxWidth += (int) dimension.Width;
                            maxHeight = Math.Max(maxHeight, (int) dimension.Height);
                        }
                        else
                        {
                            maxWidth = Math.Max(maxWidth, (int)dimension.Width);
                            maxHeight += (int)dimension.Height;
                        }
                    }

                    // The output is 24-bit RGB sized to the summed page dimensions, so every page
                    // fits without scaling.
                    using (Bitmap fullImage = new Bitmap(maxWidth, maxHeight, PixelFormat.Format24bppRgb))
                    {
                        using (Graphics graphics = Graphics.FromImage(fullImage))
                        {
                            graphics.InterpolationMode = InterpolationMode.HighQualityBicubic;
                            graphics.SmoothingMode = SmoothingMode.HighQuality;
                            graphics.PixelOffsetMode = PixelOffsetMode.HighQuality;
                            graphics.CompositingQuality = CompositingQuality.HighQuality;

                            // Areas not covered by a page, such as below a shorter page in a
                            // horizontal row, stay white.
                            graphics.Clear(Color.White);

                            int x = 0, y = 0;
                            foreach (var img in imageList)
                            {
                                using (Image img2 = Image.FromFile(img.FullName))
                                {
                                    graphics.FillRectangle(System.Drawing.Brushes.Black, x, y, img2.Width, img2.Height);
                                    graphics.DrawImage(img2, x, y, img2.Width, img2.Height);
                                    if (orientation)
                                    {
                                        x += img2.Width;
                                    }
                                    else
                                    {
                                        y += img2.Height;
                                    }
                                }
                            }
                        }
                        fullImage.Save(file.FullName, ImageFormat.Bmp);
                    }
                }
        }

        /// <summary>
        /// Renders the flexy page at this page's Position straight into the file, at the size from
        /// GetElementSize and the given dpi and quality. The time taken is logged under the
        /// Performance logger.
        /// </summary>
        private void ComposeUsingFlexy(FileInfoEx file, Size channelMaxSize, int dpiX, int dpiY, int quality)
        {
            FlexyComposition flexyComposition = this.OrderLine.GetFlexyComposition();

            var page = flexyComposition.Pages[this.Position];
            var channelSuggestedSize0 = GetElementSize(channelMaxSize);
            var suggestedSize0 = channelSuggestedSize0;
            var maxSize = new Size(
                (int)
                MeasureUtils.ConvertPxToPixel(suggestedSize0.Width,
                                              dpiX),
                (int)
                MeasureUtils.ConvertPxToPixel(suggestedSize0.Height,
                                              dpiY));
            var size = new Size(
                (int)
                MeasureUtils.ConvertPxToPixel(channelSuggestedSize0.Width,
                                              dpiX),
                (int)
                MeasureUtils.ConvertPxToPixel(channelSuggestedSize0.Height,
                                              dpiY));
            Stopwatch sw = Stopwatch.StartNew();
            page.RenderToFile(
                file.FullName,
                channelSuggestedSize0,
                dpiX,
                dpiY,
                quality);
            sw.Stop();
            LogManager.GetLogger("Performance").Info("ComposeUsingFlexy", LogParams.Add("Duration", sw.ElapsedMilliseconds));
        }

        /// <summary>
        /// Produces the page from a single photo without WPF. The photo is found by GlobalUniqueId
        /// from the control's ImageRefId, and when none matches, fileOut is not written. Either the
        /// compositing file is copied as is, or an ImagePreparer crops, rotates, applies commands
        /// and scales it to the channel size in pixels. The preparer writes a JPEG at the channel
        /// dpi and quality.
        /// </summary>
        private void ComposeWithImaging(PageImageControl pageImageControl, FileInfoEx fileOut)
        {
            bool isImageWellKnown = false;
            string imageRefId = pageImageControl.ImageRefId;
            OrderLineImage image =
                this.OrderLine.Session.FindObject<OrderLineImage>(PersistentCriteriaEvaluationBehavior.InTransaction,
                                                                  new BinaryOperator("GlobalUniqueId", imageRefId));
            if (image != null)
            {
                FileInfoEx imageFileSource = image.GetOriginalImageFile();
                if (imageFileSource != null)
                {
                    var sz = ImagingUtils.GetImageSizeInPixel(imageFileSource.FullName);
                    // Originals larger than 5000 pixels on either side turn on the preparer's
                    // CanOptimize.
                    if (sz.Width > 5000 || sz.Height > 5000)
                    {
                        isImageWellKnown = true;
                    }
                }

                OutputProfileChannel channel = this.OrderLine.OutputProfileChannel;
                OutputProfile profile = this.OrderLine.OutputProfileChannel.OutputProfile;
                // The channel's minimum width and height serve as the default size passed to
                // GetElementSize.
                Size maxPageSize = new Size(this.OrderLine.OutputProfileChannel.MinWidth, this.OrderLine.OutputProfileChannel.MinHeight);
                Size elemSize = this.GetElementSize(maxPageSize);
                Size channelTargetSize =
                    new Size(MeasureUtils.ConvertPxToPixel(elemSize.Width, channel.GetDpiX()),
                             MeasureUtils.ConvertPxToPixel(elemSize.Height, channel.GetDpiY()));
                FileInfoEx compositingFile = image.GetImageFilePub(elemSize);
                Size originalImageSizePixel = new Size(image.Width, image.Height);
                Rect imageCropRect = Rect.Empty;
                // A stored crop is used only when its origin is not negative and its size is
                // positive; otherwise imageCropRect stays empty.
                if (image.CropX >= 0 && image.CropY >= 0 && image.CropWidth > 0 && image.CropHeight > 0)
                {
                    imageCropRect = new Rect((double) image.CropX, (double) image.CropY, (double) image.CropWidth,
                                             (double) image.CropHeight);
                }

                bool isOriginalSelectedAsSource = false;
                var fillImageDefault = profile.GetFillImageBehaviour();
                // Cropping is used when the profile always crops, or when it crops only after
                // changes and this photo's default crop was changed. applyCrop additionally needs
                // the photo's own ApplyCrop flag.
                var useCrop = fillImageDefault == FillImageBehaviour.Crop || (fillImageDefault == FillImageBehaviour.CropOnlyIfChanged && image.IsDefaultCropChanged);
                var applyCrop = image.ApplyCrop && useCrop;
                var hasLimits = channel.CanReduce() || channel.CanEnlarge();
                var hasModifications =
                    image.FineRotationAngle != 0 ||
                    !string.IsNullOrEmpty(image.Commands) ||
                    hasLimits ||
                    channel.HasToApplyModifications(image);
                var isFreeCrop = image.IsFreeCrop;
                // The source is copied untouched only when nothing needs changing: no fine
                // rotation, commands, size limits or channel modifications. In addition, either
                // the photo wants a crop that is not used, or it wants no crop and the profile
                // adds no white borders. A full composition always cancels the copy.
                if (hasModifications == false)
                {
                    if (image.ApplyCrop)
                    {
                        if (!useCrop)
                        {
                            isOriginalSelectedAsSource = true;
                        }
                    }
                    else if (!profile.ApplyWhiteBorders())
                    {
                        isOriginalSelectedAsSource = true;
                    }
                }
                bool full = IsFullCompositionRequired();
                if (full)
                {
                    isOriginalSelectedAsSource = false;
                }
                if (isOriginalSelectedAsSource)
                {
                    compositingFile.CopyTo(fileOut.FullName, true);
                    return;
                }
                else
                {
                    var ip = new ImagePreparer(compositingFile.FullName,originalImageSizePixel)
                                 {
                                     CropRect = Rect.Empty,
                                     Angle = (int) image.Angle,
                                     FineRotationAngle = (int)image.FineRotationAngle,
                                     DestinationSize = channelTargetSize,
                                     CanReduce = channel.CanReduce(),
                                     CanEnlarge = channel.CanEnlarge(),
                                     CopyMetadata = false,
                                     AdjustOrientation = OrderLine.Product.CanChangeCropOrientation(),
                                     CanOptimize = isImageWellKnown
                                 };
                    // A date stamp lets the preparer both reduce and enlarge, whatever the channel
                    // allows.
                    if (this.PrintDateStamp)
                    {
                        ip.CanReduce = true;
                        ip.CanEnlarge = true;
                    }
                    ip.Commands.AddRange(ImageCommandUtils.ConvertStringToCommands(image.Commands));
                    // Fill mode. With a crop to apply, or a full composition, the crop rectangle
                    // is scaled uniformly. Otherwise the destination grows to the photo's outer
                    // size around the target, and the photo fills it. Free crops then switch to no
                    // stretch when white borders apply, or to fill otherwise.
                    if (UniformToFill)
                    {
                        if (applyCrop || full)
                        {
                            ip.CropRect = imageCropRect;
                            ip.Stretch = ImagePreparerStretch.Uniform;
                        }
                        else
                        {
                            ip.DestinationSize = originalImageSizePixel.GetOuterSize(channelTargetSize);
                            ip.Stretch = ImagePreparerStretch.UniformToFill;
                        }
                        if (isFreeCrop)
                        {
                            if (profile.ApplyWhiteBorders() || full || this.OrderLine.Product.AlwaysApplyWhiteBorders())
                            {
                                ip.Stretch = ImagePreparerStretch.None;
                            }
                            else
                            {
                                ip.Stretch = ImagePreparerStretch.UniformToFill;
                            }
                        }
                    }
                    else
                    {
                        // Fit mode. When white borders apply, the image keeps its size and may
                        // only be reduced, rather than being stretched; otherwise it fills.
                        if (profile.ApplyWhiteBorders() || full || this.OrderLine.Product.AlwaysApplyWhiteBorders())
                        {
                            ip.Stretch = ImagePreparerStretch.None;
                            ip.CanReduce = true;
                        }
                        else
                        {
                            ip.Stretch = ImagePreparerStretch.UniformToFill;
                        }
                    }

                    try
                    {
                        // After any failure the preparation runs once more with CanOptimize on,
                        // following a garbage collection. A second failure propagates to
                        // DoCompose.
                        ip.PrepareToFile(fileOut.FullName, channel.GetDpiX(), channel.GetDpiY(), channel.GetJpegQuality(), ImageFileFormat.Jpeg);
                    }
                    catch 
                    {
                        ip.CanOptimize = true;
                        CommonUtils.CollectGC();
                        ip.PrepareToFile(fileOut.FullName, channel.GetDpiX(), channel.GetDpiY(), channel.GetJpegQuality(), ImageFileFormat.Jpeg);
                    }
                }
            }
        }

        /// <summary>
        /// Produces the printable file for this page; Compose returns the one already cached. Once
        /// the composed file exists it is returned as is, so changing a page's settings has no
        /// effect until that file is removed. Steps run in a fixed order: base image, margin, texts, raw
        /// layers, product post-processing, demo watermark, rotation, colour profile, default
        /// commands, date stamp, caption, safe padding, then bleed.
        /// </summary>
        private FileInfoEx DoCompose()
        {
            // Length of the source photo or of freshly rendered output. At the end, a composed
            // file of a different length counts as changed and is converted or given metadata.
            long fullLength = 0;
            using (var tctx = new TemporaryContext())
            {
                // For single-photo pages the original's length is remembered, and the photo's
                // Texts replace the page's own. The texts drawn later are therefore the photo's.
                if (this.SingleOrderLineImageKeyInThisPage.HasContent())
                {
                    var singleImage =
                        this.OrderLine.Images.FirstOrDefault(
                            x => x.FlexyImageRefId == this.SingleOrderLineImageKeyInThisPage);
                    if (singleImage != null)
                    {
                        var full = singleImage.GetOriginalImageFile();
                        if (full != null && full.Exists)
                        {
                            fullLength = full.Length;
                        }
                        this.Texts = singleImage.Texts;
                    }
                }
                // Every step below writes and rewrites this one temporary file; it is copied to
                // ComposedFile only at the very end.
                FileInfoEx file = tctx.GetFile();
                {
                    // The forced garbage collection before composing is skipped only when the IXVONO
                    // helper reports ID-plus printers only.
                    var forceClean = true;
                    if (IxvonoHelper.RequiresOnlyAlviVikPrinters)
                        forceClean = false;
                    if (forceClean)
                        CommonUtils.CollectGC();
                }

                OutputProfileChannel chan = this.OrderLine.OutputProfileChannel;
                OutputProfile profile = chan.OutputProfile;
                Product prod = this.OrderLine.Product;
                bool oriented = false;
                // The channel maximum, in WPF units, is both the target size for the renderers and
                // the orientation reference for the rotation check.
                Size suggestedSize0 = new Size(chan.MaxWidth, chan.MaxHeight);
                try
                {
                    string captionText = string.Empty;
                    // Pages flagged with no image become a white bitmap of the channel's maximum
                    // pixel size.
                    if (this.IsNoImage)
                    {
                        using (var bitmap = new Bitmap((int)chan.MaxWidthInPixels, (int)chan.MaxHeightInPixels))
                        using (var g = Graphics.FromImage(bitmap))
                        {
                            g.Clear(Color.White);
                            bitmap.Save(file.FullName);
                        }
                    }
                    else
                    {
                        // Renderer order: combined flexy pages first, then the order line's flexy
                        // composition, then the layout-based paths.
                        if (!string.IsNullOrEmpty(this.FlexyLayoutXml))
                        {
                            ComposeUsingCombinedFlexyPages(file, suggestedSize0, chan.GetDpiX(), chan.GetDpiY());
                        }
                        else if (!string.IsNullOrEmpty(this.OrderLine.FlexyCompositionXml))
                        {
                            ComposeUsingFlexy(file, suggestedSize0, chan.GetDpiX(), chan.GetDpiY(),
                                                     chan.GetJpegQuality());
                            // The flexy output becomes the reference length, so it is not
                            // re-encoded unless a later step changes it.
                            fullLength = file.Length;
                        }
                        else
                        {
                            //Repair per i meticci
                            try
                            {
                                // For orders flagged IsFromSelvaLor, a source photo whose content
                                // is not JPEG is converted in place into a flattened JPEG at the
                                // channel quality. A failure is logged and composition carries on.
                                if (this.OrderLine.Order.IsFromSelvaLor)
                                {
                                    var image = this.GetSingleOrderLineImageInThisPage();
                                    if (image != null)
                                    {
                                        var src = image.GetOriginalImageFile();
                                        if (src != null && src.Exists &&
                                            ImagingUtils.ContainsJpegHeader(src.FullName) == false)
                                        {
                                            ImagingUtils.Magick(src.FullName, "jpg:" + src.FullName,
                                                                new List<string>()
                                                                    {
                                                                        "-flatten -quality " +
                                                                        chan.GetJpegQuality()
                                                                    });
                                        }
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                LogManager.GenericLogger.Error(ex);
                            }

                            FrameworkElement fm = this.GetInnerElement(false);
                            // Only a layout whose root is itself a PageImageControl counts as a
                            // single-image page; for any other root, pic is null.
                            var pic = fm as PageImageControl;
                            if (pic != null && this.OrderLine.Images != null)
                            {
                                // The caption text comes from the order line image whose
                                // GlobalUniqueId string equals the control's ImageRefId, and is
                                // passed to AddCaption later.
                                var img =
                                    this.OrderLine.Images.FirstOrDefault(
                                        x =>
                                        x.GlobalUniqueId.ToString() ==
                                        pic.ImageRefId);
                                if (img != null)
                                {
                                    captionText = img.CaptionText;
                                }
                            }
                            Thickness pad = this.GetPagePadding();
                            // Direct image preparation handles a single image without orientation
                            // adjustment in two cases: when the product adds no padding, or when
                            // crop info is present even with padding.
                            if (pic != null && pad.Left == 0 && pad.Right == 0 && pad.Top == 0 &&
                                pad.Bottom == 0 && pic.AdjustOrientation == false)
                            {
                                ComposeWithImaging(pic, file);
                            }
                            else if (pic != null && pic.AdjustOrientation == false &&
                                     this.ImageCropInfo.HasContent())
                            {
                                ComposeWithImaging(pic, file);
                            }
                            else
                            {
                                // Otherwise GDI+ composition handles a single image without
                                // orientation adjustment, passport photos that are not sent online
                                // or by email, and layouts that contain a Frame-sourced image.
                                // Passport photos sent online or by email always go through the
                                // WPF render, even when they are single images.
                                bool fall2 = false;
                                if (pic != null && pic.AdjustOrientation == false)
                                {
                                    fall2 = true;
                                }
                                if (this.OrderLine.Product != null &&
                                    this.OrderLine.Product.IsPassportPhoto)
                                {
                                    var order = this.OrderLine.Order;
                                    if (order.OnlinePassport ||
                                        order.SendPassportPhotosViaEmail)
                                    {
                                        fall2 = false;
                                    }
                                    else
                                    {
                                        fall2 = true;
                                    }
                                }
                                else if (
                                    WindowsUtils.GetVisualChildren<PageImageControl>(fm)
                                        .Any(x => x.PageImageSource == PageImageSource.Frame)
                                    )
                                {
                                    fall2 = true;
                                }
                                if (fall2)
                                {
                                    var gpi = new OrderPageGdiPlusComposer(this, fm,
                                                                           suggestedSize0,
                                                                           chan.GetDpiX(),
                                                                           chan.GetDpiY())
                                                  {
                                                      Padding = pad
                                                  };
                                    gpi.ComposeToFile(file);
                                }
                                else
                                {
                                    // WPF path: the element tree is rendered to BMP at the channel
                                    // dpi, then the reference is dropped and a garbage collection
                                    // is forced.
                                    var elem = this.GetElement(false, suggestedSize0,
                                                               chan.GetDpiX(),
                                                               chan.GetDpiY());
                                    WindowsUtils.SaveToFileAsBmp(elem, chan.GetDpiX(),
                                                                 chan.GetDpiY(), file.FullName);
                                    elem = null;
                                    CommonUtils.CollectGC();
                                }
                                // Only these two render paths get the orientation check further
                                // down; flexy output and direct preparation output are taken as
                                // they are.
                                oriented = true;
                            }
                        }
                    }

                    // Shrinks the image into a white border of PercMargin percent. For 3000 by
                    // 2000 pixels at 10 percent the inner size is 2700 by 1800, so 150 px go on
                    // the left and right and 100 px on the top and bottom.
                    if (this.PercMargin > 0)
                    {
                        using (var image = ImagingUtils.OpenImage(file.FullName))
                        {
                            var height2 = Convert.ToInt32((image.PixelHeight) * (100 - this.PercMargin) / 100.0);
                            var width2 = Convert.ToInt32((image.PixelWidth) * (100 - this.PercMargin) / 100.0);
                            var topbottom = ((image.PixelHeight) - height2) / 2;
                            var rightleft = ((image.PixelWidth) - width2) / 2;
                            image.ApplyBorders(topbottom, rightleft, topbottom, rightleft, false);
                            image.Save(file.FullName, ImageFileFormat.Jpeg, 90);
                        }
                    }
                    if (!string.IsNullOrEmpty(this.Texts))
                    {
                        this.ApplyTexts(file);
                    }
                    if (!string.IsNullOrEmpty(this.RawLayers))
                    {
                        this.ApplyRawLayers(file);
                    }
                    // The file is hashed before and after the product's post-compose hooks. If the
                    // hooks changed it, its new length becomes the reference, so their output
                    // alone does not count as an additional change.
                    var hash1 = file.Hash();
                    prod.PostCompose(this.OrderLine, file);
                    prod.PostComposePage(this, file);
                    if (!string.Equals(hash1, file.Hash(), StringComparison.OrdinalIgnoreCase))
                    {
                        fullLength = file.Length;
                    }
                    if (this.OrderLine.Order.IsDemo)
                    {
                        this.AddDemoText(file);
                    }
                    // A rendered page whose orientation differs from the channel maximum is turned
                    // by 90 degrees and saved as JPEG at quality 90.
                    if (oriented && file.Exists)
                    {
                        //Check dimensioni
                        Size sizeInPixel = ImagingUtils.GetImageSizeInPixel(file.FullName);
                        if (SizeUtils.HaveSameOrientations(suggestedSize0,
                                                           new Size(sizeInPixel.Width, sizeInPixel.Height)) ==
                            false)
                        {
                            using (var newimage = ImagingUtils.OpenImage(file.FullName))
                            {
                                newimage.Rotate(90);
                                newimage.Save(file.FullName, ImageFileFormat.Jpeg, 90);
                            }
                        }
                    }
                    this.ApplyColorProfile(file);
                    // With the fix enabled, a JPEG is stripped of its metadata into a new file
                    // next to it. The bundled sRGB profile is then embedded, and the result is
                    // copied back over the file.
                    if (profile.ApplyColorProfileFix)
                    {
                        if (ImagingUtils.ContainsJpegHeader(file.FullName))
                        {
                            var ic1 = new FileInfoEx(ResourceProviderUtils.GetFile(string.Format("ColorProfiles/{0}", "sRGB.icc")));
                            var pstrip = file.Parent.GetUniqueChildFile(Guid.NewGuid().ToString() + ".jpg");
                            ImagingUtils.Magick(file.FullName, pstrip.FullName, new List<string>() {"-strip"});
                            ImagingUtils.Magick(pstrip.FullName, pstrip.FullName,
                                                new List<string>() {string.Format("-profile \"{0}\"", ic1.FullName)});
                            pstrip.CopyTo(file.FullName, true);
                        }
                    }
                    this.ApplyDefaultImageCommands(file);
                    this.AddDateStamp(file);
                    this.AddCaption(file, captionText);
                    this.ApplyOutputProfileChannelSafePagePadding(file);
                    this.ApplyOutputProfileChannelBleed(file);
                    // Any step that changed the byte length since the reference counts as a
                    // change. Either that or ConvertEverythingToJpeg triggers metadata copying,
                    // when the profile preserves metadata, and conversion of non-JPEG content,
                    // such as the BMP written by the GDI+ steps, to a flattened JPEG.
                    bool additionalChange = !file.Length.Equals(fullLength);
                    if (profile.ConvertEverythingToJpeg || additionalChange)
                    {
                        if (profile.PreserveMetadata)
                        {
                            this.ApplyMetadata(chan, file);
                        }
                        if (ImagingUtils.ContainsJpegHeader(file.FullName) == false)
                        {
                            ImagingUtils.Magick(file.FullName, "jpg:" + file.FullName,
                                                new List<string>() {"-flatten -quality " + chan.GetJpegQuality()});
                        }
                    }
                    this.HasCompositionError = false;
                }
                catch (Exception ex)
                {
                    // Out-of-memory and argument errors are rethrown while the order is not
                    // flagged with OutOfMemoryException, so the caller can try again. In that case
                    // nothing is copied to ComposedFile.
                    CommonUtils.CollectGC();
                    if (ex is OutOfMemoryException || ex is ArgumentException)
                    {
                        if (this.OrderLine.Order.OutOfMemoryException == false)
                        {
                            //riprovo
                            throw;
                        }
                    }
                    LogManager.GetLogger(this).Error("Eccezione nella composizione della pagina", ex);
                    // Other failures, and the same errors once the order is flagged, produce an
                    // error page at the channel's maximum size. It lists the file name, exception
                    // type, message and failing method, and is saved in place of the composition.
                    var tb = new TextBlock()
                                 {
                                     TextWrapping = TextWrapping.Wrap,
                                     Background = Brushes.White,
                                     Foreground = Brushes.Black,
                                     Padding = new Thickness(10),
                                     Height = chan.MaxHeight,
                                     Width =  chan.MaxWidth,
                                     Text = String.Join(Environment.NewLine, new object[]
                                                                                 {
                                                                                     "Errore nel file " +
                                                                                     this.FileName,
                                                                                     ex.GetType().FullName,
                                                                                     ex.Message,
                                                                                     ex.TargetSite
                                                                                 })
                                 };
                    this.HasCompositionError = true;
                    tb.SaveToFile(chan.GetDpiX(), chan.GetDpiY(), file.FullName, 90);
                }
                // Both success and the error page end here. An error page is therefore cached as
                // the composed file, and Compose keeps returning it until the file is removed.
                file.CopyThroughtTo(this.ComposedFile.FullName);
                return this.ComposedFile;
            }
        }

        /// <summary>
        /// Parses the Background XAML into a new object, or returns the white brush when none is
        /// stored.
        /// </summary>
        private DependencyObject GetBackground()
        {
            if (!string.IsNullOrEmpty(this.Background))
            {
                return XamlUtils.ConvertStringToObject<DependencyObject>(this.Background);
            }
            return Brushes.White;
        }

        /// <summary>
        /// Picks the output colour profile. It starts with the channel's profile for this order
        /// line, which the photo's own ColorProfileToUse replaces when set; if still empty, the
        /// output profile's is used. A named profile is looked up in the repository's colour
        /// profiles folder, and null is returned if that file is absent. Only when no name was
        /// found at all is the channel's default profile taken from bundled resources.
        /// </summary>
        private Uri GetColorProfile()
        {
            string colorProfile = this.OrderLine.OutputProfileChannel.GetColorProfile(this.OrderLine);
            var img = this.GetSingleOrderLineImageInThisPage();
            if (img != null && img.ColorProfileToUse.HasContent())
            {
                colorProfile = img.ColorProfileToUse;
            }
            if (string.IsNullOrEmpty(colorProfile))
            {
                colorProfile = this.OrderLine.OutputProfileChannel.OutputProfile.GetColorProfile(this.OrderLine);
            }
            if (!string.IsNullOrEmpty(colorProfile))
            {
                FileInfoEx file = DiLandRepository.Current.ColorProfilesDirectory.GetChildFile(colorProfile);
                if (file.Exists)
                {
                    return new Uri(file.FullName, UriKind.Absolute);
                }
            }
            else
            {
                string colorProfileName = this.OrderLine.OutputProfileChannel.GetDefaultColorProfileName(this.OrderLine);
                if (!string.IsNullOrEmpty(colorProfileName))
                {
                    string path = ResourceProviderUtils.GetFile(string.Format("ColorProfiles/{0}", colorProfileName));
                    if (!string.IsNullOrEmpty(path) && File.Exists(path))
                    {
                        return new Uri(path, UriKind.Absolute);
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Product padding for this page's position. GetElement2 uses it as the content margin, and
        /// DoCompose uses it to choose the renderer.
        /// </summary>
        private Thickness GetPagePadding()
        {
            return this.OrderLine.Product.GetPagePadding(Position);
        }

        /// <summary>
        /// Builds a Canvas of the given size that holds one rotated, stretched TextBlock per
        /// descendant element of node. Positions and heights are in the coordinate space set by
        /// node's Width attribute and are scaled by width over that base. Example: with a base of
        /// 1000 and width 500, X 200 becomes 100 and Height 40 becomes 20. Each Viewbox scales its
        /// text to the computed height and rotates it around its centre by Angle.
        /// </summary>
        private FrameworkElement GetTextsControl(XElement node, double width, double height)
        {
            Canvas canvas = new Canvas
                                {
                                    Width = width,
                                    Height = height
                                };
            double baseWidth = XmlConvert.ToDouble(node.GetAttributeValueOrDefault("Width", "0"));
            XmlConvert.ToDouble(node.GetAttributeValueOrDefault("Height", "0"));
            foreach (XElement element in node.Descendants())
            {
                string text = element.GetAttributeValueOrDefault("Text", string.Empty);
                double angle = XmlConvert.ToDouble(element.GetAttributeValueOrDefault("Angle", "0"));
                double left = XmlConvert.ToDouble(element.GetAttributeValueOrDefault("X", "0"));
                double top = XmlConvert.ToDouble(element.GetAttributeValueOrDefault("Y", "0"));
                double textHeight = XmlConvert.ToDouble(element.GetAttributeValueOrDefault("Height", "0"));
                var ff = element.GetAttributeValueOrDefault("FontFamily", "Arial").GetFontFamily();
                // Colours, weights and styles go through WPF's invariant converters. TextAlignment
                // is parsed by exact enum name, so an unknown value throws.
                var fg =
                    (Brush)new BrushConverter().ConvertFromInvariantString(element.GetAttributeValueOrDefault("Foreground", "Black"));
                var fw =
                    (FontWeight)
                    new FontWeightConverter().ConvertFromInvariantString(element.GetAttributeValueOrDefault("FontWeight", "Normal"));
                var fs =
                    (FontStyle)
                    new FontStyleConverter().ConvertFromInvariantString(element.GetAttributeValueOrDefault("FontStyle", "Normal"));
                var ta = (TextAlignment)Enum.Parse(typeof(TextAlignment), element.GetAttributeValueOrDefault("TextAlignment", "Left"));
                var viewbox = new Viewbox
                                  {
                                      Child = new TextBlock {Text = text, Foreground = fg, FontFamily = ff, FontWeight = fw, FontStyle = fs, TextAlignment = ta}
                                  };
                viewbox.RenderTransformOrigin = new System.Windows.Point(0.5, 0.5);
                viewbox.RenderTransform = new RotateTransform(angle);
                viewbox.Height = textHeight * width / baseWidth;
                Canvas.SetLeft(viewbox, left * width / baseWidth);
                Canvas.SetTop(viewbox, top * width / baseWidth);
                canvas.Children.Add(viewbox);
            }
            return canvas;
        }

        /// <summary>
        /// Replaces placeholders in a back print pattern with order and page values. %cnt% is the
        /// one-based position, so Position 4 gives 5, 05 and 005 for %cnt%, %cnt2% and %cnt3%.
        /// Dates and times use the current culture's short formats. A null pattern counts as empty,
        /// and any exception, such as a missing order envelope, yields an empty string.
        /// </summary>
        private string SolveBackPrint(string pattern)
        {
            try
            {
                var o = this.OrderLine;
                var order = this.OrderLine.Order;
                var consegna = this.OrderLine.OrderEnvelope;
                string template = pattern.OrDefault("");
                template = template.Replace("%filename%", this.FileName);
                template = template.Replace("%order%", (order.DisplayedNumber).ToString());
                template = template.Replace("%envelope%", consegna.Number);
                template = template.Replace("%product%", o.Product.Name);
                template = template.Replace("%finish%", o.PaperType.ToString());
                template = template.Replace("%qty%", Quantity.ToString());
                template = template.Replace("%item%", this.FileName);
                template = template.Replace("%date%", order.Date.ToShortDateString());
                template = template.Replace("%time%", order.Date.ToShortTimeString());
                template = template.Replace("%takendate%", this.DateTaken.ToShortDateString());
                template = template.Replace("%takentime%", this.DateTaken.ToShortTimeString());
                template = template.Replace("%name%", order.EndUserName);
                template = template.Replace("%enduser%", order.EndUserName);
                template = template.Replace("%corr%", this.AppliedCommandsAsDesc);
                template = template.Replace("%cnt%", (1 + (this.Position)) + "");
                template = template.Replace("%cnt2%", (1 + (this.Position)).ToString("00"));
                template = template.Replace("%cnt3%", (1 + (this.Position)).ToString("000"));
                return (template);
            }
            catch
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Plain holder for the seven cut settings, used to move them into and out of a page in one
        /// piece.
        /// </summary>
        public class AlvovexCutParametersObject
        {
            public bool AlvovexCutExtention { get; set; }
            public bool AlvovexCutHole { get; set; }
            public bool AlvovexCutInverse { get; set; }
            public double AlvovexCutMinSize { get; set; }
            public bool AlvovexCutOptimization { get; set; }
            public double AlvovexCutSpace { get; set; }
            public double AlvovexCutThreshold { get; set; }
        }
    }
}
