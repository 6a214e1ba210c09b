using System;
using System.Collections;
using System.Linq;
using System.Windows.Controls;

namespace ValnoRa.DiLand.SL.SilverlightApp.Controls
{
    /// <summary>
    /// A list box that shows its source in the order Comparison gives.
    /// </summary>
    public class SortableListBox : ListBox
    {
        public Comparison<object> Comparison { get; set; }

        public void SetSortableSource(IEnumerable items)
        {
            var list = items.Cast<object>().ToList();
            if (Comparison != null)
            {
                list.Sort(Comparison);
            }
            ItemsSource = list;
        }
    }
}
