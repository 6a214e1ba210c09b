/*
 * Turns image and PDF files dropped into a monitored folder tree into completed orders. Print
 * settings for each file come from the names of the directories between the file and the monitored
 * root. GetHotFolderItems waits for the file count to settle through EnumFiles and skips marker,
 * locked, archived and unsupported files. It expands PDFs into JPEG pages and builds one
 * HotFolderItem per image. ImportOrdersFromDirectory groups the items by containing directory,
 * rounds quantities through FixQuantities, copies each image into a new order, then archives and
 * deletes the source. A failed file gets a .txt error file beside it and is remembered in a static
 * set, so the error is reported once per process.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using DevExpress.Xpo;
using ValnoRa.Base;
using ValnoRa.Base.DigitalSignage;
using ValnoRa.Base.Imaging;
using ValnoRa.Base.IO;
using ValnoRa.Base.Logging;
using ValnoRa.Base.Utils;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.DiLand.Library.Domain.OutputProfiles.Ixvono;
using ValnoRa.DiLand.Library.Domain.Products;
using ValnoRa.DiLand.Library.Utils;
using ValnoRa.DiLand.Interfaces;

namespace ValnoRa.DiLand.Library.Jobs.ImportOrdersJobActivities
{
	internal class HotFolderOrdersImportOrdersJobActivity : ImportOrdersJobActivity
	{
		/// <summary>
		/// Per-file settings gathered before any domain object is created; Quantity starts at 1
		/// until a name or folder setting replaces it.
		/// </summary>
		private class HotFolderItem
		{
			public string FullName;
			public int Quantity = 1;
			public int Width;
			public int Height;
			public bool ApplyCrop;
			public int Angle;
			public PaperType PaperType;
			public Product Product;
			public ProductFrame ProductFrame;
		}

		/// <summary>
		/// Shared by all instances and scans: paths whose failure was already logged and written to
		/// a .txt file, so a file that keeps failing is not reported again on every scan.
		/// </summary>
		private static readonly ICollection<string> checkedFiles;
		/// <summary>
		/// Keys are upper-case aliases plus enum names; lookups ignore case because
		/// ExtractPaperType uses IndexOf with OrdinalIgnoreCase.
		/// </summary>
		private static readonly Dictionary<string, PaperType> paperTypesDictionary;

		static HotFolderOrdersImportOrdersJobActivity()
		{
			checkedFiles = new HashSet<string>();
			paperTypesDictionary = new Dictionary<string, PaperType>();
			CreatePaperTypesDictionary();
		}

		public override void ImportOrdersFromDirectory(DirectoryInfoEx directory, ImportOrdersJobNextOperation nextOperation, ICollection<Order> importedOrders)
		{
			using (UnitOfWork uow = new UnitOfWork())
			{
				OrderMonitoringFolder monitoringFolder = OrderMonitoringFolder.FindByDirectory(uow, directory.FullName);
				// A directory with no registered monitoring folder uses the short wait.
				bool waitEndOfFileCopy = monitoringFolder?.WaitEndOfFileCopy ?? false;
				List<HotFolderItem> items = GetHotFolderItems(directory, uow, waitEndOfFileCopy);
				if (items.Count == 0)
				{
					return;
				}

				// The key is the directory that directly holds the file, and its name becomes
				// EndUserName; for example root\10x15\Smith\a.jpg groups under ...\Smith with
				// EndUserName "Smith".
				var groups = items.GroupBy(x => new FileInfo(x.FullName).Directory.FullName);
				foreach (var group in groups)
				{
					// FixQuantities changes the shared item objects in place, so the adjusted
					// quantities are the ones copied into the images below.
					FixQuantities(uow, group.ToList());

					Order order = null;
					// The position counter also advances for items that fail, so image positions
					// can have gaps.
					int position = 0;
					foreach (HotFolderItem item in group)
					{
						position++;
						FileInfoEx file = new FileInfoEx(item.FullName);
						try
						{
							if (order == null)
							{
								order = new Order(uow)
								{
									EndUserName = Path.GetFileName(group.Key),
									Date = DateTime.Now,
									PriceList = Settings.GetSettings(uow).DefaultPriceList,
									Status = OrderStatus.Completed,
									Number = DomainHelper.GenerateNewOrderNumber(),
									MediaInput = "HotFolder"
								};
							}

							if (monitoringFolder != null && monitoringFolder.PartialMattePaperType != PartialMattePaperType.Disabled)
							{
								order.PartialMattePaperType = DomainHelper.ConvertPartialMattePaperTypeToPaperType(monitoringFolder.PartialMattePaperType);
							}

							// A non-colliding name is chosen in the order's image directory;
							// FileName stores it while OriginalFileName keeps the source name.
							FileInfoEx newFile = order.FullImagesDirectory.GetUniqueChildFile(file.Name);
							file.CopyThroughtTo(newFile.FullName);

							// Items with the same product and paper type share one order line.
							OrderLine line = order.GetExistingOrderLineBy(item.Product, item.PaperType);
							if (line == null)
							{
								line = new OrderLine(uow)
								{
									Product = item.Product,
									OriginalOrderNumber = order.Number,
									PaperType = item.PaperType,
									OutputProfileChannel = item.Product.DefaultOutputProfileChannel,
									Position = DomainHelper.GetNewOrderLinePriority()
								};
								order.Lines.Add(line);
							}

							OrderImageOrderLineImage lineImage = new OrderImageOrderLineImage(uow)
							{
								OriginalFileName = file.Name,
								Quantity = item.Quantity,
								FileName = newFile.Name,
								Width = item.Width,
								Height = item.Height,
								ApplyCrop = item.ApplyCrop,
								CropX = 0,
								CropY = 0,
								CropWidth = 0,
								CropHeight = 0,
								IsDefaultCropChanged = true,
								FlexyImageRefId = Guid.NewGuid().ToString(),
								Angle = item.Angle,
								ProductFrame = item.ProductFrame,
								Position = position
							};
							line.Images.Add(lineImage);

							// An archive failure is only logged, so the source file is still
							// deleted.
							if (monitoringFolder?.HasToArchive ?? false)
							{
								try
								{
									monitoringFolder.Archive(file);
								}
								catch (Exception x)
								{
									Logger.Error(x);
								}
							}

							// If anything above throws, this delete is skipped and the source
							// stays for the next scan.
							file.SafeDelete();
						}
						catch (Exception x)
						{
							Logger.Error(x);
						}
					}
					// An order is committed and reported only if at least one image produced a
					// line; each group commits separately.
					if (order != null && order.Lines.Count > 0)
					{
						uow.CommitChanges();
						importedOrders.Add(order);
					}
				}
			}
		}

		/// <summary>
		/// Fixed aliases are added first; the indexer then maps each enum name to itself, so an
		/// enum name equal to an alias overwrites it instead of throwing.
		/// </summary>
		private static void CreatePaperTypesDictionary()
		{
			var dictionary = paperTypesDictionary;
			dictionary.Clear();
			dictionary.Add("GLOSSY", PaperType.Glossy);
			dictionary.Add("LUCID", PaperType.Glossy);
			dictionary.Add("MATTE", PaperType.Matte);
			dictionary.Add("OPAC", PaperType.Matte);
			dictionary.Add("LUSTER", PaperType.Luster);
			dictionary.Add("SATINAT", PaperType.Luster);
			foreach (PaperType paperType in Enum.GetValues(typeof(PaperType)).Cast<PaperType>())
			{
				dictionary[paperType.ToString()] = paperType;
			}
		}

		/// <summary>
		/// Re-lists the tree every delay milliseconds until the file count stops changing, the tree
		/// empties or the retries run out. That is up to 5 × 3 s by default, or 60 × 10 s when
		/// waitEndOfFileCopy is set. A NoWait.txt file in the root skips the wait entirely. Only
		/// counts are compared, so a file still growing is not detected.
		/// </summary>
		private string[] EnumFiles(string path, bool waitEndOfFileCopy)
		{
			int numRetries = 5;
			int delay = 3000;
			if (waitEndOfFileCopy)
			{
				numRetries = 60;
				delay = 10000;
			}
			string[] files = Directory.GetFiles(path, "*.*", SearchOption.AllDirectories);
			if (File.Exists(Path.Combine(path, "NoWait.txt")))
			{
				return files;
			}
			if (files.Length == 0)
			{
				return files;
			}
			for (int i = 0; i < numRetries; i++)
			{
				Thread.Sleep(delay);
				int oldNumOfFiles = files.Length;
				files = Directory.GetFiles(path, "*.*", SearchOption.AllDirectories);
				if (files.Length == 0)
				{
					break;
				}
				if (oldNumOfFiles == files.Length)
				{
					break;
				}
			}
			return files;
		}

		/// <summary>
		/// Returns false when the name contains "fit" in any case and null otherwise, so an outer
		/// directory can still decide; it never returns true.
		/// </summary>
		private bool? ExtractApplyCrop(string str)
		{
			string[] applyCropStrings = new string[] { "FIT" };
			foreach (string applyCropStr in applyCropStrings)
			{
				if (str.IndexOf(applyCropStr, StringComparison.OrdinalIgnoreCase) >= 0)
				{
					return false;
				}
			}
			return null;
		}

		private PaperType? ExtractPaperType(Session session, string str)
		{
			// Longest keys are tried first, so a key that contains a shorter one wins.
			foreach (KeyValuePair<string, PaperType> kvp in paperTypesDictionary.OrderByDescending(x => x.Key.Length))
			{
				if (str.IndexOf(kvp.Key, StringComparison.OrdinalIgnoreCase) >= 0)
				{
					return kvp.Value;
				}
			}
			return null;
		}

		/// <summary>
		/// Renders the PDF pages into a temporary directory at 300 and copies each page beside the
		/// PDF with a four-digit counter. For example, cards.pdf gives cards_0001.jpg,
		/// cards_0002.jpg. The pages are only picked up by a later scan, because the current file
		/// list is already fixed.
		/// </summary>
		private void ExtractPdf(string pdfPathIn, DirectoryInfoEx directoryOut)
		{
			FileInfoEx pdfFileIn = new FileInfoEx(pdfPathIn);
			using (TemporaryContext temporaryContext = new TemporaryContext())
			{
				DirectoryInfoEx directoryIn = temporaryContext.GetDirectory();
				CommonUtils.ExtractPdf(pdfPathIn, 300, directoryIn.FullName, -1);
				int i = 0;
				foreach (FileInfoEx fileIn in directoryIn.GetFiles("*"))
				{
					i++;
					string fileName = Path.GetFileNameWithoutExtension(pdfFileIn.FullName.AppendSuffixToFileName("_" + i.ToString("0000")));
					fileName = Path.ChangeExtension(fileName, ".jpg");
					FileInfoEx fileOut = directoryOut.GetUniqueChildFile(fileName);
					fileIn.CopyThroughtTo(fileOut.FullName);
				}
			}
		}

		private Product ExtractProduct(Session session, List<Product> allProducts, string str)
		{
			List<Product> productsWithNamesAndAliases = new List<Product>();
			// Print products are searched first, then every product; allProducts is ordered by
			// name length descending, so longer names match before shorter ones.
			productsWithNamesAndAliases.AddRange(allProducts.OfType<PrintProduct>());
			productsWithNamesAndAliases.AddRange(allProducts);
			foreach (Product product in productsWithNamesAndAliases)
			{
				string[] productNames = product.GetNameAndAliases();
				foreach (string productName in productNames)
				{
					if (str.IndexOf(productName, StringComparison.OrdinalIgnoreCase) >= 0)
					{
						return product;
					}
				}
			}

			// Second pass: matches the directory name against the size name of a print product's
			// default channel.
			foreach (PrintProduct product in allProducts.OfType<PrintProduct>())
			{
				OutputProfileChannel f = product.DefaultOutputProfileChannel;
				if (f != null)
				{
					if (str.IndexOf(f.NameInCentimetersOrInches, StringComparison.OrdinalIgnoreCase) >= 0)
					{
						return product;
					}
				}
			}
			return null;
		}

		/// <summary>
		/// Requires a keyword, removes every keyword, then parses what remains. "3 copies" becomes
		/// "3 " and parses to 3, because TryParse accepts trailing white space. "x copy 5" leaves
		/// "x  5" and yields null.
		/// </summary>
		private int? ExtractQuantity(string str)
		{
			str = str.ToLowerInvariant();
			string[] copyStrings = new string[] { "copy", "cpy", "copies", "qty", "copie" };
			IEnumerable<string> copyStringsEnum = copyStrings.Select(x => x.ToLowerInvariant());
			if (copyStringsEnum.Any(x => str.Contains(x)))
			{
				foreach (string copyString in copyStringsEnum)
				{
					str = str.Replace(copyString, string.Empty);
				}
				int intNumber;
				if (int.TryParse(str, out intNumber))
				{
					return intNumber;
				}
			}
			return null;
		}

		/// <summary>
		/// The last six characters must be "cpy" followed by three that parse as a number; for
		/// example photo_cpy003 gives "cpy003" and then 3.
		/// </summary>
		private int? ExtractQuantityFromFile(FileInfoEx file)
		{
			try
			{
				string nn = file.NameWithoutExtension;
				if (nn.Length >= 6)
				{
					string cpy = StringUtils.Right(nn, 6);
					int q;
					if (cpy.StartsWith("cpy", StringComparison.OrdinalIgnoreCase) && int.TryParse(StringUtils.Right(cpy, cpy.Length - "cpy".Length), out q))
					{
						return q;
					}
				}
			}
			catch (Exception x)
			{
				Logger.Error(x);
			}
			return null;
		}

		/// <summary>
		/// Per output channel, raises the last item's quantity so the channel total becomes a
		/// multiple of HotFolderQuantityMultiple. For example, with multiple 4 and quantities 3 and
		/// 2, the sum 5 leaves remainder 1, so the last item becomes 5 and the total is 8. A
		/// multiple of zero or less leaves the quantities unchanged.
		/// </summary>
		private void FixQuantities(UnitOfWork uow, List<HotFolderItem> items)
		{
			List<OutputProfileChannel> channels = items.Select(x => x.Product.DefaultOutputProfileChannel).Distinct().ToList();
			foreach (OutputProfileChannel channel in channels)
			{
				List<HotFolderItem> itemsToFix = items.Where(x => x.Product.DefaultOutputProfileChannel == channel).ToList();
				if (itemsToFix.Count > 0)
				{
					int multiple = channel.HotFolderQuantityMultiple;
					if (multiple <= 0)
					{
						continue;
					}
					int sq = itemsToFix.Sum(x => x.Quantity);
					int modulo = sq % multiple;
					if (modulo > 0)
					{
						itemsToFix.LastOrDefault().Quantity += multiple - modulo;
					}
				}
			}
		}

		private List<Product> GetAllUsableProducts(Session session)
		{
			// The printer cache lives only while channel availability is checked, and the finally
			// block removes it even when the query fails.
			IxvonoHelper.CreateCacheOfPrinters();
			try
			{
				var productsSupportingHotFolder = DomainHelper.GetAllProducts(session).Where(x => x.SupportsHotFolder).ToList();
				// Keeps only products with a fixed, non-null and available default channel, so
				// later code can use DefaultOutputProfileChannel without null checks.
				productsSupportingHotFolder = productsSupportingHotFolder.Where(x => x.OutputProfileChannelMode == ProductOutputProfileChannelMode.Fixed && x.DefaultOutputProfileChannel != null && x.DefaultOutputProfileChannel.IsAvailable()).ToList();
				return productsSupportingHotFolder.OrderByDescending(x => x.Name.Length).ToList();
			}
			finally
			{
				IxvonoHelper.DeleteCacheOfPrinters();
			}
		}

		private List<HotFolderItem> GetHotFolderItems(DirectoryInfoEx directory, UnitOfWork uow, bool waitEndOfFileCopy)
		{
			List<HotFolderItem> items = new List<HotFolderItem>();

			string[] files = EnumFiles(directory.FullName, waitEndOfFileCopy);
			if (files.Length == 0)
			{
				return items;
			}
			Array.Sort(files);

			OrderMonitoringFolder monitoringFolder = OrderMonitoringFolder.FindByDirectory(uow, directory.FullName);

			List<Product> allProducts = GetAllUsableProducts(uow);
			// Size names used to decide whether a parent directory whose name has an extension is
			// accepted.
			IEnumerable<string> productsSizes = allProducts.Select(x => x.NameInCentimetersOrInches).Distinct();
			foreach (string fullName in files)
			{
				FileInfoEx file = new FileInfoEx(fullName);
				try
				{
					if (string.Equals(file.Extension, ".txt", StringComparison.OrdinalIgnoreCase))
					{
						continue;
					}
					if (IsInNoritsuOrder(file))
					{
						Logger.Info("IsInNoritsuOrder == true", LogParams.Add("File", fullName));
						continue;
					}
					if (monitoringFolder != null && file.FullName.ToLowerInvariant().StartsWith(monitoringFolder.GetDirectoryToArchive().ToLowerInvariant()))
					{
						continue;
					}
					// A Condition.txt file in a directory makes every file in that directory
					// skipped.
					if (file.Parent.GetChildFile("Condition.txt").Exists)
					{
						continue;
					}
					// A parent directory whose name contains a dot is skipped unless that name
					// equals a product size name.
					if (file.Parent.Extension.HasContent() && !productsSizes.Contains(file.Parent.Name))
					{
						continue;
					}
					if (FileUtils.IsFileLocked(fullName))
					{
						Logger.Info("IsFileLocked == true", LogParams.Add("File", fullName));
						continue;
					}

					// The PDF is renamed to .pdfDone so it is not expanded again; its pages are
					// imported on a later scan.
					if (string.Equals(file.Extension, ".pdf", StringComparison.OrdinalIgnoreCase))
					{
						ExtractPdf(file.FullName, file.Parent);
						file.MoveTo(file.GetFileWithChangedExtension(".pdfDone").FullName, true);
						continue;
					}

					if (!IsValidImage(file))
					{
						continue;
					}

					// The file is logged only when it is first seen or has not failed before.
					if (!checkedFiles.Contains(fullName))
					{
						Logger.Info("File", LogParams.Add("File", fullName));
					}

					ImagingUtils.GetImageSizeInPixel(file.FullName);
					Product product = null;
					PaperType? paperType = null;
					int? quantity = ExtractQuantityFromFile(file);
					bool? applyCrop = null;
					// Walks from the file's directory up to, but excluding, the monitored root,
					// and each setting is filled once, so the nearest directory wins. The
					// monitoring folder's paper type is applied inside the loop, which means outer
					// directories cannot override it once it is set. A file directly in the root
					// skips the loop and fails for lack of a product.
					for (DirectoryInfoEx directoryInfoEx = file.Parent; !directory.FullName.Equals(directoryInfoEx.FullName, StringComparison.OrdinalIgnoreCase); directoryInfoEx = directoryInfoEx.Parent)
					{
						string directoryName = directoryInfoEx.Name.ToLower(CultureInfo.InvariantCulture);
						if (product == null)
						{
							product = ExtractProduct(uow, allProducts, directoryName);
						}
						if (!paperType.HasValue)
						{
							paperType = ExtractPaperType(uow, directoryName);
						}
						if (!paperType.HasValue && monitoringFolder != null)
						{
							paperType = monitoringFolder.PaperType;
						}
						if (!quantity.HasValue)
						{
							quantity = ExtractQuantity(directoryName);
						}
						if (!applyCrop.HasValue)
						{
							applyCrop = ExtractApplyCrop(directoryName);
						}
					}
					// Order of precedence: quantity in the file name, then directory names, then
					// the folder's quantity (at least 1), then 1.
					if (!quantity.HasValue && monitoringFolder != null)
					{
						quantity = Math.Max(1, monitoringFolder.Quantity);
					}
					if (product == null)
					{
						throw new ApplicationException("Nessun prodotto disponibile trovato");
					}
					ICollection<PaperType> paperTypes = product.DefaultOutputProfileChannel.GetPaperTypes();
					// An unknown or unsupported paper type falls back to the channel's first paper
					// type.
					if (!paperType.HasValue || !paperTypes.Contains(paperType.Value))
					{
						paperType = paperTypes.First();
					}
					Size imagePixel = ImagingUtils.GetImageSizeInPixel(file.FullName);
					int exifRotationAngle = ImagingUtils.GetExifRotationAngle(file.FullName);
					// EXIF 90 or 270 swaps the size, so Width and Height describe the image as
					// displayed.
					if (exifRotationAngle == 90 || exifRotationAngle == 270)
					{
						imagePixel = SizeUtils.GetInvertedSize(imagePixel);
					}
					HotFolderItem item = new HotFolderItem
					{
						FullName = file.FullName,
						Quantity = quantity.HasValue ? quantity.Value : 1,
						Width = (int)imagePixel.Width,
						Height = (int)imagePixel.Height,
						ApplyCrop = applyCrop.HasValue ? applyCrop.Value : true,
						Angle = exifRotationAngle,
						PaperType = paperType.Value,
						Product = product
					};
					items.Add(item);
					// A single frame is always used; with two frames the choice follows
					// orientation, and square images count as landscape. Other counts leave the
					// frame empty.
					if (product.HasFrames)
					{
						ICollection<ProductFrame> productFrames = product.GetFramePresentationCategory().GetAllChildrenByType<ProductFrame>(false);
						if (productFrames.Count == 1)
						{
							item.ProductFrame = productFrames.First();
						}
						else if (productFrames.Count == 2)
						{
							List<StandardProductFrame> landscapeProductFrames = productFrames.OfType<StandardProductFrame>().Where(x => x.FrameWidth >= x.FrameHeight).ToList();
							List<StandardProductFrame> portraitProductFrames = productFrames.OfType<StandardProductFrame>().Where(x => x.FrameWidth < x.FrameHeight).ToList();
							if (landscapeProductFrames.Count == 1 && imagePixel.Width >= imagePixel.Height)
							{
								item.ProductFrame = landscapeProductFrames.First();
							}
							if (portraitProductFrames.Count == 1 && imagePixel.Width < imagePixel.Height)
							{
								item.ProductFrame = portraitProductFrames.First();
							}
						}
					}

					OutputProfileChannel c = product.DefaultOutputProfileChannel;
					if (c != null)
					{
						// The orientation-based default frame is used only when the folder enables
						// it and no frame was chosen above.
						if (monitoringFolder != null && monitoringFolder.UseDefaultFrames && item.ProductFrame == null && product is PrintProduct)
						{
							item.ProductFrame = product.GetDefaultFrameByOrientation((int)imagePixel.Width, (int)imagePixel.Height);
						}
					}
				}
				catch (Exception x)
				{
					// Files already reported are skipped silently; otherwise the exception text
					// goes into a .txt file with the same name, which the scan itself ignores.
					if (checkedFiles.Contains(file.FullName))
					{
						continue;
					}
					Logger.Error(x);
					FileInfoEx f = file.GetFileWithChangedExtension(".txt");
					File.WriteAllText(f.FullName, x.ToString() + Environment.NewLine);
					checkedFiles.Add(file.FullName);
				}
			}
			// Items are sorted by full path using the alphanumeric comparer, which sets the order
			// of groups and image positions.
			items.Sort(new CustomAlphanumNameComparer<HotFolderItem>(obj => obj.FullName));
			return items;
		}

		/// <summary>
		/// True for files in an IMAGE or MISC directory whose grandparent holds MISC\AUTPRINT.MRK;
		/// the directory names are compared case-sensitively.
		/// </summary>
		private bool IsInNoritsuOrder(FileInfoEx file)
		{
			string parentDir = file.Parent.Name;
			if (parentDir.Equals("IMAGE") || parentDir.Equals("MISC"))
			{
				string grandParentFullName = file.Parent.Parent.FullName;
				string judgMarkPath = Path.Combine(grandParentFullName, "MISC", "AUTPRINT.MRK");
				if (File.Exists(judgMarkPath))
				{
					return true;
				}
			}
			return false;
		}

		private bool IsValidImage(FileInfoEx file)
		{
			string ext = file.Extension.ToLower(CultureInfo.InvariantCulture);
			// Only these image extensions are accepted, compared in lower case.
			return new string[] { ".jpg", ".jpeg", ".bmp", ".tiff", ".tif", ".png" }.Contains(ext);
		}
	}
}
