/*
 * Runs a social network login in the external GeckoTools program and talks to it through two files
 * in its folder: the login URI is written to Input.txt before the start, and Navigated.txt is
 * polled every 500 ms for the page the browser reached. Each poll first asks the photo source
 * whether access was denied, then tries to log in. Success moves to the next view, while denial or
 * the program exiting goes back. The Loaded handler changes disc lock and window topmost state,
 * and the Unloaded handler restores both and deletes the exchange files.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Threading;
using ValnoRa.Base.IO;
using ValnoRa.DiLand.OrderCreation.Navigation.PhotoSources;
using ValnoRa.DiLand.WindowsApp;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps
{
    internal class SocialNetworkGeckoWebBrowserLoginViewStep : OrderViewStep
    {
        /// <summary>
        /// Both file handles are created on load and reused on unload to delete the exchange files.
        /// </summary>
        private FileInfoEx inputFile;
        private FileInfoEx navigatedFile;
        private DispatcherTimer timer;
        /// <summary>
        /// Holds the main window's Topmost value from before the external browser started, so it
        /// can be restored on unload.
        /// </summary>
        private bool topMost;

        public SocialNetworkGeckoWebBrowserLoginViewStep()
        {
            DisplayHeaderBar = false;
            DisplayButtonBar = false;
        }

        protected override FrameworkElement GetOrderContent()
        {
            // An empty element serves only as a hook for the Loaded and Unloaded events that drive
            // the login.
            var result = new FrameworkElement();
            result.Loaded += WhenLoaded;
            result.Unloaded += WhenUnloaded;
            return result;
        }

        private void WhenLoaded(object sender, RoutedEventArgs e)
        {
            var state = ViewNavigator.ViewState;

            DiLandApp.Core.DiscUnlock();
            topMost = Application.Current.MainWindow.Topmost;

            var workingDirectory = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Tools", "ValnoRa.Base.GeckoTools");
            var executablePath = Path.Combine(workingDirectory, "ValnoRa.Base.GeckoTools.exe");
            inputFile = new FileInfoEx(Path.Combine(workingDirectory, "Input.txt"));
            navigatedFile = new FileInfoEx(Path.Combine(workingDirectory, "Navigated.txt"));

            // Any Navigated.txt left from an earlier run is removed first, so the timer cannot act
            // on an old result.
            navigatedFile.SafeDelete();

            var loadUri = ViewNavigator.ViewState.SocialNetworkLoginUri.ToString();
            
            File.WriteAllText(inputFile.FullName, loadUri);

            DiLandApp.Core.DeleteGeckoFxFolder();
            var process = System.Diagnostics.Process.Start(executablePath);

            // The main window stops being topmost so the external browser window can appear above
            // it.
            Application.Current.MainWindow.Topmost = false;

            timer = new DispatcherTimer
            {
                Interval = TimeSpan.FromMilliseconds(500)
            };
            timer.Tick += (timerSender, timerEventArgs) =>
            {
                if (navigatedFile.Exists)
                {
                    // A file that is still locked is skipped and retried on the next tick.
                    if (navigatedFile.IsLocked)
                    {
                        return;
                    }

                    var navigatedUri = File.ReadAllText(navigatedFile.FullName);

                    // An about:blank navigation is ignored, so polling continues until a real page
                    // is reached.
                    if (!navigatedUri.ToString().Contains("about:blank"))
                    {
                        var photoSource = (SocialNetworkPhotoSource)ViewNavigator.ViewState.PhotoSource;
                        // The result URI is stored in the state before IsAccessDenied and Login,
                        // because both receive the state.
                        state.SocialNetworkLoginResultUri = new Uri(navigatedUri);

                        var accessDenied = false;

                        try
                        {
                            accessDenied = photoSource.IsAccessDenied(state);
                        }
                        catch (Exception ex)
                        {
                            Logger.Error(ex);
                            // An exception counts as not denied, so the flow goes on to try the
                            // login.
                            accessDenied = false;
                        }

                        if (accessDenied)
                                {
                                    timer.Stop();
                                    // The external browser is killed before navigating back.
                                    process.Kill();
                                    ViewNavigator.ActivatePreviousView();
                                    return;
                                }

                        var logged = false;

                        try
                        {
                            logged = photoSource.Login(state);
                        }
                        catch (Exception ex)
                        {
                            Logger.Error(ex);
                            // A failed login leaves the timer running. Navigated.txt is not
                            // deleted, so the same URI is checked again on the next tick.
                            logged = false;
                        }

                        if (logged)
                        {
                            timer.Stop();
                            process.Kill();
                            ViewNavigator.ActivateNextView();
                            return;
                        }
                    }
                }

                // If the browser was closed without a successful login, the step returns to the
                // previous view.
                if (process.HasExited)
                {
                    timer.Stop();
                    ViewNavigator.ActivatePreviousView();
                }
            };
            timer.Start();
        }

        private void WhenUnloaded(object sender, RoutedEventArgs e)
        {
            timer.Stop();

            DiLandApp.Core.DeleteGeckoFxFolder();
            inputFile.SafeDelete();
            navigatedFile.SafeDelete();

            // The saved Topmost value is restored and the disc is locked again, which pairs with
            // DiscUnlock on load.
            Application.Current.MainWindow.Topmost = topMost;
            DiLandApp.Core.DiscLock();
        }
    }
}
