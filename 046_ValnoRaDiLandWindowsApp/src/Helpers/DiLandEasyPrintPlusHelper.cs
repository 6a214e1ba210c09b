using System;
using System.IO;

namespace ValnoRa.DiLand.WindowsApp.Helpers
{
    /// <summary>
    /// EasyPrintPlus, the separate print program installed beside the kiosk: a command is handed
    /// over as the single line of Data\Command.txt in its installation directory, when installed.
    /// </summary>
    public static class DiLandEasyPrintPlusHelper
    {
        /// <summary>
        /// True while EasyPrintPlus has the screen: files received then go to its own folders.
        /// </summary>
        public static bool Activated { get; set; }

        public static string GetInstallationDirectory()
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86), "EasyPrintPlus");
        }

        /// <summary>
        /// Whether EasyPrintPlus is installed (its installation directory exists).
        /// </summary>
        public static bool IsInstalled()
        {
            return Directory.Exists(GetInstallationDirectory());
        }

        /// <summary>
        /// Whether the EasyPrintPlus program (a process of that name) is running.
        /// </summary>
        public static bool IsRunning()
        {
            return System.Diagnostics.Process.GetProcessesByName("EasyPrintPlus").Length > 0;
        }

        /// <summary>
        /// The status EasyPrintPlus writes as the single line of Data\Status.txt (DONE once it has
        /// taken the jobs), or null while there is none.
        /// </summary>
        public static string ReadStatus()
        {
            var file = Path.Combine(GetInstallationDirectory(), "Data", "Status.txt");
            return File.Exists(file) ? File.ReadAllText(file).Trim() : null;
        }

        public static void SendCommand(string command, string parameters = null)
        {
            var dataDirectory = Path.Combine(GetInstallationDirectory(), "Data");
            if (Directory.Exists(dataDirectory))
            {
                File.WriteAllText(Path.Combine(dataDirectory, "Command.txt"), string.IsNullOrEmpty(parameters) ? command : command + " " + parameters);
            }
        }
    }
}
