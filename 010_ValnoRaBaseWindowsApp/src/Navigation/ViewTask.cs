/*
 * Subclasses push their steps through the add callback. The defaults give no next task, the
 * Current position on return and no state setup.
 */
using System;

namespace ValnoRa.Base.WindowsApp.Navigation
{
    public abstract class ViewTask<TViewState>
    {
        public TViewState ViewState { get; internal set; }

        public abstract void AddViewSteps(Action<ViewStep<TViewState>> add);

        public virtual ViewTask<TViewState> GetNextViewTask() { return null; }
        public virtual ViewStepPosition GetPreviousViewTaskPosition() { return ViewStepPosition.Current; }
        public virtual void SetViewState() { }
    }
}
