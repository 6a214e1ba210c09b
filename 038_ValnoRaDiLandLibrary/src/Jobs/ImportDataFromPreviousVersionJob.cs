/*
 * Reads an XML export from an earlier version and rebuilds it as an output profile with one
 * channel per distinct product, plus products, visibilities, prices and presentation categories.
 * The Products root's OutputProfileTypeId selects the profile and channel kinds. When no profile
 * can be built for that id, the job only copies visibilities and prices onto existing products
 * matched by name. Otherwise each Product element is cleaned of legacy words and de-duplicated.
 * The products are then sorted by their old page and position, and linked into categories.
 * Everything is committed in one unit of work.
 */
#region

using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using DevExpress.Xpo;
using ValnoRa.Base.IO;
using ValnoRa.Base.Jobs;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.DiLand.Library.Domain.OutputProfiles.Fuji;
using ValnoRa.DiLand.Library.Domain.OutputProfiles.Folder;
using ValnoRa.DiLand.Library.Domain.OutputProfiles.LuminSys;
using ValnoRa.DiLand.Library.Domain.OutputProfiles.Noritsu;
using ValnoRa.DiLand.Library.Domain.Products;
// ReSharper disable LocalizableElement

#endregion

namespace ValnoRa.DiLand.Library.Jobs
{
    public class ImportDataFromPreviousVersionJob : Job
    {
        /// <summary>
        /// Export file read by OnExecute; it is loaded only when the job runs, not in the
        /// constructor.
        /// </summary>
        private readonly FileInfoEx file;

        /// <summary>
        /// Type ids as written by the earlier version's export; they select both the output profile
        /// and the channel kind. CalmeLio has no case in either switch, so an export of that type
        /// only updates existing products.
        /// </summary>
        private static class PreviousVersionOutputProfileTypeId
        {
            public const string Folder = "7dd5ba8e-5747-4893-a3f5-98c06206b698";
            public const string Fuji = "00027bee-7211-4b05-9b97-747d8a15acf1";
            public const string Lab = "528184e4-ed9d-4929-a7f2-12745f7df9de";
            public const string LuminSys = "f68ae151-6b00-462a-84c4-f06c9454ca4e";
            public const string Noritsu = "cd6379e1-928f-4f24-850a-06fc51bafa99";
            public const string CalmeLio = "7dab6900-ade9-431f-987a-fc124f1972e5";
        }

        /// <summary>
        /// Keeps a new product with the page, position and group from the export, so products can
        /// be sorted and linked to categories after every element is read.
        /// </summary>
        private class ImportedProduct {
            public string Group { get; private set; }
            public int Page { get; private set; }
            public int Position { get; private set; }
            public Product Product { get; private set; }

            public ImportedProduct(Product product, int page, int position, string group) {
                Product = product;
                Page = page;
                Position = position;
                Group = group;
            }
        }

        public ImportDataFromPreviousVersionJob(FileInfoEx file)
        {
            this.file = file;
        }

        /// <summary>
        /// A required attribute that is missing makes XAttribute lookup return null, and reading
        /// Value then throws a NullReferenceException before anything is committed. A non-numeric
        /// value makes int.Parse throw in the same way.
        /// </summary>
        protected override void OnExecute()
        {
            var document = XDocument.Load(file.FullName);

            // Holds cleaned descriptions already handled; a later element whose cleaned name
            // repeats an earlier one is skipped entirely, so the first one wins.
            var processedProducts = new HashSet<string>();
            var importedProducts = new List<ImportedProduct>();
            // Gets one entry per distinct product, duplicates included; FindCategory later
            // resolves repeats to the same category.
            var categories = new List<string>();
            
            var productsNode = document.Element("Products");

            var outputProfileTypeId = productsNode.Attribute("OutputProfileTypeId").Value;
            // Only the attribute's presence counts; any value, even "false", turns the flag on.
            var forceOutputProfileCreation = productsNode.Attribute("ForceOutputProfileCreation") != null;
            
            using (var unitOfWork = new UnitOfWork()) {
                var outputProfile = CreateOutputProfileByTypeId(unitOfWork, outputProfileTypeId, forceOutputProfileCreation);
                // Null means the type id has no profile here (unknown, CalmeLio, or LuminSys
                // without the force flag), so the job only updates existing products and commits.
                if (outputProfile == null) {
                    TryImportVisibilitiesAndPricesOnExistingProducts(unitOfWork, productsNode);
                    unitOfWork.CommitChanges();
                    return;
                }

                var outputProfileNameAttribute = productsNode.Attribute("OutputProfileName");
                var outputProfileName = outputProfileNameAttribute != null
                                            ? outputProfileNameAttribute.Value
                                            : string.Empty;
                // A missing OutputProfileName leaves the profile with an empty name rather than
                // null.
                outputProfile.Name = outputProfileName;

                foreach (var xProduct in productsNode.Elements("Product")) {
                    var description = xProduct.Attribute("Description").Value;
    
                    // The product name, channel name and duplicate check all use the cleaned
                    // description.
                    description = this.PurgeProductNameFromOldVersion(description);
    
                    if (!processedProducts.Contains(description)) {
                        processedProducts.Add(description);
    
                        var type = xProduct.Attribute("PrintType").Value;
                        var group = xProduct.Attribute("Group").Value;
    
                        // Add to later import the suppliable product categories
                        categories.Add(group);
                        
                        var height = int.Parse(xProduct.Attribute("Height").Value);
                        var width = int.Parse(xProduct.Attribute("Width").Value);
                        var dpiX = int.Parse(xProduct.Attribute("DpiX").Value);
                        var dpiY = int.Parse(xProduct.Attribute("DpiY").Value);
    
                        // Testing the normal type only as the category, position, page is common for all
                        var xVisibility = xProduct.Descendants("Visibility").Where(x => x.Attribute("ProductType").Value.Equals("Normal")).FirstOrDefault();
                        // Without a Normal visibility the product keeps page 0 and position 0, so
                        // it sorts ahead of all products that have a positive page.
                        var page = 0;
                        var position = 0;
                        if (xVisibility != null) {
                            page = int.Parse(xVisibility.Attribute("Page").Value);
                            position = int.Parse(xVisibility.Attribute("Position").Value);
                        }
    
                        // Each distinct product overwrites these, so the profile ends up with the
                        // DPI of the last distinct product processed, even one whose type
                        // CreateProduct does not know.
                        outputProfile.DpiX = dpiX;
                        outputProfile.DpiY = dpiY;
    
                        // Dictionary.Add throws ArgumentException when two CustomProp elements of
                        // one product share a Name.
                        var customProps = new Dictionary<string, string>();
                        foreach (var xProp in xProduct.Descendants("CustomProp")) {
                            customProps.Add(xProp.Attribute("Name").Value, xProp.Attribute("Value").Value);
                        }
    
                        // An unknown PrintType gives null; the product then gets no channel, no
                        // prices and no category link, but its group still creates a category.
                        var product = CreateProduct(unitOfWork, type, xProduct);
                        if (product != null) {
                            product.IsImporting = true;
    
                            importedProducts.Add(new ImportedProduct(product, page, position, group));
    
                            // The channel takes the cleaned description as its name and also
                            // becomes the product's default channel.
                            var outputProfileChannel = CreateOutputProfileChannel(unitOfWork, outputProfileTypeId, description, height, width, customProps);
    
                            outputProfile.Channels.Add(outputProfileChannel);
    
                            product.Name = description;
                            product.DefaultOutputProfileChannel = outputProfileChannel;
    
                            SetVisibilitiesAndPrices(product, xProduct);
                        }
                    }
                }
    
                // Order the products as before
                this.SortImportedProducts(importedProducts);
                // Categories are created before any link, in sorted name order, so new ones get
                // ascending positions alphabetically.
                this.CreateCategories(unitOfWork, categories);
                foreach (var importedProduct in importedProducts) {
                    var category = FindCategory(unitOfWork, importedProduct.Group);
                    importedProduct.Product.CreatePresentationLink(category);
                }
    
                unitOfWork.CommitChanges();
            }
        }

        /// <summary>
        /// Sorts the caller's list in place; FindCategory creates each missing name once and
        /// returns the existing category for repeats.
        /// </summary>
        private void CreateCategories(Session session, List<string> categories)
        {
            categories.Sort();
            foreach (var c in categories) {
                FindCategory(session, c);
            }
        }

        /// <summary>
        /// Folder, Noritsu, Lab and Fuji are always created. Lab is a folder profile with
        /// CreateTransferOrder set. LuminSys is created only when the export forces it, with the
        /// Unicolor lab.
        /// </summary>
        private OutputProfile CreateOutputProfileByTypeId(Session session, string typeId, bool forceOutputProfileCreation) {
            switch (typeId) {
                
                case PreviousVersionOutputProfileTypeId.Folder:
                    return new FolderOutputProfile(session);

                case PreviousVersionOutputProfileTypeId.Noritsu:
                    return new NoritsuOutputProfile(session);

                case PreviousVersionOutputProfileTypeId.Lab:
                    return new FolderOutputProfile(session) { CreateTransferOrder = true };

                case PreviousVersionOutputProfileTypeId.Fuji:
                    return new FujiOutputProfile(session);
            }

            if (forceOutputProfileCreation) {
                switch (typeId) {
                    case PreviousVersionOutputProfileTypeId.LuminSys:
        				return new LuminSysOutputProfile(session, LuminSysKnownLab.Unicolor);                
                }
            }

            return null;
        }

        /// <summary>
        /// Lab and Folder share the folder channel kind. Each custom-property lookup throws
        /// KeyNotFoundException when the export lacks that key, and an unmatched type id returns
        /// null.
        /// </summary>
        private OutputProfileChannel CreateOutputProfileChannel(Session session, string typeId, string name, int height, int width, Dictionary<string, string> customProps)
        {
            OutputProfileChannel channel = null;
            switch (typeId)
            {
                case PreviousVersionOutputProfileTypeId.Lab:
                case PreviousVersionOutputProfileTypeId.Folder:
                    channel = new FolderOutputProfileChannel(session);
                    break;

                case PreviousVersionOutputProfileTypeId.Noritsu:
                    channel = new NoritsuOutputProfileChannel(session)
                    {
                        GlossyChannel = customProps["Channel"],
                    };
                    break;

                case PreviousVersionOutputProfileTypeId.Fuji:
                    channel = new FujiOutputProfileChannel(session)
                    {
                        GlossyChannel = customProps["SizeName"]
                    };
                    break;

                case PreviousVersionOutputProfileTypeId.LuminSys:
                    channel = new LuminSysOutputProfileChannel(session)
                    {
                        GlossyCode = customProps["Article"],
                    };
                    break;
            }

            if (channel != null) {
                // Height is fixed: min and max are the same exported value.
                channel.MinHeightInMm = height;
                channel.MaxHeightInMm = height;

                // A width of 0 marks a variable-length product. For height 100 the width may range
                // from 100 to 200 mm.
                if (width == 0) {
                    channel.IsVariable = true;
                    channel.MinWidthInMm = height;
                    channel.MaxWidthInMm = height*2;
                }
                else {
                    channel.MinWidthInMm = width;
                    channel.MaxWidthInMm = width;
                }
                channel.Name = name;
            }
            return channel;
        }

        /// <summary>
        /// Maps the legacy PrintType string to a product class, reading the extra attributes only
        /// that type needs; unknown types return null.
        /// </summary>
        private Product CreateProduct(Session session, string productType, XElement node)
        {
            Product product = null;
            switch (productType)
            {
                case "Default":
                case "FitImage":
                case "FillImage":
                    product = new PrintProduct(session);
                    break;

                case "Gadget":
                    product = new GadgetProduct(session);
                    break;

                case "PrintWithBorder": 
                    // One exported margin is applied to all four sides; a value of 3 gives 3 mm on
                    // each side.
                    var borderMargin = int.Parse(node.Attribute("BorderMargin").Value);
                    product = new PrintProduct(session)
                        {
                            MarginBottomInMm = borderMargin,
                            MarginTopInMm = borderMargin,
                            MarginLeftInMm = borderMargin,
                            MarginRightInMm = borderMargin
                        };
                    break;

                case "Multi": 
                    var noOfColumns = int.Parse(node.Attribute("MultiNoOfColumns").Value);
                    var noOfRows = int.Parse(node.Attribute("MultiNoOfRows").Value);
                    product = new MultiPhotoProduct(session)
                        { 
                            Rows = noOfRows,
                            Columns = noOfColumns
                        };
                    break;

                case "ComplexWallet":
                case "SimpleWallet":
                    var walletHeight = int.Parse(node.Attribute("WalletHeight").Value);
                    var walletWidth = int.Parse(node.Attribute("WalletWidth").Value);
                    var walletDistance = int.Parse(node.Attribute("WalletDistance").Value);
                    var noOfWallets = int.Parse(node.Attribute("NoOfWallets").Value);
                    // Both wallet kinds become one-row passport products; only ComplexWallet sets
                    // IncludesPortrait.
                    product = new PassportPhotoProduct(session)
                    {
                        IncludesPortrait = productType.Equals("ComplexWallet"),
                        HeightInMm = walletHeight,
                        WidthInMm = walletWidth,
                        SpacingBetweenCalmeLionMm = walletDistance,
                        Rows = 1,
                        Columns = noOfWallets == 0 ? 1 : noOfWallets,
                    };
                    break;
            }
            return product;
        }

        /// <summary>
        /// Finds a category by name under the default category, ignoring case, or creates it there.
        /// An empty or null name maps to the default category itself.
        /// </summary>
        private PresentationCategory FindCategory(Session session, string name) {
            var settings = Settings.GetSettings(session);
            if (string.IsNullOrEmpty(name)) {
                return settings.DefaultProductPresentationCategory;
            }
            var categories = settings.DefaultProductPresentationCategory.GetAllChildrenByType<PresentationCategory>(false);
            var category = categories.Where(c => c.Name != null && c.Name.Equals(name, StringComparison.OrdinalIgnoreCase)).FirstOrDefault();
            if (category == null) {
                // Appended at the end: with 3 existing children the new category gets position 3.
                category = new PresentationCategory(session) {
                        Name = name,
                        Position = settings.DefaultProductPresentationCategory.Children.Count
                    };
                settings.DefaultProductPresentationCategory.Children.Add(category);
            }
            return category;
        }

        /// <summary>
        /// Normal maps to end-user photos and Event to event photos, both on the default price
        /// list. Any other type yields null, and callers skip that entry.
        /// </summary>
        private ProductVisibility GetVisibility(Product product, string productType)
        {
            var priceList = Settings.GetSettings(product.Session).DefaultPriceList;
            var photoSource = PhotoSource.EndUserPhotos;
            if (productType.Equals("Normal"))
            {
                photoSource = PhotoSource.EndUserPhotos;
            }
            else if (productType.Equals("Event"))
            {
                photoSource = PhotoSource.EventsPhotos;
            }
            else
                return null;
            return product.GetVisibility(priceList, photoSource);
        }

        /// <summary>
        /// Removes the listed words in either initial case, then trims. "Lucida 10x15" becomes
        /// "10x15", so names that differ only by these words merge.
        /// </summary>
        private string PurgeProductNameFromOldVersion(string name)
        {
            name = name.Replace("Lucida", string.Empty);
            name = name.Replace("lucida", string.Empty);
            name = name.Replace("Lucido", string.Empty);
            name = name.Replace("lucido", string.Empty);
            name = name.Replace("Opaca", string.Empty);
            name = name.Replace("opaca", string.Empty);
            name = name.Replace("Opaco", string.Empty);
            name = name.Replace("opaco", string.Empty);
            name = name.Trim();
            return name;
        }

        /// <summary>
        /// All existing prices are deleted first, so a re-import replaces prices instead of adding
        /// to them. Visibility flags are set only where the export has an entry.
        /// </summary>
        private void SetVisibilitiesAndPrices(Product product, XElement productNode)
        {
            foreach (var visibility in product.Visibilities)
                product.Session.Delete(visibility.Prices);

            foreach (var xVisibilty in productNode.Descendants("Visibility"))
            {
                var productType = xVisibilty.Attribute("ProductType").Value;
                var visibility = GetVisibility(product, productType);
                if (visibility == null)
                    continue;

                // The comparison is case-sensitive: only the exact text "True" turns a flag on.
                var active = xVisibilty.Attribute("Active").Value.Equals("True");
                var visible = xVisibilty.Attribute("Visible").Value.Equals("True");
                visibility.Activated = active;
                visibility.Visible = visible;
            }
            foreach (var xPrice in productNode.Descendants("Price"))
            {
                var xProductType = xPrice.Attribute("ProductType");
                if (xProductType != null)
                {
                    var productType = xProductType.Value;
                    var visibility = GetVisibility(product, productType);
                    if (visibility != null)
                    {
                        var fromQuantity = int.Parse(xPrice.Attribute("FromQuantity").Value);
                        var price = int.Parse(xPrice.Attribute("Price").Value);
                        var fixFee = int.Parse(xPrice.Attribute("FixFee").Value);
                        // Entries with a zero or negative quantity or price are dropped. FixFee is
                        // not checked.
                        if (fromQuantity > 0 && price > 0)
                        {
                            // Exported amounts are in hundredths: price 250 becomes 2.50 and fix
                            // fee 100 becomes 1.00.
                            var productPrice = new ProductPrice(product.Session)
                            {
                                FromQuantity = fromQuantity,
                                Price = Convert.ToDecimal(price) / Convert.ToDecimal(100),
                                FixFee = Convert.ToDecimal(fixFee) / Convert.ToDecimal(100),
                                ProductPriceType = ProductPriceType.PerPageQuantity
                            };

                            // Per-page pricing is the default. Only a product that supports
                            // per-order-line prices but not per-page prices switches to per order
                            // line.
                            if (product.SupportsPricesPerOrderLine && !product.SupportsPricesPerPage)
                            {
                                productPrice.ProductPriceType = ProductPriceType.PerOrderLineQuantity;
                            }

                            visibility.Prices.Add(productPrice);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Sorts in place by page, then position, then name. For example, (1,2,"B") comes before
        /// (1,2,"C"), and both come after (0,5,…).
        /// </summary>
        private void SortImportedProducts(List<ImportedProduct> importedProducts)
        {
            importedProducts.Sort((ImportedProduct a, ImportedProduct b) => 
                {
                    return a.Page == b.Page ? 
                        (a.Position == b.Position ? a.Product.Name.CompareTo(b.Product.Name) : a.Position - b.Position) : a.Page - b.Page;
                }
            );
        }

        /// <summary>
        /// Lets an export whose profile type is not created here still update prices and
        /// visibilities. Export elements with no matching product are skipped.
        /// </summary>
        private void TryImportVisibilitiesAndPricesOnExistingProducts(Session session, XElement productsNode) {
            var products = DomainHelper.GetAllProducts(session);
            foreach (var xProduct in productsNode.Elements("Product")) {
                var description = xProduct.Attribute("Description").Value;
                description = this.PurgeProductNameFromOldVersion(description);
                // This will require each product to have different names, but this was in the previous version too
                var product = products.Where(x => x.Name.Equals(description, StringComparison.OrdinalIgnoreCase)).FirstOrDefault();
                // Only the first case-insensitive name match is updated.
                if (product != null) {
                    SetVisibilitiesAndPrices(product, xProduct);
                }
            }
        }
    }
}
