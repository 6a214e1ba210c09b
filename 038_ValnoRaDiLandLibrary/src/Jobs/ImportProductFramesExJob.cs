/*
 * Imports PNG frame images into a presentation category tree, either from an explicit file list or
 * from a directory walked recursively, where each subdirectory becomes a subcategory. Every
 * accepted file is copied into the repository frames directory and registered as a
 * StandardProductFrame, numbered after the category's highest existing child position. All changes
 * are committed in one UnitOfWork, and each file handled advances progress by one against the file
 * count.
 */
using System.Collections.Generic;
using System.Linq;
using DevExpress.Xpo;
using ValnoRa.Base.IO;
using ValnoRa.Base.Jobs;
using ValnoRa.DiLand.Library.Domain;

namespace ValnoRa.DiLand.Library.Jobs
{
    public class ImportProductFramesExJob : Job
    {
        private const string FrameSearchPattern = "*.png";
        private readonly ICollection<FileInfoEx> filesToImport;
        private readonly DirectoryInfoEx sourceDir;
        private readonly object parentCategoryKey;
        private readonly bool deleteAfterImport;

        /// <summary>
        /// Directory mode: filesToImport stays null, and this is the only mode in which
        /// deleteAfterImport takes effect.
        /// </summary>
        public ImportProductFramesExJob(string path, object parentCategoryKey, bool deleteAfterImport = false)
        {
            sourceDir = new DirectoryInfoEx(path, false);
            this.parentCategoryKey = parentCategoryKey;
            this.deleteAfterImport = deleteAfterImport;
        }

        /// <summary>
        /// List mode: sourceDir stays null, so only the given files are imported and nothing is
        /// deleted afterwards.
        /// </summary>
        public ImportProductFramesExJob(ICollection<FileInfoEx> files, object parentCategoryKey, bool deleteAfterImport = false)
        {
            filesToImport = files;
            this.parentCategoryKey = parentCategoryKey;
            this.deleteAfterImport = deleteAfterImport;
        }

        protected override int GetProgressMaximum()
        {
            return filesToImport != null ? filesToImport.Count : sourceDir.CountFiles(true, FrameSearchPattern);
        }

        protected override void OnExecute()
        {
            using (var uow = new UnitOfWork())
            {
                var parentCategory = uow.GetObjectByKey<PresentationCategory>(parentCategoryKey);
                if (filesToImport != null)
                    RegisterFrames(parentCategory.Session, filesToImport, parentCategory);
                else
                    RegisterFrames(parentCategory.Session, sourceDir, parentCategory);
                // The category tree and every frame are committed together; the source content is
                // deleted only after this commit succeeds.
                uow.CommitChanges();    
            }

            if (deleteAfterImport && sourceDir != null)
            {
                sourceDir.SafeDeleteContent();
            }
        }

        private int GetNextPosition(PresentationCategory category)
        {
            // The next position follows the current maximum: children at positions 0 and 3 give 4,
            // and an empty category gives 0.
            return category.Children.Count > 0 ? category.Children.Max(item => item.Position) + 1 : 0;
        }

        private bool IsValidFrameFile(FileInfoEx file)
        {
            // Names starting with "." are skipped but still counted as one progress step.
            if (file.Name.StartsWith("."))
                return false;

            return true;
        }

        private void RegisterFrames(Session session, ICollection<FileInfoEx> files, PresentationCategory category)
        {
            int nextPosition = GetNextPosition(category);
            foreach (var file in files)
            {
                CheckStatus(true);

                // The DirectoryName values of existing frames hold hashes of their source files,
                // and this list is reloaded for every file.
                var alreadyCopiedFrame = new XPCollection<StandardProductFrame>(session).Select(x => x.DirectoryName).ToList();
                if (IsValidFrameFile(file))
                {
                    string nameHash = file.Hash();

                    var destinationFile = DiLandRepository.Current.FramesDirectory.GetExistingOrUniqueChildFile(file);

                    // A file is skipped only when the destination file exists and a frame with the
                    // same hash is already registered; otherwise it is copied and a new frame is
                    // added.
                    if (destinationFile.Exists && alreadyCopiedFrame.Contains(nameHash))
                        continue;

                    file.CopyThroughtTo(destinationFile.FullName);
                    var frame = new StandardProductFrame(session)
                    {
                        HasToPrepare = true,
                        FrameImage = destinationFile.Name,
                        Position = nextPosition++,
                        DirectoryName = nameHash
                    };
                    // Supported languages are derived from the file name without its extension.
                    frame.SetSupportedLanguagesByName(file.NameWithoutExtension);
                    category.Children.Add(frame);
                }

                IncrementProgressValue(1);
            }
        }

        private void RegisterFrames(Session session, DirectoryInfoEx directory, PresentationCategory category)
        {
            // Subcategory positions start from the category's next position, computed before this
            // directory's frames are added.
            int nextPosition = GetNextPosition(category);
            var files = directory.GetFiles(FrameSearchPattern);
            RegisterFrames(session, files, category);

            foreach (var subdirectory in directory.GetDirectories("*"))
            {
                CheckStatus(true);

                var subcategory = new PresentationCategory(session)
                {
                    Name = subdirectory.Name,
                    Position = nextPosition++
                };
                // Each subcategory's translations are loaded from a Texts.ini file in its own
                // folder.
                subcategory.LoadTranslationsFromFile(subdirectory.GetChildFile("Texts.ini").FullName);
                category.Children.Add(subcategory);

                // Recursion is depth-first, so a subdirectory's whole subtree is imported before
                // its next sibling.
                RegisterFrames(session, subdirectory, subcategory);
            }
        }
    }
}
