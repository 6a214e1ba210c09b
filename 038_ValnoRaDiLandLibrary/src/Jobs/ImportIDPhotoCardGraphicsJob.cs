/*
 * Imports *.psd graphics, either from an explicit file list or from a directory tree. Each file is
 * copied into the repository's ID photo card graphics directory and registered as an
 * IDPhotoCardGraphic under a presentation category, and each subdirectory becomes a child
 * category, recursively. With a category key the job opens its own unit of work, loads the
 * category and commits. Otherwise it works in the supplied category's session and commits nothing.
 * Afterwards, TrueType fonts from the source directory are copied to the fonts directory, and the
 * source content can be deleted.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using ValnoRa.Base.IO;
using ValnoRa.Base.Jobs;
using ValnoRa.Base.Logging;

using ValnoRa.DiLand.Library.Domain;

namespace ValnoRa.DiLand.Library.Jobs {
    public class ImportIDPhotoCardGraphicsJob : Job {
        private const string SearchPattern = "*.psd";

        private readonly bool deleteAfterImport;
        /// <summary>
        /// Starts empty so the Count checks choose the directory path for the directory
        /// constructors; the list constructor replaces it with its own copy.
        /// </summary>
        private readonly List<FileInfoEx> files = new List<FileInfoEx>();
        private readonly object parentCategoryKey;

        private readonly DirectoryInfoEx sourceDir;

        /// <summary>
        /// Not readonly because the key constructor leaves it null and OnExecute loads it from the
        /// key.
        /// </summary>
        private PresentationCategory parentCategory;

        public ImportIDPhotoCardGraphicsJob(List<FileInfoEx> files,
                                            PresentationCategory parentCategory) {
            this.files = files.ToList();
            this.parentCategory = parentCategory;
        }

        public ImportIDPhotoCardGraphicsJob(string path, PresentationCategory parentCategory) {
            sourceDir = new DirectoryInfoEx(path, false);
            this.parentCategory = parentCategory;
        }

        public ImportIDPhotoCardGraphicsJob(string path, object parentCategoryKey, bool deleteAfterImport) {
            sourceDir = new DirectoryInfoEx(path, false);
            this.parentCategoryKey = parentCategoryKey;
            this.deleteAfterImport = deleteAfterImport;
        }

        /// <summary>
        /// One progress step per listed file, or per *.psd file as counted by CountFiles;
        /// RegisterItems increments once per file, including skipped ones.
        /// </summary>
        protected override int GetProgressMaximum() {
            if (files.Count > 0) {
                return files.Count;
            } else {
                return sourceDir.CountFiles(true, SearchPattern);
            }
        }

        protected override void OnExecute() {
            // Without a key, the category given to the constructor is used directly, and
            // committing is left to the owner of its session.
            if (parentCategoryKey == null) {
                ExecuteInSession(parentCategory.Session);
            } else {
                using (var uow = new DevExpress.Xpo.UnitOfWork()) {
                    parentCategory = uow.GetObjectByKey<PresentationCategory>(parentCategoryKey);
                    ExecuteInSession(uow);
                    uow.CommitChanges();
                }
            }

            // Fonts are copied after the commit; a font that already exists in the fonts directory
            // is left as it is.
            InstallFonts();

            if (deleteAfterImport) {
                sourceDir.SafeDeleteContent();
            }
        }

        private void ExecuteInSession(DevExpress.Xpo.Session session) {
            // A non-empty file list takes precedence over the directory.
            if (files.Count > 0) {
                RegisterItems(parentCategory.Session, files, parentCategory);
            } else {
                RegisterItems(parentCategory.Session, sourceDir, parentCategory);
            }
        }

        /// <summary>
        /// New items continue after the highest existing child position; e.g. children at 0, 3 and
        /// 5 give 6, and an empty category starts at 0.
        /// </summary>
        private int GetNextPosition(PresentationCategory category) {
            if (category.Children.Count > 0) {
                return category.Children.Max(item => item.Position) + 1;
            } else {
                return 0;
            }
        }

        /// <summary>
        /// Runs only for directory imports; all subdirectories are searched for *.ttf, and an
        /// existing font with the same name is never overwritten.
        /// </summary>
        private void InstallFonts() {
            if (sourceDir == null) {
                return;
            }

            foreach (FileInfoEx file in Directory.GetFiles(sourceDir.FullName, "*.ttf", SearchOption.AllDirectories).Select(x => new FileInfoEx(x))) {
                DirectoryInfoEx destDir = DiLandRepository.Current.FontsDirectory;
                FileInfoEx destFile = destDir.GetChildFile(file.Name);
                if (!destFile.Exists) {
                    file.CopyTo(destFile.FullName, false);
                }
            }
        }

        /// <summary>
        /// Names beginning with a dot are skipped, but they still count toward progress.
        /// </summary>
        private bool IsValidFile(FileInfoEx file) {
            if (file.Name.StartsWith(".")) {
                return false;
            }

            return true;
        }

        private void RegisterItems(DevExpress.Xpo.Session session,
                                   ICollection<FileInfoEx> files,
                                   PresentationCategory category) {
            int position = GetNextPosition(category);
            foreach (FileInfoEx file in files) {
                CheckStatus(true);

                if (IsValidFile(file)) {
                    FileInfoEx destFile = DiLandRepository.Current.IDPhotoCardGraphicsDirectory.GetChildFile(file.Name);
                    // An identical file already in place is not copied again; a same-named file
                    // with different content is copied again from the source.
                    bool destFileMustBeCopied = !destFile.Exists || !destFile.EqualsByContent(file.FullName);
                    if (destFileMustBeCopied) {
                        file.CopyThroughtTo(destFile.FullName);
                    }

                    var idPhotoCardGraphic = new IDPhotoCardGraphic(session) {
                        HasToPrepare = true,
                        Graphic = destFile.Name,
                        Position = position++
                    };
                    idPhotoCardGraphic.MarkToPrepare();

                    category.Children.Add(idPhotoCardGraphic);
                }
                IncrementProgressValue();
            }
        }

        private void RegisterItems(DevExpress.Xpo.Session session,
                                   DirectoryInfoEx directory,
                                   PresentationCategory category) {
            // Read before this directory's files are registered, so subcategory numbering starts
            // at the same value as the files; e.g. an empty category gives files 0, 1 and
            // subcategories 0, 1.
            int position = GetNextPosition(category);
            RegisterItems(session, directory.GetFiles(SearchPattern), category);
            foreach (DirectoryInfoEx subDir in directory.GetDirectories("*")) {
                CheckStatus(true);

                // Each subdirectory maps to a child category looked up or created by name, and its
                // position is reassigned on every import.
                PresentationCategory subCategory = category.GetOrCreateChildCategoryByName(subDir.Name);
                subCategory.Position = position++;
                RegisterItems(session, subDir, subCategory);
            }
        }
    }
}
