using System;
using System.Collections.Generic;
using System.Linq;
using ValnoRa.Base.Workers;
using ValnoRa.DiLand.SL.SilverlightApp.Domain;
using ValnoRa.DiLand.SL.ServerInterface;
using ValnoRa.Base;
using ValnoRa.Base.IO;
#if SILVERLIGHT
using ValnoRa.Base.SL.Extentions;
#endif

namespace ValnoRa.DiLand.SL.SilverlightApp
{
    public class OrderPrinter : IntervalWorker
    {
        private const string PrinterId_RX1 = "DSRX1";
        private const string PrinterId_DS40 = "DS40";
        private const string PrinterId_DS620 = "DS620";
        private const string PrinterId_DS80 = "DS80";
        private const string PrinterId_DS80D = "DS80D";

        public OrderPrinter()
            : base(TimeSpan.FromSeconds(1))
        {
        }

        protected override void OnInvoke()
        {
            var core = DiLandApp.Core;
            var jobs = core.JobsManager.GetJobs();
            if (jobs.Count == 0)
            {
                return;
            }
            var printers = core.GetCachedPrinters();
            lock (core.PrintSyncObject)
            {
                var jobsToPrint = new List<ServerInterface.Job>();
                foreach (var job in jobs)
                {

                    var mediaSize = job.MediaSize.Replace("D", string.Empty);
                    var printer = this.SelectPrinterByPriority(printers.Where(x => x.SupportsMediaSize(mediaSize)));
                    if (printer != null)
                    {
                        if (printer.Model == PrinterId_DS80 || printer.Model == PrinterId_DS80D)
                        {
                            if (mediaSize == "6x8")
                            {
                                mediaSize = "8x6";
                            }
                        }
                        var colorProfilePath = string.Empty;
                        var colorProfileName = GetIccByPrinter(printer.Model);
                        if (!string.IsNullOrEmpty(colorProfileName))
                        {
                            colorProfilePath = DiLandRepository.Current.ResourcesDirectory.GetChildFile(colorProfileName).FullName;
                        }
                        var jobToPrint = new ServerInterface.Job
                        {
                            Id = job.Id,
                            Duplex = job.IsDuplex,
                            ImagePath = job.FileName,
                            IccPath = colorProfilePath,
                            Media = new PrinterMedia { Id = mediaSize, Name = mediaSize },
                            Paper = (job.Glossy) ? PaperType.Glossy : PaperType.Matte,
                            Printer = printer,
                            IsFront = job.IsFront,
                            IsDemo = job.IsDemo,
                            HighRes = core.Settings.IxvonoResolution == IxvonoResolution.Resolution300x600,
                            CropImage = job.ApplyCrop,
                            ProductId = job.ProductId,
                            Qty = 1
                        };
                        jobsToPrint.Add(jobToPrint);
                    }
                }
                var printedJobIds = core.Server.StartPrint(jobsToPrint);
                core.JobsManager.RegisterPrintedJobs(printedJobIds.ToList());
            }
        }

        private Printer SelectPrinterByPriority(IEnumerable<Printer> printers)
        {
            var priority = new[] { PrinterId_RX1, PrinterId_DS40, PrinterId_DS620, PrinterId_DS80, PrinterId_DS80D };
            foreach (var priorityModel in priority)
            {
                var printer = printers.FirstOrDefault(x => x.Model == priorityModel);
                if (printer != null)
                {
                    return printer;
                }
            }
            //in case the list contains printer model not listed in printersPriority list
            return printers.FirstOrDefault();
        }

        private string GetIccByPrinter(string model)
        {
            var settings = DiLandApp.Core.Settings;
            switch (model)
            {
                case PrinterId_DS40:
                    return settings.DS40ColorProfile;
                case PrinterId_DS80:
                    return settings.DS80ColorProfile;
                case PrinterId_DS80D:
                    return settings.DS80DUPColorProfile;
                case PrinterId_RX1:
                    return settings.RX1ColorProfile;
                case PrinterId_DS620:
                    return settings.DS620ColorProfile;
                default:
                    return string.Empty;
            }
        }
    }
}
