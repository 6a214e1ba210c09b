/*
 * Talks to a wireless SD card over HTTP, using its card name as the host. GetPrintableFiles
 * downloads the card's DPOF file and resolves each listed image through GetImageDetails.
 * GetImageDetails fetches and caches the directory listing, which ParseFlashAirObjectsString and
 * ParseDateTime turn into entries. GetPrintableFiles then returns the images that are not older
 * than a given time. WriteConfigurationToCard instead writes a settings file to the card's local
 * file system. Network calls block on .Result, so failures surface as exceptions from these
 * methods.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;

namespace ValnoRa.Base.Libraries
{
    public class FlashAirClient
    {
        /// <summary>
        /// Relative to the card base path passed to WriteConfigurationToCard.
        /// </summary>
        private readonly string ConfigFilePath = "SD_WLAN\\CONFIG";

        private class FlashAirObject
        {
            public string Directory { get; set; }
            public string Filename { get; set; }
            public int Size { get; set; }
            public int Attribute { get; set; }
            public DateTime Timestamp { get; set; }
        }

        /// <summary>
        /// Appended directly after the host name to form the request URL.
        /// </summary>
        private readonly string DPOFFileUri = "/MISC/AUTPRINT.MRK";
        /// <summary>
        /// Used as the URL host for every request and as the APPNAME value in the written
        /// configuration.
        /// </summary>
        private string flashAirCardName;

        public FlashAirClient(string flashAirCardName)
        {
            this.flashAirCardName = flashAirCardName;
        }

        /// <summary>
        /// Returns normally when the root directory listing can be fetched; any HTTP failure is
        /// thrown, wrapped by .Result in an AggregateException.
        /// </summary>
        public void CheckConnection()
        {
            using (HttpClient httpClient = new HttpClient())
            {
                var rootDir = httpClient.GetStringAsync(string.Format("http://{0}/command.cgi?op=101&DIR=/", flashAirCardName)).Result;
            }
        }

        /// <summary>
        /// Maps a directory path to its parsed listing, so each folder is fetched at most once per
        /// GetPrintableFiles call.
        /// </summary>
        private Dictionary<string, List<FlashAirObject>> foldersDetailsCache = new Dictionary<string, List<FlashAirObject>>();

        public List<FlashAirImage> GetPrintableFiles(DateTime startDateTime)
        {
            // Clearing first makes each call see the card's current listings rather than ones
            // fetched by an earlier call.
            foldersDetailsCache.Clear();
            List<FlashAirImage> images = new List<FlashAirImage>();
            using (HttpClient httpClient = new HttpClient())
            {
                var autoprintFileContents = httpClient.GetStringAsync(string.Format("http://{0}{1}", flashAirCardName, DPOFFileUri)).Result;
                string[] lines = autoprintFileContents.Split(new string[] { "\r\n", "\r", "\n" }, StringSplitOptions.RemoveEmptyEntries);
                foreach (var line in lines)
                {
                    // Extract the file name from the given DPOF line
                    if (line.Contains("IMG SRC"))
                    {
                        // The path is the text between the first and last double quote, with
                        // leading dots trimmed: ../DCIM/100TEST/P001.JPG becomes
                        // /DCIM/100TEST/P001.JPG, which is then appended to the host.
                        int startIndex = line.IndexOf("\"") + "\"".Length;
                        int endIndex = line.LastIndexOf("\"");
                        string imageSource = line.Substring(startIndex, endIndex - startIndex).TrimStart('.');
                        string imageUri = string.Format("http://{0}{1}", flashAirCardName, imageSource);
                        var flashAirObj = GetImageDetails(imageSource);
                        // The image's full timestamp is compared against startDateTime.
                        bool isValid = flashAirObj != null && flashAirObj.Timestamp >= startDateTime;
                        // An image listed more than once is added only once, and images missing
                        // from their folder listing give null and are skipped.
                        if (!images.Any(x => x.Uri == imageUri))
                        {
                            if (isValid)
                            {
                                images.Add(new FlashAirImage()
                                {
                                    Uri = imageUri,
                                    Timestamp = flashAirObj.Timestamp
                                });
                            }
                        }
                    }

                }
            }

            return images;
        }

        public bool WriteConfigurationToCard(string cardBasePath, string ssid, string networkKey)
        {
            const string CONFIG = "[Vendor]\r\nAPPMODE=5\r\nAPPSSID={0}\r\nAPPNETWORKKEY={1}\r\nAPPNAME={2}\r\nAPPAUTOTIME=4294967294\r\nREDIRECT=0";

            // The SD_WLAN directory must already exist under cardBasePath, otherwise the
            // FileStream constructor throws.
            string configFilePath = Path.Combine(cardBasePath, ConfigFilePath);
            bool configFileExists = File.Exists(configFilePath);
            // The placeholders are filled, in order, with the SSID, the network key and the card
            // name.
            string config = string.Format(CONFIG, ssid, networkKey, flashAirCardName);

            // FileMode.OpenOrCreate opens the file, or creates it when it does not exist yet.
            using (var fs = new FileStream(configFilePath, FileMode.OpenOrCreate))
            using (TextWriter writer = new StreamWriter(fs))
            {
                writer.Write(config);
                // Flushing first makes Position count every written byte; because OpenOrCreate
                // keeps old content, cutting the length there removes leftover text from a longer
                // previous file.
                writer.Flush();
                fs.SetLength(fs.Position);  // truncate file to new length
            }

            // The result is always true; failures are thrown instead.
            return true;
        }

        // Make a call to the WiFi card to determine the date and time the specified image file was created
        private FlashAirObject GetImageDetails(string imagePath)
        {
            // imagePath must contain a slash, since LastIndexOf returning -1 would make Substring
            // throw; /DCIM/100TEST/P001.JPG splits into /DCIM/100TEST and P001.JPG.
            string dir = imagePath.Substring(0, imagePath.LastIndexOf("/"));
            string fileName = imagePath.Substring(imagePath.LastIndexOf("/") + 1);
            List<FlashAirObject> flashAirObjects = null;

            if (foldersDetailsCache.ContainsKey(dir))
            {
                flashAirObjects = foldersDetailsCache[dir];
            }
            else
            {
                using (HttpClient folderDetailsHttpClient = new HttpClient())
                {
                    var folderDetails = folderDetailsHttpClient.GetStringAsync(string.Format("http://{0}/command.cgi?op=100&DIR={1}", flashAirCardName, dir)).Result;
                    flashAirObjects = ParseFlashAirObjectsString(folderDetails);
                    foldersDetailsCache.Add(dir, flashAirObjects);
                }
            }

            // Matching is exact and case-sensitive, and no match returns null.
            var singleImageObject = flashAirObjects.FirstOrDefault(x => x.Filename == fileName);


            return singleImageObject;
        }

        private bool IsValidImage(string imagePath, DateTime startDateTime)
        {
            // Make a call to the WiFi card to determine the date and time the specified image file was created
            var flashAirObj = GetImageDetails(imagePath);


            return flashAirObj.Timestamp.Date >= startDateTime;
        }

        /// <summary>
        /// Unpacks the FAT-style packed date and time. The year counts from 1980 in bits 9 and up,
        /// the month is in bits 5–8 and the day in bits 0–4; the hour is in bits 11–15, the minute
        /// in bits 5–10, and seconds are stored halved in bits 0–4. A time of 25692 gives hour 12,
        /// minute 34 and seconds 28*2 = 56. Invalid fields make the DateTime constructor throw.
        /// </summary>
        private DateTime ParseDateTime(int date, int time)
        {
            int year = ((date >> 9) & 511) + 1980;
            int month = (date >> 5) & 15;
            int day = (date) & 31;
            int hour = (time >> 11) & 31;
            int min = (time >> 5) & 63;
            int sec = (time & 31) * 2;
            return new DateTime(year, month, day, hour, min, sec);
        }

        private List<FlashAirObject> ParseFlashAirObjectsString(string resultString)
        {
            List<FlashAirObject> images = new List<FlashAirObject>();

            // Each non-header line is read as a comma-separated directory, name, size, attribute,
            // date and time. The line containing WLANSD_FILELIST is skipped, and a short or
            // non-numeric line makes indexing or Int32.Parse throw.
            string[] lines = resultString.Split(new string[] { "\r\n", "\r", "\n" }, StringSplitOptions.RemoveEmptyEntries);
            foreach (var line in lines)
            {
                string[] values = line.Split(',');
                if (!line.Contains("WLANSD_FILELIST"))
                {
                    int date = Int32.Parse(values[4]);
                    int time = Int32.Parse(values[5]);
                    DateTime timestamp = ParseDateTime(date, time);

                    var flashAirObj = new FlashAirObject()
                    {
                        Directory = values[0],
                        Filename = values[1],
                        Size = Int32.Parse(values[2]),
                        Attribute = Int32.Parse(values[3]),
                        Timestamp = timestamp
                    };

                    images.Add(flashAirObj);
                }

            }

            return images;
        }
    }

    /// <summary>
    /// Result item of GetPrintableFiles: the full image URL and its timestamp from the card
    /// listing.
    /// </summary>
    public class FlashAirImage
    {
        public DateTime Timestamp { get; set; }
        public string Uri { get; set; }
    }
}
