using System;
using System.IO;
using System.Linq;
using DevExpress.Xpo;
using ValnoRa.Base.IO;

namespace ValnoRa.DiLand.Library.Domain
{
    /// <summary>
    /// A hot folder whose photos become orders: a subfolder per product (named after its size) and
    /// the paper, quantity and frames the photos get when their folder names none. Imported files
    /// can be moved into its Archive subfolder, which PurgeArchive empties of files older than
    /// ArchiveDays days.
    /// </summary>
    [DomainObject("Order monitoring folder", "Directory", "Directory")]
    public class OrderMonitoringFolder : DomainObject
    {
        private const int ArchiveDays = 30;

        public OrderMonitoringFolder(Session session) : base(session)
        { }

        [DomainField("Directory", DomainFieldType.Directory)]
        public string Directory
        {
            get { return GetPropertyValue<string>("Directory"); }
            set { SetPropertyValue<string>("Directory", value); }
        }

        [DomainField("Archivia i file importati", DomainFieldType.Boolean)]
        public bool HasToArchive
        {
            get { return GetPropertyValue<bool>("HasToArchive"); }
            set { SetPropertyValue<bool>("HasToArchive", value); }
        }

        public PaperType PaperType
        {
            get { return GetPropertyValue<PaperType>("PaperType"); }
            set { SetPropertyValue<PaperType>("PaperType", value); }
        }

        public PartialMattePaperType PartialMattePaperType
        {
            get { return GetPropertyValue<PartialMattePaperType>("PartialMattePaperType"); }
            set { SetPropertyValue<PartialMattePaperType>("PartialMattePaperType", value); }
        }

        [DomainField("Quantità", DomainFieldType.Integer)]
        public int Quantity
        {
            get { return GetPropertyValue<int>("Quantity"); }
            set { SetPropertyValue<int>("Quantity", value); }
        }

        [DomainField("Usa le cornici predefinite", DomainFieldType.Boolean)]
        public bool UseDefaultFrames
        {
            get { return GetPropertyValue<bool>("UseDefaultFrames"); }
            set { SetPropertyValue<bool>("UseDefaultFrames", value); }
        }

        [DomainField("Attendi la fine della copia dei file", DomainFieldType.Boolean)]
        public bool WaitEndOfFileCopy
        {
            get { return GetPropertyValue<bool>("WaitEndOfFileCopy"); }
            set { SetPropertyValue<bool>("WaitEndOfFileCopy", value); }
        }

        /// <summary>
        /// The folder monitoring the given directory (path case ignored), or null.
        /// </summary>
        public static OrderMonitoringFolder FindByDirectory(Session session, string directory)
        {
            var fullPath = Path.GetFullPath(directory).TrimEnd(Path.DirectorySeparatorChar);
            return new XPCollection<OrderMonitoringFolder>(session).FirstOrDefault(x => !String.IsNullOrEmpty(x.Directory) && String.Equals(Path.GetFullPath(x.Directory).TrimEnd(Path.DirectorySeparatorChar), fullPath, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Moves an imported file into the archive, under its path relative to the folder.
        /// </summary>
        public void Archive(FileInfoEx file)
        {
            var relativePath = file.FullName.Substring(Path.GetFullPath(Directory).TrimEnd(Path.DirectorySeparatorChar).Length + 1);
            var destination = new FileInfoEx(Path.Combine(GetDirectoryToArchive(), relativePath));
            System.IO.Directory.CreateDirectory(Path.GetDirectoryName(destination.FullName));
            File.Delete(destination.FullName);
            File.Move(file.FullName, destination.FullName);
        }

        /// <summary>
        /// A subfolder for each product that takes photos from hot folders, named after its size.
        /// </summary>
        public void CreateSubfoldersByChannels(bool inches)
        {
            foreach (var product in DomainHelper.GetAllProducts(Session).Where(x => x.SupportsHotFolder && x.DefaultOutputProfileChannel != null))
            {
                System.IO.Directory.CreateDirectory(Path.Combine(Directory, DomainHelper.GetNameInCentimetersOrInches(product.Name, inches)));
            }
        }

        public string GetDirectoryToArchive()
        {
            return Path.Combine(Directory, "Archive");
        }

        public override string GetFields()
        {
            return "Directory,Quantity,UseDefaultFrames,HasToArchive,WaitEndOfFileCopy";
        }

        /// <summary>
        /// Deletes the archived files older than ArchiveDays days.
        /// </summary>
        public void PurgeArchive()
        {
            var archive = new DirectoryInfo(GetDirectoryToArchive());
            if (!archive.Exists)
            {
                return;
            }
            foreach (var file in archive.GetFiles("*", SearchOption.AllDirectories).Where(x => x.LastWriteTime < DateTime.Now.AddDays(-ArchiveDays)))
            {
                file.Delete();
            }
        }
    }
}
