using System;

namespace ValnoRa.DiLand.OrderCreation.MediaLoading
{
    /// <summary>
    /// A file a phone sent to the AirPrint service, saved at TempPath.
    /// </summary>
    public class FileReceivedEventArgs : EventArgs
    {
        public FileReceivedEventArgs(string tempPath)
        {
            TempPath = tempPath;
        }

        public string TempPath { get; private set; }
    }
}
