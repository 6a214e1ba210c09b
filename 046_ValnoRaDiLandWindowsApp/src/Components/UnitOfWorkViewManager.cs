/*
 * Ties a data session to a WPF view. It either borrows the UnitOfWork passed in or creates its
 * own. When auto-update is on, it runs the caller's refresh callback on each Loaded event.
 * OwnsUnitOfWork decides whether the session is put up for disposal.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using DevExpress.Xpo;
using ValnoRa.Base;
using ValnoRa.Base.ComponentModel;

namespace ValnoRa.DiLand.WindowsApp.Components
{
    public class UnitOfWorkViewManager : DisposableObject
    {
        private readonly Action updateData;
        private readonly FrameworkElement view;

        public UnitOfWorkViewManager(FrameworkElement view, UnitOfWork existingUnitOfWork, Action updateData, Boolean autoUpdate = true)
        {
            // In the designer nothing is set up, so UnitOfWork stays null and no view events are
            // hooked.
            if (!DesignerProperties.GetIsInDesignMode(view))
            {
                this.view = view;
                this.updateData = updateData;

                if (existingUnitOfWork != null)
                {
                    UnitOfWork = existingUnitOfWork;
                    OwnsUnitOfWork = false;
                }
                else
                {
                    UnitOfWork = new UnitOfWork();
                    OwnsUnitOfWork = true;
                }

                if (autoUpdate)
                {
                    view.Loaded += WhenLoaded;
                    view.Unloaded += WhenUnloaded;
                }
            }
        }

        public Boolean OwnsUnitOfWork { get; private set; }

        public UnitOfWork UnitOfWork { get; private set; }

        protected override void RegisterDisposableObjects(ICollection<IDisposable> disposableObjects)
        {
            base.RegisterDisposableObjects(disposableObjects);

            // A borrowed session is not listed here, so its lifetime stays with whoever passed it
            // in.
            if (OwnsUnitOfWork) disposableObjects.Add(UnitOfWork);
        }

        private void WhenLoaded(Object sender, RoutedEventArgs e)
        {
            var ancestor = WindowsUtils.FindAncestor<Window>(view);
            // The callback runs only when a Window is found above the view; a view loaded with no
            // window ancestor gets no refresh.
            if (ancestor != null) updateData();
        }

        private void WhenUnloaded(Object sender, RoutedEventArgs e)
        {
        }
    }
}
