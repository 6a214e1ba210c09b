/*
 * Hosts a WebView2 browser that opens a given start page and, after each completed navigation,
 * puts a passport photo file into the page's photo upload field. The constructor stores the start
 * page and photo path, then starts asynchronous set-up, which wipes the browser profile folder,
 * creates the environment and attaches event handlers before the first navigation. Browsing data
 * is cleared when the control unloads or the exit button is used. Errors are written to a log file
 * rather than raised.
 */
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.Wpf;
using Newtonsoft.Json.Linq;
using System;
using System.Globalization;
using System.IO;
using System.Linq;

using System.Windows;
using System.Windows.Controls;

using System.Reflection;
using System.Threading;

namespace ValnoRa.Base.GeckoTools.UserControls
{
    public partial class UKePassportCheckControl : UserControl
    {
        private readonly string initialUrl;
        /// <summary>
        /// Backslashes are turned into forward slashes before the path is passed to the page's file
        /// input.
        /// </summary>
        private readonly string passportPhotoFile;
        /// <summary>
        /// Each entry is a URL prefix, and a navigation that starts with any of them sends the
        /// browser back to the start page. While this is null, nothing is redirected.
        /// </summary>
        private string[] urlsToBlock = null;

        public UKePassportCheckControl(string initialUrl, string passportPhotoFile)
        {
            InitializeComponent();

            this.initialUrl = initialUrl;
            this.passportPhotoFile = passportPhotoFile;

            // InitializeAsync is async void, so the constructor returns before the browser is
            // ready.
            InitializeAsync();

            this.Unloaded += WhenUnloaded;
        }

        /// <summary>
        /// Deletes the folder and everything in it. Any failure is logged so that start-up still
        /// goes on.
        /// </summary>
        private void DeleteGeckoFxFolder(string path)
        {
            try
            {
                string userdatafolder = path;
                if (Directory.Exists(userdatafolder))
                {
                    Directory.Delete(userdatafolder, true);
                }
            }
            catch (Exception ex)
            {
                Log(ex.ToString());
            }
        }

        /// <summary>
        /// Does nothing before the browser core exists. Cookies are deleted at once, while clearing
        /// the profile is awaited and any failure is logged. Callers get control back at that first
        /// await.
        /// </summary>
        private async void DeletePrivateData()
        {
            if (webBrowser.CoreWebView2 != null)
            {
                webBrowser.CoreWebView2.CookieManager.DeleteAllCookies();
                try
                {
                    await webBrowser.CoreWebView2.Profile.ClearBrowsingDataAsync();
                }
                catch (Exception ex)
                {
                    Log(ex.ToString());
                }
            }
        }

        private void ExitButton_Click(object sender, RoutedEventArgs e)
        {
            Terminate();
        }

        private async void InitializeAsync()
        {
            CultureInfo culture = Thread.CurrentThread.CurrentUICulture;

            // The browser language follows the UI culture's two-letter code, for example "en" for
            // en-GB.
            CoreWebView2EnvironmentOptions options = new CoreWebView2EnvironmentOptions(null, null, null, false)
            {
                Language = culture.TwoLetterISOLanguageName
            };

            // A browser runtime folder placed one level above the application folder is used as
            // the fixed runtime location.
            var runtime = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "WebView2Runtime");

            string ueserdatafolder = Path.Combine(runtime, "WebView2UserData");
            Directory.CreateDirectory(ueserdatafolder);
            // The folder is created and then removed with its contents, so each session starts
            // without a stored profile.
            DeleteGeckoFxFolder(ueserdatafolder);
            var environment = await CoreWebView2Environment.CreateAsync(runtime, ueserdatafolder, options);

            await webBrowser.EnsureCoreWebView2Async(environment);
            // Clearing runs again here because the earlier helper does nothing until the core
            // exists.
            await webBrowser.CoreWebView2.Profile.ClearBrowsingDataAsync();
            webBrowser.CoreWebView2.CookieManager.DeleteAllCookies();
            webBrowser.CoreWebView2.Settings.AreBrowserAcceleratorKeysEnabled = false;
            webBrowser.CoreWebView2.Settings.AreDefaultContextMenusEnabled = false;
            webBrowser.CoreWebView2.NewWindowRequested += WhenWebBrowserCreateWindow;
            webBrowser.CoreWebView2.NavigationStarting += WhenWebBrowserNavigated;
            webBrowser.CoreWebView2.NavigationCompleted += WhenWebBrowserDocumentCompleted;


            // The handlers are attached first so that this first navigation already goes through
            // them.
            NavigateToInitialUrl();
        }

        /// <summary>
        /// Appends a timestamped line to Log.txt beside the executing assembly. The lock serialises
        /// writes from this instance, and any I/O error is swallowed, so logging never throws.
        /// </summary>
        private void Log(string message)
        {
            try
            {
                lock (this)
                {

                    using (StreamWriter writer = File.AppendText(Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location),"Log.txt")))
                    {
                        writer.WriteLine("{0} {1} {2}", DateTime.Now.ToLongDateString(), DateTime.Now.ToLongTimeString(), message);
                    }
                }
            }
            catch
            {

            }
        }

        private void NavigateToInitialUrl()
        {
            webBrowser.Source = new Uri(initialUrl);
        }

        private void Terminate()
        {
            // Clearing only starts here, so stopping, disposal and closing the main window go
            // ahead without waiting for the profile clearing to finish.
            DeletePrivateData();
            webBrowser.Stop();
            webBrowser.Dispose();
            Application.Current.MainWindow.Close();
        }

        private void WhenUnloaded(object sender, RoutedEventArgs e)
        {
            DeletePrivateData();
        }

        private void WhenWebBrowserCreateWindow(object sender, CoreWebView2NewWindowRequestedEventArgs e)
        {
            // No new window is supplied, so pop-ups and new-window links do not open.
            e.Handled = true;
        }

        private async void WhenWebBrowserDocumentCompleted(object sender, Microsoft.Web.WebView2.Core.CoreWebView2NavigationCompletedEventArgs e)
        {
            try
            {
                // DevTools DOM.getDocument returns the root node id, and #photo is looked up
                // beneath it.
                JObject rootObject = JObject.Parse(await webBrowser.CoreWebView2.CallDevToolsProtocolMethodAsync("DOM.getDocument", "{}"));
                if (rootObject.ContainsKey("root"))
                {
                    JObject querySelectorMessage = JObject.FromObject(new
                    {
                        nodeId = rootObject["root"].Value<int>("nodeId"),
                        selector = "#photo"
                    });

                    JObject querySelectorResult = JObject.Parse(await webBrowser.CoreWebView2.CallDevToolsProtocolMethodAsync("DOM.querySelector", querySelectorMessage.ToString()));

                    // A nodeId of 0 means no match. A match gets the photo path as its file list,
                    // so C:\p\a.jpg becomes C:/p/a.jpg. Otherwise the first cookie-banner reject
                    // button is clicked.
                    if (querySelectorResult.ContainsKey("nodeId") && querySelectorResult.Value<int>("nodeId") != 0)
                    {
                        JObject setInputFilesMessage = JObject.FromObject(new
                        {
                            nodeId = querySelectorResult.Value<int>("nodeId"),
                            files = JArray.FromObject(new string[] { passportPhotoFile.Replace('\\', '/') })
                        });

                        await webBrowser.CoreWebView2.CallDevToolsProtocolMethodAsync("DOM.setFileInputFiles", setInputFilesMessage.ToString());
                    }
                    else
                    {
                        var script = @"
document.querySelectorAll('.cookie-banner-reject')[0].click();
";
                        await webBrowser.CoreWebView2.ExecuteScriptAsync(script);
                    }
                }
            }
            catch (Exception ex)
            {

                // Parse or protocol failures are only logged, so this handler never throws.
                Log(ex.ToString());
            }
        }

        private void WhenWebBrowserNavigated(object sender, Microsoft.Web.WebView2.Core.CoreWebView2NavigationStartingEventArgs e)
        {
            // Matching is by prefix and ignores case.
            if (urlsToBlock != null && urlsToBlock.Any(x => e.Uri.ToString().StartsWith(x, StringComparison.OrdinalIgnoreCase)))
            {
                NavigateToInitialUrl();
            }
        }
    }
}
