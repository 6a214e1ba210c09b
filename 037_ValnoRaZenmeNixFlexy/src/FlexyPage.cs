/*
 * Models one page of a composition: a list of positioned items (images, texts, months, rectangles,
 * XAML), a background item and two areas, the layout area and the background area. The page is
 * saved to and loaded from a "P" XML element. It applies page layouts from a layout provider by
 * handing its current images to the layout's slots by orientation, and it renders to a WPF canvas
 * or to an image file. Texts, months and clipart images are kept as XML snapshots during layout
 * changes and Clear(false), then rebuilt and appended. Mutators such as ApplyLayout, Clear and
 * LoadFromNode end with OnChanged, which raises Changed and may ask the composition to verify
 * changes.
 */
using ValnoRa.Base;
using ValnoRa.Base.Imaging;
using ValnoRa.Base.SL;
using ValnoRa.Base.SL.Compatibility;
using ValnoRa.Base.Utils;
using ValnoRa.ZenmeNix.Flexy.Controls;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Xml.Linq;

namespace ValnoRa.ZenmeNix.Flexy
{
   public class FlexyPage
   {
      /// <summary>
      /// Both CanChange flags start as true; LoadFromNode overwrites them and falls back to true
      /// again when the attributes are missing.
      /// </summary>
      public FlexyPage(FlexyComposition composition, XElement node = null)
      {
         Composition = composition;
         CanChangeLayout = true;
         CanChangeBackground = true;
         Items = new List<FlexyPageItem>();
         if (node != null)
            LoadFromNode(node);
      }

      public event EventHandler Changed;

      /// <summary>
      /// The new image gets a placeholder size of 100x50, so it counts as horizontal. Shuffle then
      /// picks a random layout for the new image count and reassigns every image to its slots. The
      /// method always returns true.
      /// </summary>
      public bool AddImage(FlexyImageRef imageRef)
      {
         Items.Add(new FlexyImage(this) { ImageRefId = imageRef.ImageRefId, ImageSource = imageRef.ImageSource, Commands = imageRef.Commands, Width = 100, Height = 50 });
         Shuffle();
         return true;
      }

      /// <summary>
      /// Only sets the flag: no item is changed and Changed is not raised.
      /// </summary>
      public void ApplyAutoLayout()
      {
         IsAutoLayoutApplied = true;
      }

      public void ApplyLayout(FlexyPageLayout layout)
      {
         LayoutId = layout.LayoutId;

         // Immutable items are saved as XML before Items.Clear and rebuilt at the end, so they
         // follow the layout images in Items and are drawn after them.
         var immutableItems = GetNodesOfImmutableItems();
         var availableHorizontalImages = new HashSet<FlexyImage>();
         var availableVerticalImages = new HashSet<FlexyImage>();
         var images = GetImages();
         // Width >= Height counts as horizontal, so a square 100x100 image goes to the horizontal
         // set.
         foreach (var img in images)
            if (img.Width >= img.Height) availableHorizontalImages.Add(img);
            else availableVerticalImages.Add(img);

         Items.Clear();
         // The layout's background replaces the current one only when it is not null.
         Background = layout.GetBackground() ?? Background;

         foreach (var item in layout.GetContent(LayoutArea))
         {
            item.Parent = this;
            // Each slot is a fresh FlexyImage built from the layout item's XML, so the layout's
            // own objects are not added to Items.
            var targetItem = new FlexyImage(this, item.GetNode());

            FlexyImage sourceItem = null;
            // Ordering by Guid.NewGuid picks a random image of the slot's orientation. Only one of
            // the two checks can match a given slot.
            if (targetItem.Width >= targetItem.Height && availableHorizontalImages.Count > 0)
            {
               sourceItem = availableHorizontalImages.OrderBy(x => Guid.NewGuid()).First();
               availableHorizontalImages.Remove(sourceItem);
            }

            if (targetItem.Width < targetItem.Height && availableVerticalImages.Count > 0)
            {
               sourceItem = availableVerticalImages.OrderBy(x => Guid.NewGuid()).First();
               availableVerticalImages.Remove(sourceItem);
            }

            // Fallback when no image of the slot's orientation is left: take the first horizontal
            // image, else the first vertical one, with no random choice. Example: two vertical
            // slots with one vertical and one horizontal image; the first slot gets the vertical
            // image and the second gets the horizontal one here.
            if (sourceItem == null)
            {
               if (availableHorizontalImages.Count > 0)
               {
                  sourceItem = availableHorizontalImages.First();
                  availableHorizontalImages.Remove(sourceItem);
               }
               else if (availableVerticalImages.Count > 0)
               {
                  sourceItem = availableVerticalImages.First();
                  availableVerticalImages.Remove(sourceItem);
               }
            }

            // A slot with no image left keeps the layout's own content. Images left over after all
            // slots are filled are not put back into Items.
            if (sourceItem != null)
            {
               var imageRef = sourceItem.GetFlexyImageRef();
               targetItem.LoadFromImageRef(imageRef);
               if (!Composition.DefaultUniformToFill)
                  targetItem.ApplyUniform();
            }

            Items.Add(targetItem);
         }

         IsAutoLayoutApplied = true;
         foreach (var node in immutableItems)
         {
            var item = GetItemFromNode(node);
            if (item != null)
               Items.Add(item);
         }

         // Passing the current background rebuilds it as a new item owned by this page, with
         // offsets and scale reset. ChangeBackground may raise Changed before the final OnChanged.
         ChangeBackground(Background);
         ApplyDefaultParametersOnPageItems();
         OnChanged();
      }

      /// <summary>
      /// Counts filled images from the Image source and asks whether LayoutGroup has a layout for
      /// at least one more. For example, 3 images asks for layouts with 4 or more.
      /// </summary>
      public bool CanAddImageOnAutoLayout()
      {
         var availableImages = Items.OfType<FlexyImage>().Where(x => x != null && x.ImageSource == FlexyImageSource.Image && x.HasContent()).ToList();
         var newLayouts = GetLayoutProvider().GetPageLayoutsByNoOfImagesOrMore(LayoutGroup, availableImages.Count + 1);
         return newLayouts.Count > 0;
      }

      /// <summary>
      /// Builds a new item owned by this page from the given one. Only FlexyImage and
      /// FlexyRectangle are taken; any other type, or null, leaves Background unchanged and raises
      /// no event.
      /// </summary>
      public void ChangeBackground(FlexyPageItem newBackground)
      {
         FlexyPageItem newBk = null;
         var newBkImage = newBackground as FlexyImage;
         var newBkRectangle = newBackground as FlexyRectangle;
         if (newBkImage != null)
         {
            newBk = new FlexyImage(this)
            {
               ImageRefId = newBkImage.ImageRefId,
               ImageSource = newBkImage.ImageSource,
               Opacity = newBkImage.Opacity,
               XOffsetInPerc = int.MinValue,
               YOffsetInPerc = int.MinValue,
               Scale = 1,
               Commands = newBkImage.Commands.ToList(),
            };
         }
         else if (newBkRectangle != null)
         {
            newBk = new FlexyRectangle(this)
            {
               Background = newBkRectangle.Background,
            };
         }

         if (newBk != null)
         {
            Background = newBk;
            OnChanged();
         }
      }

      /// <summary>
      /// With false, texts, months and clipart images survive as rebuilt copies. The background is
      /// kept in either case.
      /// </summary>
      public void Clear(bool deleteImmutableItems)
      {
         if (deleteImmutableItems)
            Items.Clear();
         else
         {
            ChangeButImmutableItems(() =>
            {
               Items.Clear();
            });
         }
         OnChanged();
      }

      public void ClearContent()
      {
         foreach (var item in Items)
         {
            item.ClearContent();
         }
         OnChanged();
      }

      public XElement GetNode()
      {
         // Runs first so that areas with zero width are written as the full page rect. The
         // attributes written here are the ones LoadFromNode reads back.
         InitializeInternalAreas();
         XElement n = new XElement("P");
         n.Add(new XAttribute("LayoutId", LayoutId.OrDefault("")));
         n.Add(new XAttribute("Width", Width));
         n.Add(new XAttribute("Height", Height));
         n.Add(new XAttribute("LayoutArea", LayoutArea.ToString()));
         n.Add(new XAttribute("BackgroundArea", BackgroundArea.ToString()));
         n.Add(new XAttribute("MemberOfVariablePages", MemberOfVariablePages));
         n.Add(new XAttribute("CanChangeLayout", CanChangeLayout));
         n.Add(new XAttribute("CanChangeBackground", CanChangeBackground));
         n.Add(new XAttribute("LayoutGroup", LayoutGroup.OrDefault("")));
         n.Add(new XAttribute("IsAutoLayoutApplied", IsAutoLayoutApplied));
         n.Add(new XAttribute("ApplyWelsalioGloss", ApplyWelsalioGloss));
         n.Add(new XAttribute("IsDummy", IsDummy));
         if (Background != null)
            n.Add(new XElement("Background", Background.GetNode()));
         foreach (var item in Items)
         {
            n.Add(item.GetNode());
         }

         return n;
      }

      public Rect GetReducedLayoutAreaRect(Rect original)
      {
         // verifico se layout area è a tutta pagina (in questo caso non devo ridurre il rect)
         var area = LayoutArea;
         if (area.X == 0 && area.Y == 0 && area.Width == Width && area.Height == Height)
            return Rect.Empty;

         // For a partial layout area, the page bounds, the caller's rect and the layout area are
         // passed to SizeUtils.GetReducedRect.
         Rect layoutArea = LayoutArea.ToWindowsRect();
         return SizeUtils.GetReducedRect(new Rect(0, 0, Width, Height), original, layoutArea, false);
      }

      public bool HasContent()
      {
         return Items.Any(x => x.HasContent());
      }

      public void LoadFromNode(XElement node)
      {
         // Runs before the attributes are read, so the current areas, filled with the old Width
         // and Height, act as defaults when LayoutArea or BackgroundArea attributes are missing.
         InitializeInternalAreas();
         Items.Clear();
         LayoutId = node.GetAttributeValueOrDefault<string>("LayoutId", string.Empty);
         Width = node.GetAttributeValueOrDefault<int>("Width", 0);
         Height = node.GetAttributeValueOrDefault<int>("Height", 0);
         LayoutArea = new FlexyRect(node.GetAttributeValueOrDefault<string>("LayoutArea", LayoutArea.ToString()));
         BackgroundArea = new FlexyRect(node.GetAttributeValueOrDefault<string>("BackgroundArea", BackgroundArea.ToString()));
         MemberOfVariablePages = node.GetAttributeValueOrDefault<bool>("MemberOfVariablePages", false);
         CanChangeLayout = node.GetAttributeValueOrDefault<bool>("CanChangeLayout", true);
         CanChangeBackground = node.GetAttributeValueOrDefault<bool>("CanChangeBackground", true);
         LayoutGroup = node.GetAttributeValueOrDefault<string>("LayoutGroup", string.Empty);
         IsAutoLayoutApplied = node.GetAttributeValueOrDefault<bool>("IsAutoLayoutApplied", false);
         ApplyWelsalioGloss = node.GetAttributeValueOrDefault<bool>("ApplyWelsalioGloss", false);
         IsDummy = node.GetAttributeValueOrDefault<bool>("IsDummy", false);

         var background = node.Element("Background");
         // The background is built from the first child of "Background". Without that element the
         // current Background is kept.
         if (background != null)
            Background = GetItemFromNode(background.Elements().First());

         // Only "I" children become items. Elements with an unknown Type give null and are
         // skipped.
         foreach (var itemNode in node.Elements("I"))
         {
            var item = GetItemFromNode(itemNode);
            if (item != null)
               Items.Add(item);
         }

         OnChanged();
      }

      /// <summary>
      /// Uses the total image count instead of the horizontal and vertical split that Shuffle uses.
      /// If only one layout fits, it keeps the layout and shuffles only the images.
      /// </summary>
      public void ManualShuffle()
      {
         int horizontal, vertical;
         CountImages(out horizontal, out vertical);

         if (horizontal + vertical == 0)
         {
            Clear(false);
            return;
         }

         var availablelayouts = GetLayoutProvider().GetPageLayoutsByNoOfImagesOrMore(LayoutGroup, horizontal + vertical);
         if (availablelayouts.Count == 1)
         {
            ShuffleOnlyTheImages();
            return;
         }

         // Applies the first layout, in random order, whose LayoutId differs from the current one,
         // ignoring case. If all share the current id, the images are shuffled instead.
         foreach (var layout in availablelayouts.OrderBy(x => Guid.NewGuid().ToString()))
         {
            if (!string.Equals(layout.LayoutId, LayoutId, StringComparison.OrdinalIgnoreCase))
            {
               ApplyLayout(layout);
               return;
            }
         }

         ShuffleOnlyTheImages();
      }

      /// <summary>
      /// Removes this page from the composition by its index in Pages.
      /// </summary>
      public void Remove()
      {
         var i = Composition.Pages.IndexOf(this);
         Composition.RemovePage(i);
      }

      public void RenderToFile(string path, Size maxSizeInPx, int dpiX, int dpiY, int quality, string watermark = null)
      {
         var size = SizeUtils.GetInnerSize(new Size(Width, Height), maxSizeInPx);
         // Truncates to whole pixels, for example 1234.7 becomes 1234.
         size.Width = (int)size.Width;
         size.Height = (int)size.Height;

         var banner = new Canvas() { Background = Brushes.Transparent, Width = size.Width, Height = size.Height };
         var itemsToRender = GetItemsToRender();
         foreach (var item in itemsToRender)
         {
            var el = item.ToWpfElement(size, dpiX, dpiY);
            // Each element is placed by the item's reduced rect within the canvas size, not by its
            // raw coordinates.
            var area = item.ToReducedRect(banner.Width, banner.Height);
            Canvas.SetLeft(el, area.X);
            Canvas.SetTop(el, area.Y);
            el.Width = area.Width;
            el.Height = area.Height;
            banner.Children.Add(el);
         }

         // The JPEG is saved at the quality passed by the caller.
         var jpegQuality = quality;
         WindowsUtils.SaveToFileWithWatermark(banner, dpiX, dpiY, path, watermark, jpegQuality);

         // Runs after saving, so FlexyImageControl children release their resources once the file
         // is written.
         foreach (var imageControl in banner.Children.OfType<FlexyImageControl>())
            imageControl.ReleaseResources();
      }

      public FrameworkElement RenderToPreviewElement(Size maxSizeInPx, Brush background)
      {
         // Builds the preview with a white background, then replaces it with the given brush.
         var preview = (Canvas)RenderToPreviewElement(maxSizeInPx);
         preview.Background = background;
         return preview;
      }

      public FrameworkElement RenderToPreviewElement(Size maxSizeInPx)
      {
         // Unlike RenderToFile, the size is not truncated to whole pixels.
         var size = SizeUtils.GetInnerSize(new Size(Width, Height), maxSizeInPx);
         var preview = new Canvas() { Background = Brushes.White, Width = size.Width, Height = size.Height, HorizontalAlignment = System.Windows.HorizontalAlignment.Center, VerticalAlignment = System.Windows.VerticalAlignment.Center };
         preview.ClipToBounds = true;
         var itemsToRender = GetItemsToRender();
         foreach (var item in itemsToRender)
         {
            item.AddToCanvas(preview, 0, 0);
         }
         return preview;
      }

      public void Shuffle()
      {
         int horizontal, vertical;
         CountImages(out horizontal, out vertical);
         if (horizontal + vertical == 0)
         {
            Clear(false);
            return;
         }
          
         // Asks for layouts that fit the horizontal and vertical counts. The loop applies the
         // first layout in random order; if there is none, nothing changes and Changed is not
         // raised.
         var availablelayouts = GetLayoutProvider().GetPageLayoutsByNoOfImagesOrMore(LayoutGroup, horizontal, vertical);

         foreach (var layout in availablelayouts.OrderBy(x => Guid.NewGuid().ToString()))
         {
            ApplyLayout(layout);
            return;
         }
      }

      /// <summary>
      /// Swaps ImageRefIds among filled image slots; each slot keeps its position and size.
      /// </summary>
      public void ShuffleOnlyTheImages()
      {
         var availableImages = Items.OfType<FlexyImage>().Where(x => x != null && x.ImageSource == FlexyImageSource.Image && x.HasContent());
         var imagesIds = availableImages.Select(x => x.ImageRefId).ToList();
         // The queue holds one id per slot, so every slot gets exactly one id back.
         var newImagesIds = new Queue<string>(imagesIds.OrderBy(x => Guid.NewGuid().ToString()));

         foreach (var item in availableImages)
         {
            if (newImagesIds.Count > 0)
            {
               var imageRefId = newImagesIds.Dequeue();
               item.LoadFromImageRef(new FlexyImageRef(imageRefId, FlexyImageSource.Image));
               // Offsets and scale are reset because the previous framing belonged to a different
               // image.
               item.XOffsetInPerc = int.MinValue;
               item.YOffsetInPerc = int.MinValue;
               item.Scale = 1.0;
            }
         }

         OnChanged();
      }

      /// <summary>
      /// Each item rect is moved from the old area to a rect of the old area's size fitted into the
      /// new area by SizeUtils. Coordinates are truncated to int. OnChanged(false) raises Changed
      /// without calling VerifyChanges.
      /// </summary>
      public void UpdateLayoutArea(FlexyRect newLayoutArea)
      {
         var oldLayoutArea = LayoutArea;

         foreach (var item in Items)
         {
            var oldRect = oldLayoutArea.ToWindowsRect();
            var newRect = newLayoutArea.ToWindowsRect();
            var newItemRect = SizeUtils.GetOuterRect(newRect, oldRect.Size);
            var itemRect = new Rect(item.X, item.Y, item.Width, item.Height);
            var newerItemRect = SizeUtils.TraslateRect(itemRect, oldRect, newItemRect);
            item.X = (int)newerItemRect.X;
            item.Y = (int)newerItemRect.Y;
            item.Width = (int)newerItemRect.Width;
            item.Height = (int)newerItemRect.Height;
         }

         LayoutArea = newLayoutArea;
         OnChanged(false);
      }

      public bool CanChangeBackground { get; set; }
      public bool CanChangeLayout { get; set; }
      public bool CanChangeLayoutOnShuffle { get; set; }
      public List<double> CreaseLines { get; private set; } = new List<double>();
      public bool IgnoreBordersAndShadows { get; set; }
      public bool IsDummy { get; set; }
      public bool ApplyWelsalioGloss { get; set; }
      public int PageNumberingPageNumber { get; set; }
      public double PageNumberingPositionX { get; set; }
      public double PageNumberingPositionY { get; set; }
      public List<double> VerticalLines { get; private set; } = new List<double>();
      /// <summary>
      /// Mirrors MemberOfVariablePages; it has no state of its own.
      /// </summary>
      public bool CanMove { get { return MemberOfVariablePages; } }
      public FlexyComposition Composition { get; private set; }
      public int Width { get; set; }
      public int Height { get; set; }
      public FlexyPageItem Background { get; set; }
      public FlexyPageItem Foreground { get; set; }
      public FlexyRect BackgroundArea { get; set; }
      public bool IsAutoLayoutApplied { get; set; }
      public IList<FlexyPageItem> Items { get; private set; }
      public FlexyRect LayoutArea { get; set; }
      public string LayoutGroup { get; set; }
      public string LayoutId { get; set; }
      /// <summary>
      /// When null, GetLayoutProvider falls back to Composition.DefaultLayoutProvider.
      /// </summary>
      public FlexyLayoutsProvider LayoutProvider { get; set; }
      public bool MemberOfVariablePages { get; set; }
      public BitmapSource SmallIconImage { get; set; }

      /// <summary>
      /// The first image of the page becomes its background, over the whole page.
      /// </summary>
      public void SetFirstImageAsBackground()
      {
         // Takes the first FlexyImage of any source, clipart included.
         var image = Items.OfType<FlexyImage>().FirstOrDefault();
         if (image == null)
            return;
         // Removed from Items so it is not drawn twice. GetItemsToRender later overwrites its
         // bounds with BackgroundArea.
         Items.Remove(image);
         image.X = 0;
         image.Y = 0;
         image.Width = Width;
         image.Height = Height;
         Background = image;
         OnChanged();
      }

      /// <summary>
      /// Images without a decorator get the composition's default border brush and thickness;
      /// decorated images keep their own. Changed is not raised.
      /// </summary>
      public void ApplyDefaultParametersOnPageItems()
      {
         var original = Composition;
         foreach (var item in Items.OfType<FlexyImage>())
         {
            if (!StringUtils.HasContent(item.DecoratorRefId))
            {
               item.BorderBrush = original.DefaultImageBorderBrush;
               item.BorderThickness = original.DefaultImageBorderThickness;
            }
         }
      }

      /// <summary>
      /// Items are rebuilt from XML, so references held before the action are no longer in Items
      /// afterwards.
      /// </summary>
      private void ChangeButImmutableItems(Action action)
      {
         var immutableItems = GetNodesOfImmutableItems();
         action();
         foreach (var node in immutableItems)
         {
            var item = GetItemFromNode(node);
            if (item != null)
               Items.Add(item);
         }
      }

      /// <summary>
      /// Counts only images from the Image source with a non-empty ImageRefId. Square images count
      /// as horizontal.
      /// </summary>
      private void CountImages(out int horizontal, out int vertical)
      {
         var images = GetImages();
         horizontal = images.Count(x => x.Width >= x.Height);
         vertical = images.Count - horizontal;
      }

      private ICollection<T> GetChildren<T>() where T : class
      {
         // Returns a new list, so callers may change Items while using it.
         return Items.Where(x => x is T).Cast<T>().ToList();
      }

      private List<FlexyImage> GetImages()
      {
         return Items
               .Where(x => x is FlexyImage)
                   .Cast<FlexyImage>()
                   .Where(x => x.ImageSource == FlexyImageSource.Image && !string.IsNullOrEmpty(x.ImageRefId))
                   .ToList();
      }

      private FlexyPageItem GetItemFromNode(XElement n)
      {
         // Elements without a Type attribute become images. An unknown type returns null, which
         // callers skip.
         switch (n.GetAttributeValueOrDefault("Type", "Image"))
         {
            case "Image": return new FlexyImage(this, n);
            case "Text": return new FlexyText(this, n);
            case "Month": return new FlexyMonth(this, n);
            case "Rectangle": return new FlexyRectangle(this, n);
            case "Xaml": return new FlexyXaml(this, n);
         }
         return null;
      }

      private List<FlexyPageItem> GetItemsToRender()
      {
         var renderableItems = new List<FlexyPageItem>();

         // The background goes first so it is drawn below the items. Its bounds are set from
         // BackgroundArea on every render.
         var bk = Background;
         if (bk != null)
         {
            bk.X = BackgroundArea.X;
            bk.Y = BackgroundArea.Y;
            bk.Width = BackgroundArea.Width;
            bk.Height = BackgroundArea.Height;
            renderableItems.Add(bk);
         }

         foreach (var item in Items)
         {
            if (item.HasContent())
               renderableItems.Add(item);
         }

         return renderableItems;
      }

      private FlexyLayoutsProvider GetLayoutProvider()
      {
         return LayoutProvider ?? Composition.DefaultLayoutProvider;
      }

      private List<XElement> GetNodesOfImmutableItems()
      {
         var immutableItems = new List<FlexyPageItem>();
         // Rebuilt in this order, months then texts then clipart, whatever their order in Items
         // was.
         immutableItems.AddRange(Items.OfType<FlexyMonth>());
         immutableItems.AddRange(Items.OfType<FlexyText>());
         immutableItems.AddRange(Items.OfType<FlexyImage>().Where(x => x.ImageSource == FlexyImageSource.Clipart));
         return immutableItems.Select(x => x.GetNode()).ToList();
      }

      private void InitializeInternalAreas()
      {
         var area = LayoutArea;
         // Zero width marks an unset area, since the default FlexyRect has Width 0. The area is
         // replaced by the full page rect.
         if (area.Width == 0)
            LayoutArea = new FlexyRect(0, 0, Width, Height);

         if (BackgroundArea.Width == 0)
            BackgroundArea = new FlexyRect(0, 0, Width, Height);
      }

      private void OnChanged(bool callVerifyChanges = true)
      {
         DelegateUtils.Invoke(Changed, new object[] { this, EventArgs.Empty });

         // Callers that pass false raise Changed without the composition's check.
         if (callVerifyChanges)
            Composition.VerifyChanges();
      }
   }
}
