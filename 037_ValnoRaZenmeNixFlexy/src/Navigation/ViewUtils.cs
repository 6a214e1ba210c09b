using System;
using System.Windows;
using ValnoRa.Base.ComponentModel;

namespace ValnoRa.ZenmeNix.Flexy.Navigation
{
    /// <summary>
    /// A static utility class for general view utils such as viewing an adorner.
    /// </summary>
    static class ViewUtils
    {
        /// <summary>
        /// Finds the ancestor element going up the visual ancestors chain that implements 
        /// the <see cref="IAdornerOwner"/> interface and tells it to show the adorner.
        /// </summary>
        /// <param name="owner">The adorner's owner.</param>
        /// <param name="adorner">the adorner to show.</param>
        public static void ShowAdorner(DependencyObject owner, UIElement adorner)
        {
            // The adorner is wrapped in a one-element array because the owner only accepts a
            // collection.
            OnMasterView(owner, masterView => masterView.ShowAdorners(new[] {adorner}));
        }

        /// <summary>
        /// Removes all adorners by calling the <see cref="IAdornerOwner.RemoveAdorners"/> method
        /// on the ancestor of the owner that implements <see cref="IAdornerOwner"/>.
        /// </summary>
        public static void RemoveAllAdorners(DependencyObject owner)
        {
            OnMasterView(owner, masterView => masterView.RemoveAdorners());
        }

        /// <summary>
        /// The action is skipped when there is no IAdornerOwner ancestor, so calls made outside a
        /// master view do nothing.
        /// </summary>
        private static void OnMasterView(DependencyObject owner, Action<IAdornerOwner> action)
        {
            // The lookup goes up from the owner, so the nearest implementing ancestor is the one
            // used.
            IAdornerOwner masterView = Base.WindowsUtils.FindAncestor<IAdornerOwner>(owner);
            if (masterView != null)
                action(masterView);
        }
    }
}
