/*
 * Pairs a title with the page indexes shown together; the indexes are copied, so later changes to
 * the passed collection do not reach Pages.
 */
using System.Collections.Generic;
using System.Linq;

namespace ValnoRa.DiLand.SL.SilverlightApp.Domain
{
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
