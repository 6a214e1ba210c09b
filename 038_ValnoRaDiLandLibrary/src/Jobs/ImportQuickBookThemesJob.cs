/*
 * Imports QuickBook themes from a folder tree into the persistent presentation-category hierarchy.
 * Each subdirectory of the source becomes, or updates, a QuickBookTheme under the given parent
 * category. Its name, translations and language lists come from the theme's Data.ini. For each
 * theme, RegisterBackgrounds copies JPEG backgrounds into the repository's backgrounds directory.
 * RegisterIDPhotoCardGraphics copies PSD/PNG graphics into the ID-photo-card graphics directory.
 * Both recurse into subfolders, assign increasing positions and create the matching domain
 * objects. All changes are committed in one unit of work, and per-file failures set
 * fileImportFailed, which stops the optional deletion of the source.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using DevExpress.Data.Filtering;
using DevExpress.Xpo;
using ValnoRa.Base;
using ValnoRa.Base.Configuration;
using ValnoRa.Base.DigitalSignage;
using ValnoRa.Base.IO;
using ValnoRa.Base.Utils;
using ValnoRa.DiLand.Library.Domain;
using Org.Mentalis.Files;

namespace ValnoRa.DiLand.Library.Jobs
{
    public class ImportQuickBookThemesJob : ValnoRa.Base.Jobs.Job
    {
        private readonly bool deleteAfterImport;
        /// <summary>
        /// Set by per-file failures in either Register method and reset at the start of each run;
        /// deletion of the source is allowed only if it stays false.
        /// </summary>
        private bool fileImportFailed;
        private readonly object parentCategoryKey;
        private readonly DirectoryInfoEx sourceDir;

        public ImportQuickBookThemesJob(string path, object parentCategoryKey, bool deleteAfterImport = false)
        {
            sourceDir = new DirectoryInfoEx(path, false);
            this.parentCategoryKey = parentCategoryKey;
            this.deleteAfterImport = deleteAfterImport;
        }

        protected override int GetProgressMaximum()
        {
            // Progress maximum is every file under the source recursively, though only processed
            // image files advance the counter.
            return sourceDir.CountFiles(true, "*.*");
        }

        protected override void OnExecute()
        {
            fileImportFailed = false;
            using (var unitOfWork = new UnitOfWork())
            {
                // Themes are matched and added under this category, which is loaded by key in the
                // same unit of work.
                var category = unitOfWork.GetObjectByKey<PresentationCategory>(parentCategoryKey);

                foreach (var dir in sourceDir.GetDirectories("*"))
                {
                    // A same-named child that is not a QuickBookTheme yields null from the cast,
                    // so a new theme is created beside it.
                    var newTheme = category.Children.FirstOrDefault(x => x.Name == dir.Name) as QuickBookTheme;
                    if (newTheme == null)
                    {
                        newTheme = new QuickBookTheme(unitOfWork)
                                                {
                                                    Name = dir.Name,
                                                    SelectIDPhotoCardGraphicBeforePhotos = true
                                                };
                        category.AddChild(newTheme);
                    }
                    // Both holder categories are created on demand, so existing themes imported
                    // earlier gain any that are missing.
                    if (newTheme.BackgroundPresentationCategory == null)
                    {
                        newTheme.BackgroundPresentationCategory = new PresentationCategory(unitOfWork);
                    }
                    if (newTheme.IDPhotoCardGraphicPresentationCategory == null)
                    {
                        newTheme.IDPhotoCardGraphicPresentationCategory = new PresentationCategory(unitOfWork);
                    }

                    var ini = new IniReader(dir.GetChildFile("Data.ini").FullName);
                    var names = new Dictionary<string, string>();
                    names["en"] = ini.ReadString("Theme", "NameEn", string.Empty);
                    names["de"] = ini.ReadString("Theme", "NameDe", string.Empty);
                    // A translation is written only if at least one language name is set; a blank
                    // one then falls back to the folder name.
                    if (names.Values.Any(x => x.HasContent()))
                    {
                        var translation = newTheme.GetOrCreateTranslation("Name");
                        translation.English = names["en"].OrDefault(dir.Name);
                        translation.German = names["de"].OrDefault(dir.Name);
                    }
                    newTheme.SupportedLanguages = ini.ReadString("Theme", "SupportedLanguages", string.Empty);
                    newTheme.UnsupportedLanguages = ini.ReadString("Theme", "UnsupportedLanguages", string.Empty);

                    // The category's session is the unit of work here, so the new backgrounds and
                    // graphics join the same commit.
                    RegisterBackgrounds(category.Session, dir, newTheme.BackgroundPresentationCategory);
                    RegisterIDPhotoCardGraphics(category.Session, dir, newTheme.IDPhotoCardGraphicPresentationCategory, ini);

                    newTheme.Purge();
                }

                // A single commit after all themes; an exception escaping the loop leaves
                // everything uncommitted.
                unitOfWork.CommitChanges();
            }

            if (deleteAfterImport && !fileImportFailed)
            {
                sourceDir.SafeDeleteContent();
            }
        }

        /// <summary>
        /// Returns one past the highest existing child position, or 0 for an empty category; for
        /// positions 0, 3 and 5 it returns 6.
        /// </summary>
        private int GetNextPosition(PresentationCategory category)
        {
            if (category.Children.Count > 0)
            {
                return category.Children.Max(item => item.Position) + 1;
            }
            return 0;
        }

        /// <summary>
        /// Samples every 20th pixel in both directions and averages the HSB brightness; 0.5 or more
        /// counts as light. A 100x60 image samples 5 columns × 3 rows = 15 pixels.
        /// </summary>
        private bool IsLight(string filePath)
        {
            using (var bitmap = new Bitmap(filePath))
            {
                var sum = 0.0;
                var width = bitmap.Width;
                var height = bitmap.Height;
                var count = 0;
                for (var i = 0; i < width; i = i + 20)
                {
                    for (var j = 0; j < height; j = j + 20)
                    {
                        var pixel = bitmap.GetPixel(i, j);
                        sum += pixel.GetBrightness();
                        count++;
                    }
                }
                var brightness = sum / count;
                var threshold = 0.5;
                if (brightness >= threshold)
                {
                    return true;
                }
            }
            return false;
        }

        private void RegisterBackgrounds(Session session, DirectoryInfoEx directory, PresentationCategory category)
        {
            // Content hashes of every file already in the backgrounds directory; a source file
            // with the same content is skipped regardless of its name.
            var existing = DiLandRepository.Current.BackgroundsDirectory.GetFiles("*").Select(x => x.Hash()).ToList();

            var position = GetNextPosition(category);

            var ini = new IniReader(directory.GetChildFile("Data.ini").FullName);

            // Files are processed in name order, so positions follow file names.
            foreach (var file in directory.GetFiles("*.jpg").OrderBy(x => x.Name))
            {
                CheckStatus();
                try
                {
                    if (existing.Contains(file.Hash()))
                    {
                        continue;
                    }
                    // A target that already exists is treated as already imported and skipped
                    // without taking a position.
                    var target = DiLandRepository.Current.BackgroundsDirectory.GetExistingOrUniqueChildFile(file);
                    if (target.Exists)
                    {
                        continue;
                    }
                    file.CopyThroughtTo(target.FullName);
                    // IgnoreName defaults to true, so a background gets a name only when its
                    // Data.ini section sets IgnoreName to false.
                    var background = new ProductImageBackground(session)
                                           {
                                               Name = ini.ReadBoolean(file.Name, "IgnoreName", true) ? string.Empty : file.NameWithoutExtension,
                                               BeginNewPage = ini.ReadBoolean(file.Name, "BeginNewPage", false),
                                               BackgroundImage = target.Name,
                                               Position = position++
                                           };

                    // Text color is resolved in order: the file's own section, the [Default]
                    // section, then black on light images and white on dark ones.
                    background.TextColor = ini.ReadString(file.Name, "TextColor", string.Empty);
                    if (StringUtils.IsNullOrEmpty(background.TextColor))
                    {
                        background.TextColor = ini.ReadString("Default", "TextColor", string.Empty);
                    }
                    if (StringUtils.IsNullOrEmpty(background.TextColor))
                    {
                        if (IsLight(file.FullName))
                        {
                            background.TextColor = "#FF000000";
                        }
                        else
                        {
                            background.TextColor = "#FFFFFFFF";
                        }
                    }
                    background.InitializeColors();
                    category.Children.Add(background);
                }
                catch (Exception ex)
                {
                    // The error is logged and the next file is still processed, while later source
                    // deletion is blocked.
                    fileImportFailed = true;
                    Logger.Error(ex);
                }
                finally
                {
                    IncrementProgressValue();
                }
            }

            // Subfolders take positions after this level's files; each one that directly holds
            // JPEGs becomes a child category and is filled recursively from its own Data.ini.
            foreach (var dir in directory.GetDirectories("*"))
            {
                CheckStatus();
                try
                {
                    if (dir.GetFiles("*.jpg").Count == 0)
                    {
                        continue;
                    }
                    var newCategory = category.GetOrCreateChildCategoryByName(dir.Name);
                    newCategory.Position = position++;
                    RegisterBackgrounds(session, dir, newCategory);
                }
                catch (Exception ex)
                {
                    Logger.Error(ex);
                }
            }
        }

        /// <summary>
        /// Registers ID-photo-card graphics from one folder into category and recurses into
        /// subfolders. The ini argument supplies the language lists and is replaced by a
        /// subfolder's Data.ini where one exists.
        /// </summary>
        private void RegisterIDPhotoCardGraphics(Session session, DirectoryInfoEx directory, PresentationCategory category, IniReader ini)
        {
            var position = GetNextPosition(category);

            var graphicsIni = new IniReader(directory.GetChildFile("IDPhotoCardGraphics.ini").FullName);
            var list = new List<IDPhotoCardGraphic>();

            // Sections in IDPhotoCardGraphics.ini whose file is not present in this folder
            // describe graphics recorded earlier; they are restored from the ini values.
            foreach (var section in graphicsIni.GetSectionNames())
            {
                CheckStatus();
                if (!directory.GetChildFile(section).Exists)
                {
                    var name = graphicsIni.ReadString(section, "Name", string.Empty);
                    var hash = graphicsIni.ReadString(section, "OriginalGraphicFileHash", string.Empty);

                    // Entries without a hash are ignored; otherwise an existing graphic matching
                    // by name or by hash is updated, and only a newly created one is added to the
                    // category below.
                    if (!StringUtils.IsNullOrEmpty(hash))
                    {
                        var graphic = session.FindObject<IDPhotoCardGraphic>(CriteriaOperator.Parse("Name = ? OR OriginalGraphicFileHash = ?", name, hash));
                        if (graphic == null)
                        {
                            graphic = new IDPhotoCardGraphic(session);
                            list.Add(graphic);
                        }

                        graphic.Name = name;
                        graphic.Graphic = graphicsIni.ReadString(section, "Graphic", string.Empty);
                        graphic.OriginalGraphicFileHash = hash;
                        graphic.DirectoryName = graphicsIni.ReadString(section, "DirectoryName", string.Empty);
                        graphic.Position = position++;
                    }
                }
            }

            foreach (var file in directory.GetFiles("*.psd|*.png"))
            {
                CheckStatus();
                try
                {
                    var fileHash = file.Hash();

                    // As with backgrounds, an existing target means the file is skipped; no
                    // hash-based check is made here.
                    var target = DiLandRepository.Current.IDPhotoCardGraphicsDirectory.GetExistingOrUniqueChildFile(file);
                    if (target.Exists)
                    {
                        continue;
                    }

                    file.CopyThroughtTo(target.FullName);
                    var graphic = new IDPhotoCardGraphic(session)
                                      {
                                          Name = file.NameWithoutExtension,
                                          Graphic = target.Name,
                                          Position = position++
                                      };
                    list.Add(graphic);

                    // Each newly imported file is recorded under its own section in
                    // IDPhotoCardGraphics.ini.
                    graphicsIni.Write(file.Name, "Name", graphic.Name);
                    graphicsIni.Write(file.Name, "Graphic", graphic.Graphic);
                    graphicsIni.Write(file.Name, "OriginalGraphicFileHash", fileHash);
                    graphicsIni.Write(file.Name, "DirectoryName", fileHash);
                }
                catch (Exception ex)
                {
                    fileImportFailed = true;
                    Logger.Error(ex);
                }
                finally
                {
                    IncrementProgressValue();
                }
            }

            // Only graphics created in this call get the language lists and are attached to
            // category; updated ones stay where they were.
            foreach (var item in list)
            {
                item.SupportedLanguages = ini.ReadString("Data", "SupportedLanguages", string.Empty);
                item.UnsupportedLanguages = ini.ReadString("Data", "UnsupportedLanguages", string.Empty);
                category.Children.Add(item);
            }

            foreach (var dir in directory.GetDirectories("*"))
            {
                CheckStatus();
                try
                {
                    // Only subfolders that directly contain PSD or PNG files are processed.
                    if (dir.GetFiles("*.psd|*.png").Count == 0)
                    {
                        continue;
                    }

                    var f = dir.GetChildFile("Data.ini");
                    if (f.Exists)
                    {
                        // The reassignment also carries over to later sibling subfolders that have
                        // no Data.ini of their own.
                        ini = new IniReader(f.FullName);
                    }

                    // An underscore-prefixed folder adds its graphics to the current category
                    // instead of creating a child category.
                    if (dir.Name.StartsWith("_"))
                    {
                        RegisterIDPhotoCardGraphics(session, dir, category, ini);
                    }
                    else
                    {
                        var newCategory = category.GetOrCreateChildCategoryByName(dir.Name);
                        newCategory.Position = position++;
                        RegisterIDPhotoCardGraphics(session, dir, newCategory, ini);
                    }
                }
                catch (Exception ex)
                {
                    Logger.Error(ex);
                }
            }
        }
    }
}
