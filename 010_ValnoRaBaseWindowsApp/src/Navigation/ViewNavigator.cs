using System.Collections.Generic;
using System.Linq;
using ValnoRa.Base.Utils;

namespace ValnoRa.Base.WindowsApp.Navigation
{
	/// <summary>
	/// Steps through the current task's steps and shows each on the host; a started task pushes
	/// the previous steps and task onto paired stacks so going back can return to them.
	/// </summary>
	public class ViewNavigator<TViewState>
	{
		private readonly IViewHost viewHost;
		private readonly TViewState viewState;

		private ViewStepList<TViewState> currentSteps;
		private ViewTask<TViewState> currentTask;
		/// <summary>
		/// The first task ever started; RestartTask goes back to it.
		/// </summary>
		private ViewTask<TViewState> mainStartedViewTask;

		/// <summary>
		/// Pushed and popped together, so both stay the same depth.
		/// </summary>
		private readonly Stack<ViewStepList<TViewState>> stepsStack = new Stack<ViewStepList<TViewState>>();
		private readonly Stack<ViewTask<TViewState>> tasksStack = new Stack<ViewTask<TViewState>>();

		public ViewNavigator(IViewHost viewHost, TViewState viewState, ViewTask<TViewState> viewTask)
		{
			this.viewHost = viewHost;
			this.viewState = viewState;

			// The main task is shown right away, with no history.
			StartTask(viewTask, false, true);
		}

		public TViewState ViewState { get { return viewState; } }

		public void ActivateNextView()
		{
			InitializeAndActivate(GetView(ViewStepPosition.Next));
		}

		public void ActivatePreviousView()
		{
			InitializeAndActivate(GetView(ViewStepPosition.Previous));
		}

		/// <summary>
		/// Also true when only earlier tasks remain on the stack, since moving forward past the end
		/// returns to one of them.
		/// </summary>
		public bool CanActivateNextView()
		{
			return currentSteps.CanMoveToNext() || currentTask.GetNextViewTask() != null || stepsStack.Count > 0;
		}

		public bool CanActivatePreviousView()
		{
			// Only counts earlier steps that would be displayed going back.
			return currentSteps.CanMoveToPrevious(step => step.DisplayGoingBack()) || stepsStack.Count > 0;
		}

		public void ClearHistory()
		{
			currentSteps.ClearPrevious();
			stepsStack.Clear();
			tasksStack.Clear();
		}

		/// <summary>
		/// Inserted steps follow the current step without starting a new task or touching history.
		/// </summary>
		public void InsertTask(ViewTask<TViewState> viewTask)
		{
			var viewSteps = new ViewStepList<TViewState>();
			viewTask.AddViewSteps(viewSteps.GetAdder());
			foreach (ViewStep<TViewState> viewStep in viewSteps)
			{
				viewStep.ViewNavigator = this;
			}
			currentSteps.AddItemsAfterCurrent(viewSteps.ToList());
		}

		public void RestartTask()
		{
			StartTask(mainStartedViewTask, true, true);
		}

		/// <summary>
		/// With reset, all history is dropped; otherwise the current steps and task are kept for
		/// going back.
		/// </summary>
		public void StartTask(ViewTask<TViewState> viewTask, bool reset = false, bool autoStart = true)
		{
			viewTask.ViewState = ViewState;
			viewTask.SetViewState();

			if (mainStartedViewTask == null)
			{
				mainStartedViewTask = viewTask;
			}

			if (!reset)
			{
				if (currentSteps != null)
				{
					stepsStack.Push(currentSteps);
					tasksStack.Push(currentTask);
				}
			}
			else
			{
				ClearHistory();
			}

			currentSteps = new ViewStepList<TViewState>();
			viewTask.AddViewSteps(currentSteps.GetAdder());
			foreach (ViewStep<TViewState> viewStep in currentSteps)
			{
				viewStep.ViewNavigator = this;
			}
			currentTask = viewTask;

			if (autoStart)
			{
				ActivateNextView();
			}
		}

		/// <summary>
		/// Back to the stacked task, skipping empty step lists, then the step at position there.
		/// Only a stacked task with steps can be returned to; empty ones alone leave nothing.
		/// </summary>
		private ViewStep<TViewState> ActivatePreviousViewTask(ViewStepPosition position)
		{
			if (!stepsStack.Any(steps => steps.Count > 0))
			{
				return null;
			}
			do
			{
				currentSteps = stepsStack.Pop();
				currentTask = tasksStack.Pop();
			} while (currentSteps.Count == 0);
			return GetView(position);
		}

		/// <summary>
		/// Moves until it reaches a step that wants to be displayed in this direction, or returns
		/// null when none remains.
		/// </summary>
		private ViewStep<TViewState> GetView(ViewStepPosition position)
		{
			while (true)
			{
				ViewStep<TViewState> viewStep;
				if (position == ViewStepPosition.Previous)
				{
					if (!currentSteps.CanMoveToPrevious())
					{
						// Back before the first step: the stacked task shows its current step.
						return ActivatePreviousViewTask(ViewStepPosition.Current);
					}
					viewStep = currentSteps.MoveToPrevious();
				}
				else if (position == ViewStepPosition.Next)
				{
					if (!currentSteps.CanMoveToNext())
					{
						ViewTask<TViewState> viewTask = currentTask.GetNextViewTask();
						if (viewTask != null)
						{
							// Chains the next task without auto-starting, then moves forward in it.
							StartTask(viewTask, false, false);
							continue;
						}
						// The finished task chooses which step of the earlier task is shown.
						return ActivatePreviousViewTask(currentTask.GetPreviousViewTaskPosition());
					}
					viewStep = currentSteps.MoveToNext();
				}
				else
				{
					// Current is taken once; if hidden, the search goes on backward from it.
					position = ViewStepPosition.Previous;
					viewStep = currentSteps.Current;
				}

				// Runs for every step passed over, hidden ones included, so a skipped step can
				// still clear history.
				viewStep.PassThrough();

				if (position == ViewStepPosition.Previous ? viewStep.DisplayGoingBack() : viewStep.DisplayGoingForward())
				{
					return viewStep;
				}
			}
		}

		private void InitializeAndActivate(ViewStep<TViewState> viewStep)
		{
			if (viewStep == null)
			{
				return;
			}
			viewStep.ViewNavigator = this;
			viewStep.Initialize();
			// A step that moves forward by itself is not displayed.
			if (!viewStep.VerifyAndApplyAutoForward())
			{
				viewHost.DisplayView(viewStep.GetContent());
			}
		}
	}
}
