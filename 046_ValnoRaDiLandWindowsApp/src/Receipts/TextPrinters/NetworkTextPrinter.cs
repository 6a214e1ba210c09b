/*
 * Sends receipt text to a printer over raw TCP. Each PrintText call opens an IPv4 socket to the
 * configured address and port, writes the whole text as UTF-8 in one Send and closes the socket.
 * Parse and connection errors are not caught.
 */
using System.Net;
using System.Net.Sockets;
using System.Text;
using ValnoRa.Base.Logging;
using ValnoRa.DiLand.WindowsApp.Receipts.ReceiptPrinters;

namespace ValnoRa.DiLand.WindowsApp.Receipts.TextPrinters
{
    internal class NetworkTextPrinter : TextPrinter
    {
        private readonly string ipString;
        private readonly int port;
        public NetworkTextPrinter(string ip, int port)
        {
            this.ipString = ip;
            this.port = port;
        }

        public override void PrintText(string text)
        {
            using (Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp))
            {
                // Disables Nagle buffering so the bytes are sent without delay.
                socket.NoDelay = true;
                IPAddress ipAdd = IPAddress.Parse(ipString);
                IPEndPoint iep = new IPEndPoint(ipAdd, port);
                socket.Connect(iep);

                System.Text.Encoding enc = System.Text.Encoding.UTF8;
                char[] charsToSend = text.ToCharArray();
                byte[] bytesToSend = enc.GetBytes(charsToSend);

                socket.Send(bytesToSend);
                socket.Close();
            }
        }
    }
}
