/*
 * Imports frame images from a folder tree laid out as product type, then product name, then a
 * Frames subfolder, and attaches them to matching products. A product matches when its Name equals
 * the product folder name and its runtime class name equals the type folder name, both ignoring
 * case. PNG files are copied into the repository frames directory and registered as
 * StandardProductFrame items, and subfolders become nested PresentationCategory entries, all
 * inside one UnitOfWork committed at the end. Source content is deleted only when requested and
 * only after that commit.
 */
#region NameSpaces

using System;
using System.Collections.Generic;
using System.Linq;
using DevExpress.Xpo;
using ValnoRa.Base;
using ValnoRa.Base.IO;
using ValnoRa.Base.Jobs;
using ValnoRa.Base.Logging;
using ValnoRa.DiLand.Library.Domain;

#endregion

namespace ValnoRa.DiLand.Library.Jobs
{
    public class ImportProductDataJob : Job
    {
        /// <summary>
        /// Only PNG files are imported as frames and counted for progress.
        /// </summary>
        private const string FrameSearchPattern = "*.png";
        private readonly bool deleteAfterImport;
        private readonly ICollection<FileInfoEx> filesToImport;
        private readonly DirectoryInfoEx sourceDir;

        public ImportProductDataJob(string path , bool deleteAfterImport = false)
        {
            sourceDir = new DirectoryInfoEx(path, false);
            this.deleteAfterImport = deleteAfterImport;
        }

        /// <summary>
        /// Without a preset file list, the maximum is the recursive count of PNG files under the
        /// source folder.
        /// </summary>
        protected override int GetProgressMaximum()
        {
            if(filesToImport != null)
            {
                return filesToImport.Count;
            }
            return sourceDir.CountFiles(true, FrameSearchPattern);
        }

        protected override void OnExecute()
        {
            using (var uow = new UnitOfWork())
            {
                // All products are loaded once and filtered in memory for every product folder.
                var products = new XPCollection<Product>(uow).ToList();
                foreach (var productTypeDirectory in sourceDir.GetDirectories("*"))
                {
                    foreach (var productDirectory in productTypeDirectory.GetDirectories("*"))
                    {
                        var productsWithType = products.Where(x => x.Name.SafeEquals(productDirectory.Name, StringComparison.OrdinalIgnoreCase)).ToList();
                        // Both filters must pass, e.g. folder 'EventContactSheetProduct/Summer'
                        // selects products named 'summer' of that class; several matches each
                        // receive the same frames.
                        productsWithType = productsWithType.Where(x => x.GetType().Name.SafeEquals(productTypeDirectory.Name, StringComparison.OrdinalIgnoreCase)).ToList();

                        foreach (var p in productsWithType)
                        {
                            ImportToProduct(p, productDirectory);
                        }
                    }
                }
                // Nothing is committed before this point; if anything throws earlier, the
                // UnitOfWork is disposed uncommitted and the source folder is not deleted.
                uow.CommitChanges();
            }

            if (deleteAfterImport)
            {
                sourceDir.SafeDeleteContent();
            }
        }

        /// <summary>
        /// Returns one past the highest child position, e.g. positions 0, 3 and 4 give 5; an empty
        /// category gives 0.
        /// </summary>
        private int GetNextPosition(PresentationCategory category)
        {
            if(category.Children.Count > 0)
            {
                return category.Children.Max(item => item.Position) + 1;
            }
            return 0;
        }

        private void ImportToProduct(Product product, DirectoryInfoEx directory)
        {
            var session = product.Session;

            var framesDir = directory.GetChildDirectory(@"Frames", false);
            if (framesDir.Exists)
            {
                // A product without a frame category gets a new one in the same session.
                product.FramePresentationCategory = product.FramePresentationCategory ?? new PresentationCategory(session);
                RegisterFrames(session, framesDir, product.FramePresentationCategory);
            }
        }

        private bool IsValidFrameFile(FileInfoEx file)
        {
            // Files whose name starts with a dot are not imported.
            if(file.Name.StartsWith("."))
            {
                return false;
            }
            return true;
        }

        private void RegisterFrames(Session session, ICollection<FileInfoEx> files, PresentationCategory category)
        {
            var progressValue = 0;
            ReportProgress(progressValue, files.Count);

            // New frames are numbered consecutively from the next free position.
            var basePosition = GetNextPosition(category);
            foreach (var sourceFile in files)
            {
                CheckStatus(true);
                if(IsValidFrameFile(sourceFile))
                {
                    // The source file's hash is stored as the frame's directory name.
                    var dirName = sourceFile.Hash();
                    var targetFile = DiLandRepository.Current.FramesDirectory.GetExistingOrUniqueChildFile(sourceFile);
                    // A frame file already present in the repository is neither copied nor
                    // registered again; skipped files still advance progress below.
                    if(targetFile.Exists)
                    {
                        continue;
                    }
                    sourceFile.CopyThroughtTo(targetFile.FullName);

                    var frame = new StandardProductFrame(session)
                    {
                        HasToPrepare = true,
                        FrameImage = targetFile.Name,
                        Position = basePosition++,
                        DirectoryName = dirName
                    };
                    frame.SetSupportedLanguagesByName(sourceFile.NameWithoutExtension);
                    category.Children.Add(frame);
                    ReportProgress(progressValue++, files.Count);
                }
                IncrementProgressValue(1);
            }
        }

        /// <summary>
        /// Registers the folder's own PNG files into the category, then walks each subfolder
        /// depth-first, reusing a child category of the same name (ignoring case) or creating one,
        /// loading its translations from Texts.ini and recursing into it.
        /// </summary>
        private void RegisterFrames(Session session, DirectoryInfoEx directory, PresentationCategory category)
        {
            var basePosition = GetNextPosition(category);
            var currentIdentifiers = directory.GetFiles(FrameSearchPattern);
            RegisterFrames(session, currentIdentifiers, category);
            foreach (var subDir in directory.GetDirectories("*"))
            {
                CheckStatus(true);
                var subCategory = category.Children.OfType<PresentationCategory>().FirstOrDefault(x => x.Name.SafeEquals(subDir.Name, StringComparison.OrdinalIgnoreCase));
                if(subCategory == null)
                {
                    subCategory = new PresentationCategory(session)
                                      {
                                          Name = subDir.Name,
                                          Position = basePosition++
                                      };
                }
                subCategory.LoadTranslationsFromFile(subDir.GetChildFile("Texts.ini").FullName);
                category.Children.Add(subCategory);
                RegisterFrames(session, subDir, subCategory);
            }
        }
    }
}
