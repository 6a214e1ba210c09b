/*
 * Exports an order by copying each line's prepared image into a subfolder under a base folder,
 * built from a placeholder pattern. It can rotate each image first and can mark the last file of
 * each folder with an _END suffix. The constructor reads every setting once, each with a
 * DefaultValues fallback. For each line, ExportOrder calls Prepare, ApplyRotationType,
 * GetProductFolder and the copy loop, and records the folders used for AppendEndToFiles. Missing
 * source files don't stop the export; after every line is handled they are reported by a single
 * exception.
 */
using System;
using System.Collections;
using System.IO;
using Atalasoft.Imaging;
using Atalasoft.Imaging.Codec;
using Atalasoft.Imaging.ImageProcessing.Transforms;
using DevExpress.Xpo;
using ValnoRa.Common;
using ValnoRa.DiLand.Domain;

namespace ValnoRa.DiLand.OutputProfiles.Folder
{
	/// <summary>
	/// Summary description for FolderOutputProfile.
	/// </summary>
	public sealed class DefaultValues
	{
		public const string Folder = @"C:\Minilab";
		/// <summary>
		/// The default pattern gives three levels: the order date, then the acquisition order
		/// number and name joined by a hyphen, then the product description.
		/// </summary>
		public const string Pattern = @"%data%\%numa%-%nome%\%desclavo%";
		public const bool QuantityOnFileName = true;
		public const bool IgnoreAutoCorrection = false;
		public const bool IgnoreFitAndFill = false;
		public const bool AppendEnd = false;
		public const int RotationType = 0;
		public const bool DefaultDisplayFill = true;
		public const bool QuantityOnFileNameAtEnd = false;

		private DefaultValues()
		{
		}
	}

	[OutputProfile(typeof(FolderOutputProfileDescriptor))]
	public class FolderOutputProfile : OutputProfile
	{
		private string folder;
		private string pattern;
		private bool quantityOnFileName;
		private bool ignoreAutoCorrection;
		private bool ignoreFitAndFill;
		private bool appendEnd;
		private int rotationType;
		private bool defaultDisplayFill;
		private bool quantityOnFileNameAtEnd;

		public FolderOutputProfile(string name, Hashtable customProperties) : base (name, customProperties)
		{
			// Each key must match a property name that FolderOutputProfileDescriptor publishes; a
			// key missing from the table yields the DefaultValues constant.
			folder = DictionaryHelper.GetString(customProperties, "Folder", DefaultValues.Folder);
			pattern = DictionaryHelper.GetString(customProperties, "Pattern", DefaultValues.Pattern);
			quantityOnFileName = DictionaryHelper.GetBoolean(customProperties, "QuantityOnFileName", DefaultValues.QuantityOnFileName);
			ignoreAutoCorrection = DictionaryHelper.GetBoolean(customProperties, "IgnoreAutoCorrection", DefaultValues.IgnoreAutoCorrection);
			ignoreFitAndFill = DictionaryHelper.GetBoolean(customProperties, "IgnoreFitAndFill", DefaultValues.IgnoreFitAndFill);
			appendEnd = DictionaryHelper.GetBoolean(customProperties, "AppendEnd", DefaultValues.AppendEnd);
			rotationType = DictionaryHelper.GetInteger(customProperties, "RotationType", DefaultValues.RotationType);
			defaultDisplayFill = DictionaryHelper.GetBoolean(customProperties, "DefaultDisplayFill", DefaultValues.DefaultDisplayFill);
			quantityOnFileNameAtEnd = DictionaryHelper.GetBoolean(customProperties, "QuantityOnFileNameAtEnd", DefaultValues.QuantityOnFileNameAtEnd);
		}


		#region Methods

		private string GetShopName(OrderLine line)
		{
			string shopName = line.AcquisitionOrder.ShopName;
			// A shop name rejected by CommonHelper.IsValidString is written into the path as the
			// literal text NULL.
			if (!CommonHelper.IsValidString(shopName))
			{
				shopName = "NULL";
			}
			return shopName;
		}


		/// <summary>
		/// Builds the destination folder by plain text replacement, inserting values as they are,
		/// so a backslash inside a value adds a folder level. With the default pattern, order
		/// number 42 and name Demo, the middle segment becomes 42-Demo. Unknown placeholders stay
		/// in the path literally, and a rooted pattern makes Path.Combine drop the base folder.
		/// </summary>
		private string GetProductFolder(string folder, string pattern, OrderLine line)
		{
			string productFolder = pattern;
			// Placeholders are replaced in this order; "%desc%" runs before "%desclavo%" but does
			// not match inside it, since "%desc" is followed there by "l", not "%".
			productFolder = productFolder.Replace("%shop%", GetShopName(line));
			productFolder = productFolder.Replace("%numa%", System.Convert.ToString(line.AcquisitionOrder.OrderNumber));
			productFolder = productFolder.Replace("%numl%", System.Convert.ToString(line.WorkingOrder.OrderNumber));
			productFolder = productFolder.Replace("%nome%", line.AcquisitionOrder.OrderName);
			productFolder = productFolder.Replace("%desc%", line.AcquisitionOrder.Description);
			productFolder = productFolder.Replace("%data%", line.AcquisitionOrder.OrderDate.ToString("yyyy-MM-dd"));
			productFolder = productFolder.Replace("%ora%", line.AcquisitionOrder.OrderDate.ToString("HH.mm"));
			productFolder = productFolder.Replace("%codlavo%", line.Product.Code);
			productFolder = productFolder.Replace("%desclavo%", line.Product.Description);
			productFolder = productFolder.Replace("%tipolavo%", line.AcquisitionOrder.ProductType.ToString());
			productFolder = productFolder.Replace("%qta%", line.Quantity.ToString());
			productFolder = productFolder.Replace("%gadgetcolor%", line.AcquisitionOrder.CompositionGadgetColor);
			productFolder = productFolder.Replace("%gadgetsize%", line.AcquisitionOrder.CompositionGadgetSize);
			productFolder = productFolder.Replace("%gadgeteffect%", line.AcquisitionOrder.CompositionGadgetEffect);
			productFolder = productFolder.Replace("%gadgetgraphic%", line.AcquisitionOrder.CompositionGadgetGraphics);
			return Path.Combine(folder, productFolder);
		}


		/// <summary>
		/// Maps each decimal digit to a letter counting up from a, with 0 as a and 9 as j, giving
		/// letter-only suffixes for duplicate names. For example 12 becomes bc and 10 becomes ba.
		/// It expects a non-negative value.
		/// </summary>
		private string ConvertNumberToSpecialString(int val)
		{
			string s = string.Empty;
			int baseVal = (int)'a' - 0; // devono corrispondere a 0 i caratteri che corrispondono all'inizio dei numeri
			char ch;
			int unicodeVal, newVal;
			string valStr = val.ToString();
			for(int i = 0; i < valStr.Length; i++)
			{
				ch = valStr[i];
				unicodeVal = int.Parse(ch.ToString()); // questo andrà in alfabeto
				newVal = baseVal + unicodeVal;
				s += (char)newVal;
			}
			return s;
		}

		public override void ExportOrder(DevExpress.Xpo.Session session, string orderId)
		{
			// non posso lanciare l'eccezione subito perchè poi non farei il giro di tutti gli ordini
			bool noFoundedFiles = false;

			Order order = session.GetObjectByKey(typeof (Order), new Guid(orderId)) as Order;
			if (order != null)
			{
				// Holds each distinct product folder once, in order of first use; only
				// AppendEndToFiles reads it.
				ArrayList createdFolders = new ArrayList();
				foreach (OrderLine line in order.GetOrderLines())
				{
					string src = line.Prepare();

					// Rotazioni
					if (rotationType > 0)
					{
						// Rewrites the prepared file in place, taking the wanted orientation from
						// order.Product.
						ApplyRotationType(src, order.Product);
					}

					string pFolder = GetProductFolder(folder, pattern, line);
					if (!createdFolders.Contains(pFolder))
					{
						createdFolders.Add(pFolder);
					}

					CommonHelper.CreateDirectoryIfNeed(pFolder);
					string dst = Path.Combine(pFolder, line.OrigFileName);

					if (quantityOnFileName)
					{
						string oFilename = line.OrigFileName;
						// With Quantity 5 and original name img.jpg this yields 005-img.jpg, or
						// img-005.jpg when QuantityOnFileNameAtEnd is set. The {0:000} format pads
						// to three digits.
						string format = quantityOnFileNameAtEnd ? "{1}-{0:000}{2}" : "{0:000}-{1}{2}";
						dst = Path.Combine(pFolder, string.Format(format, line.Quantity, Path.GetFileNameWithoutExtension(oFilename), Path.GetExtension(oFilename)));
					}

					// sotto estensione ci copio tante copie quante sono le quantità da stampare...
					for (int i = 0; i < line.Quantity; i++)
					{
						if (quantityOnFileName && i > 0)
						{
							// sotto l'opzione quantityOnFileName copio il file una sola volta
							break;
						}

						string dstTmp = dst;
						// Picks the first free name by adding a hyphen and a letter suffix to dst:
						// if img.jpg exists, img-b.jpg is tried, then img-c.jpg. This also names
						// the second and later copies of the same line, and files left by earlier
						// exports count as taken.
						if (File.Exists(dstTmp))
						{
							int count = 1;
							string ext;
							do
							{
								ext = string.Format("{0}-{1}{2}", Path.GetFileNameWithoutExtension(dst), ConvertNumberToSpecialString(count), Path.GetExtension(dst));
								count++;
								dstTmp = Path.Combine(pFolder, ext);
							} while (File.Exists(dstTmp));
						}
						
						// A missing source only sets the flag, so later lines and AppendEnd still
						// run before the exception is thrown, and files already copied stay in
						// place.
						if (File.Exists(src))
							File.Copy(src, dstTmp, true);
						else
							noFoundedFiles = true;
						
					}
				}

				if (appendEnd)
				{
					AppendEndToFiles(createdFolders);
				}
			}

			if (noFoundedFiles)
				throw new Exception("File mancanti.");
		}

		/// <summary>
		/// Rotates by 90 degrees when the image's landscape state differs from the wanted one, then
		/// saves over path as JPEG. RotationType 2 wants portrait, and 3 wants landscape only when
		/// the product's Width exceeds its Height. Any other positive value wants landscape, so a
		/// 1200x1800 image is rotated; a square counts as portrait.
		/// </summary>
		private void ApplyRotationType(string path, Product p)
        {
            // imposto clockwise true così l'orientamento sarà orizz/vert
            bool clockwise = true;
			switch (rotationType)
			{
                case 2:
					clockwise = false;
					break;
                case 3:
                    clockwise = p.Width > p.Height;
					break;
			}

			AtalaImage image = new AtalaImage(path);
			try
			{
				if (clockwise != image.Width > image.Height)
				{
					RotateCommand command = new RotateCommand(90);
					AtalaImage rotated = command.ApplyToImage(image);
					// ApplyToImage may return the same instance, so the original is disposed only
					// when it differs. The finally block disposes whichever image is current, so
					// no image is disposed twice.
					if (!object.ReferenceEquals(rotated, image))
					{
						image.Dispose();
					}
					image = rotated;
					image.Save(path, new JpegEncoder(Settings.Current.JpegQuality), null);
				}
			}
			finally
			{
				image.Dispose();
				image = null;
				CommonHelper.CollectGC();
			}
        }

		/// <summary>
		/// For each existing folder, renames the last entry of the Directory.GetFiles array with an
		/// _END suffix. The listing covers every file in the folder, including files from earlier
		/// exports; empty folders are skipped.
		/// </summary>
		private void AppendEndToFiles(IList folders)
		{
			string[] files;
			string ultimo, nuovo;
			foreach (string folder in folders)
			{
				if (Directory.Exists(folder))
				{
					files = Directory.GetFiles(folder);
					if (files != null && files.Length > 0)
					{
						ultimo = files[files.Length - 1]; // il dir.getfiles me lo da ordinato 
						
						nuovo = CommonHelper.AppendSuffixToFileName(ultimo, "_END");
						File.Move(ultimo, nuovo);
					}
				}
			}
		}


		/// <summary>
		/// Returns the same fixed list whatever the path. Arguments follow the Kodak profile's
		/// order: name, horizontal and vertical dpi, then height and width in millimetres; 10x15 is
		/// 254 dpi at 100 by 150 mm.
		/// </summary>
		public override ValnoRa.DiLand.ProfileProductInfo[] GetProfileProducts(string path)
		{
			return new ProfileProductInfo[] {
				new ProfileProductInfo("7x10", 254, 254, 70, 100),
				new ProfileProductInfo("8x10", 254, 254, 80, 100),
				new ProfileProductInfo("9x13", 254, 254, 90, 130),
				new ProfileProductInfo("10x13", 254, 254, 100, 130),
				new ProfileProductInfo("10x15", 254, 254, 100, 150),
				new ProfileProductInfo("11x15", 254, 254, 110, 150),
				new ProfileProductInfo("11x16", 254, 254, 110, 160),
				new ProfileProductInfo("12x16", 254, 254, 120, 160),
				new ProfileProductInfo("12x18", 254, 254, 120, 180),
				new ProfileProductInfo("13x17", 254, 254, 130, 170),
				new ProfileProductInfo("13x18", 254, 254, 130, 180),
				new ProfileProductInfo("13x19", 254, 254, 130, 190),
				new ProfileProductInfo("14x19", 254, 254, 140, 190),
				new ProfileProductInfo("15x20", 254, 254, 150, 200),
				new ProfileProductInfo("15x22", 254, 254, 150, 220),
				new ProfileProductInfo("15x23", 254, 254, 150, 230),
				new ProfileProductInfo("19x25", 254, 254, 190, 250),
				new ProfileProductInfo("20x20", 254, 254, 200, 200),
				new ProfileProductInfo("20x25", 254, 254, 200, 250),
				new ProfileProductInfo("20x27", 254, 254, 200, 270),
				new ProfileProductInfo("20x30", 254, 254, 200, 300),
				new ProfileProductInfo("23x30", 254, 254, 230, 300),
				new ProfileProductInfo("24x24", 254, 254, 240, 240),
				new ProfileProductInfo("24x30", 254, 254, 240, 300),
				new ProfileProductInfo("24x32", 254, 254, 240, 320),
				new ProfileProductInfo("24x36", 254, 254, 240, 360),
				new ProfileProductInfo("25x20", 254, 254, 250, 200),
				new ProfileProductInfo("25x34", 254, 254, 250, 340),
				new ProfileProductInfo("25x38", 254, 254, 250, 380),
				new ProfileProductInfo("30x20", 254, 254, 300, 200),
				new ProfileProductInfo("30x30", 254, 254, 300, 300),
				new ProfileProductInfo("30x40", 254, 254, 300, 400),
				new ProfileProductInfo("30x45", 254, 254, 300, 450),
				new ProfileProductInfo("35x35", 254, 254, 350, 350),
				new ProfileProductInfo("40x40", 254, 254, 400, 400),
				new ProfileProductInfo("40x50", 254, 254, 400, 500),
				new ProfileProductInfo("40x60", 254, 254, 400, 600),
				new ProfileProductInfo("50x50", 254, 254, 500, 500),
				new ProfileProductInfo("50x60", 254, 254, 500, 600),
				new ProfileProductInfo("50x70", 254, 254, 500, 700),
				new ProfileProductInfo("50x75", 254, 254, 500, 750)
			};
		}


		public override bool PrintNow()
		{
			return false; // disabilito quindi la possibilità di stampare da altre icone ecc
		}


		/// <summary>
		/// Supporta fit and fill
		/// </summary>
		public override bool SupportsFitAndFill()
		{
			// Returns the IgnoreFitAndFill setting unchanged, and SupportsAutoColor does the same
			// with IgnoreAutoCorrection.
			return ignoreFitAndFill;
		}


		public override bool SupportsAutoColor()
		{
			return ignoreAutoCorrection;
		}


		public override bool DefaultDisplayFill()
		{
			return defaultDisplayFill;
		}
		#endregion
	}
}
