using System.Collections.Generic;
using ValnoRa.DiLand.Library.Domain;

namespace ValnoRa.DiLand.OrderCreation.MediaLoading
{
    /// <summary>
    /// A document (PDF) to print as it is, with the pages chosen.
    /// </summary>
    public class Doc2PrintItem : GenericFileMediaItem
    {
        public Doc2PrintItem(Order order, string path, MediaGroup parent)
            : base(order, path, parent)
        {
        }

        /// <summary>
        /// The numbers of the pages to print; empty prints all.
        /// </summary>
        public List<int> PagesToPrint { get; } = new List<int>();
    }
}
