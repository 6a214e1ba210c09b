/*
 * Presents a sequence's resources one after another, each followed by its texts, by running a
 * queue of actions. InitializeAndBeginActions fills the queue, shuffled in Random mode, and starts
 * the first action. Each action advances either through the shared timer tick or through the
 * displayed element's own PresentationCompleted. When the queue is empty, Forever mode refills and
 * restarts it; otherwise PresentationCompleted is raised. New content fades in over 300 ms on top
 * of the previous one.
 */
namespace ValnoRa.Base.DigitalSignage.Controls
{
	#region Using

	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Media;
	using System.Windows.Media.Animation;
	using System.Windows.Threading;
	using ValnoRa.Base.Utils;

	#endregion

	public partial class DigitalSignageSequenceControl : UserControl, IResourcePresentationController
	{
		#region Fields (6)

		/// <summary>
		/// Pending display steps, consumed one at a time by ExecuteNextAction.
		/// </summary>
		private readonly Queue<Action> actions = new Queue<Action>();
		private readonly TimeSpan displayThroughOpacityDuration = TimeSpan.FromMilliseconds(300);
		private readonly DigitalSignageSequence sequence;
		/// <summary>
		/// Shared by resource and text steps; only one step waits on it at a time.
		/// </summary>
		private readonly DispatcherTimer timer = new DispatcherTimer();

		#endregion Fields

		#region Constructors (2)

		public DigitalSignageSequenceControl()
		{
			this.InitializeComponent();
			this.Unloaded += this.WhenUnloaded;
		}

		public DigitalSignageSequenceControl(DigitalSignageSequence sequence)
			: this()
		{
			this.sequence = sequence;
			this.timer.Tick += (sender, args) =>
			{
				// Stopped first so each arm of the timer yields exactly one next step.
				this.timer.Stop();
				this.ExecuteNextAction();
			};

			// Playback starts in the constructor, before the control is loaded.
			this.InitializeAndBeginActions();
		}

		#endregion Constructors

		#region Events (1)

		// Define the event.
		public event EventHandler PresentationCompleted;

		#endregion Events

		#region Properties (1)

		public bool SupportsPresentationCompleted
		{
			get
			{
				return true;
			}
		}

		#endregion Properties

		#region Methods (8)

		// Private Methods (8) 

		private void DisplayResource(DigitalSignageResource resource)
		{
			var element = resource.GetElement(Stretch.UniformToFill);
			// Texts belonging to the previous resource are removed when a new resource appears.
			this.TextsContainer.Children.Clear();
			this.DisplayThroughOpacity(this.ResourcesContainer, element, false);
			var resourceControl = element as IResourcePresentationController;
			// Completion events take priority over MinimumDuration. A zero MinimumDuration moves
			// on at the next timer tick.
			if (resourceControl != null && resourceControl.SupportsPresentationCompleted)
			{
				resourceControl.PresentationCompleted += (sender, args) => this.ExecuteNextAction();
			}
			else
			{
				if (resource.MinimumDuration > TimeSpan.Zero)
				{
					this.timer.Interval = resource.MinimumDuration;
					this.timer.Start();
				}
				else
				{
					// A zero interval still goes through the dispatcher, so the next step runs on
					// a later tick rather than inside this call.
					this.timer.Interval = TimeSpan.Zero;
					this.timer.Start();
				}
			}
		}

		private void DisplayText(string text, TimeSpan duration)
		{
			var tb = new TextBlock();
			tb.FontSize = 60;
			tb.Text = text;
			tb.HorizontalAlignment = HorizontalAlignment.Center;
			tb.VerticalAlignment = VerticalAlignment.Center;
			tb.Background = Brushes.Orange;
			tb.Foreground = Brushes.Black;
			tb.Padding = new Thickness(50, 30, 50, 30);
			// Texts fade out the previous text, and the timer holds this text for its duration
			// before the next step.
			this.DisplayThroughOpacity(this.TextsContainer, tb, true);
			this.timer.Interval = duration;
			this.timer.Start();
		}

		private void DisplayThroughOpacity(Grid grid, FrameworkElement elementToDisplay, bool hideUsingOpacity)
		{
			// Starts invisible; the fade-in animation below brings it to full opacity.
			elementToDisplay.Opacity = 0;
			UIElement elementToHide = null;
			if (grid.Children.Count == 0)
			{
				grid.Children.Add(elementToDisplay);
			}
			else
			{
				// The last child is the one currently on top, so it is the one being replaced.
				elementToHide = grid.Children[grid.Children.Count - 1];
				grid.Children.Add(elementToDisplay);
				// Puts the new element one level above the old one, wrapping to 0 at int.MaxValue.
				var zIndex = Canvas.GetZIndex(elementToHide) + 1;
				if (zIndex == int.MaxValue)
				{
					zIndex = 0;
				}

				Panel.SetZIndex(elementToDisplay, zIndex);
				// Keeps at most the outgoing and incoming elements. For example, children [a, b]
				// plus c become [b, c].
				while (grid.Children.Count > 2)
				{
					grid.Children.RemoveAt(0);
				}
			}

			if (elementToHide != null)
			{
				// Texts fade out; resources stay opaque underneath and are removed only after the
				// new one has fully faded in.
				if (hideUsingOpacity)
				{
					elementToHide.BeginAnimation(OpacityProperty, new DoubleAnimation(0, this.displayThroughOpacityDuration));
				}
			}

			var fiAnimation = new DoubleAnimation(1, this.displayThroughOpacityDuration);
			fiAnimation.Completed += (sender, args) =>
			{
				// For resources the old element is removed once covered, and the reference is then
				// dropped either way.
				if (elementToHide != null && !hideUsingOpacity)
				{
					grid.Children.Remove(elementToHide);
				}

				elementToHide = null;
			};

			elementToDisplay.BeginAnimation(OpacityProperty, fiAnimation);   
		}

		private void ExecuteNextAction()
		{
			if (this.actions.Count == 0)
			{
				// Forever mode reselects resources through InitializeAndBeginActions, so each pass
				// can pick a different set and order.
				if (this.sequence.RepetitionMode == DigitalSignageSequenceRepetitionMode.Forever)
				{
					this.InitializeAndBeginActions();
				}
				else
				{
					this.OnPresentationCompleted();
				}
			}
			else
			{
				var action = this.actions.Dequeue();
				action();
			}
		}

		private void InitializeAndBeginActions()
		{
			var resources = this.sequence.GetResourcesToUseInThisSession();
			if (this.sequence.PresentationMode == DigitalSignageSequencePresentationMode.Random)
			{
				// Sorting by a fresh Guid per item gives a random order.
				resources = resources.OrderBy(x => Guid.NewGuid()).ToList();
			}

			foreach (var resource in resources)
			{
				// Local copies make each queued lambda capture its own resource and text rather
				// than the loop variable.
				var resourceToDisplay = resource;
				this.actions.Enqueue(() => this.DisplayResource(resourceToDisplay));
				foreach (var t in resourceToDisplay.GetTextsToUse())
				{
					var textToDisplay = t;
					this.actions.Enqueue(() => this.DisplayText(textToDisplay.Text, textToDisplay.Duration));
				}
			}

			this.ExecuteNextAction();
		}

		/// <summary>
		/// Called when [presentation completed].
		/// </summary>
		private void OnPresentationCompleted()
		{
			DelegateUtils.Invoke(this.PresentationCompleted, new object[] { this, EventArgs.Empty });
		}

		private void WhenUnloaded(object sender, RoutedEventArgs e)
		{
			// Stopping the timer keeps a pending tick from running actions after unload.
			this.timer.Stop();
			this.Content = null;
		}

		#endregion Methods
	}
}
