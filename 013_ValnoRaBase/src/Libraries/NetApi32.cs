namespace ValnoRa.Base.Libraries
{
	using System;
	using System.Collections;
	using System.Runtime.InteropServices;

	/// <summary>
	/// The computers of the local network through netapi32's NetServerEnum.
	/// </summary>
	public static class NetApi32
	{
		[Flags]
		public enum SV_101_TYPES : uint
		{
			SV_TYPE_WORKSTATION = 0x00000001,
			SV_TYPE_SERVER = 0x00000002,
			SV_TYPE_ALL = 0xFFFFFFFF
		}

		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
		public struct SERVER_INFO_101
		{
			public int sv101_platform_id;
			public string sv101_name;
			public int sv101_version_major;
			public int sv101_version_minor;
			public int sv101_type;
			public string sv101_comment;
		}

		/// <summary>
		/// Returns the SERVER_INFO_101 of every server of the given types in the current domain.
		/// </summary>
		public static ArrayList GetServerList(SV_101_TYPES type)
		{
			var result = new ArrayList();
			IntPtr buffer = IntPtr.Zero;
			int entriesRead, totalEntries, resumeHandle = 0;
			int size = Marshal.SizeOf(typeof(SERVER_INFO_101));
			int ret = NetServerEnum(null, 101, out buffer, -1, out entriesRead, out totalEntries, type, null, ref resumeHandle);
			try
			{
				if (ret == 0)
				{
					for (int i = 0; i < entriesRead; i++)
					{
						result.Add(Marshal.PtrToStructure(new IntPtr(buffer.ToInt64() + i * size), typeof(SERVER_INFO_101)));
					}
				}
			}
			finally
			{
				if (buffer != IntPtr.Zero) NetApiBufferFree(buffer);
			}
			return result;
		}

		[DllImport("netapi32.dll", CharSet = CharSet.Unicode)]
		private static extern int NetServerEnum(string serverName, int level, out IntPtr buffer, int prefMaxLen, out int entriesRead, out int totalEntries, SV_101_TYPES serverType, string domain, ref int resumeHandle);

		[DllImport("netapi32.dll")]
		private static extern int NetApiBufferFree(IntPtr buffer);
	}
}
