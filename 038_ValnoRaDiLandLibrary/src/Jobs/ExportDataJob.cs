/*
 * Builds an export package from the database and the repository folders. OnExecute first decides
 * the useTinies flag. It then writes an XML document to Data.txt holding the import options and
 * the database settings, and picks one content branch: digital signage only, a single output
 * profile, or everything. Each branch appends XML nodes and adds entries to one shared list of
 * external files. After that, theme files, a font list, backup files and special files are added,
 * and listed files are copied into a destination directory that mirrors their repository folder.
 * Finally Translations.txt is written and the directory may be zipped. useTinies is read by every
 * GetExpNode call, so it must be set before any branch runs.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using System.Threading;
using System.Xml.Linq;
using ValnoRa.Base.IO;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.DiLand.Library.Domain.OutputProfiles;
using ValnoRa.Base.Jobs;
using DevExpress.Xpo;
using ValnoRa.DiLand.Library.Domain.Products;
using ValnoRa.Base.Utils;
using System.Data.SqlClient;
using ValnoRa.Base.Logging;
using System.Windows;
using System.IO;
using System.Reflection;
using ValnoRa.DiLand.WebReferences.RemoteServiceProxy;
using ValnoRa.DiLand.WebReferences;
using ValnoRa.Base.Imaging;
using ValnoRa.Base;

namespace ValnoRa.DiLand.Library.Jobs
{
    /// <summary>
    /// Set the public properties before execution. The public constructor that is called decides
    /// whether output goes into a caller-given directory or into a temporary directory that is then
    /// zipped into a file.
    /// </summary>
    public class ExportDataJob : Job
    {
        /// <summary>
        /// When set, OnExecute writes all output straight into this directory instead of the
        /// temporary one.
        /// </summary>
        private readonly DirectoryInfoEx destinationDirectory;
        /// <summary>
        /// When set, the working directory is zipped into this file at the end of OnExecute. Each
        /// public constructor sets only one of the two destination fields, so a job built with a
        /// file always works in a temporary directory.
        /// </summary>
        private readonly FileInfoEx destinationFile;

        /// <summary>
        /// With a file destination, the export is built in a temporary directory and then zipped
        /// into this file, protected by Password.
        /// </summary>
        public ExportDataJob(FileInfoEx destinationFile)
            : this()
        {
            this.destinationFile = destinationFile;
        }

        /// <summary>
        /// With a directory destination, destinationFile stays null, so the files are left unzipped
        /// in this directory.
        /// </summary>
        public ExportDataJob(DirectoryInfoEx destinationDirectory)
            : this()
        {
            this.destinationDirectory = destinationDirectory;
        }

        /// <summary>
        /// Holds the defaults shared by both public constructors. DiLandOutputProfileName "DiLand"
        /// feeds the type names built in GetDiLandOutputProfiles. The two collections are created
        /// here because their setters are private, so callers can only add to them.
        /// </summary>
        private ExportDataJob()
        {
            this.ExportDiLandOutputProfile = false;
            this.DiLandOutputProfileName = "DiLand";
            this.PricesImportStrategy = CollectionImportStrategy.Replace;
            this.DefaultObjectImportStrategy = ObjectImportStrategy.InsertOrUpdate;
            this.AlwaysOverwriteSensibleProperties = true;
            this.ExportDefaultDigitalSignageSequence = true;
            this.OverwriteDefaultProductPresentationCategoryTemplate = false;
            this.RegenerateProductCategories = false;
            this.DefaultProductPresentationCategoryKey = null;
            this.FilterByDefaultProductPresentationCategory = false;
            this.ExportExternalFiles = true;
            this.FilesToBackup = new List<FileInfoEx>();
            this.SpecialFiles = new Dictionary<string, FileInfoEx>();
        }
        
        private readonly List<string> filesToAdd = new List<string>();
        /// <summary>
        /// Reset at the start of every OnExecute. It is passed to each GetExpNode call, and when
        /// true it also causes .png files in theme directories to be left out of the export.
        /// </summary>
        private bool useTinies;

        #region Public Properties
        /// <summary>
        /// Written as an attribute on the Data root. In ExportAll it also decides whether order
        /// operators, order tags, the kiosk service type category and output profile fix fees are
        /// exported.
        /// </summary>
        public bool AlwaysOverwriteSensibleProperties { get; set; }

        /// <summary>
        /// The job reports that it cannot be cancelled once started.
        /// </summary>
        public override bool CancellationSupported
        {
            get { return false; }
        }

        /// <summary>
        /// Sent to the remote service in OnExecute for home exports. It is also written on the
        /// merged DiLand output profile node when it has content.
        /// </summary>
        public String SelvaLorAccountCode {get; set; }
        public String SelvaLorConfigurationCode {get; set; }
        /// <summary>
        /// When set, and ExportDefaultDigitalSignageSequence is true, ExportAll exports only this
        /// sequence instead of the three sequences from the settings.
        /// </summary>
        public int? DefaultDigitalSignageSequenceKey { get; set; }

        public ObjectImportStrategy DefaultObjectImportStrategy { get; set; }
        /// <summary>
        /// When set, this category replaces the settings' default product category in ExportAll.
        /// Together with FilterByDefaultProductPresentationCategory it also narrows which products
        /// are exported.
        /// </summary>
        public int? DefaultProductPresentationCategoryKey { get; set; }

        /// <summary>
        /// Used as the prefix of the merged profile's element names and as the namespace segment of
        /// its Sys_Type values.
        /// </summary>
        public string DiLandOutputProfileName { get; set; }
        public bool ExportDefaultDigitalSignageSequence { get; set; }
        /// <summary>
        /// Takes precedence over OutputProfileKey. When true, only the two digital signage
        /// sequences from the settings are exported.
        /// </summary>
        public bool ExportDigitalSignageOnly { get; set; }
        /// <summary>
        /// When true, retailer products are dropped, output profiles are merged into one DiLand
        /// node, retailer configurations are skipped, and useTinies may become true.
        /// </summary>
        public bool ExportDiLandOutputProfile { get; set; }
        /// <summary>
        /// When false, collected files still appear in the result's file list but none are copied
        /// into the destination directory.
        /// </summary>
        public bool ExportExternalFiles { get; set; }
        /// <summary>
        /// Each existing file is copied by name into a FilesToBackup subdirectory. A later file
        /// with the same name replaces an earlier one, and missing files are skipped.
        /// </summary>
        public List<FileInfoEx> FilesToBackup { get; private set; }
        public bool FilterByDefaultProductPresentationCategory { get; set; }
        /// <summary>
        /// For home exports, .psd files are not copied, all output profiles go into the merged
        /// DiLand node, and the remote retailer check may turn useTinies off.
        /// </summary>
        public bool IsForHome { get; set; }
        /// <summary>
        /// Used only when ExportDigitalSignageOnly is false. It restricts the export to the output
        /// profile with this Oid and the products whose default channel uses it.
        /// </summary>
        public int? OutputProfileKey { get; set; }

        public bool OverwriteDefaultProductPresentationCategoryTemplate { get; set; }
        public bool OverwriteDigitalSignageSequence { get; set; }
        /// <summary>
        /// Passed to the zip step only, so it has no effect when the job writes to a directory.
        /// </summary>
        public string Password { get; set; }
        /// <summary>
        /// Added to the Data root only when it has content.
        /// </summary>
        public String PatchId { get; set; }

        public CollectionImportStrategy PricesImportStrategy { get; set; }
        /// <summary>
        /// Written on the Data root when non-empty. It also names the font list file, unless it
        /// equals "DEFAULT" in any letter case.
        /// </summary>
        public string ProductLibrary { get; set; }

        /// <summary>
        /// The job reports no progress while it runs.
        /// </summary>
        public override bool ProgressSupported
        {
            get { return false; }
        }

        public bool RegenerateProductCategories { get; set; }
        /// <summary>
        /// The key is the destination file name inside the SpecialFiles subdirectory and the value
        /// is the source file. Sources that do not exist are skipped.
        /// </summary>
        public Dictionary<string, FileInfoEx> SpecialFiles { get; private set; }
        #endregion

        #region Protected Methods
        /// <summary>
        /// Requests a multithreaded apartment from the Job base class for this job.
        /// </summary>
        protected override ApartmentState GetThreadApartmentState()
        {
            return ApartmentState.MTA;
        }

        /// <summary>
        /// The order of steps matters here. useTinies is computed first, then the export branch
        /// fills externalFiles and the XML, then extra files are collected, and copying runs only
        /// after every list entry exists. Data.txt is saved after copying and before
        /// Translations.txt, and zipping comes last, once the directory is complete.
        /// </summary>
        protected override void OnExecute()
        {
            // Called before any session is opened in this method.
            DomainHelper.Purge();

            // Cleared explicitly so a value left over from an earlier run of the same job instance
            // cannot leak into this one.
            useTinies = false;
            // useTinies ends up true only when ExportDiLandOutputProfile is set, no output profile
            // has ProcessOnKiosk, and the export is either not for home or the SelvaLor account
            // cannot manage retailers.
            if (this.ExportDiLandOutputProfile)
            {
                useTinies = true;
                using (var session = new Session())
                {
                    var outputProfiles = DomainHelper.GetOutputProfiles(session);
                    // A single kiosk-processed output profile is enough to keep full-size files.
                    if (outputProfiles.Any(x => x.ProcessOnKiosk))
                    {
                        useTinies = false;
                    }
                    else if (this.IsForHome)
                    {
                        // This remote call is reached only when ExportDiLandOutputProfile is set,
                        // no profile is processed on a kiosk, and IsForHome is true.
                        Proxies proxies = ProxyManager.GetProxies();
                        var retailerService = proxies.RemoteService;

                        if (retailerService.CanAccountManageRetailers(this.SelvaLorAccountCode))
                        {
                            useTinies = false;
                        }
                    }
                }
            }

            ExportDataJobResult result = new ExportDataJobResult();

            // A temporary directory is always created. It is replaced as the working directory
            // when a destination directory was supplied.
            using (TemporaryContext context = new TemporaryContext())
            {
                DirectoryInfoEx destinationDirectory = context.GetDirectory();

                if (this.destinationDirectory != null)
                {
                    destinationDirectory = this.destinationDirectory;
                }

                // Both files receive XML content even though their extension is .txt.
                FileInfoEx destinationFileData = destinationDirectory.GetChildFile("Data.txt");
                FileInfoEx destinationFileTranslations = destinationDirectory.GetChildFile("Translations.txt");

                XDocument destinationDocument = new XDocument();

                // Enum options are written by their names and booleans as "true" or "false". The
                // importer can therefore read the chosen strategies from the Data root element.
                XElement dataElement = new XElement("Data");
                if (!string.IsNullOrEmpty(this.ProductLibrary))
                {
                    dataElement.Add(new XAttribute("ProductLibrary", this.ProductLibrary));
                }
                dataElement.Add(new XAttribute("PricesImportStrategy", this.PricesImportStrategy));
                dataElement.Add(new XAttribute("DefaultObjectImportStrategy", this.DefaultObjectImportStrategy));
                dataElement.Add(new XAttribute("AlwaysOverwriteSensibleProperties", this.AlwaysOverwriteSensibleProperties));
                dataElement.Add(new XAttribute("OverwriteDefaultProductPresentationCategoryTemplate", this.OverwriteDefaultProductPresentationCategoryTemplate));
                dataElement.Add(new XAttribute("RegenerateProductCategories", this.RegenerateProductCategories));
                dataElement.Add(new XAttribute("ShowNameInInches", DomainHelper.ShowNameInInches));
                destinationDocument.Add(dataElement);

                // This list is shared by every export method and GetExpNode call, and each may add
                // files to it. At the end it becomes the result's file list and the list of files
                // to copy.
                List<ExportDataJobFileInfo> externalFiles = new List<ExportDataJobFileInfo>();
                XElement settingsElement = new XElement("DatabaseSettings");
                var settings = DiLand.Library.Domain.Settings.GetSettings(null);
                // The settings object writes itself into the DatabaseSettings element and may add
                // the files it refers to.
                settings.WriteToXElement(settingsElement, externalFiles);
                dataElement.Add(settingsElement);

                if (StringUtils.HasContent(this.PatchId))
                {
                    dataElement.Add(new XAttribute("PatchId", this.PatchId));
                }

                // Exactly one branch runs. Digital signage only beats OutputProfileKey, and with
                // neither of them everything is exported.
                if (this.ExportDigitalSignageOnly)
                {
                    this.ExportDigitalSignage(dataElement, externalFiles);
                }
                else if (this.OutputProfileKey != null)
                {
                    this.ExportOutputProfile(OutputProfileKey.Value, dataElement, externalFiles);
                }
                else
                {
                    this.ExportAll(dataElement, externalFiles);
                }

                using (var session = new Session())
                {
                    // Collects the distinct, non-empty SLTheme names across all QuickBook themes
                    // in the database. Each theme directory that exists then has all its files, at
                    // any depth, added to the list.
                    var themesUsed = new XPCollection<QuickBookTheme>(session).Select(x => x.SLTheme).Distinct().Where(x => StringUtils.HasContent(x)).ToArray();
                    foreach (var theme in themesUsed)
                    {
                        var themeDirectory = DiLandRepository.Current.SLThemesDirectory.GetChildDirectory(theme, false);
                        if (themeDirectory.Exists)
                        {
                            var files = System.IO.Directory.GetFiles(themeDirectory.FullName, "*.*", System.IO.SearchOption.AllDirectories);
                            foreach (var file in files)
                            {
                                // With useTinies, .png files in theme directories are left out.
                                // Every other extension is still added.
                                if (useTinies)
                                {
                                    FileInfoEx fileInfo = new FileInfoEx(file);
                                    if (StringUtils.SafeEquals(fileInfo.Extension, ".png", StringComparison.OrdinalIgnoreCase))
                                    {
                                        continue;
                                    }
                                }

                                externalFiles.Add(new ExportDataJobFileInfo(file));
                            }
                        }
                    }
                }

                // Adds the FontsLists text file for the product library, if one applies.
                this.AddFontDescriptor(destinationDirectory);
                foreach (var fileToBackup in FilesToBackup)
                {
                    if (fileToBackup.Exists)
                    {
                        // The FilesToBackup folder is flat. Only the file name is kept, so the
                        // source directory structure is lost.
                        var destinationFile = destinationDirectory.GetChildDirectory("FilesToBackup").GetChildFile(fileToBackup.Name);
                        fileToBackup.CopyTo(destinationFile.FullName, true);
                    }
                }
                foreach (var specialFile in SpecialFiles)
                {
                    if (specialFile.Value.Exists)
                    {
                        var destinationFile = destinationDirectory.GetChildDirectory("SpecialFiles").GetChildFile(specialFile.Key);
                        specialFile.Value.CopyTo(destinationFile.FullName, true);
                    }
                }

                this.Logger.Info("Inizio copia dei file");
                // The result lists every collected entry, including files that are later skipped
                // because they are .psd in a home export, are missing, or because copying is
                // turned off.
                result.Files.AddRange(externalFiles);
                foreach (var x in externalFiles)
                {
                    this.Logger.Info(x.File.FullName);
                }

                if (ExportExternalFiles)
                {
                    foreach (ExportDataJobFileInfo externalFile in externalFiles)
                    {
                        var file = externalFile.File;
                        // When a reduced version exists, its content is copied but under the
                        // original file's name and folder. The package therefore references the
                        // original path.
                        var tinyFile = (externalFile.TinyFile ?? file);
                        // In home exports, an entry is skipped entirely when the file to be
                        // copied, the tiny one if present, has a .psd extension. For other exports
                        // every entry is considered.
                        if (!this.IsForHome || !string.Equals(tinyFile.Extension, ".psd", StringComparison.OrdinalIgnoreCase))
                        {
                            // The destination subdirectory comes from the original file's path
                            // relative to the directory named like the repository root. This keeps
                            // the repository layout inside the package.
                            string relativePath = file.GetRelativePathUntilDirectoryName(DiLandRepository.Current.Directory.Name, false);
                            DirectoryInfoEx destinationDir = destinationDirectory.GetChildDirectory(relativePath);
                            FileInfoEx destinationFile = destinationDir.GetChildFile(file.Name);
                            if (tinyFile.Exists)
                            {
                                // The first copy wins. If the same file was added twice, for
                                // example once by a theme and once by a folder scan, the second
                                // entry only logs that the destination already exists.
                                if (!destinationFile.Exists)
                                {
                                    this.Logger.Info("Copia del file", LogParams.Add("File", tinyFile.FullName).And("Directory", destinationDir.FullName));
                                    tinyFile.CopyTo(destinationFile.FullName, true);
                                }
                                else
                                {
                                    this.Logger.Info("Il file di destinazione esiste già", LogParams.Add("File", file.FullName).And("Directory", destinationDir.FullName));
                                }
                            }
                            else
                            {
                                // Missing sources are logged and skipped, so one absent file does
                                // not stop the export.
                                this.Logger.Info("Il file da copiare non esiste", LogParams.Add("File", file.FullName));
                            }
                        }
                    }

                    this.Logger.Info("Fine copia dei file");
                }

                // Saved only after every branch has finished adding nodes. An exception earlier in
                // the method leaves no Data.txt behind.
                destinationDocument.Save(destinationFileData.FullName);
                ExportTranslationsFile(destinationFileTranslations);
                this.Logger.Info("File Data.txt salvato", LogParams.Add("File", destinationFileData.FullName));

                if (this.destinationFile != null)
                {
                    // The zip is built from the whole working directory, including Data.txt,
                    // Translations.txt, copied files, the font list and the backup and special
                    // subfolders.
                    ZipUtils.ZipDirectoryContent(this.destinationFile.FullName, destinationDirectory.FullName, 0, Password);
                    this.Logger.Info("File creato", LogParams.Add("File", this.destinationFile.FullName));
                }
            }
            // Result is assigned only when the whole run finishes without throwing.
            this.Result = result;
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Writes FontsLists/&lt;ProductLibrary&gt;.txt with one line per font of that library,
        /// holding its first family name. For example, ProductLibrary "Kids" gives
        /// FontsLists/Kids.txt. Nothing is written for an empty library name or for "DEFAULT".
        /// </summary>
        private void AddFontDescriptor(DirectoryInfoEx directory)
        {
            if (StringUtils.IsNullOrEmpty(this.ProductLibrary)) { return; }
            if (string.Equals(this.ProductLibrary, "DEFAULT", StringComparison.OrdinalIgnoreCase)) { return; }

            FileInfoEx file = directory.GetChildDirectory("FontsLists").GetChildFile(this.ProductLibrary + ".txt");

            // Each font must have at least one family name, because First throws on an empty
            // collection.
            var fontFamilies = DiLandRepository.Current.GetFontsByProductLibrary(this.ProductLibrary).Select(x => x.FamilyNames.First().Value).ToArray();
            System.IO.File.WriteAllLines(file.FullName, fontFamilies);
        }

        /// <summary>
        /// Adds every file under the directory, at any depth and of any extension, with no
        /// filtering and no check for duplicates.
        /// </summary>
        private void AddGenericFiles(DirectoryInfoEx dir, ICollection<ExportDataJobFileInfo> externalFiles)
        {
            var files = System.IO.Directory.GetFiles(dir.FullName, "*.*", System.IO.SearchOption.AllDirectories);
            foreach (var file in files)
            {
                externalFiles.Add(new ExportDataJobFileInfo(file));
            }
        }

        /// <summary>
        /// Image ids are collected from the DalvoVik workflows of every product in the database,
        /// not only the exported ones. Nothing is added when Lanrenex.xml is missing.
        /// </summary>
        private void AddDalvoVikFiles(ICollection<ExportDataJobFileInfo> externalFiles)
        {
            var xmlFile = DiLandRepository.Current.DalvoVikDirectory.GetChildFile("Lanrenex.xml");
            if (xmlFile.Exists)
            {
                DalvoVikReader dalvoVik = DiLandRepository.Current.DalvoVik;
                List<Int32> imageIds = new List<Int32>();

                using (var session = new Session())
                {
                    // Loads every product, not only the exported ones. Products without a DalvoVik
                    // workflow add no ids.
                    var products = new XPCollection<Product>(session);
                    foreach (var product in products)
                    {
                        var workflow = product.GetDalvoVikWorkflow();
                        if (workflow != null)
                        {
                            foreach (var theme in workflow.GetThemes())
                            {
                                imageIds.Add(theme.Image);
                                foreach (var graphic in theme.Graphics)
                                {
                                    imageIds.Add(graphic.Image);
                                    foreach (var page in graphic.Pages)
                                    {
                                        // Each page adds both its background and its mask id. A
                                        // page with both adds two entries, which Distinct
                                        // collapses later if they repeat.
                                        imageIds.Add(page.Background); imageIds.Add(page.Mask);
                                    }
                                }
                            }
                            foreach (var flexyTheme in workflow.GetFlexyThemes())
                            {
                                imageIds.Add(flexyTheme.Image);
                                foreach (var graphic in flexyTheme.Graphics)
                                {
                                    foreach (var bg in graphic.Backgrounds)
                                    {
                                        imageIds.Add(bg.Image);
                                    }
                                }
                                foreach (var bg in flexyTheme.Backgrounds)
                                {
                                    imageIds.Add(bg.Image);
                                }
                            }
                        }
                    }
                }

                // Lanrenex.xml is listed even when no image ids were found. Ids are de-duplicated, and
                // images without an existing file are skipped.
                externalFiles.Add(new ExportDataJobFileInfo(xmlFile.FullName));
                foreach (int imageId in imageIds.Distinct())
                {
                    var zipFile = dalvoVik.GetFile(imageId);
                    if (zipFile != null && zipFile.Exists)
                    {
                        externalFiles.Add(new ExportDataJobFileInfo(zipFile.FullName));
                    }
                }
            }
        }

        /// <summary>
        /// When the object is null, the named element is left out entirely rather than written
        /// empty. An importer therefore sees a missing element, not an empty one.
        /// </summary>
        private void AddSingleObject(XElement root, String elementName, DomainObject singleObject, ICollection<ExportDataJobFileInfo> files)
        {
            if (singleObject != null)
            {
                root.Add(GetSingleObject(elementName, singleObject, files));
            }
        }

        /// <summary>
        /// Looks only at files directly inside the immediate subdirectories of root, not at root
        /// itself or deeper levels. Each matching .png or .jpg is resized to fit 1000x1000 and
        /// saved back under its own name as JPEG at quality 90, so a .png keeps its extension but
        /// holds JPEG data.
        /// </summary>
        private void CompressLargeImages(DirectoryInfoEx root)
        {
            // search for png and jpgs files with big dimensions and resize them
            foreach (var directory in root.GetDirectories("*"))
            {
                foreach (var file in directory.GetFiles("*"))
                {
                    if (file.Extension.Equals(".png", StringComparison.OrdinalIgnoreCase) ||
                        file.Extension.Equals(".jpg", StringComparison.OrdinalIgnoreCase))
                    {
                        using (var image = ImagingUtils.OpenResizedImage(file.FullName, new System.Windows.Size(1000, 1000),
                                                                  ImageDecodeResizeMode.Inner))
                        {
                            image.Save(file.FullName, ImageFileFormat.Jpeg, 90);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// For every file matching pattern at any depth, it creates a sibling with the new
        /// extension through ImageMagick if none exists yet. The format prefix forces the output
        /// encoding whatever the extension is, and the "&gt;" geometry flag only shrinks larger
        /// images. For example, Backgrounds/sea.jpg gives Backgrounds/sea.thumb as a JPEG no bigger
        /// than 300x300.
        /// </summary>
        private void EnsureReducedFiles(DirectoryInfoEx directory, String pattern, String format, String newExtension, String maxSize)
        {
            var files = System.IO.Directory.GetFiles(directory.FullName, pattern, System.IO.SearchOption.AllDirectories).Select(x => new FileInfoEx(x));
            foreach (var file in files)
            {
                try
                {
                    var newFile = file.GetFileWithChangedExtension(newExtension);
                    if (!newFile.Exists)
                    {
                        // Existing reduced files are never regenerated, so a changed source keeps
                        // its old thumbnail until that thumbnail is removed.
                        ImagingUtils.Magick(file.FullName, format + ":" + newFile.FullName, new List<string> { "-resize " + maxSize + "> -quality 75" });
                    }
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Deletes every file at any depth whose lower-cased extension is not in the list.
        /// Extensions must therefore be given in lower case with the leading dot. For example, with
        /// ".png" and ".thumb" a Cliparts file named a.jpg is deleted.
        /// </summary>
        private void EnsureRemoveUnusedFiles(DirectoryInfoEx directory, params String[] extensions)
        {
            var files = System.IO.Directory.GetFiles(directory.FullName, "*.*", System.IO.SearchOption.AllDirectories).Select(x => new FileInfoEx(x));
            // The file list is fully built before deleting starts, so the scan does not run over a
            // changing directory.
            foreach (var file in files.ToList())
            {
                if (!extensions.Contains(file.Extension.ToLowerInvariant()))
                {
                    file.SafeDelete();
                }
            }
        }

        /// <summary>
        /// Exports everything. Clipart thumbnails are created before the cleanup so the .thumb
        /// files survive it. The database nodes are built inside one unit of work, and the
        /// repository folders are scanned after it is disposed.
        /// </summary>
        private void ExportAll(XElement root, List<ExportDataJobFileInfo> externalFiles)
        {
            // The check compares exact types through GetType, so only RetailerProduct itself is
            // excluded, not types derived from it.
            Type[] productTypesToExcludeForDiLandOutputProfile = new Type[] { typeof(RetailerProduct) };
            EnsureReducedFiles(DiLandRepository.Current.BackgroundsDirectory, "*.jpg", "jpg", ".thumb", "300x300");
            EnsureReducedFiles(DiLandRepository.Current.ClipartsDirectory, "*.png", "png", ".thumb", "300x300");
            EnsureRemoveUnusedFiles(DiLandRepository.Current.ClipartsDirectory, ".png", ".thumb");
            using (var uow = new UnitOfWork())
            {
                var settings = DiLand.Library.Domain.Settings.GetSettings(uow);
                // The VAT rate from the settings is stored as a root attribute for the importer.
                root.SetAttributeValue("DefaultVatRate", settings.VatRate);

                var products = DomainHelper.GetAllProducts(uow).ToList();

                if (this.ExportDiLandOutputProfile)
                {
                    products = products.Where(x => !productTypesToExcludeForDiLandOutputProfile.Contains(x.GetType())).ToList();
                }
                
                var outputProfiles = DomainHelper.GetOutputProfiles(uow).ToList();
                var selvaLorConfigurations = new XPCollection<SelvaLorConfiguration>(uow);

                var defaultProductPresentationCategory = settings.DefaultProductPresentationCategory;
                if (DefaultProductPresentationCategoryKey != null)
                {
                    defaultProductPresentationCategory = uow.GetObjectByKey<PresentationCategory>(this.DefaultProductPresentationCategoryKey.Value);
                    if (FilterByDefaultProductPresentationCategory)
                    {
                        // With filtering on, the product list is replaced by the distinct products
                        // linked under the chosen category. They are written once as
                        // AccountProducts here and again as Products below.
                        products = defaultProductPresentationCategory.GetAllChildrenByType<ProductPresentationLink>(false).Select(x => x.Product).Distinct().ToList();
                        if (this.ExportDiLandOutputProfile)
                        {
                            products = products.Where(x => !productTypesToExcludeForDiLandOutputProfile.Contains(x.GetType())).ToList();
                        }
                        root.Add(GetObjects("AccountProducts", products, externalFiles));

                        // This replaced profile list is used only by the non-DiLand branch. When
                        // ExportDiLandOutputProfile is set, all profiles are exported regardless
                        // of the filter.
                        outputProfiles = products.Select(x => x.DefaultOutputProfileChannel.OutputProfile).Distinct().ToList();
                    }
                }

                this.AddSingleObject(root, "DefaultProductFramePresentationCategory", settings.DefaultProductFramePresentationCategory, externalFiles);
                this.AddSingleObject(root, "PrintWithFrameFramesPresentationCategory", settings.PrintWithFrameFramesPresentationCategory, externalFiles);
                this.AddSingleObject(root, "UncategorizedFrameFramesPresentationCategory", settings.UncategorizedFrameFramesPresentationCategory, externalFiles);
                this.AddSingleObject(root, "Perfo1FramesPresentationCategory", settings.Perfo1FramesPresentationCategory, externalFiles);
                this.AddSingleObject(root, "Perfo2FramesPresentationCategory", settings.Perfo2FramesPresentationCategory, externalFiles);
                this.AddSingleObject(root, "Perfo3FramesPresentationCategory", settings.Perfo3FramesPresentationCategory, externalFiles);
                this.AddSingleObject(root, "Perfo1QuickBookThemePresentationCategory", settings.Perfo1QuickBookThemePresentationCategory, externalFiles);
                this.AddSingleObject(root, "Perfo2QuickBookThemePresentationCategory", settings.Perfo2QuickBookThemePresentationCategory, externalFiles);
                this.AddSingleObject(root, "Perfo3QuickBookThemePresentationCategory", settings.Perfo3QuickBookThemePresentationCategory, externalFiles);
                this.AddSingleObject(root, "RetroPrintThemePresentationCategory", settings.RetroPrintThemePresentationCategory, externalFiles);

                if (ExportDiLandOutputProfile)
                {
                    // Reloads every output profile, ignoring any narrowing done above.
                    var outputProfilesToExport = DomainHelper.GetOutputProfiles(uow).ToList();

                    if (this.IsForHome)
                    {
                        // For home exports, every profile, including kiosk-processed ones, is
                        // merged into the single DiLand node.
                        XElement outputProfilesNode = GetDiLandOutputProfiles("OutputProfiles", outputProfilesToExport, externalFiles);
                        root.Add(outputProfilesNode);
                    }
                    else
                    {
                        // Otherwise only the profiles not processed on a kiosk are merged. The
                        // kiosk-processed ones are added beside the merged node as ordinary export
                        // nodes.
                        var outputProfilesHardware = outputProfilesToExport.Where(x => !x.ProcessOnKiosk).ToList();
                        var outputProfilesNotHardware = outputProfilesToExport.Except(outputProfilesHardware).ToList();
                        XElement outputProfilesNode = GetDiLandOutputProfiles("OutputProfiles", outputProfilesHardware, externalFiles);
                        outputProfilesNode.Add(GetObjectsAsList(outputProfilesNotHardware, externalFiles).ToArray());
                        root.Add(outputProfilesNode);
                    }
                }
                else
                {
                    root.Add(GetObjects("OutputProfiles", outputProfiles, externalFiles));
                }

                // The settings are fetched again from the same unit of work, and the auto output
                // profile is assumed to be present.
                root.Add(GetObjects("AutoOutputProfileChannels", DiLand.Library.Domain.Settings.GetSettings(uow).AutoOutputProfile.Channels, externalFiles));
                // Products are exported after the output profiles they refer to.
                root.Add(GetObjects("Products", products, externalFiles));
                // The home shipping category is exported only when at least one SelvaLor
                // configuration exists.
                if (selvaLorConfigurations.Count > 0)
                {
                    root.Add(GetObjects("SelvaLorConfigurations", selvaLorConfigurations, externalFiles));
                    this.AddSingleObject(root, "DefaultHomeShippingMethodPresentationCategory", settings.DefaultHomeShippingMethodPresentationCategory, externalFiles);
                }

                this.AddSingleObject(root, "DefaultProductPresentationCategory", defaultProductPresentationCategory, externalFiles);
                this.AddSingleObject(root, "MuseumModeDefaultPresentationCategory", settings.MuseumModeDefaultPresentationCategory, externalFiles);
                this.AddSingleObject(root, "DefaultBackgroundPresentationCategory", settings.DefaultBackgroundPresentationCategory, externalFiles);
                this.AddSingleObject(root, "DefaultCoverBackgroundPresentationCategory", settings.DefaultCoverBackgroundPresentationCategory, externalFiles);
                this.AddSingleObject(root, "DefaultQuickBookThemePresentationCategory", settings.DefaultQuickBookThemePresentationCategory, externalFiles);
                this.AddSingleObject(root, "SingleSidePhotoCardThemePresentationCategory", settings.SingleSidePhotoCardThemePresentationCategory, externalFiles);
                this.AddSingleObject(root, "DefaultIDPhotoCardGraphicsPresentationCategory", settings.DefaultIDPhotoCardGraphicsPresentationCategory, externalFiles);
                this.AddSingleObject(root, "DefaultIDPhotoCardFramesPresentationCategory", settings.DefaultIDPhotoCardFramesPresentationCategory, externalFiles);

                // These records are exported only when sensitive properties are to be overwritten,
                // so a target can keep its own operators, tags and fees.
                if (AlwaysOverwriteSensibleProperties)
                {
                    root.Add(GetObjects("OrderOperators", new XPCollection<OrderOperator>(uow), externalFiles));
                    root.Add(GetObjects("OrderTags", new XPCollection<OrderTag>(uow), externalFiles));

                    this.AddSingleObject(root, "DefaultKioskServiceTypePresentationCategory", settings.DefaultKioskServiceTypePresentationCategory, externalFiles);
                    root.Add(GetObjects("OutputProfileFixFees", new XPCollection<OutputProfileFixFee>(uow), externalFiles));
                }

                if (this.ExportDefaultDigitalSignageSequence)
                {
                    // With a chosen sequence, exactly one element is written. It is named
                    // DefaultDigitalSignageSequence when overwriting is requested and
                    // ServerDigitalSignageSequence otherwise.
                    if (this.DefaultDigitalSignageSequenceKey != null)
                    {
                        var defaultDigitalSignageSequence = uow.GetObjectByKey<DigitalSignageSequence>(this.DefaultDigitalSignageSequenceKey.Value);
                        if (OverwriteDigitalSignageSequence)
                        {
                            this.AddSingleObject(root, "DefaultDigitalSignageSequence", defaultDigitalSignageSequence, externalFiles);
                        }
                        else
                        {
                            this.AddSingleObject(root, "ServerDigitalSignageSequence", defaultDigitalSignageSequence, externalFiles);
                        }
                    }
                    else
                    {
                        // Without a chosen key, the three sequences from the settings are each
                        // written when not null.
                        this.AddSingleObject(root, "DefaultDigitalSignageSequence", settings.DefaultDigitalSignageSequence, externalFiles);
                        this.AddSingleObject(root, "ServerDigitalSignageSequence", settings.ServerDigitalSignageSequence, externalFiles);
                        this.AddSingleObject(root, "MuseumModeDefaultDigitalSignageSequence", settings.MuseumModeDefaultDigitalSignageSequence, externalFiles);
                    }
                }

                // Configurations without a code are skipped. A code with no category containing
                // products and no sequence to overwrite still yields an empty RemoteConfiguration
                // element.
                List<RemoteConfiguration> remoteConfigurations = new XPCollection<RemoteConfiguration>(uow).ToList();
                if (remoteConfigurations.Count > 0)
                {
                    XElement remoteConfigurationsNode = new XElement("RemoteConfigurations");
                    root.Add(remoteConfigurationsNode);
                    foreach (RemoteConfiguration remoteConfiguration in remoteConfigurations)
                    {
                        if (!StringUtils.IsNullOrEmpty(remoteConfiguration.Code))
                        {
                            XElement remoteConfigurationNode = new XElement("RemoteConfiguration", new XAttribute("Code", remoteConfiguration.Code));
                            remoteConfigurationsNode.Add(remoteConfigurationNode);

                            // export presentation categories only if they contain products
                            var defaultProductPresentationCategory2 = uow.GetObjectByKey<PresentationCategory>(remoteConfiguration.DefaultProductPresentationCategory.Oid);
                            if (defaultProductPresentationCategory2.GetAllChildrenByType<ProductPresentationLink>(false).Count > 0)
                            {
                                remoteConfigurationNode.Add(new XElement("ProductPresentationCategory", defaultProductPresentationCategory2.GetExpNode(externalFiles, useTinies)));
                            }
                            if (remoteConfiguration.OverwriteDigitalSignageSequence)
                            {
                                var defaultDigitalSignageSequence2 = uow.GetObjectByKey<DigitalSignageSequence>(remoteConfiguration.DefaultDigitalSignageSequence.Oid);
                                // The sequence is exported only when overwriting is enabled for
                                // this configuration and the sequence has children.
                                if (defaultDigitalSignageSequence2.Children.Count > 0)
                                {
                                    defaultDigitalSignageSequence2.GetExpNode(externalFiles, useTinies);
                                    remoteConfigurationNode.Add(new XElement("DigitalSignageSequence", defaultDigitalSignageSequence2.GetExpNode(externalFiles, useTinies)));
                                }
                            }
                        }
                    }
                }

                // Retailer configurations are written only outside the DiLand profile mode, each
                // with its account code, retailer code, password and replication id.
                if (!ExportDiLandOutputProfile)
                {
                    var retailerConfigurations2 = new XPCollection<RetailerConfiguration>(uow).ToList();
                    if (retailerConfigurations2.Count > 0)
                    {
                        XElement retailerConfigurationsNode = new XElement("RetailerConfigurations");
                        root.Add(retailerConfigurationsNode);
                        foreach (var retailer in retailerConfigurations2)
                        {
                            var retailerNode = new XElement("RetailerConfiguration");
                            retailerConfigurationsNode.Add(retailerNode);
                            retailerNode.SetAttributeValue("AccountCode", retailer.AccountCode);
                            retailerNode.SetAttributeValue("RetailerCode", retailer.RetailerCode);
                            retailerNode.SetAttributeValue("Password", retailer.Password);
                            retailerNode.SetAttributeValue("RetailerServerReplicationId", retailer.RetailerServerReplicationId);
                        }
                    }
                }
            }

            {
                // These run after the unit of work is disposed. AddDalvoVikFiles opens its own
                // session.
                this.AddDalvoVikFiles(externalFiles);
                this.AddGenericFiles(DiLandRepository.Current.ClipartsDirectory, externalFiles);
                this.AddGenericFiles(DiLandRepository.Current.MasksDirectory, externalFiles);
                this.AddGenericFiles(DiLandRepository.Current.FontsDirectory, externalFiles);
            }
        }

        /// <summary>
        /// Writes the default and museum-mode sequences from the settings. Files reach the list
        /// only through their GetExpNode calls.
        /// </summary>
        private void ExportDigitalSignage(XElement root, List<ExportDataJobFileInfo> externalFiles)
        {
            using (var uow = new UnitOfWork())
            {
                var settings = DiLand.Library.Domain.Settings.GetSettings(uow);
                this.AddSingleObject(root, "DefaultDigitalSignageSequence", settings.DefaultDigitalSignageSequence, externalFiles);
                this.AddSingleObject(root, "MuseumModeDefaultDigitalSignageSequence", settings.MuseumModeDefaultDigitalSignageSequence, externalFiles);
            }
        }

        /// <summary>
        /// Writes four default categories from the settings, then adds DalvoVik files and the
        /// clipart, mask and font folders.
        /// </summary>
        private void ExportGenericData(XElement root, List<ExportDataJobFileInfo> externalFiles)
        {
            using (var uow = new UnitOfWork())
            {
                var settings = DiLand.Library.Domain.Settings.GetSettings(uow);
                this.AddSingleObject(root, "DefaultBackgroundPresentationCategory", settings.DefaultBackgroundPresentationCategory, externalFiles);
                this.AddSingleObject(root, "DefaultCoverBackgroundPresentationCategory", settings.DefaultCoverBackgroundPresentationCategory, externalFiles);
                this.AddSingleObject(root, "DefaultQuickBookThemePresentationCategory", settings.DefaultQuickBookThemePresentationCategory, externalFiles);
                this.AddSingleObject(root, "DefaultProductFramePresentationCategory", settings.DefaultProductFramePresentationCategory, externalFiles);
            }

            {
                this.AddDalvoVikFiles(externalFiles);
                this.AddGenericFiles(DiLandRepository.Current.ClipartsDirectory, externalFiles);
                this.AddGenericFiles(DiLandRepository.Current.MasksDirectory, externalFiles);
                this.AddGenericFiles(DiLandRepository.Current.FontsDirectory, externalFiles);
            }
        }

        /// <summary>
        /// Exports a single output profile and the products whose default channel belongs to it,
        /// plus DalvoVik files. For example, key 5 selects the profile with Oid 5 and every product
        /// whose default channel's profile has Oid 5. An unknown key gives empty OutputProfiles and
        /// Products elements.
        /// </summary>
        private void ExportOutputProfile(Int32 outputProfileKey, XElement root, List<ExportDataJobFileInfo> externalFiles)
        {
            using (var uow = new UnitOfWork())
            {
                var outputProfiles = DomainHelper.GetOutputProfiles(uow).Where(x => x.Oid == outputProfileKey).ToList();
                var products = DomainHelper.GetAllProducts(uow).Where(x => x.DefaultOutputProfileChannel.OutputProfile.Oid == outputProfileKey).ToList();
                root.Add(GetObjects("OutputProfiles", outputProfiles, externalFiles));
                root.Add(GetObjects("Products", products, externalFiles));

                this.AddDalvoVikFiles(externalFiles);
            }
        }

        /// <summary>
        /// Writes a Data element with one Translation per translation record of each product and
        /// presentation category. A Translation is written only when its FieldName matches a public
        /// property of the object and that property's current value has content. SetValue holds
        /// that current value, and the other attributes come from the translation's readable and
        /// writable string properties marked Exportable. For example, a product whose Name is "Mug"
        /// and has a translation for "Name" gives a Translation element with SetValue "Mug".
        /// </summary>
        private void ExportTranslationsFile(FileInfoEx file)
        {
            XElement dataElement = new XElement("Data");
            XElement translationsElement = new XElement("Translations");
            dataElement.Add(translationsElement);

            using (var uow = new UnitOfWork())
            {
                List<DomainObject> objects = new List<DomainObject>();
                objects.AddRange(DomainHelper.GetAllProducts(uow));
                objects.AddRange(new XPCollection<PresentationCategory>(uow));

                foreach (var domainObject in objects)
                {
                    var translations = domainObject.GetTranslations();
                    foreach (var translation in translations)
                    {
                        // Field names that match no public property are skipped silently.
                        var p = domainObject.GetType().GetProperty(translation.FieldName);
                        if (p != null)
                        {
                            var setValue = Convert.ToString(p.GetValue(domainObject, null));
                            if (StringUtils.HasContent(setValue))
                            {
                                var element = new XElement("Translation");
                                element.Add(new XAttribute("SetValue", setValue));
                                foreach (var translationProperty in translation.GetType().GetProperties())
                                {
                                    if (translationProperty.PropertyType == typeof(string) && translationProperty.CanRead && translationProperty.CanWrite)
                                    {
                                        var attributes = translationProperty.GetCustomAttributes(typeof(ExportableAttribute), false);
                                        if (attributes != null && attributes.Length > 0)
                                        {
                                            string value = Convert.ToString(translationProperty.GetValue(translation, null));
                                            if (StringUtils.HasContent(value))
                                            {
                                                // Empty exportable strings are left out, so the
                                                // attribute set can differ from one record to
                                                // another.
                                                element.Add(new XAttribute(translationProperty.Name, value));
                                            }
                                        }
                                    }
                                }

                                translationsElement.Add(element);
                            }
                        }
                    }
                }
            }

            dataElement.Save(file.FullName);
        }

        /// <summary>
        /// Merges every given profile into one synthetic profile node and turns each of their
        /// channels into a channel node of that merged profile. The Sys_Type values come from
        /// DiLandOutputProfileName. The result is wrapped in an element named elementName.
        /// </summary>
        private XElement GetDiLandOutputProfiles(String elementName, ICollection objects, ICollection<ExportDataJobFileInfo> files)
        {
            // Type names are built from DiLandOutputProfileName. With the default "DiLand" the
            // result is ValnoRa.DiLand.Library.Domain.OutputProfiles.DiLand.DiLandOutputProfile.
            String outputProfileType = String.Format("ValnoRa.DiLand.Library.Domain.OutputProfiles.{0}.{0}OutputProfile", this.DiLandOutputProfileName);
            String outputProfileChannelType = String.Format("ValnoRa.DiLand.Library.Domain.OutputProfiles.{0}.{0}OutputProfileChannel", this.DiLandOutputProfileName);
            XElement outputProfilesRootNode = new XElement(this.DiLandOutputProfileName + "OutputProfile");

            if (StringUtils.HasContent(this.SelvaLorAccountCode))
            {
                outputProfilesRootNode.SetAttributeValue("SelvaLorAccountCode", this.SelvaLorAccountCode);
            }
            if (StringUtils.HasContent(this.SelvaLorConfigurationCode))
            {
                outputProfilesRootNode.SetAttributeValue("SelvaLorConfigurationCode", this.SelvaLorConfigurationCode);
            }

            // A new Guid is made on each call, so the merged profile's Sys_Oid differs between
            // exports.
            outputProfilesRootNode.Add(new XAttribute("Sys_Oid", Guid.NewGuid().ToString()));
            outputProfilesRootNode.Add(new XAttribute("Sys_Type", outputProfileType));
            XElement channelsNode = new XElement("Channels");
            foreach (OutputProfile outputProfile in objects)
            {

                // Every profile writes its data into the same merged node, so a later profile can
                // overwrite attributes set by an earlier one.
                outputProfile.AddToDiLandNode(outputProfilesRootNode, files, true);

                if (outputProfile.SupportsNotes)
                {
                    // Set to true as soon as any profile supports notes, and never reset to false.
                    outputProfilesRootNode.SetAttributeValue("RequiresNotes", true);
                }

                foreach (OutputProfileChannel channel in outputProfile.Channels)
                {
                    XElement outputProfileChannelRootNode = new XElement(this.DiLandOutputProfileName + "OutputProfileChannel");
                    XElement channelNode = channel.GetExpNode(files, true);
                    // Several attributes are copied from the channel's own export node. That node
                    // must carry Sys_Oid, Name, IsVariable and the min and max sizes, or reading
                    // .Value throws.
                    outputProfileChannelRootNode.Add(new XAttribute("Sys_Oid", channelNode.Attribute("Sys_Oid").Value));
                    outputProfileChannelRootNode.Add(new XAttribute("Sys_Type", outputProfileChannelType));
                    // Combines the profile name and the channel name. For example, profile "Lab"
                    // with channel "10x15" gives "Lab_10x15", which keeps channel names distinct
                    // after merging.
                    outputProfileChannelRootNode.Add(new XAttribute("Name", channel.OutputProfile.Name + "_" + channelNode.Attribute("Name").Value));
                    outputProfileChannelRootNode.Add(new XAttribute("DpiX", channel.GetDpiX()));
                    outputProfileChannelRootNode.Add(new XAttribute("DpiY", channel.GetDpiY()));
                    outputProfileChannelRootNode.Add(new XAttribute("ReplicationId", channel.ReplicationId.ToString()));
                    outputProfileChannelRootNode.Add(new XAttribute("JpegQuality", channel.GetJpegQuality()));
                    outputProfileChannelRootNode.Add(new XAttribute("IsVariable", channelNode.Attribute("IsVariable").Value));
                    outputProfileChannelRootNode.Add(new XAttribute("MinHeight", channelNode.Attribute("MinHeight").Value));
                    outputProfileChannelRootNode.Add(new XAttribute("MaxHeight", channelNode.Attribute("MaxHeight").Value));
                    outputProfileChannelRootNode.Add(new XAttribute("MinWidth", channelNode.Attribute("MinWidth").Value));
                    outputProfileChannelRootNode.Add(new XAttribute("MaxWidth", channelNode.Attribute("MaxWidth").Value));
                    outputProfileChannelRootNode.Add(new XAttribute("CreaseOffsetAdjustment", channel.GetCreaseOffsetAdjustment()));
                    var supportedPaperTypes = channel.GetAllSupportedPaperTypes();
                    outputProfileChannelRootNode.Add(new XAttribute("OriginalOutputProfileName", channel.OutputProfile.Name));
                    outputProfileChannelRootNode.SetAttributeValue("OriginalOutputProfileChannelName", channel.Name);
                    outputProfileChannelRootNode.Add(new XAttribute("OriginalOutputProfileType", channel.OutputProfile.GetType().Name));
                    outputProfileChannelRootNode.Add(new XAttribute("DisplaySourceName", channel.GetDisplaySourceName(false).OrDefault("")));
                    outputProfileChannelRootNode.Add(new XAttribute("DisplaySourceNameForEndUser", channel.GetDisplaySourceName(true).OrDefault("")));
                    outputProfileChannelRootNode.Add(new XAttribute("OutputProfileShippingFeeCode", channel.GetOutputProfileFixFeeCode().OrDefault("")));
                    outputProfileChannelRootNode.Add(new XAttribute("CanExistInTheSameOrderEnvelopeCode", channel.GetDiLandCanExistInTheSameOrderEnvelopeCode().OrDefault("")));
                    outputProfileChannelRootNode.SetAttributeValue("PaperMediaType", channel.PaperMediaType);
                    outputProfileChannelRootNode.SetAttributeValue("PercentageDiscount", channel.GetPercentageDiscount());
                    outputProfileChannelRootNode.SetAttributeValue("ExpressShippingFee", channel.GetExpressShippingFee());
                    // The supported paper types string is kept only for profiles of the local
                    // printer type and is empty for all others.
                    if (outputProfile.GetOutputProfileTypes().Contains(OutputProfileType.LocalPrinter))
                    {
                        outputProfileChannelRootNode.SetAttributeValue("SupportedPaperTypesAsString", channelNode.GetAttributeValueOrDefault<String>("SupportedPaperTypesAsString", String.Empty));
                    }
                    else
                    {
                        outputProfileChannelRootNode.SetAttributeValue("SupportedPaperTypesAsString", String.Empty);
                    }
                    outputProfileChannelRootNode.SetAttributeValue("SourcePrintsPerSheet", channel.PrintsPerSheet);
                    outputProfileChannelRootNode.SetAttributeValue("Ean", channel.OutputProfile.Ean.OrDefault(""));

                    // Only minilab profiles add their resize and image-fit attributes.
                    var minilab = channel.OutputProfile as MinilabOutputProfile;
                    if (minilab != null)
                    {
                        outputProfileChannelRootNode.SetAttributeValue("OutputProfileCanReduce", minilab.CanReduce());
                        outputProfileChannelRootNode.SetAttributeValue("OutputProfileCanEnlarge", minilab.CanEnlarge());
                        outputProfileChannelRootNode.SetAttributeValue("OutputProfileFitImageBehaviour", minilab.FitImageBehaviour);
                        outputProfileChannelRootNode.SetAttributeValue("OutputProfileFillImageBehaviour", minilab.FillImageBehaviour);
                        outputProfileChannelRootNode.SetAttributeValue("OutputProfileConvertEverythingToJpeg", minilab.ConvertEverythingToJpeg);
                    }
                    // Writes one boolean attribute for every PaperType value, named "Supports"
                    // followed by the value's name. A channel therefore lists every type, with
                    // false for those it does not support.
                    foreach (PaperType paperType in Enum.GetValues(typeof(PaperType)).Cast<PaperType>())
                    {
                        Boolean supportsType = supportedPaperTypes.Contains(paperType);
                        outputProfileChannelRootNode.SetAttributeConvertedValue("Supports" + paperType.ToString(), supportsType);
                    }


                    // Runs after the fixed attributes, so the channel can add to or replace them.
                    channel.AddToDiLandNode(outputProfileChannelRootNode, files, true);
                    channelsNode.Add(outputProfileChannelRootNode);
                }
            }
            outputProfilesRootNode.Add(channelsNode);
            return new XElement(elementName, outputProfilesRootNode);
        }

        private XElement GetObjects(string elementName, ICollection objects, ICollection<ExportDataJobFileInfo> files)
        {
            // Objects whose export fails are left out of the element, so it can hold fewer
            // children than the collection.
            return new XElement(elementName, this.GetObjectsAsList(objects, files));
        }

        private List<XElement> GetObjectsAsList(ICollection objects, ICollection<ExportDataJobFileInfo> files)
        {
            List<XElement> result = new List<XElement>();
            // Every item is cast to DomainObject, so the collection may contain only domain
            // objects.
            foreach (DomainObject o in objects)
            {
                try
                {
                    var exportNode = o.GetExpNode(files, this.useTinies);
                    result.Add(exportNode);
                }
                catch (Exception ex)
                {
                    // The error is logged with the object's type name and Oid, and the loop goes
                    // on with the next object.
                    this.Logger.Error(String.Join(", ", new String[] { "GetObjectsAsList", o.GetType().Name, o.Oid.ToString() }), ex);
                }
            }

            return result;
        }

        /// <summary>
        /// Unlike AddSingleObject, this does not check for null. Callers must pass an object.
        /// </summary>
        private XElement GetSingleObject(string elementName, DomainObject singleObject, ICollection<ExportDataJobFileInfo> files)
        {
            return new XElement(elementName, singleObject.GetExpNode(files, this.useTinies));
        }
        #endregion
    }
}
