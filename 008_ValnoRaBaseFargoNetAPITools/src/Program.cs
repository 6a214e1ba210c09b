/*
 * Runs one printer command per process: it reads a single line of XML from standard input, copies
 * its attributes into a string dictionary, and dispatches on the Command attribute to WakeUp,
 * GetData or Print. Each handler reads PrinterName and other inputs from that dictionary and
 * writes its results into a second dictionary. Main then writes those results back as attributes
 * of a Data element on standard output. Handler calls are serialized across processes by a named
 * system mutex, and any handler exception is returned as text in an Exception attribute.
 */
using System;
using System.Collections.Generic;
using Fargo.PrinterSDK;
using System.Threading;
using System.Xml.Linq;

namespace ValnoRa.Base.FargoNetAPITools
{
    static public class Program
    {
        [STAThread]
        public static void Main(string[] args)
        {
            // The mutex is named, so separate processes running this tool share it and only one
            // talks to a printer at a time.
            Mutex mutex = new Mutex(false, "FargoNetAPITools");

            string inputStr = Console.ReadLine();
            // A parse failure here happens before the try block, so it produces no XML reply.
            XElement ppInXML = XElement.Parse(inputStr);
            Dictionary<string, object> ppIn = new Dictionary<string, object>();
            foreach (XAttribute attr in ppInXML.Attributes())
            {
                ppIn[attr.Name.ToString()] = attr.Value;
            }

            {
                Dictionary<string, object> ppOut = new Dictionary<string, object>();
                // SetAttributeValue removes an attribute when given null, so a successful call
                // emits no Exception attribute.
                ppOut["Exception"] = null;

                mutex.WaitOne();
                try
                {
                    // A missing Command attribute throws here and is reported; an unrecognized
                    // command matches no case and returns an empty Data element.
                    switch (ppInXML.Attribute("Command").Value)
                    {
                        case "WakeUp":
                            WakeUp(ppIn, ppOut);
                            break;
                        case "GetData":
                            GetData(ppIn, ppOut);
                            break;
                        case "Print":
                            Print(ppIn, ppOut);
                            break;
                    }
                }
                catch (Exception ex)
                {
                    ppOut["Exception"] = ex.ToString();
                }
                finally
                {
                    // Released in finally so a failing handler cannot leave other processes
                    // blocked.
                    mutex.ReleaseMutex();
                }

                XElement ppOutXML = new XElement("Data");
                foreach (KeyValuePair<string, object> keyValue in ppOut)
                {
                    ppOutXML.SetAttributeValue(keyValue.Key, keyValue.Value);
                }

                Console.WriteLine(ppOutXML.ToString());
            }


        }

        private static void GetData(Dictionary<string, object> ppIn, Dictionary<string, object> ppOut)
        {
            String mPrinterName = (string)(ppIn["PrinterName"]);

            PrinterInfo mInfo = new PrinterInfo(mPrinterName);
            ppOut["CardCount"] = mInfo.CardCount;
            ppOut["CurrentEEPROMSettings"] = mInfo.CurrentEEPROMSettings;
            ppOut["DefaultEEPROMSettings"] = mInfo.DefaultEEPROMSettings;
            ppOut["FilmOEMPartNumber"] = mInfo.FilmOEMPartNumber;
            ppOut["FilmPartNumber"] = mInfo.FilmPartNumber;
            ppOut["FilmPercentRemaining"] = mInfo.FilmPercentRemaining;
            ppOut["RibbonOEMPartNumber"] = mInfo.RibbonOEMPartNumber;
            ppOut["RibbonPartNumber"] = mInfo.RibbonPartNumber;
            ppOut["RibbonPercentRemaining"] = mInfo.RibbonPercentRemaining;
            ppOut["CurrentActivity"] = mInfo.CurrentActivity().ToString();
            ppOut["SerialNumber"] = mInfo.SerialNumber;
            ppOut["FirmwareVersion"] = mInfo.FirmwareVersion;
            ppOut["PrinterError"] = mInfo.PrinterError();
        }

        private static void Print(Dictionary<string, object> ppIn, Dictionary<string, object> ppOut)
        {
            String mPrinterName = (string)(ppIn["PrinterName"]);
            String mFrontImagePath = (string)ppIn["FrontImagePath"];
            // The rear image is optional; an absent or empty path prints only the front.
            String mRearImagePath = ppIn.ContainsKey("RearImagePath") ? (string)ppIn["RearImagePath"] : null;

            using (PrintJob pj = new PrintJob(mPrinterName))
            {
                try
                {
                    // The final argument is 0 for the front image and 1 for the rear.
                    pj.AddPrintImageElement(mFrontImagePath, 1, 0, 0, 0);
                    if (!string.IsNullOrEmpty(mRearImagePath))
                        pj.AddPrintImageElement(mRearImagePath, 1, 0, 0, 1);

                    pj.DoPrint("Fargo Job");
                    pj.FinishDoc();
                }
                catch (Exception)
                {
                    // The job is cancelled before rethrowing so Main still reports the error.
                    pj.CancelJob();
                    throw;
                }
            }
        }

        /// <summary>
        /// Nothing is written to ppOut, so a successful wake-up replies with an empty Data element.
        /// </summary>
        private static void WakeUp(Dictionary<string, object> ppIn, Dictionary<string, object> ppOut)
        {
            String mPrinterName = (string)(ppIn["PrinterName"]);

            DiagnosticsUtil mDiagUtils = new DiagnosticsUtil(mPrinterName);
            //Принудительное пробуждение принтера(Выводит принтер из Low Power Mode)
            mDiagUtils.WakeUpPrinter();
        }

    }
}
