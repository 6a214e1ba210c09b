/*
 * Defines the persistent print-product entity and the static routines that find, import, export
 * and price products. Queries run through the default XPO session. Products are exchanged three
 * ways: as a zipped XML data set with composition templates, as an attribute-driven XML file bound
 * to one output profile, and as tab-separated price files in a shared folder. The static
 * CachedOutputProfiles table, keyed by product Oid, is filled by SetAvaiableOutputProfiles and
 * read first whenever a product resolves its default output profile. Price tiers are dropped by
 * setting FromQuantity to 0 or less, because OnSaving deletes any such tier before it also clears
 * the settings of print types the product does not use.
 */
using System;
using System.IO;
using System.Xml;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using System.Collections;
using System.ComponentModel;
using DevExpress.Data.Filtering;
using DevExpress.Xpo;
using DevExpress.Xpo.DB;
using ValnoRa.Common;
using ValnoRa.Common.Threading;
using ValnoRa.DiLand.OutputProfiles;

namespace ValnoRa.DiLand.Domain {
	#region Product
	public class Product : ComplexObject {
		/// <summary>
		/// Maps a product Oid to the ProductOutputProfile found available by
		/// SetAvaiableOutputProfiles. The table is static and shared by every product, and an entry
		/// here takes precedence over DefaultProductOutputProfile in
		/// FindDefaultProductOutputProfile. Entries are only replaced, through
		/// AddToOutputProfileCache, so a product whose check later fails keeps its older entry.
		/// </summary>
		public static Hashtable CachedOutputProfiles = new Hashtable();

		public const string SnapfishProductCode = "SNAPFISH";
		public const string BurnProductCode = "BURN";
		public const string BurnWithSelectionProductCode = "BURN_IMAGES";
		public const string VideoProductCode = "VIDEO";
		public const string PrintBurntImagesProductCode = "BURNPRINTS";
		/// <summary>
		/// These three numbers are 10000 or more, so GetFotoLabNo keeps them instead of assigning a
		/// new number from the settings counter.
		/// </summary>
		public const int BurnFlCode = 10009;
		public const int BurnWithSelectionFlCode = 10019;
		public const int VideoFlCode = 10029;

		/// <summary>
		/// Name of the XML file inside an export package, and of the package copied into each hot
		/// folder by ExportProductsToHotFolders.
		/// </summary>
		public const string DefaultExportedFileName = "Products.xml";
		public const string DefaultTransferProductsFileName = "DoTransferProducts.xml";

		/// <summary>
		/// Exact match on Code. The result is null when no product has that code, and callers such
		/// as the import routines treat null as "create a new product".
		/// </summary>
		public static Product GetProductByCode(string code) {
			CriteriaOperator criteria = new BinaryOperator("Code", code);
			return Session.DefaultSession.FindObject(typeof(Product), criteria) as Product;
		}

		/// <summary>
		/// Exact match on FotoLabNo. ImportProductsFromFotoLab calls it with the base number, which
		/// has its last digit set to zero.
		/// </summary>
		public static Product GetProductByFotoLabNo(int fotoLabNo) {
			CriteriaOperator criteria = new BinaryOperator("FotoLabNo", fotoLabNo);
			return Session.DefaultSession.FindObject(typeof(Product), criteria) as Product;
		}

		public static Product GetSnapfishProduct() {
			return GetProductByCode(SnapfishProductCode);
		}

		public static Product GetBurnProduct() {
			return GetProductByCode(BurnProductCode);
		}

		public static Product GetBurnWithSelectionProduct() {
			return GetProductByCode(BurnWithSelectionProductCode);
		}

		public static Product GetVideoProduct() {
			return GetProductByCode(VideoProductCode);
		}

		/// <summary>
		/// Looks at product codes first and at ProductAlias entries only when no product has the
		/// code. For example, if no product has the code "X" but an alias "X" belongs to product P,
		/// P is returned. When neither matches, the result is null.
		/// </summary>
		public static Product FindProductByCodeOrAlias(string code) {
			Product prod = Session.DefaultSession.FindObject(typeof(Product), new BinaryOperator("Code", code), false) as Product;
			if (prod != null) {
				return prod;
			}
			ProductAlias productAlias = Session.DefaultSession.FindObject(typeof(ProductAlias), new BinaryOperator("Alias", code)) as ProductAlias;
			if (productAlias == null) {
				return null;
			}
			return productAlias.Product;
		}

		/// <summary>
		/// Includes burn products and products with no visible ProductVisibility, unlike the
		/// "visible" and "available" queries below.
		/// </summary>
		public static XPCollection GetAllProducts() {
			return new XPCollection(typeof(Product));
		}

		/// <summary>
		/// Reads the ProductVisibility rows, not the products, sorted by the visibility
		/// Description. A product can have one row per ProductType, so AddVisibleProductToList
		/// filters and removes duplicates, and each product keeps the position of its first
		/// qualifying row.
		/// </summary>
		public static ArrayList GetAllVisibleProducts() {
			SortProperty[] props = new SortProperty[] { 
				new SortProperty("Description", SortingDirection.Ascending)
			};
			CriteriaOperator criteria = new BinaryOperator("Visible", true, BinaryOperatorType.Equal);

			XPCollection vis = new XPCollection(typeof(ProductVisibility), criteria, props);
			ArrayList result = new ArrayList();
			foreach (ProductVisibility item in vis) {
				AddVisibleProductToList(item, result);
			}
			return result;
		}

		/// <summary>
		/// Selects by ProductType only. The Active and Visible checks and the burn exclusion are
		/// still applied per row by AddVisibleProductToList.
		/// </summary>
		public static ArrayList GetProducts(ProductType productType) {
			SortProperty[] props = new SortProperty[] { 
				new SortProperty("Description", SortingDirection.Ascending)
			};
			CriteriaOperator criteria = new BinaryOperator("ProductType", productType, BinaryOperatorType.Equal);

			XPCollection vis = new XPCollection(typeof(ProductVisibility), criteria, props);
			ArrayList result = new ArrayList();
			foreach (ProductVisibility item in vis) {
				AddVisibleProductToList(item, result);
			}
			return result;
		}

		/// <summary>
		/// GroupOperator joins the two conditions with And: products that are not burn and whose
		/// Code is not SnapfishProductCode. The comparison is exact, while IsSnapfish ignores case.
		/// </summary>
		public static CriteriaOperator GetAvailableProductsCriteriaOperator() {
			return new GroupOperator(new BinaryOperator("IsBurn", false), new BinaryOperator("Code", SnapfishProductCode, BinaryOperatorType.NotEqual));
		}

		public static XPCollection GetAvailableProducts() {
			CriteriaOperator criteria = GetAvailableProductsCriteriaOperator();

			SortProperty[] props = new SortProperty[] { 
				new SortProperty("Description", SortingDirection.Ascending),
			};
			return new XPCollection(typeof(Product), criteria, props);
		}

		/// <summary>
		/// Burn products are excluded here but the SnapfishProductCode product is not. Only the
		/// composition print type is left out.
		/// </summary>
		public static XPCollection GetAvailablePrintProducts() {
			CriteriaOperator criteria = new GroupOperator(
				new BinaryOperator("IsBurn", false, BinaryOperatorType.Equal),
				new BinaryOperator("PrintType", PrintType.Composition, BinaryOperatorType.NotEqual)
			);

			SortProperty[] props = new SortProperty[] { 
				new SortProperty("Description", SortingDirection.Ascending),
			};
			return new XPCollection(typeof(Product), criteria, props);
		}

		/// <summary>
		/// The complement of GetAvailablePrintProducts among products that are not burn: only
		/// products whose PrintType is Composition.
		/// </summary>
		public static XPCollection GetAvailableCompositionProducts() {
			CriteriaOperator criteria = new GroupOperator(
				new BinaryOperator("IsBurn", false, BinaryOperatorType.Equal),
				new BinaryOperator("PrintType", PrintType.Composition, BinaryOperatorType.Equal)
				);

			SortProperty[] props = new SortProperty[] { 
				new SortProperty("Description", SortingDirection.Ascending),
			};
			return new XPCollection(typeof(Product), criteria, props);
		}

		/// <summary>
		/// Walks every ProductOutputProfile of every visible product, not only the default one. An
		/// adapter is added once, where "once" depends on how ArrayList.Contains compares the
		/// adapter objects.
		/// </summary>
		public static ArrayList GetAllOutputProfileAdapters() {
			ArrayList oposList = new ArrayList();
			foreach (Product prod in Product.GetAllVisibleProducts()) {
				foreach (ProductOutputProfile prodOdp in prod.ProductOutputProfiles) {
					ValnoRa.DiLand.OutputProfiles.OutputProfile outputProfile = prodOdp.OutputProfile.GetOutputProfileAdapter();
					if (!oposList.Contains(outputProfile)) {
						oposList.Add(outputProfile);
					}
				}
			}
			return oposList;
		}

		/// <summary>
		/// Collects one adapter per visible product, taken from FindDefaultOutputProfile, so cached
		/// available profiles win over stored defaults. Products that resolve to no profile add
		/// nothing.
		/// </summary>
		public static ArrayList GetOutputProfileAdapters() {
			ArrayList list = new ArrayList();
			foreach (Product prod in Product.GetAllVisibleProducts()) {
				ValnoRa.DiLand.OutputProfiles.OutputProfile item = prod.FindDefaultOutputProfile();
				if (item != null && !list.Contains(item)) {
					list.Add(item);
				}
			}
			return list;
		}

		/// <summary>
		/// Removes an existing entry before adding, because Hashtable.Add throws on a duplicate
		/// key. The new entry replaces the old one for the same product Oid.
		/// </summary>
		public static void AddToOutputProfileCache(ProductOutputProfile prod) {
			Product product = prod.Product;
			if (CachedOutputProfiles.Contains(product.Oid)) {
				CachedOutputProfiles.Remove(product.Oid);
			}
			CachedOutputProfiles.Add(product.Oid, prod);
		}

		/// <summary>
		/// For each visible product, tests the default profile first and caches it when the adapter
		/// reports it available. Only when that fails and the product uses
		/// FirstAvailableOutputProfile does it scan ProductOutputProfiles in collection order and
		/// cache the first one reported available. FindDefaultProductOutputProfile reads the cache
		/// before anything else, so on a repeated call the profile cached last time is the one
		/// tested first. When nothing passes, the cache entry for that product is left as it was.
		/// </summary>
		public static void SetAvaiableOutputProfiles() {
			foreach (Product prod in Product.GetAllVisibleProducts()) {
				bool forceCheckingCurrentProfile = true;
				ProductOutputProfile defaultProd = prod.FindDefaultProductOutputProfile();
				if (defaultProd != null) {
					ValnoRa.DiLand.OutputProfiles.OutputProfile defaultPos = defaultProd.OutputProfile.GetOutputProfileAdapter();
					if (defaultPos.IsProductAvailable(defaultProd.CustomProperties)) {
						AddToOutputProfileCache(defaultProd);
						forceCheckingCurrentProfile = false;
					}
				}
				if (forceCheckingCurrentProfile && prod.OutputProfileUsage == OutputProfileUsage.FirstAvailableOutputProfile) {
					foreach (ProductOutputProfile prodProfile in prod.ProductOutputProfiles) {
						ValnoRa.DiLand.OutputProfiles.OutputProfile outputProfile = prodProfile.OutputProfile.GetOutputProfileAdapter();
						if (outputProfile.IsProductAvailable(prodProfile.CustomProperties)) {
							AddToOutputProfileCache(prodProfile);
							break;
						}
					}
				}
			}
		}

		/// <summary>
		/// Builds a product linked to the given profile through a single ProductOutputProfile,
		/// which also becomes its default. It returns the product without saving it. When info is
		/// null only this link is set up, and code, sizes and print type keep their defaults.
		/// </summary>
		public static Product CreateProductByProfile(OutputProfile outputProfile, ProfileProductInfo info) {
			Product product = new Product();
			ValnoRa.DiLand.OutputProfiles.OutputProfile adapter = outputProfile.GetOutputProfileAdapter();
			ProductOutputProfile productOutputProfile = new ProductOutputProfile();
			productOutputProfile.Product = product;
			productOutputProfile.OutputProfile = outputProfile;
			if (info != null) {
				// The code is built from up to three letters of the profile type name and the size
				// in whole centimetres. For example, a type name "Laser" with a height of 152 and
				// a width of 102 gives "15x10_las".
				product.Code = GetNewProductCode(outputProfile.OutProfTypeName, info.Height, info.Width);
				product.Description = info.Description;
				product.PaperType = info.PaperType;
				product.DpiX = info.DpiX;
				product.DpiY = info.DpiY;
				product.Height = info.Height;
				product.Width = info.Width;
				product.PixelHeight = info.PixelHeight;
				product.PixelWidth = info.PixelWidth;
				// Goes through the string form, so the adapter's value must carry a name that
				// exists in PrintType. Any other name makes Enum.Parse throw an ArgumentException.
				product.PrintType = (PrintType)Enum.Parse(typeof(PrintType), Convert.ToString(adapter.DefaultPrintType()));
				DictionaryHelper.AddRange(info.CustomProps, productOutputProfile.CustomProperties);
			}
			product.ProductOutputProfiles.Add(productOutputProfile);
			product.DefaultProductOutputProfile = productOutputProfile;
			return product;
		}

		/// <summary>
		/// Lists distinct, non-empty template names of available products. OnSaving empties
		/// CompositionTemplate on products that are not composition, so in practice these come from
		/// composition products.
		/// </summary>
		private static ArrayList GetTemplatesToExport() {
			ArrayList templates = new ArrayList();
			foreach (Product product in GetAvailableProducts()) {
				string template = product.CompositionTemplate;
				if (CommonHelper.IsValidString(template) && !templates.Contains(template)) {
					templates.Add(template);
				}
			}
			return templates;
		}

		/// <summary>
		/// Copies a template folder tree, deciding the image-folder rule separately for each
		/// directory from that directory's own name. For example, a folder nested inside "Masks" is
		/// not itself treated as an image folder unless it has one of the three names.
		/// </summary>
		private static void TransferTemplateContent(string srcPath, string destPath, bool isImporting) {
			CommonHelper.CreateDirectoryIfNeed(destPath);
			DirectoryInfo srcDir = new DirectoryInfo(srcPath);
			bool isImageFolder = string.Compare(srcDir.Name, "BackImages", true) == 0
				|| string.Compare(srcDir.Name, "PageBackImages", true) == 0
				|| string.Compare(srcDir.Name, "Masks", true) == 0;
			foreach (DirectoryInfo subDir in srcDir.GetDirectories()) {
				string destSubDir = Path.Combine(destPath, subDir.Name);
				TransferTemplateContent(subDir.FullName, destSubDir, isImporting);
			}
			foreach (FileInfo file in srcDir.GetFiles()) {
				string destFile = Path.Combine(destPath, file.Name);
				// Files ending in ".cache", or whose destination path contains "§" anywhere, count
				// as cache files and are always copied over the target.
				bool isCacheFile = string.Compare(Path.GetExtension(destFile), ".cache", true) == 0 || destFile.IndexOf("§") >= 0;
				if (isImageFolder && !isCacheFile) {
					// When importing, existing image files in the destination are kept. This is
					// relevant when the destination was not emptied beforehand.
					if (isImporting) {
						if (!File.Exists(destFile)) {
							File.Copy(file.FullName, destFile);
						}
					} else {
						// When exporting, an image such as "sky.jpg" is replaced in the package by
						// the contents of "sky.jpg.thumb.cache" under the name "sky.jpg". Images
						// without a thumbnail are left out. The ".thumb.cache" file itself also
						// reaches the package through the cache-file branch.
						string thumbFile = file.FullName + ".thumb.cache";
						if (File.Exists(thumbFile)) {
							File.Copy(thumbFile, destFile, true);
						}
					}
				} else {
					File.Copy(file.FullName, destFile, true);
				}
			}
		}

		/// <summary>
		/// Starts the preparation worker and blocks on its WaitHandle. The thumbnail cache files
		/// therefore exist before TransferTemplateContent reads them during export.
		/// </summary>
		private static void GenerateCacheIfNeed(string templatePath) {
			TemplateManager manager = new TemplateManager(templatePath);
			if (manager.HasToGenerateCache()) {
				WorkerThread worker = new PrepareProductWorkerThread(templatePath, false);
				worker.Start();
				worker.WaitHandle.WaitOne();
			}
		}

		/// <summary>
		/// Builds the package in a private temporary directory: Products.xml at the root and one
		/// folder per template under "Templates". It zips that directory at compression level 6 and
		/// copies the archive over the target path. Both the temporary directory and the temporary
		/// zip file are deleted in finally blocks, even when a step fails.
		/// </summary>
		public static void ExportProductsToFile(string path, bool exportPrices) {
			string tempDir = CommonHelper.GetTempDirectory();
			try {
				string xmlFile = Path.Combine(tempDir, DefaultExportedFileName);
				ExportProductsToXmlFile(xmlFile, exportPrices);
				ArrayList templates = GetTemplatesToExport();
				if (templates.Count > 0) {
					string templateFolder = Settings.Current.TemplateFolder;
					string destTemplateFolder = Path.Combine(tempDir, "Templates");
					CommonHelper.CreateDirectoryIfNeed(destTemplateFolder);
					foreach (string template in templates) {
						string srcTemplatePath = Path.Combine(templateFolder, template);
						string destTemplatePath = Path.Combine(destTemplateFolder, template);
						GenerateCacheIfNeed(srcTemplatePath);
						TransferTemplateContent(srcTemplatePath, destTemplatePath, false);
					}
				}
				// GetTempFileName creates an empty file, which is deleted first, so ZipHelper
				// writes the archive as a new file under that name.
				string zipFile = Path.GetTempFileName();
				try {
					CommonHelper.ForceDeleteFile(zipFile);
					ZipHelper.ZipContent(zipFile, 6, tempDir);
					File.Copy(zipFile, path, true);
				} finally {
					CommonHelper.ForceDeleteFile(zipFile);
				}
			} finally {
				CommonHelper.ForceDeleteDirectory(tempDir);
			}
		}

		/// <summary>
		/// Writes a data set whose three tables are named ProductTable, ProductPriceTable and
		/// ProductVisibilityTable. ImportProductsFromDataSet looks the tables up by these names, so
		/// they must stay in step. Only products that are not burn are exported. Without
		/// exportPrices, the visibility table is left out along with the prices.
		/// </summary>
		private static void ExportProductsToXmlFile(string path, bool exportPrices) {
			DataSet ds = new DataSet("Products");
			// Decimal spine sizes are multiplied by 100 and truncated to integers so they travel
			// as whole numbers. For example, 1.25 becomes 125, and the import divides it back to
			// 1.25, while 1.257 would come back as 1.25.
			string productQuery = "select Oid, Code, Description, Group, DpiX, DpiY, Height, Width, PixelHeight, PixelWidth, EanCode, PrintType, WalletWidth, WalletHeight, WalletFaceWidth, WalletFaceHeight, SamplePrintWidth, SamplePrintHeight, SamplePrintPageTopMargin, SamplePrintPageBottomMargin, SamplePrintPageLeftMargin, SamplePrintPageRightMargin, SamplePrintVeDistance, SamplePrintHoDistance, BorderMargin, BorderFillImage, MultiNoOfRows, MultiNoOfColumns, MultiFillImages, CompositionTemplate, CompositionMinNoOfPages, CompositionMaxNoOfAddablePages, CompositionAcceptOnlyEvenPages, CompositionCalcPriceByPage, CompositionPageNumber, CompositionPrintTitleOnSpine, CompositionMinQuantity, CompositionPrintType, CompositionPageTopMargin, CompositionPageBottomMargin, CompositionPageLeftMargin, CompositionPageRightMargin, CompositionPageGutter, CompositionOddPageGutterPosition, CompositionEvenPageGutterPosition, int(CompositionSpineFixSize * 100) as CompositionSpineFixSize, int(CompositionSpineSizePerPage * 100) as CompositionSpineSizePerPage from Product where IsBurn = 0";
			DataTable productTable = XpoHelper.GetDataTable("ProductTable", productQuery);
			ds.Merge(productTable);
			if (exportPrices) {
				// Price and FixFee use the same ×100 integer encoding, so 0.35 is stored as 35.
				DataTable priceTable = XpoHelper.GetDataTable("ProductPriceTable", "select Oid, Product, FromQuantity, ProductType, int(Price * 100) as Price, int(FixFee * 100) as FixFee from ProductPrice");
				DataTable visibilityTable = XpoHelper.GetDataTable("ProductVisibilityTable", "select Oid, Product, ProductType, Description, Active from ProductVisibility");
				ds.Merge(priceTable);
				ds.Merge(visibilityTable);
			}
			ds.WriteXml(path);
		}

		/// <summary>
		/// Exports with prices to a temporary file, then copies it as Products.xml into every hot
		/// folder. Failures are collected as messages instead of being thrown: a copy error or a
		/// missing folder adds a line naming the folder and does not stop the other folders. An
		/// empty list means every copy succeeded.
		/// </summary>
		public static ArrayList ExportProductsToHotFolders() {
			ArrayList errors = new ArrayList();
			try {
				string tempFile = Path.GetTempFileName();
				try {
					ExportProductsToFile(tempFile, true);
					if (File.Exists(tempFile)) {
						foreach (string folder in HotFolder.GetDirectories()) {
							if (Directory.Exists(folder)) {
								string destFile = Path.Combine(folder, DefaultExportedFileName);
								try {
									File.Copy(tempFile, destFile, true);
								} catch (Exception ex) {
									errors.Add(string.Format("'{0}': {1}", folder, ex.Message));
								}
							} else {
								errors.Add(string.Format("'{0}': {1}", folder, "La cartella non esiste."));
							}
						}
					} else {
						errors.Add("Lavorazioni non esportate nella cartella temporanea.");
					}
				} finally {
					CommonHelper.ForceDeleteFile(tempFile);
				}
			} catch (Exception ex) {
				errors.Add(ex.Message);
			}
			return errors;
		}

		/// <summary>
		/// Imports ProductTable rows by matching Code against existing products. Price and
		/// visibility rows belong to a product when their Product column equals that row's exported
		/// Oid, not the local Oid. Every price and visibility row is scanned for each product. When
		/// the data set has no price table, existing prices are left untouched; otherwise they are
		/// replaced.
		/// </summary>
		private static void ImportProductsFromDataSet(DataSet ds, ProductProcessType processType) {
			DataTable productTable = ds.Tables["ProductTable"];
			DataTable priceTable = ds.Tables["ProductPriceTable"];
			DataTable visibilityTable = ds.Tables["ProductVisibilityTable"];
			ArrayList importedCodes = new ArrayList();
			// A DataSet read from XML without a schema holds its values as strings, which is why
			// every field goes through Convert or the DataHelper getters with explicit defaults.
			bool hasPrices = priceTable != null;
			foreach (DataRow row in productTable.Rows) {
				// The exported Oid must be a GUID string, or the Guid constructor throws and the
				// import stops at this row.
				Guid origOid = new Guid(Convert.ToString(row["Oid"]));
				string productCode = Convert.ToString(row["Code"]);
				importedCodes.Add(productCode);
				Product product = GetProductByCode(productCode);
				if (product == null) {
					product = new Product();
				} else if (hasPrices) {
					// The prices are copied to a separate list before removal, so the collection
					// is not changed while it is being enumerated.
					ArrayList oldPrices = new ArrayList(product.ProductPrices);
					foreach (ProductPrice oldPrice in oldPrices) {
						product.ProductPrices.Remove(oldPrice);
						oldPrice.Delete();
					}
				}
				product.Code = productCode;
				product.Description = DataHelper.GetRowString(row, "Description");
				product.Group = DataHelper.GetRowString(row, "Group");
				product.DpiX = DataHelper.GetRowInt32(row, "DpiX");
				product.DpiY = DataHelper.GetRowInt32(row, "DpiY");
				product.Height = DataHelper.GetRowInt32(row, "Height");
				product.Width = DataHelper.GetRowInt32(row, "Width");
				product.PixelHeight = DataHelper.GetRowInt32(row, "PixelHeight");
				product.PixelWidth = DataHelper.GetRowInt32(row, "PixelWidth");
				product.EanCode = DataHelper.GetRowString(row, "EanCode");
				// A missing or empty PrintType column falls back to "Default". Any other text must
				// be a PrintType name, or Enum.Parse throws.
				product.PrintType = (PrintType)Enum.Parse(typeof(PrintType), DataHelper.GetRowString(row, "PrintType", "Default"));
				product.WalletWidth = DataHelper.GetRowInt32(row, "WalletWidth");
				product.WalletHeight = DataHelper.GetRowInt32(row, "WalletHeight");
				product.WalletFaceWidth = DataHelper.GetRowInt32(row, "WalletFaceWidth");
				product.WalletFaceHeight = DataHelper.GetRowInt32(row, "WalletFaceHeight");
				product.SamplePrintWidth = DataHelper.GetRowInt32(row, "SamplePrintWidth");
				product.SamplePrintHeight = DataHelper.GetRowInt32(row, "SamplePrintHeight");
				product.SamplePrintPageTopMargin = DataHelper.GetRowInt32(row, "SamplePrintPageTopMargin");
				product.SamplePrintPageBottomMargin = DataHelper.GetRowInt32(row, "SamplePrintPageBottomMargin");
				product.SamplePrintPageLeftMargin = DataHelper.GetRowInt32(row, "SamplePrintPageLeftMargin");
				product.SamplePrintPageRightMargin = DataHelper.GetRowInt32(row, "SamplePrintPageRightMargin");
				product.SamplePrintVeDistance = DataHelper.GetRowInt32(row, "SamplePrintVeDistance");
				product.SamplePrintHoDistance = DataHelper.GetRowInt32(row, "SamplePrintHoDistance");
				product.BorderMargin = DataHelper.GetRowInt32(row, "BorderMargin");
				product.BorderFillImage = DataHelper.GetRowBoolean(row, "BorderFillImage", true);
				product.MultiNoOfRows = DataHelper.GetRowInt32(row, "MultiNoOfRows");
				product.MultiNoOfColumns = DataHelper.GetRowInt32(row, "MultiNoOfColumns");
				product.MultiFillImages = DataHelper.GetRowBoolean(row, "MultiFillImages", true);
				product.CompositionTemplate = DataHelper.GetRowString(row, "CompositionTemplate");
				product.CompositionMinNoOfPages = DataHelper.GetRowInt32(row, "CompositionMinNoOfPages");
				product.CompositionMaxNoOfAddablePages = DataHelper.GetRowInt32(row, "CompositionMaxNoOfAddablePages");
				product.CompositionAcceptOnlyEvenPages = DataHelper.GetRowBoolean(row, "CompositionAcceptOnlyEvenPages", false);
				product.CompositionCalcPriceByPage = DataHelper.GetRowBoolean(row, "CompositionCalcPriceByPage", false);
				product.CompositionPageNumber = DataHelper.GetRowBoolean(row, "CompositionPageNumber", false);
				product.CompositionPrintTitleOnSpine = DataHelper.GetRowBoolean(row, "CompositionPrintTitleOnSpine", false);
				product.CompositionMinQuantity = DataHelper.GetRowInt32(row, "CompositionMinQuantity", 1);
				product.CompositionPrintType = (CompositionPrintType)Enum.Parse(typeof(CompositionPrintType), DataHelper.GetRowString(row, "CompositionPrintType", "Fit"));
				product.CompositionPageTopMargin = DataHelper.GetRowInt32(row, "CompositionPageTopMargin", 0);
				product.CompositionPageBottomMargin = DataHelper.GetRowInt32(row, "CompositionPageBottomMargin", 0);
				product.CompositionPageLeftMargin = DataHelper.GetRowInt32(row, "CompositionPageLeftMargin", 0);
				product.CompositionPageRightMargin = DataHelper.GetRowInt32(row, "CompositionPageRightMargin", 0);
				product.CompositionPageGutter = DataHelper.GetRowInt32(row, "CompositionPageGutter", 0);
				product.CompositionEvenPageGutterPosition = (GutterPosition)Enum.Parse(typeof(GutterPosition), DataHelper.GetRowString(row, "CompositionEvenPageGutterPosition", "Right"));
				product.CompositionOddPageGutterPosition = (GutterPosition)Enum.Parse(typeof(GutterPosition), DataHelper.GetRowString(row, "CompositionOddPageGutterPosition", "Left"));
				// Reverses the ×100 integer encoding used by ExportProductsToXmlFile. For example,
				// 125 becomes 1.25.
				product.CompositionSpineFixSize = DataHelper.GetRowDecimal(row, "CompositionSpineFixSize", 0) / 100m;
				product.CompositionSpineSizePerPage = DataHelper.GetRowDecimal(row, "CompositionSpineSizePerPage", 0) / 100m;
				// Records whether the product came from a local or a remote import. The cleanup
				// pass below only touches products of the same kind.
				product.Local = processType == ProductProcessType.Local;
				// OrigOid keeps the exporter's Oid for this product. The Oid created locally for a
				// new product differs from it.
				product.OrigOid = origOid;
				if (priceTable != null) {
					foreach (DataRow priceRow in priceTable.Rows) {
						string priceProduct = DataHelper.GetRowString(priceRow, "Product");
						if (CommonHelper.IsValidString(priceProduct)) {
							Guid priceProductOid = new Guid(priceProduct);
							if (origOid == priceProductOid) {
								ProductPrice price = new ProductPrice();
								price.ProductType = (ProductType)Enum.Parse(typeof(ProductType), DataHelper.GetRowString(priceRow, "ProductType", "Normal"));
								price.FromQuantity = DataHelper.GetRowInt32(priceRow, "FromQuantity");
								price.Price = DataHelper.GetRowDecimal(priceRow, "Price") / 100m;
								price.FixFee = DataHelper.GetRowDecimal(priceRow, "FixFee") / 100m;
								product.ProductPrices.Add(price);
							}
						}
					}
				}
				if (visibilityTable != null) {
					foreach (DataRow visibilityRow in visibilityTable.Rows) {
						string visibilityProduct = DataHelper.GetRowString(visibilityRow, "Product");
						if (CommonHelper.IsValidString(visibilityProduct)) {
							Guid visibilityProductOid = new Guid(visibilityProduct);
							if (origOid == visibilityProductOid) {
								ProductType productType = (ProductType)Enum.Parse(typeof(ProductType), DataHelper.GetRowString(visibilityRow, "ProductType", "Normal"));
								// GetProductVisibility returns the cached or stored row for the
								// type, or creates a new active row, so a visibility row in the
								// file always has a target.
								ProductVisibility vis = product.GetProductVisibility(productType);
								if (vis.ProductType == productType) {
									vis.Active = DataHelper.GetRowBoolean(visibilityRow, "Active", true);
									vis.Description = DataHelper.GetRowString(visibilityRow, "Description");
								}
							}
						}
					}
				}
				product.Save();
			}
			// Second pass over available products. A product of the same origin that has no output
			// profile and was absent from this import gets every visibility deactivated, so
			// products dropped from the source disappear from the lists. Every available product
			// is saved here, including unchanged ones.
			foreach (Product product in GetAvailableProducts()) {
				bool sameProcess = processType == ProductProcessType.Local && product.Local
					|| processType == ProductProcessType.Remote && !product.Local;
				if (sameProcess && product.ProductOutputProfiles.Count == 0 && !importedCodes.Contains(product.Code)) {
					foreach (ProductVisibility vis in product.ProductVisibilities) {
						vis.Active = false;
					}
				}
				product.Save();
			}
		}

		/// <summary>
		/// Does nothing when the file is missing. A plain XML file is imported directly; anything
		/// else is treated as a zip package with templates. After a successful import, the FotoLab
		/// product list is rewritten when FotoLab is enabled in the settings.
		/// </summary>
		public static void ImportProductsFromFile(string path, ProductProcessType processType) {
			if (File.Exists(path)) {
				if (CommonHelper.IsXmlFile(path)) {
					ImportProductsFromXmlFile(path, processType);
				} else {
					ImportProductsAndTemplatesFromFile(path, processType);
				}
				if (Settings.Current.FotoLabEnabled) {
					ExportProductsToFotoLab();
				}
			}
		}

		/// <summary>
		/// DTD processing is prohibited and no resolver is set, so the reader does not fetch
		/// external entities or schemas while the data set is filled.
		/// </summary>
		private static void ImportProductsFromXmlFile(string path, ProductProcessType processType) {
			DataSet ds = new DataSet();
			XmlReaderSettings readerSettings = new XmlReaderSettings();
			readerSettings.DtdProcessing = DtdProcessing.Prohibit;
			readerSettings.XmlResolver = null;
			using (XmlReader reader = XmlReader.Create(path, readerSettings)) {
				ds.ReadXml(reader);
			}
			ImportProductsFromDataSet(ds, processType);
		}

		/// <summary>
		/// Unpacks into a temporary directory that is removed in the finally block. Each template
		/// in the package replaces the local template of the same name completely: the destination
		/// is deleted first, so the import-side "copy if missing" rule copies every image. The
		/// package must contain Products.xml at its root, or opening the XML reader fails.
		/// </summary>
		private static void ImportProductsAndTemplatesFromFile(string path, ProductProcessType processType) {
			string tempDir = CommonHelper.GetTempDirectory();
			try {
				ZipHelper.UnZip(path, tempDir);
				string srcTemplateFolder = Path.Combine(tempDir, "Templates");
				if (Directory.Exists(srcTemplateFolder)) {
					string templateFolder = Settings.Current.TemplateFolder;
					CommonHelper.CreateDirectoryIfNeed(templateFolder);
					foreach (string srcTemplatePath in Directory.GetDirectories(srcTemplateFolder)) {
						string templateName = new DirectoryInfo(srcTemplatePath).Name;
						string destTemplatePath = Path.Combine(templateFolder, templateName);
						CommonHelper.ForceDeleteDirectory(destTemplatePath);
						TransferTemplateContent(srcTemplatePath, destTemplatePath, true);
					}
				}
				string xmlFile = Path.Combine(tempDir, DefaultExportedFileName);
				ImportProductsFromXmlFile(xmlFile, processType);
			} finally {
				CommonHelper.ForceDeleteDirectory(tempDir);
			}
		}

		/// <summary>
		/// Writes to a ".tmp" file next to the shared file and moves it into place only after the
		/// writer is closed, so readers of the shared file never see it half-written. The old file
		/// is deleted first because File.Move does not overwrite an existing target.
		/// </summary>
		public static void ExportProductsToFotoLab() {
			string fileName = DomainHelper.GetSharedFile("Lavorazioni.txt");
			string tempFileName = Path.ChangeExtension(fileName, ".tmp");
			CommonHelper.ForceDeleteFile(fileName);
			CommonHelper.ForceDeleteFile(tempFileName);
			using (StreamWriter writer = new StreamWriter(tempFileName)) {
				foreach (Product product in GetAllProducts()) {
					product.WriteProduct(writer);
				}
				writer.Flush();
			}
			File.Move(tempFileName, fileName);
		}

		/// <summary>
		/// Reads the shared price file at most once: it is copied to a temporary file and the
		/// original is deleted before parsing. Each tab-separated line holds the FotoLab number, a
		/// description that is not read, the price and the fix fee in tenths of a cent, and the
		/// starting quantity. This is the layout WriteProductPrice produces.
		/// </summary>
		public static void ImportProductsFromFotoLab() {
			string fileName = DomainHelper.GetSharedFile("PrezziLavor.txt");
			if (!File.Exists(fileName)) {
				return;
			}
			string tempFile = Path.GetTempFileName();
			try {
				File.Copy(fileName, tempFile, true);
				CommonHelper.ForceDeleteFile(fileName);
				Hashtable fotoLabProducts = new Hashtable();
				using (StreamReader reader = new StreamReader(tempFile)) {
					string line;
					while ((line = reader.ReadLine()) != null) {
						string[] fields = line.Split('\t');
						int fotoLabNo = Convert.ToInt32(fields[0]);
						// Integer division turns tenths of a cent into cents and drops the
						// remainder. For example, 355 becomes 35.
						int priceInCents = Convert.ToInt32(fields[2]) / 10;
						int fixFeeInCents = Convert.ToInt32(fields[3]) / 10;
						int fromQuantity = Convert.ToInt32(fields[4]);
						decimal price = CommonHelper.ConvertCentsToEuro(priceInCents);
						decimal fixFee = CommonHelper.ConvertCentsToEuro(fixFeeInCents);
						// Lines are grouped by their full FotoLab number, so each group holds all
						// tiers of one product and type.
						FotoLabProduct fotoLabProduct = fotoLabProducts[fotoLabNo] as FotoLabProduct;
						if (fotoLabProduct == null) {
							fotoLabProduct = new FotoLabProduct(fotoLabNo);
							fotoLabProducts.Add(fotoLabNo, fotoLabProduct);
						}
						fotoLabProduct.Prices.Add(new FotoLabPrice(fromQuantity, price, fixFee));
					}
				}
				foreach (FotoLabProduct fotoLabProduct in fotoLabProducts.Values) {
					// Clears the last digit to find the product. For example, 10023 becomes 10020.
					// The digit dropped is the ProductType offset that GetFotoLabNo adds, so the
					// group's tiers are applied to the matching type of that product.
					int baseFotoLabNo = fotoLabProduct.FotoLabNo / 10 * 10;
					Product product = GetProductByFotoLabNo(baseFotoLabNo);
					if (product != null) {
						// Setting FromQuantity to 0 marks the old tiers of this type.
						// DeleteProductPrices then removes every tier at 0 or below, and the other
						// types keep their tiers.
						foreach (ProductPrice oldPrice in product.ProductPrices) {
							if (oldPrice.ProductType == fotoLabProduct.ProductType) {
								oldPrice.FromQuantity = 0;
							}
						}
						product.DeleteProductPrices();
						foreach (FotoLabPrice fotoLabPrice in fotoLabProduct.Prices) {
							ProductPrice newPrice = new ProductPrice();
							newPrice.FromQuantity = fotoLabPrice.FromQuantity;
							newPrice.Price = fotoLabPrice.Price;
							newPrice.FixFee = fotoLabPrice.FixFee;
							newPrice.ProductType = fotoLabProduct.ProductType;
							product.ProductPrices.Add(newPrice);
						}
						product.Save();
					}
				}
				// Pushes the updated prices out to the hot folders as a package. The error list it
				// returns is not used here.
				ExportProductsToHotFolders();
			} finally {
				CommonHelper.ForceDeleteFile(tempFile);
			}
		}

		/// <summary>
		/// Reloads the settings so that numbers handed out by other sessions are seen, then adds 10
		/// and saves. For example, a last number of 10040 returns 10050. Steps of 10 leave the last
		/// digit free for the ProductType offset used by GetFotoLabNo.
		/// </summary>
		public static int GetNewFotoLabNo() {
			Settings settings = Settings.Current;
			settings.Reload();
			settings.LastFotoLabProductNo = settings.LastFotoLabProductNo + 10;
			settings.Save();
			return settings.LastFotoLabProductNo;
		}

		/// <summary>
		/// Applies an XML file whose root names one output profile and whose child elements each
		/// describe a product by its attributes. Products are created or updated only under the
		/// Sys_Insert and Sys_Update rules. Existing products are changed only if they are linked
		/// to that output profile. A missing file is ignored, while a missing type id, an unknown
		/// profile or a product without Code throws ApplicationException.
		/// </summary>
		public static void CreateOrUpdateProductsFromFile(string path) {
			if (!File.Exists(path)) {
				return;
			}
			XmlDocument document = new XmlDocument();
			document.XmlResolver = null;
			document.Load(path);
			XmlAttribute minVersionAttr = document.DocumentElement.Attributes["MinVersion"];
			if (minVersionAttr != null) {
				Version minVersion = new Version(minVersionAttr.Value);
				// A file that declares a MinVersion higher than the running application is
				// rejected before any product is touched.
				if (minVersion > new Version(Application.ProductVersion)) {
					throw new ApplicationException(string.Format("CreateOrUpdateProductsFromFile: MinVersion del file ({0}) non compatibile (versione installata: {1})", minVersion, Application.ProductVersion));
				}
			}
			XmlAttribute typeIdAttr = document.DocumentElement.Attributes["OutputProfileTypeId"];
			if (typeIdAttr == null) {
				throw new ApplicationException("CreateOrUpdateProductsFromFile: OutputProfileTypeId non specificato");
			}
			string outputProfileName = CommonHelper.GetXmlAttrValueOrDefault(document.DocumentElement, "OutputProfileName", null);
			OutputProfile outputProfile = OutputProfile.GetUniqueOutputProfileByOutputProfileTypeIdOrName(typeIdAttr.Value, outputProfileName);
			if (outputProfile == null) {
				throw new ApplicationException("CreateOrUpdateProductsFromFile: profilo di output non valido");
			}
			foreach (XmlNode node in document.DocumentElement.ChildNodes) {
				XmlAttribute codeAttr = node.Attributes["Code"];
				if (codeAttr == null) {
					throw new ApplicationException("CreateOrUpdateProductsFromFile: lavorazione senza codice");
				}
				bool canInsert = bool.Parse(CommonHelper.GetXmlAttrValueOrDefault(node, "Sys_Insert", true));
				bool canUpdate = bool.Parse(CommonHelper.GetXmlAttrValueOrDefault(node, "Sys_Update", true));
				bool visible = bool.Parse(CommonHelper.GetXmlAttrValueOrDefault(node, "Sys_Visible", true));
				bool hasVisible = node.Attributes["Sys_Visible"] != null;
				bool markForDelete = bool.Parse(CommonHelper.GetXmlAttrValueOrDefault(node, "Sys_Delete", false));
				// -1 means "not given" for position and page. Only other values are written to the
				// Normal visibility at the end.
				int position = int.Parse(CommonHelper.GetXmlAttrValueOrDefault(node, "Sys_Position", -1));
				int page = int.Parse(CommonHelper.GetXmlAttrValueOrDefault(node, "Sys_Page", -1));
				string productCode = codeAttr.Value;
				ProductOutputProfile productOutputProfile = null;
				Product product = GetProductByCode(productCode);
				bool isNew = product == null;
				// A new product requires Sys_Insert and an existing one requires Sys_Update. For
				// example, an existing product with Sys_Update="false" is skipped entirely,
				// including its Sys_Visible, position and page settings.
				if ((!isNew || canInsert) && (isNew || canUpdate)) {
					if (product == null) {
						product = new Product();
						productOutputProfile = new ProductOutputProfile();
						productOutputProfile.Product = product;
						productOutputProfile.OutputProfile = outputProfile;
						product.ProductOutputProfiles.Add(productOutputProfile);
						product.DefaultProductOutputProfile = productOutputProfile;
					} else {
						// The existing product is updated only through its link to this file's
						// output profile. Products not linked to it are skipped with continue.
						foreach (ProductOutputProfile item in outputProfile.ProductOutputProfiles) {
							if (item.Product == product) {
								productOutputProfile = item;
								break;
							}
						}
						if (productOutputProfile == null) {
							continue;
						}
						// Marking only flags the product; PurgeProducts deletes it later, if
						// CanDelete allows.
						if (markForDelete) {
							product.MarkedForDelete = true;
							product.Save();
						}
					}
					// Every attribute of the node, including Code and the Sys_ flags, is handed to
					// SetValue by name.
					foreach (XmlAttribute attr in node.Attributes) {
						product.SetValue(attr.Name, attr.Value);
					}
					product.Save();
					if (productOutputProfile != null) {
						foreach (XmlElement child in node.ChildNodes) {
							if (child.Name.Equals("CustomProps")) {
								foreach (XmlElement prop in child.ChildNodes) {
									string propName = prop.Attributes["Name"].Value;
									string propValue = prop.Attributes["Value"].Value;
									if (productOutputProfile.CustomProperties.Contains(propName)) {
										productOutputProfile.CustomProperties.Remove(propName);
									}
									productOutputProfile.CustomProperties.Add(propName, propValue);
									productOutputProfile.Save();
								}
							} else if (child.Name.Equals("Prices")) {
								// Prices are replaced only on new products or when the Prices
								// element has Overwrite="true". The old tiers are set to
								// FromQuantity 0 so that DeleteProductPrices removes them during
								// the Save below.
								bool overwrite = bool.Parse(CommonHelper.GetXmlAttrValueOrDefault(child, "Overwrite", false));
								if (isNew || overwrite) {
									foreach (ProductPrice oldPrice in product.ProductPrices) {
										oldPrice.FromQuantity = 0;
									}
									foreach (XmlElement priceNode in child.ChildNodes) {
										// Price and FixFee attributes are read as whole cents. A
										// tier without FromQuantity starts at 1.
										int fromQuantity = int.Parse(CommonHelper.GetXmlAttrValueOrDefault(priceNode, "FromQuantity", 1));
										int priceInCents = int.Parse(CommonHelper.GetXmlAttrValueOrDefault(priceNode, "Price", 0));
										int fixFeeInCents = int.Parse(CommonHelper.GetXmlAttrValueOrDefault(priceNode, "FixFee", 0));
										string productTypeName = CommonHelper.GetXmlAttrValueOrDefault(priceNode, "ProductType", ProductType.Normal);
										ProductType productType = (ProductType)Enum.Parse(typeof(ProductType), productTypeName, true);
										decimal price = CommonHelper.ConvertCentsToEuro(priceInCents);
										decimal fixFee = CommonHelper.ConvertCentsToEuro(fixFeeInCents);
										product.AddPrice(productType, fromQuantity, price, fixFee);
									}
								}
							} else if (child.Name.Equals("Visibilities")) {
								foreach (XmlElement visibilityNode in child.ChildNodes) {
									string productTypeName = CommonHelper.GetXmlAttrValueOrDefault(visibilityNode, "ProductType", ProductType.Normal);
									ProductType productType = (ProductType)Enum.Parse(typeof(ProductType), productTypeName, true);
									ProductVisibility vis = product.GetProductVisibility(productType);
									// Each attribute of a visibility element is set on the
									// visibility of that ProductType, created if missing.
									foreach (XmlAttribute attr in visibilityNode.Attributes) {
										vis.SetValue(attr.Name, attr.Value);
									}
								}
							}
						}
						product.Save();
					}
					// Runs after the child Visibilities, so Sys_Visible, Sys_Position and Sys_Page
					// override the same values given there for the Normal type. Sys_Visible
					// applies only when the attribute is actually present.
					ProductVisibility normalVisibility = product.GetProductVisibility(ProductType.Normal);
					if (hasVisible) {
						normalVisibility.Visible = visible;
					}
					if (position != -1) {
						normalVisibility.Position = position;
					}
					if (page != -1) {
						normalVisibility.Page = page;
					}
					product.Save();
				}
			}
		}

		/// <summary>
		/// Copies the query result into a list before deleting, so deletions do not change the
		/// collection being enumerated. Products still in use fail CanDelete and stay marked for a
		/// later run. Exceptions are swallowed so one failing product does not stop the rest.
		/// </summary>
		public static void PurgeProducts() {
			ArrayList products = new ArrayList(new XPCollection(typeof(Product), new BinaryOperator("MarkedForDelete", true)));
			foreach (Product product in products) {
				try {
					if (product.CanDelete()) {
						product.Delete();
					}
				} catch {
				}
			}
		}

		/// <summary>
		/// Distinct, non-empty Group values of all products, including burn products, sorted with
		/// the default string comparer.
		/// </summary>
		public static ArrayList GetAllProductGroups() {
			ArrayList groups = new ArrayList();
			foreach (Product product in GetAllProducts()) {
				string productGroup = product.Group;
				if (CommonHelper.IsValidString(productGroup) && !groups.Contains(productGroup)) {
					groups.Add(productGroup);
				}
			}
			groups.Sort();
			return groups;
		}

		public static bool IsPrintTypeWallet(PrintType printType) {
			return printType == PrintType.SimpleWallet || printType == PrintType.ComplexWallet;
		}

		/// <summary>
		/// Builds "&lt;height&gt;x&lt;width&gt;" in whole centimetres, adds "_" and up to three
		/// lowercase letters of name when name is not empty, then appends "_1", "_2" and so on
		/// until no product has the code. For example, name "Glossy" with 152 and 102 gives
		/// "15x10_glo", then "15x10_glo_1" if that code is taken. Each attempt runs a query.
		/// </summary>
		public static string GetNewProductCode(string name, int heightInMm, int widthInMm) {
			name = StringHelper.StringLeft(name, 3).ToLower();
			if (CommonHelper.IsValidString(name)) {
				name = "_" + name;
			}
			int heightInCm = heightInMm / 10;
			int widthInCm = widthInMm / 10;
			bool exists = false;
			int counter = 0;
			string newCode = string.Empty;
			do {
				string suffix = string.Empty;
				if (counter > 0) {
					suffix = "_" + counter.ToString();
				}
				newCode = string.Concat(Convert.ToString(heightInCm), "x", widthInCm, name, suffix);
				XPCollection products = new XPCollection(typeof(Product), new BinaryOperator("Code", newCode));
				exists = products.Count > 0;
				if (exists) {
					counter++;
				}
			} while (exists);
			return newCode;
		}

		/// <summary>
		/// Creates and saves the burn product only when the code is unused. An existing product
		/// keeps its description and FotoLab number even if these arguments differ.
		/// </summary>
		public static void CreateBurnProduct(string code, string desc, int flCode) {
			Product product = GetProductByCode(code);
			if (product == null) {
				product = new Product();
				product.Code = code;
				product.Description = desc;
				product.FotoLabNo = flCode;
				product.IsBurn = true;
				product.Save();
			}
		}

		/// <summary>
		/// A row adds its product only when the row is both active and visible, the product is not
		/// burn, and the product is not already in the list.
		/// </summary>
		private static void AddVisibleProductToList(ProductVisibility vis, ArrayList products) {
			Product product = vis.Product;
			if (vis.Active && vis.Visible && !product.IsBurn && !products.Contains(product)) {
				products.Add(product);
			}
		}

		/// <summary>
		/// Fallback default link, used by FindDefaultProductOutputProfile only when the static
		/// cache has no entry for this product.
		/// </summary>
		private ProductOutputProfile defaultProductOutputProfile;

		public ProductOutputProfile DefaultProductOutputProfile {
			get { return defaultProductOutputProfile; }
			set { defaultProductOutputProfile = value; }
		}

		#region ICapitionProvider
		/// <summary>
		/// Shows the Description once the product has been saved, and a fixed placeholder before
		/// that.
		/// </summary>
		public override string Caption {
			get { 
				if (!this.IsNewObject) {
					return Description;
				}
				return "Senza nome";
			}
		}
		#endregion

		[Aggregated, Association("Product-ProductOutputProfile", typeof(ProductOutputProfile))]
		public XPCollection ProductOutputProfiles {
			get { return GetCollection("ProductOutputProfiles"); }
		}

		[Association("Product-ProductPrice", typeof(ProductPrice)), Aggregated]
		public XPCollection ProductPrices {
			get { return GetCollection("ProductPrices"); }
		}

		[Aggregated, Association("Product-ProductVisibility", typeof(ProductVisibility))]
		public XPCollection ProductVisibilities {
			get { return GetCollection("ProductVisibilities"); }
		}

		#region DPI
		private int dpiX = 0;

		public int DpiX {
			get { return dpiX; }
			set { dpiX = value; }
		}

		private int dpiY = 0;

		public int DpiY {
			get { return dpiY; }
			set { dpiY = value; }
		}
		#endregion

		#region Oid esterno
		private string externalCode = string.Empty;

		public string ExternalCode {
			get { return externalCode; }
			set { externalCode = value; }
		}
		#endregion

		private string code = string.Empty;

		[Indexed]
		public string Code {
			get { return code; }
			set { code = value; }
		}

		private string description = string.Empty;

		public string Description {
			get { return description; }
			set { description = value; }
		}

		private string longDescription = string.Empty;

		[Size(200)]
		public string LongDescription {
			get { return longDescription; }
			set { longDescription = value; }
		}

		private string group = string.Empty;

		public string Group {
			get { return group; }
			set { group = value; }
		}

		private ProductOutputProfile GetAvailableProductOutputProfile() {
			return CachedOutputProfiles[this.Oid] as ProductOutputProfile;
		}

		/// <summary>
		/// Products without output profiles are transfer products, labelled local or remote from
		/// Local. Otherwise the name of the resolved default adapter is shown, or an empty string.
		/// </summary>
		public string DefOutputProfileName {
			get {
				if (ProductOutputProfiles.Count == 0) {
					if (local) {
						return "Trasferimento locale";
					}
					return "Trasferimento remoto";
				}
				ValnoRa.DiLand.OutputProfiles.OutputProfile outputProfile = FindDefaultOutputProfile();
				if (outputProfile != null) {
					return outputProfile.Name;
				}
				return string.Empty;
			}
		}

		[Aggregated, Association("Product-ProductAlias", typeof(ProductAlias))]
		public XPCollection Aliases {
			get { return GetCollection("Aliases"); }
		}

		private string eanCode = string.Empty;

		public string EanCode {
			get { return eanCode; }
			set { eanCode = value; }
		}

		private string invoiceCode = string.Empty;

		public string InvoiceCode {
			get { return invoiceCode; }
			set { invoiceCode = value; }
		}

		#region Flag burn
		private bool isBurn = false;

		public bool IsBurn {
			get { return isBurn; }
			set { isBurn = value; }
		}
		#endregion

		/// <summary>
		/// The code comparison ignores case, so "snapfish" also counts.
		/// </summary>
		public bool IsSnapfish {
			get {
				return (String.Compare(code, SnapfishProductCode, true) == 0);
			}
		}

		#region Local
		private bool local = true;

		public bool Local {
			get { return local; }
			set { local = value; }
		}
		#endregion

		private PrintType printType = PrintType.Default;

		public PrintType PrintType {
			get { return printType; }
			set { printType = value; }
		}

		/// <summary>
		/// User-facing label for the print type. Types not listed fall back to "Default".
		/// </summary>
		public string PrintTypeDescription {
			get {
				switch (printType) {
					case PrintType.FillImage:
						return "Ritaglia (FILL)";
					case PrintType.FitImage:
						return "Bordi bianchi (FIT)";
					case PrintType.SimpleWallet:
						return "Fototessere";
					case PrintType.ComplexWallet:
						return "Fototessere + 1";
					case PrintType.SamplePrint:
						return "Provino";
					case PrintType.PrintWithBorder:
						return "Stampa con bordo";
					case PrintType.Multi:
						return "Multifoto";
					case PrintType.Composition:
						return "Composizione";
					case PrintType.Gadget:
						return "Gadget";
					default:
						return "Default";
				}
			}
		}

		/// <summary>
		/// Crop marks are shown only when the print type resolved for drawing is FillImage.
		/// Variable products always resolve to Default, so they never show them.
		/// </summary>
		public bool DisplayCrop {
			get {
				PrintType printTypeToDraw = GetPrintTypeToDraw();
				return printTypeToDraw == PrintType.FillImage;
			}
		}

		public bool Wallet {
			get { return IsPrintTypeWallet(printType); }
		}

		public bool SamplePrint {
			get { return printType == PrintType.SamplePrint; }
		}

		public bool PrintWithBorder {
			get { return printType == PrintType.PrintWithBorder; }
		}

		public bool Multi {
			get { return printType == PrintType.Multi; }
		}

		public bool Composition {
			get { return printType == PrintType.Composition; }
		}

		/// <summary>
		/// Requires a composition product whose template group is exactly "book". The comparison is
		/// case-sensitive.
		/// </summary>
		public bool IsBookComposition {
			get { return (Composition && (CategoryName.Equals("book"))); }
		}

		public bool Gadget {
			get { return printType == PrintType.Gadget; }
		}

		/// <summary>
		/// Only composition products have a category. It comes from the template group, and is
		/// empty when the template cannot be loaded.
		/// </summary>
		public string CategoryName {
			get {
				if (Composition) {
					TemplateManager manager = GetTemplateManager();
					if (manager != null) {
						return manager.Template.Group;
					}
				}
				return string.Empty;
			}
		}

		public bool NeedComposition {
			get { return (SamplePrint || Multi); }
		}

		private bool importAsAdjust = false;

		public bool ImportAsAdjust {
			get { return importAsAdjust; }
			set { importAsAdjust = value; }
		}

		private int paperType = 0;

		public int PaperType {
			get { return paperType; }
			set { paperType = value; }
		}

		private bool promo = false;

		public bool Promo {
			get { return promo; }
			set { promo = value; }
		}

		private OutputProfileUsage outputProfileUsage = OutputProfileUsage.DefaultOutputProfile;

		public OutputProfileUsage OutputProfileUsage {
			get { return outputProfileUsage; }
			set { outputProfileUsage = value; }
		}

		#region MarkedForDelete
		private bool markedForDelete = false;

		public bool MarkedForDelete {
			get { return markedForDelete; }
			set { markedForDelete = value; }
		}

		/// <summary>
		/// A product is kept while order lines reference it or while the settings use it as the
		/// receipt product or the index-print product.
		/// </summary>
		public override bool CanDelete() {

			XPCollection col = new XPCollection(
				typeof(OrderLine),
				new BinaryOperator("Product", this)
				);
			if (col.Count > 0) {	// ci sono delle linee d'ordine che fanno riferimento al prodotto
				return false;
			}
			if (Settings.Current.ReceiptProduct == this) {
				// Non è possibile eliminare il prodotto ricevuta
				return false;
			}
			if (Settings.Current.IndexPrintProduct == this) {
				// Non è possibile eliminare il prodotto indici di stampa
				return false;
			}
			return true;
		}
		#endregion

		#region Wallet
		private int noOfWallets = 0;

		public int NoOfWallets {
			get { return noOfWallets; }
			set { noOfWallets = value; }
		}

		private int walletWidth = 0;

		public int WalletWidth {
			get { return walletWidth; }
			set { walletWidth = value; }
		}

		private int walletHeight = 0;

		public int WalletHeight {
			get { return walletHeight; }
			set { walletHeight = value; }
		}

		/// <summary>
		/// Converts the wallet size to pixels with the horizontal DPI. The height below uses the
		/// vertical DPI.
		/// </summary>
		public int WalletPixelWidth {
			get {
				return CommonHelper.CalcPixel(walletWidth, dpiX);
			}
		}

		public int WalletPixelHeigth {
			get {
				return CommonHelper.CalcPixel(walletHeight, dpiY);
			}
		}

		int walletFaceWidth = 0;

		public int WalletFaceWidth {
			get { return walletFaceWidth; }
			set { walletFaceWidth = value; }
		}

		int walletFaceHeight = 0;

		public int WalletFaceHeight {
			get { return walletFaceHeight; }
			set { walletFaceHeight = value; }
		}

		private int walletDistance = 0;

		public int WalletDistance {
			get { return walletDistance; }
			set { walletDistance = value; }
		}

		/// <summary>
		/// x chooses the horizontal DPI, otherwise the vertical one. The same walletDistance is
		/// converted with either.
		/// </summary>
		public int GetWalletPixelDistance(bool x) {
			int dpi = x ? dpiX : dpiY;
			return CommonHelper.CalcPixel(walletDistance, dpi);
		}

		private bool walletDrawLines = false;

		public bool WalletDrawLines {
			get { return walletDrawLines; }
			set { walletDrawLines = value; }
		}
		#endregion

		#region SamplePrint
		private string samplePrintHeaderText = string.Empty;

		public string SamplePrintHeaderText {
			get { return samplePrintHeaderText; }
			set { samplePrintHeaderText = value; }
		}

		private int samplePrintWidth = 0;

		public int SamplePrintWidth {
			get { return samplePrintWidth; }
			set { samplePrintWidth = value; }
		}

		private int samplePrintHeight = 0;

		public int SamplePrintHeight {
			get { return samplePrintHeight; }
			set { samplePrintHeight = value; }
		}

		public int SamplePrintPixelHeigth {
			get {
				return CommonHelper.CalcPixel(samplePrintHeight, dpiY);
			}
		}

		public int SamplePrintPixelWidth {
			get {
				return CommonHelper.CalcPixel(samplePrintWidth, dpiX);
			}
		}

		private int samplePrintPageTopMargin = 0;

		public int SamplePrintPageTopMargin {
			get { return samplePrintPageTopMargin; }
			set { samplePrintPageTopMargin = value; }
		}

		public int SamplePrintPixelPageTopMargin {
			get {
				return CommonHelper.CalcPixel(samplePrintPageTopMargin, dpiY);
			}
		}

		private int samplePrintPageBottomMargin = 0;

		public int SamplePrintPageBottomMargin {
			get { return samplePrintPageBottomMargin; }
			set { samplePrintPageBottomMargin = value; }
		}

		public int SamplePrintPixelPageBottomMargin {
			get {
				return CommonHelper.CalcPixel(samplePrintPageBottomMargin, dpiY);
			}
		}

		private int samplePrintPageLeftMargin = 0;

		public int SamplePrintPageLeftMargin {
			get { return samplePrintPageLeftMargin; }
			set { samplePrintPageLeftMargin = value; }
		}

		public int SamplePrintPixelPageLeftMargin {
			get {
				return CommonHelper.CalcPixel(samplePrintPageLeftMargin, dpiX);
			}
		}

		private int samplePrintPageRightMargin = 0;

		public int SamplePrintPageRightMargin {
			get { return samplePrintPageRightMargin; }
			set { samplePrintPageRightMargin = value; }
		}

		public int SamplePrintPixelPageRightMargin {
			get {
				return CommonHelper.CalcPixel(samplePrintPageRightMargin, dpiX);
			}
		}

		private int samplePrintVeDistance = 0;

		public int SamplePrintVeDistance {
			get { return samplePrintVeDistance; }
			set { samplePrintVeDistance = value; }
		}

		public int SamplePrintPixelVeDistance {
			get {
				return CommonHelper.CalcPixel(samplePrintVeDistance, dpiY);
			}
		}

		private int samplePrintHoDistance = 0;

		public int SamplePrintHoDistance {
			get { return samplePrintHoDistance; }
			set { samplePrintHoDistance = value; }
		}

		public int SamplePrintPixelHoDistance {
			get {
				return CommonHelper.CalcPixel(samplePrintHoDistance, dpiX);
			}
		}

		bool samplePrintOverlayImage = true;

		public bool SamplePrintOverlayImage {
			get { return samplePrintOverlayImage; }
			set { samplePrintOverlayImage = value; }
		}
	
		int samplePrintCaptionFontSize = 16;

		public int SamplePrintCaptionFontSize {
			get { return samplePrintCaptionFontSize; }
			set { samplePrintCaptionFontSize = value; }
		}
		#endregion

		#region PrintWithBorder
		private int borderMargin = 0;

		public int BorderMargin {
			get { return borderMargin; }
			set { borderMargin = value; }
		}

		public int BorderPixelMargin {
			get {
				return CommonHelper.CalcPixel(borderMargin, dpiX);
			}
		}

		private bool borderFillImage = true;

		public bool BorderFillImage {
			get { return borderFillImage; }
			set { borderFillImage = value; }
		}
		#endregion

		#region Multi
		private int multiNoOfRows = 0;

		public int MultiNoOfRows {
			get { return multiNoOfRows; }
			set { multiNoOfRows = value; }
		}

		private int multiNoOfColumns = 0;

		public int MultiNoOfColumns {
			get { return multiNoOfColumns; }
			set { multiNoOfColumns = value; }
		}

		private bool multiDrawLines = true;

		public bool MultiDrawLines {
			get { return multiDrawLines; }
			set { multiDrawLines = value; }
		}

		private bool multiFillImages = true;

		public bool MultiFillImages {
			get { return multiFillImages; }
			set { multiFillImages = value; }
		}
		#endregion

		#region Composition
		private string compositionTemplate = string.Empty;

		public string CompositionTemplate {
			get { return compositionTemplate; }
			set { compositionTemplate = value; }
		}

		private int compositionMinNoOfPages = 0;

		public int CompositionMinNoOfPages {
			get { return compositionMinNoOfPages; }
			set { compositionMinNoOfPages = value; }
		}

		private int compositionMaxNoOfAddablePages = 0;

		public int CompositionMaxNoOfAddablePages {
			get { return compositionMaxNoOfAddablePages; }
			set { compositionMaxNoOfAddablePages = value; }
		}

		private bool compositionAcceptOnlyEvenPages = false;

		public bool CompositionAcceptOnlyEvenPages {
			get { return compositionAcceptOnlyEvenPages; }
			set { compositionAcceptOnlyEvenPages = value; }
		}

		private int compositionPageMultiplicity = 1;

		public int CompositionPageMultiplicity {
			get { return compositionPageMultiplicity; }
			set { compositionPageMultiplicity = value; }
		}

		bool compositionCalcPriceByPage = false;

		public bool CompositionCalcPriceByPage {
			get { return compositionCalcPriceByPage; }
			set { compositionCalcPriceByPage = value; }
		}

		private bool compositionPageNumber = false;

		public bool CompositionPageNumber {
			get { return compositionPageNumber; }
			set { compositionPageNumber = value; }
		}

		private bool compositionPrintTitleOnSpine = false;

		public bool CompositionPrintTitleOnSpine {
			get { return compositionPrintTitleOnSpine; }
			set { compositionPrintTitleOnSpine = value; }
		}

		private int compositionMinQuantity = 1;

		public int CompositionMinQuantity {
			get { return compositionMinQuantity; }
			set { compositionMinQuantity = value; }
		}

		private CompositionPrintType compositionPrintType = CompositionPrintType.Fit;

		public CompositionPrintType CompositionPrintType {
			get { return compositionPrintType; }
			set { compositionPrintType = value; }
		}

		private decimal compositionFixFee = 0;

		public decimal CompositionFixFee {
			get { return compositionFixFee; }
			set { compositionFixFee = value; }
		}

		#region Non Persistenti
		/// <summary>
		/// Not stored. For example, a minimum of 20 with 10 addable pages gives 30.
		/// </summary>
		public int CompositionMaxNoOfPages {
			get { return (compositionMinNoOfPages + compositionMaxNoOfAddablePages); }
		}
		#endregion

		private int compositionPageTopMargin = 0;

		public int CompositionPageTopMargin {
			get { return compositionPageTopMargin; }
			set { compositionPageTopMargin = value; }
		}

		private int compositionPageBottomMargin = 0;

		public int CompositionPageBottomMargin {
			get { return compositionPageBottomMargin; }
			set { compositionPageBottomMargin = value; }
		}

		private int compositionPageLeftMargin = 0;

		public int CompositionPageLeftMargin {
			get { return compositionPageLeftMargin; }
			set { compositionPageLeftMargin = value; }
		}

		private int compositionPageRightMargin = 0;

		public int CompositionPageRightMargin {
			get { return compositionPageRightMargin; }
			set { compositionPageRightMargin = value; }
		}

		private int compositionPageGutter = 0;

		public int CompositionPageGutter {
			get { return compositionPageGutter; }
			set { compositionPageGutter = value; }
		}

		private GutterPosition compositionOddPageGutterPosition = GutterPosition.Left;

		public GutterPosition CompositionOddPageGutterPosition {
			get { return compositionOddPageGutterPosition; }
			set { compositionOddPageGutterPosition = value; }
		}

		private GutterPosition compositionEvenPageGutterPosition = GutterPosition.Right;

		public GutterPosition CompositionEvenPageGutterPosition {
			get { return compositionEvenPageGutterPosition; }
			set { compositionEvenPageGutterPosition = value; }
		}

		private decimal compositionSpineFixSize = 0;

		public decimal CompositionSpineFixSize {
			get { return compositionSpineFixSize; }
			set { compositionSpineFixSize = value; }
		}

		private decimal compositionSpineSizePerPage = 0;

		public decimal CompositionSpineSizePerPage {
			get { return compositionSpineSizePerPage; }
			set { compositionSpineSizePerPage = value; }
		}

		#endregion

		#region Dimensioni
		private int weight = 0;

		public int Weight {
			get { return weight; }
			set { weight = value; }
		}

		private int height = 0;

		public int Height {
			get { return height; }
			set { height = value; }
		}

		private int width = 0;

		public int Width {
			get { return width; }
			set { width = value; }
		}

		private int pixelWidth = 0;

		public int PixelWidth {
			get { return pixelWidth; }
			set { pixelWidth = value; }
		}

		private int pixelHeight = 0;

		public int PixelHeight {
			get { return pixelHeight; }
			set { pixelHeight = value; }
		}

		/// <summary>
		/// Pixel size as stored, not derived from the sizes and DPI.
		/// </summary>
		public Size PixelSize {
			get { return new Size(PixelWidth, PixelHeight); }
		}

		/// <summary>
		/// The first matching rule wins: wallet size, then sample print size, then one Multi cell,
		/// then the full width. For example, a Multi product 200 wide with 2 columns gives 100. The
		/// column check avoids dividing by zero before validation has run.
		/// </summary>
		public int CropWidth {
			get {
				if (Wallet) {
					return WalletWidth;
				}
				if (SamplePrint) {
					return SamplePrintWidth;
				}
				if (Multi && MultiNoOfColumns > 0) {
					return (Width / MultiNoOfColumns);
				}
				return Width;
			}
		}

		/// <summary>
		/// Same precedence as CropWidth, using rows instead of columns for Multi.
		/// </summary>
		public int CropHeight {
			get {
				if (Wallet) {
					return WalletHeight;
				}
				if (SamplePrint) {
					return SamplePrintHeight;
				}
				if (Multi && MultiNoOfRows > 0) {
					return (Height / MultiNoOfRows);
				}
				return Height;
			}
		}
		#endregion

		#region Compression
		/// <summary>
		/// Compression uses the crop size of one image, so a Multi product compresses to one cell.
		/// </summary>
		public int CompressionWidth {
			get {
				return CropWidth;
			}
		}

		public int CompressionHeight {
			get {
				return CropHeight;
			}
		}
		#endregion

		#region Novità
		private int fotoLabNo = 0;

		[Indexed]
		public int FotoLabNo {
			get { return fotoLabNo; }
			set { fotoLabNo = value; }
		}
		#endregion

		#region Orders
		[Association("Product-Order", typeof(Order))]
		public XPCollection Orders {
			get { return GetCollection("Orders"); }
		}
		#endregion

		/// <summary>
		/// New products take the default DPI from the settings and consume the next FotoLab number.
		/// A number is therefore used up even if the product is never saved.
		/// </summary>
		public override void AfterConstruction() {
			base.AfterConstruction();

			int dpi = Settings.Current.DefaultDpi;
			DpiX = dpi;
			DpiY = dpi;
			Local = true;
			FotoLabNo = GetNewFotoLabNo();
		}

		#region PromoCodes
		[Aggregated, Association("Product-PromoCode", typeof(PromoCode))]
		public XPCollection PromoCodes {
			get { return GetCollection("PromoCodes"); }
		}
		#endregion

		#region OutputProfiles
		public ValnoRa.DiLand.OutputProfiles.OutputProfile FindDefaultOutputProfile() {
			ProductOutputProfile productOutputProfile = FindDefaultProductOutputProfile();
			if (productOutputProfile != null && productOutputProfile.OutputProfile != null) {
				return productOutputProfile.OutputProfile.GetOutputProfileAdapter();
			}
			return null;
		}

		/// <summary>
		/// Resolution order: the static cache entry, then DefaultProductOutputProfile, then the
		/// first linked profile, then null. A cached entry therefore hides a later change to
		/// DefaultProductOutputProfile until the cache is refreshed.
		/// </summary>
		public ProductOutputProfile FindDefaultProductOutputProfile() {
			ProductOutputProfile available = GetAvailableProductOutputProfile();
			if (available != null) {
				return available;
			}
			if (DefaultProductOutputProfile != null) {
				return DefaultProductOutputProfile;
			}
			if (ProductOutputProfiles.Count > 0) {
				return ProductOutputProfiles[0] as ProductOutputProfile;
			}
			return null;
		}

		/// <summary>
		/// Products without output profiles count as available. Otherwise the adapter of the
		/// resolved default decides, using that link's custom properties.
		/// </summary>
		public bool IsAvailable() {
			if (ProductOutputProfiles.Count == 0) {
				return true;
			}
			ProductOutputProfile productOutputProfile = FindDefaultProductOutputProfile();
			if (productOutputProfile != null) {
				ValnoRa.DiLand.OutputProfiles.OutputProfile adapter = productOutputProfile.OutputProfile.GetOutputProfileAdapter();
				return adapter.IsProductAvailable(productOutputProfile.CustomProperties);
			}
			return false;
		}

		/// <summary>
		/// True only for a composition product whose template names an output profile type, and
		/// only when that value equals the Oid of the default profile's type, compared as strings
		/// that ignore case.
		/// </summary>
		public bool IsCompositionAssignedToOutputProfile() {
			if (Composition) {
				TemplateManager manager = GetTemplateManager();
				if (manager != null && manager.Template != null) {
					string templateOutputProfile = manager.Template.OutputProfile;
					if (CommonHelper.IsValidString(templateOutputProfile)) {
						ProductOutputProfile productOutputProfile = FindDefaultProductOutputProfile();
						if (productOutputProfile != null) {
							string typeOid = Convert.ToString(productOutputProfile.OutputProfile.OutputProfileType.Oid);
							return string.Compare(typeOid, templateOutputProfile, true) == 0;
						}
					}
				}
			}
			return false;
		}

		/// <summary>
		/// int.MaxValue means no limit when no profile resolves. Otherwise the adapter counts the
		/// remaining prints from the link's custom properties.
		/// </summary>
		public int GetRemainingPrints() {
			ProductOutputProfile productOutputProfile = FindDefaultProductOutputProfile();
			if (productOutputProfile != null) {
				ValnoRa.DiLand.OutputProfiles.OutputProfile adapter = productOutputProfile.OutputProfile.GetOutputProfileAdapter();
				return adapter.GetProductRemainingPrints(productOutputProfile.CustomProperties);
			}
			return int.MaxValue;
		}

		public bool RequestEvenImages() {
			ProductOutputProfile productOutputProfile = FindDefaultProductOutputProfile();
			if (productOutputProfile != null) {
				ValnoRa.DiLand.OutputProfiles.OutputProfile adapter = productOutputProfile.OutputProfile.GetOutputProfileAdapter();
				return adapter.RequestEvenImages(productOutputProfile.CustomProperties);
			}
			return false;
		}
		#endregion

		#region Prices
		/// <summary>
		/// Sorts the shared collection by FromQuantity, highest first, and takes the first tier of
		/// the type that starts at or below quantity. For example, with tiers 1 at 0.30, 50 at 0.25
		/// and 100 at 0.20, a quantity of 75 gives 0.25. A quantity below the lowest tier, or no
		/// tier at all, gives 0. The sort is cleared afterwards so other readers see the collection
		/// without it.
		/// </summary>
		public decimal GetPriceByQuantity(int quantity, ProductType productType) {
			ProductPrices.Sorting.Clear();
			ProductPrices.Sorting.Add(new SortProperty("FromQuantity", SortingDirection.Descending));
			try {
				foreach (ProductPrice price in ProductPrices) {
					if (price.ProductType == productType && price.FromQuantity <= quantity) {
						return price.Price;
					}
				}
				return 0;
			} finally {
				ProductPrices.Sorting.Clear();
			}
		}

		/// <summary>
		/// Same tier rule as GetPriceByQuantity, returning the fixed fee of the chosen tier.
		/// </summary>
		public decimal GetFixFeeByQuantity(int quantity, ProductType productType) {
			ProductPrices.Sorting.Clear();
			ProductPrices.Sorting.Add(new SortProperty("FromQuantity", SortingDirection.Descending));
			try {
				foreach (ProductPrice price in ProductPrices) {
					if (price.ProductType == productType && price.FromQuantity <= quantity) {
						return price.FixFee;
					}
				}
				return 0;
			} finally {
				ProductPrices.Sorting.Clear();
			}
		}

		public decimal GetPriceByQuantity(int quantity) {
			return GetPriceByQuantity(quantity, ProductType.Normal);
		}

		public decimal GetFixFeeByQuantity(int quantity) {
			return GetFixFeeByQuantity(quantity, ProductType.Normal);
		}

		/// <summary>
		/// Always adds a new tier, even when one with the same type and FromQuantity exists.
		/// Duplicates are reported by CheckDoublePrice during validation.
		/// </summary>
		public void AddPrice(ProductType productType, int fromQuantity, decimal price, decimal fixFee) {
			ProductPrice productPrice = new ProductPrice();
			productPrice.FromQuantity = fromQuantity;
			productPrice.Price = price;
			productPrice.FixFee = fixFee;
			productPrice.ProductType = productType;
			ProductPrices.Add(productPrice);
		}

		public void ApplyPricePerQuantity(int fromQuantity, decimal price, decimal fixFee) {
			ApplyPricePerQuantity(fromQuantity, price, fixFee, ProductType.Normal);
		}

		/// <summary>
		/// Updates the tier with the same type and FromQuantity, or adds one if none exists, and
		/// saves the product at once. A FromQuantity of 0 or less makes the tier disappear on that
		/// save.
		/// </summary>
		public void ApplyPricePerQuantity(int fromQuantity, decimal price, decimal fixFee, ProductType productType) {
			ProductPrice productPrice = null;
			foreach (ProductPrice item in ProductPrices) {
				if (item.ProductType == productType && item.FromQuantity == fromQuantity) {
					productPrice = item;
					break;
				}
			}
			if (productPrice == null) {
				productPrice = new ProductPrice();
				productPrice.ProductType = productType;
				ProductPrices.Add(productPrice);
			}
			productPrice.FromQuantity = fromQuantity;
			productPrice.Price = price;
			productPrice.FixFee = fixFee;
			base.Save();
		}
		#endregion

		/// <summary>
		/// Clears the default link before the base class deletes the dependent data.
		/// </summary>
		protected override void DeletePartialData() {
			DefaultProductOutputProfile = null;
			base.DeletePartialData();
		}

		#region Visibility
		/// <summary>
		/// Per-instance cache keyed by ProductType. A visibility created but not yet saved is
		/// returned again on the next call instead of a second one being created.
		/// </summary>
		private Hashtable productVisibilityCache = new Hashtable();

		public ProductVisibility GetProductVisibility(ProductType productType) {
			ProductVisibility vis = productVisibilityCache[productType] as ProductVisibility;
			if (vis != null) {
				return vis;
			}
			foreach (ProductVisibility item in ProductVisibilities) {
				if (item.ProductType == productType) {
					productVisibilityCache.Add(productType, item);
					return item;
				}
			}
			// A missing type gets a new active row whose initial visibility depends on the type.
			// The row is saved with the product, or by OnSaving.
			vis = new ProductVisibility();
			vis.ProductType = productType;
			vis.Active = true;
			vis.Visible = DomainHelper.IsDefaultVisible(productType);
			productVisibilityCache.Add(productType, vis);
			ProductVisibilities.Add(vis);
			return vis;
		}

		public bool IsActive(ProductType productType) {
			ProductVisibility vis = GetProductVisibility(productType);
			return vis.Active;
		}

		public string GetDescription(ProductType productType) {
			ProductVisibility vis = GetProductVisibility(productType);
			return vis.Description;
		}

		/// <summary>
		/// Visible means both active and marked visible. Either flag set to false hides the
		/// product.
		/// </summary>
		public bool IsVisible(ProductType productType) {
			ProductVisibility vis = GetProductVisibility(productType);
			return vis.Active && vis.Visible;
		}

		public bool IsStarred(ProductType productType) {
			ProductVisibility vis = GetProductVisibility(productType);
			return vis.Starred;
		}

		public int GetPage(ProductType productType) {
			ProductVisibility vis = GetProductVisibility(productType);
			return vis.Page;
		}

		public int GetPosition(ProductType productType) {
			ProductVisibility vis = GetProductVisibility(productType);
			return vis.Position;
		}
		#endregion

		#region Methods
		/// <summary>
		/// Size.Empty when no output profile resolves. Otherwise the adapter's maximum size for
		/// variable products.
		/// </summary>
		public Size VariableMaxSize {
			get {
				ValnoRa.DiLand.OutputProfiles.OutputProfile opAdapter = FindDefaultOutputProfile();
				if (opAdapter != null) {
					return opAdapter.GetVariableMaxSize();
				}
				return Size.Empty;
			}
		}

		/// <summary>
		/// A product with either stored size at 0 has one free side, fitted to the image's aspect
		/// in IsLowQuality and GetSizeForIndexPrint.
		/// </summary>
		public bool Variable {
			get {
				return this.height == 0 || this.width == 0;
			}
		}

		/// <summary>
		/// These products need both sizes. FillWithErrors rejects them when either size is 0 or
		/// less.
		/// </summary>
		public bool MustBeFixed {
			get {
				bool mustBeFixed = false;
				mustBeFixed |= (this == Settings.Current.IndexPrintProduct);
				mustBeFixed |= (this == Settings.Current.ReceiptProduct);
				mustBeFixed |= Wallet;
				mustBeFixed |= SamplePrint;
				mustBeFixed |= PrintWithBorder;
				mustBeFixed |= Multi;
				mustBeFixed |= Composition;
				return mustBeFixed;
			}
		}

		/// <summary>
		/// Compares the image pixels with the product's crop size in pixels, scaled by
		/// qualityFactor/10. For a variable product, the missing side is derived from the image's
		/// aspect ratio. When image and product differ in orientation, the image sides are swapped
		/// before comparing. For example, a 3000x2000 image against a 1800x1200 product is fine at
		/// factor 10, but at factor 20 it needs 3600x2400 and counts as low quality.
		/// </summary>
		public bool IsLowQuality(int width, int height, int qualityFactor) {
			if (IsSnapfish) {	// Snapfish non gestisce la compressione
				return false;
			}
			int byImageHeight = height;
			int byImageWidth = width;
			int byProductHeight = CommonHelper.CalcPixel(CropHeight, dpiY);
			int byProductWidth = CommonHelper.CalcPixel(CropWidth, dpiX);
			if (this.Variable) {
				int minSize = byImageHeight;
				int maxSize = byImageWidth;
				if (byImageHeight > byImageWidth) {
					minSize = byImageWidth;
					maxSize = byImageHeight;
				}
				// For example, a free height with a product width of 1200 and an image of
				// 3000x2000 gives a height of 3000 × 1200 / 2000 = 1800. Otherwise the free width
				// is derived from the known height the same way.
				if (byProductHeight == 0) {
					byProductHeight = (maxSize * byProductWidth) / minSize;
				} else {
					byProductWidth = (byProductHeight * maxSize) / minSize;
				}
			}
			// For example, a portrait image 2000 wide and 3000 high against a landscape product is
			// compared as 3000 wide and 2000 high.
			if (byImageHeight > byImageWidth && byProductHeight < byProductWidth
				|| byImageHeight < byImageWidth && byProductHeight > byProductWidth
				) {
				int tmpSide = byImageHeight;
				byImageHeight = byImageWidth;
				byImageWidth = tmpSide;
			}
			double factor = ((double)qualityFactor) / ((double)10);
			double minWidth = byProductWidth * factor;
			double minHeigth = byProductHeight * factor;
			return (byImageHeight < minHeigth || byImageWidth < minWidth);
		}
		#endregion

		#region Fotolab
		/// <summary>
		/// A number below 10000 is replaced from the settings counter and saved before use. The
		/// result adds the numeric ProductType value to the base, and ImportProductsFromFotoLab
		/// reverses this by clearing the last digit.
		/// </summary>
		public string GetFotoLabNo(ProductType productType) {
			if (fotoLabNo < 10000) {
				FotoLabNo = GetNewFotoLabNo();
				base.Save();
			}
			return Convert.ToString(fotoLabNo + Convert.ToInt32(productType));
		}

		/// <summary>
		/// Burn products get a fixed label from their code, and an empty one for any other code.
		/// Other products use Description plus a suffix for the type. The result is cut to 50
		/// characters.
		/// </summary>
		public string GetFotoLabDesc(ProductType productType) {
			string result = string.Empty;

			if (IsBurn) {
				switch (code) {
					case BurnProductCode:
						result = "Masterizzazione";
						break;
					case BurnWithSelectionProductCode:
						result = "Masterizzazione con scelta";
						break;
					case VideoProductCode:
						result = "Video";
						break;
				}
			} else {
				result = Convert.ToString(description);
				// Setting the prefix according to the productType
				switch (productType) {
					case ProductType.Normal:
						break;
					case ProductType.Event:
						result += " - Evento";
						break;
					case ProductType.Frame:
						result += " - Cornice";
						break;
					case ProductType.Internet:
						result += " - Internet";
						break;
					case ProductType.InternetEvents:
						result += " - Evento-Internet";
						break;
				}
			}
			return StringHelper.StringLeft(result, 50);
		}

		/// <summary>
		/// Tiers of this product and the visibility's type, lowest starting quantity first, as
		/// WriteProduct needs.
		/// </summary>
		public XPCollection GetPricesByVisibility(ProductVisibility vis) {
			CriteriaOperator criteria = new GroupOperator(new BinaryOperator("Product", this),
				new BinaryOperator("ProductType", vis.ProductType));
			return new XPCollection(typeof(ProductPrice), criteria,
				new SortProperty("FromQuantity", SortingDirection.Ascending));
		}

		/// <summary>
		/// Writes one tab-separated line in the layout that ImportProductsFromFotoLab reads back.
		/// Amounts are written in tenths of a cent, so 35 cents becomes 350. The amounts go through
		/// the usual tier lookup for fromQuantity.
		/// </summary>
		private void WriteProductPrice(StreamWriter writer, ProductVisibility vis, int fromQuantity) {
			writer.WriteLine("{0}\t{1}\t{2}\t{3}\t{4}",
				GetFotoLabNo(vis.ProductType),												// 0
				GetFotoLabDesc(vis.ProductType),												// 1
				CommonHelper.ConvertEuroToCents(GetPriceByQuantity(fromQuantity, vis.ProductType)) * 10,	// 2
				CommonHelper.ConvertEuroToCents(GetFixFeeByQuantity(fromQuantity, vis.ProductType)) * 10,	// 3
				fromQuantity													// 4
				);
		}

		/// <summary>
		/// Writes every active visibility. Burn products are limited to their Normal type. A type
		/// without tiers gets one line at quantity 1, which carries price 0 from the lookup.
		/// </summary>
		private void WriteProduct(StreamWriter writer) {
			foreach (ProductVisibility vis in ProductVisibilities) {
				if (vis.Active) {
					if (!IsBurn || vis.ProductType == ProductType.Normal) {
						XPCollection priceList = GetPricesByVisibility(vis);
						if (priceList.Count == 0) {
							WriteProductPrice(writer, vis, 1);
						} else {
							for (int i = 0; i < priceList.Count; i++) {
								ProductPrice prodPrice = priceList[i] as ProductPrice;
								// When the lowest tier starts above 1, a line at quantity 1 is
								// written first. For example, tiers at 10 and 50 produce lines for
								// 1, 10 and 50, and the first has price 0.
								if (i == 0 && prodPrice.FromQuantity > 1) {
									WriteProductPrice(writer, vis, 1);
								}
								int fromQuantity = prodPrice.FromQuantity;
								WriteProductPrice(writer, vis, fromQuantity);
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Saves the visibility immediately, without saving the product.
		/// </summary>
		public void ActivateVisibility(ProductType productType, bool visible) {
			ProductVisibility vis = GetProductVisibility(productType);
			vis.Active = true;
			vis.Visible = visible;
			vis.Save();
		}
		#endregion

		public bool HasValidEanCode() {
			return CommonHelper.IsValidString(eanCode);
		}

		/// <summary>
		/// The external code, when set, replaces Code in exports.
		/// </summary>
		public string GetCodeToExport() {
			if (CommonHelper.IsValidString(externalCode)) {
				return externalCode;
			}
			return code;
		}

		/// <summary>
		/// Variable products always draw as Default. For a Default print type, the adapter's
		/// DefaultDisplayFill chooses FillImage or FitImage, with FillImage used when no profile
		/// resolves. Wallets and gadgets fill, sample prints fit, Multi and bordered prints follow
		/// their fill flag, and anything else, such as Composition, returns Default.
		/// </summary>
		public PrintType GetPrintTypeToDraw() {
			if (Variable) {
				return PrintType.Default;
			}
			if (printType == PrintType.Default) {
				ValnoRa.DiLand.OutputProfiles.OutputProfile op = FindDefaultOutputProfile();
				if (op != null) {
					if (op.DefaultDisplayFill()) {
						return PrintType.FillImage;
					} else {
						return PrintType.FitImage;
					}
				}
				return PrintType.FillImage;
			}
			switch (printType) {
				case PrintType.FitImage:
				case PrintType.FillImage:
					return printType;
				case PrintType.SimpleWallet:
				case PrintType.ComplexWallet:
					return PrintType.FillImage;
				case PrintType.SamplePrint:
					return PrintType.FitImage;
				case PrintType.Multi:
					if (!multiFillImages) {
						return PrintType.FitImage;
					}
					return PrintType.FillImage;
				case PrintType.PrintWithBorder:
					if (!borderFillImage) {
						return PrintType.FitImage;
					}
					return PrintType.FillImage;
				case PrintType.Gadget:
					return PrintType.FillImage;
				default:
					return PrintType.Default;
			}
		}

		/// <summary>
		/// A composition that is not a book groups under its template category when that is not
		/// empty. All other products use Group.
		/// </summary>
		public string GetProductGroup() {
			if (Composition && !IsBookComposition) {
				if (CommonHelper.IsValidString(CategoryName)) {
					return CategoryName;
				}
			}
			return Group;
		}
        
		/// <summary>
		/// True as soon as one promo code reports itself valid.
		/// </summary>
		public bool HasValidPromoCodes() {
			foreach (PromoCode promo in PromoCodes) {
				if (promo.IsValid()) {
					return true;
				}
			}
			return false;
		}

        #region NoOfPages
		/// <summary>
		/// Checks a composition product against its template. Pixel sizes must not exceed the
		/// template maximum, and the minimum page count must lie in the template's page range. Both
		/// the minimum and the maximum page counts must satisfy the template's parity and
		/// multiplicity rule. Addable pages need a template whose range is not a single value. For
		/// example, a range of 20 to 40 with a minimum of 10 reports that the count must lie
		/// between 20 and 40.
		/// </summary>
		private void FillWithCompositionErrors(ArrayList errors) {
			TemplateManager manager = GetTemplateManager();
			if (manager != null) {
				Range range = manager.GetPageRange();
				if (PixelHeight > manager.Template.MaxHeight) {
					errors.Add(string.Format("L'altezza in pixel non può superare il valore '{0}'.", manager.Template.MaxHeight));
				}
				if (PixelWidth > manager.Template.MaxWidth) {
					errors.Add(string.Format("La larghezza in pixel non può superare il valore '{0}'.", manager.Template.MaxWidth));
				}
				if (CompositionMinNoOfPages < range.Min || CompositionMinNoOfPages > range.Max) {
					if (range.Min == range.Max) {
						errors.Add(string.Format("Il numero di pagine deve essere uguale a {0}.", range.Min));
					} else {
						errors.Add(string.Format("Il numero di pagine deve essere compreso tra {0} e {1}.", range.Min, range.Max));
					}
				}
				if (!manager.IsValidNoOfPages(CompositionMinNoOfPages, CompositionAcceptOnlyEvenPages, CompositionPageMultiplicity)) {
					errors.Add("Il numero di pagine deve essere pari.");
				}
				if (CompositionMaxNoOfAddablePages > 0 && range.Min == range.Max) {
					errors.Add("Non è possibile gestire le pagine aggiuntive in questo modello (impostare il valore a 0).");
				}
				if (!manager.IsValidNoOfPages(CompositionMinNoOfPages + CompositionMaxNoOfAddablePages, CompositionAcceptOnlyEvenPages, CompositionPageMultiplicity)) {
					errors.Add("Il numero massimo di pagine aggiuntive deve essere pari.");
				}
				if (CompositionAcceptOnlyEvenPages && !manager.IsLengthVariable()) {
					errors.Add("Non è possibile gestire il numero di pagine pari perché questo modello non ha una lunghezza variabile.");
				}
			} else {
				errors.Add("Il modello specificato non è valido.");
			}
		}
        #endregion

		/// <summary>
		/// Collects validation messages instead of throwing. Every applicable rule adds its own
		/// message, so one call can return several.
		/// </summary>
		protected override void FillWithErrors(ArrayList errors) {
			if (!CommonHelper.IsValidString(Code)) {
				errors.Add("Il codice è obbligatorio.");
			}
			else if (DomainHelper.CodeExists(this, code)) {
				errors.Add(string.Format("Il codice '{0}' è già stato utilizzato.", code));
			}
			if (StringHelper.ContainsInvalidFileCharacters(Code)) {
				errors.Add("Il codice contiene caratteri non validi.");
			}
			if (!CommonHelper.IsValidString(Description)) {
				errors.Add("La descrizione è obbligatoria.");
			}
			if (StringHelper.ContainsInvalidFileCharacters(Description)) {
				errors.Add("La descrizione contiene caratteri non validi.");
			}

			DomainHelper.CheckUnique(this, "FotoLabNo", fotoLabNo);

			#region Dimensions
			if (DpiX <= 0 || DpiY <= 0) {
				errors.Add("I DPI di stampa sono obbligatori.");
			}
			// Fixed types need both sizes in millimetres, while other types need at least one. For
			// example, a Multi product with height 100 and width 0 is rejected, but a Default one
			// with the same sizes is accepted as variable.
			if ((MustBeFixed && (Height <= 0 || Width <= 0))
				|| (Height <= 0 && Width <= 0)
				) {
				errors.Add("Le misure in mm sono obbligatorie.");
			}
			if (PixelHeight <= 0 && PixelWidth <= 0) {
				errors.Add("Le misure in pixel sono obbligatorie.");
			}
			#endregion

			#region Wallets
			if (Wallet) {
				if (WalletHeight <= 0 || WalletWidth <= 0) {
					errors.Add("Le misure della fototessera sono obbligatorie.");
				} else {
					if ((WalletFaceHeight > 0 && WalletFaceWidth == 0) || (WalletFaceHeight == 0 && WalletFaceWidth > 0)) {
						errors.Add("Specificare entrambe le misure del viso.");
					}
					if (WalletFaceHeight > WalletHeight) {
						errors.Add("L'altezza del viso non può superare l'altezza della fototessera.");
					}
					if (WalletFaceWidth > WalletWidth) {
						errors.Add("La larghezza del viso non può superare la larghezza della fototessera.");
					}
				}
			}
			#endregion

			#region SamplePrint
			if (SamplePrint) {
				if (SamplePrintHeight <= 0 || SamplePrintWidth <= 0) {
					errors.Add("Le misure del provino sono obbligatorie.");
				}
			}
			#endregion

			#region PrintWithBorder
			if (PrintWithBorder && BorderMargin <= 0) {
				errors.Add("Il margine del bordo è obbligatorio.");
			}
			#endregion

			#region Multi
			if (Multi) {
				if (MultiNoOfRows <= 0 || MultiNoOfColumns <= 0) {
					errors.Add("Le righe e le colonne sono obbligatorie.");
				}
			}
			#endregion

			#region Composition
			if (Composition) {
				FillWithCompositionErrors(errors);
			}
			#endregion

			// Each of the five product types is checked separately for two tiers sharing one
			// starting quantity.
			if (CheckDoublePrice(ProductType.Normal)) {
				errors.Add("Errore nello scaglione dei prezzi delle stampe normali.");
			}
			if (CheckDoublePrice(ProductType.Event)) {
				errors.Add("Errore nello scaglione dei prezzi per la tipologia 'Eventi'.");
			}
			if (CheckDoublePrice(ProductType.Frame)) {
				errors.Add("Errore nello scaglione dei prezzi per la tipologia 'Cornici/Calendari'.");
			}
			if (CheckDoublePrice(ProductType.Internet)) {
				errors.Add("Errore nello scaglione dei prezzi per il servizio 'Internet'.");
			}
			if (CheckDoublePrice(ProductType.InternetEvents)) {
				errors.Add("Errore nello scaglione dei prezzi per il servizio 'Eventi su Internet'.");
			}

			DomainHelper.FillWithAliasErrors(errors, typeof(ProductAlias), Aliases);
		}

		/// <summary>
		/// Returns true on the first FromQuantity that occurs twice for the type. For example,
		/// tiers 1, 50 and 50 of Normal return true.
		/// </summary>
		private bool CheckDoublePrice(ProductType productType) {
			ArrayList controlList = new ArrayList();
			foreach (ProductPrice price in ProductPrices) {
				if (price.ProductType == productType) {
					if (!controlList.Contains(price.FromQuantity)) {
						controlList.Add(price.FromQuantity);
					} else {
						return true;
					}
				}
			}
			return false;
		}

		/// <summary>
		/// True when the type is active yet its quantity-1 price is 0, which includes the case
		/// where it has no tier starting at 1.
		/// </summary>
		private bool GetPriceWarning(ProductType productType) {
			ProductVisibility visibility = GetProductVisibility(productType);
			return visibility.Active && GetPriceByQuantity(1, productType) == 0;
		}

		/// <summary>
		/// Removes every tier with FromQuantity at 0 or below, which is how the import routines and
		/// callers drop prices. The tiers are collected first so the collection is not changed
		/// during enumeration. New tiers are only detached, while stored ones are deleted.
		/// </summary>
		private void DeleteProductPrices() {
			ArrayList deletedPrices = new ArrayList();
			foreach (ProductPrice productPrice in ProductPrices) {
				if (productPrice.FromQuantity <= 0) {
					deletedPrices.Add(productPrice);
				}
			}
			foreach (ProductPrice productPrice in deletedPrices) {
				if (productPrice.IsNewObject) {
					ProductPrices.Remove(productPrice);
				} else {
					productPrice.Delete();
				}
			}
		}

		/// <summary>
		/// Same two-step removal for aliases that report no valid alias value.
		/// </summary>
		private void DeleteProductAliases() {
			ArrayList deleteList = new ArrayList();
			foreach (ProductAlias alias in Aliases) {
				if (!alias.HasValidAlias()) {
					deleteList.Add(alias);
				}
			}
			foreach (ProductAlias alias in deleteList) {
				if (alias.IsNewObject) {
					Aliases.Remove(alias);
				} else {
					alias.Delete();
				}
			}
		}

		/// <summary>
		/// Prunes prices and aliases first, so the save writes only the remaining ones. It then
		/// makes sure a visibility row exists and is saved for all five product types.
		/// </summary>
		protected override void OnSaving() {
			DeleteProductPrices();
			DeleteProductAliases();

			#region ProductVisibility
			GetProductVisibility(ProductType.Normal).Save();
			GetProductVisibility(ProductType.Event).Save();
			GetProductVisibility(ProductType.Frame).Save();
			GetProductVisibility(ProductType.Internet).Save();
			GetProductVisibility(ProductType.InternetEvents).Save();
			#endregion

			#region Empty values
			// Settings of print types the product does not use are reset to their defaults, so
			// switching, for example, from Multi to FillImage does not keep the old rows and
			// columns.
			if (!Wallet) {
				WalletHeight = 0;
				WalletWidth = 0;
				WalletFaceHeight = 0;
				WalletFaceWidth = 0;
				NoOfWallets = 0;
				WalletDistance = 0;
				WalletDrawLines = false;
			}
			if (!SamplePrint) {
				SamplePrintHeight = 0;
				SamplePrintWidth = 0;
				SamplePrintPageTopMargin = 0;
				SamplePrintPageBottomMargin = 0;
				SamplePrintPageLeftMargin = 0;
				SamplePrintPageRightMargin = 0;
				SamplePrintVeDistance = 0;
				SamplePrintHoDistance = 0;
			}
			if (!PrintWithBorder) {
				BorderMargin = 0;
				BorderFillImage = true;
			}
			if (!Multi) {
				MultiNoOfRows = 0;
				MultiNoOfColumns = 0;
				MultiDrawLines = true;
				MultiFillImages = true;
			}
			if (!Composition) {
				CompositionTemplate = string.Empty;
                CompositionMinNoOfPages = 0;
                CompositionMaxNoOfAddablePages = 0;
				CompositionAcceptOnlyEvenPages = false;
                CompositionCalcPriceByPage = false;
				CompositionPageNumber = false;
				CompositionPrintTitleOnSpine = false;
                CompositionMinQuantity = 1;
                CompositionPrintType = CompositionPrintType.Fit;
				CompositionFixFee = 0;
                CompositionPageTopMargin = 0;
				CompositionPageBottomMargin = 0;
				CompositionPageLeftMargin = 0;
				CompositionPageRightMargin = 0;
				CompositionPageGutter = 0;
				CompositionOddPageGutterPosition = GutterPosition.Left;
				CompositionEvenPageGutterPosition = GutterPosition.Right;
				CompositionSpineFixSize = 0;
				CompositionSpineSizePerPage = 0;
			}
			#endregion

			base.OnSaving();
		}

		/// <summary>
		/// The clone gets a new code from its size without a name part (for example "15x10_1" when
		/// "15x10") is taken) and a new FotoLab number. Its default link is re-pointed to its own
		/// link with the same output profile Oid. Custom properties are copied into new Hashtables,
		/// so editing the clone does not change the original's links, and the clone starts with no
		/// aliases.
		/// </summary>
		protected override void InitializeClonedObject(SimpleObject clonedObject) {
			base.InitializeClonedObject(clonedObject);
			Product clonedProduct = (Product)clonedObject;
			clonedProduct.Code = GetNewProductCode(string.Empty, Height, Width);
			clonedProduct.FotoLabNo = GetNewFotoLabNo();

			#region Aggiorno i custom profile
			if (DefaultProductOutputProfile != null) {
				Guid oid = DefaultProductOutputProfile.OutputProfile.Oid;
				foreach (ProductOutputProfile clonedPop in clonedProduct.ProductOutputProfiles) {
					if (clonedPop.OutputProfile.Oid == oid) {
						clonedProduct.DefaultProductOutputProfile = clonedPop;
						break;
					}
				}
			}
			foreach (ProductOutputProfile clonedPop in clonedProduct.ProductOutputProfiles) {
				foreach (ProductOutputProfile pop in ProductOutputProfiles) {
					if (clonedPop.OutputProfile.Oid == pop.OutputProfile.Oid) {
						clonedPop.CustomProperties = new Hashtable(pop.CustomProperties);
						break;
					}
				}
			}
			#endregion

			XpoHelper.ClearCollection(clonedProduct.Aliases);
		}

		/// <summary>
		/// SnapfishProductCode products keep their print type, while every other product may have
		/// it converted.
		/// </summary>
		public bool CanConvertDefaultPrintType() {
			if (IsSnapfish) {
				return false;
			}
			return true;
		}

		/// <summary>
		/// Loads the template named by CompositionTemplate from the template folder in the
		/// settings. Callers in this class treat a null result as "no valid template".
		/// </summary>
		public TemplateManager GetTemplateManager() {
			return TemplateHelper.GetTemplateManager(Settings.Current.TemplateFolder, CompositionTemplate);
		}

		public Range GetPageRange() {
			return new Range(CompositionMinNoOfPages, CompositionMaxNoOfPages);
		}

		/// <summary>
		/// Templates of type "photoalbum" always allow 40 to 480 images. Other templates compute
		/// the range for this product's page range and the given style. Without a template the
		/// range is 0 to 0.
		/// </summary>
		public Range GetImageRange(string styleName) {
			int minNoOfImages = 0;
			int maxNoOfImages = 0;

			TemplateManager manager = GetTemplateManager();
			if (manager != null) {
				if (manager.Template.PSType == "photoalbum") {
					return new Range(40, 480);
				}
				Range range = GetPageRange();
				return manager.GetImageRangePerPageRange(styleName, range.Min, range.Max);
			}

			return new Range(minNoOfImages, maxNoOfImages);
		}

		#region IndexPrint
		public int GetNoOfIconsPerIndexPrint() {
			return Settings.Current.IndexPrintCols * Settings.Current.IndexPrintRows;
		}

		/// <summary>
		/// Rounds up to whole index prints. For example, with 35 icons per index print, 70 prints
		/// need 2 and 71 need 3, and a count of 0 or less needs none.
		/// </summary>
		public int CalcNoOfIndexPrints(int noOfPrints) {
			if (noOfPrints <= 0) {
				return 0;
			}
			int noOfIconsPerIndexPrint = GetNoOfIconsPerIndexPrint();
			return ((noOfPrints - 1) / noOfIconsPerIndexPrint) + 1;
		}

		/// <summary>
		/// Only single-image print types qualify, and only while both stored sizes are within the
		/// index-print limits in the settings.
		/// </summary>
		public bool CanGenerateIndexPrints() {
			switch (this.PrintType) {
				case PrintType.Default:
				case PrintType.FitImage:
				case PrintType.FillImage:
				case PrintType.PrintWithBorder:
					bool heightIsCompatible = this.height <= Settings.Current.IndexPrintMaxProductHeight;
					bool widthIsCompatible = this.width <= Settings.Current.IndexPrintMaxProductWidth;
					return (heightIsCompatible && widthIsCompatible);
				default:
					return false;
			}
		}

		/// <summary>
		/// A variable product gets a 3:2 box from its known side, with integer division first. For
		/// example, a height of 1200 gives 1800x1200, a width of 1800 gives 1800x1200, and a height
		/// of 1201 still gives 1800x1201.
		/// </summary>
		public Size GetSizeForIndexPrint() {
			int productHeight = CommonHelper.CalcPixel(CropHeight, dpiY);
			int productWidth = CommonHelper.CalcPixel(CropWidth, dpiX);
			if (Variable) {
				if (productWidth == 0) {
					return new Size((productHeight / 2) * 3, productHeight);
				}
				return new Size(productWidth, (productWidth / 3) * 2);
			}
			return new Size(productWidth, productHeight);
		}
		#endregion
	}
	#endregion
}
