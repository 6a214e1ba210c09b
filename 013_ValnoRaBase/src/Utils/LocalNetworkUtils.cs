/*
 * Lists network computer names through NetApi32 and the file-system shares of one computer through
 * ShareCollection, returning plain string lists.
 */
namespace ValnoRa.Base.Utils {
	using ValnoRa.Base.Libraries;
	using System.Collections;
	using System.Collections.Generic;
	using Trinet.Networking;

	public static class LocalNetworkUtils {
		#region Public Methods and Operators

		public static ICollection<string> GetComputers() {
			var list = new List<string>();
			var computers = NetApi32.GetServerList(NetApi32.SV_101_TYPES.SV_TYPE_ALL);

			for (int i = 0; i < computers.Count; i++) {
				// Every server type is requested; each entry is cast to SERVER_INFO_101 and only
				// its name is kept.
				var computer = (NetApi32.SERVER_INFO_101)computers[i];
				string name = computer.sv101_name;
				list.Add(name);
			}

			return list;
		}

		public static ICollection<string> GetSharedFolders(string computerName) {
			var list = new List<string>();
			var shares = ShareCollection.GetShares(computerName);

			if (shares != null) {
				foreach (Share share in shares) {
					if (share.IsFileSystem) {
						var shareName = share.Root.FullName;
						// Names ending in $, which mark hidden shares, are skipped. A null share
						// collection yields an empty list.
						if (!shareName.EndsWith("$")) {
							list.Add(shareName);
						}
					}
				}
			}

			return list;
		}

		#endregion
	}
}
