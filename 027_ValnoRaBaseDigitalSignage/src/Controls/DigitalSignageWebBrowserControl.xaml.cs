/*
 * Hosts a WebBrowser that navigates to the given URL once the control loads. When
 * closeAnimationOnClick is true, clicks in the loaded document are re-raised as a left-button
 * PreviewMouseDown on this control for WPF ancestors to handle. When it is false, page script can
 * reach a scripting gateway that forwards command strings to an IDigitalSignageCommandResponder
 * ancestor. SupportsPresentationCompleted simply reports the constructor flag. Unloading detaches
 * the click handler and disposes the browser.
 */
namespace ValnoRa.Base.DigitalSignage.Controls
{
	#region Using

	using System;
	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Input;
	using System.Windows.Media.Animation;
	using System.Windows.Navigation;
	using ValnoRa.Base.Utils;
	using mshtml;

	#endregion

	/// <summary>
	/// Interaction logic for DigitalSignageWebBrowserControl.xaml
	/// </summary>
	public partial class DigitalSignageWebBrowserControl : UserControl, IResourcePresentationController
	{
		#region Fields (4)

		private readonly bool closeAnimationOnClick;
		private readonly bool supportsPresentationCompleted;
		private readonly string url;
		/// <summary>
		/// Kept so the click handler can be removed on unload.
		/// </summary>
		private HTMLDocumentEvents2_Event documentEvent;

		#endregion Fields

		#region Constructors (2)

		public DigitalSignageWebBrowserControl()
		{
			this.InitializeComponent();
			this.Loaded += this.WhenLoaded;
			this.Unloaded += this.WhenUnloaded;
		}

		public DigitalSignageWebBrowserControl(string url, bool closeAnimationOnClick, bool supportsPresentationCompleted)
			: this()
		{
			this.url = url;
			this.closeAnimationOnClick = closeAnimationOnClick;
			this.supportsPresentationCompleted = supportsPresentationCompleted;
		}

		#endregion Constructors

		#region Events (1)

		// Define the event.
		public event EventHandler PresentationCompleted;

		#endregion Events

		#region Properties (3)

		public bool SupportsPresentationCompleted
		{
			get
			{
				return this.supportsPresentationCompleted;
			}
		}

		#endregion Properties

		#region Methods (7)

		// Private Methods (7) 

		private string ExecuteCommand(string command)
		{
			var responder = this.FindAncestor<IDigitalSignageCommandResponder>();
			if (responder != null)
			{
				return responder.ExecuteCommand(command);
			}

			// With no responder found, script receives an empty string.
			return string.Empty;
		}

		/// <summary>
		/// Called when [presentation completed].
		/// </summary>
		private void OnPresentationCompleted()
		{
			DelegateUtils.Invoke(this.PresentationCompleted, new object[] { this, EventArgs.Empty });
		}

		private bool WhenDocumentClick(IHTMLEventObj e)
		{
			// Turns an HTML click into a WPF routed PreviewMouseDown, which WPF would not
			// otherwise see from inside the browser.
			this.RaiseEvent(new MouseButtonEventArgs(Mouse.PrimaryDevice, Environment.TickCount, MouseButton.Left) { RoutedEvent = PreviewMouseDownEvent });
			return false;
		}

		private void WhenLoaded(object sender, RoutedEventArgs e)
		{
			if (!this.closeAnimationOnClick)
			{
				// The script gateway is exposed only when clicks are not used to close the
				// animation.
				this.wb.ObjectForScripting = new WebBrowserScriptingGateway(this.ExecuteCommand);
			}

			// Handlers are attached before Navigate so the first load is observed.
			this.wb.LoadCompleted += this.WhenWebBrowserLoadCompleted;
			this.wb.Navigated += this.WhenWebBrowserNavigated;
			var correctedUrl = WebBrowserUtils.ToWebBrowserUrl(new Uri(this.url));
			this.wb.Navigate(correctedUrl);
		}

		private void WhenUnloaded(object sender, RoutedEventArgs e)
		{
			if (this.documentEvent != null)
			{
				this.documentEvent.onclick -= this.WhenDocumentClick;
				this.documentEvent = null;
			}

			// Disposed on unload, so this control instance cannot show the page again.
			this.wb.Dispose();
		}

		private void WhenWebBrowserLoadCompleted(object sender, NavigationEventArgs e)
		{
			// A click on the page is passed on to the WPF ancestors only when it closes the
			// animation.
			if (this.closeAnimationOnClick)
			{
				this.documentEvent = this.wb.Document as HTMLDocumentEvents2_Event;
				if (this.documentEvent != null)
				{
					this.documentEvent.onclick += this.WhenDocumentClick;
				}
			}
		}

		private void WhenWebBrowserNavigated(object sender, NavigationEventArgs e)
		{
			// Applied after every navigation, including links followed inside the page.
			WebBrowserUtils.HideJavaScriptError(this.wb);
			WebBrowserUtils.SuppressNewWindows(this.wb);
		}

		#endregion Methods
	}
}
