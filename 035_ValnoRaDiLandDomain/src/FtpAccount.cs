/*
 * Stored FTP connection settings, with defaults of port 21, base directory "." and passive mode
 * on. Validation requires name, server, user and base directory, and GetFtpAccountInfo copies the
 * settings into a separate FtpAccountInfo for connection code.
 */
using DevExpress.Data.Filtering;
using DevExpress.Xpo;
using ValnoRa.Common;

namespace ValnoRa.DiLand.Domain
{
	public class FtpAccount : ComplexObject
	{
		public static int CountFtpAccounts()
		{
			// Counts all accounts, active or not, by loading the collection.
			return (new XPCollection(typeof(FtpAccount))).Count;
		}

		public static XPCollection GetFtpAccounts()
		{
			// Null criteria selects every account, sorted by Name.
			return new XPCollection(typeof(FtpAccount), null, new SortProperty("Name", DevExpress.Xpo.DB.SortingDirection.Ascending));
		}

		private string name = string.Empty;
		public string Name
		{
			get { return name; }
			set { name = value; }
		}
		private string serverName = string.Empty;
		public string ServerName
		{
			get { return serverName; }
			set { serverName = value; }
		}
		private int serverPort = 21;
		public int ServerPort
		{
			get { return serverPort; }
			set { serverPort = value; }
		}
		private string userName = string.Empty;
		public string UserName
		{
			get { return userName; }
			set { userName = value; }
		}
		private string password = string.Empty;
		public string Password
		{
			get { return password; }
			set { password = value; }
		}
		private string baseDirectory = ".";
		public string BaseDirectory
		{
			get { return baseDirectory; }
			set { baseDirectory = value; }
		}
		private bool passiveMode = true;
		public bool PassiveMode
		{
			get { return passiveMode; }
			set { passiveMode = value; }
		}
		private bool active = true;
		public bool Active
		{
			get { return active; }
			set { active = value; }
		}

		public override string Caption
		{
			// Saved accounts show their Name; unsaved ones show a placeholder.
			get { return IsNewObject ? "Senza nome" : Name; }
		}

		public override void AfterConstruction()
		{
			passiveMode = true;
			base.AfterConstruction();
		}

		protected override void FillWithErrors(System.Collections.ArrayList errors)
		{
			// Each missing field adds its own message, so all gaps are reported together.
			if (!CommonHelper.IsValidString(Name))
				errors.Add("Il nome dell'account è obbligatorio.");
			if (!CommonHelper.IsValidString(ServerName))
				errors.Add("L'indirizzo del server è obbligatorio.");
			if (!CommonHelper.IsValidString(UserName))
				errors.Add("Il nome utente è obbligatorio.");
			if (!CommonHelper.IsValidString(BaseDirectory))
				errors.Add("La directory di base è obbligatoria.");
		}

		public FtpAccountInfo GetFtpAccountInfo()
		{
			// Each call builds a new info object, so later edits to the account do not change one
			// that was already handed out.
			FtpAccountInfo fai = new FtpAccountInfo();

			fai.ServerName = ServerName;
			fai.ServerPort = ServerPort;
			fai.UserName = UserName;
			fai.Password = Password;
			fai.BaseDirectory = BaseDirectory;
			fai.PassiveMode = PassiveMode;
			// Proxy use is always off for info built here, and Active is not carried over.
			fai.UseProxy = false;
			
			return fai;
		}
	}
}
