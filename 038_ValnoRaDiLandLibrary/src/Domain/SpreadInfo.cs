using System.Collections.Generic;
using System.Linq;

namespace ValnoRa.DiLand.Library.Domain
{
    /// <summary>
    /// A group of pages edited side by side, with its title key.
    /// </summary>
    public class SpreadInfo
    {
        public SpreadInfo(string title, ICollection<int> pages)
        {
            Title = title;
            Pages = pages.ToList();
        }

        public IList<int> Pages { get; private set; }

        public string Title { get; private set; }
    }
}
