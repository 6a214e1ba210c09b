/*
 * Compresses the image files of each order folder once, as a per-order step driven by the
 * IterateOrdersWorkerThread base. For an order not yet flagged as compressed, it first deletes the
 * order's zip. It then compresses each non-text file through DotImageHelper. When a compressed
 * file gets a new path, it renames the matching section in the folder's .job file. Finally it
 * saves the Compressed flag. Per-image W and H values in Images.ini override the order's product
 * sizes and the configured dpi.
 */
using System;
using System.IO;
using System.Collections;
using Org.Mentalis.Files;
using ValnoRa.Common;
using ValnoRa.Common.Threading;
using ValnoRa.Extensions.Atalasoft.DotImage;

namespace ValnoRa.DiLand
{
	public class CompressOrdersWorkerThread : IterateOrdersWorkerThread
	{
		/// <summary>
		/// Default resolution passed to compression. Any image with positive W and H in Images.ini
		/// uses 0 instead.
		/// </summary>
		private int dpi = 400;
		private int jpegQuality = 90;

		public CompressOrdersWorkerThread(string srcPath) : base(srcPath) { }

		/// <summary>
		/// Creates a section named after the new file and copies Articolo and Qt from the old
		/// file's section. It writes num as the new name, then deletes the old section. Only the
		/// first matching section is handled. A missing job file, including the empty path from
		/// GetJobFilePath, changes nothing.
		/// </summary>
		private void ChangeFilePath(string jobFilePath, string oldFilePath, string newFilePath)
		{
			if (!File.Exists(jobFilePath))
			{
				return;
			}

			IniReader iniReader = new IniReader(jobFilePath);
			string fileName = Path.GetFileName(oldFilePath);
			string sectionName;

			foreach (string s in iniReader.GetSectionNames())
			{
				if (s.Equals(fileName))
				{
					sectionName = Path.GetFileName(newFilePath);
					iniReader.Write(sectionName, "num", sectionName);
					iniReader.Write(sectionName, "Articolo", iniReader.ReadString(s, "Articolo", ""));
					iniReader.Write(sectionName, "Qt", iniReader.ReadString(s, "Qt", ""));
					iniReader.DeleteSection(s);
					return;
				}
			}
		}

		/// <summary>
		/// Returns the first file with a .job extension, ignoring case, or an empty string when
		/// there is none.
		/// </summary>
		private string GetJobFilePath(string dirPath)
		{
			foreach (string filePath in Directory.GetFiles(dirPath))
			{
				string extension = Path.GetExtension(filePath);
				if (String.Compare(extension, ".job", true) == 0)
				{
					return filePath;
				}
			}
			return String.Empty;
		}

		/// <summary>
		/// Extensions are compared in lower case. A file with no extension counts as compressible.
		/// </summary>
		private bool CanCompressFile(string filePath)
		{
			string extension = Path.GetExtension(filePath);
			extension = extension.ToLower();
			switch (extension)
			{
				case ".xml":
				case ".job":
				case ".ini":
				case ".txt":
				case ".rtf":
					return false;
				default:
					return true;
			}
		}

		/// <summary>
		/// If Images.ini has a section for the file with positive W and H, sets dpi to 0 and puts
		/// the larger side in origMaxSize. For example, W=1800 and H=1200 give max 1800 and min
		/// 1200. Otherwise the ref values stay as passed.
		/// </summary>
		private void GetImageCompressionSize(string orderFolder, string filePath, ref int origMinSize, ref int origMaxSize, ref int dpi)
		{
			string xmlFilePath = Path.Combine(orderFolder, "Images.ini");
			if (!File.Exists(xmlFilePath))
			{
				return;
			}

			IniReader iniReader = new IniReader(xmlFilePath);
			ArrayList sectionNames = new ArrayList(iniReader.GetSectionNames());

			string fileName = Path.GetFileName(filePath);
			if (sectionNames.Contains(fileName))
			{
				int width = iniReader.ReadInteger(fileName, "W", 0);
				int height = iniReader.ReadInteger(fileName, "H", 0);
				if (width > 0 && height > 0)
				{
					dpi = 0;
					if (height > width)
					{
						origMaxSize = height;
						origMinSize = width;
					}
					else
					{
						origMaxSize = width;
						origMinSize = height;
					}
				}
			}
		}

		private void CompressOrderFolder(string orderFolder, int origMinSize, int origMaxSize)
		{
			string jobFilePath = GetJobFilePath(orderFolder);

			foreach (string filePath in Directory.GetFiles(orderFolder))
			{
				CheckForCancel();

				// Prima di eliminare i file viene calcolato il progresso
				int fileSize = CommonHelper.GetFileSize(filePath);
				bool canCompress = CanCompressFile(filePath);
				if (canCompress)
				{
					// Sizes and dpi are copied per file, so W/H values of one image do not carry
					// over to later files or orders handled by this instance.
					int minSize = origMinSize;
					int maxSize = origMaxSize;
					int fileDpi = dpi;
					GetImageCompressionSize(orderFolder, filePath, ref minSize, ref maxSize, ref fileDpi);
					string compressedFilePath = DotImageHelper.CompressImage(filePath, jpegQuality, minSize, maxSize, fileDpi);
					// A returned path that differs, ignoring case, means the file was renamed, so
					// the job file must follow it.
					bool modified = String.Compare(filePath, compressedFilePath, true) != 0;
					if (modified)
					{
						ChangeFilePath(jobFilePath, filePath, compressedFilePath);
					}
				}
				IncProgressValue(fileSize);
			}
		}

		protected override string GetOperation()
		{
			return "STR_Op_CompressingOrders";
		}

		/// <summary>
		/// An order that is already compressed still adds its folder size to progress, so the total
		/// advances as it would for a compressed one.
		/// </summary>
		protected override void ExecuteOrder(OrderInfo orderInfo)
		{
			if (!orderInfo.Compressed)
			{
				orderInfo.DeleteZipFile();
				CompressOrderFolder(orderInfo.OrderPath, orderInfo.ProductHeight, orderInfo.ProductWidth);
				Log("{0} compresso", orderInfo.Number);
				orderInfo.Compressed = true;
				orderInfo.Save();
			}
			else
			{
				Log("{0} già compresso", orderInfo.Number);
				IncProgressValue(CommonHelper.GetDirectorySize(orderInfo.OrderPath));
			}
		}

		public int Dpi
		{
			get { return dpi; }
			set { dpi = value; }
		}

		public int JpegQuality
		{
			get { return jpegQuality; }
			set { jpegQuality = value; }
		}
	}
}
