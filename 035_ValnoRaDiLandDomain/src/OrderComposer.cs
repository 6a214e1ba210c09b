/*
 * Turns one order into finished page output, either as rendered JPEG bitmaps or as XML layout
 * files that list prepared image files. Compose and ComposeOrder prepare the order's images, then
 * call ComposePage for each order line sorted by position, and stop early when the wait handle is
 * signalled. ComposePage paints the background, photos with masks, borders and shadows, texts, a
 * spine title, page and order numbers, then saves through a temporary file. ComposeToFile and
 * ComposeToPhotoAlbumFile describe the same pages as XML. The constructor chosen fixes preview
 * mode and the sizes that every scale factor depends on.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Drawing.Imaging;
using System.Threading;
using System.IO;
using System.Reflection;
using System.Text;
using System.Xml;
using DevExpress.Xpo;
using DevExpress.Data.Filtering;
using ValnoRa.Extensions.Atalasoft.DotImage;
using ValnoRa.Common;

namespace ValnoRa.DiLand.Domain
{
	/// <summary>
	/// Holds one order, its product and the output sizes chosen at construction. Preview mode is
	/// fixed per instance.
	/// </summary>
	public class OrderComposer
	{
		/// <summary>
		/// Set to true only by the three-argument constructor. In preview mode the code uses tiny
		/// image files, preview file names and reduced templates, and it skips the spine, texts,
		/// spine title, page number and order number.
		/// </summary>
		private readonly bool createPreview = false;
		/// <summary>
		/// Passed to the template manager's back image and mask lookups, so preview and print read
		/// different image sets.
		/// </summary>
		private readonly TemplateImageType templateImageType = TemplateImageType.Standard;
		readonly Order order;
		readonly Product product;
		/// <summary>
		/// Target size given to the preview constructor. In print mode it equals the product size.
		/// </summary>
		private readonly Size maxPageSize;
		/// <summary>
		/// Basis for all scaling. Font scale is pageSize.Height divided by the template height, and
		/// border and shadow widths scale by pageSize.Width / product.PixelWidth.
		/// </summary>
		private readonly Size pageSize;
        /// <summary>
        /// Set by ComposeToPhotoAlbumFile before AggiungiCopertina reads shopName for the label
        /// text, so they hold defaults for any other entry point.
        /// </summary>
        string shopName = "";
        string paper = "";

		/// <summary>
		/// Builds a print-mode composer with the order's own product. stopEvent may be null, and
		/// Compose then never stops early.
		/// </summary>
		public static void ComposeOrder(Order order, WaitHandle stopEvent)
		{
			OrderComposer composer = new OrderComposer(order, order.Product);

			composer.Compose(stopEvent);
		}

		/// <summary>
		/// Print mode: both sizes are the product's full pixel size, so pages render at full
		/// resolution.
		/// </summary>
		public OrderComposer(Order order, Product product)

		{
			this.order = order;
			this.product = product;
			this.maxPageSize = product.PixelSize;
			this.pageSize = product.PixelSize;
		}

		public OrderComposer(Order order, Product product, Size maxPageSize)
		{
			this.order = order;
			this.product = product;
			this.maxPageSize = maxPageSize; // dimensione destinazione immagine
			this.createPreview = true;
			this.templateImageType = TemplateImageType.Reduced;
			// The preview page size is derived by CommonHelper.GetInnerSize from the product pixel
			// size and the requested target, and every later scale factor follows it.
			this.pageSize = CommonHelper.GetInnerSize(product.PixelSize, maxPageSize);
		}

		/// <summary>
		/// The first valid value wins. (null, "a") gives "a", ("x", "a") gives "x", and (null, an
		/// invalid string) gives null.
		/// </summary>
		private string GetStringValue(string oldValue, string newValue)
		{
			if (oldValue == null && CommonHelper.IsValidString(newValue))
				return newValue;
			return oldValue;
		}

		/// <summary>
		/// 24-bit RGB has no alpha channel, so whatever is drawn ends up opaque. That matches the
		/// JPEG output.
		/// </summary>
		private Bitmap CreatePage(Size imageSize)
		{
			return new Bitmap(imageSize.Width, imageSize.Height, PixelFormat.Format24bppRgb);
		}

		/// <summary>
		/// Only the width grows by the spine. For example, a template page 4000 wide with a 120
		/// pixel spine gives 4120, and the height stays the same.
		/// </summary>
		private Size GetThisPageSize(PageTemplate pt, int spineSize)
		{
			Size result = pt.GetPageSize(createPreview, pageSize);
			result.Width += spineSize;
			return result;
		}

		/// <summary>
		/// Returns the first entry, in array order, whose Quantity is at least the requested count.
		/// When none is large enough it returns the last entry, and it returns null when the style
		/// or its Pages list is missing. With quantities 20, 40, 60, a count of 45 picks 60 and a
		/// count of 70 also picks 60.
		/// </summary>
		private Pages GetPagesByQuantity(int quantity)
		{
			string composizioneStileNome = order.CompositionStyleName;
			TemplateManager tm = product.GetTemplateManager();
			TemplateStyle stile = tm.GetStyle(composizioneStileNome);
			if (stile != null && stile.Pages != null)
			{
				foreach (Pages pages in stile.Pages)
				{
					if (pages.Quantity >= quantity)
						return pages;
				}
				return stile.Pages[stile.Pages.Length - 1];
			}
			return null;
		}

		/// <summary>
		/// Spine is divided by 10 as a decimal, so a value of 85 yields 8.5 with the fraction kept.
		/// The order's line count selects the Pages entry, and the result is 0 when there is none.
		/// </summary>
		private decimal GetVariableSpineSizeInMm()
		{
			Pages pages = GetPagesByQuantity(order.OrderLines.Count);
			if (pages != null)
				return pages.Spine / 10m;
			return 0m;
		}

		/// <summary>
		/// Returns a spine width in pixels only in print mode, and only for the first position of a
		/// double-page template or for any page whose own template is a double page. Every other
		/// case, including all previews, returns 0.
		/// </summary>
		private int GetSpineSize(TemplateManager tm, OrderLine page)
		{
			bool First = false;
			if (!createPreview)
			{
				if (tm.Template.DoublePages && page.Position == 0)
				{
					First = true;
				}
				else
				{
					if (page.GetPageTemplate().DoublePage)
						First = true;
				}
			}
			if (First)
			{
				int pagine = page.AcquisitionOrder.OrderLines.Count;
				// Millimetres are fixed size plus pages times size per page, then plus the
				// variable part. For example, 2 + 30 × 0.1 + 8.5 = 13.5.
				decimal spineSize = product.CompositionSpineFixSize + pagine * product.CompositionSpineSizePerPage;

				spineSize += GetVariableSpineSizeInMm();

				// Convert.ToInt32 rounds the decimal half to even before the pixel conversion. So
				// 13.5 mm becomes 14 mm, and 12.5 mm becomes 12 mm.
				return CommonHelper.ConvertToPixel(product.DpiX, Convert.ToInt32(spineSize));
			}
			else
			{
				return 0;
			}
		}

		/// <summary>
		/// The container is already widened by the spine. A rectangle whose left edge lies past the
		/// midpoint of the un-widened width moves right by the spine. With width 4120 and spine 120
		/// the threshold is 2000: X 2100 becomes 2220 and X 1500 stays. Only X is tested, so a
		/// rectangle starting left of the threshold is never moved even if it crosses it.
		/// </summary>
		private Rectangle ShiftRectPerSpineSize(Rectangle origRect, Size containerSize, int spineSize)
		{
			Rectangle result = origRect;
			if (result.X > (containerSize.Width - spineSize) / 2)
			{
				result.X += spineSize;
			}
			return result;
		}

		/// <summary>
		/// Reads the first text item with the exact, case-sensitive id "t1" on the page at position
		/// 0. It returns an empty string when there is none.
		/// </summary>
		private string GetTitle()
		{
			foreach (OrderPageText pageText in order.GetPageByPosition(0).GetPageTexts())
			{
				if (pageText.PageItemId.Equals("t1"))
				return pageText.Content;
			}
			return string.Empty;
		}

		/// <summary>
		/// Draws centered text into a bitmap whose sides are swapped (r.Height by r.Width), then
		/// rotates it 90 degrees clockwise so it becomes r.Width by r.Height. It is placed at r's
		/// corner with no further scaling. The default bitmap format has alpha, so only the glyphs
		/// cover the page. Fractional sizes are truncated by the int casts.
		/// </summary>
		public static void DrawStringVertical(Graphics g, RectangleF r, string Text, Font f, Brush b)
		{
			StringFormat format = new StringFormat();
			format.Alignment = StringAlignment.Center;
			format.LineAlignment = StringAlignment.Center;

			Bitmap bmp = new Bitmap((int)r.Height, (int)r.Width);
			Graphics gBmp = Graphics.FromImage(bmp);
			gBmp.TextRenderingHint = g.TextRenderingHint;
			gBmp.DrawString(Text, f, b, new RectangleF(0, 0, bmp.Width, bmp.Height), format);

			bmp.RotateFlip(RotateFlipType.Rotate90FlipNone);

			g.DrawImage(bmp, r.X, r.Y);

			gBmp.Dispose();
			bmp.Dispose();
		}

        /// <summary>
        /// Draws nothing when the text style or page text is missing. A nonzero ForeColorArgb in
        /// the style overrides the color passed in, so fully transparent black can never serve as
        /// an override. sizeValue goes to CreateFont as the scale.
        /// </summary>
        public static void DrawTextOnGraphics(Graphics g, Color textForeColor, OrderPageText pageText, Rectangle textRect, float sizeValue)
        {
            TextStyle ts = pageText.GetTextStyle();
            if (ts != null)
            {
                PageText pt = pageText.GetPageText();
                if (pt != null)
                {
                    using (Font f = ts.CreateFont(sizeValue))
                    {
                        if (ts.ForeColorArgb != 0)
                        {
                            textForeColor = Color.FromArgb(ts.ForeColorArgb);
                        }
                        using (Brush b = new SolidBrush(textForeColor))
                        {
                            g.DrawString(pageText.Content, f, b, textRect, ts.GetStringFormat());
                        }
                    }
                }
            }
        }

		/// <summary>
		/// Renders one order line to a JPEG named by the line's file or preview name. In separate
		/// text-and-image print mode the background and photos are left off the bitmap. Only texts
		/// and numbers are drawn, and the photo rectangles go to a separate mask file instead.
		/// </summary>
		public void ComposePage(OrderLine page)
		{
			TemplateManager tm = product.GetTemplateManager();
			if (tm != null)
			{
                // The separate mode applies only to print. phase1 draws background and photos,
                // phase2 writes the mask file, and exactly one of them is true.
                bool separateImageAndText = (tm.Template.OutputProfileCompositionType == OutputProfileCompositionType.SeparateTextAndImage) && !createPreview;
                bool phase1 = !separateImageAndText;
                bool phase2 = separateImageAndText;

				PageTemplate pageTemplate = page.GetPageTemplate();
				if (pageTemplate != null)
				{
					// Template coordinates span the template's maximum size, or its preview size
					// in preview mode. printMultiplier is measured against this space.
					Size pageTemplateSize = new Size(tm.Template.MaxWidth, tm.Template.MaxHeight);
					if (createPreview)
						pageTemplateSize = pageTemplate.GetPreviewSize(pageTemplateSize);
					string composizioneStileNome = order.CompositionStyleName;
					TemplateStyle stile = tm.GetStyle(composizioneStileNome);
					string background = page.GetBackground();
					Background bg = tm.GetBackgroundByValue(composizioneStileNome, background);
					// A background name that is a known color fills the page, and anything else
					// falls back to white.
					Color backColor = CommonHelper.GetKnownColorFromName(background, Color.White);
					string backImagePath = tm.GetBackImage(composizioneStileNome, background, templateImageType);
					// For example, a pageSize height of 2400 against a template height of 800
					// gives 3.0, which scales every font created below.
					float printMultiplier = (Convert.ToSingle(pageSize.Height) / Convert.ToSingle(pageTemplateSize.Height));

					// The spine widens the bitmap, and every image and text rectangle is shifted
					// by ShiftRectPerSpineSize to keep clear of it.
					int spineSize = GetSpineSize(tm, page);
					Size thisPageSize = GetThisPageSize(pageTemplate, spineSize);

					// Collects the final destination rectangle of every photo, including the
					// shadow offset, for SaveMaskFile. It is filled in both phases.
					ArrayList imageRects = new ArrayList();
					// DISEGNA L'IMMAGINE (con sfondo)
					Bitmap bitmap = CreatePage(thisPageSize);
					try
					{
						using (Graphics g = Graphics.FromImage(bitmap))
						{
							string thisGraphics = tm.GetGraphics(order.CompositionStyleName, pageTemplate.PageTemplateId);
							// The fill goes down first so the color shows wherever no back image
							// covers the page.
							g.Clear(backColor);
							// BackIfFill stays true unless a page-template back image exists. In
							// that case it follows the product's print type.
							bool BackIfFill = true;

							string backImagePath1 = tm.GetPageTemplateBackImage(composizioneStileNome, pageTemplate, false, templateImageType);
							// The second path is the alpha counterpart of the first. In preview
							// mode it is built by replacing the extension with ".alpha.jpg".
							string backImagePath2 = tm.GetPageTemplateBackImage(composizioneStileNome, pageTemplate, true, templateImageType);

							if (createPreview)
							{
								// In preview mode a matching file in PageBackImages replaces both
								// back image paths. Type "fo" is tried before "mo", and a null
								// result keeps the template's own paths.
								string anteprimaFile = FindPreviewBackgroundPath(tm, order.CompositionStyleName, "PageBackImages", ".jpg", pageTemplate, order.CompositionGadgetColor, thisGraphics, page.PageNumber, "fo", "mo");
								if (anteprimaFile != null)
								{
									backImagePath1 = Path.Combine(tm.GetStyleDirectory(order.CompositionStyleName, "PageBackImages"), Path.GetFileNameWithoutExtension(anteprimaFile) + ".jpg");
									backImagePath2 = Path.ChangeExtension(backImagePath1, ".alpha.jpg");
								}
							}

							// A page-template back image without an alpha file replaces the style
							// background and is drawn first. With an alpha file it is composited
							// later, over the photos.
							if (CommonHelper.FileExists(backImagePath1))
							{
								BackIfFill = product.CompositionPrintType == CompositionPrintType.Fill;
								if (!CommonHelper.FileExists(backImagePath2))
									backImagePath = backImagePath1;
							}
							if (phase1 && CommonHelper.IsValidString(backImagePath))
							{
								DrawBackImage(g, bitmap.Size, backImagePath, BackIfFill);
							}

							// Only photos that are valid, have a template slot and whose file
							// exists are drawn or recorded. Missing files are skipped silently.
							foreach (OrderPageImage pageImage in page.GetPageImages())
							{
								if (pageImage.IsValid())
								{
									PageImage pi = pageImage.GetPageImage();
									if (pi != null)
									{
										// The rectangle is computed against the already widened
										// bitmap and then moved past the spine.
										Rectangle imgRect = pageImage.GetReducedRect(bitmap.Size, createPreview);
										imgRect = ShiftRectPerSpineSize(imgRect, bitmap.Size, spineSize);

										string fileNameImage = createPreview ? pageImage.TinyFileName : pageImage.FileName;
										string realFileName = Path.Combine(order.GetImagesFolder(), fileNameImage);

										if (File.Exists(realFileName))
										{
											// PreparePageImage sizes the photo to the slot
											// according to the fill and rotation flags. The result
											// can be smaller than the slot, so it is centered. For
											// example, a 1000 by 800 slot at (100, 50) holding a
											// 1000 by 750 image gives a destination of (100, 75).
											Atalasoft.Imaging.AtalaImage processedImage = DotImageHelper.PreparePageImage(realFileName, imgRect.Width, imgRect.Height, pi.HasToFillImage(stile), pageTemplate.HasToRotateImages, pageImage.Angle);
											Rectangle imgDestRect = new Rectangle(imgRect.X + (imgRect.Width - processedImage.Width) / 2, imgRect.Y + (imgRect.Height - processedImage.Height) / 2, processedImage.Width, processedImage.Height);

											// This value shifts the photo right by half the shadow
											// size when a shadow is added. It stays 0 otherwise.
											int spineSizeInPixel = 0;

											try
											{
												// applico la maschera...
												if (pageImage.HasMask)
												{
													// The mask sets the photo's alpha channel. A mask
													// file that does not exist leaves the photo
													// unmasked.
													string maskPath = tm.GetMask(composizioneStileNome, pageImage.Mask, templateImageType);
													if (File.Exists(maskPath))
													{
														using (Atalasoft.Imaging.AtalaImage maskImage = new Atalasoft.Imaging.AtalaImage(maskPath))
														{
															Atalasoft.Imaging.ImageProcessing.Channels.SetAlphaFromMaskCommand cmd = new Atalasoft.Imaging.ImageProcessing.Channels.SetAlphaFromMaskCommand(maskImage, true, Atalasoft.Imaging.ImageProcessing.AlphaMergeType.MaskAndImage);
															processedImage = cmd.ApplyToImage(processedImage);
														}
													}
												}

												// Borders are drawn only on unmasked photos that are
												// not docked. The color is taken from the background
												// first, then the style, and an empty result means
												// no border.
												if (stile.ImageBorderSize > 0 && !pageImage.HasMask && pi.DockStyle == PageTemplateItemDockStyle.None)
												{
													Color imageBorderColor = CommonHelper.GetFirstKnownColorFromName(Color.Empty, bg.ImageBorderColor, stile.ImageBorderColor);
													if (imageBorderColor != Color.Empty)
													{
														// The style size is converted to pixels at the
														// product DPI and scaled to the page. For example,
														// 24 × 1200 / 4800 gives 6. Multiplying before the
														// integer division keeps precision, and the "Pixel"
														// unit takes the raw value instead.
														int imageBorderSize = pageSize.Width * CommonHelper.ConvertToPixel(product.DpiX, stile.ImageBorderSize) / product.PixelWidth;
														if (stile.ImageBorderSizeUnit == "Pixel")
															imageBorderSize = stile.ImageBorderSize;
														using (Pen p = new Pen(imageBorderColor, imageBorderSize))
														{
															// The rectangle is drawn on the photo itself at its
															// own bounds. The pen is centered on the edge, so
															// part of its width falls outside the image and is
															// clipped.
															using (Graphics processedImageGraphic = processedImage.GetGraphics())
																processedImageGraphic.DrawRectangle(p, 0, 0, processedImage.Width, processedImage.Height);
														}
													}
												}

												try
												{
													// Shadows apply to undocked photos, masked or not,
													// and the color must resolve to a known color.
													if (stile.ImageShadowSize > 0 && pi.DockStyle == PageTemplateItemDockStyle.None)
													{
														Color imageShadowColor = CommonHelper.GetKnownColorFromName(stile.ImageShadowColor, Color.Empty);
														if (imageShadowColor != Color.Empty)
														{
															// esiste un'ombra...
															Color dropShadowColor = Color.FromArgb(127, imageShadowColor.R, imageShadowColor.G, imageShadowColor.B);
															int dropShadowSize = pageSize.Width * CommonHelper.ConvertToPixel(product.DpiX, stile.ImageShadowSize) / product.PixelWidth;
															// The blur scales like the border. In print mode,
															// where pageSize.Width equals PixelWidth, it is 5,
															// and a quarter-size preview gives 5 × 1200 / 4800 =
															// 1.
															int dropShadowUnsharpen = pageSize.Width * 5 / product.PixelWidth;
															Atalasoft.Imaging.ImageProcessing.Effects.DropShadowCommand cmd = new Atalasoft.Imaging.ImageProcessing.Effects.DropShadowCommand(new Point(dropShadowSize, dropShadowSize), dropShadowColor, dropShadowUnsharpen, true);
															processedImage = cmd.ApplyToImage(processedImage);
															spineSizeInPixel = dropShadowSize / 2;
														}
													}
												}
												catch
												{
													spineSizeInPixel = 0;
												}

												Point destPoint = new Point(imgDestRect.X + spineSizeInPixel, imgDestRect.Y);
												// The rectangle is recorded before drawing, so the
												// mask file gets it even when phase1 skips the
												// drawing.
												imageRects.Add(new Rectangle(destPoint, processedImage.Size));
												using (Bitmap pImageBitmap = processedImage.GetBitmap())
												{
													// The photo is converted to a GDI+ bitmap first, so
													// the image object can be released and memory
													// collected before the draw.
													processedImage.Dispose();
													processedImage = null;
													CommonHelper.CollectGC();
													if (phase1)
														g.DrawImage(pImageBitmap, new Rectangle(destPoint, pImageBitmap.Size));
												}
											}
											finally
											{
												// Drops the reference and forces a collection
												// whether or not the drawing succeeded.
												processedImage = null;
												CommonHelper.CollectGC();
											}
										}
									}
								}
							}

							// disegno l'eventuale immagine cucita
							if (createPreview && CommonHelper.IsValidString(thisGraphics))
							{
								// In preview mode an overlay PNG for the page's graphics, from
								// PreviewImages with type "mg", is fitted to the page and drawn
								// over the photos. File.Exists on a null path returns false, so no
								// overlay is drawn when nothing matches.
								string anteprimaFile = FindPreviewBackgroundPath(tm, order.CompositionStyleName, "PreviewImages", ".png", pageTemplate, order.CompositionGadgetColor, thisGraphics, page.PageNumber, "mg");
								if (File.Exists(anteprimaFile))
								{
									using (Atalasoft.Imaging.AtalaImage newImage = DotImageHelper.PreparePageImage(anteprimaFile, bitmap.Size.Width, bitmap.Size.Height, true, false, 0))
									{
										newImage.Draw(g, new Rectangle(0, 0, newImage.Width, newImage.Height));
									}
								}
							}

							// The alpha image masks the base back image, and the result is drawn
							// over the photos. Its opaque parts cover them and its transparent
							// parts let them show.
							if (phase1 && CommonHelper.FileExists(backImagePath1) && CommonHelper.FileExists(backImagePath2))
							{
								using (Atalasoft.Imaging.AtalaImage newBackTop = DotImageHelper.PreparePageImage(backImagePath2, bitmap.Width, bitmap.Height, BackIfFill, false, 0))
								{
									// newBackBottom is reassigned by the mask step, so it is
									// disposed in the finally block rather than through a using
									// block.
									Atalasoft.Imaging.AtalaImage newBackBottom = DotImageHelper.PreparePageImage(backImagePath1, bitmap.Width, bitmap.Height, BackIfFill, false, 0);
									try
									{
										Atalasoft.Imaging.ImageProcessing.Channels.SetAlphaFromMaskCommand cmd = new Atalasoft.Imaging.ImageProcessing.Channels.SetAlphaFromMaskCommand(newBackTop, true, Atalasoft.Imaging.ImageProcessing.AlphaMergeType.MaskAndImage);
										newBackBottom = cmd.ApplyToImage(newBackBottom);
										// Centers the result. For example, a 4120 wide bitmap and
										// a 4000 wide image give x = 2060 − 2000 = 60.
										Point imgDestPoint = new Point(bitmap.Width / 2 - newBackBottom.Width / 2, bitmap.Height / 2 - newBackBottom.Height / 2);

										newBackBottom.Draw(g, new Rectangle(imgDestPoint, newBackBottom.Size));
									}
									finally
									{
										newBackBottom.Dispose();
										newBackBottom = null;
									}
								}
							}

							// disegno i testi
							if (!createPreview)
							{
								foreach (OrderPageText pageText in page.GetPageTexts())
								{
									if (pageText.IsValid())
									{
										Rectangle textRect = pageText.GetReducedRect(bitmap.Size, createPreview);
										textRect = ShiftRectPerSpineSize(textRect, bitmap.Size, spineSize);
										
										// The color falls back from the background's text color to
										// the style's and then to black. A style's own foreground
										// inside DrawTextOnGraphics still wins.
										Color textForeColor = CommonHelper.GetFirstKnownColorFromName(Color.Black, bg.TextForeColor, stile.TextForeColor);

										DrawTextOnGraphics(g, textForeColor, pageText, textRect, printMultiplier);
									}
								}
							}

							// effettuo la disegnatura verticale
							if (!createPreview && page.Position == 0 && product.CompositionPrintTitleOnSpine)
							{
								TextStyle titleOnSpine1 = tm.GetTextStyleById(composizioneStileNome, "_titleOnSpine");
								if (titleOnSpine1 != null)
								{
									using (Font f = titleOnSpine1.CreateFont(printMultiplier))
									{
										string title = GetTitle();
										SizeF sizeF = g.MeasureString(title, f);
										float titleHeight = sizeF.Height;

										// The rotated bitmap covers the whole page, so the
										// centered title lies on the vertical page center line.
										// That is the middle of the spine band, which spans from
										// (W − s) / 2 to (W + s) / 2.
										Rectangle textRect = new Rectangle(0, 0, bitmap.Width, bitmap.Height);
										Color textForeColorOnSpine = CommonHelper.GetFirstKnownColorFromName(Color.Black, bg.TextForeColor);

										using (Brush b = new SolidBrush(textForeColorOnSpine))
										{
											DrawStringVertical(g, textRect, title, f, b);
										}
									}
								}
							}

							// Page numbers are drawn only in print mode, when the product enables
							// them and the page's acquisition order has lines.
							bool printPageNumber = !createPreview && product.CompositionPageNumber && page.AcquisitionOrder.OrderLines.Count > 0;
							if (printPageNumber)
							{
								// effettuo la disegnatura del numero di pagina
								TextStyle pageNumber1 = tm.GetTextStyleById(composizioneStileNome, "_pageNumber");
								if (pageNumber1 != null)
								{
									using (Font f = pageNumber1.CreateFont(printMultiplier))
									{
										string pageNum = Convert.ToString(page.PageNumber);
										SizeF sizeF = g.MeasureString(pageNum, f);
										// The number sits in a full-width bottom strip 2.5 times
										// the text height. A text height of 40 gives a strip of
										// 100 pixels starting at bitmap.Height − 100, and the
										// style's format aligns the number within it.
										int titleHeight = (int)(sizeF.Height * 2.5f);

										Rectangle textRect = new Rectangle(0, bitmap.Height - titleHeight, bitmap.Width, titleHeight);
										Color textForeColor = CommonHelper.GetFirstKnownColorFromName(Color.DarkGray, bg.PageNumberForeColor, stile.PageNumberForeColor);
										using (Brush b = new SolidBrush(textForeColor))
											g.DrawString(pageNum, f, b, textRect, pageNumber1.GetStringFormat());
									}
								}
							}

							if (!createPreview)
							{
								// The order number goes only on the lines at the first and last
								// positions, judged by position against the order's line count.
								if (page.Position == 0 || page.Position == order.OrderLines.Count - 1)
								{
									TextStyle orderNumber1 = tm.GetTextStyleById(composizioneStileNome, "_orderNumber");
									if (orderNumber1 != null)
									{
										// The style's size is set to 45 before CreateFont, so the
										// order number's scaled size does not depend on the
										// style's stored value.
										orderNumber1.Size = 45;

										using (Font f = orderNumber1.CreateFont(printMultiplier))
										{
											string orderNum = Convert.ToString(order.OrderNumber);
											SizeF sizeF = g.MeasureString(orderNum, f);
											float orderNumStringHeight = sizeF.Height;

											Color textForeColor = CommonHelper.GetFirstKnownColorFromName(Color.Black, bg.TextForeColor);

											using (Brush b = new SolidBrush(textForeColor))
											{
												float originX = 250;
												float originX_Left = originX;
												// The first page puts the text 250 pixels from the
												// left edge, and the last ends 250 pixels from the
												// right edge. For example, a width of 8000 and a
												// text width of 300 give x = 7450. The y position is
												// 80 pixels above the bottom.
												float originX_Right = bitmap.Width - originX - sizeF.Width;
												float posiX = (page.Position == 0) ? originX_Left : originX_Right;
												g.DrawString(order.OrderNumber.ToString(), f, b, posiX, bitmap.Height - 80, orderNumber1.GetStringFormat());
											}
										}
									}
								}
							}
						}

						string tempFn = createPreview ? page.PreviewFileName : page.FileName;
						// Both names are deleted first and the image is saved under the .tmp name.
						// The move to the final name runs only if nothing has taken that name
						// since the delete.
						string outFn = Path.ChangeExtension(tempFn, ".tmp");

						CommonHelper.ForceDeleteFile(tempFn);
						CommonHelper.ForceDeleteFile(outFn);

						bitmap.Save(outFn, ImageFormat.Jpeg);
						// Disposing here releases the bitmap before the mask file is built, and
						// the null lets the finally block skip a second dispose.
						bitmap.Dispose();
						bitmap = null;

						if (!File.Exists(tempFn))
							File.Move(outFn, tempFn);
						CommonHelper.CollectGC();

						if (phase2)
						{
							SaveMaskFile(thisPageSize, page.MaskFileName, imageRects);
						}
					}
					finally
					{
						if (bitmap != null)
						{
							bitmap.Dispose();
							bitmap = null;
						}
					}
                    CommonHelper.CollectGC();
				}
			}
		}

		/// <summary>
		/// Writes a page-size mask that is white everywhere and black over each recorded photo
		/// rectangle. Saving sits in the finally block, so a file is written even if drawing
		/// throws.
		/// </summary>
		private void SaveMaskFile(Size thisPageSize, string path, ArrayList imageRects)
		{
			Bitmap bitmap = CreatePage(thisPageSize);

			try
			{
				using (Graphics g = Graphics.FromImage(bitmap))
				{
					g.Clear(Color.White);
					foreach (Rectangle r in imageRects)
					{
						g.FillRectangle(Brushes.Black, r);
					}
				}
			}
			finally
			{
				bitmap.Save(path, ImageFormat.Jpeg);
				bitmap.Dispose();
				bitmap = null;
			}
		}

		/// <summary>
		/// Draws a back image fitted to the page at the top-left corner over a black rectangle of
		/// the same size. In print mode it goes through a temporary BMP file and a GDI+ image
		/// instead of drawing directly. The temporary file is deleted in the finally block.
		/// </summary>
		private void DrawBackImage(Graphics g, Size imageSize, string backImagePath, bool fillBackImage)
		{
			if (CommonHelper.IsValidString(backImagePath) && File.Exists(backImagePath))
			{
				using (Atalasoft.Imaging.AtalaImage backImage = DotImageHelper.PreparePageImage(backImagePath, imageSize.Width, imageSize.Height, fillBackImage, false, 0))
				{
					Rectangle r = new Rectangle(0, 0, backImage.Width, backImage.Height);
					g.FillRectangle(Brushes.Black, r);
					if (createPreview)
					{
						backImage.Draw(g, r);
					}
					else
					{
						string tmpFileName = Path.GetTempFileName();
						try
						{
							backImage.Save(tmpFileName, new Atalasoft.Imaging.Codec.BmpEncoder(), null);
							using (Image img = Image.FromFile(tmpFileName))
							{
								g.DrawImage(img, r);
							}
						}
						finally
						{
							CommonHelper.ForceDeleteFile(tmpFileName);
						}
					}
				}
			}
		}

		/// <summary>
		/// Builds candidate file names and returns the first that exists in the style's directory,
		/// or null. For each type it tries seven combinations, from most to least specific, of the
		/// "=o" marker, "-color" and "_graphic". For example, remote code R1, color red, graphic g,
		/// type fo, page 3 and ".jpg" give "R1=o-red_g§fo3.jpg" first and "R1§fo3.jpg" last. Empty
		/// color or graphic values produce repeated names, which are simply checked again.
		/// </summary>
		private string FindPreviewBackgroundPath(TemplateManager tm, string styleName, string directory, string extension, PageTemplate pt, string color, string graphic, int pageNumber, params string[] types)
		{
			if (graphic != string.Empty)
				graphic = "_" + graphic;
			if (color != string.Empty)
				color = "-" + color;
			string remCode = tm.GetRemoteCode(styleName, pt.PageTemplateId);
			// Placeholders 0 to 3 are the marker, color, graphic and type. The remote code, page
			// number and extension are fixed around them.
			string formato = remCode + "{0}{1}{2}§{3}" + pageNumber.ToString() + extension;

			ArrayList candidateFileNames = new ArrayList();
			foreach (string type in types)
			{
				candidateFileNames.Add(string.Format(formato, "=o",  color,      graphic,     type));
				candidateFileNames.Add(string.Format(formato, "",    color,      graphic,     type));

				candidateFileNames.Add(string.Format(formato, "=o",  "",         graphic,     type));
				candidateFileNames.Add(string.Format(formato, "",    "",         graphic,     type));

				candidateFileNames.Add(string.Format(formato, "=o",  color,      "",          type));
				candidateFileNames.Add(string.Format(formato, "",    color,      "",          type));

				candidateFileNames.Add(string.Format(formato, "",    "",         "",          type));
			}

            foreach (string candidateFileName in candidateFileNames)
            {
                // The directory is looked up for each candidate, and a null directory skips that
                // candidate.
                string dir = tm.GetStyleDirectory(styleName, directory);
                if (dir != null)
                {
                    string isPath = Path.Combine(dir, candidateFileName);
                    if (File.Exists(isPath))
                    {
                        return isPath;
                    }
                }
            }
            return null;
		}

		/// <summary>
		/// Images are prepared once before any page. The stop event is polled with zero timeout
		/// before each page, so pages already saved stay on disk when it stops.
		/// </summary>
		public void Compose(WaitHandle stopEvent)
		{
			order.PrepareAllImagesFromCommandFiles(stopEvent);

			foreach (OrderLine page in order.GetOrderLines(new OrderLinePositionComparer()))
			{
				if (stopEvent != null && stopEvent.WaitOne(0, false))
					return;
				ComposePage(page);
			}
		}


		/// <summary>
		/// Twelve fixed points in three rows of four, listed row by row left to right. Each is
		/// moved right by the selected Pages entry's Cover value, and the n-th cover image goes to
		/// the n-th point.
		/// </summary>
		IList GetCoverPoints()
		{
			ArrayList pts = new ArrayList();
			pts.Add(new Point(3583, 553	));
			pts.Add(new Point(4086, 553	));
			pts.Add(new Point(4589, 553	));
			pts.Add(new Point(5092, 553));
			pts.Add(new Point(3583, 1032));
			pts.Add(new Point(4086, 1032));
			pts.Add(new Point(4589, 1032));
			pts.Add(new Point(5092, 1032));
			pts.Add(new Point(3583, 1511));
			pts.Add(new Point(4086, 1511));
			pts.Add(new Point(4589, 1511));
			pts.Add(new Point(5092, 1511));

			Pages pages = GetPagesByQuantity(order.OrderLines.Count);

			ArrayList pts2 = new ArrayList();
			foreach (Point pt in pts)
			{
				pts2.Add(new Point(pt.X + pages.Cover, pt.Y));
			}

			return pts2;
		}

		/// <summary>
		/// Returns the family's own name for the first font that can be constructed, since a font
		/// that is not installed raises ArgumentException. When none can be constructed, the last
		/// name is returned unchecked.
		/// </summary>
		private static string GetAvailableFontName(params string[] names)
		{
			foreach (string name in names)
			{
				try
				{
					using (FontFamily ff = new FontFamily(name))
						return ff.Name;
				}
				catch (ArgumentException)
				{
				}
			}
			return names[names.Length - 1];
		}

		/// <summary>
		/// Renders two grey lines into a PNG at 254 DPI, where one pixel is 0.1 mm. The 4.5 mm font
		/// is therefore about 45 pixels, and the fixed height of 107 is 10.7 mm.
		/// </summary>
		private void CreatePhotoAlbumText(string line1, string line2, string fileName)
		{
			float emSize = 4.5f;
			StringFormat stringFormat = new StringFormat(StringFormat.GenericTypographic);
			stringFormat.Alignment = StringAlignment.Near;

			using (Font font = new Font(GetAvailableFontName("ITC Franklin Gothic Std Book", "Times New Roman"), emSize, GraphicsUnit.Millimeter))
			{
				SizeF sizeF;
				float lineHeight;
				// calcola la dimensione del testo 
				using (Bitmap bmp = new Bitmap(1000, 1000))
				{
					bmp.SetResolution(254, 254);
					using (Graphics g = Graphics.FromImage(bmp))
					{
						// Measuring on a scratch bitmap at the same resolution gives the width of
						// line1. The output bitmap takes that width, truncated, so a longer line2
						// is clipped.
						sizeF = g.MeasureString(line1, font, bmp.Width, stringFormat);
						lineHeight = font.GetHeight(g);
					}
				}

				using (Bitmap bmp = new Bitmap((int)sizeF.Width, 107))
				{
					bmp.SetResolution(254, 254);
					using (Graphics g = Graphics.FromImage(bmp))
					{
						g.Clear(Color.White);

						using (Brush brush = new SolidBrush(Color.FromArgb(75, 75, 75)))
						{
							g.DrawString(line1, font, brush, new PointF(0, 0), stringFormat);
							// line2 is placed so its line box ends at the bottom edge, and line1
							// sits at the top.
							g.DrawString(line2, font, brush, new PointF(0, bmp.Height - lineHeight), stringFormat);
						}
					}
					bmp.Save(fileName, ImageFormat.Png);
				}
			}
		}

		/// <summary>
		/// Writes a file list entry whose name and originalName are the same file name, typed
		/// "Reduced".
		/// </summary>
		private void WriteFile(XmlWriter w, int num, string name)
		{
			w.WriteStartElement("file");
			w.WriteAttributeString("num", num.ToString());
			w.WriteStartElement("name");
			w.WriteString(name);
			w.WriteEndElement();
			w.WriteStartElement("originalName");
			w.WriteString(name);
			w.WriteEndElement();
			w.WriteStartElement("type");
			w.WriteString("Reduced");
			w.WriteEndElement();
			w.WriteEndElement();
		}

		/// <summary>
		/// A resize element is written only when both dimensions are nonzero, so passing zeros
		/// keeps the image's own size. The alpha channel comes from the grey channel of a fixed
		/// server mask.
		/// </summary>
		private void WritePageImage(XmlWriter w, string refer, int x, int y, int width, int height, bool addAlphaChannel)
		{
			w.WriteStartElement("image");
			w.WriteAttributeString("ref", refer);
			if (width != 0 && height != 0)
			{
				w.WriteStartElement("resize");
				w.WriteAttributeString("width", width.ToString());
				w.WriteAttributeString("height", height.ToString());
				w.WriteEndElement();
			}
			if (addAlphaChannel)
			{
				w.WriteStartElement("addAlphaChannel");
				w.WriteAttributeString("ref", "server:maschera.png");
				w.WriteAttributeString("channel", "Gray");
				w.WriteAttributeString("invert", "false");
				w.WriteEndElement();
			}
			w.WriteStartElement("position");
			w.WriteAttributeString("x", x.ToString());
			w.WriteAttributeString("y", y.ToString());
			w.WriteAttributeString("anchor", "TopLeft");
			w.WriteEndElement();
			w.WriteEndElement();
		}

		/// <summary>
		/// Refers to a file list entry by number, so 14 becomes "local:14".
		/// </summary>
		private void WritePageImage(XmlWriter w, int imageCnt, int x, int y, int width, int height, bool addAlphaChannel)
		{
			WritePageImage(w, "local:" + imageCnt.ToString(), x, y, width, height, addAlphaChannel);
		}

		private string GetCoverNumber()
		{
			// For example, a cover path of "covers/3.png" gives "3".
			return Path.GetFileNameWithoutExtension(order.CompositionCover);
		}

		/// <summary>
		/// Writes the cover page using twelve photos: the first four, four around the middle
		/// starting at Count / 2 − 2, and the last four. With 20 photos these are indices 0–3, 8–11
		/// and 16–19. Fewer than twelve photos make the ranges overlap, and fewer than four make
		/// GetRange throw.
		/// </summary>
		private void AggiungiCopertina(int pageNum, string imagesDir, XmlTextWriter filesXmlWriter, XmlTextWriter pagesXmlWriter)
		{
			ArrayList immaginiTutte = new ArrayList(order.GetOrderPageImages());
			ArrayList immaginiSx = new ArrayList();
			ArrayList immaginiDx = new ArrayList();
			ArrayList immaginiAltro = new ArrayList();

			immaginiSx.AddRange(immaginiTutte.GetRange(0, 4));
			immaginiAltro.AddRange(immaginiTutte.GetRange(immaginiTutte.Count / 2 - 2, 4));
			immaginiDx.AddRange(immaginiTutte.GetRange(immaginiTutte.Count - 4, 4));

			ArrayList imm = new ArrayList();
			imm.AddRange(immaginiSx);
			imm.AddRange(immaginiAltro);
			imm.AddRange(immaginiDx);

			// The page width grows with the variable spine in tenths of a millimetre. For example,
			// 8.5 mm gives 6100 + 85 = 6185.
			int spineSize = 6100 + Convert.ToInt32(GetVariableSpineSizeInMm() * 10);
			pagesXmlWriter.WriteStartElement("page");
			pagesXmlWriter.WriteAttributeString("num", pageNum.ToString());
			pagesXmlWriter.WriteAttributeString("type", "Double");
			pagesXmlWriter.WriteAttributeString("width", spineSize.ToString());
			pagesXmlWriter.WriteAttributeString("height", "2700");
			pagesXmlWriter.WriteAttributeString("dpi", "254");

			// il numero della copertina
			string covertNum = GetCoverNumber();
			// disegno la copertina
			int move = -1 * (6440 - spineSize) / 2;
			WritePageImage(pagesXmlWriter, "server:base Cover " + covertNum + ".png", move, 0, 0, 0, false);

			int imageCnt = 0;
			IList covertImagePoints = GetCoverPoints();

			// imm always holds twelve photos, matching the twelve cover points. Each is fitted to
			// 380 by 380, saved as 1.jpg to 12.jpg at quality 90, listed, and placed with the
			// alpha mask at its point.
			foreach (OrderPageImage OPI in imm)
			{
				string imagePath = OPI.FilePath;
				Point covertImagePoint = (Point)covertImagePoints[imageCnt];
				imageCnt += 1;
							
				Atalasoft.Imaging.AtalaImage processedImage = DotImageHelper.PreparePageImage(imagePath, Convert.ToInt32(380), Convert.ToInt32(380), true, false, OPI.Angle);
				{
					string imageName = imageCnt.ToString() + ".jpg";

					processedImage.Save(Path.Combine(imagesDir, imageName), new Atalasoft.Imaging.Codec.JpegEncoder(90), null);
					processedImage.Dispose();

					WriteFile(filesXmlWriter, imageCnt, imageName);
					WritePageImage(pagesXmlWriter, imageCnt, covertImagePoint.X, covertImagePoint.Y, 380, 380, true);

				}				
			}

			// The spine image is chosen by GetCosta and is drawn at the page origin after the
			// photos.
			string refer = @"server:" + GetCosta() + ".png";

			WritePageImage(pagesXmlWriter, refer, 0, 0, 0, 0, false);
						
			string img = Path.Combine(imagesDir, "text.png");
			// aggiungo il testo
			CreatePhotoAlbumText("PhotoAlbum distribuito da " + StringHelper.StringLeft(shopName, 25), "prodotto da Photosì", img);
			// The label image becomes file 13. ComposeToPhotoAlbumFile starts its counter at 13,
			// so inner-page files continue from 14 without clashing.
			imageCnt += 1;

			WriteFile(filesXmlWriter, imageCnt, "text.png");
			WritePageImage(pagesXmlWriter, imageCnt, 400, 2070, 0, 0, false);

			pagesXmlWriter.WriteEndElement();
		}

		/// <summary>
		/// Builds a name from the spine width in whole millimetres and a color word. Spine 85
		/// truncates to 8 by integer division, and the word is "nero" only when the cover number is
		/// "3".
		/// </summary>
		private string GetCosta()
		{
			string n = GetCoverNumber();
			Pages pagine = GetPagesByQuantity(order.OrderLines.Count);
			int spine = pagine.Spine / 10; // mm
			string Colore = "bianco";
			if (n == "3")
				Colore = "nero";
			return "costa " + spine + " mm " + Colore;

		}

		private bool IsBlackBackground()
		{
			// The comparison ignores case, so "black" and "BLACK" also count.
			return string.Compare(order.CompositionBackground, "Black", true) == 0;
		}
		/// <summary>
		/// Writes one fixed-size double page whose single image is chosen by background color.
		/// </summary>
		private void AggiungiRisvolto(int pageNum, XmlTextWriter pagesXmlWriter)
		{
			// disegno il risguardo
			string imgFilename = @"server:risguardo bianco.png";
			if (IsBlackBackground())
				imgFilename = @"server:risguardo nero.png";
			
			pagesXmlWriter.WriteStartElement("page");
			pagesXmlWriter.WriteAttributeString("num", pageNum.ToString());
			pagesXmlWriter.WriteAttributeString("type", "Double");
			pagesXmlWriter.WriteAttributeString("width", "5440");
			pagesXmlWriter.WriteAttributeString("height", "2020");
			pagesXmlWriter.WriteAttributeString("dpi", "254");

			pagesXmlWriter.WriteStartElement("image");
			pagesXmlWriter.WriteAttributeString("ref", imgFilename);
			pagesXmlWriter.WriteStartElement("position");
			pagesXmlWriter.WriteAttributeString("x", "0");
			pagesXmlWriter.WriteAttributeString("y", "0");
			pagesXmlWriter.WriteAttributeString("anchor", "TopLeft");
			pagesXmlWriter.WriteEndElement();

			pagesXmlWriter.WriteEndElement();
			// This final end closes the page element. The one before it closes image, and the one
			// before that closes position.
			pagesXmlWriter.WriteEndElement();
		}
        private string GetClientVersion()
        {
            Version assemblyVersion = Assembly.GetExecutingAssembly().GetName().Version;
            return String.Concat(assemblyVersion.Major, ".", assemblyVersion.Minor, ".", assemblyVersion.Build);
        }
        /// <summary>
        /// Writes product.xml and the images folder. File entries are generated while pages are
        /// written, so both go to separate string buffers and are embedded afterwards. Page order
        /// is cover, flap, one page per order line, then flap.
        /// </summary>
        public void ComposeToPhotoAlbumFile(string directory, string shopName, string paper)
        {
            this.shopName = shopName;
            this.paper = paper;

            string imagesDir = Path.Combine(directory, "images");
            CommonHelper.CreateDirectoryIfNeed(imagesDir);

            TemplateManager tm = product.GetTemplateManager();

            order.PrepareAllImagesFromCommandFiles(null);

            string fileName = Path.Combine(directory, "product.xml");
            CommonHelper.ForceDeleteFile(fileName);

            // The document is UTF-8 with indented output. An existing file was deleted just
            // before.
            XmlTextWriter w = new XmlTextWriter(fileName, Encoding.UTF8);

            w.Formatting = Formatting.Indented;
            w.Indentation = 2;

            w.WriteStartDocument();
            w.WriteStartElement("product");
            w.WriteAttributeString("type", "EP5");
            w.WriteAttributeString("version", "1");
            w.WriteAttributeString("xmlns", @"http://www.calmelio.com/xml/easyprint_product");
            w.WriteAttributeString("xmlns:xsi", "http://www.w3.org/2001/XMLSchema-instance");
            w.WriteAttributeString("xsi:schemaLocation", "http://www.calmelio.com/xml/easyprint_product easyprint_product.xsd");
            
            w.WriteStartElement("software");
            w.WriteAttributeString("version", GetClientVersion());
            w.WriteString("Diland");
            w.WriteEndElement();

            w.WriteStartElement("model");
            w.WriteAttributeString("type", "book");
            w.WriteString("photoalbum");
            w.WriteEndElement();

            w.WriteStartElement("option");
            w.WriteAttributeString("name", "formato");
            w.WriteAttributeString("value", "27x20");
            w.WriteEndElement();
            
            w.WriteStartElement("option");
            w.WriteAttributeString("name", "carta");
            w.WriteAttributeString("value", paper);
            w.WriteEndElement();

            w.WriteStartElement("option");
            w.WriteAttributeString("name", "copertina");
            w.WriteAttributeString("value", "Cover " + GetCoverNumber());
            w.WriteEndElement();

            string sfondo = IsBlackBackground() ? "nero" : "bianco";
            w.WriteStartElement("option");
            w.WriteAttributeString("name", "sfondo");
            w.WriteAttributeString("value", sfondo);
            w.WriteEndElement();

            w.WriteStartElement("option");
            w.WriteAttributeString("name", "etichetta");
            w.WriteAttributeString("value", shopName);
            w.WriteEndElement();

            StringWriter sw = new StringWriter();
            // The buffer writers never call WriteStartDocument, so they add no XML declaration.
            // Their text is inserted with WriteRaw as it stands.
            XmlTextWriter filesXmlWriter = new XmlTextWriter(sw);
            
            StringWriter sw1 = new StringWriter();
            XmlTextWriter pagesXmlWriter = new XmlTextWriter(sw1);
            
            // Inner-page file numbers start after the twelve cover photos and the label image.
            int cntX = 13;
            int pageCnt = 1;
            AggiungiCopertina(pageCnt++, imagesDir, filesXmlWriter, pagesXmlWriter);
            AggiungiRisvolto(pageCnt++, pagesXmlWriter);

            foreach (OrderLine page in order.GetOrderLines(new OrderLinePositionComparer()))
            {
                PageTemplate pageTemplate = page.GetPageTemplate();
                Size pageTemplateSize = new Size(tm.Template.MaxWidth, tm.Template.MaxHeight);

                string composizioneStileNome = order.CompositionStyleName;
                TemplateStyle stile = tm.GetStyle(composizioneStileNome);

                float inverseScale = (Convert.ToSingle(pageSize.Height) / Convert.ToSingle(pageTemplateSize.Height));

                // Inner pages get no spine, so their size is the template page size alone.
                int spineSize = 0;
                Size thisPageSize = GetThisPageSize(pageTemplate, spineSize);

                pagesXmlWriter.WriteStartElement("page");
                pagesXmlWriter.WriteAttributeString("num", (pageCnt++).ToString());
                pagesXmlWriter.WriteAttributeString("type", "Double");
                pagesXmlWriter.WriteAttributeString("width", thisPageSize.Width.ToString());
                pagesXmlWriter.WriteAttributeString("height", thisPageSize.Height.ToString());
                pagesXmlWriter.WriteAttributeString("dpi", "254");
                
                // A full-page rectangle in the background color underlies every photo.
                pagesXmlWriter.WriteStartElement("shape");
                pagesXmlWriter.WriteAttributeString("type", "Rectangle");
                pagesXmlWriter.WriteAttributeString("width", thisPageSize.Width.ToString());
                pagesXmlWriter.WriteAttributeString("height", thisPageSize.Height.ToString());
                
                if (IsBlackBackground())
                    pagesXmlWriter.WriteAttributeString("color", "rgb(0,0,0)");
                else
                    pagesXmlWriter.WriteAttributeString("color", "rgb(255,255,255)");

                pagesXmlWriter.WriteStartElement("position");
                pagesXmlWriter.WriteAttributeString("x", "0");
                pagesXmlWriter.WriteAttributeString("y", "0");
                pagesXmlWriter.WriteAttributeString("anchor", "TopLeft");
                pagesXmlWriter.WriteEndElement();


                pagesXmlWriter.WriteEndElement();

                foreach (OrderPageImage pageImage in page.PageImages)
                {
                    if (pageImage.IsValid())
                    {
                        // The counter advances for every valid photo, even when the slot or file
                        // is missing, so numbers can have gaps.
                        cntX += 1;
                        PageImage pi = pageImage.GetPageImage();
                        if (pi != null)
                        {
                            Rectangle imgRect = pageImage.GetReducedRect(thisPageSize, false);

                            string fileNameImage = pageImage.FileName;
                            string realFileName = Path.Combine(order.GetImagesFolder(), fileNameImage);

                            if (File.Exists(realFileName))
                            {
                                Atalasoft.Imaging.AtalaImage tmpImage = DotImageHelper.PreparePageImage(realFileName, imgRect.Width, imgRect.Height, pi.HasToFillImage(stile), pageTemplate.HasToRotateImages, pageImage.Angle);
                                // The fitted photo is centered in its slot. Its actual size, not
                                // the slot size, is written as the resize.
                                Rectangle adjRect = new Rectangle(imgRect.X + (imgRect.Width - tmpImage.Width) / 2, imgRect.Y + (imgRect.Height - tmpImage.Height) / 2, tmpImage.Width, tmpImage.Height);
                                string presentFileName = cntX.ToString() + ".jpg";
                                tmpImage.Save(Path.Combine(imagesDir, presentFileName), new Atalasoft.Imaging.Codec.JpegEncoder(90), null);
                                tmpImage.Dispose();
                                WriteFile(filesXmlWriter, cntX, presentFileName);

                                int spineSizeInPixel = 0;
                                Point destPoint = new Point(adjRect.X + spineSizeInPixel, adjRect.Y);
                                WritePageImage(pagesXmlWriter, cntX, destPoint.X, destPoint.Y, adjRect.Width, adjRect.Height, false);                       
                            }
                        }
                    }
                }

                pagesXmlWriter.WriteEndElement();
            }

            AggiungiRisvolto(pageCnt++, pagesXmlWriter);
            
            w.WriteStartElement("fileList");
            w.WriteRaw(sw.ToString());
            w.WriteEndElement();

            w.WriteStartElement("pageList");
            w.WriteRaw(sw1.ToString());
            w.WriteEndElement();

            w.WriteEndElement();
            
            w.WriteEndDocument();
            w.Close();
        }
        /// <summary>
        /// Writes book.xml as UTF-16 with one Page element per order line in position order. Each
        /// page's images are saved next to it in the same directory.
        /// </summary>
        public void ComposeToFile(string directory)
		{
			order.PrepareAllImagesFromCommandFiles(null);

			string fileName = System.IO.Path.Combine(directory, "book.xml");

			CommonHelper.ForceDeleteFile(fileName);
			XmlTextWriter w = new XmlTextWriter(fileName, Encoding.Unicode);

			w.Formatting = Formatting.Indented;
			w.Indentation = 2;

			w.WriteStartDocument();
			w.WriteStartElement("Book");
			w.WriteAttributeString("Code", order.Product.Code);
			w.WriteStartElement("Pages");
			foreach (OrderLine page in order.GetOrderLines(new OrderLinePositionComparer()))
			{
				ComposePageToFile(directory, page, w);
			}
			w.WriteEndElement();
			w.WriteEndElement();

			w.WriteEndDocument();
			w.Close();
		}

		/// <summary>
		/// A Page element is always written. It stays empty when the template manager or page
		/// template is missing. All attributes go before the Images and Texts children, as
		/// XmlWriter requires attributes before child content.
		/// </summary>
		public void ComposePageToFile(string folder, OrderLine page, XmlTextWriter writer)
		{
			writer.WriteStartElement("Page");
			TemplateManager tm = product.GetTemplateManager();
			if (tm != null)
			{
				PageTemplate pageTemplate = page.GetPageTemplate();
				if (pageTemplate != null)
				{
					Size pageTemplateSize = new Size(tm.Template.MaxWidth, tm.Template.MaxHeight);

					string composizioneStileNome = order.CompositionStyleName;
					TemplateStyle stile = tm.GetStyle(composizioneStileNome);
					string background = page.GetBackground();
					Background bg = tm.GetBackgroundByValue(composizioneStileNome, background);

					// A known color name is written as BackgroundColor. Otherwise a matching
					// custom back image is copied once into the folder with a ".bg" extension and
					// its file name becomes the Background value. If no file is found, the raw
					// name is used.
					Color backColor = Color.FromName(background);
					if (backColor.IsKnownColor)
					{
						writer.WriteAttributeString("BackgroundColor", background);
					}
					else
					{
						string backImagePath = tm.GetBackImageByDirectory(composizioneStileNome, background, TemplateImageType.Standard, "CustomBackImages");
						if (backImagePath != null)
						{
							if (File.Exists(backImagePath))
							{
								string fileInFolder = Path.ChangeExtension(new FileInfo(backImagePath).Name, ".bg");
								string newPath = Path.Combine(folder, fileInFolder);
								if (!File.Exists(newPath))
									File.Copy(backImagePath, newPath, true);
								background = fileInFolder;
							}
						}
						writer.WriteAttributeString("Background", background);
					}

					float printMultiplier = (Convert.ToSingle(pageSize.Height) / Convert.ToSingle(pageTemplateSize.Height));

					int spineSize = GetSpineSize(tm, page);
					Size thisPageSize = GetThisPageSize(pageTemplate, spineSize);

					ArrayList imageRects = new ArrayList();

					// scrivo il file xml
					writer.WriteAttributeString("Height", Convert.ToString(thisPageSize.Height));
					writer.WriteAttributeString("Width", Convert.ToString(thisPageSize.Width));

					writer.WriteStartElement("Images");
					foreach (OrderPageImage pageImage in page.GetPageImages())
					{
						if (pageImage.IsValid())
						{
							// Every valid photo gets an Image element. It stays empty when its
							// slot or file is missing.
							writer.WriteStartElement("Image");
							PageImage pi = pageImage.GetPageImage();
							if (pi != null)
							{
								Rectangle imgRect = pageImage.GetReducedRect(thisPageSize, createPreview);
								imgRect = ShiftRectPerSpineSize(imgRect, thisPageSize, spineSize);

								string fileNameImage = createPreview ? pageImage.TinyFileName : pageImage.FileName;
								string realFileName = Path.Combine(order.GetImagesFolder(), fileNameImage);

								if (File.Exists(realFileName))
								{
									Atalasoft.Imaging.AtalaImage tmpImage = DotImageHelper.PreparePageImage(realFileName, imgRect.Width, imgRect.Height, pi.HasToFillImage(stile), pageTemplate.HasToRotateImages, pageImage.Angle);
									Rectangle imgDestRect = new Rectangle(imgRect.X + (imgRect.Width - tmpImage.Width) / 2, imgRect.Y + (imgRect.Height - tmpImage.Height) / 2, tmpImage.Width, tmpImage.Height);

									// A fresh GUID name keeps image files from colliding across
									// pages.
									Guid imageId = Guid.NewGuid();
									string presentFileName = imageId.ToString() + ".jpg";
									tmpImage.Save(Path.Combine(folder, presentFileName), new Atalasoft.Imaging.Codec.JpegEncoder(90), null);
									try
									{
										int spineSizeInPixel = 0;

										// Mirrors ComposePage's border, mask and shadow rules but
										// records values instead of drawing them. The shadow color
										// is always written as "LightGray", and half the shadow
										// size shifts X just as the drawn photo is shifted.
										if (stile.ImageBorderSize > 0 && !pageImage.HasMask && pi.DockStyle == PageTemplateItemDockStyle.None)
										{
											Color imageBorderColor = CommonHelper.GetFirstKnownColorFromName(Color.Empty, bg.ImageBorderColor, stile.ImageBorderColor);
											if (imageBorderColor != Color.Empty)
											{
												int imageBorderSize = pageSize.Width * CommonHelper.ConvertToPixel(product.DpiX, stile.ImageBorderSize) / product.PixelWidth;
												if (stile.ImageBorderSizeUnit == "Pixel")
													imageBorderSize = stile.ImageBorderSize;

												writer.WriteAttributeString("ImageBorderColor", Convert.ToString(imageBorderColor.Name));
												writer.WriteAttributeString("ImageBorderSize", Convert.ToString(imageBorderSize));
											}
										}

										if (pageImage.HasMask)
										{
											writer.WriteAttributeString("Mask", pageImage.Mask);
										}

										if (stile.ImageShadowSize > 0 && pi.DockStyle == PageTemplateItemDockStyle.None)
										{
											Color imageShadowColor = CommonHelper.GetKnownColorFromName(stile.ImageShadowColor, Color.Empty);
											if (imageShadowColor != Color.Empty)
											{
												// esiste un'ombra...
												int dropShadowSize = pageSize.Width * CommonHelper.ConvertToPixel(product.DpiX, stile.ImageShadowSize) / product.PixelWidth;
												int dropShadowUnsharpen = pageSize.Width * 5 / product.PixelWidth;
												spineSizeInPixel = dropShadowSize / 2;

												writer.WriteAttributeString("DropShadowColor", "LightGray");
												writer.WriteAttributeString("DropShadowSize", Convert.ToString(dropShadowSize));
											}
										}

										Point destPoint = new Point(imgDestRect.X + spineSizeInPixel, imgDestRect.Y);
										// sistemo l'immagine
										writer.WriteAttributeString("Name", presentFileName);
										writer.WriteAttributeString("X", Convert.ToString(destPoint.X));
										writer.WriteAttributeString("Y", Convert.ToString(destPoint.Y));
										// Width and height are those of the fitted photo, not of
										// the slot.
										writer.WriteAttributeString("Height", Convert.ToString(imgDestRect.Height));
										writer.WriteAttributeString("Width", Convert.ToString(imgDestRect.Width));
									}
									finally
									{
										tmpImage.Dispose();
										tmpImage = null;
									}
								}
							}
							writer.WriteEndElement();
						}
					}
					writer.WriteEndElement();

					// disegno i testi
					writer.WriteStartElement("Texts");
					foreach (OrderPageText pageText in page.GetPageTexts())
					{
						if (pageText.IsValid())
						{
							writer.WriteStartElement("Text");
							// Text rectangles are shifted past the spine just like the images.
							Rectangle textRect = pageText.GetReducedRect(thisPageSize, createPreview);
							textRect = ShiftRectPerSpineSize(textRect, thisPageSize, spineSize);

							Color textForeColor = CommonHelper.GetFirstKnownColorFromName(Color.Black, bg.TextForeColor, stile.TextForeColor);
							TextStyle ts = pageText.GetTextStyle();

							writer.WriteAttributeString("X", Convert.ToString(textRect.X));
							writer.WriteAttributeString("Y", Convert.ToString(textRect.Y));
							writer.WriteAttributeString("Width", Convert.ToString(textRect.Width));
							writer.WriteAttributeString("Height", Convert.ToString(textRect.Height));
							writer.WriteAttributeString("Value", pageText.Content);
							writer.WriteAttributeString("FontName", ts.FontName);
							// Booleans are lowercased to "true" and "false".
							writer.WriteAttributeString("FontBold", Convert.ToString(ts.Bold).ToLower());
							writer.WriteAttributeString("FontItalic", Convert.ToString(ts.Italic).ToLower());
							// FontSize is the style's stored size, without the page scale factor.
							writer.WriteAttributeString("FontSize", Convert.ToString(ts.Size));
							writer.WriteAttributeString("FontColor", Convert.ToString(textForeColor.Name));
							writer.WriteEndElement();
						}
					}
					writer.WriteEndElement();
				}
			}
			writer.WriteEndElement();
		}
	}
}
