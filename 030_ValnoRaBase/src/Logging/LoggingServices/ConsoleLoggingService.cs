/*
 * Sends log messages through the HTML bridge to the JavaScript console of the page hosting a
 * Silverlight application. The service hands out a ConsoleLogger whose LogInternal queues the work
 * on the deployment dispatcher. On that thread the page is checked for console.log, a global sllog
 * wrapper is defined once, and the timestamped message is passed to it. Every failure along the
 * way is caught and dropped, so logging never raises an error to its caller.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Browser;
using System.Windows.Threading;

namespace ValnoRa.Base.Logging.LoggingServices
{
    public class ConsoleLoggingService : ILoggingService
    {
        #region ILoggingService Members

        /// <summary>
        /// The name is ignored and a new logger is created on each call; the loggers hold no state.
        /// </summary>
        public Logger GetLogger(string name)
        {
            return new ConsoleLogger();
        }

        #endregion
    }

    class ConsoleLogger : Logger
    {
        protected override void LogInternal(string message, bool isError)
        {
            // Any exception is swallowed here so a failing log call cannot disturb the calling
            // code.
            try
            {
                if (Debugger.IsAttached)
                {
                    Debugger.IsLogging();
                }

                LogToBrowserConsole(message, isError);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Returns at once. The message is written later on the dispatcher's thread, so it can
        /// appear after the calling code has moved on.
        /// </summary>
        private void LogToBrowserConsole(string message, bool isError)
        {
            Deployment.Current.Dispatcher.BeginInvoke(() =>
                                                          {
                                                              try
                                                              {
                                                                  // HtmlPage.IsEnabled is false when the HTML bridge
                                                                  // is unavailable, and then nothing is logged.
                                                                  if (HtmlPage.IsEnabled)
                                                                  {
                                                                      var window = HtmlPage.Window;

                                                                      if (window != null)
                                                                      {
                                                                          // Logging continues only if the page defines both
                                                                          // console and console.log.
                                                                          var exists = (bool)window.Eval("typeof(console) != 'undefined' && typeof(console.log) != 'undefined'");

                                                                          if (exists)
                                                                          {
                                                                              // This flag is true when sllog has not been defined
                                                                              // yet, so the definition below runs once per page.
                                                                              var containsSLLog = (bool) window.Eval("typeof(sllog) == 'undefined'");
                                                                              // add console.log app so we can log stuff via it
                                                                              if (containsSLLog)
                                                                              {
                                                                                  const string code = "function sllog(msg) { console.log(msg); }";

                                                                                  // Where window.execScript exists it runs the code in
                                                                                  // global scope. Otherwise eval.call(null, ...) is an
                                                                                  // indirect eval, which also runs globally, so sllog
                                                                                  // becomes a window function either way. The
                                                                                  // single-quoted wrapper works because the function
                                                                                  // source contains no single quotes.
                                                                                  var evalCode = string.Format("if(window.execScript) {{ window.execScript('{0}'); }} else {{ eval.call(null, '{0}'); }}", code);

                                                                                  window.Eval(evalCode);
                                                                              }

                                                                              // The timestamp applies the "u" sortable pattern to
                                                                              // local time.
                                                                              var output = string.Format("[{0}] {1}", DateTime.Now.ToString("u"), message);

                                                                              // we need to dispatch this otherwise our function won't be able to access HTML DOM
                                                                              // this is caused by the fact that normally HTML can only be accessed from the GUI
                                                                              // thread but as we are just using it as our JS function it doesn't matter
                                                                              // this also doesn't slow us down as most of the calls to logging are made from GUI thread anyway
                                                                              var logger = window.Eval("sllog") as ScriptObject;

                                                                              if (logger != null)
                                                                              {
                                                                                  Dispatcher dispatcher = Deployment.Current.Dispatcher;

                                                                                  // If this code runs on the dispatcher's thread the
                                                                                  // function is called directly; otherwise the call is
                                                                                  // queued onto that thread.
                                                                                  if (dispatcher.CheckAccess())
                                                                                  {
                                                                                      logger.InvokeSelf(output);
                                                                                  }
                                                                                  else
                                                                                  {
                                                                                      dispatcher.BeginInvoke(() => logger.InvokeSelf(output));
                                                                                  }
                                                                              }
                                                                          }
                                                                      }
                                                                  }
                                                              }
                                                              catch (Exception)
                                                              {
                                                              }
                                                          });
        }
    }
}
