/*
 * Synchronises EasyPrint products and their presentation categories in the database with the
 * gadget files kept in an EasyPrint directory. OnInitialize reads gadget.ini into a GadgetList
 * and, when diland.xml is missing, generates it and diland_texts.xml from that list. OnExecute
 * relies on the document and gadget list loaded there. It stops early when no Calmelio profile
 * exists, when diland.xml's hash matches the stored one, or when the root carries DoNotRegenerate.
 * Otherwise it rebuilds the category tree, creates or updates a product for each gadget id found
 * in both files, deletes leftover products and childless categories, commits one unit of work and
 * then imports Prices.txt.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Com.Calmelio;
using DevExpress.Xpo;
using ValnoRa.Base.Logging;
using ValnoRa.Base.Utils;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.DiLand.Library.Domain.Products;
using Org.Mentalis.Files;
using ValnoRa.Base.IO;
using ValnoRa.DiLand.Library.Domain.OutputProfiles.Calmelio;

namespace ValnoRa.DiLand.Library.Jobs
{
    public class UpdateEasyPrintProductsJob : Base.Jobs.Job
    {
        /// <summary>
        /// diland.xml: the category and gadget layout read by OnExecute, and generated by
        /// EnsureDiLandGadgetFile when absent.
        /// </summary>
        private readonly FileInfoEx dilandGadgetFile;
        private readonly DirectoryInfoEx easyPrintDirectory;

        /// <summary>
        /// gadget.ini: the gadget source list; CanExecute requires it to exist.
        /// </summary>
        private readonly FileInfoEx gadgetFile;
        /// <summary>
        /// Text elements keyed by their Value attribute, loaded once in the constructor, extended
        /// by UpdateTextsElement and searched by AddTranslations.
        /// </summary>
        private readonly XElement texts;
        private IniReader dilandInfoIni;
        /// <summary>
        /// Stays null until OnInitialize loads diland.xml; while null, OnExecute returns and the
        /// progress maximum is 0.
        /// </summary>
        private XDocument document;
        private GadgetList gadgetList;

        public UpdateEasyPrintProductsJob(DirectoryInfoEx easyPrintDirectory)
        {
            Logger = LogManager.GetLogger(this, LoggerInformation.Debug);
            this.easyPrintDirectory = easyPrintDirectory;
            gadgetFile = easyPrintDirectory.GetChildFile("gadget.ini");
            dilandGadgetFile = easyPrintDirectory.GetChildFile("diland.xml");
            dilandInfoIni = new IniReader(easyPrintDirectory.GetChildFile("diland.ini").FullName);

            // A missing texts file gives an empty Data element, so translation lookups simply find
            // nothing.
            var textsFile = easyPrintDirectory.GetChildFile("diland_texts.xml");
            if (textsFile.Exists)
                texts = XElement.Load(textsFile.FullName);
            else
                texts = new XElement("Data");
        }

        public override bool CancellationSupported
        {
            get { return true; }
        }

        public override bool ProgressSupported
        {
            get { return true; }
        }

        public override bool CanExecute()
        {
            return gadgetFile.Exists;
        }

        protected override int GetProgressMaximum()
        {
            // One progress step per Gadget element, although IncrementProgressValue only runs for
            // ids that are also in gadgetList.
            return document == null ? 0 : document.Descendants("Gadget").Count();
        }

        protected override void OnExecute()
        {
            try
            {
                if (document == null)
                {
                    Logger.Info("document == null => esce");
                    return;
                }

                using (var unitOfWork = new UnitOfWork())
                {
                    // Verificadipendenza!
                    var profile = new XPCollection<CalmelioOutputProfile>(unitOfWork).FirstOrDefault();
                    if (profile == null)
                    {
                        Logger.Info("Nessun profilo PhotoSì => esce");
                        return;
                    }

                    var settings = Settings.GetSettings(unitOfWork);

                    // Verifichiamo l'hash del file con l'ultimo (File updatato?)
                    var newGadgetFileHash = dilandGadgetFile.Hash();
                    string currentHash = settings.EasyPrintGadgetFileHash;
                    // An empty stored hash never matches, so the first run imports; a match
                    // ignores case.
                    if (!string.IsNullOrEmpty(currentHash) && currentHash.Equals(newGadgetFileHash, StringComparison.OrdinalIgnoreCase))
                    {
                        Logger.Info("File già importato => esce");
                        return;
                    }

                    // Verifichiamo se il gadget.xml ci chiede di non rigenerare! Es: configurazione manuale dei prodotti!!
                    if (document.Root.Attribute("DoNotRegenerate") != null)
                    {
                        Logger.Info("DoNotRegenerate in diland.xml => esce");
                        return;
                    }

                    // Defaults apply when diland.ini lacks the keys: 10 items per page and
                    // ResetAllLinks true.
                    int itemsPerPage = dilandInfoIni.ReadInteger("Main", "ItemsPerPage", 10);
                    bool resetAllLinks = dilandInfoIni.ReadBoolean("Main", "ResetAllLinks", true);

                    // The new hash only persists through the CommitChanges call at the end,
                    // together with the rest of the import.
                    settings.EasyPrintGadgetFileHash = newGadgetFileHash;
                    // Channels are generated before the loop so that GetChannelByName("EasyPrint")
                    // can find them.
                    profile.GenerateChannels(null);

                    // 1. Creiamo/ordiniamo le categorie in base al file diland.xml
                    CreateAndSortCategories(settings, document);

                    var rootCategory = settings.DefaultProductPresentationCategory;

                    var products = new XPCollection<EasyPrintProduct>(unitOfWork).ToList();
                    // The loop walks a copy so removals are allowed. Each product with a
                    // duplicated id is deleted while its id still occurs more than once, so the
                    // last one survives; with three products "A", the first two go and the third
                    // stays, and ToDictionary below gets unique keys.
                    foreach (EasyPrintProduct product in products.ToList())
                    {
                        if (products.Count(x => x.EasyPrintProductId == product.EasyPrintProductId) > 1)
                        {
                            product.Delete();
                            products.Remove(product);
                        }
                    }

                    var productsDictionary = products.ToDictionary(x => x.EasyPrintProductId);
                    int position = 0;
                    // Gadget elements anywhere in the document are visited in document order; ids
                    // missing from gadget.ini are skipped without a progress step.
                    foreach (var categoryElement in document.Descendants("Gadget"))
                    {
                        CheckStatus();

                        var id = categoryElement.Attribute("Id").Value;
                        if (gadgetList.Contains(id))
                        {
                            var gadget = gadgetList[id];
                            // The Name attribute in diland.xml overrides the gadget label from
                            // gadget.ini.
                            var productName = categoryElement.GetAttributeValueOrDefault("Name", gadget.Label);
                            EasyPrintProduct easyPrintProduct = null;
                            // Products are matched by EasyPrintProductId against the gadget's
                            // Nome, not against the element's Id.
                            if (productsDictionary.ContainsKey(gadget.Nome))
                            {
                                easyPrintProduct = productsDictionary[gadget.Nome];
                                // Aggiorniamo anche le altre proprietà?
                                if (resetAllLinks)
                                {
                                    // With ResetAllLinks, the existing product's presentation
                                    // links are deleted in the unit of work so that it can be
                                    // relinked below.
                                    easyPrintProduct.PresentationLinks.DeleteObjectOnRemove = true;
                                    unitOfWork.Delete(easyPrintProduct.PresentationLinks);
                                }
                                Logger.Info("Prodotto modificato", LogParams.Add("Nome", easyPrintProduct.EasyPrintProductId));
                            }
                            else
                            {
                                easyPrintProduct = new EasyPrintProduct(unitOfWork) { Name = productName, EasyPrintProductId = gadget.Nome, IsImporting = true };
                                UpdateIconOrImage(easyPrintProduct, categoryElement);
                                Logger.Info("Prodotto creato", LogParams.Add("Nome", easyPrintProduct.EasyPrintProductId));
                            }

                            // Existing products take the name and images from the file only under
                            // ResetAllLinks; new products already received them when created.
                            if (resetAllLinks)
                            {
                                easyPrintProduct.Name = productName;
                                UpdateIconOrImage(easyPrintProduct, categoryElement);
                            }

                            easyPrintProduct.DefaultOutputProfileChannel = profile.GetChannelByName("EasyPrint");
                            easyPrintProduct.CompositionWarning = categoryElement.GetAttributeValueOrDefault("CompositionWarning", string.Empty);
                            easyPrintProduct.EasyPrintBeginGroup = categoryElement.GetAttributeValueOrDefault("BeginGroup", false);
                            // Translations are looked up by the current text, so a renamed product
                            // picks up the entry matching its new name.
                            AddTranslations(easyPrintProduct, "Name", easyPrintProduct.Name);
                            AddTranslations(easyPrintProduct, "Description", easyPrintProduct.Description);
                            AddTranslations(easyPrintProduct, "CompositionWarning", easyPrintProduct.CompositionWarning);

                            // The gadget price is seeded for both end-user and event photo
                            // sources.
                            SetPrices(easyPrintProduct, settings.DefaultPriceList, gadget.Prezzo, PhotoSource.EndUserPhotos);
                            SetPrices(easyPrintProduct, settings.DefaultPriceList, gadget.Prezzo, PhotoSource.EventsPhotos);

                            easyPrintProduct.SpecialPresentationCategory = SpecialPresentationCategory.None;
                            // A default-category link is created only for products without links;
                            // position counts only these created links, so they keep document
                            // order.
                            if (easyPrintProduct.PresentationLinks.Count == 0)
                            {
                                var link = easyPrintProduct.CreatePresentationLink(easyPrintProduct.GetDefaultCategory(rootCategory));
                                link.Position = position++;
                                link.BeginNewPage = easyPrintProduct.EasyPrintBeginGroup;
                            }

                            // What remains in products afterwards are products no longer listed,
                            // deleted below.
                            products.Remove(easyPrintProduct);
                            IncrementProgressValue();
                        }
                    }

                    foreach (var product in products)
                    {
                        product.Delete();
                        Logger.Info("Prodotto eliminato", LogParams.Add("Nome", product.EasyPrintProductId));
                    }

                    // Categories with no children after the update are removed, including those
                    // emptied by the product deletions above.
                    var categories = rootCategory.GetAllChildrenByType<PresentationCategory>().ToList();
                    foreach (var category in categories)
                        if (category.Children.Count == 0)
                            category.Delete();
                    

                    // Paging of the Gadgets category is applied only under ResetAllLinks; an
                    // ItemsPerPage of 0 or less skips it.
                    if (resetAllLinks)
                    {
                        if (itemsPerPage > 0)
                            rootCategory.GetOrCreateChildrenSpecialPresentationCategory(SpecialPresentationCategory.Gadgets).ApplyPaging(itemsPerPage);
                    }

                    unitOfWork.CommitChanges();
                    Logger.Info("Commit eseguito");
                }

                // Runs after the commit and outside the unit of work, so prices import against the
                // saved products.
                ImportPrices();
            }
            catch (Exception e1)
            {
                // Every exception is logged and swallowed; without CommitChanges nothing from this
                // run, including the new hash, is committed.
                Logger.Error(e1);
            }
        }

        protected override void OnInitialize()
        {
            base.OnInitialize();
            // Without gadget.ini, gadgetList and document stay null and OnExecute returns at its
            // first check.
            if (!CanExecute())
                return;

            // Carichiamo gli elementi dal file del gadget di EasyPrint
            gadgetList = new GadgetList(gadgetFile.FullName);

            // Il file diland.xml potrebbe essere stato personalizzato dal cliente!!!
            EnsureDiLandGadgetFile();
            // Normally true after EnsureDiLandGadgetFile, which writes the file when it is
            // missing.
            if (dilandGadgetFile.Exists)
                document = XDocument.Load(dilandGadgetFile.FullName);
        }

        /// <summary>
        ///   Aggiunge le traduzioni per l'oggetto fornito
        /// </summary>
        /// <param name="obj"> </param>
        /// <param name="id"> </param>
        /// <param name="text"> </param>
        private void AddTranslations(DomainObject obj, string id, string text)
        {
            // The translation is created even when no text entry matches; it is then left
            // unfilled.
            var translation = obj.GetOrCreateTranslation(id);
            // The match ignores case; every Text element must carry a Value attribute or the
            // lookup throws.
            var element = texts.Descendants("Text").FirstOrDefault(x => x.Attribute("Value").Value.Equals(text, StringComparison.OrdinalIgnoreCase));
            if (element == null)
                return;

            // A language attribute that is missing becomes an empty string rather than keeping the
            // previous translation.
            translation.English = element.GetAttributeValueOrDefault("En", string.Empty);
            translation.Italian = element.GetAttributeValueOrDefault("It", string.Empty);
            translation.German = element.GetAttributeValueOrDefault("De", string.Empty);
            translation.French = element.GetAttributeValueOrDefault("Fr", string.Empty);
            translation.Spanish = element.GetAttributeValueOrDefault("Es", string.Empty);
        }

        private void CreateAndSortCategories(Settings settings, XDocument document)
        {
            // All diland.xml categories hang under the special Gadgets category of the default
            // product category.
            var gadgetCategory = settings.DefaultProductPresentationCategory.GetOrCreateChildrenSpecialPresentationCategory(SpecialPresentationCategory.Gadgets);
            // Only the first Categories element is used; a document without one throws here and is
            // caught in OnExecute.
            CreateChildrenCategories(gadgetCategory, document.Descendants("Categories").First());
        }

        private void CreateChildrenCategories(PresentationCategory root, XElement node)
        {
            // New positions continue after existing children: with children at positions 0 and 3,
            // the first category from the file gets 4 and the next gets 5.
            var position = 0;
            if (root.Children.Count > 0)
                position = root.Children.Max(x => x.Position) + 1;

            foreach (var element in node.Elements("Category"))
            {
                string name = element.Attribute("Name").Value;
                // Categories are matched by name, so rerunning updates them instead of duplicating
                // them.
                var category = root.GetOrCreateChildCategoryByName(name);
                category.Name = name;
                category.Description = element.GetAttributeValueOrDefault("Description", string.Empty);
                category.Position = position++;
                category.BeginNewPage = element.GetAttributeValueOrDefault("BeginGroup", false);
                AddTranslations(category, "Name", category.Name);
                AddTranslations(category, "Description", category.Description);
                UpdateIconOrImage(category, element);

                // Recursion follows nested Category elements; Gadget elements inside a category
                // are not handled here.
                CreateChildrenCategories(category, element);
            }
        }

        private void EnsureDiLandGadgetFile()
        {
            // An existing diland.xml is left untouched, so manual edits survive.
            if (dilandGadgetFile.Exists)
                return;

            var textsElement = new XElement("Data");
            var document = new XDocument(textsElement);

            var categories = new List<string>();

            // Reads gadget.ini again with its own GadgetList, independent of the gadgetList field.
            var gadgets = new GadgetList(gadgetFile.FullName);
            foreach (Gadget gadget in gadgets)
                categories.Add(gadget.Categoria);

            // Category names are de-duplicated with exact, case-sensitive comparison and sorted,
            // so the generated file lists each category once in alphabetical order.
            categories = categories.Distinct().OrderBy(x => x).ToList();

            var categoriesElement = new XElement("Categories");
            {
                foreach (var category in categories)
                {
                    var categoryElement = new XElement("Category", new XAttribute("Name", category));
                    // Each gadget goes under its category's element; Id takes the gadget's Nome,
                    // which OnExecute later matches against product ids, and Name takes its label.
                    foreach (var gadget in gadgets.Where(x => x.Categoria.Equals(category)))
                    {
                        var gadgetElement = new XElement("Gadget", new XAttribute("Id", gadget.Nome), new XAttribute("Name", gadget.Label));
                        categoryElement.Add(gadgetElement);
                    }
                    categoriesElement.Add(categoryElement);
                }
                document.Root.Add(categoriesElement);
            }

            // Creiamo il file per le traduzioni generali (Aggiungiamo le informazioni sulle grafiche)
            UpdateTextsElement(gadgets);

            document.Save(dilandGadgetFile.FullName);
            Logger.Info("Il file diland.xml è stato generato");
        }

        private void EnsureLanguages(XElement element)
        {
            // The same five language codes that AddTranslations reads.
            string[] languages = new[] { "En", "It", "Fr", "De", "Es" };
            foreach (var language in languages)
                if (element.Attribute(language) == null)
                    element.SetAttributeValue(language, string.Empty);
        }

        private List<string> FilterTexts(List<string> strings)
        {
            // Drops empty strings and anything int.TryParse accepts: from {"XL", "42", "", "XL"}
            // only "XL" remains, de-duplicated and sorted.
            return strings.Distinct().Where(x => !string.IsNullOrEmpty(x) && !int.TryParse(x, out _)).OrderBy(x => x).ToList();
        }

        private void ImportPrices()
        {
            var pricesFile = easyPrintDirectory.GetChildFile("Prices.txt");
            if (pricesFile.Exists)
            {
                // The import runs as a separate job after the products are committed; the file is
                // then deleted through SafeDelete so it is processed once.
                new ImportDataJob(pricesFile, null).Execute();
                pricesFile.SafeDelete();
            }
        }

        private void SetPrices(Product product, PriceList priceList, decimal price, PhotoSource photoSource)
        {
            // Prices are per price list and photo source, reached through the product's visibility
            // for that pair.
            var prices = product.GetVisibility(priceList, photoSource).Prices;
            // Per semplificare le cose, ci concentriamo a crearne solo una
            if (prices.Count == 0)
            {
                // Cancelliamo le vecchie (neppure una alla volta, ma cancelliamo tutte le esistenti)
                prices.DeleteObjectOnRemove = true;
                foreach (var p in prices.ToList()) prices.Remove(p);
                
                // Se in futuro usiamo le quantità negative, occorre ricordarsi di aggiornare anche qua!
                prices.Add(new ProductPrice(product.UnitOfWork) { FromQuantity = 1, FixFee = 0, Price = price, ProductPriceType = ProductPriceType.PerOrderLineQuantity });
            }
        }

        private void UpdateIconOrImage(OrderableObject obj, XElement node)
        {
            // Icon and image are cleared first, so an attribute removed from the file also removes
            // the stored picture.
            obj.Icon = string.Empty;
            obj.Image = string.Empty;

            var icon = node.GetAttributeValueOrDefault("Icon", null);
            var image = node.GetAttributeValueOrDefault("Image", null);

            if (!string.IsNullOrEmpty(icon))
            {
                // Files resolve against DiLandRepository.Current.EasyPrintDirectory, and names
                // pointing to missing files are ignored.
                var fileInfoEx = DiLandRepository.Current.EasyPrintDirectory.GetChildFile(icon);
                if (fileInfoEx.Exists)
                    obj.SetIconByFile(fileInfoEx);
            }

            if (!string.IsNullOrEmpty(image))
            {
                var fileInfoEx = DiLandRepository.Current.EasyPrintDirectory.GetChildFile(image);
                if (fileInfoEx.Exists)
                    obj.SetImageByFile(fileInfoEx);
            }

            if (string.IsNullOrEmpty(obj.Icon) && string.IsNullOrEmpty(obj.Image))
            {
                // Proviamo a caricarli a priori in base al nome dell'oggetto stesso, come sperati con EasyPrint
                FileInfoEx[] files = { DiLandRepository.Current.EasyPrintDirectory.GetChildFile(obj.Name + ".png"), DiLandRepository.Current.EasyPrintDirectory.GetChildFile(obj.Name + ".jpg") };
                var file = files.FirstOrDefault(x => x.Exists);
                if (file != null)
                    obj.SetIconByFile(file);
            }
        }

        private void UpdateTextsElement(GadgetList gadgets)
        {
            var labels = new List<string>();
            var graphics = new List<string>();
            var colors = new List<string>();
            var sizes = new List<string>();
            var maps = new List<string>();

            foreach (Gadget gadget in gadgets)
            {
                labels.Add(gadget.Label);
                // Category names are collected as translatable texts alongside gadget labels.
                labels.Add(gadget.Categoria);

                graphics.AddRange(gadget.Grafiche);
                maps.AddRange(gadget.Carte);
                sizes.AddRange(gadget.Taglie);
                colors.AddRange(gadget.Colori);
            }

            // Graphics, maps, sizes and colours are filtered of empty and numeric values; labels
            // and categories are added unfiltered.
            labels.AddRange(FilterTexts(graphics));
            labels.AddRange(FilterTexts(maps));
            labels.AddRange(FilterTexts(sizes));
            labels.AddRange(FilterTexts(colors));
            labels.Sort();

            // Existing Text entries are reused, matched ignoring case, so earlier translations
            // survive regeneration.
            foreach (var text in labels.Distinct())
            {
                var element = texts.Descendants("Text").FirstOrDefault(x => x.Attribute("Value").Value.Equals(text, StringComparison.OrdinalIgnoreCase));
                if (element == null)
                {
                    element = new XElement("Text", new XAttribute("Value", text));
                    texts.Add(element);
                }
                EnsureLanguages(element);
            }

            // The file is rewritten with all Text entries sorted by Value.
            var document = new XElement("Data", texts.Descendants("Text").OrderBy(x => x.Attribute("Value").Value));
            document.Save(easyPrintDirectory.GetChildFile("diland_texts.xml").FullName);
        }
    }
}
