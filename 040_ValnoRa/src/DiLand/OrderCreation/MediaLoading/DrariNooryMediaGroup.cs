using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using ValnoRa.Base.Imaging;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.DiLand.OrderCreation.Controls;

namespace ValnoRa.DiLand.OrderCreation.MediaLoading
{
    /// <summary>
    /// A folder of the file system: its subfolders holding accepted files become groups, its
    /// accepted files photos, each set sorted by name.
    /// </summary>
    public class DrariNooryMediaGroup : MediaGroup
    {
        protected readonly DrariNooryMediaGroupAcceptor acceptor;
        private readonly DirectoryInfo directory;
        protected readonly Order order;

        public DrariNooryMediaGroup(Order order, string path, DrariNooryMediaGroupAcceptor acceptor, MediaGroup parent = null)
            : base(parent)
        {
            this.order = order;
            this.directory = new DirectoryInfo(path);
            this.acceptor = acceptor;
        }

        /// <summary>
        /// Passed to the photos: copy them into the order before their better thumbnail is made.
        /// </summary>
        public bool CopyLocalBeforeBetterThumb { get; set; }

        /// <summary>
        /// The section of the default image commands used for the photos of this folder.
        /// </summary>
        public string DefaultCommandsFileSectionName { get; set; }

        /// <summary>
        /// Image commands applied to every photo of the folder when it is read (a camera's
        /// corrections, for example).
        /// </summary>
        public List<ImageCommand> DefaultCommands { get; } = new List<ImageCommand>();

        public bool DeleteOriginalSourceFilesAtEndOfOrder { get; set; }

        public string FullName
        {
            get { return this.directory.FullName; }
        }

        public override string Name
        {
            get { return this.directory.Name; }
        }

        public override FrameworkElement CreateControl()
        {
            return new ShellFolderControl();
        }

        public override bool IsConnectedOrDefault()
        {
            return this.directory.Exists;
        }

        protected override IEnumerable<MediaItem> EnumItems()
        {
            var result = new List<MediaItem>();
            if (!this.directory.Exists)
            {
                return result;
            }

            int position = 0;
            foreach (DirectoryInfo subdirectory in this.directory.GetDirectories().OrderBy(x => x.Name))
            {
                if (subdirectory.EnumerateFiles("*", SearchOption.AllDirectories).Any(this.acceptor.Accept))
                {
                    result.Add(this.CreateGroup(subdirectory.FullName, position++));
                }
            }

            position = 0;
            foreach (FileInfo file in this.GetAcceptedFiles(this.directory, this.acceptor))
            {
                MediaItem item = this.CreateItem(file.FullName);
                item.SystemPosition = 1;
                item.Position = position++;
                result.Add(item);
            }

            return result;
        }

        /// <summary>
        /// The item of an accepted file: a photo, with the folder's settings and default commands.
        /// </summary>
        protected virtual MediaItem CreateItem(string path)
        {
            var photo = new FilePhotoItem(this.order, path, this)
                {
                    CopyLocalBeforeBetterThumb = this.CopyLocalBeforeBetterThumb,
                    DeleteOriginalSourceFileAtEndOfOrder = this.DeleteOriginalSourceFilesAtEndOfOrder
                };
            photo.Commands.AddRange(this.DefaultCommands);
            return photo;
        }

        private DrariNooryMediaGroup WithCommands(IEnumerable<ImageCommand> commands)
        {
            this.DefaultCommands.AddRange(commands);
            return this;
        }

        /// <summary>
        /// The accepted files of the folder, sorted by name.
        /// </summary>
        protected virtual IEnumerable<FileInfo> GetAcceptedFiles(DirectoryInfo folder, DrariNooryMediaGroupAcceptor fileAcceptor)
        {
            return folder.GetFiles().Where(fileAcceptor.Accept).OrderBy(x => x.Name).ToList();
        }

        protected virtual MediaGroup CreateGroup(string path, int position)
        {
            return new DrariNooryMediaGroup(this.order, path, this.acceptor, this)
                {
                    SystemPosition = 0,
                    Position = position,
                    CopyLocalBeforeBetterThumb = this.CopyLocalBeforeBetterThumb,
                    DeleteOriginalSourceFilesAtEndOfOrder = this.DeleteOriginalSourceFilesAtEndOfOrder,
                    DefaultCommandsFileSectionName = this.DefaultCommandsFileSectionName
                }.WithCommands(this.DefaultCommands);
        }
    }
}
