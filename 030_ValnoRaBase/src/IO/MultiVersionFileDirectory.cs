/*
 * Keeps numbered copies of a file in one directory, each named with an underscore and eight digits
 * before the extension. UpdateFile copies a source file to the next free version number, and
 * GetLastVersionFile looks up an existing copy by wildcard.
 */
using System.IO;
using System.Linq;

namespace ValnoRa.Base.IO
{
    public class MultiVersionFileDirectory : DirectoryInfoEx
    {
        public MultiVersionFileDirectory(string fullName) : base(fullName, false)
        {
        }

        public FileInfoEx GetLastVersionFile(string name)
        {
            if (Exists)
            {
                // For "photo.jpg" the pattern becomes "photo_*.jpg"; the result is the last match
                // in the order GetFiles returns.
                var fileSearch = PathUtils.AppendSuffixToFileName(name, "_*");
                var existingFiles = GetFiles(fileSearch);
                if (existingFiles != null)
                {
                    return existingFiles.LastOrDefault();
                }
            }
            return null;
        }

        public FileInfoEx UpdateFile(string path, string name)
        {
            var newFile = GetNewVersionFile(name);
            var file = new FileInfoEx(path);
            file.CopyThroughtTo(newFile.FullName);
            return newFile;
        }

        private FileInfoEx GetNewVersionFile(string name)
        {
            var baseName = Path.GetFileNameWithoutExtension(name);
            // Descending string order matches numeric order because every accepted suffix has
            // exactly eight zero-padded digits.
            var latestFile = Directory.EnumerateFiles(FullName, baseName + "*").Where(x => IsVersionedName(baseName, x)).OrderByDescending(x => x).FirstOrDefault();

            var version = 1;
            if (latestFile != null)
            {
                latestFile = Path.GetFileNameWithoutExtension(latestFile);
                // The last eight characters are the version: "photo_00000007" gives 7, so the new
                // file is "photo_00000008.jpg". With no match the version stays 1.
                var suffix = latestFile.Substring(latestFile.Length - 8, 8);
                version = int.Parse(suffix) + 1;
            }
            
            var fileNameFormat = PathUtils.AppendSuffixToFileName(name, "_{0:00000000}");
            var fileName = Path.Combine(FullName, string.Format(fileNameFormat, version));
            return new FileInfoEx(fileName);
        }

        private static bool IsVersionedName(string baseName, string path)
        {
            var fileName = Path.GetFileNameWithoutExtension(path);
            // Accepts only the base name, an underscore and eight digits: "photo_00000007" has
            // length 14 = 5 + 9.
            return fileName.Length == baseName.Length + 9 && fileName[baseName.Length] == '_'
                && fileName.Substring(baseName.Length + 1).All(c => c >= '0' && c <= '9');
        }
    }
}
