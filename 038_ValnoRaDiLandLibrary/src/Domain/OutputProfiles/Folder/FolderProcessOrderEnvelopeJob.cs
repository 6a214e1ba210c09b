/*
 * Writes each page of an order envelope into a destination folder as image files, with names and
 * subfolders built from the output profile's templates. CreateOrderDirectory walks every line and
 * its sorted pages; for each page it optionally resolves a per-page subfolder, drops notes and
 * order-detail text files there once, composes the page, picks an extension and copies the result
 * one or more times. ResolveTemplate turns %placeholder% tokens into order, product and customer
 * values. GetFinish and GetTranslated supply the localized paper finish, and WriteProperties fills
 * the detail file by reflection.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using ValnoRa.Base;
using ValnoRa.Base.Imaging;
using ValnoRa.Base.IO;
using ValnoRa.DiLand.Library.Jobs;
using Org.Mentalis.Files;

namespace ValnoRa.DiLand.Library.Domain.OutputProfiles.Folder
{	
	internal class FolderProcessOrderEnvelopeJob : TransferOrderCreationProcessOrderEnvelopeJob
	{		
		public FolderProcessOrderEnvelopeJob(Object orderEnvelopeKey, String destinationDirectory)
			: base(orderEnvelopeKey, destinationDirectory)
		{
		}
				
		protected override void CreateOrderDirectory(OrderEnvelope orderEnvelope, DirectoryInfoEx directory)
		{							
			// The cast assumes the envelope was routed to this job by a folder output profile.
			FolderOutputProfile op = (FolderOutputProfile)orderEnvelope.OutputProfile;
			
			foreach (OrderLine orderLine in orderEnvelope.OrderLinesInThisEnvelope) {				
				foreach (OrderPage orderPage in orderLine.GetSortedPages()) {					
					// Create (if needed) the order directory
					DirectoryInfoEx orderDirectory = directory;										
					// Without a directory template every page lands directly in the destination
					// directory, and no notes or detail files are written.
					if (String.IsNullOrEmpty(op.DirectoryTemplate) == false) {																										
						// Pages that resolve to the same name share one subfolder, so the files
						// below are guarded by Exists checks and written only by the first page
						// that reaches them.
						String orderDirectoryName = ResolveTemplate(op.DirectoryTemplate, orderPage, op.DuplicateForQuantity);
						orderDirectory = directory.GetChildDirectory(orderDirectoryName);	
							
						if (op.SupportsNotes && !String.IsNullOrEmpty(orderEnvelope.Order.Notes)) {
							FileInfoEx notesFile = orderDirectory.GetChildFile(orderEnvelope.Number + ".txt");	
							if (notesFile.Exists == false) {
								File.WriteAllText(notesFile.FullName, orderEnvelope.Order.Notes);
							}
						}
						
						// A failure writing the detail file is logged and swallowed, so the page
						// images are still copied.
						try {
							if (op.IncludeTextFileWithOrderDetails) {
								FileInfoEx nfo = orderDirectory.GetChildFile(orderEnvelope.Number + "_Info.txt");	
								if (nfo.Exists == false) {
									IniReader ini = new IniReader(nfo.FullName);
									WriteProperties(orderEnvelope.Order, ini);
								}
							}	
						} catch (Exception ex) {
							Logger.Error(ex);	
						}
					}											
					
					// Compose the page
					FileInfoEx pageFileInfo = orderPage.Compose();
					
					// Crea il nome del file di destinazione PRIMA di distribuirlo in tutte le directory
					String defaultExtension = ".jpg";
					// The extension stays ".jpg" when the profile forces JPEG or the composed file
					// already has a JPEG header; otherwise it is taken from the file content, and
					// failing that from the original name of the page's single image, if
					// GetSingleOrderLineImageInThisPage returns one.
					if (op.ConvertEverythingToJpeg == false && ImagingUtils.ContainsJpegHeader(pageFileInfo.FullName) == false) {
						String extension = ImagingUtils.GetFileExtensionByContent(pageFileInfo.FullName);						
						if (extension != null) {
							defaultExtension = extension;
						} else {
							OrderLineImage singleOrderLineImage = orderPage.GetSingleOrderLineImageInThisPage();
							if (singleOrderLineImage != null) {
								// Ssempre meglio mantenere l'estensione originale
								defaultExtension = System.IO.Path.GetExtension(singleOrderLineImage.OriginalName);	
							}
						}
					}
					// The template's own extension is replaced by the chosen one, e.g. a resolved
					// "Order12_Photo.png" with a JPEG page becomes "Order12_Photo.jpg".
					String destinationFileName = Path.ChangeExtension(ResolveTemplate(op.FileNameTemplate, orderPage, op.DuplicateForQuantity), defaultExtension);
					// Copia il file nella directory di destinazione
					for (int i = 0; i < orderPage.Quantity; i++) {
						// Crea un nome di file unico e non esistente
						FileInfoEx destinationFileInfo = orderDirectory.GetUniqueChildFile(destinationFileName);
						// With DuplicateForQuantity the loop makes Quantity copies, each under a
						// name from GetUniqueChildFile; otherwise it stops after one copy. A
						// Quantity of 0 copies nothing.
						if(pageFileInfo.Exists)
							pageFileInfo.CopyTo(destinationFileInfo.FullName, true);
						if (op.DuplicateForQuantity == false) {
							// Fa solo la prima volta
							break;
						}
					}
				}
			}
		}
				
		/// <summary>
		/// Undefined gives an empty finish, so %finish% vanishes from names; unlisted paper types
		/// fall back to the enum name.
		/// </summary>
		private String GetFinish(PaperType paperType) {
			switch (paperType) {
				case PaperType.Undefined:
					return String.Empty;
				case PaperType.Glossy:
					return GetTranslated("Lucida", "Glossy");
				case PaperType.Matte:
					return GetTranslated("Opaca", "Matte");
				default:
					return paperType.ToString();
			}
		}
		
		/// <summary>
		/// Any failure reading the current culture falls back to the non-Italian value.
		/// </summary>
		private String GetTranslated(String italianValue, String defaultValue) {
			try {
				if (Thread.CurrentThread.CurrentCulture.TwoLetterISOLanguageName.Equals("it", StringComparison.OrdinalIgnoreCase)) {
					return italianValue;
				} 
			} catch {
			}
			return defaultValue;
		}
		
		/// <summary>
		/// Replaces each %token% in the template with order data and returns the trimmed result.
		/// When products carry per-line prices, the %product% text gets a suffix: Ln is a letter
		/// from the line's index (0 is 'A', 2 is 'C'), added only if the same product object
		/// appears on more than one line, and Qty is the line quantity unless %order_qty% already
		/// shows it, e.g. " - Ln_C Qty_3".
		/// </summary>
		private String ResolveTemplate(String template, OrderPage page, Boolean duplicateForQuantity) {			
			Settings settings = Settings.GetSettings(page.Session);
			
			Dictionary<String, Object> propertiesToAdd = new Dictionary<String, Object>();
			
			Product product = page.OrderLine.Product;
			// When each copy becomes its own file, every file stands for one unit, so %qty% is 1;
			// otherwise it shows the page quantity.
			int qtyToReplace = duplicateForQuantity ? 1 : page.Quantity;
			if (product.SupportsPricesPerOrderLine) {
				Int32 productCount = page.OrderLine.Order.Lines.Count(x => object.ReferenceEquals(x.Product, product));
				if (productCount > 1) {
					Int32 orderLineIndex = page.OrderLine.Order.Lines.IndexOf(page.OrderLine);
					if (orderLineIndex >= 0) {
						propertiesToAdd["Ln"] = (Char)(65 + orderLineIndex);
					}
				}
				if (template.Contains("%order_qty%") == false) {
					propertiesToAdd["Qty"] = page.OrderLine.Quantity;
				}
			}
			
			var suffix = propertiesToAdd.Count > 0 ? " - " + String.Join(" ", propertiesToAdd.Select(x => x.Key + "_" + x.Value.ToString())) : String.Empty;

			template = template.Replace("%date%", page.OrderLine.Order.Date.ToString("yyyy-MM-dd"));
			template = template.Replace("%order%", page.OrderLine.OrderEnvelope.Number);
			template = template.Replace("%enduser%", page.OrderLine.Order.PurgedEndUserName);
			
			if (StringUtils.HasContent(page.OrderLine.SolnovexProductNameInCentimetersOrInches)) {
			    template = template.Replace("%product%", PathUtils.GetPurgedFileName(page.OrderLine.SolnovexProductNameInCentimetersOrInches + page.OrderLine.GetProductOptionsSuffix(null) + suffix));
			}
			// The second %product% replace only has an effect when the name in centimeters or
			// inches was empty and the first replace was skipped.
			template = template.Replace("%product%", PathUtils.GetPurgedFileName(page.OrderLine.Product.Name + page.OrderLine.GetProductOptionsSuffix(null) + suffix));
			template = template.Replace("%channel%",  StringUtils.OrDefault(PathUtils.GetPurgedFileName(page.OrderLine.OutputProfileChannel.Name), ""));
			template = template.Replace("%finish%",  StringUtils.OrDefault(GetFinish(page.OrderLine.PaperType), ""));
			template = template.Replace("%crop%", page.UniformToFill ? "FILL" : "FIT");
			template = template.Replace("%filename%", Path.GetFileNameWithoutExtension(page.FileName));
			// Padded forms differ only in width: a quantity of 7 gives "7", "07" and "007".
			template = template.Replace("%qty%", Convert.ToString(qtyToReplace));
			template = template.Replace("%qty2%", qtyToReplace.ToString("00"));
			template = template.Replace("%qty3%", qtyToReplace.ToString("000"));			
			template = template.Replace("%order_qty%", Convert.ToString(page.OrderLine.Quantity));			
			template = template.Replace("%shopcode%", StringUtils.OrDefault(page.OrderLine.Order.ShopCode, ""));
			template = template.Replace("%computerid%", StringUtils.OrDefault(settings.ComputerId, ""));
			template = template.Replace("%email%", StringUtils.OrDefault(StringUtils.PurgeFileName(page.OrderLine.Order.EndUserEmail, '_'), ""));
			template = template.Replace("%phone%", StringUtils.OrDefault(StringUtils.PurgeFileName(page.OrderLine.Order.EndUserPhone, '_'), ""));
			template = template.Replace("%card%", StringUtils.OrDefault(StringUtils.PurgeFileName(page.OrderLine.Order.EndUserCard, '_'), ""));
			
			return template.Trim();			
		}
		
		/// <summary>
		/// Writes each readable value-type or string property that carries a GenericXmlAttribute
		/// into the "Order" section, keyed by the attribute's name or, if that is empty, the
		/// property name. Empty values are skipped.
		/// </summary>
		private void WriteProperties(Order order, IniReader ini)
		{
			foreach (PropertyInfo p in order.GetType().GetProperties()) {
				if (p.CanRead) {
					if (p.PropertyType.IsValueType || p.PropertyType == typeof(String)) {
						Object[] attributes = p.GetCustomAttributes(typeof(GenericXmlAttribute), false);
						if (attributes == null) {
							continue;
						}
						
						GenericXmlAttribute xmlAttribute = attributes.FirstOrDefault() as GenericXmlAttribute;
						if (xmlAttribute == null) {
							continue;
						}
						
						Object value = p.GetValue(order, null);
						if (value == null) {
							value = String.Empty;
						}						
						String stringValue = Convert.ToString(value);
						if (stringValue.HasContent()) {
							ini.Write("Order", xmlAttribute.Name.OrDefault(p.Name), stringValue);
						}						
					}
				}
				ini.Write("Order", "Price", order.Price.ToString("C"));
			}
		}		
	}
}
