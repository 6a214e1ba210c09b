using System.Windows.Media.Media3D;
using ValnoRa.Base.IO;
using ValnoRa.DiLand.Library.Domain;

namespace ValnoRa.DiLand.OrderCreation.MediaLoading
{
    /// <summary>
    /// A 3D model to print: its files are copied into a folder of the order, and its preview
    /// measures it (volumes in cubic millimetres, size of its bounds).
    /// </summary>
    public class Product3dItem : GenericFileMediaItem
    {
        public Product3dItem(Order order, string path, MediaGroup parent)
            : base(order, path, parent)
        {
        }

        public double BoundsVolume { get; set; }

        /// <summary>
        /// The order's folder of the model, beside its file.
        /// </summary>
        public DirectoryInfoEx Directory
        {
            get { return this.FullFile.Parent; }
        }

        public double MeshVolume { get; set; }

        public Size3D Size { get; set; }
    }
}
