using System;
using System.IO;
using ICSharpCode.SharpZipLib.Zip;
using ICSharpCode.SharpZipLib.Checksum;

namespace ValnoRa.DiLand
{
	/// <summary>
	/// Static helpers that write zip files with SharpZipLib and extract them.
	/// </summary>
	public class ZipHelper
	{
		private ZipHelper() {}

		private static void AddFolder2Zip(ZipOutputStream zip, DirectoryInfo di, string internalzippath)
		{
			// Entry names use forward slashes and a trailing slash marks a directory entry.
			string dirpath = internalzippath + di.Name + "/";
			Crc32 crc = new Crc32();
			ZipEntry entry = new ZipEntry(dirpath);
			entry.Crc = crc.Value;
			zip.PutNextEntry(entry);

			foreach (FileInfo fi in di.GetFiles())
			{
				AddFile2Zip(zip, fi, dirpath);
			}

			foreach (DirectoryInfo d in di.GetDirectories())
			{
				AddFolder2Zip(zip, d, dirpath);
			}
		}

		private static void AddFile2Zip(ZipOutputStream zip, FileInfo fi, string internalzippath)
		{
			Crc32 crc = new Crc32();

			using (FileStream fs = File.OpenRead(fi.FullName))
			{
				// The whole file is read into memory at once, so very large files need a matching
				// amount of memory.
				byte[] buffer = new byte[fs.Length];
				fs.Read(buffer, 0, buffer.Length);

				ZipEntry entry = new ZipEntry(internalzippath + fi.Name);
				entry.DateTime = DateTime.Now;
				entry.Size = fs.Length;
				// The size and CRC are set before PutNextEntry because SharpZipLib writes them in
				// the entry header.
				fs.Close();
				crc.Reset();
				crc.Update(buffer);
				entry.Crc = crc.Value;
				zip.PutNextEntry(entry);
				zip.Write(buffer, 0, buffer.Length);
			}
		}

		/// <summary>
		/// Zippa la directory sorgente mantando i file all'interno della cartella sorgente
		/// </summary>
		/// <param name="path"></param>
		/// <param name="sourceDirectory"></param>
		public static void ZipFiles(string path, int level, string sourceDirectory)
		{
			// Only files at the top level are included, and subfolders are ignored.
			string[] files = Directory.GetFiles(sourceDirectory);
			Crc32 crc = new Crc32();
			using (ZipOutputStream s = new ZipOutputStream(File.Create(path)))
			{
				s.SetLevel(level);
				foreach (string file in files)
				{
					using (FileStream fs = File.OpenRead(file))
					{
						byte[] buffer = new byte[fs.Length];
						fs.Read(buffer, 0, buffer.Length);
						string entryName = Path.GetFileName(file);
						ZipEntry entry = new ZipEntry(entryName);
						entry.DateTime = DateTime.Now;
						entry.Size = fs.Length;
						fs.Close();
						crc.Reset();
						crc.Update(buffer);
						entry.Crc = crc.Value;
						s.PutNextEntry(entry);
						s.Write(buffer, 0, buffer.Length);
					}
				}
				s.Finish();
				s.Close();
			}
		}

		/// <summary>
		/// Zippa un singolo file
		/// </summary>
		/// <param name="ZipFilePath"></param>
		/// <param name="level"></param>
		/// <param name="OriginalFilePath"></param>
		public static void ZipFile(string ZipFilePath, int level, string OriginalFilePath)
		{
			FileInfo fi = new FileInfo(OriginalFilePath);
			using (ZipOutputStream s = new ZipOutputStream(File.Create(ZipFilePath)))
			{
				s.SetLevel(level);
				AddFile2Zip(s, fi, string.Empty);
				s.Finish();
				s.Close();
			}
		}

		/// <summary>
		/// Zippa la cartella mantenendo la cartella di origine all'interno del file
		/// zippato (utile per zippare cartelle come C:\Images\ dove si vuole il file img001.tif all'interno
		/// della cartella Images)
		/// </summary>
		/// <param name="ZipFilePath"></param>
		/// <param name="level"></param>
		/// <param name="OriginalFolderPath"></param>
		public static void ZipFolder(string ZipFilePath, int level, string OriginalFolderPath)
		{
			DirectoryInfo di = new DirectoryInfo(OriginalFolderPath);
			using (ZipOutputStream s = new ZipOutputStream(File.Create(ZipFilePath)))
			{
				s.SetLevel(level);
				AddFolder2Zip(s, di, string.Empty);
				s.Finish();
				s.Close();
			}
		}

		/// <summary>
		/// Zippa il contenuto della cartella senza mettere in zip la cartella di origine ma tanto i file e le cartelle
		/// all'interno della cartella di origine
		/// </summary>
		/// <param name="zipFilePath"></param>
		/// <param name="folder"></param>
		public static void ZipContent(string zipFilePath, int level, string folder)
		{
			// Subfolders are written before the loose files. Each entry sits at the root of the
			// zip, without the containing folder.
			using (ZipOutputStream s = new ZipOutputStream(File.Create(zipFilePath)))
			{
				s.SetLevel(level);
				foreach (string dirPath in Directory.GetDirectories(folder))
				{
					DirectoryInfo di = new DirectoryInfo(dirPath);
					AddFolder2Zip(s, di, string.Empty);
				}

				foreach (string filePath in Directory.GetFiles(folder))
				{
					FileInfo fi = new FileInfo(filePath);
					AddFile2Zip(s, fi, string.Empty);
				}
				s.Finish();
				s.Close();
			}
		}

		/// <summary>
		/// Rejects entries whose resolved path falls outside the output folder, such as names
		/// containing "..\".
		/// </summary>
		private static string GetEntryPath(string outFolder, string entryName)
		{
			string fullOutFolder = Path.GetFullPath(outFolder);
			string fullPath = Path.GetFullPath(outFolder + entryName);
			if (!fullPath.StartsWith(fullOutFolder, StringComparison.OrdinalIgnoreCase))
			{
				throw new IOException("Percorso non valido nel file zip: " + entryName);
			}
			return fullPath;
		}

		public static void UnZip(string ZipFilePath, string DestinationPath)
		{
			// The trailing backslash is needed because the entry name is appended by plain
			// concatenation.
			string outFolder = DestinationPath.EndsWith("\\") ? DestinationPath : DestinationPath + "\\";
			using (FileStream fs = File.OpenRead(ZipFilePath))
			{
				using (ZipInputStream s = new ZipInputStream(fs))
				{
					ZipEntry theEntry;
					while ((theEntry = s.GetNextEntry()) != null)
					{
						if (theEntry.IsDirectory)
						{
							// Directory entries only create folders. File entries create their
							// parent folders when needed.
							Directory.CreateDirectory(GetEntryPath(outFolder, theEntry.Name));
						}
						else
						{
							string entryPath = GetEntryPath(outFolder, theEntry.Name);
							Directory.CreateDirectory(Path.GetDirectoryName(entryPath));
							using (FileStream streamWriter = File.Create(entryPath))
							{
								int size = 2048;
								byte[] data = new byte[2048];
								while (true)
								{
									size = s.Read(data, 0, data.Length);
									if (size > 0)
										streamWriter.Write(data, 0, size);
									else
										break;
								}
								streamWriter.Close();
							}
						}
					}
					s.Close();
				}
			}
		}
	}
}
