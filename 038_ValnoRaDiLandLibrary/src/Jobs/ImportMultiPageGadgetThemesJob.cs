/*
 * Imports second-generation multi-page gadget themes from a folder. Each subfolder of sourceDir
 * becomes a MultiPageGadgetTheme in parentCategory, either matched to an existing child by name
 * ignoring case or created with the next free position. The frame images of the theme's standard
 * frames are cleared first, then the subfolder's PNG files are assigned in turn to pages 0, 1, 2
 * and so on. A failure in one subfolder is logged and the import goes on with the next one.
 * Progress advances one step per subfolder, matching GetProgressMaximum.
 */
using System;
using System.Linq;
using ValnoRa.Base.IO;
using ValnoRa.Base.Jobs;
using ValnoRa.DiLand.Library.Domain;

namespace ValnoRa.DiLand.Library.Jobs
{
    /// <summary>
    /// Importazione temi per (n,2,n)-UP di seconda generazione.
    /// </summary>
    public class ImportMultiPageGadgetThemesJob : Job
    {
        readonly DirectoryInfoEx sourceDir;
        readonly PresentationCategory parentCategory;

        public ImportMultiPageGadgetThemesJob(string path, PresentationCategory parentCategory)
        {
            this.sourceDir = new DirectoryInfoEx(path);
            this.parentCategory = parentCategory;
        }

        protected override int GetProgressMaximum()
        {
            return sourceDir.GetDirectories().Count;
        }

        protected override void OnExecute()
        {
            // Works in the parent category's own session, so new themes live in the same session
            // as the category.
            DoImport(parentCategory.Session, sourceDir, parentCategory);
        }

        void DoImport(DevExpress.Xpo.Session session, DirectoryInfoEx directory, PresentationCategory category)
        {
            // Computed once; themes created in this run take consecutive positions after the
            // current maximum.
            int nextPosition = GetNextPosition(category);

            foreach (var dir in directory.GetDirectories())
            {
                CheckStatus(true);

                try
                {
                    // A child with the same name but of another type casts to null, so a new theme
                    // is created next to it.
                    MultiPageGadgetTheme theme = category.Children.FirstOrDefault(x => String.Equals(x.Name, dir.Name, StringComparison.OrdinalIgnoreCase)) as MultiPageGadgetTheme;

                    if (theme == null)
                    {
                        theme = new MultiPageGadgetTheme(session)
                        {
                            Name = dir.Name,
                            Position = nextPosition++
                        };
                        category.Children.Add(theme);
                    }

                    // Clearing first means a page that no PNG reaches keeps no old image.
                    foreach (var page in theme.MultiPageGadgetThemePages)
                    {
                        var frame = page.ProductFrame as StandardProductFrame;
                        if (frame != null)
                        {
                            frame.FrameImage = String.Empty;
                        }
                    }

                    int index = 0;

                    foreach (var fileInfo in dir.GetFiles("*.png"))
                    {
                        // index is the 0-based page; the file order is whatever GetFiles returns.
                        var frame = theme.GetProductFrameByPage(index);
                        frame.SetFrameImageByFile(fileInfo);
                        index += 1;
                    }
                }
                catch (Exception ex)
                {
                    Logger.Error(ex);
                }
                finally
                {
                    // Placed in finally so that a failed folder still counts toward the maximum.
                    IncrementProgressValue();
                }
            }
        }

        /// <summary>
        /// One past the highest Position: children at 0, 3 and 5 give 6, and an empty category
        /// gives 0.
        /// </summary>
        int GetNextPosition(PresentationCategory category)
        {
            if (category.Children.Count == 0)
            {
                return 0;
            }

            return category.Children.Max(item => item.Position) + 1;
        }
    }
}
