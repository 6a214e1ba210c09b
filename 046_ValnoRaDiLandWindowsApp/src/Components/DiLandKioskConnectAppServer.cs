/*
 * Runs an HTTP endpoint on a given port that accepts image uploads and announces each saved file
 * through the ImageReceived event. The constructor registers a wildcard prefix and captures a
 * temporary directory. OnStart starts the listener and queues a loop on the thread pool that
 * blocks on GetContext and hands each request to its own pool work item. A POST to /SendPhotos
 * with a non-empty body is written to a new .jpg file, which raises ImageReceived. OnRequestStop
 * stops and closes the listener, after which the loop ends because IsListening is false or
 * GetContext fails and the error is logged.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using ValnoRa.Base.IO;
using ValnoRa.Base.Workers;
using ValnoRa.DiLand.Library.Components;

namespace ValnoRa.DiLand.WindowsApp.Components
{
    public class DiLandKioskConnectAppServer : WorkerBase
    {
        /// <summary>
        /// Backing delegate for ImageReceived. The accessors replace it through
        /// Interlocked.CompareExchange, not a lock, so subscriptions and raises from pool threads
        /// each see a whole delegate.
        /// </summary>
        private EventHandler<ImageReceivedEventArgs> imageReceived;

        #region Constructors

        public DiLandKioskConnectAppServer(int port)
            : base()
        {
            // Initialize the handler
            this.httpServer = new HttpListener();

            // Listen from a port
            string prefix = string.Format("http://{0}:{1}/", "+", port);
            this.httpServer.Prefixes.Add(prefix);

            // Obtained once here and reused for every upload, so all received images land in the
            // same directory for the lifetime of this object.
            tmpDir = temporaryContext.GetDirectory();            
        }

        #endregion

        #region Public properties

        public string TemporaryDirectory { get; set; }

        #endregion

        #region Public events

        public event EventHandler<ImageReceivedEventArgs> ImageReceived
        {
            // Reads the current delegate, combines the new handler into a copy, and swaps it in
            // only if the field still holds what was read. If another thread changed it meanwhile,
            // CompareExchange returns the newer value and the loop retries with it, so no
            // concurrent subscription is lost.
            add
            {
                EventHandler<ImageReceivedEventArgs> handler = imageReceived;

                EventHandler<ImageReceivedEventArgs> newValue;

                do
                {
                    newValue = handler;
                    EventHandler<ImageReceivedEventArgs> handlerToSet = (EventHandler<ImageReceivedEventArgs>)Delegate.Combine(newValue, value);
                    handler = Interlocked.CompareExchange(ref imageReceived, handlerToSet, newValue);
                }
                while (handler != newValue);
            }

            // Same compare-and-retry loop as add, using Delegate.Remove on the value read, so a
            // concurrent add or remove is not overwritten.
            remove
            {
                EventHandler<ImageReceivedEventArgs> handler = imageReceived;

                EventHandler<ImageReceivedEventArgs> newValue;

                do
                {
                    newValue = handler;
                    handler = Interlocked.CompareExchange(ref imageReceived, (EventHandler<ImageReceivedEventArgs>)Delegate.Remove(newValue, value), newValue);
                }
                while (handler != newValue);
            }
        }

        #endregion

        #region Worker base

        protected override void OnRequestStop()
        {
            httpServer.Stop();
            httpServer.Close();
        }

        protected override void OnStart()
        {
            // The listener is started before the loop is queued so that IsListening is already
            // true when the loop first checks it.
            httpServer.Start();

            // Handle requests
            ThreadPool.QueueUserWorkItem(delegate(object o)
            {
                // The per-request handler is created once, on the first pass, and the same
                // delegate is queued for every request.
                WaitCallback rcb = null;

                try
                {
                    while (httpServer.IsListening)
                    {
                        if (rcb == null)
                        {
                            rcb = delegate(object c)
                            {
                                try
                                {
                                    // The context arrives as the work item state passed in the
                                    // QueueUserWorkItem call at the bottom of the loop.
                                    HttpListenerContext ctx = c as HttpListenerContext;

                                    try
                                    {
                                        string restOfResponse;
                                        byte[] buf;

                                        string RawUrl = ctx.Request.RawUrl;
                                        string httpMethod = ctx.Request.HttpMethod;

                                        // The match is exact and case-sensitive, so a query
                                        // string, a trailing slash or a lowercase method falls
                                        // through to the 404 branch.
                                        if (RawUrl == "/SendPhotos" && httpMethod == "POST")
                                        {
                                            Stream stream = ctx.Request.InputStream;
                                            byte[] imageData;

                                            // The whole request body is buffered in memory before
                                            // its length is checked.
                                            using (MemoryStream buffer = new MemoryStream())
                                            {
                                                stream.CopyTo(buffer);
                                                imageData = buffer.ToArray();
                                            }

                                            // An empty body gets 400, and no file is written and
                                            // no event is raised.
                                            if (imageData.Length != 0)
                                            {
                                                WriteToFile(imageData);
                                                restOfResponse = "Ok";
                                                buf = Encoding.Default.GetBytes(restOfResponse);
                                                ctx.Response.StatusCode = (int)HttpStatusCode.OK;
                                            }
                                            else
                                            {
                                                restOfResponse = "Error - No image provided";
                                                buf = Encoding.Default.GetBytes(restOfResponse);
                                                ctx.Response.StatusCode = (int)HttpStatusCode.BadRequest;
                                            }
                                        }
                                        else
                                        {
                                            restOfResponse = "Error - Not found";
                                            buf = Encoding.Default.GetBytes(restOfResponse);
                                            ctx.Response.StatusCode = (int)HttpStatusCode.NotFound;
                                        }

                                        // Write response & headers
                                        ctx.Response.ContentLength64 = buf.Length;
                                        // ContentLength64 is set before the first write, because
                                        // the headers go out with it.
                                        ctx.Response.OutputStream.Write(buf, 0, buf.Length);
                                    }
                                    finally
                                    {
                                        // Close response
                                        ctx.Response.OutputStream.Close();
                                    }
                                }
                                catch (Exception ex)
                                {
                                    Logger.Error(ex);
                                }
                            };
                        }
                        // GetContext blocks until the next request arrives. Because each request
                        // is handled on its own pool item, several uploads can run at once and
                        // ImageReceived can be raised concurrently from different threads.
                        ThreadPool.QueueUserWorkItem(rcb, httpServer.GetContext());
                    }
                }
                catch (Exception ex)
                {
                    // Any failure of the loop itself, including GetContext after the listener is
                    // stopped, ends the accept loop and is only logged.
                    Logger.Error(ex);
                }
            });
        }

        #endregion

        #region Private methods

        /// <summary>
        /// A fresh GUID name keeps concurrent uploads from colliding. The event is raised
        /// synchronously on the request thread after the file is fully written, so the "Ok"
        /// response is only sent once every handler returns.
        /// </summary>
        private void WriteToFile(byte[] imageData)
        {
            string path = tmpDir.GetChildFile(Guid.NewGuid() + ".jpg").FullName;
            File.WriteAllBytes(path, imageData);

            imageReceived(this, new ImageReceivedEventArgs()
            {
                TempPath = path
            });
        }

        #endregion

        #region Private fields

        private readonly HttpListener httpServer;
        private readonly TemporaryContext temporaryContext = new TemporaryContext();
        private DirectoryInfoEx tmpDir;

        #endregion
    }

    #region ImageReceivedEventArgs

    /// <summary>
    /// Carries the full path of the saved .jpg file to ImageReceived subscribers.
    /// </summary>
    public class ImageReceivedEventArgs : EventArgs
    {
        #region Public properties

        public string TempPath { get; set; }

        #endregion
    }

    #endregion
}
