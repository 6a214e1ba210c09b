using ValnoRa.DiLand.Library.Domain;

namespace ValnoRa.DiLand.OrderCreation.MediaLoading
{
    /// <summary>
    /// A folder of 3D models to print: its subfolders are groups, its accepted files models.
    /// </summary>
    public class Product3dDirectoryMediaGroup : DrariNooryMediaGroup
    {
        public Product3dDirectoryMediaGroup(Order order, string path, DrariNooryMediaGroupAcceptor acceptor, MediaGroup parent = null)
            : base(order, path, acceptor, parent)
        {
        }

        protected override MediaGroup CreateGroup(string path, int position)
        {
            return new Product3dDirectoryMediaGroup(this.order, path, this.acceptor, this) { SystemPosition = 0, Position = position };
        }

        protected override MediaItem CreateItem(string path)
        {
            return new Product3dItem(this.order, path, this);
        }
    }
}
