/*
 * Shuts down or reboots Windows through Win32 calls. It opens the process token, looks up and
 * enables the shutdown privilege in it, and then asks ExitWindowsEx to end the session with
 * forcing flags. The struct and constants mirror the native layouts and flag values these calls
 * expect.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security.Principal;

namespace Toolbox
{
    public class ShutdownRebootWindows
    {
        /// <summary>
        /// Matches a native TOKEN_PRIVILEGES holding one privilege: Pack = 1 keeps the 8-byte Luid
        /// at offset 4, giving 16 bytes with no padding.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        internal struct TokPriv1Luid
        {
            public int Count;
            public long Luid;
            public int Attr;
        }

        internal const int SE_PRIVILEGE_ENABLED = 2;
        internal const int TOKEN_QUERY = 8;
        internal const int TOKEN_ADJUST_PRIVILEGES = 32;
        internal const string SE_SHUTDOWN_NAME = "SeShutdownPrivilege";
        internal const int EWX_LOGOFF = 0;
        internal const int EWX_SHUTDOWN = 1;
        internal const int EWX_REBOOT = 2;
        internal const int EWX_FORCE = 4;
        internal const int EWX_POWEROFF = 8;
        internal const int EWX_FORCEIFHUNG = 16;

        [DllImport("kernel32.dll", ExactSpelling = true)]
        internal static extern IntPtr GetCurrentProcess();

        [DllImport("advapi32.dll", ExactSpelling = true, SetLastError = true)]
        internal static extern bool OpenProcessToken(IntPtr h, int acc, ref IntPtr phtok);

        [DllImport("advapi32.dll", SetLastError = true)]
        internal static extern bool LookupPrivilegeValue(string host, string name, ref long pluid);

        [DllImport("advapi32.dll", ExactSpelling = true, SetLastError = true)]
        internal static extern bool AdjustTokenPrivileges(IntPtr htok, bool disall, ref TokPriv1Luid newst, int len, IntPtr prev, IntPtr relen);

        [DllImport("user32.dll", ExactSpelling = true, SetLastError = true)]
        internal static extern bool ExitWindowsEx(int flg, int rea);

        public static void ShutdownOrRebootWindows(bool reboot)
        {
            // The flags add up to 21 for shutdown (1 + 4 + 16) or 22 for reboot (2 + 4 + 16).
            // EWX_POWEROFF and EWX_LOGOFF are not used.
            int value = EWX_SHUTDOWN + EWX_FORCE + EWX_FORCEIFHUNG;
            if (reboot) value = EWX_REBOOT + EWX_FORCE + EWX_FORCEIFHUNG;
            bool res;

            TokPriv1Luid tkp;       // Token Privilege

            IntPtr hproc = GetCurrentProcess();     // obtient un handle d'un processus
            IntPtr htok = IntPtr.Zero;
            res = OpenProcessToken(hproc, TOKEN_ADJUST_PRIVILEGES | TOKEN_QUERY, ref htok);
            tkp.Count = 1;
            tkp.Luid = 0;
            tkp.Attr = SE_PRIVILEGE_ENABLED;
            res = LookupPrivilegeValue(null, SE_SHUTDOWN_NAME, ref tkp.Luid);
            // The privilege is enabled before ExitWindowsEx because that call needs it to shut
            // down or reboot. A zero length and null pointers mean the previous state is not
            // returned.
            res = AdjustTokenPrivileges(htok, false, ref tkp, 0, IntPtr.Zero, IntPtr.Zero);
            res = ExitWindowsEx(value, 0);
        }
    }
}
