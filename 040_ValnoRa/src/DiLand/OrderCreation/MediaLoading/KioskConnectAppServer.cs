using ValnoRa.Base.IO;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace ValnoRa.DiLand.OrderCreation.MediaLoading
{
    public class KioskConnectAppServer
    {
        private readonly string fullAddress;
        private readonly object downloadSyncObject = new object();

        /// <summary>
        /// Port defaults to 52000; the address is expanded before being built into the base URL.
        /// </summary>
        public KioskConnectAppServer(string address, int port = 52000)
        {
            address = SolveAddress(address);
            this.fullAddress = "http://" + address + ":" + port + "/";
        }

        public void DownloadMicroThumb(string photoId, FileInfoEx destinationFile)
        {
            Download("getPhoto&photoId=" + photoId + "&photoType=micro", destinationFile, 6000);
        }

        public void DownloadOriginal(string photoId, FileInfoEx destinationFile)
        {
            Download("getPhoto&photoId=" + photoId + "&photoType=original", destinationFile, 15000);
        }

        public void DownloadPhotos(FileInfoEx destinationFile)
        {
            Download("getPhotos", destinationFile, 120000);
        }

        public void DownloadThumb(string photoId, FileInfoEx destinationFile)
        {
            Download("getPhoto&photoId=" + photoId + "&photoType=thumb", destinationFile, 6000);
        }

        /// <summary>
        /// Returns the first Photo element anywhere in the response, or null if there is none.
        /// </summary>
        public XElement GetPhotoInfo(string photoId)
        {
            string fileText = DownloadString("getPhotoInfo&PhotoId=" + photoId, 15000);
            XElement root = XElement.Parse(fileText);
            return root.Descendants("Photo").FirstOrDefault();
        }

        /// <summary>
        /// Uses a short timeout of 2000 and turns any failure, including an unreachable host, into
        /// false; the downloaded content is thrown away with its temporary context.
        /// </summary>
        public bool Test()
        {
            try
            {
                using (TemporaryContext tc = new TemporaryContext())
                {
                    using (WebDownload download = new WebDownload(2000))
                        download.DownloadFile(this.fullAddress + "test", tc.GetFile().FullName);
                    return true;
                }
            }
            catch
            {
                return false;
            }
        }

        private void Download(string command, FileInfoEx destinationFile, int timeout)
        {
            // The lock spans both attempts, so other callers on the same server wait for the whole
            // retry sequence.
            lock (downloadSyncObject)
            {
                // Writing to a temporary file and moving it over the destination means a failed
                // attempt never leaves a partial file at destinationFile.
                FileInfoEx temporaryDestFile = destinationFile.GetNewTemporary();

                // Exactly two attempts; exceptions from either are swallowed and only the final
                // ApplicationException reaches the caller.
                for (int i = 0; i < 2; i++)
                {
                    using (WebDownload download = new WebDownload(timeout))
                    {
                        try
                        {
                            download.DownloadFile(fullAddress + command, temporaryDestFile.FullName);
                            temporaryDestFile.MoveTo(destinationFile.FullName, true);
                            return;
                        }
                        catch { }
                    }
                }
                throw new ApplicationException("Eccezione sul download dopo gli N tentativi");
            }
        }

        private string DownloadString(string command, int timeout)
        {
            lock (downloadSyncObject)
            {
                for (int i = 0; i < 2; i++)
                {
                    using (WebDownload download = new WebDownload(timeout))
                    {
                        try
                        {
                            string result = download.DownloadString(fullAddress + command);
                            return result;
                        }
                        catch { }
                    }
                }
                throw new ApplicationException("Eccezione sul download dopo gli N tentativi");
            }
        }

        private string SolveAddress(string address)
        {

            int addressNumber;
            if (Int32.TryParse(address, out addressNumber))
            {
                string localwifiaddr = ValnoRa.DiLand.WindowsApp.DiLandApp.Core.GetWifiIp();
                string[] splitIp = localwifiaddr.Split('.');
                return String.Join(".", splitIp[0], splitIp[1], splitIp[2], addressNumber);
            }
            else
            {
                // A single letter followed by a number selects a fixed network prefix,
                // case-insensitively: "b12" becomes 192.168.1.12.
                Dictionary<string, string> dictionaryStart = new Dictionary<string, string>();

                dictionaryStart.Add("A", "192.168.0.");
                dictionaryStart.Add("B", "192.168.1.");
                dictionaryStart.Add("C", "192.168.2.");

                dictionaryStart.Add("D", "10.0.0.");
                dictionaryStart.Add("E", "10.0.1.");
                dictionaryStart.Add("F", "10.0.2.");

                dictionaryStart.Add("G", "10.1.0.");
                dictionaryStart.Add("H", "10.1.1.");
                dictionaryStart.Add("I", "10.1.2.");

                dictionaryStart.Add("J", "10.2.0.");
                dictionaryStart.Add("K", "10.2.1.");
                dictionaryStart.Add("L", "10.2.2.");

                string upperAddress = address.ToUpper();
                foreach (var kvp in dictionaryStart)
                {
                    int suffixNumber;
                    if (upperAddress.StartsWith(kvp.Key) && Int32.TryParse(upperAddress.Substring(kvp.Key.Length), out suffixNumber))
                        return kvp.Value + upperAddress.Substring(kvp.Key.Length);
                }
                // Anything else, such as a host name or a full address, is used unchanged.
                return address;
            }
        }
    }
}
