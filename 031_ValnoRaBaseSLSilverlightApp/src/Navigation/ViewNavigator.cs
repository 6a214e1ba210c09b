/*
 * Moves a host through the steps of tasks, one visible step at a time. The navigator keeps the
 * current task and its step list; starting another task without reset pushes both onto two stacks
 * that are kept in step, and going back past the first step pops them. GetView moves the step
 * cursor, chains to a task's next task when its steps run out, and skips steps whose display
 * checks reject the direction. The chosen step is initialized and, unless it auto-forwards, its
 * content is handed to the IViewHost. The constructor starts the main task, which is also the
 * restart target.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using ValnoRa.Base.Utils;
using ValnoRa.Base.Logging;
using ValnoRa.Base.Collections;

namespace ValnoRa.Base.SL.SilverlightApp.Navigation {
    public enum ViewStepPosition {
        Previous,
        Current,
        Next
    }

    public interface IViewHost {
        object ViewNavigator { get; }
        void DisplayView(FrameworkElement view); 
    }

    public class ViewNavigator<TViewState> {
        #region Fields

        private readonly IViewHost viewHost;

        private ViewStepList<TViewState> currentSteps;
        private ViewTask<TViewState> currentTask;
        private readonly TViewState viewState = default(TViewState);

        private Stack<ViewStepList<TViewState>> stepsStack = new Stack<ViewStepList<TViewState>>();
        private Stack<ViewTask<TViewState>> tasksStack = new Stack<ViewTask<TViewState>>();

        /// <summary>
        /// Holds the first task ever started, which is the constructor's main task; RestartTask
        /// replays it with history cleared.
        /// </summary>
        private ViewTask<TViewState> mainStartedViewTask = null;

        #endregion

        public ViewNavigator(IViewHost viewHost, TViewState viewState, ViewTask<TViewState> mainTask) {
            this.viewHost = viewHost;
            this.viewState = viewState;

            // The stacks are still empty here; autoStart displays the first visible step at once.
            StartTask(mainTask, false, true);
        }

        public Func<FrameworkElement> CreateInitializeViewFunc { get; set; }
        public object PrevViewStep { get; set; }

        public TViewState ViewState { get { return viewState; } }

        #region Public Methods

        public void ActivateNextView() {
            ViewStep<TViewState> viewStep = GetNextView();
            InitializeAndActivate(viewStep);
        }
        public void ActivatePreviousView() {
            ViewStep<TViewState> viewStep = GetPreviousView();
            InitializeAndActivate(viewStep);
        }

        /// <summary>
        /// Checks the same three sources GetView falls back on going forward, without asking
        /// whether those steps would display.
        /// </summary>
        public bool CanActivateNextView() {
            if (currentSteps.CanMoveToNext()) {
                return true;
            }
            ViewTask<TViewState> viewTask = currentTask.GetNextViewTask();
            if (viewTask != null) {
                return true;
            }
            return stepsStack.Count > 0;
        }

        public bool CanActivatePreviousView() {
            // Only earlier steps that would display going back count; otherwise any stacked task
            // allows going back.
            return currentSteps.CanMoveToPrevious((step) => step.DisplayGoingBack()) || stepsStack.Count > 0;
        }

        /// <summary>
        /// Drops the earlier steps of the current list and all stacked tasks, so going back cannot
        /// leave the current point.
        /// </summary>
        public void ClearHistory() {
            currentSteps.ClearPrevious();
            stepsStack.Clear();
            tasksStack.Clear();
        }
                
        /// <summary>
        /// Splices the task's steps after the current step of the current list; the task does not
        /// become current and nothing is stacked.
        /// </summary>
        public void InsertTask(ViewTask<TViewState> viewTask) {
            var viewSteps = new ViewStepList<TViewState>();

            viewTask.AddViewSteps(viewSteps.GetAdder());

            foreach (ViewStep<TViewState> viewStep in viewSteps) {
                viewStep.ViewNavigator = this;
            }
            
            AddSteps(viewSteps.ToArray());
        }

        public void RestartTask() {
            StartTask(mainStartedViewTask, true, true);
        }

        public void StartTask(ViewTask<TViewState> viewTask, bool reset = false, bool autoStart = true) {
            // The task gets the shared state before SetViewState and AddViewSteps run, so it can
            // use that state when building its steps.
            viewTask.ViewState = ViewState;
            viewTask.SetViewState();

            if (mainStartedViewTask == null) {
                mainStartedViewTask = viewTask;
            }

            // Without reset, the current list and task are stacked so that going back past the new
            // task's first step returns to them.
            if ((!reset)) {
                if (currentSteps != null) {
                    stepsStack.Push(currentSteps);
                }

                if (currentTask != null) {
                    tasksStack.Push(currentTask);
                }
            }
            else {
                ClearHistory();
            }

            currentSteps = new ViewStepList<TViewState>();

            viewTask.AddViewSteps(currentSteps.GetAdder());
            foreach (ViewStep<TViewState> viewStep in currentSteps) {
                viewStep.ViewNavigator = this;
            }
            currentTask = viewTask;

            // GetView passes false when chaining tasks, because it does the moving itself.
            if (autoStart) {
                ActivateNextView();
            }
        }

        #endregion

        #region Private Methods

        private ViewStep<TViewState> ActivatePreviousViewTask(ViewStepPosition position) {
            // Only a stacked task with steps can be returned to; empty ones alone leave nothing.
            if (stepsStack.Any(steps => steps.Count > 0)) {
                LoadPreviousView();
                return GetView(position);
            }

            return null;
        }

        private void ActivateView(ViewStep<TViewState> viewStep) {
            viewHost.DisplayView(viewStep.GetContent());
        }

        private void AddSteps(params ViewStep<TViewState>[] viewSteps) {
            currentSteps.AddItemsAfterCurrent(viewSteps.ToList());
        }

        private ViewStep<TViewState> GetNextView() {
            return GetView(ViewStepPosition.Next);
        }
        private ViewStep<TViewState> GetPreviousView() {
            return GetView(ViewStepPosition.Previous);
        }

        /// <summary>
        /// Example going forward: at the last step C of task T1, whose next task is T2 with steps D
        /// and E, StartTask stacks T1's list and the loop continues into T2's list; if D hides
        /// going forward, it moves on to E.
        /// </summary>
        private ViewStep<TViewState> GetView(ViewStepPosition position) {
            ViewStep<TViewState> viewStep = null;

            while (true) {
                if (position == ViewStepPosition.Previous) {
                    if (currentSteps.CanMoveToPrevious()) {
                        viewStep = currentSteps.MoveToPrevious();
                    }
                    else {
                        return ActivatePreviousViewTask(ViewStepPosition.Current);
                    }
                }
                else if (position == ViewStepPosition.Next) {
                    if (currentSteps.CanMoveToNext()) {
                        viewStep = currentSteps.MoveToNext();
                    }
                    else {
                        ViewTask<TViewState> viewTask = currentTask.GetNextViewTask();
                        if (viewTask != null) {
                            StartTask(viewTask, false, false);
                            continue;
                        }
                        // With no next task, the finished task chooses where to land in the
                        // restored task: Current re-evaluates the step it was on, and Next moves
                        // forward from it.
                        return ActivatePreviousViewTask(currentTask.GetPreviousViewTaskPosition());
                    }
                }
                else {
                    position = ViewStepPosition.Previous;
                    // Current is resolved only once and then treated as Previous, so a rejected
                    // step falls back backwards.
                    viewStep = currentSteps.Current;
                }

                if (viewStep == null) {
                    return null;
                }

                // This runs for every visited step, including skipped ones, so clearing history on
                // pass-through happens even when the step is not shown.
                viewStep.PassThrough();

                bool display = false;

                if (position == ViewStepPosition.Previous) {
                    display = viewStep.DisplayGoingBack();
                }
                else {
                    display = viewStep.DisplayGoingForward();
                }

                if (display) {
                    break;
                }
            
            }

            return viewStep;

        }

        private void InitializeAndActivate(ViewStep<TViewState> viewStep) {

            // With no step found, the view that is already displayed stays.
            if (viewStep == null) {
                return;
            }

        Action initializeAndViewAction = () => {
                viewStep.ViewNavigator = this;

                viewStep.Initialize();

                // The step is initialized on each activation, and its content is shown only when
                // it does not auto-forward.
                if (!viewStep.VerifyAndApplyAutoForward()) {
                    ActivateView(viewStep);
                }
            };

            initializeAndViewAction();
        }

        /// <summary>
        /// Pops list and task pairs until it reaches a non-empty list and discards the empty ones;
        /// the caller's check guarantees such a list exists.
        /// </summary>
        private void LoadPreviousView() {
            if (stepsStack.Count > 0) {
                do {
                    currentSteps = stepsStack.Pop();
                    currentTask = tasksStack.Pop();
                } while (currentSteps.Count == 0);
            }
        }

        #endregion
    }
}
