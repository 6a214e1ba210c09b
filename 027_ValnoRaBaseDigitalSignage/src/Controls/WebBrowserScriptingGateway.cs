/*
 * Gives page script a single Exec method that passes a command string to the delegate supplied by
 * the host and returns its reply.
 */
namespace ValnoRa.Base.DigitalSignage.Controls
{
	#region Using

	using System;
	using System.Runtime.InteropServices;

	#endregion

	/// <summary>
	/// COM visibility is required for an instance to be used as a WebBrowser's ObjectForScripting.
	/// </summary>
	[ComVisible(true)]
	public class WebBrowserScriptingGateway
	{
		#region Fields (1)

		private readonly Func<string, string> onExec;

		#endregion Fields

		#region Constructors (1)

		public WebBrowserScriptingGateway(Func<string, string> onExec)
		{
			this.onExec = onExec;
		}

		#endregion Constructors

		#region Methods (1)

		// Public Methods (1) 

		public string Exec(string command)
		{
			return this.onExec(command);
		}

		#endregion Methods
	}
}
