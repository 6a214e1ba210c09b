using ValnoRa.DiLand.Library.Domain;

namespace ValnoRa.DiLand.OrderCreation.MediaLoading
{
    /// <summary>
    /// A folder of documents to print: its subfolders are groups, its accepted files documents.
    /// </summary>
    public class Doc2PrintDirectoryMediaGroup : DrariNooryMediaGroup
    {
        public Doc2PrintDirectoryMediaGroup(Order order, string path, DrariNooryMediaGroupAcceptor acceptor, MediaGroup parent = null)
            : base(order, path, acceptor, parent)
        {
        }

        protected override MediaGroup CreateGroup(string path, int position)
        {
            return new Doc2PrintDirectoryMediaGroup(this.order, path, this.acceptor, this) { SystemPosition = 0, Position = position };
        }

        protected override MediaItem CreateItem(string path)
        {
            return new Doc2PrintItem(this.order, path, this);
        }
    }
}
