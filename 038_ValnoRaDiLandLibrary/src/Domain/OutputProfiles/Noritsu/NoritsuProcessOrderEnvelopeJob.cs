/*
 * Builds print-order folders for an envelope whose single order line is split into groups of
 * pages, one folder per group. For each group it creates a uniquely named temporary folder with
 * IMAGE and MISC subfolders. It copies each composed page image into IMAGE, optionally with a
 * rendered separator sheet first, and writes a job file listing a header and one [JOB] block per
 * image. The job file and the folder get their final names only after the writer is closed. The
 * profile's dialect decides which vendor lines, number formats and temporary folder name are used.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DevExpress.Xpo;
using ValnoRa.DiLand.Library.Jobs;
using ValnoRa.Base;
using ValnoRa.Base.IO;
using System.IO;
using System.Windows;

namespace ValnoRa.DiLand.Library.Domain.OutputProfiles.Noritsu
{
	class NoritsuProcessOrderEnvelopeJob : TransferOrderCreationProcessOrderEnvelopeJob
	{
		public NoritsuProcessOrderEnvelopeJob(object orderEnvelopeKey, string destinationDirectory)
			: base(orderEnvelopeKey, destinationDirectory)
		{
		}

		protected override void CreateOrderDirectory(OrderEnvelope orderEnvelope, DirectoryInfoEx directory)
		{
			NoritsuOutputProfile p = (NoritsuOutputProfile)orderEnvelope.OutputProfile;
			// Single() throws unless the envelope holds exactly one order line.
			OrderLine orderLine = orderEnvelope.OrderLinesInThisEnvelope.Single();
			List<OrderLine.GroupOfPages> group = orderLine.GetGroupsOfPages();
			foreach (OrderLine.GroupOfPages gp in group)
			{
				gp.ComposeAllPages();
				// Total prints in this group; it goes to the separator sheet, not to any job line.
				int qty = gp.Pages.Sum(x => x.Quantity);
				string orderName = orderEnvelope.Number;
				string tempOrderDirName = GetTempOrderDirName(p, orderName);
				DirectoryInfoEx tempOrderDir = directory.GetUniqueChildDirectory(tempOrderDirName);
				DirectoryInfoEx idir = tempOrderDir.GetChildDirectory("IMAGE");
				DirectoryInfoEx mdir = tempOrderDir.GetChildDirectory("MISC");
				FileInfoEx fodrFile = mdir.GetChildFile("AUTPRINT.MRK");
				// The job file is written under a temporary name and moved onto AUTPRINT.MRK after
				// the writer closes, so a complete file is what appears under the final name.
				FileInfoEx tfodrFile = fodrFile.GetTemporary(true);
				// With number "123", an empty template and an empty group suffix, this gives
				// "o123".
				string finalOrderName = "o" + orderName + ResolveTemplate(p.DirectoryTemplate, orderLine) + gp.Suffix;
				string channel = ((NoritsuOutputProfileChannel)orderLine.OutputProfileChannel).GetChannelByPaperType(orderLine.PaperType);
				using (StreamWriter jw = new StreamWriter(tfodrFile.FullName))
				{
					jw.WriteLine("[HDR]");
					jw.WriteLine("GEN REV = 01.00");
					// A dialect other than the two tested here writes none of the dialect-specific
					// lines.
					if (p.Dialect == NoritsuOutputProfileDialect.NoritsuTenbyten)
						jw.WriteLine("GEN CRT = \"NORITSU KOKI\" -01.00");
					else if (p.Dialect == NoritsuOutputProfileDialect.SurelabOrderController)
						jw.WriteLine("GEN CRT = \"DiLand Order Processor\" -03.00");
					// Fields are colon-separated and zero-padded, year first, down to seconds.
					jw.WriteLine("GEN DTM = {0}", FormatOrderDate(orderEnvelope.Order.Date));
					jw.WriteLine("USR NAM = \"{0}\"", orderEnvelope.Order.PurgedEndUserName);
					jw.WriteLine("VUQ RGN = BGN");
					if (p.Dialect == NoritsuOutputProfileDialect.NoritsuTenbyten)
						jw.WriteLine("VUQ VNM = \"NORITSU KOKI\" -ATR \"QSSPrint\"");
					else if (p.Dialect == NoritsuOutputProfileDialect.SurelabOrderController)
						jw.WriteLine("VUQ VNM = \"SEIKO EPSON\" -ATR \"SureLab OrderController\"");
					jw.WriteLine("VUQ VER = 01.00");
					if (p.Dialect == NoritsuOutputProfileDialect.NoritsuTenbyten)
						jw.WriteLine("PRT PSL = NML -PSIZE \"Standard\"");
					jw.WriteLine("PRT PCH = {0}", channel);
					jw.WriteLine("GEN INP = \"KIOSK\"");
					jw.WriteLine("VUQ RGN = END");

					// Print ids run from 1 across the separator and the pages, so a separator
					// takes id 1 and the first page takes id 2.
					int printIndex = 0;
					// The threshold is checked against the prints of the whole order line, not
					// just this group.
					if (p.PrintOrderSeparatorPages && orderLine.CountTotalPrints() >= p.PrintOrderSeparatorPagesMinQuantity)
					{
						string seCcomposedTempJpg = "OrderSeparator.jpg";
						var finfo = idir.GetUniqueChildFile(seCcomposedTempJpg);
						// Group position is 1-based, so the separator can show, for example, group
						// 2 of 3.
						var se = orderEnvelope.CreateSeparatorElement(qty, group.IndexOf(gp) + 1, group.Count);
						var newSize = SizeUtils.GetAdjustedSize(new Size(orderLine.OutputProfileChannel.MaxWidth, orderLine.OutputProfileChannel.MaxHeight), new Size(3, 2));
						se.Width = newSize.Width;
						se.Height = newSize.Height;
						WindowsUtils.SaveToFile(se, 254, 254, finfo.FullName, 100);
						++printIndex;
						jw.WriteLine("");
						jw.WriteLine("[JOB]");
						if (p.Dialect == NoritsuOutputProfileDialect.NoritsuTenbyten)
						{
							// This dialect pads ids and quantities to three digits (7 becomes
							// "007"), while the other writes them unpadded.
							jw.WriteLine("PRT PID = {0}", printIndex.ToString("000"));
							jw.WriteLine("PRT TYP = STD");
							jw.WriteLine("PRT QTY = {0}", (1).ToString("000"));
							jw.WriteLine("IMG FMT = EXIF2 -J");
							jw.WriteLine("<IMG SRC = \"../IMAGE/{0}\">", finfo.Name);
							jw.WriteLine("VUQ RGN = BGN");
							jw.WriteLine("VUQ VNM = \"NORITSU KOKI\" -ATR \"QSSPrint\"");
						}
						else if (p.Dialect == NoritsuOutputProfileDialect.SurelabOrderController)
						{
							jw.WriteLine("PRT PID = {0}", printIndex);
							jw.WriteLine("PRT TYP = STD");
							jw.WriteLine("PRT QTY = {0}", 1);
							jw.WriteLine("IMG FMT = EXIF2 -J");
							jw.WriteLine("<IMG SRC = \"../IMAGE/{0}\">", finfo.Name);
							jw.WriteLine("CFG DSC = \"\" -ATR DTM");
							jw.WriteLine("VUQ RGN = BGN");
							jw.WriteLine("VUQ VNM = \"SEIKO EPSON\" -ATR \"SureLab OrderController\"");
						}
						jw.WriteLine("VUQ VER = 01.00");
						jw.WriteLine("VUQ RGN = END");
					}

					foreach (OrderPage pg in gp.Pages)
					{
						// Called before any work for each page.
						CheckStatus(true);
						++printIndex;
						string bp1 = pg.GetBackPrint1();
						string bp2 = pg.GetBackPrint2();
						var f = pg.Compose();
						// Image names carry the quantity as a prefix: quantity 2 and "a.jpg" give
						// "2-a.jpg". GetUniqueChildFile keeps equal names from clashing.
						string uName = string.Format("{0}-{1}", pg.Quantity, pg.FileName);
						var finfo = idir.GetUniqueChildFile(uName);
						f.CopyTo(finfo.FullName, true);
						jw.WriteLine("");
						jw.WriteLine("[JOB]");
						if (p.Dialect == NoritsuOutputProfileDialect.NoritsuTenbyten)
						{
							jw.WriteLine("PRT PID = {0}", printIndex.ToString("000"));
							jw.WriteLine("PRT TYP = STD");
							jw.WriteLine("PRT QTY = {0}", pg.Quantity.ToString("000"));
							jw.WriteLine("IMG FMT = EXIF2 -J");
							jw.WriteLine("<IMG SRC = \"../IMAGE/{0}\">", finfo.Name);
							jw.WriteLine("VUQ RGN = BGN");
							jw.WriteLine("VUQ VNM = \"NORITSU KOKI\" -ATR \"QSSPrint\"");
						}
						else if (p.Dialect == NoritsuOutputProfileDialect.SurelabOrderController)
						{
							jw.WriteLine("PRT PID = {0}", printIndex);
							jw.WriteLine("PRT TYP = STD");
							jw.WriteLine("PRT QTY = {0}", pg.Quantity);
							jw.WriteLine("IMG FMT = EXIF2 -J");
							jw.WriteLine("<IMG SRC = \"../IMAGE/{0}\">", finfo.Name);
							jw.WriteLine("CFG DSC = \"\" -ATR DTM");
							jw.WriteLine("VUQ RGN = BGN");
							jw.WriteLine("VUQ VNM = \"SEIKO EPSON\" -ATR \"SureLab OrderController\"");
						}
						jw.WriteLine("VUQ VER = 01.00");
						// With no first back-print text, the order number and image name are
						// printed instead, for example "123 <2-a.jpg>".
						if (!string.IsNullOrEmpty(bp1))
							jw.WriteLine("PRT CVP1 = 1 -STR \"{0}\"", bp1);
						else
							jw.WriteLine("PRT CVP1 = 1 -STR \"{0} <{1}>\"", orderName, uName);
						// With no second back-print text, the second line is switched off with 0.
						if (!string.IsNullOrEmpty(bp2))
							jw.WriteLine("PRT CVP2 = 1 -STR \"{0}\"", bp2);
						else
							jw.WriteLine("PRT CVP2 = 0");
						jw.WriteLine("VUQ RGN = END");
					}
					jw.Flush();
				}
				// Overwrites any existing job file of that name.
				tfodrFile.MoveTo(fodrFile.FullName, true);
				// The final name is made unique within the destination directory, and only its
				// last segment is passed to Rename.
				string uniqueDirName = PathUtils.GetUniqueDirectoryName(Path.Combine(directory.FullName, finalOrderName));
				tempOrderDir.Rename(new DirectoryInfo(uniqueDirName).Name);
			}
		}

		/// <summary>
		/// Formats fields separately, so the output does not depend on culture settings.
		/// </summary>
		private string FormatOrderDate(DateTime dt)
		{
			return dt.Year.ToString("0000") + ":" + dt.Month.ToString("00") + ":" + dt.Day.ToString("00") +
				":" + dt.Hour.ToString("00") + ":" + dt.Minute.ToString("00") + ":" + dt.Second.ToString("00");
		}

		/// <summary>
		/// In the padded dialect, a profile whose name contains "surelab" in any case gets a random
		/// GUID name ending in ".TMP", and any other profile gets "p" plus the envelope number.
		/// Other dialects use the bare number.
		/// </summary>
		private string GetTempOrderDirName(NoritsuOutputProfile outputProfile, string envelopeNumber)
		{
			if (outputProfile.Dialect == NoritsuOutputProfileDialect.NoritsuTenbyten)
			{
				if (outputProfile.Name.IndexOf("surelab", StringComparison.OrdinalIgnoreCase) >= 0)
					return Guid.NewGuid().ToString() + ".TMP";
				else
					return "p" + envelopeNumber;
			}
			else
				return envelopeNumber;
		}

		/// <summary>
		/// Replaces the %date%, %enduser%, %product% and %channel% placeholders, trims the result
		/// and prefixes it with an underscore. For example, "%channel%" with channel "A" gives
		/// "_A", and an empty or null template gives an empty string.
		/// </summary>
		private string ResolveTemplate(string template, OrderLine orderLine)
		{
			if (template.IsNullOrEmpty())
				return string.Empty;
			Settings.GetSettings(orderLine.Session);
			template = template.Replace("%date%", orderLine.Order.Date.ToString("yyyy-MM-dd"));
			template = template.Replace("%enduser%", orderLine.Order.PurgedEndUserName);
			// The product name and its options suffix are joined before being purged for file-name
			// use.
			template = template.Replace("%product%", (orderLine.Product.Name + orderLine.GetProductOptionsSuffix(null)).GetPurgedFileName());
			template = template.Replace("%channel%", orderLine.OutputProfileChannel.Name.GetPurgedFileName());
			return "_" + template.Trim();
		}
	}
}
