/*
 * String and file-system helpers for building, cleaning and de-duplicating file and directory
 * names. Several act on the base name only: Path splits the extension off, the base name is
 * transformed, and the extension is put back. The unique-name functions probe the disk in a loop,
 * adding _1, _2 and so on before the extension. GetTempPath defers to whichever
 * ITempPathProvisionService ServiceManager returns.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using ValnoRa.Base.Services.TempPathProvision;

namespace ValnoRa.Base.IO
{
    public static class PathUtils
    {
        /// <summary>
        /// The root of the drive that holds the system folder; "/" where the system names no such
        /// folder (Mono on Linux answers an empty path).
        /// </summary>
        public static string SystemDriveRoot
        {
            get { return Path.GetPathRoot(Environment.GetFolderPath(Environment.SpecialFolder.System).OrDefault("/")); }
        }

        public static string AppendSuffixToFileName(this string path, string suffix)
        {
            var directoryPath = Path.GetDirectoryName(path);
            var fileName = Path.GetFileNameWithoutExtension(path);
            var fileExtension = Path.GetExtension(path);

            // The suffix goes before the extension: dir\report.pdf with "_1" gives
            // dir\report_1.pdf, and dir\data gives dir\data_1.
            return Path.Combine(directoryPath, fileName + suffix + fileExtension);
        }

        public static string CombinePaths(params string [] paths)
        {
            var combinedPath = string.Empty;

            foreach (var path in paths)
            {
                // Path.Combine restarts at any rooted argument, so a later absolute path discards
                // the parts before it; an empty list returns an empty string.
                combinedPath = Path.Combine(combinedPath, path);
            }

            return combinedPath;
        }

        public static string CreateDirectoryName()
        {
            // A local-time prefix down to the minute, followed by the eight random characters of
            // GetRandomFileName, so names sort by creation minute and still differ within the same
            // minute.
            return
                DateTime.Now.ToString("yyyyMMdd-HHmm-") +
                System.IO.Path.GetFileNameWithoutExtension(Path.GetRandomFileName());
        }

        /// <summary>
        /// Returns only the existing files and the files in existing directories.
        /// </summary>
        public static IList<string> GetFilesFromDroppedData(IEnumerable<string> files, string requiredExtension = null)
        {
            var result = new List<string>();
            foreach (var file in files)
            {
                // Folders are expanded one level: their direct files are added and subfolders are
                // not entered.
                if (Directory.Exists(file))
                {
                    foreach (var innerFile in Directory.GetFiles(file))
                    {
                        result.Add(innerFile);
                    }
                }
                else
                {
                    result.Add(file);
                }
            }

            if (requiredExtension != null)
            {
                // The extension must match with its dot included, e.g. ".png", ignoring case.
                return result.Where(file => Path.GetExtension(file).Equals(requiredExtension, StringComparison.OrdinalIgnoreCase)).ToList();
            }
            else
            {
                return result;
            }
        }

        public static string GetPurgedFileName(this string fileName)
        {
            var result = string.Empty;
            var invalidChars = Path.GetInvalidFileNameChars();

            foreach (var c in fileName)
            {
                // Each character that Path rejects in file names becomes '_', so the length is
                // kept.
                if (invalidChars.Contains(c))
                {
                    result += '_';
                }
                else
                {
                    result += c;
                }
            }

            return result;
        }

        public static string GetStrongPurgedFileName(string fileName, char safeChar, int maxLength)
        {
            var fileNameWithoutExtension = Path.GetFileNameWithoutExtension(fileName);
            var fileExtension = Path.GetExtension(fileName);

            var result = string.Empty;
            // Anything that is not a letter or digit becomes safeChar; the check is Unicode-aware,
            // so accented letters pass. Truncation applies to the base name only, and a maxLength
            // of zero or less means no limit.
            foreach (var c in fileNameWithoutExtension)
            {
                if (char.IsLetterOrDigit(c))
                {
                    result += c;
                }
                else
                {
                    result += safeChar;
                }
            }

            if (maxLength > 0)
            {
                result = StringUtils.Left(result, maxLength);
            }

            if (!string.IsNullOrEmpty(fileExtension))
            {
                // ChangeExtension puts back the original extension, which already carries its dot.
                result = Path.ChangeExtension(result, fileExtension);
            }

            return result;
        }

        /// <summary>
        /// Returns any charactes that's letter or digit, and fileName + extension are no longer than 255 characters.
        /// </summary>
        public static string GetStrongPurgedFileName(string fileName)
        {
            // Two passes. First, characters invalid in file names become '_'. Then any character
            // outside ASCII letters, digits, underscore, hyphen and space becomes 'x'. Example:
            // "résumé.pdf" becomes "rxsumx.pdf". The extension is kept as the first pass left it.
            var raw = PathUtils.GetPurgedFileName(fileName);
            var fileNameWithoutExtension = Path.GetFileNameWithoutExtension(raw);
            var fileExtension = Path.GetExtension(raw);

            var result = string.Empty;
            foreach (var c in fileNameWithoutExtension)
            {
                if ("qwertyuiopasdfghjklzxcvbnm1234567890_- ".IndexOf(c.ToString(), StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    result += c;
                }
                else
                {
                    result += 'x';
                }
            }

            if (string.IsNullOrEmpty(fileExtension))
            {
                return result;
            }
            else
            {
                return Path.ChangeExtension(result, fileExtension);
            }
        }

        public static string GetTempPath()
        {
            return ServiceManager.GetService<ITempPathProvisionService>().GetTempPath();
        }

        public static string GetTruncatedFileName(string fileName, int maxNoOfCharsInFileName)
        {
            var fileNameWithoutExtension = Path.GetFileNameWithoutExtension(fileName);
            var fileExtension = Path.GetExtension(fileName);

            // Only the base name is cut; the extension is added back in full, so the result can be
            // longer than maxNoOfCharsInFileName.
            var result = StringUtils.Left(fileNameWithoutExtension, maxNoOfCharsInFileName);

            if (string.IsNullOrEmpty(fileExtension))
            {
                return result.ToString();
            }
            else
            {
                return result.ToString() + fileExtension;
            }
        }

        public static string GetUniqueDirectoryName(string directoryName)
        {
            var noOfSequence = 0;
            var result = directoryName;

            // Tries the name as given, then name_1, name_2 and so on until no directory exists at
            // that path; a file with that name does not stop the search.
            while (true)
            {
                if (!Directory.Exists(result))
                {
                    return result;
                }

                noOfSequence++;
                result = PathUtils.AppendSuffixToFileName(directoryName, "_" + Convert.ToString(noOfSequence));
            }
        }

        /// <summary>
        /// Returns the unique file name fillow the format base.txt, base_1.txt, base_2.txt
        /// </summary>
        public static string GetUniqueFileName(string fileName)
        {
            var noOfSequence = 0;
            var result = fileName;
            while (true)
            {
                if (!File.Exists(result))
                {
                    return result;
                }

                noOfSequence++;
                result = PathUtils.AppendSuffixToFileName(fileName, "_" + Convert.ToString(noOfSequence));
            }
        }

        public static bool IsFilePath(string path)
        {
            // GetAttributes throws when nothing exists at the path, so this is not an existence
            // test; anything that is not a directory counts as a file.
            var attributes = File.GetAttributes(path);
            if ((attributes & FileAttributes.Directory) == FileAttributes.Directory)
            {
                // It is a directory
                return false;
            }

            return true;
        }
    }
}
