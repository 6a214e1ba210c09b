/*
 * Defines the steps and tasks that the navigator consumes. A task fills a step list through an add
 * callback and may name a follow-on task and where to land when the navigator returns to the
 * previous task. A step supplies its content and decides for each direction whether it is shown,
 * with the force-hide flags overriding Display. The list type adds nothing to IterableList.
 */
using System;
using System.Windows;
using ValnoRa.Base.Collections;

namespace ValnoRa.Base.SL.SilverlightApp.Navigation {
    internal class ViewStepList<TViewState> : IterableList<ViewStep<TViewState>> {
    }

    public abstract class ViewStep<TViewState> {

        public ViewStep() {
            ClearHistoryOnPassThrough = false;
            ForceHideGoingForward = false;
            ForceHideGoingBack = false;
        }

        public bool ClearHistoryOnPassThrough { get; protected set; }
        public bool ForceHideGoingBack { get; protected set; }
        public bool ForceHideGoingForward { get; protected set; }

        public virtual bool HasLongInitialization { get { return false; } }

        /// <summary>
        /// The navigator skips any step for which this returns false in the direction it is moving.
        /// </summary>
        public virtual bool DisplayGoingBack() {
            return !ForceHideGoingBack && Display();
        }

        public virtual bool DisplayGoingForward() {
            return !ForceHideGoingForward && Display();
        }

        public abstract FrameworkElement GetContent();

        /// <summary>
        /// This needs ViewNavigator set, which the navigator does when it adds the task's steps.
        /// </summary>
        public virtual void PassThrough() {
            if (ClearHistoryOnPassThrough) {
                ViewNavigator.ClearHistory();
            }
        }

        public ViewNavigator<TViewState> ViewNavigator { get; internal set; }

        /// <summary>
        /// En caso de no querer forzar el ocultado, un paso debe retornar true.
        /// </summary>
        protected virtual bool Display() {
            return true;
        }

        public virtual void Initialize() {
        }

        /// <summary>
        /// Returning true stops the navigator from displaying this step's content.
        /// </summary>
        public virtual bool VerifyAndApplyAutoForward() {
            return false;
        }
    }

    public abstract class ViewTask<TViewState> {
        public TViewState ViewState { get; internal set; }

        public abstract void AddViewSteps(Action<ViewStep<TViewState>> add);

        public virtual ViewTask<TViewState> GetNextViewTask() {
            return null;
        }

        /// <summary>
        /// This is read only when the task has no next task, and the result picks the step to land
        /// on in the restored task.
        /// </summary>
        public virtual ViewStepPosition GetPreviousViewTaskPosition() {
            return ViewStepPosition.Current;
        }

        public virtual void SetViewState() { }
    }
}
