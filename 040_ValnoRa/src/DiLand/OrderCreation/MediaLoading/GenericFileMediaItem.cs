using System.Windows;
using ValnoRa.Base.IO;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.DiLand.OrderCreation.Controls;

namespace ValnoRa.DiLand.OrderCreation.MediaLoading
{
    /// <summary>
    /// A file that is no photo (a document, a 3D model) chosen for the order: it is copied into
    /// the order's folder as it is.
    /// </summary>
    public class GenericFileMediaItem : MediaItem
    {
        protected readonly Order order;

        public GenericFileMediaItem(Order order, string path, MediaGroup parent)
            : base(parent)
        {
            this.order = order;
            this.OriginalFile = new FileInfoEx(path);
            this.FullFile = order.FullImagesDirectory.GetChildFile(this.OriginalFile.Name);
            this.Quantity = 1;
        }

        public bool Copied { get; private set; }

        /// <summary>
        /// The file inside the order.
        /// </summary>
        public FileInfoEx FullFile { get; private set; }

        public override string Name
        {
            get { return this.OriginalFile.Name; }
        }

        public FileInfoEx OriginalFile { get; private set; }

        public int Quantity { get; set; }

        public void Copy()
        {
            this.OriginalFile.CopyThroughtTo(this.FullFile.FullName);
            this.Copied = true;
        }

        public override FrameworkElement CreateControl()
        {
            return new GenericFileMediaItemControl();
        }
    }
}
