/*
 * Reads the KIS device file, chosen by whether the system is a KIS cube, to map media codes to
 * device indexes and to read the delay after disabling an IO device. Each method reloads the XML
 * from disk on every call and falls back to a default when the file is missing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ValnoRa.Base.IO;
using ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps;
using ValnoRa.DiLand.WindowsApp;
using System.Xml.Linq;

namespace ValnoRa.DiLand.OrderCreation.Navigation.PhotoSources
{
    public static class KisFileHelper
    {
        public static List<int> GetAllKisMediaIndexes()
        {
            var kisFile = GetKisFile();

            if (kisFile.Exists)
            {
                var kis = XDocument.Load(kisFile.FullName);

                // Every Device element must carry an integer DeviceId, or parsing throws;
                // duplicates collapse, so ids 3, 5, 3 give [3, 5].
                return kis.Root.Descendants(XName.Get("Device")).Select(x => int.Parse(x.Attribute(XName.Get("DeviceId")).Value)).Distinct().ToList();
            }
            else
            {
                return new List<int>();
            }
        }

        public static TimeSpan GetDelayAfterDisableIODevice()
        {
            var kisFile = GetKisFile();

            if (kisFile.Exists)
            {
                var kis = XDocument.Load(kisFile.FullName);

                // Taken from the first Devices element, so "250" gives 250 ms; a missing file
                // yields 1 ms instead.
                var delayMs = int.Parse(kis.Root.Descendants(XName.Get("Devices")).First().Attribute(XName.Get("DelayAfterDisableIODevice")).Value);
                return TimeSpan.FromMilliseconds(delayMs);
            }
            else
            {
                return TimeSpan.FromMilliseconds(1);
            }
        }

        public static FileInfoEx GetKisFile()
        {
            if (DiLandApp.Core.SystemSettings.IsKisCube)
            {
                return DiLandApp.Core.FileSystemEntries.KisCubeFile;
            }
            else
            {
                return DiLandApp.Core.FileSystemEntries.KisFile;
            }
        }

        public static int GetKisMediaIndex(string mediaCode)
        {
            var kisFile = GetKisFile();

            if (kisFile.Exists)
            {
                var kis = XDocument.Load(kisFile.FullName);

                // Name matching ignores case, so code "smartphone" finds a Device named
                // "Smartphone"; only the first match counts, and no match leaves -1.
                var d = kis.Root.Descendants(XName.Get("Device")).Where(x => string.Equals(x.Attribute(XName.Get("Name")).Value, mediaCode, StringComparison.OrdinalIgnoreCase)).FirstOrDefault();

                if (d != null)
                {
                    return int.Parse(d.Attribute(XName.Get("DeviceId")).Value);
                }
            }

            return -1;
        }
    }
}
