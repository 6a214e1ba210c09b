using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace ValnoRa.Base.Utils
{
	/// <summary>
	/// Protects lines of text for this machine (Windows data protection, machine scope), each line
	/// as one base-64 string.
	/// </summary>
	public static class SecurityUtils
	{
		public static string[] LocalMachineProtect(string[] lines)
		{
			return lines.Select(x => Convert.ToBase64String(ProtectedData.Protect(Encoding.UTF8.GetBytes(x), null, DataProtectionScope.LocalMachine))).ToArray();
		}

		public static string[] LocalMachineUnprotect(string[] lines)
		{
			return lines.Select(x => Encoding.UTF8.GetString(ProtectedData.Unprotect(Convert.FromBase64String(x), null, DataProtectionScope.LocalMachine))).ToArray();
		}
	}
}
