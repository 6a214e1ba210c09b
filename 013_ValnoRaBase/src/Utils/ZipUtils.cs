/*
 * Creates and extracts ZIP archives with two libraries. Most archives are written through
 * SharpZipLib's ZipOutputStream: AddDirectoryToZip recurses into folders, and AddFileToZip writes
 * one entry per file. The e-mail variant uses DotNetZip and can encrypt with AES or weak PKZIP.
 * Extraction tries SharpZipLib's streaming reader first and falls back to DotNetZip. Both
 * extraction paths pass every entry through GetEntryFullPath, which throws when an entry would
 * land outside the destination folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using ICSharpCode.SharpZipLib.Zip;
using ICSharpCode.SharpZipLib.Checksum;
using ValnoRa.Base.IO;
using ValnoRa.Base.Logging;
using Ionic.Zlib;

namespace ValnoRa.Base.Utils
{
    public static class ZipUtils
    {
        /// <summary>
        /// Any exception from the SharpZipLib pass is logged, and the whole archive is extracted
        /// again with DotNetZip, overwriting files the first pass already wrote. An exception from
        /// the fallback reaches the caller. A null or empty password sets no password.
        /// </summary>
        public static void UnZip(string ZipFilePath, string DestinationPath, string password = null)
        {
            try
            {
                UnZipViaSharpZipLib(ZipFilePath, DestinationPath, password);
            }
            catch (Exception ex)
            {
                LogManager.GenericLogger.Error(ex);

                //Backup implementation if SharpZipLib does not work with certain files
                UnZipViaDotNetZip(ZipFilePath, DestinationPath, password);
            }
        }

        /// <summary>
        /// The folder's own name becomes the archive's top folder: zipping C:\data gives the
        /// entries data/, data/a.txt and data/sub/. The file at path is created or overwritten, and
        /// level is SharpZipLib's 0-9 compression level, 9 by default.
        /// </summary>
        public static void ZipDirectory(string path, string directory, int level = 9)
        {
            DirectoryInfo di = new DirectoryInfo(directory);
            using (FileStream fsOut = File.Create(path))
            using (ZipOutputStream zip = new ZipOutputStream(fsOut))
            {
                zip.SetLevel(level);
                AddDirectoryToZip(zip, di, String.Empty);

                // Finish writes the archive's central directory. Close then also closes the
                // underlying file stream, so the Dispose calls that follow find both streams
                // already closed.
                zip.Finish();
                zip.Close();
            }
        }

        /// <summary>
        /// Unlike ZipDirectory, subfolders and files go to the archive root with no top folder. A
        /// password with content is set before any entry is written, so every entry is encrypted.
        /// </summary>
        public static void ZipDirectoryContent(string path, string directory, int level = 9, string password = null)
        {
            using (FileStream fsOut = File.Create(path))
            using (ZipOutputStream zip = new ZipOutputStream(fsOut))
            {
                zip.SetLevel(level);
                if (StringUtils.HasContent(password))
                {
                    zip.Password = password;
                }

                foreach (string directoryPath in Directory.GetDirectories(directory))
                {
                    DirectoryInfo di = new DirectoryInfo(directoryPath);
                    AddDirectoryToZip(zip, di, String.Empty);
                }

                foreach (string filePath in Directory.GetFiles(directory))
                {
                    FileInfo fi = new FileInfo(filePath);
                    AddFileToZip(zip, fi, string.Empty);
                }

                zip.Finish();
                zip.Close();
            }
        }

        /// <summary>
        /// Builds the archive with DotNetZip at best compression. A password with content selects
        /// WinZip AES-256 when highEncryption is true and weak PKZIP otherwise; an empty password
        /// leaves the entries unencrypted. AddDirectory with an empty path puts the folder's
        /// contents at the root.
        /// </summary>
        public static void ZipDirectoryContentToEmailAttach(string destFilePath, string sourceDirPath, string password, bool highEncryption)
        {
            Ionic.Zip.ZipFile zip = new Ionic.Zip.ZipFile();
            zip.CompressionLevel = CompressionLevel.BestCompression;

            if (StringUtils.HasContent(password))
            {
                zip.Password = password;

                if (highEncryption)
                {
                    zip.Encryption = Ionic.Zip.EncryptionAlgorithm.WinZipAes256;
                }
                else
                {
                    zip.Encryption = Ionic.Zip.EncryptionAlgorithm.PkzipWeak;
                }
            }

            zip.AddDirectory(sourceDirPath, String.Empty);

            using (var os = File.Create(destFilePath))
            {
                zip.Save(os);
            }
        }

        public static void ZipFile(string path, string file, int level = 9)
        {
            FileInfo fi = new FileInfo(file);
            using (FileStream fsOut = File.Create(path))
            using (ZipOutputStream zip = new ZipOutputStream(fsOut))
            {
                zip.SetLevel(level);
                AddFileToZip(zip, fi, string.Empty);
                zip.Finish();
                zip.Close();
            }
        }

        /// <summary>
        /// Each file becomes a root entry named by its file name alone, so same-named files from
        /// different folders give entries with the same name. Every file is read whole into memory,
        /// and its CRC is computed before PutNextEntry.
        /// </summary>
        public static void ZipFiles(string path, IEnumerable<string> files, int level = 9)
        {
            Crc32 crc = new Crc32();

            using (FileStream fileStreamOut = File.Create(path))
            using (ZipOutputStream zipOutputStream = new ZipOutputStream(fileStreamOut))
            {
                zipOutputStream.SetLevel(level);

                foreach (var file in files)
                {
                    using (FileStream fileStream = File.OpenRead(file))
                    {
                        byte[] buffer = new byte[fileStream.Length];
                        fileStream.Read(buffer, 0, buffer.Length);

                        string fileName = Path.GetFileName(file);
                        ZipEntry entry = new ZipEntry(fileName);
                        entry.DateTime = DateTime.Now;
                        entry.Size = fileStream.Length;

                        fileStream.Close();
                        crc.Reset();
                        crc.Update(buffer);
                        entry.Crc = crc.Value;

                        zipOutputStream.PutNextEntry(entry);
                        zipOutputStream.Write(buffer, 0, buffer.Length);
                    }
                }

                zipOutputStream.Finish();
                zipOutputStream.Close();
            }
        }

        private static void AddDirectoryToZip(ZipOutputStream zip, DirectoryInfo di, string internalZipPath)
        {
            // The trailing '/' marks the entry as a folder, and its CRC is the value for no data.
            // Files are added before subfolders, and names build up through recursion (docs/,
            // docs/img/, docs/img/a.png), so an empty folder still gets an entry.
            string newInternalZipPath = internalZipPath + di.Name + "/";
            Crc32 crc = new Crc32();
            ZipEntry ze = new ZipEntry(newInternalZipPath);
            ze.Crc = crc.Value;
            zip.PutNextEntry(ze);
            foreach (FileInfo fi in di.GetFiles())
            {
                AddFileToZip(zip, fi, newInternalZipPath);
            }

            foreach (DirectoryInfo subDir in di.GetDirectories())
            {
                AddDirectoryToZip(zip, subDir, newInternalZipPath);
            }
        }

        private static void AddFileToZip(ZipOutputStream zip, FileInfo fi, string internalZipPath)
        {
            // Reads the whole file into one buffer sized to its length. Size and Crc are set from
            // that buffer before PutNextEntry, so they go out with the entry header; entries are
            // stamped with the current time.
            Crc32 crc = new Crc32();
            using (FileStream fs = File.OpenRead(fi.FullName))
            {
                byte[] buffer = new byte[fs.Length];
                fs.Read(buffer, 0, buffer.Length);
                ZipEntry entry = new ZipEntry(internalZipPath + fi.Name);
                entry.DateTime = DateTime.Now;
                entry.Size = fs.Length;

                fs.Close();
                crc.Reset();
                crc.Update(buffer);
                entry.Crc = crc.Value;

                zip.PutNextEntry(entry);
                zip.Write(buffer, 0, buffer.Length);
            }
        }

        private static void UnZipViaDotNetZip(string ZipFilePath, string DestinationPath, string password)
        {
            using (Ionic.Zip.ZipFile zipFile = Ionic.Zip.ZipFile.Read(ZipFilePath))
            {
                if (StringUtils.HasContent(password))
                {
                    zipFile.Password = password;
                }
                foreach (Ionic.Zip.ZipEntry e in zipFile)
                {
                    // The returned path is discarded; the call is made for its check, which throws
                    // IOException before Extract writes an entry whose name resolves outside
                    // DestinationPath.
                    GetEntryFullPath(DestinationPath, e.FileName);
                    e.Extract(DestinationPath, Ionic.Zip.ExtractExistingFileAction.OverwriteSilently);
                }
            }
        }

        private static void UnZipViaSharpZipLib(string ZipFilePath, string DestinationPath, string password)
        {
            // A trailing separator is ensured so entry names append directly as child paths.
            string Directory = DestinationPath.EndsWith(Path.DirectorySeparatorChar.ToString()) ? DestinationPath : DestinationPath + Path.DirectorySeparatorChar;
            using (FileStream fileStreamIn = File.OpenRead(ZipFilePath))
            using (ZipInputStream zipInStream = new ZipInputStream(fileStreamIn))
            {
                if (StringUtils.HasContent(password))
                {
                    zipInStream.Password = password;
                }

                ZipEntry entry;
                while ((entry = zipInStream.GetNextEntry()) != null)
                {
                    if (entry.IsDirectory)
                    {
                        System.IO.Directory.CreateDirectory(GetEntryFullPath(Directory, entry.Name));
                    }
                    else
                    {
                        string fileName = GetEntryFullPath(Directory, entry.Name);
                        FileInfoEx file = new FileInfoEx(fileName);
                        file.Parent.Require();
                        using (FileStream fileStreamOut = File.Create(fileName))
                        {
                            // File entries are copied in 2048-byte chunks until Read returns 0 or
                            // less; File.Create overwrites any existing file of that name.
                            int size = 2048;
                            byte[] data = new byte[2048];
                            while (true)
                            {
                                size = zipInStream.Read(data, 0, data.Length);

                                if (size <= 0)
                                {
                                    break;
                                }

                                fileStreamOut.Write(data, 0, size);
                            }
                            fileStreamOut.Close();
                        }
                    }
                }
                zipInStream.Close();
            }
        }

        /// <summary>
        /// Resolves entryName under directory, using the current folder when directory is null or
        /// empty. It throws IOException when the result doesn't start with that base, comparing
        /// case-insensitively. With base C:\out\, ../x.txt resolves to C:\x.txt and is rejected,
        /// while sub/a.txt gives C:\out\sub\a.txt.
        /// </summary>
        private static string GetEntryFullPath(string directory, string entryName)
        {
            string basePath = Path.GetFullPath(string.IsNullOrEmpty(directory) ? "." : directory);
            // The separator is appended so that a sibling such as C:\out2 cannot pass the prefix
            // test for C:\out.
            if (!basePath.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                basePath += Path.DirectorySeparatorChar;
            }

            string fullPath = Path.GetFullPath(basePath + entryName);
            if (!fullPath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase))
            {
                throw new IOException("Zip entry '" + entryName + "' lies outside the destination folder.");
            }

            return fullPath;
        }
    }
}
