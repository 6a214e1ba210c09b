using System.Collections.Generic;
using System.IO;
using System.Linq;
using Rebex.Net;
using ValnoRa.Base.Configuration;
using ValnoRa.Base.IO;
using ValnoRa.Base.Jobs;

namespace ValnoRa.DiLand.Library.Jobs
{
    /// <summary>
    /// Fetches the idle screen's digital signage from an FTP server. The settings file names the
    /// server (Host, Port, UserName, Password, Directory). New or changed files of the directory
    /// are downloaded into the cache; the final directory then holds, of each name, the variant
    /// with the first suffix that exists ("photo_default.jpg" for suffix "default"), else the
    /// file itself.
    /// </summary>
    public class DownloadFtpServerDigitalSignageJob : Job
    {
        private readonly string ftpSettingsFile;
        private readonly DirectoryInfoEx cacheDirectory;
        private readonly DirectoryInfoEx finalDirectory;
        private readonly List<string> suffixes;

        public DownloadFtpServerDigitalSignageJob(string ftpSettingsFile, string cacheDirectory, string finalDirectory, List<string> suffixes)
        {
            this.ftpSettingsFile = ftpSettingsFile;
            this.cacheDirectory = new DirectoryInfoEx(cacheDirectory, true);
            this.finalDirectory = new DirectoryInfoEx(finalDirectory, true);
            this.suffixes = suffixes;
        }

        protected override void OnExecute()
        {
            var settings = new Props(ftpSettingsFile);
            using (var ftp = new Ftp())
            {
                ftp.Connect(settings.GetProperty("Host", string.Empty), settings.GetProperty("Port", 21));
                ftp.Login(settings.GetProperty("UserName", string.Empty), settings.GetProperty("Password", string.Empty));
                var directory = settings.GetProperty("Directory", string.Empty);
                if (directory.Length > 0)
                    ftp.ChangeDirectory(directory);
                foreach (var item in ftp.GetList().Cast<FtpItem>().Where(x => x.IsFile))
                {
                    CheckStatus();
                    var file = cacheDirectory.GetChildFile(item.Name);
                    if (!file.Exists || file.Length != ftp.GetFileLength(item.Name))
                        ftp.GetFile(item.Name, file.FullName);
                }
                ftp.Disconnect();
            }

            finalDirectory.SafeDeleteContent();
            foreach (var file in cacheDirectory.GetFiles("*"))
            {
                var name = Path.GetFileNameWithoutExtension(file.Name);
                // A suffixed variant stands in for its base file and is not copied on its own.
                if (suffixes.Any(x => name.EndsWith("_" + x, System.StringComparison.OrdinalIgnoreCase)))
                    continue;
                var variant = suffixes.Select(x => cacheDirectory.GetChildFile(name + "_" + x + file.Extension)).FirstOrDefault(x => x.Exists) ?? file;
                File.Copy(variant.FullName, finalDirectory.GetChildFile(file.Name).FullName, true);
            }
        }
    }
}
