/*
 * Synchronises the products listed in SLProducts.xlsx into the persistent product catalogue.
 * OnInitialize loads the spreadsheet into the container field. OnExecute then works inside one
 * UnitOfWork: it rebuilds the category tree under the SLWholesaleLab root, and creates or updates
 * one product and output channel for each spreadsheet product of the configured labs. Image assets
 * are looked up in a lab subfolder beside the spreadsheet, then in its own folder, and are copied
 * or shrunk before being attached as icons, frames and graphics. Existing products of this channel
 * type that match no spreadsheet row are deleted, and all changes are committed once at the end.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;

using DevExpress.Xpo;

using ValnoRa.Base;
using ValnoRa.Base.Imaging;
using ValnoRa.Base.IO;
using ValnoRa.Base.Logging;
using System.Collections;
using ValnoRa.DiLand.Library.Domain.Products;
using ValnoRa.Base.Jobs;

namespace ValnoRa.DiLand.Library.Domain.OutputProfiles.QualanexWholesaleLab
{
	/// <summary>
	/// A cancellable job with progress. OnExecute and GetProgressMaximum only do work after
	/// OnInitialize has filled container.
	/// </summary>
	class UpdateQualanexWholesaleLabProductsJob : Job
	{
		//=============================================================================
		class SLProductComparer : IComparer<SLProduct>
		{
			//=========================================================================
			public int Compare(SLProduct x, SLProduct y)
			{
				// Collects comparison results from most to least significant and returns the first
				// non-zero one, so later keys only break ties. When every key ties, the result is
				// 0.
				List<int> values = new List<int>();

				values.Add(String.Compare(x.Type, y.Type, true));

				// The name tie-break applies only when both types are exactly "gift", ignoring
				// case. Suffixed types such as "gift12" skip it.
				if (String.Equals(x.Type, "gift", StringComparison.OrdinalIgnoreCase) && String.Equals(x.Type, y.Type, StringComparison.OrdinalIgnoreCase))
					values.Add(String.Compare(x.NameEn, y.NameEn, true));

				// Dimensions are truncated to whole millimetres before subtracting, so heights
				// 100.7 and 100.2 both become 100 and the tie passes to MinWidth.
				values.Add((int) x.Height - (int)y.Height);
				values.Add((int)x.MinWidth - (int)y.MinWidth);
				values.Add((int)x.MaxWidth - (int)y.MaxWidth);

				// First prices are compared in hundredths: 1.50 against 1.25 gives 150 - 125 = 25,
				// so x sorts after y. This key is skipped when either product has no prices.
				if (x.Prices.Count > 0 && y.Prices.Count > 0)
					values.Add(Convert.ToInt32(x.Prices.First().Price * 100 - y.Prices.First().Price * 100));

				// Final tie-break: the English name, ignoring case.
				values.Add(String.Compare(x.NameEn, y.NameEn, true));

				return values.FirstOrDefault(value => value != 0);
			}
		}

		//=========================================================================
		readonly bool forceRegeneration;
		/// <summary>
		/// Maps spreadsheet category Ids to the PresentationCategory built for them.
		/// CreateChildrenCategories fills it, and the product loop reads it to place products.
		/// </summary>
		readonly Dictionary<String, PresentationCategory> catReg = new Dictionary<string, PresentationCategory>();

		readonly FileInfoEx productsFile;
		/// <summary>
		/// Stays null when the spreadsheet is missing at initialisation; OnExecute then returns
		/// without touching the catalogue.
		/// </summary>
		SLProductContainer container;

		//=========================================================================
		public UpdateQualanexWholesaleLabProductsJob(DirectoryInfoEx directory, bool forceRegeneration)
		{
			Logger = LogManager.GetLogger(this);

			// Index.xml is looked up in this same directory when the change hash is computed.
			this.productsFile = directory.GetChildFile("SLProducts.xlsx");
			this.forceRegeneration = forceRegeneration;
		}

		//-------------------------------------------------------------------------
		public override bool CancellationSupported
		{
			get { return true; }
		}

		//-------------------------------------------------------------------------
		public override bool ProgressSupported
		{
			get { return true; }
		}

		//=========================================================================
		public override bool CanExecute()
		{
			return this.productsFile.Exists;
		}

		//-------------------------------------------------------------------------
		protected override int GetProgressMaximum()
		{
			// Counts every product in the container, whatever its lab. The product loop advances
			// progress once per processed product.
			if(this.container == null)
				return 0;

			return this.container.Products.Count();
		}

		//-------------------------------------------------------------------------
		protected override void OnExecute()
		{
			try
			{
				if (container == null)
				{
					Logger.Info("container == null => esce");
					return;
				}

				using (UnitOfWork uow = new UnitOfWork())
				{
					// Only the first output profile of this type is used.
					var outputProfile = new XPCollection<QualanexWholesaleLabOutputProfile>(uow).FirstOrDefault();

					if (outputProfile == null)
					{
						Logger.Info("Nessun profilo QualanexWholesaleLabOutputProfile => esce");
						return;
					}

					// Processing still continues. With no labs, the split below yields a single
					// empty entry, so only container products with an empty Lab are kept. The
					// remaining existing products of this channel type are deleted further down.
					if (outputProfile.Labs.IsNullOrEmpty())
					{
						Logger.Info("Profilo QualanexWholesaleLabOutputProfile senza laboratori configurati => cancella tutto");
					}

					var settings = Settings.GetSettings(uow);

					FileInfoEx indexXmlPath = productsFile.Parent.GetChildFile("Index.xml");
					String indexFileHash = indexXmlPath.Exists ? indexXmlPath.Hash() : String.Empty;
					// The hash combines the spreadsheet, the optional Index.xml and the lab list,
					// so a change in any of them gives a different hash.
					String hash = StringUtils.Hash(productsFile.Hash() + indexFileHash + outputProfile.Labs);

					// A hash built from a fresh GUID never equals the one computed from the
					// inputs, so forced regeneration does not depend on file content.
					if (forceRegeneration)
						hash = StringUtils.Hash(Guid.NewGuid().ToString());

					// Everything below runs in the delegate registered under
					// "QualanexWholesaleLabProductsFile" with this hash. CommitChanges is its last
					// step, so an exception before it leaves the unit of work uncommitted.
					ObjectHashRegistry.ExecuteAndHash("QualanexWholesaleLabProductsFile", hash, () =>
					{
						///////////////////////////////////////////////////////
						// Gestione delle categorie
						// Elimina quelle presenti e ricrea l'intero albero. Se
						// la configurazione interna non cambia, l'ordinamento
						// è preservato
						///////////////////////////////////////////////////////
						CreateAndSortCategories(settings, container);

						// The same special root that CreateAndSortCategories has just rebuilt.
						// Products without a matching category are linked here.
						var root = settings.DefaultProductPresentationCategory.GetOrCreateChildrenSpecialPresentationCategory(SpecialPresentationCategory.SLWholesaleLab);

						ICollection<Product> allProducts = DomainHelper.GetAllProducts(uow);
						// Products whose default channel has this job's channel type. Each one
						// matched below is removed from the list, and whatever remains afterwards
						// is deleted.
						List<Product> extensionProducts = allProducts.Where(x => x.DefaultOutputProfileChannel is QualanexWholesaleLabOutputProfileChannel).ToList();

						var labs = (outputProfile.Labs ?? String.Empty).Split(',');
						// The lab match is exact and case-sensitive against the comma-separated
						// profile value, which is not trimmed. For example, "A, B" yields the labs
						// "A" and " B".
						List<SLProduct> slProducts = container.Products.Where(y => labs.Contains(y.Lab)).ToList();
						// Sorting fixes the order in which products are created and linked to
						// categories.
						slProducts.Sort(new SLProductComparer());

						// Added after sorting, so the special product always comes last.
						AddSpecialProducts(slProducts, labs);
						foreach (var slProd in slProducts)
						{
							// Called once per product, before any change is made to it.
							CheckStatus(true);

							// Lab and Id joined with "-" identify the channel: lab "X" with Id
							// "12" gives "X-12". The lambda builds a channel from the same values.
							String externalID = String.Join("-", slProd.Lab, slProd.Id);
							var channel = (QualanexWholesaleLabOutputProfileChannel)outputProfile.GenerateChannel(externalID, session => new QualanexWholesaleLabOutputProfileChannel(session, slProd.Id.ToString(), slProd.Code, slProd.Lab, slProd.Format));

							// These fields are reassigned even on a reused channel, so spreadsheet
							// changes reach existing channels.
							channel.Id = slProd.Id.ToString();
							channel.Code = slProd.Code;
							channel.Lab = slProd.Lab;
							channel.HeightInMm = slProd.Height;
							channel.Format = slProd.Format;
							// A width range narrower than 1 mm counts as a fixed width. 210 and
							// 210.4 give WidthInMm 210, while 200 and 300 give a variable range
							// from 200 to 300.
							if (Math.Abs(slProd.MinWidth - slProd.MaxWidth) < 1)
							{
								channel.IsVariable = false;
								channel.WidthInMm = slProd.MinWidth;
							}
							else
							{
								channel.IsVariable = true;
								channel.MinWidthInMm = slProd.MinWidth;
								channel.MaxWidthInMm = slProd.MaxWidth;

							}

							// A zero height falls back to a variable format 300 mm high and 300 to
							// 900 mm wide, overriding the widths set just above.
							if (channel.HeightInMm == 0)
							{
								channel.IsVariable = true;
								channel.HeightInMm = 300;
								channel.MinWidthInMm = channel.HeightInMm;
								channel.MaxWidthInMm = channel.HeightInMm * 3;
							}

							channel.DpiX = slProd.Dpi;
							channel.DpiY = slProd.Dpi;

							// Finds an existing product by lab, type and Id, ignoring case. The
							// type comes from the existing channel, which still holds its stored
							// value because channel.Type is only set further down.
							Product product = extensionProducts.FirstOrDefault(x =>
							{
								var test = (QualanexWholesaleLabOutputProfileChannel)x.DefaultOutputProfileChannel;
								return String.Equals(test.Lab, slProd.Lab, StringComparison.OrdinalIgnoreCase) && String.Equals(test.Type, slProd.Type, StringComparison.OrdinalIgnoreCase) && String.Equals(test.Id, slProd.Id.ToString(), StringComparison.OrdinalIgnoreCase);
							});

							// New products are flagged IsImporting. Existing ones lose their
							// presentation links, which are recreated from the category column
							// below.
							if (product == null)
							{
								product = CreateProduct(uow, slProd);
								product.IsImporting = true;
								Logger.Info("Prodotto creato", LogParams.Add("Nome", slProd.NameEn));
							}
							else
							{
								product.PresentationLinks.DeleteObjectOnRemove = true;
								uow.Delete(product.PresentationLinks);
								Logger.Info("Prodotto modificato", LogParams.Add("Nome", slProd.NameEn));
							}

							// Size and colour categories are emptied before options are re-added,
							// so options removed from the spreadsheet disappear.
							if (product.SupportsColors)
							{
								if (product.SizePresentationCategory == null)
									product.SizePresentationCategory = new PresentationCategory(uow);
								product.SizePresentationCategory.Children.DeleteObjectOnRemove = true;
								uow.Delete(product.SizePresentationCategory.Children);

								if (product.ColorPresentationCategory == null)
									product.ColorPresentationCategory = new PresentationCategory(uow);
								product.ColorPresentationCategory.Children.DeleteObjectOnRemove = true;
								uow.Delete(product.ColorPresentationCategory.Children);
							}

							if (slProd.Options.Count > 0 && product.SupportsColors)
							{
								// The first option's Type decides, by an exact case-sensitive
								// check for "color", whether all options become colours or sizes.
								bool isColor = slProd.Options.First().Type.Equals("color");
								foreach (var slOpt in slProd.Options)
								{
									ProductOption prodOpt = null;

									if (isColor)
									{
										prodOpt = new ProductColor(uow);
										product.ColorPresentationCategory.AddChild(prodOpt);
									}
									else
									{
										prodOpt = new ProductSize(uow);
										product.SizePresentationCategory.AddChild(prodOpt);
									}

									prodOpt.Code = slOpt.Code;
									prodOpt.Name = slOpt.NameEn;
									SetIcon(prodOpt, slOpt, slProd.Lab);
									SetTranslations(prodOpt, slOpt);
								}
							}

							// Set only after the product lookup above has read the old type.
							channel.Type = slProd.Type;
							channel.EnvelopeGroup = slProd.EnvelopeGroup;

							product.Name = slProd.NameEn;
							product.DefaultOutputProfileChannel = channel;
							product.VatRate = slProd.VatRate;
							product.SafeMarginInMm = slProd.SafeMargin;

							// The rectangle is "left;top;width;height" with comma or dot decimals:
							// "10,5;20;100;50" gives 10.5, 20, 100 and 50 mm. A value with fewer
							// than four parts throws.
							if (StringUtils.HasContent(slProd.BindingAreaRect))
							{
								String[] split = slProd.BindingAreaRect.Split(';');
								product.BindingAreaLeftInMm = Double.Parse(split[0].Replace(",", "."), CultureInfo.InvariantCulture);
								product.BindingAreaTopInMm = Double.Parse(split[1].Replace(",", "."), CultureInfo.InvariantCulture);
								product.BindingAreaWidthInMm = Double.Parse(split[2].Replace(",", "."), CultureInfo.InvariantCulture);
								product.BindingAreaHeightInMm = Double.Parse(split[3].Replace(",", "."), CultureInfo.InvariantCulture);
							}

							if (StringUtils.HasContent(slProd.BarcodeAreaRect))
							{
								String[] split = slProd.BarcodeAreaRect.Split(';');
								product.BarcodeAreaLeftInMm = Double.Parse(split[0].Replace(",", "."), CultureInfo.InvariantCulture);
								product.BarcodeAreaTopInMm = Double.Parse(split[1].Replace(",", "."), CultureInfo.InvariantCulture);
								product.BarcodeAreaWidthInMm = Double.Parse(split[2].Replace(",", "."), CultureInfo.InvariantCulture);
								product.BarcodeAreaHeightInMm = Double.Parse(split[3].Replace(",", "."), CultureInfo.InvariantCulture);
							}

							if (product is CanvasProduct)
							{
								var canvasProduct = (CanvasProduct)product;
								// The border is at least 1 mm, even when the spreadsheet gives 0.
								canvasProduct.BorderSizeInMm = Math.Max(slProd.CanvasBorder, 1);
							}

							if (product is GadgetProduct)
							{
								var gadgetProduct = (GadgetProduct)product;
								// Only Portrait and Landscape change the orientation; any other
								// value keeps the current one.
								if (slProd.Orientation == SLProductOrientation.Portrait)
								{
									gadgetProduct.Orientation = GadgetProductOrientation.Vertically;
								}
								else if (slProd.Orientation == SLProductOrientation.Landscape)
								{
									gadgetProduct.Orientation = GadgetProductOrientation.Horizontally;
								}
								// Images are cleared first, so an image removed from the
								// spreadsheet does not survive on an existing product.
								gadgetProduct.PreviewImage = string.Empty;
								gadgetProduct.ImagePositionOpacityMask = string.Empty;
								gadgetProduct.PreviewOverlay = string.Empty;

								// Minimum and maximum photo counts both take the spreadsheet
								// value, which fixes the exact count.
								gadgetProduct.MinNoOfAcceptedPhotos = slProd.Images;
								gadgetProduct.MaxNoOfAcceptedPhotos = slProd.Images;

								if (StringUtils.HasContent(slProd.PreviewImage))
								{
									gadgetProduct.PreviewImage = gadgetProduct.SaveToRepositoryImage(GetFile(slProd.PreviewImage, slProd.Lab));
								}

								if (StringUtils.HasContent(slProd.ImagePositionOpacityMask))
								{
									gadgetProduct.ImagePositionOpacityMask = gadgetProduct.SaveToRepositoryImage(GetFile(slProd.ImagePositionOpacityMask, slProd.Lab));
								}

								if (StringUtils.HasContent(slProd.PreviewOverlay))
								{
									gadgetProduct.PreviewOverlay = gadgetProduct.SaveToRepositoryImage(GetFile(slProd.PreviewOverlay, slProd.Lab));
								}
							}

							if (product is MultiPageGiftProduct)
							{
								var multiProd = (MultiPageGiftProduct)product;

								if (slProd.Orientation == SLProductOrientation.Portrait)
								{
									multiProd.Orientation = GadgetProductOrientation.Vertically;
								}
								else if (slProd.Orientation == SLProductOrientation.Landscape)
								{
									multiProd.Orientation = GadgetProductOrientation.Horizontally;
								}

								// Pages are indexed from 0. An existing page with the same index
								// is reused; otherwise a new one is created.
								for (int i = 0; i < multiProd.NumberOfPages; i++)
								{
									var page = multiProd.MultiPageGiftProductPages.FirstOrDefault(x => x.Page == i);
									if (page == null)
										page = new MultiPageGiftProductPage(uow) { Page = i };

									page.PreviewImage = string.Empty;
									page.ImagePositionOpacityMask = string.Empty;
									page.PreviewOverlay = string.Empty;

									page.FlexyPreviewImage = string.Empty;
									page.FlexyImagePositionOpacityMask = string.Empty;
									page.FlexyPreviewOverlay = string.Empty;

									// The normal and Flexy fields take the same source file, each
									// stored through its own SaveToRepositoryImage call.
									if (StringUtils.HasContent(slProd.PreviewImage))
									{
										page.PreviewImage = multiProd.SaveToRepositoryImage(GetFile(slProd.PreviewImage, slProd.Lab));
										page.FlexyPreviewImage = multiProd.SaveToRepositoryImage(GetFile(slProd.PreviewImage, slProd.Lab));
									}

									if (StringUtils.HasContent(slProd.ImagePositionOpacityMask))
									{
										page.ImagePositionOpacityMask = multiProd.SaveToRepositoryImage(GetFile(slProd.ImagePositionOpacityMask, slProd.Lab));
										page.FlexyImagePositionOpacityMask = multiProd.SaveToRepositoryImage(GetFile(slProd.ImagePositionOpacityMask, slProd.Lab));
									}

									if (StringUtils.HasContent(slProd.PreviewOverlay))
									{
										page.PreviewOverlay = multiProd.SaveToRepositoryImage(GetFile(slProd.PreviewOverlay, slProd.Lab));
										page.FlexyPreviewOverlay = multiProd.SaveToRepositoryImage(GetFile(slProd.PreviewOverlay, slProd.Lab));
									}

									multiProd.MultiPageGiftProductPages.Add(page);
								}
							}

							if (product is QuickBookProduct)
							{
								var bookProduct = (QuickBookProduct)product;

								bookProduct.InternalPageHeightInMm = slProd.Height;
								// MaxWidth covers the double page, so the internal page is half of
								// it: 400 mm gives 200 mm.
								bookProduct.InternalPageWidthInMm = slProd.MaxWidth / 2;

								//se c'è lo spine allora è variabile
								if(slProd.SpineSize != 0)
								{
									// A spine makes the channel variable even when the width range
									// above was fixed.
									channel.IsVariable = true;

									bookProduct.SpineFixSizeInMm = slProd.SpineSize;
									bookProduct.TextOnSpineSizeInMm = slProd.SpineTextSize;
								}
							}

							if (product is MultiPartPhotoStandProduct)
							{
								var msProduct = (MultiPartPhotoStandProduct)product;

								if (slProd.Orientation == SLProductOrientation.Portrait)
								{
									msProduct.Orientation = GadgetProductOrientation.Vertically;
								}
								else if (slProd.Orientation == SLProductOrientation.Landscape)
								{
									msProduct.Orientation = GadgetProductOrientation.Horizontally;
								}

								msProduct.ImagesSizesInMm = slProd.ImagesSizes;
							}

							// These helpers run for every product type. SetFrames and
							// SetIDPhotoCardGraphics check the product's support flags themselves.
							SetFrames(product, slProd);
							SetIDPhotoCardGraphics(product, slProd);
							SetIcon(product, slProd, slProd.Lab);
							SetTranslations(product, slProd);
							// With overwrite false, prices are written only when the product has
							// none for the default price list, so prices already stored are kept.
							SetPrices(product, settings.DefaultPriceList, slProd, PhotoSource.EndUserPhotos, false);

							var any = false;
							if (StringUtils.HasContent(slProd.Category))
							{
								// Category is a comma-separated list of spreadsheet category Ids,
								// each trimmed. Ids not found in catReg are ignored.
								String[] split = slProd.Category.Split(',');
								foreach (string cat in split.Select(x => x.Trim()))
								{
									if (catReg.ContainsKey(cat))
									{
										product.CreatePresentationLink(catReg[cat]);
										any = true;
									}
								}
							}

							// Products with no recognised category go under the special root.
							if (!any)
							{
								product.CreatePresentationLink(root);
							}

							// New products were never in the list, so Remove only affects matched
							// existing ones.
							extensionProducts.Remove(product);
							IncrementProgressValue(1);
						}

						// What remains are existing channel products with no matching spreadsheet
						// row.
						foreach (var product in extensionProducts)
						{
							product.Delete();
							Logger.Info("Prodotto eliminato", LogParams.Add("Nome", product.Name));
						}

						// Categories left without children, for example with no linked products,
						// are deleted.
						var categories = root.GetAllChildrenByType<PresentationCategory>().ToList();
						foreach (var cat in categories)
						{
							if (cat.Children.Count == 0)
								cat.Delete();
						}

						root.RemoveCategoriesWithoutChildren();
						root.ApplyPaging(8, true);

						uow.CommitChanges();
						// Runs after the commit, as does the flag that asks for a data export to
						// local clients.
						OutputProfileFixFee.Initialize();

						Logger.Info("Commit eseguito");
						OutputProfile.HasToExportDataForLocalClients = true;

						return true;
					});
				}
			}
			catch (Exception ex)
			{
				// Any failure reaching here is only logged; the job does not rethrow it.
				Logger.Error(ex);
			}
		}

		//-------------------------------------------------------------------------
		void AddSpecialProducts(List<SLProduct> slProducts, String[] labs)
		{
			// Exact, case-sensitive lab name. The added product gets Id "1" and type
			// "pictureplix", which CreateProduct maps to PictureplixProduct.
			if (labs.Contains("Pictureplix"))
				slProducts.Add(new SLProduct { Id = "1", Type = "pictureplix", NameEn = "Ringfoto Fotobuch easyDesign", Lab="Pictureplix" });
		}

		//=========================================================================
		private void CreateAndSortCategories(Settings settings, SLProductContainer container)
		{
			// Resolves the same SLWholesaleLab root as OnExecute.
			PresentationCategory defaultPresentationCategory = settings.DefaultProductPresentationCategory;
			PresentationCategory root = defaultPresentationCategory.GetOrCreateChildrenSpecialPresentationCategory(SpecialPresentationCategory.SLWholesaleLab);

			// salva l'elenco delle categorie nascoste
			var hiddenCategories = root.GetAllChildrenByType<PresentationCategory>().Where(x => !x.Visible).Select(x => x.QualanexWholesaleLabCategoryId).Distinct().ToList();

			// elimina tutti i figli
			foreach (var child in root.Children.ToList())
			{
				// Deleting every child discards the old objects, so hidden state survives only
				// through the Ids saved above.
				child.Delete();
			}

			// Crea tutte le cartelle contenute ricorsivamente partendo dal root
			CreateChildrenCategories(root, container.Categories);

			// Setta nuovamente le categorie precedentemente nascoste
			root.GetAllChildrenByType<PresentationCategory>().ToList().Where(x => hiddenCategories.Contains(x.QualanexWholesaleLabCategoryId)).ToList().ForEach(x => x.Visible = false);
		}

		//-------------------------------------------------------------------------
		private void CreateChildrenCategories(PresentationCategory root, List<SLProductCategory> slCategories)
		{
			// Walks the spreadsheet tree depth first, adding each category under its parent.
			PresentationCategory newCat;
			foreach (SLProductCategory slCat in slCategories)
			{
				// An Id already in catReg reuses that category instead of creating a second one.
				// Its icon, translations and children are then applied to it again.
				if (catReg.ContainsKey(slCat.Id))
				{
					newCat = catReg[slCat.Id];
				}
				else
				{
					newCat = new PresentationCategory(root.Session);
					newCat.Name = slCat.NameEn;
					newCat.QualanexWholesaleLabCategoryId = slCat.Id;
					root.AddChild(newCat);
					catReg.Add(slCat.Id, newCat);
				}

				// Category icons are searched in a "Categories" subfolder before the spreadsheet
				// folder.
				SetIcon(newCat, slCat, "Categories");
				SetTranslations(newCat, slCat);

				CreateChildrenCategories(newCat, slCat.Children);
			}
		}

		//=========================================================================
		Product CreateProduct(Session session, SLProduct slProd)
		{
			//===============================================
			if (slProd.Type.StartsWith("cal"))
			{
				// Type codes are "cal" followed by an optional months-per-page number, an optional
				// "-h" for horizontal and an optional "+1" for a cover. Replace removes every
				// occurrence of "cal".
				String type = slProd.Type.Replace("cal", String.Empty);
				DalvoVikCalendarProduct calendarProduct = new DalvoVikCalendarProduct(session)
				{
					DesignMode = ProductDesignMode.Creative,
					Orientation = ProductOrientation.Vertically
				};

				// For example, "cal1-h+1" leaves "1-h+1", which turns the calendar horizontal and
				// then leaves "1+1".
				if(type.Contains("-h"))
				{
					calendarProduct.Orientation = ProductOrientation.Horizontally;
					type = type.Replace("-h", String.Empty);
				}

				// The cover check runs after "-h" is removed: "1+1" sets IncludeCover and leaves
				// "1", so MonthsPerPage is 1. A plain "cal" leaves "" and gives 12.
				calendarProduct.IncludeCover = type.EndsWith("+1");
				type = type.Replace("+1", String.Empty);

				// A non-numeric remainder makes Int32.Parse throw.
				calendarProduct.MonthsPerPage = type.Length > 0 ? Int32.Parse(type) : 12;

				return calendarProduct;
			}

			if (slProd.Type.StartsWith("gift"))
			{
				// "gift" followed by a page count, such as "gift12", gives a 12-page
				// MultiPageGiftProduct. A bare "gift" falls through to the switch and becomes a
				// GadgetProduct.
				String giftType = slProd.Type.Replace("gift", String.Empty);
				if (giftType.HasContent())
				{
					MultiPageGiftProduct multiGiftProduct = new MultiPageGiftProduct(session)
					{
						Orientation = GadgetProductOrientation.Free,
						DesignMode = ProductDesignMode.Creative
					};

					int numberOfPage = Int32.Parse(giftType);
					multiGiftProduct.NumberOfPages = numberOfPage;

					return multiGiftProduct;
				}
			}

			if (slProd.Type.StartsWith("book"))
			{
				// "book" followed by a page count fixes both the minimum and maximum pages:
				// "book20" gives 20. A bare "book" also ends in the default GadgetProduct.
				String bookType = slProd.Type.Replace("book", String.Empty);
				if (bookType.HasContent())
				{
					QuickBookProduct quickProd = new QuickBookProduct(session){
						DesignMode = ProductDesignMode.Creative
					};

					int numberOfPage = Int32.Parse(bookType);

					quickProd.MinNumberOfPages = numberOfPage;
					quickProd.MaxNumberOfPages = numberOfPage;
					quickProd.NumberOfPagesMode = QuickBookNumberOfPagesMode.Auto;
					quickProd.IsCoverPageDouble = true;
					quickProd.IsInternalPageDouble = true;
					quickProd.TitleOnSpine = true;

					return quickProd;

				}
			}

			// An exact, case-sensitive match on the full type.
			switch (slProd.Type)
			{
				case "print":
					return new PrintProduct(session);
				case "canvas":
					return new CanvasProduct(session);
				case "poster":
					return new PosterProduct(session);
				case "pictureplix":
					return new PictureplixProduct(session);
				case "foldedcard":
					return new FoldedCardPsdProduct(session);
				case "multiphotostand":
					return new MultiPartPhotoStandProduct(session)
					{
						DesignMode = ProductDesignMode.Creative
					};
                // Any unrecognised type becomes a free-orientation gadget.
                default:
                    return new GadgetProduct(session)
                    {
                        Orientation = GadgetProductOrientation.Free
                    };
			}
		}

		//=========================================================================
		private void CreateUsedDirectory()
		{
			// Builds a "_Used" folder beside the spreadsheet, holding copies of the icons and
			// files the products refer to.
			var dirSource = productsFile.Parent;
			var dirDest = productsFile.Parent.GetChildDirectory("_Used", false);
			// Returns as soon as the folder exists, so it is filled only when first created.
			if (dirDest.Exists)
				return;
			dirDest.Require();

			foreach (var icon in container.IconsOfCategories)
			{
				// Category icons go into "_Used/Categories". Product and option icons and required
				// files go into a subfolder named after the product's lab.
				ResampleOrCopy(dirSource.GetChildFile(icon), dirDest.GetChildDirectory("Categories"));
			}

			foreach (var slProd in container.Products)
			{
				List<String> strFiles = new List<String>();

				strFiles.AddRange(slProd.GetCandiateIconFiles());
				strFiles.AddRange(slProd.Options.SelectMany(x => x.GetCandiateIconFiles()).Select(x => x));

				foreach (var file in strFiles)
				{
					ResampleOrCopy(productsFile.Parent.GetChildFile(file), dirDest.GetChildDirectory(slProd.Lab));
				}

				// Required files overwrite existing copies, unlike icons, which ResampleOrCopy
				// skips when already present.
				foreach (var file in slProd.GetRequiredFullFiles())
				{
					if (!StringUtils.IsNullOrEmpty(file))
					{
						var srcFile = dirSource.GetChildFile(file);
						if (srcFile.Exists)
							srcFile.CopyTo(dirDest.GetChildDirectory(slProd.Lab).GetChildFile(file).FullName, true);
					}
				}
			}

		}

		//-------------------------------------------------------------------------
		private FileInfoEx GetFile(String name, String lab)
		{
			// Looks first in the lab's subfolder and then in the spreadsheet's own folder. Returns
			// null when neither file exists.
			var dirSource = productsFile.Parent;

			var list = new List<FileInfoEx>()
			{
				dirSource.GetChildDirectory(lab, false).GetChildFile(name),
				dirSource.GetChildFile(name)
			};

			return list.FirstOrDefault(x => x.Exists);
		}

		//-------------------------------------------------------------------------
		private void ResampleOrCopy(FileInfoEx file, DirectoryInfoEx destDir)
		{
			// Missing sources and existing destinations are both skipped.
			if (file.Exists)
			{
				FileInfoEx destFile = destDir.GetChildFile(file.Name);
				if (!destFile.Exists)
				{
					var resize = ImagingUtils.GetImageSizeInPixel(file.FullName);
					// Images wider than 501 pixels are resized to 500 by 500 and saved. Images 501
					// pixels wide or less are copied unchanged.
					if (resize.Width > 501)
					{
						using (var img = ImagingUtils.OpenImage(file.FullName))
						{
							img.Resize(new System.Windows.Size(500, 500));
							img.Save(destFile.FullName, ImageFileFormat.Any, 90);
						}
					}
					else
						file.CopyThroughtTo(destFile.FullName);
				}
			}
		}

		//=========================================================================
		private void SetFrames(Product product, SLProduct slProd)
		{
			// Frames is a comma-separated list of file names. A new frame category replaces the
			// product's reference on every run.
			if (slProd.Frames.HasContent() && product.SupportsFrames)
			{
				product.FramePresentationCategory = new PresentationCategory(product.Session);

				var files = slProd.Frames.Split(',').Select(x => x.Trim());
				foreach (var extFile in files)
				{
					// Missing files are skipped without logging.
					var fileSource = GetFile(extFile, slProd.Lab);
					if (fileSource != null && fileSource.Exists)
					{
						// The file is copied by name into the repository frames folder,
						// overwriting any existing copy. The source hash becomes the frame's
						// DirectoryName.
						var fileDest = DiLandRepository.Current.FramesDirectory.GetChildFile(extFile);
						fileSource.CopyTo(fileDest.FullName, true);

						product.FramePresentationCategory.AddChild(new StandardProductFrame(product.Session)
						{
							HasToPrepare = true,
							FrameImage = fileDest.Name,
							DirectoryName = fileSource.Hash()
						});
					}
				}
			}

		}

		//-------------------------------------------------------------------------
		void SetIcon(OrderableObject obj, SLItem slItem, String lab)
		{
			// Candidate files are tried in order, and the first existing one becomes the icon
			// before the method returns. If none is found, the icon is left unchanged.
			var strFiles = slItem.GetCandiateIconFiles();

			foreach (var extFile in strFiles)
			{
				var file = GetFile(extFile, lab);
				if (file != null && file.Exists)
				{
					var resize = ImagingUtils.GetImageSizeInPixel(file.FullName);
					if (resize.Width > 501)
					{
						// Oversized icons are cached under "Resampled/<lab>" beside the
						// spreadsheet. A cached copy is reused when present, even if the source
						// has since changed.
						var fileResampled = productsFile.Parent.GetChildDirectory("Resampled").GetChildDirectory(lab).GetChildFile(file.Name);
						if (!fileResampled.Exists)
						{
							using (var img = ImagingUtils.OpenImage(file.FullName))
							{
								img.Resize(new System.Windows.Size(500, 500));
								img.Save(fileResampled.FullName, ImageFileFormat.Any, 90);
							}
						}
						obj.SetIconByFile(fileResampled);
					}
					else
						obj.SetIconByFile(file);

					return;
				}
			}
		}

		//-------------------------------------------------------------------------
		private void SetIDPhotoCardGraphics(Product product, SLProduct slProd)
		{
			// With no graphics listed, nothing changes, whether or not a theme category already
			// exists.
			if (slProd.IDPhotoCardGraphics.IsNullOrEmpty() && product.QuickBookThemePresentationCategory == null)
				return;

			if (slProd.IDPhotoCardGraphics.HasContent() && product.SupportsQuickBookThemes)
			{
				// Existing themes are deleted, so only the single "Default" theme built below
				// remains.
				if (product.QuickBookThemePresentationCategory == null)
					product.QuickBookThemePresentationCategory = new PresentationCategory(product.Session);
				else
					product.QuickBookThemePresentationCategory.Children.ToList().ForEach(x => x.Delete());

				var masterTheme = new QuickBookTheme(product.Session)
				{
					Name = "Default",
					IDPhotoCardGraphicPresentationCategory = new PresentationCategory(product.Session),
					SelectIDPhotoCardGraphicBeforePhotos = true
				};

				product.QuickBookThemePresentationCategory.AddChild(masterTheme);

				// Each listed file that is found is copied into the repository ID photo card
				// graphics folder and added to the theme as a page 1 graphic. Missing files are
				// skipped.
				var files = slProd.IDPhotoCardGraphics.Split(',').Select(x => x.Trim());
				foreach (var extFile in files)
				{
					var fileSource = GetFile(extFile, slProd.Lab);
					if (fileSource != null && fileSource.Exists)
					{
						var fileDest = DiLandRepository.Current.IDPhotoCardGraphicsDirectory.GetChildFile(extFile);
						fileSource.CopyTo(fileDest.FullName, true);

						var graphics = new IDPhotoCardGraphic(product.Session)
						{
							HasToPrepare = true,
							Graphic = fileDest.Name,
							Page = 1,
							DirectoryName = fileSource.Hash()
						};

						masterTheme.IDPhotoCardGraphicPresentationCategory.AddChild(graphics);
					}
				}
			}
		}

		//-------------------------------------------------------------------------
		private void SetPrices(Product p, PriceList priceList, SLProduct slProd, PhotoSource photoSource, bool overwrite)
		{
			// Works on the price collection for the given price list and photo source.
			var prices = p.GetVisibility(priceList, photoSource).Prices;

			// Only an empty collection is filled, unless overwrite is set.
			if (prices.Count == 0 || overwrite)
			{
				// Removed prices are deleted from the database rather than only unlinked.
				prices.DeleteObjectOnRemove = true;

				foreach (ProductPrice pp in prices.ToList())
				{
					prices.Remove(pp);
				}

				ProductPriceType type;

				// The price type follows the first supported mode in this order: per order line,
				// per page, per image.
				if (p.SupportsPricesPerOrderLine)
					type = ProductPriceType.PerOrderLineQuantity;
				else if (p.SupportsPricesPerPage)
					type = ProductPriceType.PerPageQuantity;
				else
					type = ProductPriceType.PerImageQuantity;

				// One price per spreadsheet tier, starting at its FromQuantity with no fixed fee.
				foreach (var slPrice in slProd.Prices)
				{
					prices.Add(new ProductPrice(p.Session)
					{
						FromQuantity = slPrice.FromQuantity,
						FixFee = 0,
						Price = slPrice.Price,
						ProductPriceType = type
					});
				}
			}
		}

		//-------------------------------------------------------------------------
		void SetTranslations(DomainObject obj, SLItem item)
		{
			// English is copied as is; the other languages fall back to an empty string when
			// missing.
			Translation trans = obj.GetOrCreateTranslation("Name");
			trans.English = item.NameEn;
			trans.Italian = StringUtils.OrDefault(item.NameIt, String.Empty);
			trans.German = StringUtils.OrDefault(item.NameDe, String.Empty);
			trans.French = StringUtils.OrDefault(item.NameFr, String.Empty);
			trans.Turkish = StringUtils.OrDefault(item.NameTr, String.Empty);
			trans.Dutch = StringUtils.OrDefault(item.NameNl, String.Empty);
		}

		//-------------------------------------------------------------------------
		protected override void OnInitialize()
		{
			base.OnInitialize();

			// Reads the spreadsheet only if it exists; otherwise container stays null.
			if (this.CanExecute() && this.productsFile.Exists)
				this.container = SLUtils.ReadProductContainer(this.productsFile.FullName);
		}


	}
}
