/*
 * Static file helpers: byte-by-byte equality, MD5 hex hashing, a lock probe, a check of the SVG
 * root element, deletion that clears read-only, and a reversible scramble of a file's first bytes.
 * ProtectOrUnprotect is the involved one. It keeps a copy of the bytes it is about to overwrite in
 * a side file next to the original, so that the next call can roll back an interrupted run. It
 * marks protected files by appending _p to the extension.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml;
using System.Security.Cryptography;
using System.Text;

namespace ValnoRa.Base.IO
{
    public static class FileUtils
    {
        public static void CreateEmptyFile(string path)
        {
            using (var createdFileStream = File.Create(path))
            {
                createdFileStream.Close();
            }
        }

        public static bool FilesAreEqual(string path1, string path2)
        {
            var file1 = new FileInfo(path1);
            var file2 = new FileInfo(path2);

            // Different content size
            if (file1.Length != file2.Length)
            {
                return false;
            }

            // Check content
            using (var stream1 = file1.OpenRead())
            {
                using (var stream2 = file2.OpenRead())
                {
                    // The lengths are equal here, so reading file1.Length bytes from each stream
                    // covers the whole content; the first differing byte returns false.
                    for (var count = 0; count < file1.Length; count += 1)
                    {
                        if (stream1.ReadByte() != stream2.ReadByte())
                        {
                            return false;
                        }
                    }
                }
            }

            return true;
        }

        public static string Hash(string path)
        {
            using (var file = File.OpenRead(path))
            {
                using (var md5 = new MD5CryptoServiceProvider())
                {
                    var hashContent = md5.ComputeHash(file);
                    var hashStringBuilder = new StringBuilder();
                    foreach (var t in hashContent)
                    {
                        // Two uppercase hex digits per byte, so the 16-byte MD5 digest yields a
                        // 32-character string.
                        hashStringBuilder.Append(string.Format("{0:X2}", t));
                    }

                    return hashStringBuilder.ToString();
                }
            }
        }

        public static bool IsFileLocked(string path)
        {
            var locked = false;
            FileStream stream = null;

            try
            {
                // Opening for exclusive read/write means any sharing conflict or access denial
                // counts as locked; a missing file throws an IOException subtype and so also
                // reports true.
                stream = File.Open(path, FileMode.Open, FileAccess.ReadWrite, FileShare.None);
            }
            catch (UnauthorizedAccessException)
            {
                locked = true;
            }
            catch (IOException)
            {
                locked = true;
            }
            finally
            {
                if (stream != null)
                {
                    stream.Close();
                }
            }

            return locked;
        }

        public static bool IsSvgFile(string path)
        {
            try
            {
                using (var fileStream = System.IO.File.OpenRead(path))
                {
                    using (XmlReader reader = XmlReader.Create(fileStream))
                    {
                        // Only the first element is examined: MoveToContent skips the declaration,
                        // comments and whitespace, and any read or parse error means not SVG.
                        return
                            (reader.MoveToContent() == XmlNodeType.Element) &&
                            ("svg".Equals(reader.Name, StringComparison.OrdinalIgnoreCase));
                    }
                }
            }
            catch
            {
                return false;
            }
        }

        public static void ProtectOrUnprotect(string path, bool apply)
        {
            var fileInfo = new FileInfo(path);

            if ((fileInfo.Attributes & FileAttributes.System) == FileAttributes.System)
            {
                // System file not to protect
                return;
            }

            // At most the first 1024 bytes are scrambled; a shorter file is scrambled whole, and
            // an empty file gives an empty buffer.
            var initialDataCount = Convert.ToInt32(Math.Min(1024, fileInfo.Length));
            // Both states share side-file names: a.txt and a.txt_p both map to a.txt_uh, a.txt_ph
            // and a.txt_t.
            var originalPath = path.EndsWith("_p") ? (path.Substring(0, path.Length - 2)) : path;
            var unprotectDataFileInfo = new FileInfo(originalPath + "_uh");
            var protectDataFileInfo = new FileInfo(originalPath + "_ph");
            var tempFileInfo = new FileInfo(originalPath + "_t");

            // The side files themselves are never processed, which matters when a whole directory
            // tree is walked.
            if (new[] { "_uh", "_ph", "_t" }.Any(x => fileInfo.Extension.EndsWith(x)))
            {
                // Temporary protection file
                return;
            }

            // Recovery from an interrupted earlier call. A protected file with a leftover _ph copy
            // gets those bytes written back. An unprotected file with a leftover _uh copy gets the
            // same. Either way the file returns to the state it had before that call started.
            if (fileInfo.Extension.EndsWith("_p"))
            {
                if (protectDataFileInfo.Exists)
                {
                    var initialData = File.ReadAllBytes(protectDataFileInfo.FullName);
                    using (var saveFileStream = File.Open(fileInfo.FullName, FileMode.Open, FileAccess.ReadWrite))
                    {
                        saveFileStream.Position = 0;
                        saveFileStream.Write(initialData, 0, initialData.Length);
                    }
                    protectDataFileInfo.Delete();
                }
            }
            else
            {
                if (unprotectDataFileInfo.Exists)
                {
                    var initialData = File.ReadAllBytes(unprotectDataFileInfo.FullName);
                    using (var saveFileStream = File.Open(fileInfo.FullName, FileMode.Open, FileAccess.ReadWrite))
                    {
                        saveFileStream.Position = 0;
                        saveFileStream.Write(initialData, 0, initialData.Length);
                    }
                    unprotectDataFileInfo.Delete();
                }
            }

            // Nothing is done when the file is already in the requested state, so repeated calls
            // are harmless.
            if (apply == fileInfo.Extension.EndsWith("_p"))
            {
                return;
            }

            // Protecting saves the plain bytes to _uh; unprotecting saves the scrambled bytes to
            // _ph.
            var saveInfoFile = apply ? unprotectDataFileInfo : protectDataFileInfo;

            using (var fileStream = File.Open(path, FileMode.Open, FileAccess.ReadWrite))
            {
                var buffer = new byte[initialDataCount];
                fileStream.Position = 0;
                fileStream.Read(buffer, 0, buffer.Length);

                // The bytes are written to _t and then moved, so the save file exists only once
                // complete; the old save file is deleted first because FileInfo.MoveTo will not
                // overwrite.
                File.WriteAllBytes(tempFileInfo.FullName, buffer);
                saveInfoFile.Delete();
                tempFileInfo.MoveTo(saveInfoFile.FullName);

                // XOR with a fixed byte is its own inverse, so the same loop both scrambles and
                // restores.
                for (var i = 0; i < buffer.Length; i++)
                {
                    buffer[i] =
                        (byte)(buffer[i] ^ Convert.ToByte(7));
                }

                fileStream.Position = 0;
                fileStream.Write(buffer, 0, buffer.Length);
            }

            // The rename is the commit point: a.txt becomes a.txt_p, and on unprotect "_p" is
            // removed from the extension. Only after that is the save file deleted.
            if (apply)
            {
                fileInfo.MoveTo(Path.ChangeExtension(fileInfo.FullName, fileInfo.Extension + "_p"));
            }
            else
            {
                fileInfo.MoveTo(Path.ChangeExtension(fileInfo.FullName, (fileInfo.Extension.Replace("_p", string.Empty))));
            }

            saveInfoFile.Delete();
        }

        public static void SafeDeleteFile(string path)
        {
            var fileInfo = new FileInfo(path);
            if (fileInfo.Exists)
            {
                // Read-only is cleared first, since deleting a read-only file throws.
                fileInfo.IsReadOnly = false;
                fileInfo.Delete();
            }
        }
    }
}
