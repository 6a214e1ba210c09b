/*
 * Plays one media file in a MediaElement and raises PresentationCompleted when playback ends, or
 * after logging when it fails, so a containing presenter moves on either way. The media
 * constructor does not chain to the parameterless one; it builds the MediaElement in code and sets
 * it as Content.
 */
namespace ValnoRa.Base.DigitalSignage.Controls
{
	#region Using

	using System;
	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Media;
	using ValnoRa.Base.Logging;
	using ValnoRa.Base.Utils;

	#endregion

	public partial class DigitalSignageMediaControl : UserControl, IResourcePresentationController
	{
		#region Constructors (2)

		public DigitalSignageMediaControl()
		{
			this.InitializeComponent();
		}

		public DigitalSignageMediaControl(DigitalSignageMedia media, Stretch stretch)
		{
			var element = new MediaElement();
			// FileFullPath must be an absolute path, or the Uri constructor throws.
			element.Source = new Uri(media.FileFullPath, UriKind.Absolute);
			element.Stretch = stretch;
			// Playback starts as soon as the element loads, with no explicit Play call.
			element.LoadedBehavior = MediaState.Play;
			element.MediaFailed += this.WhenMediaElementMediaFailed;
			element.MediaEnded += this.WhenMediaElementMediaEnded;
			this.Content = element;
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

		#region Methods (4)

		// Private Methods (4)

		// Called when [presentation completed].
		private void OnPresentationCompleted()
		{
			DelegateUtils.Invoke(this.PresentationCompleted, new object[] { this, EventArgs.Empty });
		}

		private void WhenMediaElementMediaEnded(object sender, RoutedEventArgs e)
		{
			this.OnPresentationCompleted();
		}

		private void WhenMediaElementMediaFailed(object sender, ExceptionRoutedEventArgs e)
		{
			// A failure is treated like the end of playback, so the sequence does not stall on a
			// bad file.
			LogManager.GenericLogger.Error("WhenMediaElementMediaFailed", e.ErrorException);
			this.OnPresentationCompleted();
		}

		#endregion Methods
	}
}
