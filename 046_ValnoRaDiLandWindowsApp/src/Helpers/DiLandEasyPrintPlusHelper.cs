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
