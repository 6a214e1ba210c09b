/*
 * Prints one order envelope on an Agfa minilab. It first rewrites the tool's AgfaMinilab.ini and
 * formats.ini with device and format settings drawn from the profile and channel. It then builds
 * an order folder holding order.ini and numbered JPEG images, with an optional separator image
 * first. Next it either runs PrnMinilabAgfa.exe on that folder and checks its console output, or,
 * when a remote orders directory is set, leaves the folder there with an empty confirmed.txt. Each
 * envelope must hold exactly one order line.
 */
using System;
using System.Diagnostics;
using System.Linq;
using ValnoRa.Base;
using ValnoRa.Base.IO;
using Org.Mentalis.Files;


namespace ValnoRa.DiLand.Library.Domain.OutputProfiles.PrnMinilabAgfa
{
	internal class PrnMinilabAgfaProcessOrderEnvelopeJob : ProcessOrderEnvelopeJob
	{
		/// <summary>
		/// Tool folder supplied by the profile's GetProcessJob; it holds the executable and the
		/// zero subfolder.
		/// </summary>
		readonly DirectoryInfoEx baseDirectory;


		public PrnMinilabAgfaProcessOrderEnvelopeJob(object orderEnvelopeKey, string baseDirectoryPath)
			: base(orderEnvelopeKey)
		{
			baseDirectory = new DirectoryInfoEx(baseDirectoryPath, true);
		}

		protected override void ProcessOrderEnvelope(OrderEnvelope orderEnvelope)
		{
			// Cleared when the order goes to a remote directory, which skips running the
			// executable.
			bool processExecutable = true;
			var outputProfile = (PrnMinilabAgfaOutputProfile)orderEnvelope.OutputProfile;
			// Single() throws if the envelope holds zero lines or more than one.
			var orderLine = orderEnvelope.OrderLinesInThisEnvelope.Single();
			var outputProfileChannel = (PrnMinilabAgfaOutputProfileChannel)orderLine.OutputProfileChannel;
			// Uses the order's suggested envelope number and falls back to the envelope's own
			// Number.
			var orderEnvelopeNumber = orderEnvelope.Order.SuggestedEnvelopeNumber.OrDefault(orderEnvelope.Number);
			var agfaDirectory = baseDirectory.GetChildDirectory("zero");
			var agfaConfigDirectory = agfaDirectory.GetChildDirectory("config");
			var formatsIni = new IniReader(agfaConfigDirectory.GetChildFile("formats.ini").FullName);
			var agfaMinilabIni = new IniReader(agfaConfigDirectory.GetChildDirectory("output").GetChildFile("AgfaMinilab.ini").FullName);
			// The device section is rewritten on every run, so the tool always sees the current
			// profile's MachineID.
			agfaMinilabIni.Write("device", "server", "localhost");
			agfaMinilabIni.Write("device", "kiosk_name", string.Empty);
			agfaMinilabIni.Write("device", "machineID", outputProfile.MachineID);
			agfaMinilabIni.Write("device", "timetosleep", "0");
			agfaMinilabIni.Write("device", "back_text", string.Empty);
			agfaMinilabIni.Write("device", "dealer_nr", string.Empty);
			agfaMinilabIni.Write("device", "operator_name", string.Empty);
			var formatName = outputProfileChannel.Name.Purge('_');
			// Width takes the channel height and Length its width: a 102 by 152 channel writes
			// Width=102 and Length=152. Convert.ToInt32 rounds to the nearest whole number.
			agfaMinilabIni.Write(formatName, "Width", Convert.ToInt32(outputProfileChannel.HeightInMm));
			agfaMinilabIni.Write(formatName, "Length", Convert.ToInt32(outputProfileChannel.WidthInMm));
			// The same width is written again under the key spelled "Lenght".
			agfaMinilabIni.Write(formatName, "Lenght", Convert.ToInt32(outputProfileChannel.WidthInMm));
			// Any paper type other than Glossy maps to the matte surface text.
			var surface =  orderLine.PaperType == PaperType.Glossy ? outputProfile.PaperSurfaceGlossy : outputProfile.PaperSurfaceMatte;
			agfaMinilabIni.Write(formatName, "Paper_Surface", surface);
			formatsIni.Write(formatName, "Output_profile", formatName);
			formatsIni.Write(formatName, "Device", "AgfaMinilab");
			formatsIni.Write(formatName, "Fit", "FALSE");
			var destinationDirectory = agfaDirectory.GetChildDirectory("orders");
			// The local orders folder is emptied before every job, even when the order then goes
			// to the remote directory.
			destinationDirectory.SafeDeleteContent();
			if(outputProfile.RemoteOrdersDirectory.HasContent())
			{
				destinationDirectory = new DirectoryInfoEx(outputProfile.RemoteOrdersDirectory, true);
				processExecutable = false;
			}
			var agfaOrderDirectoryName = string.Join("-", new[] { orderEnvelopeNumber, orderLine.Order.EndUserName }).Purge('_');
			// A unique name keeps a new order from landing in an existing folder with the same
			// envelope number and customer name.
			var agfaOrderDirectory = destinationDirectory.GetUniqueChildDirectory(agfaOrderDirectoryName);
			var agfaOrderFile = agfaOrderDirectory.GetChildFile("order.ini");
			var agfaOrderIni = new IniReader(agfaOrderFile.FullName);
			agfaOrderIni.Write("order", "Paper_Surface", surface);
			agfaOrderIni.Write("order", "Width", Convert.ToInt32(outputProfileChannel.HeightInMm));
			agfaOrderIni.Write("order", "Length", Convert.ToInt32(outputProfileChannel.WidthInMm));
			agfaOrderIni.Write("order", "Lenght", Convert.ToInt32(outputProfileChannel.WidthInMm));
			agfaOrderIni.Write("order", "format", formatName);
			agfaOrderIni.Write("order", "done", "FALSE");
			agfaOrderIni.Write("order", "quantity", "1");
			agfaOrderIni.Write("order", "status", 1101);
			if(orderLine.PaperType == PaperType.Glossy)
			{
				agfaOrderIni.Write("order", "Glossy", "TRUE");
			}
			else
			{
				agfaOrderIni.Write("order", "Glossy", "FALSE");
			}
			// Counts image sections, which are numbered from img1; when a separator is printed, it
			// takes img1.
			int index = 0;
			// A separator is printed when the profile enables it and the line's total prints reach
			// the minimum, or whenever the order itself requests one.
			var printOrderSeparatorPages = outputProfile.PrintOrderSeparatorPages && (orderLine.CountTotalPrints() >= outputProfile.PrintOrderSeparatorPagesMinQuantity);
			if(orderLine.Order.PrintOrderSeparatorPages)
			{
				printOrderSeparatorPages = true;
			}
			if(printOrderSeparatorPages)
			{
				index = index + 1;
				var separatorFile = agfaOrderDirectory.GetUniqueChildFile("OrderSeparator.jpg");
				var separatorPage = orderEnvelope.CreateSeparatorElement(orderLine.CountTotalPrints(), 1, 1);
				var size = new System.Windows.Size(orderLine.OutputProfileChannel.MaxWidth, orderLine.OutputProfileChannel.MaxHeight).GetAdjustedSize(new System.Windows.Size(3, 2));
				separatorPage.Width = size.Width;
				separatorPage.Height = size.Height;
				separatorPage.SaveToFile(254, 254, separatorFile.FullName, 100);
				var section = "img" + index;
				agfaOrderIni.Write(section, "src", separatorFile.Name);
				agfaOrderIni.Write(section, "origName", separatorFile.Name);
				agfaOrderIni.Write(section, "copies", 1);
				agfaOrderIni.Write(section, "back_text", string.Empty);
			}
			foreach(var page in orderLine.GetQueueOfPagesToPrint(false))
			{
				index = index + 1;
				var file = page.Compose();
				// Images are named from the running index, so the third section becomes
				// "000003.jpg".
				var imageName = index.ToString("000000") + ".jpg";
				var dest = agfaOrderDirectory.GetUniqueChildFile(imageName);
				file.CopyTo(dest.FullName, true);
				var subSection = "img" + index;
				agfaOrderIni.Write(subSection, "src", imageName);
				agfaOrderIni.Write(subSection, "origName", page.FileName);
				agfaOrderIni.Write(subSection, "copies", 1);
				var printBackId1 = (page.GetBackPrint1().OrDefault(string.Join("-", new[] { orderEnvelopeNumber, orderLine.Order.EndUserName.Purge('_') }))).Left(25);
				var printBackId2 = (page.GetBackPrint2().OrDefault(page.FileName)).Left(25);
				agfaOrderIni.Write(subSection, "back_text", printBackId1 + "\\n" + printBackId2);
			}
			// The count includes the separator section when one was written.
			agfaOrderIni.Write("img_list", "number", index);
			if(processExecutable)
			{
				var processFile = baseDirectory.GetChildFile("PrnMinilabAgfa.exe");
				var startInfo = new ProcessStartInfo(processFile.FullName)
				{
					Arguments = "\"" + agfaOrderDirectory.Name + "\"",
					CreateNoWindow = true,
					WorkingDirectory = baseDirectory.FullName,
					WindowStyle = ProcessWindowStyle.Hidden,
					UseShellExecute = false,
					RedirectStandardError = true,
					RedirectStandardInput = true,
					RedirectStandardOutput = true,
				};
				var proc = Process.Start(startInfo);
				proc.BeginErrorReadLine();
				// The output stream is read to its end before waiting for the tool to exit, and the
				// error stream is drained in the background.
				var processOutputMessage = proc.StandardOutput.ReadToEnd().OrDefault("");
				proc.WaitForExit();
				// Succeeds only if the upper-cased output contains "FINISHED *". Otherwise the
				// output is logged and thrown as the exception message, so empty output also
				// fails.
				if(processOutputMessage.ToUpperInvariant().Contains("FINISHED *"))
				{
					Logger.Info(processOutputMessage);
				}
				else
				{
					Logger.Error(processOutputMessage);
					throw new ApplicationException(processOutputMessage);
				}
			}
			else
			{
				// Written in the remote folder in place of running the tool.
				FileUtils.CreateEmptyFile(agfaOrderDirectory.GetChildFile("confirmed.txt").FullName);
			}
		}
	}
}
