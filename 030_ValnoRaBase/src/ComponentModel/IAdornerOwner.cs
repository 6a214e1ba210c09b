/*
 * Contract for showing a given set of UIElement adorners and removing them again.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace ValnoRa.Base.ComponentModel
{
    public interface IAdornerOwner
    {
        void ShowAdorners(IEnumerable<UIElement> adorners);

        void RemoveAdorners();
    }
}
