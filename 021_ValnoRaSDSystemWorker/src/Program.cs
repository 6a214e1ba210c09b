/*
 * Entry point that builds a job chosen by the Action argument and runs it inside a JobForm message
 * loop until that form closes. Only the install job hides the Cancel button. An empty or
 * unrecognized Action matches no case, so Main returns without showing any window.
 */
using System;
using System.Windows.Forms;

using ValnoRa.SDSystem.Library;

namespace ValnoRa.SDSystem.Worker
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            var cmdArgs = new AppCommandLineArgs(args);

            // Matching is exact and case-sensitive; "Download" would fall through every case.
            switch (cmdArgs.Action)
            {
                case "testdownload":
                    var cmdDownloadJob =
                        new DownloadUpdateJob(cmdArgs.SpecificConfiguration);
                    Application.Run(new JobForm(cmdDownloadJob, true));
                    break;

                case "manualcheckforupdates":
                    // Requests all update types for Program, writing to Destination, with the
                    // other parameters left null.
                    var cmdDownloadJob2 =
                        new DownloadUpdateJob(cmdArgs.Program, null, DownloadUpdateType.All, null, cmdArgs.Destination);
                    Application.Run(new JobForm(cmdDownloadJob2, true));
                    break;

                case "download":
                    var downloadJob = new DownloadUpdateJob(cmdArgs.Program, cmdArgs.Destination);
                    Application.Run(new JobForm(downloadJob, true));
                    break;

                case "update":
                    var installJob = new InstallUpdateJob(cmdArgs.Program, cmdArgs.Destination);
                    // Passing false hides Cancel, so an install cannot be interrupted from the
                    // dialog.
                    Application.Run(new JobForm(installJob, false));
                    break;
            }
        }
    }
}
