using System.Collections.Generic;
using System.IO;
using System.Json;
using System.Windows;


namespace ValnoRa.DiLand.SL.ServerInterface
{
    /// <summary>
    /// Contract between the kiosk app and the local helper service. Server calls the service over
    /// HTTP, and both virtual servers return fixed data.
    /// </summary>
    public interface IServer
    {
        //EITHER ApplyImageCommands OR ResizeImage is used
        bool ApplyImageCommands(string cmds, string sourcePath, string destPath);
        Size GetImageSize(string fullpath);
        List<Printer> GetPrinters();
        Settings GetSettings();
        void Quit();
        bool ResizeImage(int w, int h, string sourcePath, string destPath);
        void BeginFolderSelection(string initialDir);
        /// <summary>
        /// Works together with BeginFolderSelection. It returns the folder chosen so far, which is
        /// empty when Server has no result yet.
        /// </summary>
        string TryGetSelectedFolder();
        /// <summary>
        /// Returns the ids the service accepted for the jobs. An empty input gives an empty result
        /// without any request.
        /// </summary>
        IEnumerable<string> StartPrint(IEnumerable<Job> jobs);

        //Result is the path of the usb path i.e. "E:\\". Should never return the NON-USB Flash driver where the File system is located
        //Note that the folder startward are NOT included. i.e. "E:\MyImages" is NOT what this should return.
        IEnumerable<string> GetUsbRootPaths();

        LicensingInfo GetLicensingInfo();
        /// <summary>
        /// Returns true only when the compression succeeded.
        /// </summary>
        bool CompressFolder(string inputDir, string outDir);
    }
}
