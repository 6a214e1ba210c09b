/*
 * Runs the external GeckoTools program in WhatsApp mode and waits for it to exit. The target URL
 * and the output directory are passed as quoted command-line arguments. The directory is emptied
 * before the start, and the step moves forward only if the tool left content in it. Otherwise the
 * step goes back. The main window's Topmost value is changed for the run and restored afterwards.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Windows;
using ValnoRa.Base.IO;
using ValnoRa.DiLand.WindowsApp;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps
{
    internal class WhatsAppViewStep : OrderViewStep
    {
        
        private readonly DirectoryInfoEx directory;
        private string url;

        public WhatsAppViewStep(string url, DirectoryInfoEx directory)
        {
            this.url = url;
            this.directory = directory;
        }

        protected override FrameworkElement GetOrderContent()
        {
            var result = new FrameworkElement();
            result.Loaded += WhenLoaded;
            return result;
        }

        private void WhenLoaded(object sender, RoutedEventArgs e)
        {
            // The directory is cleared first, so the content check after the run sees only files
            // from this session.
            directory.SafeDeleteContent();

            var topMost = Application.Current.MainWindow.Topmost;

            var workingDirectory = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Tools", "ValnoRa.Base.GeckoTools");
            var executablePath = Path.Combine(workingDirectory, "ValnoRa.Base.GeckoTools.exe");

            try
            {
                Application.Current.MainWindow.Topmost = false;

                var arguments = new List<string>();
                arguments.Add("WhatsApp");
                
                // The URL has embedded quotes and trailing backslashes stripped before quoting.
                // The directory path is only wrapped in quotes.
                arguments.Add(QuoteArgument(url));
                arguments.Add("\"" + this.directory.FullName + "\"");

                var si = new ProcessStartInfo(executablePath)
                {
                    Arguments = String.Join(" ", arguments.ToArray()),
                    WorkingDirectory = workingDirectory
                };

                DiLandApp.Core.DeleteGeckoFxFolder();

                var process = System.Diagnostics.Process.Start(si);
                // The Loaded handler waits synchronously until the tool exits, and navigation
                // happens only after that.
                process.WaitForExit();

                DiLandApp.Core.DeleteGeckoFxFolder();

                // Content in the directory counts as success and leads to the next view, while an
                // empty directory leads back.
                if (directory.HasContent())
                {
                    ViewNavigator.ActivateNextView();
                }
                else
                {
                    ViewNavigator.ActivatePreviousView();
                }
            }
            finally
            {
                // The Topmost value is restored in finally, so it returns even if starting the
                // process throws.
                Application.Current.MainWindow.Topmost = topMost;
            }
        }

        private static string QuoteArgument(string value)
        {
            // A backslash before the closing quote would escape it in Windows argument parsing, so
            // trailing backslashes are trimmed. For example, a"b\ becomes "ab", and null becomes
            // "".
            var text = (value ?? string.Empty).Replace("\"", string.Empty).TrimEnd('\\');
            return "\"" + text + "\"";
        }
    }
}
