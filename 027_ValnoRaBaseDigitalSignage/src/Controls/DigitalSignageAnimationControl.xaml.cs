/*
 * Places a session's resources one at a time into a grid of tiles, 3 columns by 2 rows, or 2 by 4
 * when the control is taller than wide. Each new element starts centred at four times its size and
 * animates over 1.4 s into its cell, turning by an angle whose sign alternates. When that
 * animation completes, the next cell is chosen and the timer waits 500 ms before placing the next
 * element. PresentationCompleted is raised only once the grid is full and the pending-completion
 * counter, set to the tile count in WhenLoaded, has reached zero. Resources are reused round-robin
 * when there are fewer than tiles.
 */
namespace ValnoRa.Base.DigitalSignage.Controls
{
	#region Using

	using System;
	using System.Collections.Generic;
	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Media;
	using System.Windows.Media.Animation;
	using System.Windows.Media.Effects;
	using System.Windows.Threading;
	using ValnoRa.Base.Utils;

	#endregion

	public partial class DigitalSignageAnimationControl : UserControl, IResourcePresentationController
	{
		#region Constants and Fields

		private readonly DigitalSignageAnimation animation;
		private readonly TimeSpan enterDuration = TimeSpan.FromSeconds(1.4);
		private readonly double finalScale = 1.2;
		private readonly double initialScale = 4;
		private readonly TimeSpan pauseAfterDisplayedElement = TimeSpan.FromMilliseconds(500);
		private readonly IList<DigitalSignageResource> resources;
		private readonly DispatcherTimer timer = new DispatcherTimer();
		/// <summary>
		/// Index of the next resource to take in GetNextResource; wraps to 0 after the last one.
		/// </summary>
		private int cnt;
		private int cols = 3;
		private int currentColumn;
		private int currentRow;
		/// <summary>
		/// Tiles still waiting to report completion, decremented under
		/// presentationCompletedSyncObject by each placed element.
		/// </summary>
		private int nonCompletedResources;
		private object presentationCompletedSyncObject = new object();
		/// <summary>
		/// Flipped before each placement, so consecutive tiles end at +4 and -4 degrees in turn.
		/// </summary>
		private int rotationAngle = 4;
		private int rows = 2;
		/// <summary>
		/// Set only once the container holds a full grid, so completion cannot be raised while
		/// tiles are still being added.
		/// </summary>
		private bool canVerifyPresentationCompleted;

		#endregion

		#region Constructors and Destructors

		public DigitalSignageAnimationControl()
		{
			this.InitializeComponent();
			this.Loaded += this.WhenLoaded;
			this.Unloaded += this.WhenUnloaded;
		}

		public DigitalSignageAnimationControl(DigitalSignageAnimation animation)
			: this()
		{
			this.animation = animation;
			this.resources = animation.GetResourcesToUseInThisSession();
			// Equals the default 3 x 2 grid; WhenLoaded recomputes it once the final layout is
			// known.
			this.nonCompletedResources = 6;
			this.timer.Tick += this.WhenTimerTick;
		}

		#endregion

		#region Events (1)

		public event EventHandler PresentationCompleted;

		#endregion

		#region Properties (1)

		/// <summary>
		/// Gets a value indicating whether PresentationCompleted is supported.
		/// </summary>
		public bool SupportsPresentationCompleted
		{
			get
			{
				return true;
			}
		}

		#endregion

		#region Methods (6)

		// Private Methods (6) 

		/// <summary>
		/// Add a new item on the screen.
		/// </summary>
		/// <param name="delay">The delay.</param>
		private void AddNextToResourceToScreen(TimeSpan delay)
		{
			// The single timer is reused, and WhenTimerTick stops it, so each call produces
			// exactly one placement.
			this.timer.Interval = delay;
			this.timer.Start();
		}

		/// <summary>
		/// Add a new item on the screen.
		/// </summary>
		private void AddResourceToScreen()
		{
			// With an empty resource list nothing is placed and no further step is scheduled, so
			// the grid never fills.
			var resource = this.GetNextResource();
			if (resource == null)
			{
				return;
			}

			var element = resource.GetElement(Stretch.Uniform);
			var resourceControl = element as IResourcePresentationController;
			if (resourceControl != null)
			{
				// Elements that report their own completion decrement the counter only when they
				// finish, and a late finish can then raise the event itself.
				resourceControl.PresentationCompleted += (sender, args) =>
				{
					lock (this.presentationCompletedSyncObject)
					{
						this.nonCompletedResources--;
						this.VerifyPresentationCompleted();
					}
				};
			}
			else
			{
				// Elements that cannot report completion count as finished as soon as they are
				// placed.
				lock (this.presentationCompletedSyncObject)
				{
					this.nonCompletedResources--;
				}
			}

			var group = new TransformGroup();
			var translate = new TranslateTransform();
			var scale = new ScaleTransform();
			var rotate = new RotateTransform();
			// Children apply in order, so the translation is neither scaled nor rotated; all
			// transforms pivot on the element centre set below.
			group.Children.Add(rotate);
			group.Children.Add(scale);
			group.Children.Add(translate);
			element.RenderTransformOrigin = new Point(0.5, 0.5);
			element.RenderTransform = group;
			this.Container.Children.Add(element);
			// Tile size is a fraction of the container. For example, 1920 x 1080 with 3 x 2 gives
			// 640 x 540 tiles.
			element.Height = this.Container.ActualHeight / this.rows;
			element.Width = this.Container.ActualWidth / this.cols;
			this.rotationAngle *= -1;
			var durationZero = new Duration(TimeSpan.Zero);
			// Start position centres the tile. With the numbers above, that is x = 960 - 320 = 640
			// and y = 540 - 270 = 270.
			var initialX = (this.Container.ActualWidth / 2) - (element.Width / 2);
			var initialY = (this.Container.ActualHeight / 2) - (element.Height / 2);
			// Target is the top-left of the current cell; column 2, row 1 gives x = 1280 and y =
			// 540.
			var finalX = (this.Container.ActualWidth / this.cols) * this.currentColumn;
			var finalY = (this.Container.ActualHeight / this.rows) * this.currentRow;
			translate.BeginAnimation(TranslateTransform.XProperty, new DoubleAnimation(initialX, durationZero));
			translate.BeginAnimation(TranslateTransform.YProperty, new DoubleAnimation(initialY, durationZero));
			scale.BeginAnimation(ScaleTransform.ScaleXProperty, new DoubleAnimation(this.initialScale, durationZero));
			scale.BeginAnimation(ScaleTransform.ScaleYProperty, new DoubleAnimation(this.initialScale, durationZero));
			// The angle runs from 0 to the alternating value of plus or minus 4, so tiles settle
			// slightly tilted.
			var rotateToZeroDegreeAnimation = new DoubleAnimation(0, this.rotationAngle, this.enterDuration);
			rotateToZeroDegreeAnimation.Completed += (sender, args) =>
			{
				// The rotation's completion drives the sequence; with 3 x 2 the sixth tile's
				// completion enables the final check instead of scheduling another tile.
				if (this.Container.Children.Count >= this.cols * this.rows)
				{
					lock (this.presentationCompletedSyncObject)
					{
						this.canVerifyPresentationCompleted = true;
						this.VerifyPresentationCompleted();
					}
				}
				else
				{
					// Moves along the row and wraps. With 3 columns, column 2 advances to 3, which
					// resets to 0 and starts the next row.
					this.currentColumn++;
					if (this.currentColumn == this.cols)
					{
						this.currentColumn = 0;
						this.currentRow++;
					}

					this.AddNextToResourceToScreen(this.pauseAfterDisplayedElement);
				}
			};

			rotate.BeginAnimation(RotateTransform.AngleProperty, rotateToZeroDegreeAnimation);
			translate.BeginAnimation(TranslateTransform.XProperty, new DoubleAnimation(initialX, finalX, this.enterDuration));
			translate.BeginAnimation(TranslateTransform.YProperty, new DoubleAnimation(initialY, finalY, this.enterDuration));
			scale.BeginAnimation(ScaleTransform.ScaleXProperty, new DoubleAnimation(this.initialScale, this.finalScale, this.enterDuration));
			scale.BeginAnimation(ScaleTransform.ScaleYProperty, new DoubleAnimation(this.initialScale, this.finalScale, this.enterDuration));
		}

		/// <summary>
		/// Gets the next resource.
		/// </summary>
		/// <returns>The resource.</returns>
		private DigitalSignageResource GetNextResource()
		{
			if (this.resources.Count > 0)
			{
				// With 2 resources and 6 tiles the indices used are 0, 1, 0, 1, 0, 1.
				var resource = this.resources[this.cnt];
				this.cnt++;
				if (this.cnt > this.resources.Count - 1)
				{
					this.cnt = 0;
				}

				return resource;
			}

			return null;
		}

		/// <summary>
		/// Called when [presentation completed].
		/// </summary>
		private void OnPresentationCompleted()
		{
			DelegateUtils.Invoke(this.PresentationCompleted, new object[] { this, EventArgs.Empty });
		}

		/// <summary>
		/// Verifies the presentation completed.
		/// </summary>
		private void VerifyPresentationCompleted()
		{
			// Both conditions are needed: all tiles finished and the grid already full.
			if (this.nonCompletedResources == 0 && this.canVerifyPresentationCompleted)
			{
				this.OnPresentationCompleted();
			}
		}

		/// <summary>
		/// Whens the loaded.
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="e">The <see cref="System.Windows.RoutedEventArgs" /> instance containing the event data.</param>
		private void WhenLoaded(object sender, RoutedEventArgs e)
		{
			// A portrait layout switches to 2 columns by 4 rows, which is 8 tiles.
			if (this.ActualHeight > this.ActualWidth)
			{
				this.rows = 4;
				this.cols = 2;
			}

			this.nonCompletedResources = this.rows * this.cols;
			this.AddResourceToScreen();
		}

		/// <summary>
		/// Whens the timer tick.
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="e">The <see cref="System.EventArgs" /> instance containing the event data.</param>
		private void WhenTimerTick(object sender, EventArgs e)
		{
			// Stopped before placing, so the interval set for the next pause starts fresh.
			this.timer.Stop();
			this.AddResourceToScreen();
		}

		/// <summary>
		/// Whens the unloaded.
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="e">The <see cref="System.Windows.RoutedEventArgs" /> instance containing the event data.</param>
		private void WhenUnloaded(object sender, RoutedEventArgs e)
		{
			// The list comes from GetResourcesToUseInThisSession, so clearing it leaves the
			// animation's own Resources untouched.
			this.timer.Stop();
			if (this.resources != null)
			{
				this.resources.Clear();
			}

			this.Content = null;
		}

		#endregion
	}
}
