using System;

namespace ValnoRa.DiLand.OrderCreation.MediaLoading
{
    /// <summary>
    /// Stand-in for the AirPrint (IPP) print service the kiosk offers to phones on its Wi-Fi: no
    /// IPP server runs here, so no file is ever received.
    /// </summary>
    public class AirPrintServer
    {
        public AirPrintServer(int port)
        {
        }

        public event EventHandler<FileReceivedEventArgs> FileReceived { add { } remove { } }

        public string PrinterDescription { get; set; }

        public string PrinterName { get; set; }

        public void Start()
        {
        }

        public void Stop()
        {
        }
    }
}
