/*
 * Web page resource that builds a browser control for its URL after normalising the URL. When the
 * URL is empty, or creating the control throws, the error is logged and an empty Grid is returned
 * instead.
 */
namespace ValnoRa.Base.DigitalSignage
{
	#region Using

	using System;
	using System.Collections.Generic;
	using System.IO;
	using System.Windows;
	using DigitalSignage.Controls;
	using ValnoRa.Base.Logging;

	#endregion

	public class DigitalSignageWebPage : DigitalSignageResource
	{
		#region Fields (2)

		private readonly string url;
		private bool closeAnimationOnClick = true;

		#endregion Fields

		#region Constructors (1)

		public DigitalSignageWebPage(string url, bool closeAnimationOnClick)
		{
			this.url = url;
			this.closeAnimationOnClick = closeAnimationOnClick;
		}

		#endregion Constructors

		#region Methods (2)

		// Public Methods (1) 

		public override FrameworkElement GetElement(System.Windows.Media.Stretch stretch)
		{
			try
			{
				if (!string.IsNullOrEmpty(this.url))
				{
					var correctedUrl = this.GetCorrectedUrl(this.url);
					// Completion is reported only when MinimumDuration is zero; otherwise a
					// sequence times the page with MinimumDuration.
					var control = new DigitalSignageWebBrowserControl(correctedUrl, this.closeAnimationOnClick, this.MinimumDuration == TimeSpan.Zero)
					{
						HorizontalAlignment = HorizontalAlignment.Center,
						VerticalAlignment = VerticalAlignment.Center
					};

					return control;
				}
			}
			catch (Exception ex)
			{
				LogManager.GenericLogger.Error(ex);
			}

			return new System.Windows.Controls.Grid();
		}

		// Private Methods (1) 

		private string GetCorrectedUrl(string url)
		{
			if (!string.IsNullOrEmpty(url))
			{
				// Rooted file-system paths are used unchanged.
				if (Path.IsPathRooted(url))
				{
					return url;
				}

				var validStarts = new HashSet<string> { "http://", "https://" };
				foreach (string validStart in validStarts)
				{
					// An existing http or https scheme, matched case-insensitively, is kept as it
					// is.
					if (url.StartsWith(validStart, StringComparison.OrdinalIgnoreCase))
					{
						return url;
					}
				}

				return "http://" + url;
			}

			return null;
		}

		#endregion Methods
	}
}
