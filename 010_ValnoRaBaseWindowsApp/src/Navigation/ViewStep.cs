/*
 * Base for one navigation step: subclasses supply the content element and set flags in their
 * constructors to hide the step in one direction or clear history. Visibility checks combine those
 * flags with the overridable Display hook.
 */
using System.Windows;

namespace ValnoRa.Base.WindowsApp.Navigation
{
    public abstract class ViewStep<TViewState>
    {
        public ViewStep()
        {
            ClearHistoryOnPassThrough = false;
            ForceHideGoingForward = false;
            ForceHideGoingBack = false;
        }

        public bool ClearHistoryOnPassThrough { get; protected set; }
        public bool ForceHideGoingBack { get; protected set; }
        public bool ForceHideGoingForward { get; protected set; }
        public virtual bool HasLongInitialization { get { return false; } }
        public ViewNavigator<TViewState> ViewNavigator { get; set; }

        /// <summary>
        /// Returns false whenever ForceHideGoingBack is true, and Display is then not called.
        /// </summary>
        public virtual bool DisplayGoingBack() { return (!ForceHideGoingBack && Display()); }
        public virtual bool DisplayGoingForward() { return (!ForceHideGoingForward && Display()); }
        public abstract FrameworkElement GetContent();
        public virtual void Initialize() { }

        /// <summary>
        /// ViewNavigator must already be set when ClearHistoryOnPassThrough is true.
        /// </summary>
        public virtual void PassThrough()
        {
            if (ClearHistoryOnPassThrough)
                ViewNavigator.ClearHistory();
        }

        public virtual bool VerifyAndApplyAutoForward() { return false; }

        protected virtual bool Display() { return true; }
    }
}
