/*
 * Defines three implementations of IServer and the data types they exchange. Server forwards every
 * call to an HTTP service on the loopback address, port 1500, through two blocking helpers, and
 * parses the JSON replies into Printer, Settings and LicensingInfo objects. VirtualServer and
 * VirtualServer2 make no network calls: they copy files and return fixed values, and differ only
 * in base path, selected folder and device id. StartPrint turns each Job into a JSON object inside
 * a top-level "data" array. Printer derives its display colour and text from Status and
 * StatusCode, and the optional DataRecv and DataSent callbacks on Server observe each reply and
 * request.
 */
using ValnoRa.Base.Imaging;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Json;
using System.Linq;
using System.Net;
using System.Windows;
using System.Windows.Media;
using System;
using System.Threading;

namespace ValnoRa.DiLand.SL.ServerInterface
{
    /// <summary>
    /// Implements IServer without any network access: image operations copy the file, and queries
    /// return fixed printers, settings, drive roots and licensing data.
    /// </summary>
    public class VirtualServer2 : ValnoRa.DiLand.SL.ServerInterface.IServer
    {
        //EITHER ApplyImageCommands OR ResizeImage is used
        //EITHER ResizeImage or GetImageSize is used.
        public bool ApplyImageCommands(string cmds, string sourcePath, string destPath)
        {
            // The third argument true overwrites an existing destination. cmds is ignored, so the
            // destination is a plain copy of the source image.
            File.Copy(sourcePath, destPath, true);
            return true;
        }

        public Size GetImageSize(string fullpath)
        {
            // Reads the size from the image file's header through ImageHeader rather than asking a
            // service.
            return ImageHeader.GetDimensions(fullpath);
        }

        public List<Printer> GetPrinters()
        {
            var ps = new List<Printer>();

            // One printer. Its Model "DS80D" makes IsDuplex true and turns on the "D"-suffix match
            // in SupportsMediaSize. Status keeps the enum default Idle (0), so StatusDescription
            // shows the installed media name "8x12".
            ps.Add(new Printer
            {
                Id = "P5",
                Serial = "S5",
                Model = "DS80D",
                RemainingPrints = 100,
                InstalledMedia = new PrinterMedia { Id = "8x12", Name = "8x12" },
                AvailableMedia = new List<string> { "8x4", "8x5", "8x6", "6x8", "8x8", "8x10", "8x12" }.Select(x => new PrinterMedia { Id = x, Name = x }).ToList(),
            }
            );
            return ps;
        }

        public Settings GetSettings()
        {
            // InstalledFonts stays the empty list that the Settings constructor creates.
            return new Settings { AppBasePath = "j:\\SLData2", UniqueMachineId = "AABBCC" };
        }
        public void Quit()
        {
        }

        public bool ResizeImage(int w, int h, string sourcePath, string destPath)
        {
            // w and h are ignored. The destination receives an unscaled copy, overwritten if it
            // already exists.
            File.Copy(sourcePath, destPath, true);
            return true;
        }

        public void BeginFolderSelection(string initialDir)
        {
        }

        public string TryGetSelectedFolder()
        {
            // Returns the same fixed folder every time, whether or not BeginFolderSelection was
            // called.
            return "j:\\SLData2\\_Debug_SelectedFolder";
        }

        public IEnumerable<string> StartPrint(IEnumerable<Job> jobs)
        {
            var ids = new List<string>();

            // An empty sequence returns at once, before any Job property is read.
            if (jobs.Count() == 0)
            {
                return ids;
            }
            var data = new JsonArray();
            foreach (var j in jobs)
            {
                var item = new JsonObject();
                item.Add("id", new JsonPrimitive(j.Id));
                item.Add("printer_model", new JsonPrimitive(j.Printer.Model));
                item.Add("printer_serial_number", new JsonPrimitive(j.Printer.Serial));
                item.Add("media", new JsonPrimitive(j.Media.Id));
                // Booleans are encoded as 1 or 0, matching the payload that Server.StartPrint
                // sends.
                item.Add("duplex", new JsonPrimitive(j.Duplex ? 1 : 0));
                item.Add("demo", new JsonPrimitive(j.IsDemo ? 1 : 0));
                item.Add("front", new JsonPrimitive(j.IsFront ? 1 : 0));
                item.Add("highres", new JsonPrimitive(j.HighRes ? 1 : 0));
                // Overcoat code from GetPaperToServerId: Glossy gives 1, Matte gives 2, Luster
                // gives -1.
                item.Add("overcoat", new JsonPrimitive(GetPaperToServerId(j.Paper)));
                item.Add("path", new JsonPrimitive(j.ImagePath));
                item.Add("icc_path", new JsonPrimitive(j.IccPath));
                // layout is 2 when CropImage is set and 1 otherwise. A new Job defaults CropImage
                // to true, so it yields 2.
                item.Add("layout", new JsonPrimitive(j.CropImage ? 2 : 1));

                data.Add(item);
            }

            var top = new JsonObject { { "data", data } };

            var body = top.ToString();

            var resp = new List<string>();
            return resp;
        }

        public IEnumerable<string> GetUsbRootPaths()
        {
            // Five bare drive roots such as "E:\\", with no folder below them, as the interface
            // describes.
            return new string[] {
                "E:\\", "F:\\", "G:\\", "H:\\", "I:\\"
            };

        }



        public LicensingInfo GetLicensingInfo()
        {
            var info = new LicensingInfo();
            // The same five roots as GetUsbRootPaths.
            info.ConnectedDevicesRootPath.AddRange(new string[] {
                "E:\\", "F:\\", "G:\\", "H:\\", "I:\\"
            });

            var homeId = "200601648213AE3012E6";
            // Exactly one fixed device id is reported.
            info.ConnectedUsbDevicesId.Add(homeId);

            return info;
        }

        public bool CompressFolder(string inputDir, string outDir)
        {
            // Blocks the calling thread for 3000 ms and then reports false, so callers go down
            // their failure path.
            Thread.Sleep(3000);
            return false;
        }

        /// <summary>
        /// Wire codes do not follow the enum values: Matte (0) maps to 2, Glossy (1) maps to 1, and
        /// Luster (2) or any other value maps to -1.
        /// </summary>
        private int GetPaperToServerId(PaperType t)
        {
            if (t == PaperType.Glossy)
            {
                return 1;
            }
            else if (t == PaperType.Matte)
            {
                return 2;
            }
            else
            {
                return -1;
            }

        }
    }
    /// <summary>
    /// Talks to the local HTTP service. Each public method builds a path and an escaped query,
    /// calls RequestGetSync or RequestPostSync, and interprets the reply body. A failed or
    /// timed-out request reaches these methods as an empty string.
    /// </summary>
    public class Server : IServer
    {
        //EITHER ApplyImageCommands OR ResizeImage is used
        //EITHER ResizeImage or GetImageSize is used.

        static readonly string baseEndpoint = "http://127.0.0.1:1500";
        /// <summary>
        /// Optional observer. It receives each reply body, or the exception text when the request
        /// failed, from inside the completion handler.
        /// </summary>
        public Action<string> DataRecv { get; set; }
        /// <summary>
        /// Optional observer. It receives the request URI, and for POST the body as well, after the
        /// wait for the reply has ended.
        /// </summary>
        public Action<string> DataSent { get; set; }

        public bool ApplyImageCommands(string commands, string sourcePath, string destPath)
        {
            // Paths are URL-encoded before they are put into the query.
            var query = string.Format("/applyimagecommands?p1={0}&p2={1}", Uri.EscapeDataString(sourcePath), Uri.EscapeDataString(destPath));
            // The command text travels as the POST body, and both paths travel in the query
            // string.
            var resp = RequestPostSync(query, commands);
            // Succeeds only on the exact, case-sensitive body "ok". An error or timeout yields an
            // empty string and therefore false.
            return resp == "ok";
        }

        public Size GetImageSize(string fullpath)
        {
            var query = string.Format("/getimagesize?path={0}", Uri.EscapeDataString(fullpath));
            var resp = RequestGetSync(query);
            var json = JsonValue.Parse(resp);
            // Expects an object such as {"w":640,"h":480}, which gives Size(640,480). The values
            // must be JSON numbers: a JSON string's ToString keeps its quotes, and int.Parse would
            // throw on it.
            return new Size(int.Parse(json["w"].ToString()), int.Parse(json["h"].ToString()));
        }

        public List<Printer> GetPrinters()
        {
            var printers = new List<Printer>();

            var resp = RequestGetSync("/getprinters");

            // An empty or whitespace reply, which includes a failed request, returns an empty
            // list.
            if (!string.IsNullOrWhiteSpace(resp))
            {
                var rv = JsonValue.Parse(resp);
                // Only a top-level array is read. Any other JSON type gives an empty list, and
                // array items that are not objects are skipped.
                if (rv.JsonType == JsonType.Array)
                {
                    var json = rv as JsonArray;
                    foreach (var p in json)
                    {
                        /*
                        "printers":[
                        {"id":"RX1-1542","model":"RX1HS","remaining_prints":439,"serial_number":"RX1-1542",
                            "state":1,
                            "available_media":["8x5","8x4"],"installed_media":"8x5"}
                         */
                        if (p.JsonType == JsonType.Object)
                        {
                            // The raw state feeds both Status (0 Idle, 1 Printing, anything else
                            // Error) and StatusCode. StatusDescription later maps codes such as
                            // 1000 or 1300 to text.
                            var p_state = int.Parse(p["state"].ToString());
                            var printer = new Printer
                            {
                                Id = (string)p["id"],
                                Model = (string)p["model"],
                                Serial = (string)p["serial_number"],
                                Status = GetPrinterStatusFromServerId(p_state),
                                StatusCode = p_state,
                                RemainingPrints = int.Parse(p["remaining_prints"].ToString())
                            };

                            // Every printer from the service is given Glossy and Matte. Luster is
                            // never added.
                            printer.PaperTypes.Add(PaperType.Glossy);
                            printer.PaperTypes.Add(PaperType.Matte);

                            var installedMedia = p["installed_media"];
                            // The single installed_media string serves as both Id and Name.
                            printer.InstalledMedia = new PrinterMedia { Id = (string)installedMedia, Name = (string)installedMedia };

                            var jsonAvailableMedia = p["available_media"] as JsonArray;

                            // Each entry is cast to JsonPrimitive, and its text is used as both Id
                            // and Name.
                            foreach (JsonPrimitive media in jsonAvailableMedia)
                            {
                                printer.AvailableMedia.Add(new PrinterMedia { Id = (string)media, Name = (string)media });
                            }

                            printers.Add(printer);
                        }
                    }
                }
            }

            return printers;
        }

        public Settings GetSettings()
        {
            var sett = new Settings();

            var resp = RequestGetSync("/getsettings");

            // When the reply is empty, sett is returned. Its paths are null and its font list is
            // empty.
            if (!string.IsNullOrWhiteSpace(resp))
            {
                var rv = JsonValue.Parse(resp);
                if (rv.JsonType == JsonType.Object)
                {
                    var csett = new Settings();
                    // A null basepath or machineid entry falls back to an empty string.
                    csett.AppBasePath = (string)(rv["basepath"] ?? string.Empty);
                    csett.UniqueMachineId = (string)(rv["machineid"] ?? string.Empty);
                

                    var fonts = rv["installedfonts"];
                    // Fonts are read only when installedfonts is an array. Otherwise the list
                    // stays empty.
                    if (fonts.JsonType == JsonType.Array)
                    {
                        foreach (JsonValue f in fonts as JsonArray)
                        {
                            csett.InstalledFonts.Add((string)f);
                        }
                    }

                    // Returns the filled csett, not the default sett created above.
                    return csett;
                }
            }
            return sett;
        }

        public void Quit()
        {
            // The reply body is ignored.
            RequestGetSync("/quit");
        }

        public bool ResizeImage(int w, int h, string sourcePath, string destPath)
        {
            // The integer sizes go into the query as they are. Only the two paths are escaped.
            var query = string.Format("/resizeimage?w={0}&h={1}&p1={2}&p2={3}", w, h, Uri.EscapeDataString(sourcePath), Uri.EscapeDataString(destPath));
            var resp = RequestGetSync(query);
            return resp == "ok";
        }


        public void BeginFolderSelection(string initialDir)
        {
            // A null initialDir is sent as an empty value instead of causing EscapeDataString to
            // fail.
            RequestGetSync(string.Format("/beginfolderselection?initial={0}", Uri.EscapeDataString(initialDir ?? string.Empty)));
        }

        public string TryGetSelectedFolder()
        {
            // Returns the reply body unchanged, or an empty string after an error or timeout.
            // Nothing on this side ties this request to BeginFolderSelection.
            return RequestGetSync(string.Format("/getselectedfolder"));
        }

        public IEnumerable<string> StartPrint(IEnumerable<Job> jobs)
        {
            var resp = new List<string>();

            // An empty sequence returns an empty list without contacting the service.
            if (jobs.Count() == 0)
            {
                return resp;
            }
            var data = new JsonArray();
            foreach (var j in jobs)
            {
                var item = new JsonObject();
                item.Add("id", new JsonPrimitive(j.Id));
                // product_id appears only in this payload, not in the ones the two virtual servers
                // build.
                item.Add("product_id", new JsonPrimitive(j.ProductId));
                item.Add("printer_model", new JsonPrimitive(j.Printer.Model));
                item.Add("printer_serial_number", new JsonPrimitive(j.Printer.Serial));
                item.Add("media", new JsonPrimitive(j.Media.Id));
                item.Add("duplex", new JsonPrimitive(j.Duplex ? 1 : 0));
                item.Add("demo", new JsonPrimitive(j.IsDemo ? 1 : 0));
                item.Add("front", new JsonPrimitive(j.IsFront ? 1 : 0));
                item.Add("highres", new JsonPrimitive(j.HighRes ? 1 : 0));
                item.Add("overcoat", new JsonPrimitive(GetPaperToServerId(j.Paper)));
                item.Add("path", new JsonPrimitive(j.ImagePath));
                item.Add("icc_path", new JsonPrimitive(j.IccPath));
                item.Add("layout", new JsonPrimitive(j.CropImage ? 2 : 1));

                data.Add(item);

            }

            var top = new JsonObject { { "data", data } };


            var body = top.ToString();
            // The JSON text is posted to /print. RequestPostSync appends CRLF and labels the body
            // as form-urlencoded.
            var response = RequestPostSync("/print", top.ToString());
            var rv = JsonValue.Parse(response);
            // A reply array is read as a list of strings, one per element. Any other JSON type
            // gives an empty list.
            if (rv.JsonType == JsonType.Array)
            {
                foreach (JsonValue s in (IEnumerable)rv)
                {
                    resp.Add((string)s);
                }
            }

            return resp;
        }

        public bool CompressFolder(string inputDir, string outDir)
        {
            var resp = RequestGetSync(string.Format("/compressfolder?in={0}&out={1}", Uri.EscapeDataString(inputDir), Uri.EscapeDataString(outDir)));
            // Compares without regard to case, so "True" and "TRUE" both count as success. An
            // empty reply gives false.
            return resp.Equals("true", StringComparison.InvariantCultureIgnoreCase);
        }

        //Result is the path of the usb path i.e. "E:\\". Should never return the NON-USB Flash driver where the File system is located
        //Note that the folder startward are NOT included. i.e. "E:\MyImages" is NOT what this should return.
        public IEnumerable<string> GetUsbRootPaths()
        {
            var resp = new List<string>();
            var response = RequestGetSync("/getusbroots");
            // The reply is expected to be a JSON array of root strings, such as ["E:\\"].
            var rv = JsonValue.Parse(response);
            if (rv.JsonType == JsonType.Array)
            {
                foreach (JsonValue s in (IEnumerable)rv)
                {
                    resp.Add((string)s);
                }
            }
            return resp;
        }



        public LicensingInfo GetLicensingInfo()
        {
            var info = new LicensingInfo();
            var response = RequestGetSync("/getlicensing");
            // An empty reply returns a LicensingInfo with both lists empty.
            if (!string.IsNullOrWhiteSpace(response))
            {
                var rv = JsonValue.Parse(response);
                if (rv.JsonType == JsonType.Object)
                {
                    // ids fill ConnectedUsbDevicesId and roots fill ConnectedDevicesRootPath. Each
                    // is read only when its value is an array.
                    var ids = rv["ids"];
                    if (ids.JsonType == JsonType.Array)
                    {
                        foreach (var id in ids as JsonArray)
                        {
                            info.ConnectedUsbDevicesId.Add((string)id);
                        }
                    }

                    var rts = rv["roots"];
                    if (rts.JsonType == JsonType.Array)
                    {
                        foreach (var rt in rts as JsonArray)
                        {
                            info.ConnectedDevicesRootPath.Add((string)rt);
                        }
                    }
                }
            }
            return info;
        }

        private int GetPaperToServerId(PaperType t)
        {
            // Same paper-to-overcoat mapping as in the virtual servers: Glossy 1, Matte 2,
            // anything else -1.
            if (t == PaperType.Glossy)
            {
                return 1;
            }
            else if (t == PaperType.Matte)
            {
                return 2;
            }
            else
            {
                return -1;
            }

        }

        private PrinterStatus GetPrinterStatusFromServerId(int t)
        {
            // Only 0 and 1 have their own status. Every other code, including detailed error codes
            // such as 1100, becomes Error.
            if (t == 0)
            {
                return PrinterStatus.Idle;
            }
            else if (t == 1)
            {
                return PrinterStatus.Printing;
            }
            else
            {
                return PrinterStatus.Error;
            }

        }

        private string RequestGetSync(string query)
        {
            // The completion handler runs separately from this method. The event lets the method
            // wait until the handler has stored the result.
            ManualResetEvent mre = new ManualResetEvent(false);

            // The query must start with "/" because it is appended directly to the base endpoint.
            var uri = new Uri(baseEndpoint + query);
            WebClient client = new WebClient();
            string result = string.Empty;
            client.DownloadStringCompleted += (ss, e) =>
            {
                if (e.Error == null)
                {
                    // result is written only on success, so an error leaves it as the empty
                    // string.
                    result = e.Result;
                }
                if (DataRecv != null)
                {
                    // On error the observer sees the exception text, while the caller still gets
                    // an empty string.
                    DataRecv(e.Error == null ? result : e.Error.ToString());
                }
                // Set comes after result is assigned, so the waiting thread reads the final value.
                mre.Set();
            };
            client.DownloadStringAsync(uri);
            // Waits at most 10 * 60 * 1000 = 600000 ms, or ten minutes. The return value of
            // WaitOne is ignored, so a timeout returns whatever result holds, normally an empty
            // string.
            mre.WaitOne(10 * 60 * 1000);

            if (DataSent != null)
            {
                // Reported after the reply or the timeout, so DataSent fires after DataRecv for
                // the same request.
                DataSent((string.Format("URI(SYNC)={0}", uri.ToString())));
            }
            return result;
        }

        /// <summary>
        /// Same blocking pattern as RequestGetSync, but it uploads data with POST and shares the
        /// same ten-minute limit and empty-string failure value.
        /// </summary>
        private string RequestPostSync(string query, string data)
        {
            ManualResetEvent mre = new ManualResetEvent(false);

            var uri = new Uri(baseEndpoint + query);
            WebClient client = new WebClient();
            string result = string.Empty;
            client.UploadStringCompleted += (ss, e) =>
            {
                if (e.Error == null)
                {
                    result = e.Result;
                }
                if (DataRecv != null)
                {
                    DataRecv(e.Error == null ? result : e.Error.ToString());
                }
                mre.Set();
            };
            // The body is sent as UTF-8 under a form-urlencoded content type, even though
            // StartPrint passes JSON text.
            client.Headers["Content-Type"] = "application/x-www-form-urlencoded";
            client.Encoding = System.Text.Encoding.UTF8;
            // A CRLF is appended to every POST body.
            client.UploadStringAsync(uri, "POST", data + "\r\n");
            mre.WaitOne(10 * 60 * 1000);

            if (DataSent != null)
            {
                // The observer gets the URI and the body on separate lines.
                DataSent((string.Format("URI(SYNC)={0}{1}POST={2}", uri.ToString(), Environment.NewLine, data)));
            }
            return result;
        }



    }

    /// <summary>
    /// Holds the parameters for one print. Server.StartPrint turns these parameters into the JSON
    /// fields shown beside each property.
    /// </summary>
    public class Job
    {
        public Job()
        {
            // Defaults make a new job cropped (layout 2) and front-side (front 1).
            CropImage = true;
            IsFront = true;
        }
        public bool CropImage { get; set; } //Layout Auto
        public bool Duplex { get; set; } //DUPLEX
        public bool HighRes { get; set; } //HI_RES
        public bool IsDemo { get; set; } //DemoMode
        // ColorProfile - This is the path to the ICC profile.
        public string IccPath { get; set; }
        public string Id { get; set; }
        public string ImagePath { get; set; }
        public bool IsFront { get; set; } //FrontSide
        public PrinterMedia Media { get; set; } //Media
        public PaperType Paper { get; set; } //Overcoat indicator
        public Printer Printer { get; set; } //PrinterModel
        /// <summary>
        /// Qty is not part of any StartPrint payload. Only ToString uses it.
        /// </summary>
        public int Qty { get; set; } //Quantity
        public string ProductId { get; set; } //The Product ID

        public override string ToString()
        {
            var s = Path.GetFileName(ImagePath);
            // Needs Printer to be set. Media prints as its Name, and only the image's file name is
            // shown, for example " ID=7 P=DS80D S5 8x12 Glossy QTY=1 DUPLEX IMG=a.jpg".
            return (" ID=" + Id + " P=" + Printer.Model + " " + Printer.Serial + " " + Media + " " + Paper + " QTY=" + Qty + (Duplex ? " DUPLEX" : "") + " IMG=" + s);
        }
    }

    public class Printer
    {
        public Printer()
        {
            // The lists start empty so that Server.GetPrinters can add to them directly.
            AvailableMedia = new List<PrinterMedia>();
            PaperTypes = new List<PaperType>();
        }
        public List<PrinterMedia> AvailableMedia { get; set; }
        public string Id { get; set; }
        public PrinterMedia InstalledMedia { get; set; }
        public string Model { get; set; }
        public List<PaperType> PaperTypes { get; set; }
        public int RemainingPrints { get; set; }
        public string Serial { get; set; }
        public PrinterStatus Status { get; set; }
        public int StatusCode { get; set; }
        public bool IsDuplex 
        { 
            get
            {
                // An exact, case-sensitive comparison with "DS80D".
                return Model.Equals("DS80D");
            }
        }


        /// <summary>
        /// Each read creates a new brush: orange for Printing, red for Error, and green otherwise
        /// (Idle).
        /// </summary>
        public Brush StatusBackground
        {
            get
            {
                if (Status == PrinterStatus.Printing)
                {
                    return new SolidColorBrush(Colors.Orange);
                }
                else if (Status == PrinterStatus.Error)
                {
                    return new SolidColorBrush(Colors.Red);
                }
                else
                {
                    return new SolidColorBrush(Colors.Green);
                }
            }
        }

        /// <summary>
        /// Idle shows the installed media name. Error translates known StatusCode values, so
        /// StatusCode 1100 gives "Paper End", and unknown codes fall back to "Error". Printing
        /// gives "Printing".
        /// </summary>
        public string StatusDescription
        {
            get
            {
                if (Status == PrinterStatus.Idle)
                {
                    return InstalledMedia.Name;
                }
                else if (Status == PrinterStatus.Error)
                {
                    if (StatusCode == 1000)
                    {
                        return "Cover Open";
                    }
                    else if (StatusCode == 1010)
                    {
                        return "Scrap Box";
                    }
                    else if (StatusCode == 1100)
                    {
                        return "Paper End";
                    }
                    else if (StatusCode == 1200)
                    {
                        return "Ribbon End";
                    }
                    else if (StatusCode == 1300)
                    {
                        return "Paper Jam";
                    }
                    else if (StatusCode == 1400)
                    {
                        return "Ribbon Error";
                    }
                    else if (StatusCode == 1600)
                    {
                        return "Data Error";
                    }
                    else
                    {
                        return Status.ToString();
                    }
                }
                else
                {
                    return Status.ToString();
                }
            }
        }

        /// <summary>
        /// Determines whether the specified printer can print or not
        /// </summary>
        public bool SupportsMediaSize(string id)
        {

            // A printer in Error never supports any size.
            if (Status != PrinterStatus.Error)
            {
                // Matches an available media id without regard to case, so "8X6" matches "8x6".
                if (AvailableMedia.Any(x => x.Id.Equals(id, StringComparison.OrdinalIgnoreCase)))
                {
                    return true;
                }
                if (this.Model.Equals("DS80D"))
                {
                    // On model "DS80D", a requested id equal to an available id plus "D" also
                    // matches. For example, "8x6D" matches the available "8x6".
                    if (AvailableMedia.Any(x => (x.Id+"D").Equals(id, StringComparison.OrdinalIgnoreCase)))
                    {
                        return true;
                    }
                }

            }
            return false;
        }

        public override string ToString()
        {
            // Example output: "ID=P5 DS80D S5 [Idle|8x12|REM=100]". InstalledMedia prints through
            // its Name.
            return string.Format("ID={0} {1} {2} [{3}|{4}|REM={5}]", this.Id, this.Model, this.Serial, this.Status, this.InstalledMedia, RemainingPrints);
        }
    }

    public class PrinterMedia
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public override string ToString()
        {
            // Name is what lists and Job or Printer ToString show.
            return Name;
        }

    }

    public class Settings
    {
        public Settings()
        {
            // The font list starts empty. Server.GetSettings fills it only from an installedfonts
            // array.
            InstalledFonts = new List<string>();
        }
        public string AppBasePath { get; set; }

        public string UniqueMachineId { get; set; }

        public List<string> InstalledFonts { get; set; }
    }

    public class LicensingInfo
    {
        public LicensingInfo()
        {
            // Both lists start empty so callers can add to them, and an empty reply still yields
            // usable lists.
            ConnectedUsbDevicesId = new List<string>();
            ConnectedDevicesRootPath = new List<string>();
        }
        public List<string> ConnectedDevicesRootPath { get; set; }

        public List<string> ConnectedUsbDevicesId { get; set; }
    }

    /// <summary>
    /// These enum values are not the overcoat codes sent to the service; GetPaperToServerId
    /// translates them.
    /// </summary>
    public enum PaperType
    {
        Matte = 0,
        Glossy = 1,
        Luster = 2,
    }

    public enum PrinterStatus
    {
        /// <summary>
        /// Idle is 0, so a Printer whose Status is never set counts as Idle.
        /// </summary>
        Idle = 0,
        Printing = 1,
        Error = 2
    }

    /// <summary>
    /// Works the same way as VirtualServer2, copying files and returning fixed data, but with a
    /// different base path, selected folder and device id.
    /// </summary>
    public class VirtualServer : ValnoRa.DiLand.SL.ServerInterface.IServer
    {
        //EITHER ApplyImageCommands OR ResizeImage is used
        //EITHER ResizeImage or GetImageSize is used.
        public bool ApplyImageCommands(string cmds, string sourcePath, string destPath)
        {
            File.Copy(sourcePath, destPath, true);
            return true;
        }

        public Size GetImageSize(string fullpath)
        {
            return ImageHeader.GetDimensions(fullpath);
        }

        public List<Printer> GetPrinters()
        {
            var ps = new List<Printer>();

            ps.Add(new Printer
            {
                Id = "P5",
                Serial = "S5",
                Model = "DS80D",
                RemainingPrints = 100,
                InstalledMedia = new PrinterMedia { Id = "8x12", Name = "8x12" },
                AvailableMedia = new List<string> { "8x4", "8x5", "8x6", "6x8", "8x8", "8x10", "8x12" }.Select(x => new PrinterMedia { Id = x, Name = x }).ToList(),
            }
            );
            return ps;
        }

        public Settings GetSettings()
        {
            // The verbatim string holds the same single-backslash path form as VirtualServer2's
            // escaped one.
            return new Settings { AppBasePath = @"j:\SLData", UniqueMachineId = "AABBCC" };
        }
        public void Quit()
        {
        }

        public bool ResizeImage(int w, int h, string sourcePath, string destPath)
        {
            File.Copy(sourcePath, destPath, true);
            return true;
        }

        public void BeginFolderSelection(string initialDir)
        {
        }

        public string TryGetSelectedFolder()
        {
            // A fixed folder under this class's base path, returned whatever BeginFolderSelection
            // received.
            return @"j:\SLData\_Debug_SelectedFolder";
        }

        public IEnumerable<string> StartPrint(IEnumerable<Job> jobs)
        {
            var ids = new List<string>();
           
            if (jobs.Count() == 0)
            {
                return ids;
            }
            var data = new JsonArray();
            foreach (var j in jobs )
            {
                var item = new JsonObject();
                item.Add("id", new JsonPrimitive(j.Id));
                item.Add("printer_model", new JsonPrimitive(j.Printer.Model));
                item.Add("printer_serial_number", new JsonPrimitive(j.Printer.Serial));
                item.Add("media", new JsonPrimitive(j.Media.Id));
                item.Add("duplex", new JsonPrimitive(j.Duplex ? 1 : 0));
                item.Add("demo", new JsonPrimitive(j.IsDemo ? 1 : 0));
                item.Add("front", new JsonPrimitive(j.IsFront ? 1 : 0));
                item.Add("highres", new JsonPrimitive(j.HighRes ? 1 : 0));
                item.Add("overcoat", new JsonPrimitive(GetPaperToServerId(j.Paper)));
                item.Add("path", new JsonPrimitive(j.ImagePath));
                item.Add("icc_path", new JsonPrimitive(j.IccPath));
                item.Add("layout", new JsonPrimitive(j.CropImage ? 2 : 1));

                data.Add(item);
            }

            var top = new JsonObject { { "data", data}};

            var body = top.ToString();

            var resp = new List<string>();
            return resp;

        }

        public IEnumerable<string> GetUsbRootPaths()
        {
            return new string[] {
                "E:\\", "F:\\", "G:\\", "H:\\", "I:\\"
            };
            
        }



        public LicensingInfo GetLicensingInfo()
        {
            var info = new LicensingInfo();
            info.ConnectedDevicesRootPath.AddRange(new string[] {
                "E:\\", "F:\\", "G:\\", "H:\\", "I:\\"
            });
           
            // A single fixed id is reported alongside the five drive roots.
            var homeId = "AA6Y4EB1KG5YG4EM";
            info.ConnectedUsbDevicesId.Add(homeId);

            return info;
        }

        public bool CompressFolder(string inputDir, string outDir)
        {
            // Blocks the calling thread for 3000 ms and then reports false.
            Thread.Sleep(3000);
            return false;
        }

        private int GetPaperToServerId(PaperType t)
        {
            // Glossy gives 1, Matte gives 2, and anything else gives -1, the same mapping as in
            // the other two implementations.
            if (t == PaperType.Glossy)
            {
                return 1;
            }
            else if (t == PaperType.Matte)
            {
                return 2;
            }
            else
            {
                return -1;
            }

        }
    }

}
