using System;
using System.IO;
using System.Linq;
using System.Xml;
using DevExpress.Xpo;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.DiLand.Library.Domain.OutputProfiles.Lannelix;
using ValnoRa.DiLand.Library.Domain.OutputProfiles.OrderManagerLanrenex;
using ValnoRa.Base.IO;
using ValnoRa.Base.Jobs;

namespace ValnoRa.DiLand.Library.Jobs
{
	public class ImportDataFromLanrenexZeroJob : Job
	{
		public ImportDataFromLanrenexZeroJob(string configDirectoryFullName)
		{
			this.configDirectory = new DirectoryInfoEx(configDirectoryFullName, false);

			// A path pointing at the "zero" folder is redirected to its "config" child; the name
			// match is case-sensitive.
			if (this.configDirectory.Exists && this.configDirectory.Name.Equals("zero"))
			{
				this.configDirectory = this.configDirectory.GetChildDirectory("config", false);
			}
		}

		public override bool CancellationSupported
		{
			get
			{
				return false;
			}
		}

		public override bool ProgressSupported
		{
			get
			{
				return false;
			}
		}

		protected override void OnExecute()
		{
			var orderManagerChannelTypes = new[] { "prints", "passport", "obook" };
			var lannelixChannelDevices = new[] { "lannelixlab" };

			var formatsFile = this.configDirectory.GetChildFile("formats.ini");
			var layoutFile = this.configDirectory.GetChildFile("layout.ini");
			var outputDir = this.configDirectory.GetChildDirectory("output", false);

			// Both INI files are required; without either the job exits without touching the
			// database.
			if (!formatsFile.Exists || !layoutFile.Exists)
			{
				return;
			}

			var formatsIni = new Org.Mentalis.Files.IniReader(formatsFile.FullName);
			var layoutIni = new Org.Mentalis.Files.IniReader(layoutFile.FullName);

			//Mi tengo il mapping tra nome del formato e prodotto appena creato, per aggiungerli dopo nella speciale presentation category
			var productsByFormatName = new System.Collections.Generic.Dictionary<string, Product>();

			//Mi prendo tutti i formatName che hanno GuiVisible = TRUE nel layout
			var allLayoutProducts = this.GetAllLayoutProducts(layoutIni);

			//Mi prendo l'id del prodotto di default di OrderManagerLanrenex
			var defaultLayoutProduct = layoutIni.ReadString("PrintLayout", "idDefault", null);

			// Everything up to CommitChanges goes through this unit of work, so nothing is saved
			// if an exception occurs earlier.
			var session = new UnitOfWork();

			#region Setting.IdDealerNumber

			//Mi prendo l'eventuale IdDealer di Lannelix e lo salvo se ho un idDealer corrente vuoto
			var lannelixLabIniFile = outputDir.GetChildFile("LannelixLab.ini");
			if (lannelixLabIniFile.Exists)
			{
				var lannelixLabIni = new Org.Mentalis.Files.IniReader(lannelixLabIniFile.FullName);
				var idDealerNumber = lannelixLabIni.ReadString("device", "dealernumber", null);
				if (!string.IsNullOrEmpty(idDealerNumber))
				{
					var settings = new XPCollection<LannelixOutputProfile>(session).FirstOrDefault();
					if (settings != null)
					{
						// The dealer number from LannelixLab.ini fills only an empty value; one
						// already set is never overwritten, and nothing happens if no Lannelix
						// profile exists.
						if (string.IsNullOrEmpty(settings.DealerNumber))
						{
							settings.DealerNumber = idDealerNumber;
						}
					}
				}
			}

			#endregion

			//Prendo o genero il file di output profile per OrderManagerLanrenex
			ValnoRa.DiLand.Library.Domain.OutputProfiles.OrderManagerLanrenex.OrderManagerLanrenexOutputProfile outputProfile = this.GetDefaultOutputProfile(session);

			//Aggiorno e popolo i channel
			outputProfile.GenerateChannels(formatsFile);

			//Mi itero la sessione del formats.ini
			foreach (string formatName in formatsIni.GetSectionNames())
			{
				//Mi prendo il FormatType
				var formatType = formatsIni.ReadString(formatName, "FormatType", string.Empty).ToLower();

				//Se non l'ho trovato o è presente ed è un type che mi piace...
				if (string.IsNullOrEmpty(formatType) || orderManagerChannelTypes.Contains(formatType))
				{
					var outputDevice = formatsIni.ReadString(formatName, "Device", null);
					var outputFile = formatsIni.ReadString(formatName, "Output_profile", null);

					//Se non ho trovato le info di esportazione degli ordini => Non mi serve importarlo
					if (!string.IsNullOrEmpty(outputDevice) &&
						!string.IsNullOrEmpty(outputFile) &&
						!lannelixChannelDevices.Contains(outputDevice.ToLower()))
					{
						var widthInMm = formatsIni.ReadInteger(formatName, "DimW", 0);
						var heightInMm = formatsIni.ReadInteger(formatName, "DimH", 0);

						//La dimensione mi serve per tutti i formati. Senza non posso produrre il formato, quindi skippo
						if (widthInMm != 0 && heightInMm != 0)
						{
							//Il formato è deve essere visibile (in caso di quelli di vendita significa che non è in vendita)
							var isVisible = allLayoutProducts.Contains(formatName);
							var isGuiVisible = formatsIni.ReadString(formatName, "GuiVisible", "FALSE").Equals("TRUE", StringComparison.OrdinalIgnoreCase);
							// A format needs both to appear in a layout section and to have
							// GuiVisible TRUE; either alone is not enough.
							if (isVisible && isGuiVisible)
							{
								//Mi prendo il canale di esportazione associato (devo dare pe scontato che esista, l'ho appena creato prima...)
								ValnoRa.DiLand.Library.Domain.OutputProfileChannel outputChannel = outputProfile.Channels.FirstOrDefault(x => x.Name.Equals(formatName, StringComparison.OrdinalIgnoreCase));
								if (outputChannel != null)
								{
									Product product = this.CreateLanrenexProduct(session, formatsIni, formatName, formatType);
									if (product != null)
									{
										product.Name = formatsIni.ReadString(formatName, "ShortD", formatName);
										product.Description = formatsIni.ReadString(formatName, "LongD", formatName);

										product.DefaultOutputProfileChannel = outputChannel;

										// Add throws on a duplicate key; a section name repeated
										// differing only by case reaches here only if the INI
										// reader returns it twice.
										productsByFormatName.Add(formatName, product);

										//Cerco eventuale immagine da associare al product
										var imgPath = formatsIni.ReadString(formatName, "Image", null);
										if (imgPath != null)
										{
											var imgFile = new FileInfoEx(imgPath);
											if (imgFile.Exists)
											{
												product.SetIconByFile(imgFile);
											}
										}

										//Se ho il FixFee lo mantengo e lo uso per ogni visibility
										decimal fixFee = 0;
										bool fixFeeEnabled = formatsIni.ReadString(formatName, "FixFeeEnabled", "FALSE").Equals("TRUE", StringComparison.OrdinalIgnoreCase);
										if (fixFeeEnabled)
										{
											// XmlConvert parses with invariant culture, so "1.50"
											// is read as 1.5 whatever the kiosk's locale; a comma
											// decimal throws.
											fixFee = XmlConvert.ToDecimal(formatsIni.ReadString(formatName, "FixFee", "0"));
										}

										//Prendo/Creo la product visibility di LanrenexZero e gli associo i prezzi
										var visibility = product.GetVisibility(ValnoRa.DiLand.Library.Domain.Settings.GetSettings(session).DefaultPriceList, PhotoSource.EndUserPhotos);
										if (visibility != null)
										{
											visibility.Visible = true;
											// Up to five price tiers are read, each enabled unless
											// its flag says otherwise, so a format with no Price
											// keys gets five tiers at quantity 0 and price 0.
											for (var j = 1; j <= 5; j++)
											{
												bool priceEnabled = formatsIni.ReadString(formatName, string.Format("Price_{0}_enabled", j), "TRUE").Equals("TRUE", StringComparison.OrdinalIgnoreCase);
												if (priceEnabled)
												{
													var priceFromQuantity = formatsIni.ReadInteger(formatName, string.Format("Price_{0}_from", j), 0);
													var priceValue = XmlConvert.ToDecimal(formatsIni.ReadString(formatName, string.Format("Price_{0}_value", j), "0"));

													var productPrice = new ProductPrice(product.Session)
																			{
																				FromQuantity = priceFromQuantity,
																				Price = priceValue,
																				FixFee = fixFee,
																				ProductPriceType =
																					ProductPriceType.
																					PerPageQuantity
																			};
													visibility.Prices.Add(productPrice);
												}
											}
										}
									}
								}
							}
						}
					}
				}
			}

			//Imposto il default print product
			{
				Product defaultLayoutProductObject;
				// The default product is marked only if the id from PrintLayout matches a format
				// actually imported in this run.
				if (!String.IsNullOrEmpty(defaultLayoutProduct) && productsByFormatName.TryGetValue(defaultLayoutProduct, out defaultLayoutProductObject))
				{
					defaultLayoutProductObject.IsDefaultPrintProduct = true;
				}
			}

			//Aggiungo i prodotti alla presentation category
			this.AddToSpecialPresentationCategory(layoutIni, productsByFormatName, "PrintEnlargeLayout", SpecialPresentationCategory.LargePrints);

			//Salvo tutto
			session.CommitChanges();

			#region Rigenerazione categorie

			// Category regeneration reads the committed settings in a fresh session, so it must
			// run after CommitChanges.
			using (var internalSession = new Session())
			{
				ValnoRa.DiLand.Library.Domain.PresentationCategory settingPresentationCategory = ValnoRa.DiLand.Library.Domain.Settings.GetSettings(internalSession).DefaultProductPresentationCategory;
				new Jobs.RegenerateProductCategoriesJob(settingPresentationCategory.Oid).Execute();
			}

			#endregion
		}

		/// <summary>
		/// Associa i product appena ottenuti (in base al layoutIni) e dei category id, alla special presentation category id.
		/// </summary>
		private void AddToSpecialPresentationCategory(Org.Mentalis.Files.IniReader layoutIni, System.Collections.Generic.Dictionary<string, Product> productsByFormatName, string sectionName, SpecialPresentationCategory category)
		{
			Product product;
			foreach (var formatName in this.GetLayoutProducts(layoutIni, sectionName))
			{
				if (productsByFormatName.TryGetValue(formatName, out product))
				{
					product.SpecialPresentationCategory = category;
				}
			}
		}

		/// <summary>
		/// Crea il product.
		/// </summary>
		private Product CreateLanrenexProduct(Session session, Org.Mentalis.Files.IniReader formatsIni, string formatName, string formatType)
		{
			switch (formatType)
			{
				case "prints":
				case "":
					// An empty FormatType falls here too, matching the earlier rule that treats it
					// as prints.
					return new ValnoRa.DiLand.Library.Domain.Products.PrintProduct(session);

				case "passport":
					return new ValnoRa.DiLand.Library.Domain.Products.PassportPhotoProduct(session)
					{
						Rows = 2,
						Columns = formatsIni.ReadInteger(formatName, "NumImagesPassport", 6) / 2,
						FaceHeightInMm = formatsIni.ReadInteger(formatName, "DimHovale1", 0),
						HeightInMm = formatsIni.ReadInteger(formatName, "DimHpassport", 0),
						WidthInMm = formatsIni.ReadInteger(formatName, "DimWpassport", 0),
						Orientation = ProductOrientation.Horizontally
					};

				// Any other type yields no product, and the caller skips the format.
				default:
					return null;
			}
		}

		/// <summary>
		/// Mi prendo tutti i format names di tutti i prodotti di lanrenex zero.
		/// </summary>
		private System.Collections.Generic.ICollection<string> GetAllLayoutProducts(Org.Mentalis.Files.IniReader layoutIni)
		{
			//Mi ricordo i prodotti già aggiunti per non fare duplicati
			var productsAlreadyAdded = new System.Collections.Generic.HashSet<string>();

			//Mi vedo quali sono le section da "visitare"
			System.Collections.Generic.List<string> productSections = new System.Collections.Generic.List<string>();

			//Pickup time
			if (layoutIni.ReadString("PrintPickupTime", "enabled", "TRUE").Equals("TRUE", StringComparison.OrdinalIgnoreCase))
			{
				//Mi prendo quelli impostati come "Disponibili nelle fasce orarie"
				for (var i = 0; i < 100; i++)
				{
					var sectionName = layoutIni.ReadString("PrintPickupTime", "id" + i, string.Empty);
					if (!string.IsNullOrEmpty(sectionName))
					{
						productSections.Add("PrintLayout_" + sectionName);
					}
				}
			}
			//Non ci sono sections impostate (può essere che l'utente non le stia usando)
			if (productSections.Count == 0)
			{
				//Mi imposto direttamente tutti i formati (anche quelli di vendita, ma non mi interessano quelli)
				productSections.AddRange(layoutIni.GetSectionNames().Cast<string>());
			}

			//Scorro tutte le productSections e mi prendo gli id[0 - 100]
			foreach (var productSection in productSections)
			{
				for (var i = 0; i < 100; i++)
				{
					var formatName = layoutIni.ReadString(productSection, "id" + i, string.Empty);
					if (!string.IsNullOrEmpty(formatName))
					{
						//Mi ricordo di aggiungere a quelli da ritornare
						if (!productsAlreadyAdded.Contains(formatName))
						{
							productsAlreadyAdded.Add(formatName);
						}
					}
				}
			}

			// A set, so a format listed in several sections counts once.
			return productsAlreadyAdded;
		}

		/// <summary>
		/// Mi prendo il primo output profile se esiste, altrimenti lo creo.
		/// </summary>
		private ValnoRa.DiLand.Library.Domain.OutputProfiles.OrderManagerLanrenex.OrderManagerLanrenexOutputProfile GetDefaultOutputProfile(Session session)
		{
			//Mi prendo il primo file di export xml, se non ne trovo uno lo creo vuoto
			var outputProfile = new XPCollection<OrderManagerLanrenexOutputProfile>(session).FirstOrDefault();
			// Only the first existing profile is reused; a new one is created in the session and
			// saved by the caller's commit.
			if (outputProfile == null)
			{
				outputProfile = new OrderManagerLanrenexOutputProfile(session);
			}

			return outputProfile;
		}

		/// <summary>
		/// Mi prendo la liste degli elementi di una section.
		/// </summary>
		private System.Collections.Generic.ICollection<string> GetLayoutProducts(Org.Mentalis.Files.IniReader layoutIni, string sectionName)
		{
			// Unlike the full scan, this list keeps duplicates and order; assigning the category
			// twice is harmless.
			var productsAlreadyAdded = new System.Collections.Generic.List<string>();
			for (var i = 0; i < 100; i++)
			{
				var formatName = layoutIni.ReadString(sectionName, "id" + i, null);
				if (!string.IsNullOrEmpty(formatName))
				{
					productsAlreadyAdded.Add(formatName);
				}
			}

			return productsAlreadyAdded;
		}

		/// <summary>
		/// Directory di configurazione di LanrenexZero.
		/// </summary>
		private readonly DirectoryInfoEx configDirectory;
	}
}
