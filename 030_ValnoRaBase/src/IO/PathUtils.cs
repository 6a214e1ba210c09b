using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;


namespace ValnoRa.Base.IO
{
    /// <summary>
    /// Path helper class
    /// </summary>
    public static class PathUtils
    {
        /// <summary>
        /// Appends a suffix to a file name that is contained in a specified path, before the file extension.
        /// </summary>
        /// <param name="path">The path containing the file name that needs to be appended.</param>
        /// <param name="suffix">The suffix to append.</param>
        /// <returns>Returns a string containing the path with the new file name.</returns>
        public static string AppendSuffixToFileName(string path, string suffix)
        {
            var dirName = Path.GetDirectoryName(path);
            var fileName = Path.GetFileNameWithoutExtension(path);
            var extension = Path.GetExtension(path);

            // For a bare file name the directory part is empty, so only the new name is returned.
            // For example, "C:\a\b.txt" with suffix "_1" gives "C:\a\b_1.txt".
            return Path.Combine(dirName, fileName + suffix + extension);
        }

        /// <summary>
        /// Concatenates multiple paths.
        /// </summary>
        /// <param name="paths">The paths that need to be concatenated.</param>
        /// <returns>A string with the concatenated paths.</returns>
        public static string CombinePaths(params string[] paths)
        {
            // Starting from an empty string makes the first segment pass through unchanged.
            // Path.Combine drops everything before a later segment that is rooted.
            string path = string.Empty;
            
            foreach (string dir in paths)
            {
                path = Path.Combine(path, dir);
            };

            return path;
        }

        /// <summary>
        /// Generates a random directory name containing the current time.
        /// </summary>
        /// <returns>Returns a random directory name including the current date and time, separated by a dash.</returns>
        public static string CreateDirectoryName()
        {
            // The result is the local time to the minute and a dash, then the 32 hex digits of a
            // GUID. The ".tmp" extension is removed.
            return DateTime.Now.ToString("yyyyMMdd-HHmm-") + Path.GetFileNameWithoutExtension(GetRandomFileName());
        }


        /// <summary>
        /// A directory is expanded one level only, to its own files and not its subfolders. Any
        /// other entry is added as it is, without checking that it exists.
        /// </summary>
        public static IList<string> GetFilesFromDroppedData(IEnumerable<string> files, string requiredExtension = null)
        {
            var allFiles = new List<string>();

            foreach (var file in files)
            {
                if (Directory.Exists(file))
                {
                    foreach (var fileInDir in Directory.EnumerateFiles(file))
                    {
                        allFiles.Add(fileInDir);
                    }
                }
                else
                {
                    allFiles.Add(file);
                }
            }

            // The required extension must include the leading dot, for example ".jpg", because
            // that is what Path.GetExtension returns. The match ignores case.
            if (requiredExtension != null)
            {
                return allFiles.Where(file => Path.GetExtension(file).Equals(requiredExtension, StringComparison.OrdinalIgnoreCase)).ToList();
            }

            return allFiles;
        }

        /// <summary>
        /// Returns the filename without the extension and truncated to the given number of characters.
        /// </summary>
        /// <param name="fileName">The full file name.</param>
        /// <param name="maxNoOfCharsInFileName">Number of characters to keep in the file name (the extention is always kept).</param>
        /// <returns>Returns the original filename truncated to the given number of characters.</returns>
        public static string GetTruncatedFileName(string fileName, int maxNoOfCharsInFileName)
        {
            var name = (Path.GetFileNameWithoutExtension(fileName));
            var extension = Path.GetExtension(fileName);

            // Only the name part is shortened; the extension is added back unchanged.
            var nameTruncated = (StringUtils.Left(name, maxNoOfCharsInFileName));

            if (string.IsNullOrEmpty(extension))
            {
                return nameTruncated;
            }
            
            return nameTruncated + extension;
        }

        /// <summary>
        /// Returns a filename that does not contain any invalid/strange characters.
        /// </summary>
        /// <param name="fileName">The full filename.</param>
        /// <returns>Returns a purged filename that does not contain any invalid/strange characters.</returns>
        public static string GetStrongPurgedFileName(string fileName)
        {
            var fn = GetPurgedFileName(fileName);

            // Any directory part is dropped here, so only a file name and extension are returned.
            var fileWithoutExt = Path.GetFileNameWithoutExtension(fn);
            var ext = Path.GetExtension(fn);

            var newFN = string.Empty;

            foreach (var c in fileWithoutExt)
            {
                // Anything outside ASCII letters, digits, underscore, dash and space becomes 'x',
                // including dots inside the name. For example, "a.b c.txt" becomes "axb c.txt".
                // The extension is not filtered.
                if ("qwertyuiopasdfghjklzxcvbnm1234567890_- ".IndexOf(c.ToString(), StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    newFN += c;
                }
                else
                {
                    newFN += 'x';
                }
            }

            if (string.IsNullOrEmpty(ext))
            {
                return newFN;
            }
            
            return Path.ChangeExtension(newFN, ext);
        }

        /// <summary>
        /// Returns the filename where all invalid path characters are replaced with the character '_'.
        /// </summary>
        /// <param name="fileName">The filename to be purged.</param>
        /// <returns>Returns the filename where all invalid path characters are replaced with the character '_'.</returns>
        public static string GetPurgedFileName(string fileName)
        {
            var newFileName = string.Empty;
            // Only characters invalid in a path are replaced, so directory separators are kept.
            var invalidChars = Path.GetInvalidPathChars();
            foreach (var c in fileName)
            {
                if (invalidChars.Contains(c))
                {
                    newFileName += "_";
                }
                else
                {
                    newFileName += c;
                }
            }
            return newFileName;
        }

        /// <summary>
        /// Retuns the path for temporary files for the current user.
        /// </summary>
        /// <returns>Retuns the path for temporary files for the current user.</returns>
        public static string GetTempPath()
        {
            return Path.GetTempPath();
        }

        /// <summary>
        /// Generates a random file name.
        /// </summary>
        /// <returns>Returns a random file name.</returns>
        public static string GetRandomFileName()
        {
            // The result is 32 hex digits with the dashes removed, plus ".tmp".
            return Guid.NewGuid().ToString().Replace("-",string.Empty) + ".tmp";
        }

        /// <summary>
        /// Returns a directory name that is unique for the current file system tree.
        /// </summary>
        /// <returns>Returns a directory name that is unique for the current file system tree.</returns>
        public static string GetUniqueDirectoryName(string directoryName)
        {
            // The plain name is tried first, then name_1, name_2 and so on, until a name is free.
            // A dot in a directory name is treated as an extension, so "photos.old" becomes
            // "photos_1.old".
            var i = 0;
            var candidate = directoryName;

            while (true)
            {
                if (!Directory.Exists(candidate))
                {
                    return candidate;
                }

                i++;
                candidate = AppendSuffixToFileName(directoryName, "_" + Convert.ToString(i));
            }
        }

        /// <summary>
        /// Returns a file name that is unique for the current file system tree.
        /// </summary>
        /// <returns>Returns a file name that is unique for the current file system tree.</returns>
        public static string GetUniqueFileName(string fileName)
        {
            // The plain name is tried first, then "b_1.txt", "b_2.txt" and so on, numbering up
            // until no file with that name exists.
            var i = 0;
            var candidate = fileName;

            while (true)
            {
                if (!File.Exists(candidate))
                {
                    return candidate;
                }

                i++;
                candidate = AppendSuffixToFileName(fileName, "_" + Convert.ToString(i));
            }
        }

        /// <summary>
        /// Returns true if the file is a file path
        /// <param name="path">file path to be inspected</param>
        /// </summary>
        public static bool IsFilePath(string path)
        {
            // File.GetAttributes throws for a path that does not exist, so the result is true only
            // for an existing path that is not a directory.
            FileAttributes attr = File.GetAttributes(path);
            //detect whether its a directory or file
            if ((attr & FileAttributes.Directory) == FileAttributes.Directory)
                return false;
            else
                return true;
        }
    }
}
