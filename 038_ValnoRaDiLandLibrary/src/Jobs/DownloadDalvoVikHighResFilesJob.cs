/*
 * Gathers, for every product that has the DalvoVik workflow, the high-resolution graphic pages,
 * their masks and the flexy-theme backgrounds. Each is paired with a relative query URL and a
 * local path under HRFiles, and only the paths that do not yet exist are downloaded. OnExecute
 * builds the whole list inside one XPO session, removes duplicate pairs, then walks it, asking the
 * service for the base download URL only when it meets the first missing file. Each download goes
 * through the instance DownloadFile, which writes into a temporary file and moves it into place,
 * and then through the static DownloadFile, which streams the response in 4 KB chunks and reports
 * progress.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DevExpress.Data.Filtering;
using DevExpress.Xpo;
using ValnoRa.Base.IO;
using ValnoRa.Base.Jobs;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.DiLand.WebReferences;
using System.Net;
using ValnoRa.Base.Utils;
using Rebex.Net;
using ValnoRa.Base;

namespace ValnoRa.DiLand.Library.Jobs
{
    /// <summary>
    /// Collects the high-resolution graphic pages, masks and backgrounds of every product's Lanrenex
    /// Life workflow and downloads the ones not already on disk.
    /// </summary>
    public class DownloadDalvoVikHighResFilesJob : Job
    {
        public DownloadDalvoVikHighResFilesJob()
        {
        }



        public override bool CancellationSupported
        {
            get { return true; }
        }

        public override bool ProgressSupported
        {
            get { return true; }
        }

        /// <summary>
        /// Streams url into a scratch file from a TemporaryContext and copies it to outputFile only
        /// after the whole body has been read, so an interrupted transfer never writes outputFile.
        /// </summary>
        public static void DownloadFile(string url, string outputFile, Action<long, long, int> onProgress)
        {
            using (var context = new TemporaryContext())
            {
                var temporaryFileInfo = context.GetFile();

                // Creates the parent folder of outputFile when it is missing, since the final copy
                // needs it.
                var directory = Path.GetDirectoryName(outputFile);
                if (!Directory.Exists(directory))
                {
                    Directory.CreateDirectory(directory);
                }

                using (var client = new System.Net.WebClient())
                {

                    using (var stream = client.OpenRead(url))
                    {
                        using (var fs = System.IO.File.Create(temporaryFileInfo.FullName))
                        {
                            byte[] buff = new byte[4096];
                            var read = 0;

                            long totalRead = 0;
                            // A missing Content-Length header yields null, which Convert.ToInt64
                            // turns into 0; progress then stays at 0 for the whole transfer.
                            var max = Convert.ToInt64(client.ResponseHeaders["Content-Length"]);

                            while ((read = stream.Read(buff, 0, buff.Length)) > 0)
                            {
                                totalRead += read;
                                fs.Write(buff, 0, read);

                                // Percent of bytes read so far: 2048 read of 8192 gives
                                // 2048*100/8192 = 25. The multiplication is done in long, so large
                                // files do not overflow it.
                                var progress = max > 0 ? Convert.ToInt32((totalRead * 100) / max) : 0;
                                onProgress(totalRead, max, progress);
                            }
                        }
                    }
                }

                temporaryFileInfo.CopyThroughtTo(outputFile);
            }
        }

        protected override bool CanAbort()
        {
            return true;
        }

        protected override void OnExecute()
        {
            if (!NetUtils.CheckForInternetConnection())
            {
                throw new ApplicationException("Connessione a Internet non presente!");
            }

            var proxy = ProxyManager.GetProxies().DiLifeService;

            // Each entry pairs a relative query string with the absolute local path the file is
            // saved to.
            var toDownload = new List<Tuple<string, string>>();

            var dalvoVik = Domain.DiLandRepository.Current.DalvoVik;

            // Backgrounds are collected here and turned into download entries after the session
            // loop.
            var bgs = new List<LanrenexFlexyBackground>();

            var hrDirectory = Domain.DiLandRepository.Current.DalvoVikDirectory.GetChildDirectory("HRFiles");
            var bgsHrDirectory = hrDirectory.GetChildDirectory("Backgrounds");

            using (var session = new Session())
            {
                foreach (var product in new XPCollection<Domain.Product>(session))
                {
                    var workflow = product.GetDalvoVikWorkflow();

                    if (workflow != null)
                    {
                        var flexyThemes = workflow.GetFlexyThemes();

                        foreach (var theme in flexyThemes)
                        {
                            bgs.AddRange(theme.Backgrounds);
                            // Backgrounds come both from each theme and from each of its graphics,
                            // so the same background can be added many times; the duplicates
                            // collapse later.
                            bgs.AddRange(theme.Graphics.SelectMany(x => x.Backgrounds));
                        }

                        var themes = workflow.GetThemes();

                        foreach (var theme in themes)
                        {
                            foreach (var graphicWithMask in theme.Graphics)
                            {
                                // All pages and masks of a graphic share one folder named after
                                // its GraphicID.
                                var dir = hrDirectory.GetChildDirectory(graphicWithMask.GraphicID.ToString());

                                // Pages are numbered from 1 in the order of Pages. Page 2 of
                                // graphic 15 becomes "?type=Graphic&ID=15&page=2", saved as
                                // Page2.jpg, and its mask becomes
                                // "?type=GraphicMask&ID=15&page=2", saved as Page2_m1.jpg.
                                int page = 1;

                                foreach (var graphicPage in graphicWithMask.Pages)
                                {
                                    var relativeUrlGraphic = "?type=Graphic&ID=" + graphicWithMask.GraphicID + "&page=" + page;
                                    var outputFileGraphic = dir.GetChildFile("Page" + page + ".jpg").FullName;
                                    toDownload.Add(new Tuple<string, string>(relativeUrlGraphic, outputFileGraphic));

                                    var relativeUrlMask = "?type=GraphicMask&ID=" + graphicWithMask.GraphicID + "&page=" + page;
                                    var outputFileMask = dir.GetChildFile("Page" + page + "_m1.jpg").FullName;
                                    toDownload.Add(new Tuple<string, string>(relativeUrlMask, outputFileMask));

                                    page++;
                                }
                            }
                        }
                    }
                }
            }

            foreach (var item in bgs)
            {
                var relativeUrl = "?type=Background&ID=" + item.BackgroundID;
                // All backgrounds share one Backgrounds folder, keyed only by BackgroundID.
                var fileInfo = bgsHrDirectory.GetChildFile(item.BackgroundID + ".jpg");
                toDownload.Add(new Tuple<string, string>(relativeUrl, fileInfo.FullName));
            }

            // Tuple compares by value, so a graphic or background reached through several products
            // or themes is downloaded once and counted once in progress.
            var correctToDownload = toDownload.Distinct().ToList();

            //Download
            string baseUri = null;

            int completed = 0;

            foreach (var item in correctToDownload)
            {
                // Runs before each entry, so the status check happens between files as well as
                // inside each download.
                CheckStatus(true);

                var destinationFile = new FileInfoEx(item.Item2);

                if (!destinationFile.Exists)
                {
                    // The base URL is fetched at most once, and only when something has to be
                    // downloaded, so a run where every file already exists makes no call for it.
                    if (ValnoRa.Base.StringUtils.IsNullOrEmpty(baseUri))
                    {
                        baseUri = proxy.GetHRDownloadUrl();
                    }

                    var absoluteUrl = baseUri + item.Item1;

                    this.DownloadFile(absoluteUrl, destinationFile);
                }

                // Files already present count as completed too, so progress reaches the list
                // length whether or not anything was downloaded.
                completed += 1;
                ReportProgress(completed, correctToDownload.Count);
            }
        }

        /// <summary>
        /// Downloads into the temporary file that destinationFile.GetTemporary returns and then
        /// moves it over the final name with overwrite. destinationFile therefore only exists once
        /// a download has finished, and a later run retries anything left unfinished.
        /// </summary>
        void DownloadFile(string url, FileInfoEx destinationFile)
        {
            var tmpDestinationFile = destinationFile.GetTemporary();

            // The progress callback ignores the byte counts and only runs the status check, so a
            // long transfer can be interrupted at every 4 KB chunk.
            DownloadFile(url, tmpDestinationFile.FullName, (a, b, c) => { CheckStatus(true); });

            tmpDestinationFile.MoveTo(destinationFile.FullName, overwrite: true);
        }
    }
}
