namespace ValnoRa.DiLand
{
	/// <summary>
	/// Summary description for FtpAccountInfo.
	/// </summary>
	public sealed class FtpAccountInfo
	{
		/// <summary>
		/// Server name of FTP Server account
		/// </summary>
		public string ServerName = string.Empty;
		/// <summary>
		/// Server port of FTP Server account
		/// </summary>
		public int ServerPort = 21;
		/// <summary>
		/// User name of FTP Server account
		/// </summary>
		public string UserName = string.Empty;
		/// <summary>
		/// Password of FTP Server account
		/// </summary>
		public string Password = string.Empty;
		/// <summary>
		/// Relative start directory on FTP Server.
		/// </summary>
		public string BaseDirectory = "."; 
		/// <summary>
		/// Using active or passive mode
		/// </summary>
		public bool PassiveMode = true;
		/// <summary>
		/// Using proxy?
		/// </summary>
		public bool UseProxy = false;
		/// <summary>
		/// Proxy name
		/// </summary>
		public string Proxy = string.Empty;
		/// <summary>
		/// Proxy port
		/// </summary>
		public int ProxyPort = 0;
		/// <summary>
		/// Proxy user credential
		/// </summary>
		public string ProxyUser = "";
		/// <summary>
		/// Proxy password credential
		/// </summary>
		public string ProxyPassword = "";
		/// <summary>
		/// Proxy type: Socks4, Socks4A, Socks5, Http Connect, .....
		/// </summary>
		public string ProxyType = "Socks4";

		/// <summary>
		/// Builds a newline-separated, human-readable dump of every field, one "Label: value" pair
		/// per line. Both passwords are written out as plain text, so the result carries the
		/// account's credentials wherever it is shown or stored.
		/// </summary>
		public string GetStringAccount()
		{
			System.Text.StringBuilder sb = new System.Text.StringBuilder();
			sb.Append("Server name: " + ServerName);
			sb.Append("\nServer port: " + ServerPort.ToString());
			sb.Append("\nUser name: " + UserName);
			sb.Append("\nPassword: " + Password);
			sb.Append("\nBase directory: " + BaseDirectory);
			sb.Append("\nPassive mode: " + PassiveMode.ToString());
			sb.Append("\nUse proxy: " + UseProxy.ToString());
			sb.Append("\nProxy: " + Proxy);
			sb.Append("\nProxy port: " + ProxyPort.ToString());
			sb.Append("\nProxy user: " + ProxyUser);
			sb.Append("\nProxy password: " + ProxyPassword);
			sb.Append("\nProxy type: " + ProxyType);
			return sb.ToString();
		}
	}
}
