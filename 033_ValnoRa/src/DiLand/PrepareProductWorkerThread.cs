/*
 * Builds the on-disk image cache for one product folder, but only when that folder contains
 * Template.xml. DoWork asks a TemplateManager whether the full cache or only the custom-image
 * cache is due, unless the constructor flag forces both. The full pass first renders one preview
 * JPEG per page template of every style, then walks the folder tree and resamples every JPEG in
 * the matching subfolders. The custom pass does only the tree walk, for a different set of folder
 * names. Each regenerated folder has its old *.cache files deleted first, so stale entries do not
 * survive a rebuild.
 */
using System;
using System.IO;
using System.Collections;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;


using Atalasoft.Imaging;
using Atalasoft.Imaging.ImageProcessing;
using Atalasoft.Imaging.Codec;

using ValnoRa.Common;
using ValnoRa.Common.Threading;
using ValnoRa.Extensions.Atalasoft.DotImage;

namespace ValnoRa.DiLand {
    /// <summary>
	/// Descrizione di riepilogo per PrepareProductWorkerThread.
	/// </summary>
    public class PrepareProductWorkerThread : WorkerThread {
        #region Variabili Private

        /// <summary>
        /// Product root folder. Template.xml is looked up here, and PrepareDirectory starts its
        /// recursive walk here.
        /// </summary>
        private string path;

        /// <summary>
        /// When true, both cache passes run even if the TemplateManager reports that nothing is
        /// due.
        /// </summary>
        private bool forceCacheGeneration;

        /// <summary>
        /// Bounding size handed to CommonHelper.GetMaxSize for the ".tiny.cache" copy of each
        /// source JPEG.
        /// </summary>
        private readonly Size tinySize = new Size(145, 145);
        /// <summary>
        /// Bounding size used twice: for the ".thumb.cache" copy of each source JPEG, and as the
        /// target passed to GetInnerSize for page template previews.
        /// </summary>
        private readonly Size thumbSize = new Size(115, 115);

        #endregion

        /// <summary>
        /// Only stores the arguments; no file-system work happens until the worker runs DoWork.
        /// </summary>
        public PrepareProductWorkerThread(string path, bool forceCacheGeneration) {
            this.path = path;
            this.forceCacheGeneration = forceCacheGeneration;
        }

        #region Metodi Protected
        /// <summary>
        /// The two passes are decided before either one runs, and they are independent. With the
        /// force flag both run. Without it, each runs only when its own TemplateManager check says
        /// so.
        /// </summary>
        protected override void DoWork() {
            // verifichiamo se il prodotto ha il file xml
            string templatePath = Path.Combine(this.path, "Template.xml");
            // A product folder without Template.xml is skipped entirely, and no cache is built.
            if (File.Exists(templatePath)) {
                //Template.xml path found
                TemplateManager tm = new TemplateManager(this.path);
                if (tm != null) {
                    //Template.xml path is valid

                    bool genImagesCache = this.forceCacheGeneration || tm.HasToGenerateAllCache();

                    // The custom pass does not call SetCacheGenerated, so the manager is updated
                    // only by the full pass.
                    bool genCustomImagesCache = this.forceCacheGeneration || tm.HasToGenerateCustomImagesCache();

                    // The page template previews are written before the tree walk. The walk only
                    // covers folders whose names appear in validNames, so it does not delete the
                    // new previews.
                    if (genImagesCache) {
                        //generate page template images
                        this.CreatePageTemplateImages(tm);

                        //cache generation
                        ArrayList validNames = new ArrayList();
                        // PrepareDirectory lower-cases each folder name before the lookup, so
                        // every entry in this list must be lowercase.
                        validNames.Add("backimages");
                        validNames.Add("pagebackimages");
                        validNames.Add("masks");

                        // The walk starts at the product root. The root folder's own name is never
                        // checked, only the names of its subfolders at any depth.
                        this.PrepareDirectory(this.path, validNames);

                        // Called only after the previews and every folder cache have been written
                        // without an exception escaping.
                        tm.SetCacheGenerated();
                    }
                    if (genCustomImagesCache) {
                        //cache generation
                        ArrayList validNames = new ArrayList();
                        // Same recursive walk as the full pass, but limited to the custom image
                        // folders.
                        validNames.Add("custombackimages");
                        validNames.Add("custommasks");

                        this.PrepareDirectory(this.path, validNames);
                    }
                }
            }
        }
        #endregion

        #region Metodi Private

        /// <summary>
        /// Paints the page-template placeholder rectangles onto the preview. Each item is first
        /// filled on the AtalaImage and then outlined with a dashed pen through the Graphics that
        /// wraps the same image. A null array draws nothing.
        /// </summary>
        private void DrawPageItems(Graphics g, AtalaImage img, Array items, Size origSize, Size imageSize, Color rectColor, Color fillColor) {
            if (items != null) {
                // The items are copied before sorting, so the page template's own array keeps its
                // order.
                ArrayList table = new ArrayList(items);
                // The z-order comparer fixes the paint order, so items later in the sorted list
                // cover earlier ones where they overlap.
                table.Sort(new PageTemplateItemZOrderComparer());
                foreach (PageTemplateItem pi in table) {
                    // Maps the item's rectangle from the full page size down to the preview size.
                    Rectangle ri = pi.GetReducedRect(origSize, imageSize);

                    img.FillRectangle(ri, fillColor);

                    // A pen is created and disposed for each item, so no GDI handle outlives the
                    // loop.
                    using (Pen p = new Pen(rectColor)) {
                        p.DashStyle = DashStyle.Dash;

                        g.DrawRectangle(p, ri);
                    }
                }
            }
        }

        /// <summary>
        /// Renders one page-template preview at thumbnail scale and saves it as a JPEG at the given
        /// path. It draws the background colour, then the template's back image if one exists, then
        /// the image and text placeholders unless a second back-image variant also exists. The
        /// origSize passed in is only the template's maximum size; the page's own size derived from
        /// it replaces it.
        /// </summary>
        private void SavePageTemplateImage(Size origSize, TemplateManager tm, string styleName, PageTemplate pt, string path) {
            // An unknown or unparsable colour name falls back to white.
            Color background = CommonHelper.GetKnownColorFromName(pt.Background, Color.White);
            Color imageColor = Color.LightSteelBlue;
            Color imageRectColor = Color.Blue;
            Color textColor = Color.LightYellow;
            Color textRectColor = Color.Orange;

            //originale size
            origSize = pt.GetPageSize(false, origSize);

            //inner size
            Size innerSize = CommonHelper.GetInnerSize(origSize, this.thumbSize);

            // The canvas is 24-bit, with no alpha, because the result is written as a JPEG.
            using (AtalaImage previewImage = new AtalaImage(innerSize.Width, innerSize.Height, PixelFormat.Pixel24bppBgr)) {
                using (Graphics g = previewImage.GetGraphics()) {
                    g.Clear(background);
                    bool drawBaseItems = true;
                    // Two variants of the full back image are looked up; the boolean argument is
                    // the only difference between them.
                    string backImagePath = tm.GetPageTemplateBackImage(styleName, pt, false, TemplateImageType.Full);
                    string backImagePath2 = tm.GetPageTemplateBackImage(styleName, pt, true, TemplateImageType.Full);
                    // The back image is resampled to the preview size and stretched over the whole
                    // canvas.
                    if (CommonHelper.FileExists(backImagePath)) {
                        using (AtalaImage backImage = DotImageHelper.PrepareImage(backImagePath, innerSize.Width, innerSize.Height, true, true, false)) {
                            backImage.Draw(g, new Rectangle(0, 0, innerSize.Width, innerSize.Height));
                        }
                        // The second variant suppresses the placeholders only when the first
                        // variant also exists. When only the second exists, nothing is drawn from
                        // either back image and the placeholders are drawn.
                        if (CommonHelper.FileExists(backImagePath2)) {
                            drawBaseItems = false;
                        }
                    }
                    if (drawBaseItems) {
                        // Images are drawn before texts, so text placeholders sit on top of image
                        // placeholders.
                        DrawPageItems(g, previewImage, pt.Images, origSize, innerSize, imageRectColor, imageColor);
                        DrawPageItems(g, previewImage, pt.Texts, origSize, innerSize, textRectColor, textColor);
                    }
                }
                // The Graphics object has been disposed by this point, so all drawing has been
                // applied to the image before it is encoded.
                CommonHelper.CollectGC();
                previewImage.Save(path, new JpegEncoder(), null);
            }
        }

        /// <summary>
        /// For every style, clears that style's preview folder (creating it if needed) and writes a
        /// fresh preview for each of its page templates. Every preview starts from the
        /// template-wide maximum width and height.
        /// </summary>
        private void CreatePageTemplateImages(TemplateManager tm) {
            IList styleNames = tm.GetStyleNames();
            foreach (string styleName in styleNames) {
                //template images path
                string imagesPath = tm.GetPageTemplateImagesPath(styleName);

                CommonHelper.CreateDirectoryIfNeed(imagesPath);
                // Only *.cache files are removed, so other files in the previews folder are left
                // in place.
                this.DeleteCachedFiles(imagesPath);

                //templates
                IList pageTemplates = tm.GetPageTemplates(styleName, null);
                foreach (PageTemplate pt in pageTemplates) {
                    //image file path
                    string filePath = Path.Combine(imagesPath, pt.PageTemplateId + ".jpg.thumb.cache");
                    //orig size
                    Size origSize = new Size(tm.Template.MaxWidth, tm.Template.MaxHeight);
                    //call generation
                    this.SavePageTemplateImage(origSize, tm, styleName, pt, filePath);
                }
            }            
        }

        /// <summary>
        /// Depth-first walk over every subfolder below the given directory. Any folder whose
        /// lower-cased name is in validNames gets its JPEG cache rebuilt. The recursion also
        /// continues into matching folders, so nested folders with listed names are processed too.
        /// </summary>
        private void PrepareDirectory(string directory, ArrayList validNames) {
            string[] paths = Directory.GetDirectories(directory);

            foreach (string subdirectory in paths) {
                DirectoryInfo di = new DirectoryInfo(subdirectory);
                string name = di.Name;
                // The comparison is by folder name only, so a "Masks" folder at any depth
                // qualifies, whatever its parent is.
                if (validNames.Contains(name.ToLower())) {
                    this.CreateDirectoryCache(subdirectory);
                }
                this.PrepareDirectory(subdirectory, validNames);
            }
        }

        /// <summary>
        /// Resamples the image to the single size value that GetMaxSize derives from the image size
        /// and the bound, then writes the result as a JPEG.
        /// </summary>
        private void ResampleAndSave(AtalaImage img, Size maxSize, string filePath) {
            Size origSize = new Size(img.Width, img.Height);
            int size = CommonHelper.GetMaxSize(origSize, maxSize);
            ResampleCommand resampleCommand = new ResampleCommand(size);
            // Only the local variable is rebound. The caller's image is unchanged, so the second
            // call in CreateDirectoryCache resamples from the original and not from the tiny copy.
            img = resampleCommand.ApplyToImage(img);
            img.Save(filePath, new JpegEncoder(), null);
        }

        /// <summary>
        /// Deletes every *.cache file directly in the folder, without recursing. It does not create
        /// the folder, so the folder must already exist.
        /// </summary>
        private void DeleteCachedFiles(string dirPath) {
            string[] cacheFiles = Directory.GetFiles(dirPath, "*.cache");
            foreach (string cachePath in cacheFiles) {
                CommonHelper.ForceDeleteFile(cachePath);
            }
        }

        /// <summary>
        /// Rebuilds the caches of one folder. Old caches are removed, then each JPEG gets two
        /// sibling files. For example, "a.jpg" gets "a.jpg.tiny.cache" and "a.jpg.thumb.cache".
        /// </summary>
        private void CreateDirectoryCache(string dirPath) {
            DeleteCachedFiles(dirPath);

            //create chache for every images
            string[] paths = Directory.GetFiles(dirPath, "*.jpg");
            foreach (string path in paths) {
                string tinyPath = path + ".tiny.cache";
                string thumbPath = path + ".thumb.cache";
                AtalaImage image = new AtalaImage(path);
                // The try/finally disposes the source image even if one of the two saves throws,
                // and then forces a collection before the next file is loaded.
                try {
                    this.ResampleAndSave(image, this.tinySize, tinyPath);
                    this.ResampleAndSave(image, this.thumbSize, thumbPath);
                }
                finally {
                    image.Dispose();
                    image = null;
                    CommonHelper.CollectGC();
                }
            }
        }
        #endregion
    }
}
